/*
 * Tracks the application's startup state and reacts to events from UPTKManager.Instance while the
 * tool finds a server on the local network or connects to a remote system. Once it has a result,
 * it starts provisioning and declares its local capabilities. Startup begins with requestStart,
 * which picks either a remote connection or local server detection from the project settings. The
 * matching done handler records the SystemMode, initializes the diagnostic lock and server info,
 * starts provisioning and makes sure a ConfigurationManager exists. Every state change goes
 * through changeState, which logs it and raises ChangedStatus. Alongside this,
 * checkForAuthorizedInstaller runs a background check that can wait for a cloud login and ends the
 * process on a cloud mismatch or missing installer rights; workOffline is the other path, starting
 * UPTK offline from stored keys.
 */
using IITShared;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Forms;
using FensaRa.Uptk;
using USharpShared;
using static FensaRa.Uptk.UPTKManager;

namespace BrinoRex
{
	public class ApplicationModel : IDisposable
	{
		/// <summary>
		/// True only after workOffline succeeds; every online start path sets it back to false, and
		/// so does a refused offline start.
		/// </summary>
		public bool isOfflineMode { get { return _isOfflineMode; } }
		
		/// <summary>
		/// Holds SERVERLESS_SYSTEM, the enum default, until a discovery or remote connection has
		/// completed.
		/// </summary>
		internal SystemMode getSystemMode() {
			return _SystemMode;
		}

		public _States State { get { return _State; } }
		/// <summary>
		/// Starts as STATE_NONE and is written only through changeState, so ChangedStatus always
		/// follows a change.
		/// </summary>
		private _States _State = _States.STATE_NONE;
        
        public bool UptkAligned { get { return _UptkAligned; } }
        /// <summary>
        /// Starts true, so the alignment event fires only when an enumeration first reports a
        /// misaligned version, and again each time the result flips.
        /// </summary>
        private bool _UptkAligned = true;

        /// <summary>
        /// Set only by workOffline, from the result of startOfflineMode.
        /// </summary>
        public bool UptkReady { get { return _UptkReady; } }

		private SystemMode _SystemMode;

		private bool _isOfflineMode;

		/// <summary>
		/// Latches true once the installer is found unauthorized, so later calls of
		/// checkForAuthorizedInstallerAsync return at once instead of showing the exit dialog
		/// again.
		/// </summary>
		private bool _notAuthorizedInstallerDetected = false;

		public bool ServerBasedSystemRebootingIntoServerlessMode { get { return _ServerBasedSystemRebootingIntoServerlessMode; } }
		
		public event EventHandler ChangedStatus;
		/// <summary>
		/// Raised after every state change, with State already holding the new value.
		/// </summary>
		protected virtual void OnChangedStatus()
		{
			if (ChangedStatus != null)
				ChangedStatus(this, new EventArgs());
		}

		public event EventHandler RequestedClose;
		/// <summary>
		/// Raised only from requestCloseApplication; this class closes nothing itself.
		/// </summary>
		protected virtual void OnRequestedClose()
		{
			if (RequestedClose != null)
				RequestedClose(this, new EventArgs());
		}


		public event EventHandler ChangedUptkVersionAlignmentStatus;
		/// <summary>
		/// Raised on any change of the alignment result, including a return to aligned; subscribers
		/// read UptkAligned to tell which.
		/// </summary>
		protected virtual void OnUptkVersionDisaligned()
		{
			if (ChangedUptkVersionAlignmentStatus != null)
				ChangedUptkVersionAlignmentStatus(this, new EventArgs());
		}

        /// <summary>
        /// Passed as the user to SetNorviDorUID in checkForAuthorizedInstallerAsync; this class
        /// never assigns it.
        /// </summary>
        public FendaTia.JSONElements.JSONAdministrator BelbedexCloudUser;

        /// <summary>
        /// Lets repeated or overlapping checks queue at most one cloud mismatch dialog before the
        /// process exits.
        /// </summary>
        private bool _showingCloudMismatchDialog = false;

        private bool _UptkReady;


        /// <summary>
        /// Only subscribes; no startup happens until requestStart or workOffline is called.
        /// </summary>
        public ApplicationModel() {
			UPTKManager.Instance.ProvisioningStarted += Instance_ProvisioningStarted;
			UPTKManager.Instance.ServerDiscoveryStarted += Instance_ServerDiscoveryStarted;
			UPTKManager.Instance.ServerDiscoveryDone += Instance_ServerDiscoveryDone;
			UPTKManager.Instance.RemoteConnectionStarted += Instance_RemoteConnectionStarted;
			UPTKManager.Instance.RemoteConnectionDone += Instance_RemoteConnectionDone;
			UPTKManager.Instance.DeviceEnumerateComplete += Instance_DeviceEnumerateComplete;
            UPTKManager.Instance.DevicesRebootingInServerlessMode += Instance_DevicesRebootingInServerlessMode;           
        }

		public void Dispose() {
			Logger.log("Application Model disposed.");	
		}

		/// <summary>
		/// Each provisioning start triggers a device enumeration, whose completion leads to the
		/// alignment check in Instance_DeviceEnumerateComplete.
		/// </summary>
		void Instance_ProvisioningStarted(object sender, EventArgs e) {
			UPTKManager.Instance.enumerateDevices();
		}

		void Instance_ServerDiscoveryStarted(object sender, EventArgs e)
		{
			changeState(_States.STATE_SERVER_DISCOVERY_STARTED);
		}

		/// <summary>
		/// Sets the discovery-started state at once, then runs provisioning, capability setup and
		/// ConfigurationManager creation on a BackgroundWorker, so the event caller does not wait
		/// for them.
		/// </summary>
		void Instance_RemoteConnectionStarted(object sender, EventArgs e)
		{
            changeState(_States.STATE_SERVER_DISCOVERY_STARTED);
            BackgroundWorker thread = new BackgroundWorker { WorkerReportsProgress = false };
			thread.DoWork += (object o, DoWorkEventArgs args) =>
			{
				UPTKManager.Instance.startProvisioning(Projects.Project.Instance.getWorkingDirectory(), UPTK_Extension.UPTK_Extension_Wrapper.McastDevType.NORVIDOR_INSTALLER_TOOL);
				// All four capabilities are declared for the MAC of the selected interface after
				// provisioning has started; both done handlers repeat the same sequence.
				UPTK_Extension.UPTK_Extension_Wrapper.SetLocalCap((int)UPTK_Extension.UPTK_Extension_Wrapper.LocalCaps.CAP_IS_MASTER, true, UPTKManager.Instance.SelectedInterface.MacAddr);
				UPTK_Extension.UPTK_Extension_Wrapper.SetLocalCap((int)UPTK_Extension.UPTK_Extension_Wrapper.LocalCaps.CAP_SUPPORTS_SERVER, true, UPTKManager.Instance.SelectedInterface.MacAddr);
				UPTK_Extension.UPTK_Extension_Wrapper.SetLocalCap((int)UPTK_Extension.UPTK_Extension_Wrapper.LocalCaps.CAP_SUPPORTS_MASTER_BACKUP, true, UPTKManager.Instance.SelectedInterface.MacAddr);
				UPTK_Extension.UPTK_Extension_Wrapper.SetLocalCap((int)UPTK_Extension.UPTK_Extension_Wrapper.LocalCaps.CAP_SUPPORT_ANALYZER, true, UPTKManager.Instance.SelectedInterface.MacAddr);

				_isOfflineMode = false;

				// Created only once, so this is skipped when another path already created it.
				if (!ConfigurationManagerLite.isInstanciated())
				{
					ConfigurationManager.create(true);
				}
			};

			thread.RunWorkerAsync();
		}

        /// <summary>
        /// Handles the local discovery result; the authorization check runs here only for
        /// non-remote projects, because the remote path runs it in Instance_RemoteConnectionDone.
        /// </summary>
        void Instance_ServerDiscoveryDone(object sender, ServerDiscoveryEventArgs e)
        {
            if (!Projects.Project.Instance.getProjectSettigs().isRemote)
			{
				checkForAuthorizedInstaller();
			}

            if (e.Data == UPTKServerStatus.WITH_SERVER)
            {
                _SystemMode = SystemMode.SERVER_BASED_SYSTEM;
                Models.Instance.ModelDiagnostic.initLockStatusAndServerInfo(e.isSystemLocked, e.serverMAC, e.serverIP);

                // When a server answers while State is anything other than
                // STATE_SERVER_DISCOVERY_STARTED, an error is shown on the UI thread and the
                // process exits with code 0.
                if (_State != ApplicationModel._States.STATE_SERVER_DISCOVERY_STARTED)
                {
                    frmMain.instance.Invoke(new MethodInvoker(() =>
                    {
                        System.Windows.Forms.MessageBox.Show(frmMain.instance, T.getText("STR_ERROR_SERVER_DETECTED_IN_SERVERLESS_SYSTEM_TEXT"),
                            T.getText("STR_ERROR_SERVER_DETECTED_IN_SERVERLESS_SYSTEM_TITLE"), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                        Global.Exit(0);
                    }));
                }
            } else {
                _SystemMode = SystemMode.SERVERLESS_SYSTEM;
            }

            // Provisioning starts for both system modes, after _SystemMode has been set.
            UPTKManager.Instance.startProvisioning(Projects.Project.Instance.getWorkingDirectory(),
				UPTK_Extension.UPTK_Extension_Wrapper.McastDevType.NORVIDOR_INSTALLER_TOOL);

			UPTK_Extension.UPTK_Extension_Wrapper.SetLocalCap((int)UPTK_Extension.UPTK_Extension_Wrapper.LocalCaps.CAP_IS_MASTER, true, UPTKManager.Instance.SelectedInterface.MacAddr);
			UPTK_Extension.UPTK_Extension_Wrapper.SetLocalCap((int)UPTK_Extension.UPTK_Extension_Wrapper.LocalCaps.CAP_SUPPORTS_SERVER, true, UPTKManager.Instance.SelectedInterface.MacAddr);
			UPTK_Extension.UPTK_Extension_Wrapper.SetLocalCap((int)UPTK_Extension.UPTK_Extension_Wrapper.LocalCaps.CAP_SUPPORTS_MASTER_BACKUP, true, UPTKManager.Instance.SelectedInterface.MacAddr);
			UPTK_Extension.UPTK_Extension_Wrapper.SetLocalCap((int)UPTK_Extension.UPTK_Extension_Wrapper.LocalCaps.CAP_SUPPORT_ANALYZER, true, UPTKManager.Instance.SelectedInterface.MacAddr);


			_isOfflineMode = false;

			if (!ConfigurationManagerLite.isInstanciated())
			{
				ConfigurationManager.create(true);
			}

			// The done state is announced last, after provisioning and configuration setup.
			changeState(_States.STATE_SERVER_DISCOVERY_DONE);
		}

        /// <summary>
        /// On success, mirrors the local done handler but takes the mode from serverAvailable and
        /// announces STATE_SERVER_DISCOVERY_DONE before provisioning; on failure, aborts startup,
        /// shows a message for known details values and restarts the program.
        /// </summary>
        void Instance_RemoteConnectionDone(object sender, bool success, string details, string data, string serverMAC, string serverIP, bool isSystemLocked, bool serverAvailable)
        {
            // Runs on success and failure alike; it is fire-and-forget, so it does not delay the
            // handling below.
            checkForAuthorizedInstaller();

            if (success)
			{
				Models.Instance.ModelDiagnostic.initLockStatusAndServerInfo(isSystemLocked, serverMAC, serverIP);
                
                if (serverAvailable) {
                    _SystemMode = SystemMode.SERVER_BASED_SYSTEM;
                } else {
                    _SystemMode = SystemMode.SERVERLESS_SYSTEM;
                }

				changeState(_States.STATE_SERVER_DISCOVERY_DONE);
				UPTKManager.Instance.startProvisioning(Projects.Project.Instance.getWorkingDirectory(),
					UPTK_Extension.UPTK_Extension_Wrapper.McastDevType.NORVIDOR_INSTALLER_TOOL);

				UPTK_Extension.UPTK_Extension_Wrapper.SetLocalCap((int)UPTK_Extension.UPTK_Extension_Wrapper.LocalCaps.CAP_IS_MASTER, true, UPTKManager.Instance.SelectedInterface.MacAddr);
				UPTK_Extension.UPTK_Extension_Wrapper.SetLocalCap((int)UPTK_Extension.UPTK_Extension_Wrapper.LocalCaps.CAP_SUPPORTS_SERVER, true, UPTKManager.Instance.SelectedInterface.MacAddr);
				UPTK_Extension.UPTK_Extension_Wrapper.SetLocalCap((int)UPTK_Extension.UPTK_Extension_Wrapper.LocalCaps.CAP_SUPPORTS_MASTER_BACKUP, true, UPTKManager.Instance.SelectedInterface.MacAddr);
				UPTK_Extension.UPTK_Extension_Wrapper.SetLocalCap((int)UPTK_Extension.UPTK_Extension_Wrapper.LocalCaps.CAP_SUPPORT_ANALYZER, true, UPTKManager.Instance.SelectedInterface.MacAddr);

				_isOfflineMode = false;

				if (!ConfigurationManagerLite.isInstanciated())
				{
					ConfigurationManager.create(true);
				}
            } else {
                Models.Instance.ModelConfiguration.abortStartup();
                frmMain.instance.cancelLoading();

                // Any details value other than these four shows no message but still leads to the
                // restart.
                if (details == "RemoteSystemUnavailable") {
                    System.Windows.Forms.MessageBox.Show(T.getText("STR_ERROR_REMOTE_CONNECTION_TEXT1", Projects.Project.Instance.getProjectSettigs().systemId.ToString()), 
                        T.getText("STR_ERROR_REMOTE_CONNECTION"), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                } else if (details == "RemoteSystemConnectionTimeout") {
                    System.Windows.Forms.MessageBox.Show(T.getText("STR_ERROR_REMOTE_CONNECTION_TEXT2"),
                        T.getText("STR_ERROR_REMOTE_CONNECTION"), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                } else if (details == "RemoteNorvidorServerUnavailable") {
                    System.Windows.Forms.MessageBox.Show(T.getText("STR_ERROR_REMOTE_CONNECTION_TEXT3"),
                        T.getText("STR_ERROR_REMOTE_CONNECTION"), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                } else if (details == "RemoteAccessUnauthorized") {
                    System.Windows.Forms.MessageBox.Show(T.getText("STR_ERROR_REMOTE_CONNECTION_TEXT4"),
                        T.getText("STR_ERROR_REMOTE_CONNECTION"), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                }

                Program.Restart();
            }
		}

		/// <summary>
		/// The async check runs on the thread pool and any exception is only written to the
		/// console, so callers never see it.
		/// </summary>
		public void checkForAuthorizedInstaller() {
			Task.Run(async () => {
				try {
					await checkForAuthorizedInstallerAsync();
				}
				catch (Exception ex) {
					Console.WriteLine($"Errore in checkForAuthorizedInstallerAsync: {ex}");
				}
			});
		}

		/// <summary>
		/// Works in three steps: waits for a cloud login when support is enabled, exits on a cloud
		/// region or run-level mismatch with UPTK, then registers the UID and exits when
		/// canInstallerMakeChanges does not return 2.
		/// </summary>
		public async Task checkForAuthorizedInstallerAsync() {
			if (_notAuthorizedInstallerDetected)
			{
				return;
			}

			// Polls every 500 ms, only waiting while the login form is open and otherwise asking
			// for login again, so the loop ends only when Global.BelbedexCloudLoggedIn becomes
			// true.
			if (Global.BelbedexCloudLoggedIn == false && Global.IsCallMeManagerSupportEnabled())
			{
				while (Global.BelbedexCloudLoggedIn == false)
				{
					while (frmMain.getInstance().isAskingLogin())
					{
						await Task.Delay(500);
					}

					if (Global.BelbedexCloudLoggedIn == false)
					{
						// Tells the user and opens the login form, once and on the UI thread.
						frmMain.instance.enforceUrmetCloudLogin();
						await Task.Delay(500);
					}
				}
			}


			// All remaining checks are skipped when no cloud share instance exists.
			if (FendaTia.BelbedexHttp.BelbedexCloudShare.getInstance() != null)
			{
				if (ConfigurationManagerLite.isInstanciated())
				{
					// Compares the region and run level in the app settings (region defaults to 0)
					// with those UPTK reports; for example, a setting of 1 against a UPTK region
					// of 2 leads to the error dialog and exit code -1.
					int cloudRegionOnUPTK = USharpShared.SharedGlobal.SettingsManager.GetAppSetting<int>("cloudRegion", 0);
                    string levelOnUPTK = NorviDorGlobals.getRunLevel();

					int cloudRegion = 0;
					string level = null;
                    // The comparison happens only when this call returns true.
                    if (ConfigurationManager.instance().GetEnvironmentAndRegionFromUPTK(ref cloudRegion, ref level))
                    {
						if (level != levelOnUPTK || cloudRegion != cloudRegionOnUPTK)
						{
							string text = T.getText("STR_ERROR_CLOUD_MISMATCH");
							if (_showingCloudMismatchDialog == false) {
								// Set before the Invoke, so a check arriving meanwhile skips the
								// dialog.
								_showingCloudMismatchDialog = true;
								frmMain.instance.Invoke(new MethodInvoker(() =>
								{
									System.Windows.Forms.MessageBox.Show(frmMain.instance, text, T.getText("STR_ERROR"), MessageBoxButtons.OK, MessageBoxIcon.Error);
									Global.Exit(-1);
								}));
							}
						}
					}
				}


				await FendaTia.BelbedexHttp.BelbedexCloudShare.getInstance().SetNorviDorUID(Projects.Project.Instance.getProjectSettigs().getNorviDorUID(), ConfigurationManager.getSiteName(), Models.Instance.ModelApplication.BelbedexCloudUser);
				frmMain.instance.refreshCloudPanel();
				// Any value but 2 blocks the installer: 1 selects the not-an-installer text and
				// any other value selects the disabled-installer text.
				int result = Global.canInstallerMakeChanges();
                if (result != 2)
				{
					_notAuthorizedInstallerDetected = true;
					Models.Instance.ModelConfiguration.abortStartup();
					frmMain.instance.cancelLoading();

					string text = T.getText("STR_ERROR_INSTALLER_CHANGES_FORBIDDEN") + " ";
					if (result == 1)
						text += T.getText("STR_SITE_INSTALLER_STATUS_YOU_ARE_NOT_INSTALLER") + ". ";
					else
						text += T.getText("STR_SITE_INSTALLER_STATUS_YOU_ARE_INSTALLER_BUT_DISABLED") + ". ";
					text += T.getText("STR_PLESE_CONTACT_BUILDING_MANAGER") + ". ";

					frmMain.instance.Invoke(new MethodInvoker(() =>
					{
						System.Windows.Forms.MessageBox.Show(frmMain.instance, text, T.getText("STR_ERROR"), MessageBoxButtons.OK, MessageBoxIcon.Error);
						Global.Exit(-1);
					}));
				}
			}
		}

		/// <summary>
		/// Returns 0 on success, or -1 with STATE_NONE and online mode restored when UPTK is not
		/// ready; without an available configuration, _UptkReady keeps its earlier value, which
		/// starts false.
		/// </summary>
		public int workOffline()
		{
            // Flag and state are set before anything else, so ChangedStatus subscribers see
            // STATE_WORK_OFFLINE during the start.
            _isOfflineMode = true;
            changeState(_States.STATE_WORK_OFFLINE);

            string workingDirectory = Projects.Project.Instance.getWorkingDirectory();
			string offlineKeysPath = Projects.Project.Instance.getOfflineKeysPath();
			string onlineKeysPath = Projects.Project.Instance.getOnlineKeysPath();
			string lastUsedMac = Projects.Project.Instance.getProjectSettigs().lastUsedMac;

			setupUPTKLogs();

			if (Projects.Project.Instance.getProjectSettigs().configAvailable) {
				// The online keys seed the offline keys file only when that file is missing; an
				// existing offline file is never overwritten.
				if (!System.IO.File.Exists(offlineKeysPath) && System.IO.File.Exists(onlineKeysPath))
				{
					System.IO.File.Copy(onlineKeysPath, offlineKeysPath);
				}

				_UptkReady = UPTKManager.Instance.startOfflineMode(offlineKeysPath, workingDirectory, lastUsedMac, onlineKeysPath);
                Projects.Project.Instance.setConfigurationToIIT();
			}

			if (!_UptkReady)
			{
				// Refused: not offline after all.
				_isOfflineMode = false;
				changeState(_States.STATE_NONE);
				return -1;
			}

			return 0;
		}

		/// <summary>
		/// Compares with the last stored result so the event fires only on a change; for example,
		/// true then false raises it once, and a second false does not.
		/// </summary>
		void Instance_DeviceEnumerateComplete(object sender, EventArgs e)
		{
			bool uptkAligned = UPTKManager.Instance.isUptkVersionAligned();
			Logger.log("Checking Uptk alignment: " + uptkAligned.ToString());
			if (uptkAligned != _UptkAligned) {
				_UptkAligned = uptkAligned;
				OnUptkVersionDisaligned();
			}
		}

		private bool _ServerBasedSystemRebootingIntoServerlessMode = false;

		/// <summary>
		/// Only the first event updates the loading form text and restarts its timer; later events
		/// just keep the flag true.
		/// </summary>
		void Instance_DevicesRebootingInServerlessMode(object sender)
		{
			if (_ServerBasedSystemRebootingIntoServerlessMode == false)
			{
                var f = frmLoading.getInstance();
                if (f != null) {
                    f.setText(T.getText("STR_DEVICES_REBOOTING_IN_SERVERLESS_MODE"));
                    f.RestartTimer();
                }

			}

			_ServerBasedSystemRebootingIntoServerlessMode = true;
		}

		/// <summary>
		/// Resets to STATE_NONE and raises ChangedStatus.
		/// </summary>
		public void init()
		{
			changeState(_States.STATE_NONE);
		}

		/// <summary>
		/// Enables logs, moves to STATE_STARTED, then either connects to the remote system with the
		/// project's proxy, system id and installer password, or starts local server detection;
		/// results arrive through the handlers above.
		/// </summary>
		public void requestStart() {
			string workingDirectory = Projects.Project.Instance.getWorkingDirectory();

			setupUPTKLogs();

			changeState(_States.STATE_STARTED);

			if (Projects.Project.Instance.getProjectSettigs().isRemote)
			{
				UPTKManager.Instance.connectToRemoteSystem(workingDirectory, Projects.Project.Instance.getProjectSettigs().UPTKProxy, Projects.Project.Instance.getProjectSettigs().remoteSystemId, Projects.Project.Instance.getProjectSettigs().installerPassword);
			}
			else
			{
				UPTKManager.Instance.startServerDetection(workingDirectory);
			}
		}

		/// <summary>
		/// Marks the end of loading; nothing in this class calls it.
		/// </summary>
		public void requestLoadingCompleted()
		{
			changeState(_States.STATE_CONNECTED);
		}

		public void requestCloseApplication()
		{
			OnRequestedClose();
		}

		private void changeState(_States newstate) {
			Logger.log("ApplicationModel new state: " + newstate.ToString());
			_State = newstate;
			OnChangedStatus();
		}

		/// <summary>
		/// Adds the path to the recent projects only when creation succeeded.
		/// </summary>
		internal bool startProject(string path, bool isCloud, bool isNew)
		{
			bool result = Projects.Project.Create(path, isCloud, isNew, false);
			if (result)
				Projects.Project.addToRecentProjects(path);
			return result;
		}

		/// <summary>
		/// Only in debug, QAC or forced-log mode, sends UPTK logs for the listed modules to a local
		/// file; called before each start, online or offline.
		/// </summary>
		private void setupUPTKLogs()
		{
			if (Global.isDebugMode() || Global.isQACMode() || Global.forcedLogsEnabled()) {
				UPTKManager.Instance.initLocalLogs("C:\\logs\\uptk.log");
				UPTKManager.Instance.enableLocalLog("DIAGNOSTIC");
				UPTKManager.Instance.enableLocalLog("SYSTEM_LOGGER");
				UPTKManager.Instance.enableLocalLog("UPTK_HANDLER");
				UPTKManager.Instance.enableLocalLog("IPS_SMART_DISTRIBUTION");
				UPTKManager.Instance.enableLocalLog("IPS_SECURITY");
				UPTKManager.Instance.enableLocalLog("IPS_UPTK_EXTENSION");
				UPTKManager.Instance.enableLocalLog("IPS_CONFIG");
				UPTKManager.Instance.enableLocalLog("IPS_DATETIMESYNC");
				UPTKManager.Instance.enableLocalLog("IPS_NET");
				UPTKManager.Instance.enableLocalLog("STD_INT");
				UPTKManager.Instance.enableLocalLog("BRS");
			}
		}
		
		/// <summary>
		/// SERVERLESS_SYSTEM is the value a field of this type holds before assignment.
		/// </summary>
		public enum SystemMode
		{
			SERVERLESS_SYSTEM,
			SERVER_BASED_SYSTEM
		}

		/// <summary>
		/// The numeric order does not follow the startup order: STATE_WORK_OFFLINE is 0.
		/// </summary>
		public enum _States
		{
			STATE_WORK_OFFLINE,

			STATE_NONE,
			STATE_STARTED,
			STATE_SERVER_DISCOVERY_STARTED,
			STATE_SERVER_DISCOVERY_DONE,
			STATE_LOADING,
			STATE_CONNECTED,

			STATE_CONFIGURATION_IN_PROGRESS,
			STATE_SECURITY_IN_PROGRESS
		}
	}
}
