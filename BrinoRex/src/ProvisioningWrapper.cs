/*
 * Sorts the devices that UPTKManager reports into counters and category lists, and publishes the
 * totals through the DiagnosticStatsReady event. The two UPTKManager change events only set a
 * dirty flag under mLock. A WinForms timer checks that flag every 2000 ms and, when it is set,
 * rebuilds every counter and list from a fresh device array and then raises the event. A burst of
 * change events therefore leads to at most one rebuild per tick. The single instance is built by
 * create(), read through Instance and torn down by Dispose().
 */
using IITShared;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using FensaRa.Uptk;
using USharpShared;
using UPTK_Extension;
using descriptor = UPTK_Extension.UPTK_Extension_Wrapper.descriptor;

namespace BrinoRex
{
    public class ProvisioningWrapper : IDisposable
    {
        /// <summary>
        /// Handlers receive three counters from mStats (alive, alive and configurable, alive and
        /// securable) and then the sizes of the nine category lists, in the order the properties
        /// are declared.
        /// </summary>
        public delegate void DiagnosticStatsReadyHandler(object sender, int aliveDevices, int aliveDevicesAndConfigurable, int aliveDevicesAndSecurable, int devicesInConfiguration, int devicesNotInConfiguration, int devicesOlderConfiguration, int devicesNewerConfiguration, int devicesWithSamePassword, int devicesWithOlderPassword, int devicesWithNewerPassword, int devicesLocked, int devicesUnlocked);
        /// <summary>
        /// The values index mStats, and MAX gives its length, so a new counter must be added before
        /// MAX.
        /// </summary>
        public enum eCountDevicesOptions
        {
            COUNT_DEVICES_IN_SERVER_MODE = 0,
            COUNT_DEVICES_ALIVE,
            COUNT_DEVICES_ALIVE_AND_CONFIGURED,
            COUNT_DEVICES_ALIVE_AND_CONFIGURABLE,
            COUNT_DEVICES_ALIVE_AND_SECURABLE,
            MAX
        }
        public enum eDisplayDevicesFilters
        {
            DISP_DEVICES_CONFIGURED = 0,
            DISP_DEVICES_NOT_IN_CONFIGURATION,
            DISP_DEVICES_WAITING,
            DISP_DEVICES_NEW_CONFIGURATION,
            DISP_DEVICES_LOCKED,
            DISP_DEVICES_UNLOCKED,
            DISP_DEVICES_PWD_SAME,
            DISP_DEVICES_PWD_OLDER,
            DISP_DEVICES_PWD_NEWER
        }
        /// <summary>
        /// Guards mStatsNeedUpdate and the whole rebuild done in timerExpired.
        /// </summary>
        private object mLock = new object();
        private System.Windows.Forms.Timer mTimer;
        /// <summary>
        /// Holds one counter per eCountDevicesOptions value. All counters are zeroed at the start
        /// of every rebuild.
        /// </summary>
        private int[] mStats = new int[(int)eCountDevicesOptions.MAX];

        /// <summary>
        /// Holds the device array used by the most recent rebuild.
        /// </summary>
        private descriptor[] mDevices;
        /// <summary>
        /// Dirty flag. The two UPTKManager handlers set it, and timerExpired clears it before
        /// rebuilding.
        /// </summary>
        private bool mStatsNeedUpdate;
        /// <summary>
        /// These list instances are never replaced. updateStats clears and refills the same objects
        /// on every rebuild.
        /// </summary>
        private List<descriptor> mlistDevicesInConfiguration = new List<descriptor>();
        private List<descriptor> mlistDevicesNotInConfiguration = new List<descriptor>();
        private List<descriptor> mlistDevicesOlderConfiguration = new List<descriptor>();
        private List<descriptor> mlistDevicesNewerConfiguration = new List<descriptor>();
        private List<descriptor> mlistDevicesWithSamePassword = new List<descriptor>();
        private List<descriptor> mlistDevicesWithOlderPassword = new List<descriptor>();
        private List<descriptor> mlistDevicesWithNewerPassword = new List<descriptor>();
        private List<descriptor> mlistDevicesLocked = new List<descriptor>();
        private List<descriptor> mlistDevicesUnlocked = new List<descriptor>();

        /// <summary>
        /// Returns the live list rather than a snapshot, so a caller that keeps the reference will
        /// see its contents replaced on the next rebuild.
        /// </summary>
        public List<descriptor> ListDevicesInConfiguration
        {
            get
            {
                return this.mlistDevicesInConfiguration;
            }
        }
        public List<descriptor> ListDevicesNotInConfiguration
        {
            get
            {
                return this.mlistDevicesNotInConfiguration;
            }
        }
        public List<descriptor> ListDevicesOlderConfiguration
        {
            get
            {
                return this.mlistDevicesOlderConfiguration;
            }
        }
        public List<descriptor> ListDevicesNewerConfiguration
        {
            get
            {
                return this.mlistDevicesNewerConfiguration;
            }
        }
        public List<descriptor> ListDevicesWithSamePassword
        {
            get
            {
                return this.mlistDevicesWithSamePassword;
            }
        }
        public List<descriptor> ListDevicesWithOlderPassword
        {
            get
            {
                return this.mlistDevicesWithOlderPassword;
            }
        }
        public List<descriptor> ListDevicesWithNewerPassword
        {
            get
            {
                return this.mlistDevicesWithNewerPassword;
            }
        }
        public List<descriptor> ListDevicesLocked
        {
            get
            {
                return this.mlistDevicesLocked;
            }
        }
        public List<descriptor> ListDevicesUnlocked
        {
            get
            {
                return this.mlistDevicesUnlocked;
            }
        }
        /// <summary>
        /// Reflects the last rebuild and stays 0 until the first timer tick that finds the flag
        /// set.
        /// </summary>
        public int NumDevicesAlive
        {
            get
            {
                return mStats[(int)eCountDevicesOptions.COUNT_DEVICES_ALIVE];
            }
        }
        public int NumDevicesAliveAndConfigured
        {
            get
            {
                return mStats[(int)eCountDevicesOptions.COUNT_DEVICES_ALIVE_AND_CONFIGURED];
            }
        }
        public int NumDevicesAliveAndConfigurable
        {
            get
            {
                return mStats[(int)eCountDevicesOptions.COUNT_DEVICES_ALIVE_AND_CONFIGURABLE];
            }
        }

        public int NumDevicesAliveAndSecurable
        {
            get
            {
                return mStats[(int)eCountDevicesOptions.COUNT_DEVICES_ALIVE_AND_SECURABLE];
            }
        }
        /// <summary>
        /// Null until create() runs. Each later call to create() overwrites it.
        /// </summary>
        private static ProvisioningWrapper mInstance;
        public static ProvisioningWrapper Instance
        {
            get
            {
                return mInstance;
            }
        }
        public ProvisioningWrapper.eDisplayDevicesFilters _Filter;
        public event DiagnosticStatsReadyHandler DiagnosticStatsReady;
        /// <summary>
        /// Runs inside timerExpired while mLock is held, so a slow handler also holds up the change
        /// handlers that wait on that lock.
        /// </summary>
        protected virtual void OnDiagnosticStatsReady()
        {
            DiagnosticStatsReady?.Invoke(this,
                                         NumDevicesAlive,
                                         NumDevicesAliveAndConfigurable,
                                         NumDevicesAliveAndSecurable,
                                         ListDevicesInConfiguration.Count(),
                                         ListDevicesNotInConfiguration.Count(),
                                         ListDevicesOlderConfiguration.Count(),
                                         ListDevicesNewerConfiguration.Count(),
                                         ListDevicesWithSamePassword.Count(),
                                         ListDevicesWithOlderPassword.Count(),
                                         ListDevicesWithNewerPassword.Count(),
                                         ListDevicesLocked.Count(),
                                         ListDevicesUnlocked.Count());
        }
        /// <summary>
        /// Private, so instances come only from create(). The WinForms timer raises Tick through
        /// the creating thread's message loop, so create() must run on a thread that pumps
        /// messages.
        /// </summary>
        private ProvisioningWrapper()
        {
            UPTKManager.Instance.DeviceEnumerateComplete += ProvisioningDeviceEnumerateComplete;
            UPTKManager.Instance.DevicesMapChanged += ProvisioningDevicesMapChanged;   
            mTimer = new System.Windows.Forms.Timer();
            mTimer.Interval = 2000;
            mTimer.Tick += timerExpired;
            mTimer.Start();
        }
        /// <summary>
        /// Clears the flag before rebuilding. A change event that arrives during the rebuild waits
        /// for the lock, then sets the flag again, which schedules another rebuild on a later tick.
        /// </summary>
        private void timerExpired(object sender, EventArgs e)
        {
            lock (mLock)
            {
                if (mStatsNeedUpdate)
                {
                    Logger.log("Processing cumulative updates from Provisioning");
                    mStatsNeedUpdate = false;
                    updateStats();
                    OnDiagnosticStatsReady();
                }
            }
        }

        /// <summary>
        /// Rebuilds all counters and lists from scratch. A device counts only if it is considered
        /// for configuration or security, and most counters also require it to be alive.
        /// </summary>
        private void updateStats()
        {
            // ToArray fixes the set of devices that this rebuild iterates over.
            mDevices = UPTKManager.Instance.GetDescriptorListCopy().ToArray();

            for (int idx = 0; idx < mStats.Length; idx++)
            {
                mStats[idx] = 0;
            }

            mlistDevicesInConfiguration.Clear();
            mlistDevicesNotInConfiguration.Clear();
            mlistDevicesNewerConfiguration.Clear();
            mlistDevicesOlderConfiguration.Clear();

            mlistDevicesWithSamePassword.Clear();
            mlistDevicesWithOlderPassword.Clear();
            mlistDevicesWithNewerPassword.Clear();
            mlistDevicesLocked.Clear();
            mlistDevicesUnlocked.Clear();

            // These two reference timestamps drive the configuration and password comparisons
            // below.
            long projectConfigTimestamp = Projects.Project.Instance.getProjectSettigs().configTimestamp;
            long projectPwdTimestamp = UPTKManager.Instance.GetLocalKeyTimestamp();

            foreach (descriptor dev in mDevices)
            {
                // Devices considered for neither configuration nor security are skipped completely
                // and appear in no counter or list.
                if ((ConfigurationManagerLite.isConsideredForConfiguration(dev) || ConfigurationManagerLite.isConsideredForSecurity(dev)))
                {
                    if (dev.isAlive)
                    {
                        mStats[(int)eCountDevicesOptions.COUNT_DEVICES_ALIVE]++;
                    }
                    // A configTimestamp of 0 marks a device that has never been configured.
                    if (dev.isAlive && dev.configTimestamp > 0)
                    {
                        mStats[(int)eCountDevicesOptions.COUNT_DEVICES_ALIVE_AND_CONFIGURED]++;
                    }
                    if (dev.isAlive)
                    {
                        if (ConfigurationManagerLite.isConsideredForConfiguration(dev))
                        {
                            mStats[(int)eCountDevicesOptions.COUNT_DEVICES_ALIVE_AND_CONFIGURABLE]++;

                            // Each alive, configurable device lands in exactly one of four lists.
                            // For example, with projectConfigTimestamp 500, a device with 0 goes
                            // to NotInConfiguration, 500 to InConfiguration, 300 to Older and 700
                            // to Newer.
                            if (dev.configTimestamp == 0)
                            {
                                mlistDevicesNotInConfiguration.Add(dev);
                            }
                            else if (dev.configTimestamp == projectConfigTimestamp)
                            {
                                mlistDevicesInConfiguration.Add(dev);
                            }
                            else if (dev.configTimestamp < projectConfigTimestamp)
                            {
                                mlistDevicesOlderConfiguration.Add(dev);
                            }
                            else if (dev.configTimestamp > projectConfigTimestamp)
                            {
                                mlistDevicesNewerConfiguration.Add(dev);
                            }
                        }
                        // This check is independent of the configuration branch above, so one
                        // device can appear in both the configuration lists and the security
                        // lists.
                        if (ConfigurationManagerLite.isConsideredForSecurity(dev))
                        {
                            // Securable means alive, considered for security and configured, that
                            // is, configTimestamp above 0.
                            if (dev.configTimestamp > 0)
                            {
                                mStats[(int)eCountDevicesOptions.COUNT_DEVICES_ALIVE_AND_SECURABLE]++;
                            }

                            // Only configured devices are compared on keys. For example, with a
                            // local key timestamp of 100, keysTimestamp 100 gives Same, 80 gives
                            // Older and 120 gives Newer. A device with configTimestamp 0 enters
                            // none of these three lists.
                            if (dev.configTimestamp > 0 && dev.keysTimestamp == projectPwdTimestamp)
                            {
                                mlistDevicesWithSamePassword.Add(dev);
                            }
                            else if (dev.configTimestamp > 0 && dev.keysTimestamp < projectPwdTimestamp)
                            {
                                mlistDevicesWithOlderPassword.Add(dev);
                            }
                            else if (dev.configTimestamp > 0 && dev.keysTimestamp > projectPwdTimestamp)
                            {
                                mlistDevicesWithNewerPassword.Add(dev);
                            }

                            // The locked/unlocked split applies only to smart device models and
                            // ignores configTimestamp. When capability bit 57 is set the device is
                            // listed as locked, otherwise as unlocked.
                            if (ConfigurationManager.isSmartDevice(dev.model))
                            {
                                if (dev.bitCapabilities.Get(57))
                                {
                                    mlistDevicesLocked.Add(dev);
                                }
                                else
                                {
                                    mlistDevicesUnlocked.Add(dev);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// True once create() has run. Dispose() does not reset it.
        /// </summary>
        public static Boolean isInstanciated()
        {
            return mInstance != null;
        }
        /// <summary>
        /// Always returns true. Calling it again builds a new instance and overwrites the stored
        /// one without disposing the old one.
        /// </summary>
        public static bool create()
        {
            mInstance = new ProvisioningWrapper();
            return true;
        }
        /// <summary>
        /// Unsubscribes from both UPTKManager events and stops the timer, so no further rebuilds
        /// happen. The lists and counters keep their last values.
        /// </summary>
        public void Dispose()
        {
            UPTKManager.Instance.DeviceEnumerateComplete -= ProvisioningDeviceEnumerateComplete;
            UPTKManager.Instance.DevicesMapChanged -= ProvisioningDevicesMapChanged;


            if (mTimer != null)
            {
                mTimer.Stop();
                mTimer.Dispose();
            }
        }
        /// <summary>
        /// Defers all work to the timer by only marking the statistics dirty.
        /// </summary>
        public void ProvisioningDeviceEnumerateComplete(object sender, EventArgs e)
        {
            lock (mLock)
            {
                mStatsNeedUpdate = true;
            }
        }
        /// <summary>
        /// Does the same as the enumeration handler, so either event leads to one rebuild on the
        /// next tick.
        /// </summary>
        public void ProvisioningDevicesMapChanged(object sender, EventArgs e)
        {
            lock (mLock)
            {
                mStatsNeedUpdate = true;
            }
        }

    }

}
