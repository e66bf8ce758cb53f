/*
 * Drives backup, restore, automatic-backup scheduling and USB storage handling on a server by
 * sending standard-interface command messages under one component name and waiting for the
 * correlated replies. The public do* methods need the server info that init sets. They hand off to
 * StdInt* methods, which join the parameters with pipes, send through sendStandardInterfaceMessage
 * and wait up to 5 seconds for the matching reply on the subscriber. Each then raises an event
 * and/or changes state. Backup and restore finish later: the subscriber's message handler turns
 * backupProcessed, restoreUploaded and restoreProcessed notifications into events and state
 * changes. The subscriber is created the first time device enumeration starts with a selected
 * interface. Until then sends return -1, waits are skipped and commands report false.
 */
using System;
using IITShared;
using USharpShared;
using UPTK_Extension;
using FensaRa;
using FensaRa.Uptk;
using BrinoRex.Projects;
using System.IO;
using IPSStandardMessage = UPTK_Extension.UPTK_Extension_Wrapper.IPSStandardMessage;

namespace BrinoRex
{
    public class BackupRestoreModel : IDisposable
    {
        /// <summary>
        /// Immutable pair of mount point and free space, built from each "mountPoint:freeSpace"
        /// entry of a getUSBDevices reply.
        /// </summary>
        public class USBStorageInfo
        {
            public string MountingPoint { get; }
            public Int64 FreeSpace { get; }

            public USBStorageInfo(string mp, Int64 fs)
            {
                this.MountingPoint = mp;
                this.FreeSpace = fs;
            }
        }
        /// <summary>
        /// Changed only through changeState. A backup goes IDLE, BACKUP_STARTED, then IDLE on
        /// backupProcessed. A restore goes IDLE, RESTORE_UPLOAD, RESTORE_BEING_APPLIED on
        /// restoreUploaded, then IDLE on restoreProcessed.
        /// </summary>
        public enum _States
        {
            STATE_IDLE = 0,
            STATE_BACKUP_STARTED,
            STATE_RESTORE_UPLOAD,
            STATE_RESTORE_BEING_APPLIED,
        };

        /// <summary>
        /// Sent to the server as the text "none", "daily" or "weekly", and parsed back from the
        /// same words.
        /// </summary>
        public enum eAutoConfigInterval
        {
            eAutoConfigIntervalNone = 0,
            eAutoConfigIntervalDaily,
            eAutoConfigIntervalWeekly
        };

        /// <summary>
        /// Remount becomes sub-command "remount" and also makes the preliminary device listing send
        /// remount flag 1; Unmount becomes "unmount"; Format becomes "clear".
        /// </summary>
        public enum eConfigUSBDeviceOperation
        {
            eUSBDeviceRemount = 0,
            eUSBDeviceUnmount = 1,
            eUSBDeviceFormat = 2
        };

        /// <summary>
        /// Stamped on every outgoing message, used for both notification subscriptions, and checked
        /// on incoming messages so only this component's traffic is handled.
        /// </summary>
        private const string BACKUPRESTORE_STDINT_COMPONENT = "BRS_STANDARD_INTERFACE";

        /// <summary>
        /// Set by init. Its mac is the first parameter of every command, and while it is null every
        /// do* method returns false without sending anything.
        /// </summary>
        NorviDorServerInfo mServerInfo = null;
        /// <summary>
        /// Created at most once by checkAndSetSubscription; while null nothing is sent and no reply
        /// is awaited.
        /// </summary>
        internal PubSubSubscriber_StdInt _StdIntSubscriber = null;
        _States _State = _States.STATE_IDLE;
        public _States State { get { return this._State; } }

        public event EventHandler ChangedStatus;
        protected virtual void OnChangedStatus()
        {
            // Invoke the event in a thread-safe way
            ChangedStatus?.Invoke(this, new EventArgs());
        }

        // Declare a delegate
        public delegate void BackupDoneHandler(object sender, bool success, string backupPath, long backupSize, string errorCode);

        // Declare an event using the delegate. 
        public event BackupDoneHandler BackupDone;


        // Raise the event
        protected virtual void onBackupDone(bool success, string backupPath, long backupSize, string errorCode)
        {
            BackupDone?.Invoke(this, success, backupPath, backupSize, errorCode);
        }

        // Declare a delegate
        public delegate void RestoreDoneHandler(object sender, bool success);

        // Declare an event using the delegate. 
        public event RestoreDoneHandler RestoreDone;

        // Raise the event
        protected virtual void onRestoreDone(bool success)
        {
            RestoreDone?.Invoke(this, success);
        }

        // Declare a delegate
        public delegate void RestoreUploadDoneHandler(object sender, bool success);

        // Declare an event using the delegate. 
        public event RestoreDoneHandler RestoreUploadDone;

        // Raise the event
        protected virtual void onRestoreUploadDone(bool success)
        {
            RestoreUploadDone?.Invoke(this, success);
        }

        // Declare a delegate
        public delegate void AutoConfigDoneHandler(object sender, bool success);

        // Declare an event using the delegate. 
        public event RestoreDoneHandler AutoConfigDone;

        // Raise the event
        protected virtual void onAutoConfigDone(bool success)
        {
            AutoConfigDone?.Invoke(this, success);
        }

        // Declare a delegate
        public delegate void USBDeviceListReadyHandler(object sender, bool success, USBStorageInfo[] list);

        // Declare an event using the delegate. 
        public event USBDeviceListReadyHandler USBDeviceListReady;

        // Raise the event
        public virtual void onUSBDeviceListReady(bool success, USBStorageInfo[] list)
        {
            USBDeviceListReady?.Invoke(this, success, list);
        }

        // Declare a delegate
        public delegate void AutomaticBackupConfigReadyHandler(object sender, bool success, int hour, int minute, eAutoConfigInterval interval, bool backupLogs, string usbPath);

        // Declare an event using the delegate. 
        public event AutomaticBackupConfigReadyHandler AutomaticBackupConfigReady;

        // Raise the event
        public virtual void onAutomaticBackupConfigReady(bool success, int hour, int minute, eAutoConfigInterval interval, bool backupLogs, string usbPath)
        {
            AutomaticBackupConfigReady?.Invoke(this, success, hour, minute, interval, backupLogs, usbPath);
        }

        // Declare a delegate
        public delegate void USBDeviceOpDoneHandler(object sender, bool success, eConfigUSBDeviceOperation cmd, string absPath);

        // Declare an event using the delegate. 
        public event USBDeviceOpDoneHandler USBDeviceOpDone;

        // Raise the event
        protected virtual void onUSBDeviceOpDone(bool success, eConfigUSBDeviceOperation cmd, string absPath)
        {
            USBDeviceOpDone?.Invoke(this, success, cmd, absPath);
        }

        /// <summary>
        /// Registers for enumeration starts, which is where the subscriber gets created; the
        /// constructor itself sends nothing to the server.
        /// </summary>
        public BackupRestoreModel()
        {
            UPTKManager.Instance.DeviceEnumerateStart += Instance_DeviceEnumerateStart;
            Logger.log("BackupRestoreModel::CTOR");
        }

        /// <summary>
        /// Runs on every enumeration start. Without a selected interface it does nothing, so a
        /// later enumeration can still set up the subscription.
        /// </summary>
        public void Instance_DeviceEnumerateStart(object sender, EventArgs e)
        {
            if (UPTKManager.Instance.SelectedInterface != null)
                checkAndSetSubscription();
        }

        /// <summary>
        /// Server info must be assigned before doGetUSBDevices, or that call returns false without
        /// sending. The listing is reported through USBDeviceListReady. ChangedStatus fires only if
        /// the state was not already IDLE.
        /// </summary>
        public void init()
        {
            this.mServerInfo = Models.Instance.ModelDiagnostic.ServerInfo;

            doGetUSBDevices(false);

            changeState(_States.STATE_IDLE);
        }
        public void Dispose()
        {
            Logger.log("BackupRestore Model disposed.");

            if (this._StdIntSubscriber != null)
                this._StdIntSubscriber.Dispose();
        }
        /// <summary>
        /// The null check makes this run once, however many enumerations happen. The new subscriber
        /// is linked to the shared publisher and this class's handler. Then the component is
        /// registered both with the wrapper and as a subscriber topic, after which sends and waits
        /// can proceed.
        /// </summary>
        private void checkAndSetSubscription()
        {
            if (this._StdIntSubscriber == null)
            {
                this._StdIntSubscriber = new PubSubSubscriber_StdInt();
                this._StdIntSubscriber.setPublisher(UPTKManager.Instance.StdIntPublisher);
                this._StdIntSubscriber.NewSubscriberMessage += _StdIntSubscriber_NewSubscriberMessage;

                UPTK_Extension_Wrapper.SubscribeStandardInterfaceNotification(BACKUPRESTORE_STDINT_COMPONENT);
                _StdIntSubscriber.subscribeToTopic(BACKUPRESTORE_STDINT_COMPONENT);
            }
        }
        /// <summary>
        /// True means the server accepted the request and the state is BACKUP_STARTED; the finished
        /// archive is reported later through BackupDone.
        /// </summary>
        public bool doBackup(bool backupLogs, string savePath)
        {
            bool ret = false;

            if (this.mServerInfo != null)
            {
                // FileInfo supplies the full path, so a relative savePath still yields a root such
                // as "C:\" for GetTotalFreeSpace.
                var backupTo = new FileInfo(savePath);
                // This is the free space of the local drive holding savePath, or -1 when no ready
                // drive matches; either value goes to the server as the size limit.
                var maxBackupSize = GetTotalFreeSpace(Path.GetPathRoot(backupTo.FullName));

                string localPath = savePath;
                ret = StdIntBackup(backupLogs, this.mServerInfo.mac, maxBackupSize, localPath);
            }
            return ret;
        }
        /// <summary>
        /// The local file must exist, and its length in bytes is sent with it. True means the
        /// upload phase began (RESTORE_UPLOAD); RestoreUploadDone and RestoreDone arrive later as
        /// notifications.
        /// </summary>
        public bool doRestore(string localPath)
        {
            bool ret = false;

            if (this.mServerInfo != null && File.Exists(localPath))
            {
                var zipData = new FileInfo(localPath);
                ret = StdIntRestore(this.mServerInfo.mac, zipData.Length, localPath);
            }
            return ret;
        }
        /// <param name="hour">0..24</param>
        /// <param name="minute">0..60</param>
        public bool doAutoBackupConfig(eAutoConfigInterval interval, string absPath, int hour, int minute, bool backupLogs)
        {
            // Neither a failed range check nor missing server info reaches StdIntAutoBackupConfig,
            // so in those cases AutoConfigDone is not raised.
            bool ret = false;

            // Bounds are inclusive, so 24 and 60 pass, matching the documented 0..24 and 0..60
            // ranges.
            if (this.mServerInfo != null && hour >= 0 && hour <= 24 && minute >= 0 && minute <= 60)
            {
                ret = StdIntAutoBackupConfig(this.mServerInfo.mac, interval, absPath, hour, minute, backupLogs);
            }
            return ret;
        }
        /// <summary>
        /// The configuration itself arrives through AutomaticBackupConfigReady, which is raised
        /// only when server info is present.
        /// </summary>
        public bool doGetAutomaticBackupConfig()
        {
            bool ret = false;

            if (this.mServerInfo != null)
            {
                ret = StdIntGetAutomaticBackupConfig(this.mServerInfo.mac);
            }
            return ret;
        }
        /// <summary>
        /// remount is passed to the server as sub-command "1" or "0"; the result comes through
        /// USBDeviceListReady.
        /// </summary>
        public bool doGetUSBDevices(bool remount)
        {
            bool ret = false;

            if (this.mServerInfo != null)
            {
                ret = StdIntGetUSBDevices(this.mServerInfo.mac, remount);
            }
            return ret;
        }
        /// <summary>
        /// The mount point is first confirmed against a fresh device list before the operation is
        /// sent.
        /// </summary>
        public bool doConfigUSBDevice(eConfigUSBDeviceOperation operation, string absPath)
        {
            bool ret = false;

            if (this.mServerInfo != null)
            {
                ret = StdIntConfigUSBDevice(operation, this.mServerInfo.mac, absPath);
            }
            return ret;
        }
        /// <summary>
        /// Matches drive.Name exactly against the root string, for example "D:\"; returns -1 when
        /// no ready drive has that name.
        /// </summary>
        private Int64 GetTotalFreeSpace(string driveName)
        {
            foreach (var drive in DriveInfo.GetDrives())
            {
                if (drive.IsReady && drive.Name == driveName)
                {
                    return drive.TotalFreeSpace;
                }
            }
            return -1;
        }

        /// <summary>
        /// Parameters go out as MAC|maxSize|path with the logs flag as sub-command.
        /// </summary>
        private bool StdIntBackup(bool backupLogs, string serverMAC, Int64 maxSize, string localPath)
        {
            bool ret = false;

            string backupLogsStr = "0";
            if (backupLogs)
                backupLogsStr = "1";


            // The server side uses forward slashes; backupProcessed turns them back into
            // backslashes.
            localPath = localPath.Replace('\\', '/');

            // For example, a maxSize of 5000000000 and path D:/bk/x.zip give the parameter string
            // mac|5000000000|D:/bk/x.zip.
            string[] parameters = { serverMAC, maxSize.ToString(), localPath };

            int currentCorrelationId = sendStandardInterfaceMessage("backup", backupLogsStr, parameters);

            IPSStandardMessage response = new IPSStandardMessage();

            // A timeout, a missing subscriber or a non-OK reply all return false, leave the state
            // unchanged and raise no BackupDone.
            if (_StdIntSubscriber != null && _StdIntSubscriber.waitForStdIntResponse(currentCorrelationId, (5 * 1000), ref response))
            {
                if (response.response == UPTK_Extension_Wrapper.RESPONSE_OK)
                {
                    // The state moves here, on acceptance, well before the completion notification
                    // resets it.
                    changeState(_States.STATE_BACKUP_STARTED);
                    ret = true;
                }
            }

            return ret;
        }
        private bool StdIntRestore(string serverMAC, Int64 backupSize, string localPath)
        {
            bool ret = false;


            // Unlike backup, the order here is path before size, and the path's slashes are sent
            // unchanged.
            string[] parameters = { serverMAC, localPath, backupSize.ToString() };

            int currentCorrelationId = sendStandardInterfaceMessage("restore", "", parameters);

            IPSStandardMessage response = new IPSStandardMessage();

            // A failed or timed-out request leaves the state as it was and raises no restore
            // event.
            if (_StdIntSubscriber != null && _StdIntSubscriber.waitForStdIntResponse(currentCorrelationId, (5 * 1000), ref response))
            {
                if (response.response == UPTK_Extension_Wrapper.RESPONSE_OK)
                {
                    changeState(_States.STATE_RESTORE_UPLOAD);
                    ret = true;
                }
            }

            return ret;
        }
        private bool StdIntAutoBackupConfig(string serverMAC, eAutoConfigInterval interval, string absPath, int hour, int minute, bool backupLogs)
        {
            bool ret = false;

            string intervalStr = "";
            int backupLogsInt = 0;


            if (backupLogs)
                backupLogsInt = 1;
            // None and any value outside the enum both send "none".
            switch (interval)
            {
                case eAutoConfigInterval.eAutoConfigIntervalDaily: intervalStr = "daily"; break;
                case eAutoConfigInterval.eAutoConfigIntervalWeekly: intervalStr = "weekly"; break;
                case eAutoConfigInterval.eAutoConfigIntervalNone:
                default: intervalStr = "none"; break;
            }
            // For example, a daily schedule at 2:30 with logs sends sub-command "1" and parameters
            // mac|daily|path|2|30.
            string[] parameters = { serverMAC, intervalStr, absPath, hour.ToString(), minute.ToString() };

            int currentCorrelationId = sendStandardInterfaceMessage("autoBackupConfig", backupLogsInt.ToString(), parameters);

            IPSStandardMessage response = new IPSStandardMessage();

            if (_StdIntSubscriber != null && _StdIntSubscriber.waitForStdIntResponse(currentCorrelationId, (5 * 1000), ref response))
            {
                ret = response.response == UPTK_Extension_Wrapper.RESPONSE_OK;
            }

            // The event and the reset to IDLE happen whatever the outcome, including a timeout.
            onAutoConfigDone(ret);

            changeState(_States.STATE_IDLE);

            return ret;
        }
        private bool StdIntGetAutomaticBackupConfig(string serverMAC)
        {
            bool ret = false;

            string[] parameters = { serverMAC };

            int currentCorrelationId = sendStandardInterfaceMessage("getAutomaticBackupConfig", "", parameters);

            IPSStandardMessage response = new IPSStandardMessage();

            // These defaults (none, 0:00, no logs, empty path) are what the event reports when the
            // wait fails or fields are missing.
            eAutoConfigInterval interval = eAutoConfigInterval.eAutoConfigIntervalNone;
            string backupPath = "";
            int hour = 0, // 0..24
                minute = 0; // 0..60
            bool backupLogs = false;

            if (_StdIntSubscriber != null && _StdIntSubscriber.waitForStdIntResponse(currentCorrelationId, (5 * 1000), ref response))
            {
                ret = response.response == UPTK_Extension_Wrapper.RESPONSE_OK;
                if (ret)
                {
                    // sData holds "hour,minute,interval,logs[,path]". For example,
                    // "2,30,weekly,1,/mnt/usb" yields 2:30 weekly with logs to /mnt/usb. Interval
                    // text other than daily or weekly stays None, and a non-numeric hour, minute
                    // or logs field makes Int32.Parse throw before the event is raised.
                    string[] temp = response.sData.Split(',');
                    if (temp.Length >= 4)
                    {
                        hour = Int32.Parse(temp[0]);
                        minute = Int32.Parse(temp[1]);
                        if (temp[2].Equals("daily"))
                            interval = eAutoConfigInterval.eAutoConfigIntervalDaily;
                        else if (temp[2].Equals("weekly"))
                            interval = eAutoConfigInterval.eAutoConfigIntervalWeekly;

                        // Only the exact value 1 enables log backup.
                        backupLogs = Int32.Parse(temp[3]) == 1;
                    }
                    // The path needs a fifth field and is read on its own, so a reply with four
                    // fields reports an empty path.
                    if (temp.Length >= 5)
                    {
                        backupPath = temp[4];
                    }
                }
            }

            onAutomaticBackupConfigReady(ret, hour, minute, interval, backupLogs, backupPath);

            changeState(_States.STATE_IDLE);

            return ret;
        }
        private bool StdIntGetUSBDevices(string serverMAC, bool remount)
        {
            bool ret = false;

            string remountStr = "0";
            if (remount)
                remountStr = "1";

            // Only the MAC is passed; the remount request travels as the sub-command.
            string[] parameters = { serverMAC };

            int currentCorrelationId = sendStandardInterfaceMessage("getUSBDevices", remountStr, parameters);

            IPSStandardMessage response = new IPSStandardMessage();
            var lstDevices = new System.Collections.Generic.List<USBStorageInfo>();
            if (_StdIntSubscriber != null && _StdIntSubscriber.waitForStdIntResponse(currentCorrelationId, (5 * 1000), ref response))
            {
                ret = response.response == UPTK_Extension_Wrapper.RESPONSE_OK;
                if (ret)
                {
                    // Entries are comma-separated "mountPoint:freeSpace" pairs. For example,
                    // "/mnt/a:1024,/mnt/b:2048" gives two devices. Entries that do not split into
                    // exactly two parts, including the single empty entry from an empty sData, are
                    // skipped, and a non-numeric size throws.
                    string[] temp = response.sData.Split(',');
                    foreach (var minfo1 in temp)
                    {
                        var minfo = minfo1.Split(':');
                        if (minfo.Length == 2)
                        {
                            lstDevices.Add(new USBStorageInfo(minfo[0], Int64.Parse(minfo[1])));
                        }
                    }
                }
            }

            // On failure listeners get an empty array, not null.
            onUSBDeviceListReady(ret, lstDevices.ToArray());

            changeState(_States.STATE_IDLE);

            return ret;
        }
        /// <summary>
        /// Makes two round trips: a device listing (sent as remount when the operation is a
        /// remount) to confirm absPath is still mounted, then configUSBDevice. This listing does
        /// not raise USBDeviceListReady.
        /// </summary>
        private bool StdIntConfigUSBDevice(eConfigUSBDeviceOperation operation, string serverMAC, string absPath)
        {
            bool ret = false;
            string[] parameters = { serverMAC };
            int remount = 0;
            if (operation == eConfigUSBDeviceOperation.eUSBDeviceRemount)
                remount = 1;

            int currentCorrelationId = sendStandardInterfaceMessage("getUSBDevices", remount.ToString(), parameters);

            IPSStandardMessage response = new IPSStandardMessage();
            var lstDevices = new System.Collections.Generic.List<USBStorageInfo>();
            if (_StdIntSubscriber != null && _StdIntSubscriber.waitForStdIntResponse(currentCorrelationId, (5 * 1000), ref response))
            {
                ret = response.response == UPTK_Extension_Wrapper.RESPONSE_OK;
                if (ret)
                {
                    string[] temp = response.sData.Split(',');
                    foreach (var minfo1 in temp)
                    {
                        var minfo = minfo1.Split(':');
                        if (minfo.Length == 2)
                        {
                            lstDevices.Add(new USBStorageInfo(minfo[0], Int64.Parse(minfo[1])));
                        }
                    }
                }
            }

            bool found = false;

            var minfos = lstDevices.ToArray();
            for (int i = 0; i < minfos.Length; i++)
            {
                // Exact, case-sensitive ordinal comparison with the mount point as the server
                // reported it.
                if (minfos[i].MountingPoint.Equals(absPath))
                {
                    found = true;
                    break;
                }
            }

            if (found)
            {
                // Parameters go out as MAC|absPath, with the operation name as sub-command.
                string[] parameters1 = { serverMAC, absPath };
                string cmd = "";
                switch (operation)
                {
                    case eConfigUSBDeviceOperation.eUSBDeviceUnmount: cmd = "unmount"; break;
                    case eConfigUSBDeviceOperation.eUSBDeviceFormat: cmd = "clear"; break;
                    case eConfigUSBDeviceOperation.eUSBDeviceRemount:
                    default: cmd = "remount"; break;
                }
                currentCorrelationId = sendStandardInterfaceMessage("configUSBDevice", cmd, parameters1);

                response = new IPSStandardMessage();
                // Cleared so the returned result reflects only the configUSBDevice reply, not the
                // earlier listing.
                ret = false;
                if (_StdIntSubscriber.waitForStdIntResponse(currentCorrelationId, (5 * 1000), ref response))
                {
                    ret = response.response == UPTK_Extension_Wrapper.RESPONSE_OK;
                }

                onUSBDeviceOpDone(ret, operation, absPath);
            }
            else
            {
                // This branch also covers a failed listing. ret still holds the listing outcome,
                // so the event can carry true with an empty path when the listing worked but
                // absPath was absent; the empty path marks this case.
                Logger.log("Mounting point " + absPath + " doesn't exist anymore!");
                onUSBDeviceOpDone(ret, operation, "");
            }

            changeState(_States.STATE_IDLE);

            return ret;
        }
        /// <summary>
        /// Convenience overload sending an empty sub-command.
        /// </summary>
        private int sendStandardInterfaceMessage(string cmd, string[] parameters)
        {
            return sendStandardInterfaceMessage(cmd, "", parameters);
        }
        /// <summary>
        /// Returns -1 without sending when there is no subscriber. Every wait in this class happens
        /// only after the subscriber was found non-null, so -1 is never awaited.
        /// </summary>
        private int sendStandardInterfaceMessage(string cmd, string subCmd, string[] parameters)
        {
            int correlationId = -1;

            if (this._StdIntSubscriber != null)
            {
                IPSStandardMessage msg = new IPSStandardMessage();
                msg.component = BACKUPRESTORE_STDINT_COMPONENT;

                msg.command = cmd;
                msg.subCommand = subCmd;
                msg.parameter = "";
                // Joins with '|' and drops the trailing one. For example, {"a","b"} becomes "a|b",
                // and an empty array becomes "".
                if (parameters != null)
                {
                    foreach (string param in parameters)
                    {
                        msg.parameter += param + "|";
                    }
                    if (msg.parameter.Length > 0)
                        msg.parameter = msg.parameter.Substring(0, msg.parameter.Length - 1);
                }
                // The correlation id returned here is what waitForStdIntResponse matches the reply
                // against.
                correlationId = msg.SendCommand();
            }

            return correlationId;
        }
        /// <summary>
        /// Logs every message but acts only on this component while the selected interface exists
        /// and is connected; anything else is dropped.
        /// </summary>
        private void _StdIntSubscriber_NewSubscriberMessage(object sender, IPSStandardMessage newmsg)
        {
            Logger.log(newmsg.ToString());

            if (newmsg.component == BACKUPRESTORE_STDINT_COMPONENT)
            {
                string[] parameters = newmsg.parameter.Split('|');
                if (parameters.Length > 0)
                {
                    bool success = newmsg.response == UPTK_Extension_Wrapper.RESPONSE_OK;
                    var iface = UPTKManager.Instance.SelectedInterface;
                    if (iface != null)
                    {
                        if (iface.IsConnected)
                        {
                            if (newmsg.command == "backupProcessed")
                            {
                                // Needs at least three pipe fields. For example,
                                // "mac|D:/bk/x.zip|1048576" gives path D:\bk\x.zip and size
                                // 1048576. sData is passed on as the error code.
                                var serverLocalPath = parameters[1];
                                var backupSize = Int64.Parse(parameters[2]);
                                serverLocalPath = serverLocalPath.Replace('/', '\\');
                                onBackupDone(success, serverLocalPath, backupSize, newmsg.sData);

                                changeState(_States.STATE_IDLE);
                            }
                            else if (newmsg.command == "restoreUploaded")
                            {
                                onRestoreUploadDone(success);
                                // Moves to RESTORE_BEING_APPLIED even when the upload reply
                                // reports failure.
                                changeState(_States.STATE_RESTORE_BEING_APPLIED);
                            }
                            else if (newmsg.command == "restoreProcessed")
                            {
                                onRestoreDone(success);
                                changeState(_States.STATE_IDLE);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Repeated transitions to the current state are ignored, so ChangedStatus fires only on
        /// real changes.
        /// </summary>
        private void changeState(_States newstate)
        {
            if (newstate != this._State)
            {
                Logger.log("BackupRestoreModel new state:" + newstate.ToString());
                this._State = newstate;
                this.OnChangedStatus();
            }
        }
    }
}
