/*
 * Handles owner (administrator) and installer key changes on a connected system and follows each
 * change until the devices report it. LockSystem, Unlocksystem and ChangeInstallerPassword first
 * make sure a local configuration matches the system, importing one from a device when needed.
 * They then distribute the new key through UPTK_Extension_Wrapper and call startOperation.
 * startOperation runs a one-second timer that counts down from 90 and watches the device lists of
 * Models.Instance.ModelDiagnostic; endOperation stops it, may import keys and configuration from a
 * server, updates the project password and turns the distribution capabilities off again.
 * LockSystemIfNeeded and LockSystemBeforeDistribution lock a system still on the default password
 * with a generated one, serialized by a static semaphore.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using FensaRa.Uptk;
using USharpShared;
using System.Windows.Forms;
using IITShared;
using UPTK_Extension;
using Newtonsoft.Json;
using System.Threading.Tasks;
using System.Collections.Concurrent;


namespace BrinoRex
{
    public class SecurityModel : IDisposable, ModelBase
    {
        /// <summary>
        /// Static, so every SecurityModel instance shares it; with a count of one it lets only one
        /// of LockSystemIfNeeded's background task and LockSystemBeforeDistributionAsync run its
        /// lock attempts at a time.
        /// </summary>
        private static readonly SemaphoreSlim _lockSystemSemaphore = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Topic names the subscriber listens on; the first is also registered for
        /// standard-interface notifications in the constructor.
        /// </summary>
        private const string IPS_SECURITY_STANDARD_INTERFACE = "IPS_SECURITY_STANDARD_INTERFACE";
        private const string IPS_SECURITY_STANDARD_INTERFACE_NOTIFY = "IPS_SECURITY_STANDARD_INT_NOTIFY";

        /// <summary>
        /// Lifecycle of the model: STATE_NONE after init, STATE_CONNECTED when provisioning starts
        /// on a connected interface or after reset, STATE_DEVICES when the device map changes while
        /// connected, STATE_OPERATION while the timer runs and STATE_COMPLETED after endOperation.
        /// </summary>
        public enum _States
        {
            STATE_NONE,
            STATE_CONNECTED,
            STATE_DEVICES,
            STATE_OPERATION,
            STATE_COMPLETED,
       }

        /// <summary>
        /// Set by the public entry points before any work; the timer tick and endOperation branch
        /// on it to decide when an operation is finished and what to import afterward.
        /// </summary>
        public enum _SecurityOperationTypes
        {
            OP_TYPE_NONE,
            OP_TYPE_LOCK,
            OP_TYPE_UNLOCK,
            OP_TYPE_INSTALLER

        }

        /// <summary>
        /// One-second timer created by startOperation and disposed and set to null by endOperation,
        /// so it is null whenever no operation runs.
        /// </summary>
        private System.Threading.Timer _tmrOperation;
        /// <summary>
        /// Length of an operation in ticks: 0 until the first startOperation, then 90; exposed as
        /// ProgressMaxValue.
        /// </summary>
        private int _TotIntervalTmroperation;
        /// <summary>
        /// Remaining ticks, counted down from _TotIntervalTmroperation to 0 and exposed as
        /// Progress, so Progress falls rather than rises while an operation runs.
        /// </summary>
        private int _cntIntervalOperation;

        private _States _state;

        private PubSubSubscriber_StdInt _StdIntSubscriber;
        /// <summary>
        /// Local key timestamp read after a successful installer key distribution; here it is only
        /// logged.
        /// </summary>
        private long _localKeyTs;

        /// <summary>
        /// Counts installer-operation ticks on which no device had an older or newer password;
        /// compared against STABILITY_COUNTER_SECONDS_MAX in the tick.
        /// </summary>
        private int _stabilityCounter;
        private const int STABILITY_COUNTER_SECONDS_MAX =3;

        private _SecurityOperationTypes _optype;
        public _SecurityOperationTypes OpType {
            get {
                return _optype;
            }
        }

        public int ProgressMaxValue
        {
            get
            {
                return _TotIntervalTmroperation;
            }
        }
        public int Progress
        {
            get
            {
                return _cntIntervalOperation;
            }
        }

        public event EventHandler ChangedStatus;
        public _States State
        {
            get { return _state; }
        }
        /// <summary>
        /// Set from the error argument of endOperation and cleared by startOperation.
        /// </summary>
        bool _OperationCompletedWithError;

        protected virtual void OnChangedStatus()
        {
            if (ChangedStatus != null)
                ChangedStatus(this, new EventArgs());
        }

        /// <summary>
        /// Raised from the timer tick once an installer password distribution is seen as complete,
        /// with the new installer password as argument.
        /// </summary>
        public delegate void InstallerPasswordChangedHandler(object sender, string newInstallerPwd);
        public event InstallerPasswordChangedHandler InstallerPasswordChanged;
        protected virtual void OnInstallerPasswordChanged(string _PwdInstaller)
        {
            if (InstallerPasswordChanged != null)
                InstallerPasswordChanged(this, _PwdInstaller);
        }

        /// <summary>
        /// Raised on every device map change, whatever the current state.
        /// </summary>
        public event EventHandler ChangedLockStatus;
        protected virtual void OnChangedLockStatus()
        {
            if (ChangedLockStatus != null)
                ChangedLockStatus(this, new EventArgs());
        }

        public event EventHandler ChangedNumbers;
        protected virtual void OnChangedNumbers()
        {
            if (ChangedNumbers != null)
                ChangedNumbers(this, new EventArgs());
        }

        public event EventHandler OperationProgress;
        protected virtual void OnOperationProgress()
        {
            if (OperationProgress != null)
                OperationProgress(this, new EventArgs());
        }

        public bool OperationCompletedWithError {
            get {
                return _OperationCompletedWithError;
            }
        }



        /// <summary>
        /// Value last computed by setEnabledDisabled; true until the first evaluation says
        /// otherwise.
        /// </summary>
        public bool Enabled {
            get {
                return _Enabled;
            }
        }

        public string DisabledText {
            get {
                return _DisabledText;
            }
        }

        public event EventHandler ChangedEnabledDisabled;
        protected virtual void OnChangedEnabledDisabled()
        {
            if (ChangedEnabledDisabled != null)
                ChangedEnabledDisabled(this, new EventArgs());
        }

        /// <summary>
        /// Owner password of the current operation: the new password for lock and unlock, the owner
        /// password passed to ChangeInstallerPassword for installer changes. endOperation uses it
        /// to import remote keys and to set the project administrator password.
        /// </summary>
        private string _newAdminPwd = "";
        /// <summary>
        /// Installer password stored by ChangeInstallerPassword; passed on through
        /// InstallerPasswordChanged and onConfigurationImported.
        /// </summary>
        private string _PwdInstaller = "";
        private bool _Enabled=true;
        private string _DisabledText="";

        /// <summary>
        /// Hooks UPTKManager provisioning and device-map events and subscribes a standard-interface
        /// subscriber to both security topics. Events of the application and configuration models
        /// are attached separately by attachApplicationModel.
        /// </summary>
        public SecurityModel()
        {
            UPTKManager.Instance.ProvisioningStarted += new EventHandler(Instance_ProvisioningStarted);
            UPTKManager.Instance.DevicesMapChanged += new EventHandler(Instance_DevicesMapChanged);
            _StdIntSubscriber = new PubSubSubscriber_StdInt();
            _StdIntSubscriber.setPublisher(UPTKManager.Instance.StdIntPublisher);
            UPTK_Extension_Wrapper.SubscribeStandardInterfaceNotification(IPS_SECURITY_STANDARD_INTERFACE);
            _StdIntSubscriber.subscribeToTopic(IPS_SECURITY_STANDARD_INTERFACE);
            _StdIntSubscriber.subscribeToTopic(IPS_SECURITY_STANDARD_INTERFACE_NOTIFY);
            _StdIntSubscriber.NewSubscriberMessage += new PubSubSubscriber_StdInt.NewSubscriberMessageHandler(_StdIntSubscriber_NewSubscriberMessage);
            _TotIntervalTmroperation = 0;
            _cntIntervalOperation = 0;

            _Enabled = true;
            _DisabledText = "";
        }

        ~SecurityModel()
        {
        

        }

        public void Dispose()
        {
            Logger.log("Security Model disposed.");
            if (_StdIntSubscriber != null)
            {
                _StdIntSubscriber.Dispose();
            }
        }

        /// <summary>
        /// Counts devices whose password is the same as, older than or newer than the reference,
        /// leaving out device types listed in ignorelist and, when inconfig is true, devices whose
        /// configTimestamp differs from currentTimestamp. Each list is walked through a ToList
        /// snapshot so items can be removed from the list itself without breaking the enumeration.
        /// Example: with ignorelist {2}, inconfig false and a same list of device types 1, 2 and 3,
        /// same comes out as 2.
        /// </summary>
        private void NumDevicesForPasswordStates(List<int> ignorelist, long currentTimestamp, out int same, out int older, out int newer, bool inconfig=false)
        {
            List<DeviceDescriptorExtended> same_list = Models.Instance.ModelDiagnostic.ListDevicesWithSamePassword;
            List<DeviceDescriptorExtended> older_list = Models.Instance.ModelDiagnostic.ListDevicesWithOlderPassword;
            List<DeviceDescriptorExtended> newer_list = Models.Instance.ModelDiagnostic.ListDevicesWithNewerPassword;

            foreach (DeviceDescriptorExtended d in same_list.ToList())
            {
                if (ignorelist.Contains<int>((int)d.dev_type) || (inconfig && (d.configTimestamp != currentTimestamp))) //remove from list if device is in ignorelist
                    same_list.Remove(d);
            }
            foreach (DeviceDescriptorExtended d in older_list.ToList())
            {
                if (ignorelist.Contains<int>((int)d.dev_type) || (inconfig && (d.configTimestamp != currentTimestamp))) //remove from list if device is in ignorelist
                    older_list.Remove(d);
            }
            foreach (DeviceDescriptorExtended d in newer_list.ToList())
            {
                if (ignorelist.Contains<int>((int)d.dev_type) || (inconfig && (d.configTimestamp != currentTimestamp))) //remove from list if device is in ignorelist
                    newer_list.Remove(d);
            }

            same = same_list.Count;
            older = older_list.Count;
            newer = newer_list.Count;
        }

        /// <summary>
        /// Moves from STATE_CONNECTED to STATE_DEVICES only; in any other state the map change just
        /// notifies lock-status listeners and re-evaluates the enabled flag.
        /// </summary>
        private void Instance_DevicesMapChanged(object sender, EventArgs e)
        {
            if (_state == _States.STATE_CONNECTED)
            {
                changeState(_States.STATE_DEVICES);
            }

            OnChangedLockStatus();
            setEnabledDisabled();
        }

        /// <summary>
        /// Enters STATE_CONNECTED only when a selected interface exists and reports it is
        /// connected; otherwise the state is left as it is.
        /// </summary>
        private void Instance_ProvisioningStarted(object sender, EventArgs e)
        {

            InterfaceDefinition idef = UPTKManager.Instance.SelectedInterface;
            if ((idef != null) && (idef.IsConnected))
            {
                changeState(_States.STATE_CONNECTED);
            }

        }

        /// <summary>
        /// Resets the state to STATE_NONE and raises ChangedStatus.
        /// </summary>
        public void init()
        {
            changeState(_States.STATE_NONE);
        }

        /// <summary>
        /// Unlocking is a lock run that sets the owner key back to the fixed default administrator
        /// password. Passing lockop false keeps _optype at OP_TYPE_UNLOCK, so the tick waits for no
        /// locked devices and endOperation restores the default project password.
        /// </summary>
        public bool Unlocksystem(string actualadminpwd)
        {
            _optype = _SecurityOperationTypes.OP_TYPE_UNLOCK;
            return LockSystem(actualadminpwd,"Admin123456",false);

        }

        /// <summary>
        /// Attempt budget shared by LockSystemIfNeeded and LockSystemBeforeDistributionAsync; each
        /// run consumes it and resets it to 5 in its finally block.
        /// </summary>
        public int lockRetries = 5;
        /// <summary>
        /// Returns true only when the new owner key was distributed, and then starts the timed
        /// operation that waits for devices to report the change. With no selected interface
        /// nothing is done and false is returned. When the diagnostic model lists configurations, a
        /// local configuration matching the system is needed first and is imported if not aligned;
        /// with none listed, the key is set directly. silent suppresses only the key distribution
        /// error box.
        /// </summary>
        public bool LockSystem(string actualadminpwd, string newadminpwd,bool lockop=true,bool silent=false)
        {
            bool ret_val = false;
            if (lockop)
                _optype = _SecurityOperationTypes.OP_TYPE_LOCK;
            else {
                _optype = _SecurityOperationTypes.OP_TYPE_UNLOCK;
            }
            InterfaceDefinition idef = UPTKManager.Instance.SelectedInterface;
            if (idef != null)
            {
                _newAdminPwd = newadminpwd;
                // Configurations reported by the devices; only the owner of the first entry is
                // used as the import source.
                Dictionary<string, ConfigurationListItem> cfglist = Models.Instance.ModelDiagnostic.getConfigurationsList();
                if (cfglist.Count > 0)
                {
                    //prepare capability for distribution
                    UPTKManager.Instance.enableDisableConfigurationDistributionCapability(true, idef.MacAddr, true);
                    UPTKManager.Instance.enableDisableConfigurationReceiverCapability(true, idef.MacAddr);
                    DeviceDescriptorExtended ddesc = cfglist.Values.First<ConfigurationListItem>().Owner;
                    // A null owner is handled as an import failure.
                    if (ddesc != null)
                    {
                        //get the system id
                        long ehternetid = NorviDorFirmwareUtils.Instance.getSystemID();
                        Logger.log("Locking... System ID is " + ehternetid.ToString() + ", configuration aligned: "+Models.Instance.ModelConfiguration.IsConfigurationAlignedToSystem().ToString());
                        if (!Models.Instance.ModelConfiguration.IsConfigurationAlignedToSystem())
                        {
                            // Import target is the configuration timestamp reported by
                            // UPTKManager; the owner device's MAC and IP are tried first, then
                            // other devices with that timestamp.
                            ret_val = cfgDistImportRemoteConfigurationAlgo(UPTKManager.Instance.getConfigTimeStamp(), idef.MacAddr, ddesc.mac_addr, ddesc.ip_addr, Projects.Project.Instance.getUserConfigurationPath());
                        } else
                        {
                            Logger.log("Configuration aligned, no need to import it");
                            ret_val = true;
                        }
                        if (ret_val)
                        {
                            // A negative return means failure; zero or more counts as success.
                            int err = UPTK_Extension_Wrapper.SetAndDistributeOwnerKey(idef.MacAddr, actualadminpwd, newadminpwd);
                            if (err >= 0)
                            {
                                ret_val = true;
                                // The project is told of the new lock state and owner password
                                // now, before devices confirm it; the project password field
                                // itself is set later by endOperation.
                                Projects.Project.Instance.onSiteLockStatusChanged(lockop, newadminpwd);
                            } else
                            {
                                if (!silent)
                                    MessageBox.Show(T.getText("STR_ERROR_KEY_DISTRIBUTION_FAILED"), T.getText("STR_ERROR"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                                ret_val = false;
                            }
                            Logger.log("Lock system =" + ret_val.ToString());

                        }
                        else
                        {
                            // Shown even when silent is true, since only the key distribution
                            // error checks that flag.
                            MessageBox.Show(T.getText("STR_ERROR_IMPORTING_CONFIGURATION"), T.getText("STR_ERROR"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                            ret_val = false;
                        }

                    } else
                    {
                        MessageBox.Show(T.getText("STR_ERROR_IMPORTING_CONFIGURATION"), T.getText("STR_ERROR"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                        ret_val = false;
                    }
                }
                else
                {
                    //locking a virgin system
                    Logger.log("Locking a virgin system");
                    //prepare capability for distribution
                    UPTKManager.Instance.enableDisableConfigurationDistributionCapability(true, idef.MacAddr, true);
                    UPTKManager.Instance.enableDisableConfigurationReceiverCapability(true, idef.MacAddr);
                    int err = UPTK_Extension_Wrapper.SetAndDistributeOwnerKey(idef.MacAddr, actualadminpwd, newadminpwd);
                    if (err >= 0)
                    {
                        ret_val = true;
                         Projects.Project.Instance.onSiteLockStatusChanged(lockop, newadminpwd);
                    }
                    else
                    {
                        if (!silent)
                            MessageBox.Show(T.getText("STR_ERROR_KEY_DISTRIBUTION_FAILED"), T.getText("STR_ERROR"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                        ret_val = false;
                    }
                    Logger.log("Lock system =" + ret_val.ToString());
                }
            }
            // startOperation is reached only on success, so a failed call starts no timer and
            // leaves the state unchanged.
            if (ret_val)
                startOperation();

            return ret_val;
        }

        /// <summary>
        /// Imports a remote configuration into filepath2saveconfiguration and returns whether any
        /// attempt succeeded. first_shot_done stays true when the direct attempt was skipped or
        /// failed, which sends control to the fallback scan. The scan tries, in list order, devices
        /// that pass both import checks and carry cfgtimestamp. attempts_per_device is not reset
        /// between devices, so it counts failures across them all: with three matching devices that
        /// each fail, the third failure ends the scan with false. An empty device list gives false.
        /// </summary>
        private bool cfgDistImportRemoteConfigurationAlgo(Int64 cfgtimestamp,string localmac, string remotemac, string remoteip, string filepath2saveconfiguration)
        {
            int max_attemps_per_device = 3;
            int attempts_per_device = 0;
            bool success = false;

            bool first_shot_done = true;
            //check if the best suitable ip is the same as the one of the remote device
            if ((remotemac.Length > 0) && (remoteip.Length > 0))
            {
                int err = UPTK_Extension_Wrapper.GetAndSetRemoteConfiguration(localmac, remoteip, remotemac, 20000, filepath2saveconfiguration);
                if (err >= 0)
                {
                    first_shot_done = false;
                    success = true;
                }
            }

            if (first_shot_done)
            {
                List<UPTK_Extension_Wrapper.descriptor> dev_desc_list = UPTKManager.Instance.GetDescriptorListCopy();

                if (dev_desc_list.Count > 0)
                {

                    for (int i = 0; i < dev_desc_list.Count; i++)
                    {
                        UPTK_Extension_Wrapper.descriptor ddev = dev_desc_list.ElementAt<UPTK_Extension_Wrapper.descriptor>(i);

                        if (ConfigurationManager.isConsideredForImportingKeysAndConfiguration(ddev) && UPTKManager.Instance.canProvideConfiguration(ddev))
                        {
                            if (ddev.configTimestamp == cfgtimestamp)
                            {
                                // remotemac and remoteip are overwritten with this device's
                                // addresses, so the owner device can be tried again here if it
                                // also matches.
                                remotemac = ddev.mac_addr;
                                remoteip = ddev.ip_addr;
                                int err = UPTK_Extension_Wrapper.GetAndSetRemoteConfiguration(localmac, remoteip, remotemac, 20000, filepath2saveconfiguration);
                                if (err >= 0)
                                {
                                    success = true;
                                    break;
                                }
                                else
                                {
                                    attempts_per_device++;
                                    if (attempts_per_device >= max_attemps_per_device)
                                    {
                                        success = false;
                                        break;
                                    }
                                }

                            }
                        }
                    }
                }
            }
            return success;
        }
        /// <summary>
        /// True only during the timed phase between startOperation and endOperation.
        /// </summary>
        public bool IsSecurityDistributionOngoing()
        {
            return (_state == _States.STATE_OPERATION);
        }

        /// <summary>
        /// Subscribes separately from the constructor; each of these change events re-evaluates the
        /// enabled flag through setEnabledDisabled.
        /// </summary>
        public void attachApplicationModel() {
            Models.Instance.ModelApplication.ChangedStatus += ModelApplication_ChangedStatus;
            Models.Instance.ModelConfiguration.ChangedConfigurationData += ModelConfiguration_ChangedConfigurationData;
        }

        private void ModelApplication_ChangedStatus(object sender, EventArgs e)
        {
            setEnabledDisabled();
        }

        private void ModelConfiguration_ChangedConfigurationData(object sender, EventArgs e)
        {
            setEnabledDisabled();
        }

        /// <summary>
        /// Arms the completion watch. The timer fires every 1000 ms starting at once and the
        /// counter starts at 90, so without earlier completion the tick ends the operation after
        /// about 90 seconds. _stabilityCounter and the error flag are cleared so nothing carries
        /// over from a previous operation.
        /// </summary>
        private void startOperation()
        {
           _stabilityCounter = 0;
            _TotIntervalTmroperation = 90;
            _OperationCompletedWithError = false;
            _tmrOperation = new System.Threading.Timer(timerCallback, null, 0, 1000);
            _cntIntervalOperation = _TotIntervalTmroperation;
            changeState(_States.STATE_OPERATION);
            Logger.log("Security: Start Operation");
            OnOperationProgress();
        }

        /// <summary>
        /// Finishes an operation, whether by completion, timeout, abort or an early failure in
        /// ChangeInstallerPassword. It stops the timer. On success in a server-based system or
        /// remote project it re-imports keys from the server, and for installer changes also the
        /// configuration; a failed import turns the result into an error for the steps below, while
        /// _OperationCompletedWithError keeps the value passed in. It then sets the project
        /// administrator password, disables the capabilities and enters STATE_COMPLETED.
        /// </summary>
        private void endOperation(bool error)
        {
            _stabilityCounter = 0;
            if (_tmrOperation != null)
            {
                _tmrOperation.Dispose();
                _tmrOperation = null;
            }
            _cntIntervalOperation = 0;
            _OperationCompletedWithError = error;
            Logger.log("Security: End Operation, error="+error.ToString());

            InterfaceDefinition idef = UPTKManager.Instance.SelectedInterface;

            if (!error)
            {
                // Server import happens only when the application runs a server-based system or
                // the project is marked remote, and then only if server info is known.
                if ((Models.Instance.ModelApplication.getSystemMode() == ApplicationModel.SystemMode.SERVER_BASED_SYSTEM) || (Projects.Project.Instance.getProjectSettigs().isRemote))
                {
                    NorviDorServerInfo serverInfo = Models.Instance.ModelDiagnostic.ServerInfo;
                    if (serverInfo != null)
                    {
                        if ((_optype == _SecurityOperationTypes.OP_TYPE_LOCK) || (_optype == _SecurityOperationTypes.OP_TYPE_UNLOCK))
                        {
                            error = !UPTKManager.Instance.importRemoteKeys(idef.MacAddr, _newAdminPwd, serverInfo.mac, serverInfo.ip, null, true);
                        }
                        else if (_optype == _SecurityOperationTypes.OP_TYPE_INSTALLER)
                        {
                            error = !UPTKManager.Instance.importRemoteKeys(idef.MacAddr, _newAdminPwd, serverInfo.mac, serverInfo.ip, null, true);
                            // The configuration is imported only when the project already has a
                            // configuration timestamp; otherwise only the keys are.
                            if ((!error) && (Projects.Project.Instance.getProjectSettigs().configTimestamp > 0))
                            {
                                error = !UPTKManager.Instance.importRemoteConfiguration(idef.MacAddr, serverInfo.mac, serverInfo.ip,Projects.Project.Instance.getUserConfigurationPath() , null);
                                if (!error)
                                {
                                    // The project records the installer password, the new
                                    // configuration timestamp and the system id, then a fresh
                                    // system status is requested.
                                    Projects.Project.Instance.onConfigurationImported(_PwdInstaller, UPTKManager.Instance.ConfigTimeStamp, UPTKManager.Instance.getSystemIdFromCurrentConfig(), true);
                                    Models.Instance.ModelDiagnostic.StdIntGetSystemStatus();
                                }
                            }
                        }
                    }
                }
            }

            // The project password follows the operation: the default password after unlock and
            // the new owner password after lock; installer changes leave it as it is.
            if (!error)
            {
                if (_optype == _SecurityOperationTypes.OP_TYPE_UNLOCK) {
                    Projects.Project.Instance.PwdAdministrator = "Admin123456";
                }  else if (_optype == _SecurityOperationTypes.OP_TYPE_LOCK) {
                    Projects.Project.Instance.PwdAdministrator = _newAdminPwd;
                }      
            }

            // Capabilities enabled by the entry points are turned off here, so a successful start
            // keeps them on only until the operation ends.
            if (idef != null)
            {
                Logger.log("Security removing capabilities");
                UPTKManager.Instance.enableDisableConfigurationDistributionCapability(false, idef.MacAddr, true);
                UPTKManager.Instance.enableDisableConfigurationReceiverCapability(false, idef.MacAddr);
            }
            Logger.log("Security op complete");
            changeState(_States.STATE_COMPLETED);
            OnOperationProgress();
        }
        /// <summary>
        /// Runs on a thread-pool thread once per second. The tick is marshalled with BeginInvoke to
        /// the UI thread of the first open form, so it runs there with the message boxes and event
        /// handlers; with no open form it runs on the timer thread.
        /// </summary>
        void timerCallback(Object state)
        {

            if (Application.OpenForms.Count > 0)
            {
                Application.OpenForms[0].BeginInvoke((Action)(() =>
                {
                    _tmrOperation_Tick(null, EventArgs.Empty);
                }));
            }
            else
            {
                _tmrOperation_Tick(null, EventArgs.Empty);
            }
        }
        
        /// <summary>
        /// One second of the watch. It counts down and, on reaching 0, ends the operation. Then it
        /// checks for completion: a lock is done when no device is unlocked, an unlock when no
        /// device is locked. An installer change waits until the counter is below 85, that is from
        /// the sixth tick on, and then needs both the older- and newer-password lists empty. The
        /// post-increment test passes when _stabilityCounter was already 3, so the fourth such tick
        /// completes it; the counter is not reset between these ticks.
        /// </summary>
        private void _tmrOperation_Tick(object sender, EventArgs e)
        {
                if (_cntIntervalOperation > 0)
                    _cntIntervalOperation--;

                // While the timer runs the state is STATE_OPERATION, so a timeout ends the
                // operation with error.
                if (_cntIntervalOperation == 0)
                {
                    endOperation(State != _States.STATE_COMPLETED);
                }

                //detect password setup completion
                if (_optype == _SecurityOperationTypes.OP_TYPE_LOCK)
                {
                    if (Models.Instance.ModelDiagnostic.ListDevicesUnlocked.Count() == 0)
                    {
                        endOperation(false);
                    }
                }
                else if (_optype == _SecurityOperationTypes.OP_TYPE_UNLOCK)
                {
                    if (Models.Instance.ModelDiagnostic.ListDevicesLocked.Count() == 0)
                    {
                        endOperation(false);
                    }
                }
                else if (_optype == _SecurityOperationTypes.OP_TYPE_INSTALLER)
                {
                    //wait for controller cycle
                    if (_cntIntervalOperation < (_TotIntervalTmroperation - 5)) {
                        if ((Models.Instance.ModelDiagnostic.ListDevicesWithOlderPassword.Count == 0) &&
                            (Models.Instance.ModelDiagnostic.ListDevicesWithNewerPassword.Count == 0))
                    {
                        if (_stabilityCounter++>= STABILITY_COUNTER_SECONDS_MAX)
                        {
                            Logger.log("Security: Detected distribution complete");
                            Models.Instance.ModelDiagnostic.requestUpdate();
                            OnInstallerPasswordChanged(_PwdInstaller);
                            endOperation(false);
                        }

                    }
                    }
                }
                // Raised on every tick so listeners can redraw Progress against ProgressMaxValue.
                OnOperationProgress();
 
        }

        /// <summary>
        /// Every state change is logged and raises ChangedStatus, even when the new state equals
        /// the old one.
        /// </summary>
        private void changeState(_States newstate)
        {
            Logger.log("SecurityModel new state:" + newstate.ToString());
            _state = newstate;
            OnChangedStatus();
        }

        /// <summary>
        /// The model is enabled only in online mode, with a configuration aligned to the system and
        /// a positive project system id. Any exception while reading these disables it.
        /// ChangedEnabledDisabled fires only when the value actually changes.
        /// </summary>
        public void setEnabledDisabled()
        {
            bool enabled=false;

            try
            {
                enabled = !Models.Instance.ModelApplication.isOfflineMode && Models.Instance.ModelConfiguration.IsConfigurationAlignedToSystem() && (Projects.Project.Instance.getProjectSettigs().systemId > 0);
            }
            catch (Exception ex)
            {
                Logger.log("Error checking enabled/disabled status: "+ex.Message+ex.StackTrace);
                enabled = false;
            }

            if (_Enabled != enabled)
            {
                _Enabled = enabled;
                OnChangedEnabledDisabled();
            }
        }


        /// <summary>
        /// Always imports the system configuration, unlike LockSystem, which skips that when
        /// aligned. It then distributes the installer key using the owner password and starts the
        /// timed watch. _PwdInstaller and _newAdminPwd are stored only after the import succeeds,
        /// for use by the tick and endOperation. Each failure shows a message and calls
        /// endOperation(true), which flags an error, removes the capabilities and enters
        /// STATE_COMPLETED although no timer was started. Returns true only when the key was
        /// distributed.
        /// </summary>
        public bool ChangeInstallerPassword(string ownerpwd, string newinstallerpwd)
        {
            bool ret_val = false;
            _optype = _SecurityOperationTypes.OP_TYPE_INSTALLER;
            InterfaceDefinition idef = UPTKManager.Instance.SelectedInterface;
            if (idef != null)
            {
                Dictionary<string, ConfigurationListItem> cfglist = Models.Instance.ModelDiagnostic.getConfigurationsList();
                if (cfglist.Count > 0)
                {
                    //prepare capability for distribution
                    UPTKManager.Instance.enableDisableConfigurationDistributionCapability(true, idef.MacAddr, true);
                    UPTKManager.Instance.enableDisableConfigurationReceiverCapability(true, idef.MacAddr);
                    DeviceDescriptorExtended ddesc = cfglist.Values.First<ConfigurationListItem>().Owner;
                    if (ddesc != null)
                    {

                        Logger.log("Security: UPTK1");
                        ret_val = cfgDistImportRemoteConfigurationAlgo(UPTKManager.Instance.getConfigTimeStamp(), idef.MacAddr, ddesc.mac_addr, ddesc.ip_addr,Projects.Project.Instance.getUserConfigurationPath());
 

                        if (ret_val)
                        {
                            Logger.log("Security: UPTK2");
                            _PwdInstaller = newinstallerpwd;
                            _newAdminPwd = ownerpwd;
                            Logger.log("Before distributing installer key: TS=" + UPTKManager.Instance.GetLocalKeyTimestamp().ToString());
                            ret_val = (UPTK_Extension_Wrapper.SetAndDistributeInstallerKey(idef.MacAddr, ownerpwd, newinstallerpwd) >= 0);
                            if (ret_val)
                            {
                                Logger.log("Security: UPTK3: Keys distributed");
                                Logger.log("After distributing installer key: TS=" + UPTKManager.Instance.GetLocalKeyTimestamp().ToString());
                                // The project records the new local key timestamp as soon as
                                // distribution returns, before devices confirm it.
                                Projects.Project.Instance.onKeysAcquired(UPTKManager.Instance.GetLocalKeyTimestamp());
                            } else {
                                MessageBox.Show(T.getText("STR_ERROR_KEY_DISTRIBUTION_FAILED"), T.getText("STR_ERROR"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                                endOperation(true);
                            }
                        }
                        else
                        {
                            MessageBox.Show(T.getText("STR_ERROR_IMPORTING_CONFIGURATION"), T.getText("STR_ERROR"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                            endOperation(true);
                        }              

                    }
                    else
                    {
                        MessageBox.Show(T.getText("STR_ERROR_NO_CONFIGURED_DEVICES"), T.getText("STR_ERROR"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                        endOperation(true);
                    }
                }
                else
                {
                    MessageBox.Show(T.getText("STR_ERROR_NO_CONFIGURED_DEVICES"), T.getText("STR_ERROR"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    endOperation(true);
                }

            }

            Logger.log("Security: UPTK Stuff finished with ret_val=" + ret_val.ToString());

            if (ret_val)
            {
                _localKeyTs = UPTKManager.Instance.GetLocalKeyTimestamp();
                Logger.log("Local keytimestamp after applying installer password: " + _localKeyTs.ToString());
                Logger.log("Security: Starting timer and wait for changes to take effect");
                //start timer and waits for changes to take effect
                startOperation();
            }
            return ret_val;
        }

        /// <summary>
        /// Zeroing the counter makes Progress read 0 before endOperation runs. Since error is
        /// false, endOperation still runs the server import and sets the project administrator
        /// password as for a completed lock or unlock.
        /// </summary>
        public void abortLockUnlockChange()
        {
            //force operation to stop
            _cntIntervalOperation=0;
            OnOperationProgress();
            endOperation(false);

        }

        /// <summary>
        /// Ends the operation the same way, without error, so for a remote or server-based setup
        /// endOperation still imports keys and configuration from the server.
        /// </summary>
        public void abortInstallerPwdChange()
        {
            //force operation to stop
            _cntIntervalOperation = 0;
            OnOperationProgress();
            endOperation(false);
        }

        /// <summary>
        /// Result of the last lock attempt, public and shared by both lock routines;
        /// LockSystemIfNeeded also sets it up front from the current locked status.
        /// </summary>
        public bool lockOK = false;
        /// <summary>
        /// Returns at once; the work runs on a thread-pool task that first takes the shared
        /// semaphore and waits 5 seconds. It locks only when no configuration distribution is
        /// ongoing, the system is not locked, the system id is positive and the configuration is
        /// aligned. Each attempt generates a password from the system id and calls LockSystem
        /// silently; on success the project is committed with that password, otherwise it retries
        /// after a growing delay until lockRetries runs out.
        /// </summary>
        public void LockSystemIfNeeded()
        {
            //check if system is already locked
            lockOK = Models.Instance.ModelDiagnostic.isSystemLocked() == eSystemLockedStatus.SYSTEM_LOCKED;

            Task.Run(async () =>
            {
                await _lockSystemSemaphore.WaitAsync();
                try
                {
                    //wait a little to give the system time to calm down
                    await Task.Delay(5000);


                    Int64 connectedSystemID = NorviDorFirmwareUtils.Instance.getSystemID();

                    Logger.log("LockSystemIfNeeded");
                    if (!Models.Instance.ModelConfiguration.IsConfigurationDistributionOngoing())
                    {
                        Logger.log("LockSystemIfNeeded G1");
                        if (Models.Instance.ModelDiagnostic.isSystemLocked() != eSystemLockedStatus.SYSTEM_LOCKED)
                        {
                            Logger.log("LockSystemIfNeeded G2");
                            if (connectedSystemID > 0 && Models.Instance.ModelConfiguration.IsConfigurationAlignedToSystem())
                            {

                                Logger.log("LockSystemIfNeeded G3");
                                while (lockRetries > 0 && !lockOK)
                                {
                                    Logger.log("LockSystemIfNeeded G4");
                                    Int64[] cfg_ts_list;
                                    Int64 connectedCfgTimestamp = Models.Instance.ModelConfiguration.getConnectedSystemConfigurationTimestamp(out cfg_ts_list);

                                    // A mismatch is only logged; locking goes ahead whenever both
                                    // values are positive.
                                    if (connectedSystemID != connectedCfgTimestamp)
                                    {
                                        Logger.log("Warning: system ID anomaly: diagnostic=" + connectedCfgTimestamp.ToString() + "dd=" + connectedSystemID.ToString());
                                    }
                                    if (connectedSystemID > 0 && connectedCfgTimestamp > 0)
                                    {
                                        //change owner key here
                                        string newpwd = SharedUtils.GenerateAdminPassword(connectedSystemID);
                                        // Uses the fixed default administrator password as the
                                        // current one. The new password is a random one.
                                        lockOK = LockSystem("Admin123456", newpwd, true, true);
                                        Logger.log("Locking system : " + lockOK.ToString());
                                        if (lockOK)
                                        {
                                            Logger.log("System locked, commit project");
                                            Projects.Project.Instance.PwdAdministrator = newpwd;
                                            Projects.Project.Instance.commit();
                                        } else
                                        {
                                            // The delay grows with each failure: 5000 ms with 5
                                            // retries left, then 10000, 15000, 20000 and 25000
                                            // with 1 left.
                                            int delay = (6 - lockRetries)*5000;
                                            Logger.log("System lock failed, will retry in " + delay.ToString() + " seconds");
                                            lockRetries--;
                                            await Task.Delay(delay);
                                        }
                                    }
                                    else
                                    {
                                        // This path also consumes a retry, so five refusals in a
                                        // row end the loop.
                                        Logger.log("Refused to lock system, systemID zero or not unique. Will retry in 5 seconds");
                                        lockRetries--;
                                        await Task.Delay(5000);
                                    }
                                }
                            }
                            else
                            {
                                Logger.log("Refused to lock system, configuration not aligned");
                            }
                        }
                    }

                }
                catch (Exception ex)
                {
                    Logger.log("Exception in LockSystemIfNeeded: " + ex.Message);
                }
                finally
                {
                    // Released and the retry budget restored even after an exception, so the next
                    // run starts again with 5 attempts.
                    _lockSystemSemaphore.Release();
                    lockRetries = 5;
                }
            });
        }

        /// <summary>
        /// Blocks the caller until the lock routine finishes. Exceptions are caught and logged
        /// inside, so callers learn the outcome only through lockOK.
        /// </summary>
        public void LockSystemBeforeDistribution(Int64 systemID)
        {
            LockSystemBeforeDistributionAsync(systemID).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Unlike LockSystemIfNeeded, it does not wait first, check alignment or check for an
        /// ongoing distribution, and it generates the password from the given systemID. It retries
        /// every 5 seconds while lockRetries lasts and only sets the project password in memory,
        /// without committing. An already locked system counts as success.
        /// </summary>
        private async Task LockSystemBeforeDistributionAsync(Int64 systemID)
        {
            await _lockSystemSemaphore.WaitAsync();
            try
            {
                Logger.log("LockSystemBeforeDistributionAsync");

                if (Models.Instance.ModelDiagnostic.isSystemLocked() != eSystemLockedStatus.SYSTEM_LOCKED)
                {
                    Logger.log("LockSystemBeforeDistributionAsync G1");

                    // lockOK is cleared on entry, so a value left by an earlier run does not skip
                    // the loop.
                    lockOK = false;
                    while (lockRetries > 0 && !lockOK)
                    {
                        Logger.log("LockSystemBeforeDistributionAsync G2");
                       
                                //change owner key here
                                string newpwd = SharedUtils.GenerateAdminPassword(systemID);
                                lockOK = LockSystem("Admin123456", newpwd, true, true);
                                Logger.log("Locking system : " + lockOK.ToString());
                                if (!lockOK)
                                {
                                    Logger.log("System lock failed, will retry in 5 seconds");
                                    lockRetries--;
                                    await Task.Delay(5000);
                                } else
                                {
                                    Projects.Project.Instance.PwdAdministrator = newpwd;
                                }

                    }
                } else
                {
                    Logger.log("Refused to lock system, system is already locked");
                    lockOK = true;
                }
            }
            catch (Exception ex)
            {
                Logger.log("Exception in LockSystemIfNeeded: " + ex.Message);
            }
            finally
            {
                _lockSystemSemaphore.Release();
                lockRetries = 5;
            }
        }


        private void _StdIntSubscriber_NewSubscriberMessage(object sender, UPTK_Extension_Wrapper.IPSStandardMessage newmsg)
        {
        }

        /// <summary>
        /// Returns to STATE_CONNECTED and raises ChangedStatus.
        /// </summary>
        internal void reset()
        {
            changeState(_States.STATE_CONNECTED);
        }

    }
}
