/*
 * Tracks whether a server is present and tells listeners whether a serverless option should be
 * offered, reacting to three manager events it subscribes to on construction. Each handler raises
 * ChangedStatus with the detected flag and its inverse. The discovery and remote-connection
 * handlers write mServerDetected, and the enumeration handler only reads it. It also summarizes
 * which live VDP devices allow config menu access, and sends lock or unlock commands through the
 * selected interface, optionally updating the wait window's progress.
 */
using System;
using UPTK_Extension;
using FensaRa.Uptk;
using System.Collections.Generic;
using USharpShared;
using ZalneTro;
using System.Threading;

namespace BrinoRex
{
    public class MaintenanceModel : IDisposable
    {
        /// <summary>
        /// All three handlers pass serverlessButtonEnabled as the inverse of serverDetected.
        /// </summary>
        public delegate void ChangedStatusHandler(object sender, bool serverDetected, bool serverlessButtonEnabled);
        public event ChangedStatusHandler ChangedStatus;

        /// <summary>
        /// Only OPERATION_ENABLE is tested in AccessToConfigOnVdpOp, so any other value, QUERY
        /// included, sends the lock command.
        /// </summary>
        public const int OPERATION_DISABLE = 0;
        public const int OPERATION_ENABLE = 1;
        public const int OPERATION_QUERY = 2;

        public const int CONFIG_UNLOCKED = 0;
        public const int CONFIG_LOCKED = 1;
        public const int CONFIG_MIXED = 2;
        public const int CONFIG_ERROR = -1;

        protected virtual void OnChangedStatus(bool serverDetected, bool serverlessButtonEnabled)
        {
            // Checking for null skips raising the event when nobody has subscribed.
            if (ChangedStatus != null)
            {
                ChangedStatus(this, serverDetected, serverlessButtonEnabled);
            }
        }

        /// <summary>
        /// False until discovery or a remote connection reports otherwise.
        /// </summary>
        private bool mServerDetected;
        public bool ServerDetected
        {
            get { return mServerDetected; }
        }

        public MaintenanceModel()
        {
            UPTKManager.Instance.ServerDiscoveryDone += Instance_ServerDiscoveryDone;
            UPTKManager.Instance.RemoteConnectionDone += Instance_RemoteConnectionDone;
            UPTKManager.Instance.DeviceEnumerateComplete += Instance_DeviceEnumerateCompleted;
            Logger.log("MaintenanceModel::CTOR");
        }

        public void Instance_ServerDiscoveryDone(object sender, EventArgs e)
        {
            if (Models.Instance.ModelApplication.getSystemMode() != ApplicationModel.SystemMode.SERVER_BASED_SYSTEM)
            {
                // Without a server the flag is cleared; a server-based system counts as a server
                // being detected, as in RemoteConnectionDone.
                mServerDetected = false;
            }
            else
            {
                mServerDetected = true;
            }

            OnChangedStatus(mServerDetected, !mServerDetected);
        }

        /// <summary>
        /// The flag comes straight from the event's last argument, and the other arguments are
        /// ignored.
        /// </summary>
        private void Instance_RemoteConnectionDone(object sender, bool success, string details, string data, string serverMAC, string serverIP, bool isSystemLocked, bool serverDetected)
        {
            mServerDetected = serverDetected;
            OnChangedStatus(mServerDetected, !mServerDetected);
        }

        /// <summary>
        /// Leaves mServerDetected unchanged and re-announces the current state.
        /// </summary>
        public void Instance_DeviceEnumerateCompleted(object sender, EventArgs e)
        {
            bool newVal = false;
            if (!mServerDetected)
            {
                newVal = true;
            }

            OnChangedStatus(mServerDetected, newVal);
        }

        public void Dispose()
        {
            Logger.log("Maintenance Model disposed.");
        }

        public bool MakeNetworkServerless()
        {
            return UPTKManager.Instance.MakeNetworkServerless();
        }

        /// <summary>
        /// Returns the untranslated "ERROR" when no interface is selected; otherwise returns a
        /// localized summary of the lock state.
        /// </summary>
        public string CheckAccessToConfigOnVdpOp(WaitWindow ww)
        {
            String ret = "ERROR";

            int lockedCount = 0;
            int unlockedCount = 0;

            if (UPTKManager.Instance.SelectedInterface != null)
            {
                List<UPTK_Extension_Wrapper.descriptor> descs = UPTKManager.Instance.GetDescriptorListCopy();
                int counter = 0;
                // With zero descriptors the loop never divides by total, and the result falls
                // through to NO_DEVICE_FOUND_TITLE.
                int total = descs.Count;

                foreach (UPTK_Extension_Wrapper.descriptor desc in descs)
                {
                    // Dead or non-VDP entries advance the progress counter but are not tallied.
                    if ((false == desc.isAlive) || (desc.dev_type != UPTK_Extension_Wrapper.McastDevType.VDP))
                    {
                        counter++;
                        continue;
                    }

                    // A set capability bit means the config menu is accessible, which is reported
                    // as unlocked.
                    if (desc.bitCapabilities[(int)UPTK_Extension_Wrapper.CapabilityType.NORVIDOR_CONFIG_MENU_ACCESSIBLE])
                    {
                        Logger.log("Checking device " + desc.mac_addr + "/" + desc.ip_addr + ": UNLOCKED");
                        unlockedCount++;
                    }
                    else
                    {
                        Logger.log("Checking device " + desc.mac_addr + "/" + desc.ip_addr + ": LOCKED");
                        lockedCount++;
                    }

                    // Computed before counter is incremented, so four live VDP descriptors report
                    // 0, 25, 50 and 75 percent.
                    int percent = ((int)(((double)counter) * 100 / total));
                    if (ww != null)
                    {
                        // Progress goes to the WaitWindow singleton, and ww only decides whether
                        // it is updated.
                        WaitWindow.Instance.setProgress(percent);
                    }

                    Thread.Sleep(100);
                    counter++;
                }

                // Only unlocked devices give UNLOCKED, only locked give LOCKED, none gives
                // no-device, and both give MIXED.
                if ((lockedCount == 0) && (unlockedCount > 0))
                {
                    ret = T.getText("STR_CONFIG_UNLOCKED");
                }
                else if ((unlockedCount == 0) && (lockedCount > 0))
                {
                    ret = T.getText("STR_CONFIG_LOCKED");
                }
                else if ((unlockedCount == 0) && (lockedCount == 0))
                {
                    ret = T.getText("NO_DEVICE_FOUND_TITLE");
                }
                else
                {
                    // Unlocked count comes first, so 2 unlocked and 1 locked pass "2" then "1".
                    string[] parameter = { unlockedCount.ToString(), lockedCount.ToString() }; 
                    ret = T.getText("STR_CONFIG_MIXED", parameter);
                }
            }
            return ret;
        }

        /// <summary>
        /// The result is true exactly when an interface is selected, since the writes' outcomes
        /// aren't read.
        /// </summary>
        public bool AccessToConfigOnVdpOp(int op, WaitWindow ww)
        {
            bool success = false;
            InterfaceDefinition intf = UPTKManager.Instance.SelectedInterface;

            if (intf != null)
            {
                String cmdCore = "lock_norvidor_access";
                if (op == OPERATION_ENABLE)
                {
                    cmdCore = "unlock_norvidor_access";
                }
                String distinguishTag = "&$NORVIDOR_CMD$%";

                // ASCII bytes of the command name, with the length passed explicitly alongside
                // them.
                byte[] data = System.Text.Encoding.ASCII.GetBytes(cmdCore);

                // The command is written three times, one second apart.
                int repeatCount = 3;
                for (int i = 0; i < repeatCount; i++)
                {
                    UPTK_Extension_Wrapper.WriteToDeviceTAG(data, data.Length, "MULTI_MAC", distinguishTag, "", true, intf.MacAddr, true);
                    // Integer division makes 100 / 3 equal 33, so progress reads 33, 66 and then
                    // 99.
                    int percent = (i + 1) * (100 / repeatCount);
                    if (ww != null)
                    {
                        WaitWindow.Instance.setProgress(percent);
                    }
                    Thread.Sleep(1000);
                }
                success = true;
            }
            return success;
        }
    }
}
