/*
 * Manages the configuration and keys of a connected system across the life of the tool. At startup
 * it acquires keys and configuration from a server or the best-ranked peer device. It also imports
 * configuration files, runs an external configurator process and distributes a new configuration
 * while tracking progress. A 500 ms startup timer waits for discovery, then loops over password
 * prompts and import attempts; on success the model becomes ready and a one-minute server
 * validation check begins. Distribution locks the system, pushes keys and configuration, then a 1
 * s timer counts down until devices converge or time runs out. Every state change goes through
 * changeState, which raises ChangedStatus, and standard-interface replies arrive through a pub/sub
 * subscriber.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Timers;

using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

using USharpShared;
using FensaRa.Uptk;
using FensaRa;
using ZalneTro;
using System.Windows.Forms;
using System.Threading;
using BrinoRex.Projects;
using FendaTia;
using Newtonsoft.Json;
using UPTK_Extension;
using IITShared;
using System.Diagnostics;
using System.Runtime.ExceptionServices;
using System.Security.Cryptography;
using System.Diagnostics.Eventing.Reader;

namespace BrinoRex
{
	public class ConfigurationModel : IDisposable
	{
		/// <summary>
		/// Becomes true only after the startup tick loop has received keys and configuration;
		/// nothing in this class sets it back to false.
		/// </summary>
		public bool isReady
		{
			get
			{
				return _isReady;
			}
        }

		/// <summary>
		/// Distribution countdown timer ticking every second; applyConfigurationChanges enables it,
		/// and it is disabled when the countdown reaches zero or distributionComplete runs.
		/// </summary>
		private System.Timers.Timer _tmrOperation;
		/// <summary>
		/// Startup timer ticking every 500 ms; it is started when the application reaches the
		/// connected state and stopped by its own tick once enough qualifying ticks have passed, or
		/// by abortStartup.
		/// </summary>
		private System.Timers.Timer _tmrRequestKeyAndConf;
		/// <summary>
		/// Countdown length in ticks, set to 900 when a distribution starts; with
		/// _cntIntervalOperation it is exposed as ProgressMaxValue and Progress, so progress counts
		/// down from the maximum to zero.
		/// </summary>
		private int _TotIntervalTmroperation;
		private int _cntIntervalOperation;

		private PubSubSubscriber_StdInt _StdIntSubscriber;

		/// <summary>
		/// Latched true the first time a server descriptor is seen after a successful acquisition,
		/// so ServerOnline is raised at most once on that path; remote projects raise it
		/// regardless.
		/// </summary>
		private bool _serverOnlineDiscovered;

		/// <summary>
		/// Decides whether a failed or cancelled configurator exit shows the import-canceled
		/// warning; startConfiguratorProcessForImportFromFile sets it and the exit handler clears
		/// it on failure paths.
		/// </summary>
		private bool _userIsImportingConfiguration;
		/// <summary>
		/// Once set by a configurator launch, processUpdateForConfigurator starts regenerating the
		/// devices file on each call.
		/// </summary>
		private bool _userIsEditingConfiguration;
		private bool _configuratorOpen;
		/// <summary>
		/// Starts signalled; it is reset before each configurator launch and set by an Exited
		/// handler, so startConfiguratorProcess can wait until exit processing has finished.
		/// </summary>
		private readonly ManualResetEvent _configuratorExitHandled = new ManualResetEvent(true);

		

		/// <summary>
		/// True from a configurator launch until its Exited handler starts running.
		/// </summary>
		public bool isConfiguratorOpen()
		{
			return _configuratorOpen;
        }



		/// <summary>
		/// NONE before startup or after abortStartup, LOADED once a configuration is in place,
		/// MODIFIED after an edited file is imported, DISTRIBUTION while pushing, DISTRIBUTED when
		/// the countdown ends with or without error.
		/// </summary>
		public enum _States
		{
			STATE_NONE,
			STATE_LOADED,
			STATE_MODIFIED,
			STATE_DISTRIBUTION,
			STATE_DISTRIBUTED
		}

		public enum _CfgDistConfigFilters
		{
			CFG_DIST_CONFIGFILTER_CONFIGURED,
			CFG_DIST_CONFIGFILTER_NOT_IN_CONFIGURATION,
			CFG_DIST_CONFIGFILTER_WAITING,
			CFG_DIST_CONFIGFILTER_NEW_CONFIGURATION
		}


		/// <summary>
		/// Set by abortStartup to break the startup acquisition loop; cleared each time a new
		/// connection starts the startup timer.
		/// </summary>
		private bool _aborted;
		private bool _isReady;
		public _States State
		{
			get
			{
				return _State;
			}
		}
		public bool OperationCompletedWithError
		{
			get
			{
				return _OperationCompletedWithError;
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

		/// <summary>
		/// Repeating key XORed, character by character, with the hex-decoded installer password
		/// read from the configurator's return file.
		/// </summary>
		private const string xorKey = "XOR_KEY_PLACEHOLDER";

        public bool IsConnected
		{
			get
			{
				return _isConnected;
			}
		}
		public bool IsConfigurationLoaded
		{
			get
			{
				return _isConfigurationLoaded;
			}
		}


		/// <summary>
		/// Checked against the file system on every read; the result is not cached.
		/// </summary>
		public bool IsFilePathValid
		{
			get
			{
				return File.Exists(Project.Instance.getUserConfigurationPath());
			}
		}

		/// <summary>
		/// True while a configurator Process object is held; that object is only released at the
		/// next launch, so this stays true after the process has exited.
		/// </summary>
		public bool IsConfiguratorProcessActive
		{
			get
			{
				return _ConfiguratorProcessData.ConfigProcess != null;
			}
		}

		private const int MAX_IMPORT_CONFIGURATION_ATTEMPT = 10;
		/// <summary>
		/// Used both as a subscription topic and as the component of configuration commands sent
		/// from here and matched in incoming messages.
		/// </summary>
		private const string CONFIG_STDINT_COMPONENT = "CONFIG_MANAGER_STANDARD_INT";
		private System.Timers.Timer mServerCheckTimer;
		/// <summary>
		/// When the static _passwordRetries reaches this count after failed startup attempts, the
		/// tick loop shows an error and requests the application to close.
		/// </summary>
		private const int MAX_PASSWORD_RETRIES = int.MaxValue;
		/// <summary>
		/// Number of qualifying startup ticks to wait before acquisition begins, 8 × 500 ms = 4 s;
		/// the tick method compares against the same value.
		/// </summary>
		private const int MAX_INITIAL_TICKS = 8;
		/// <summary>
		/// Static, so shared by every instance of the model; reset to zero when the acquisition
		/// loop begins.
		/// </summary>
		private static int _initialTicks = 0;
		/// <summary>
		/// Static and never reset in this class, so failed attempts accumulate across startups
		/// within the process.
		/// </summary>
		private static int _passwordRetries = 0;
		private _States _State;
		private bool _OperationCompletedWithError;
		private bool _isConnected;
		private bool _isConfigurationLoaded;
		/// <summary>
		/// Counts distribution ticks on which all devices looked converged; the fourth such tick
		/// completes the distribution. Ticks where convergence is not seen do not reset it.
		/// </summary>
		private int _cnt;
		/// <summary>
		/// Latched true by checkDuplicateProject on the first duplicate found; later calls return
		/// true without checking again.
		/// </summary>
		private bool _isProjectDuplicate = false;

		/// <summary>
		/// These two flags make their dialogs appear at most once per model instance.
		/// </summary>
		private bool mMultipleSystemIdsWarningShown = false;
		private bool mWrongProjectDialogShown = false;

		/// <summary>
		/// Set true by a mandatory_server_check_failed notification, and false by validation_ok or
		/// after a successful key acquisition.
		/// </summary>
		public bool IsMandatoryServerCheckFailed { get; private set; }

		/// <summary>
		/// Compares the newest timestamp reported by the connected system, or 0 when none is known,
		/// with the project's stored config timestamp. Equality counts as aligned, including 0
		/// against 0. Returns false when there is no project.
		/// </summary>
		public bool IsConfigurationAlignedToSystem()
		{
			long[] systemIds;
			long liveTimestamp = getConnectedSystemConfigurationTimestamp(out systemIds);
			if (Project.Instance != null)
			{
				Logger.log("Live site config TS: " + liveTimestamp.ToString() + " , local ts: " + Project.Instance.getProjectSettigs().configTimestamp.ToString());
				return liveTimestamp == Project.Instance.getProjectSettigs().configTimestamp;
			}
			return false;
		}

		/// <summary>
		/// True only when the system reports a positive timestamp strictly newer than the
		/// project's: live 1200 against local 1100 gives true, and live 0 always gives false.
		/// </summary>
		public bool IsConfigurationOlderThanSystem()
		{
			long[] systemIds;
			long liveTimestamp = getConnectedSystemConfigurationTimestamp(out systemIds);
			return liveTimestamp > 0L && liveTimestamp > Project.Instance.getProjectSettigs().configTimestamp;
		}

		public bool IsConfigurationDistributionOngoing()
		{
			return _State == _States.STATE_DISTRIBUTION;
		}

		public event EventHandler ChangedStatus;
		/// <summary>
		/// Each On... helper raises its event synchronously on the calling thread; for calls from
		/// System.Timers.Timer callbacks that is a thread-pool thread, not the UI thread.
		/// </summary>
		protected virtual void OnChangedStatus()
		{
			if (ChangedStatus != null)
			{
				ChangedStatus(this, new EventArgs());
			}
		}

		public event EventHandler ChangedTotDevices;
		protected virtual void OnChangedTotDevices()
		{
			if (ChangedTotDevices != null)
			{
				ChangedTotDevices(this, new EventArgs());
			}
		}

		public event EventHandler MandatoryServerCheckFailed;
		protected virtual void OnMandatoryServerCheckFailed()
		{
			if (MandatoryServerCheckFailed != null)
			{
				MandatoryServerCheckFailed(this, new EventArgs());
			}
		}

		public event EventHandler OperationProgress;
		protected virtual void OnOperationProgress()
		{
			if (OperationProgress != null)
			{
				OperationProgress(this, new EventArgs());
			}
		}
		public event EventHandler ChangedConfigurationData;
		protected virtual void OnChangedConfigurationData()
		{
			if (ChangedConfigurationData != null)
			{
				ChangedConfigurationData(this, new EventArgs());
			}
		}

		public event EventHandler ServerOnline;
		protected virtual void OnServerOnline()
		{
			if (ServerOnline != null)
			{
				ServerOnline(this, new EventArgs());
			}
		}

		public event EventHandler KeysAndConfigReceived;
		protected virtual void OnKeysAndConfigReceived()
		{
			if (KeysAndConfigReceived != null)
			{
				KeysAndConfigReceived(this, new EventArgs());
			}
		}

		public event EventHandler ConfigImportFromFileFailed;
		protected virtual void OnConfigImportFromFileFailed()
		{
			if (ConfigImportFromFileFailed != null)
			{
				ConfigImportFromFileFailed(this, new EventArgs());
			}
		}

		/// <summary>
		/// Holds the paths and handles of the current configurator launch; each new launch
		/// overwrites the paths.
		/// </summary>
		private ConfiguratorProcessData _ConfiguratorProcessData = new ConfiguratorProcessData();

		/// <summary>
		/// ReturnFilePath receives the configurator's result, XmlDevices is the device list handed
		/// to it and watched for deletion, and ConfigFilePath is the source copied to the user
		/// configuration path on success.
		/// </summary>
		private class ConfiguratorProcessData
		{
			public string ConfigFilePath;
			public Process ConfigProcess;
			public FileSystemWatcher FsWatcher;
			public string ReturnFilePath = "";
			public string XmlDevices = "";
		}

		/// <summary>
		/// Both timers are created stopped. The subscriber is attached to the shared publisher and
		/// subscribed to the configuration, security and multicast-descriptor topics. The closing
		/// changeState raises ChangedStatus before any outside handler could have been attached.
		/// </summary>
		public ConfigurationModel()
		{
			_TotIntervalTmroperation = 0;
			_cntIntervalOperation = 0;
			_tmrOperation = new System.Timers.Timer();
            _tmrOperation.Interval = 1000;
            _tmrOperation.Elapsed += _tmrOperation_Tick;

            _tmrRequestKeyAndConf = new System.Timers.Timer();
            _tmrRequestKeyAndConf.Interval = 500;
            _tmrRequestKeyAndConf.Elapsed += _tmrRequestKeyAndConf_Tick;

            _StdIntSubscriber = new PubSubSubscriber_StdInt();
			_StdIntSubscriber.setPublisher(UPTKManager.Instance.StdIntPublisher);
			_StdIntSubscriber.NewSubscriberMessage += _StdIntSubscriber_NewSubscriberMessage;
			// Registers the configuration component for notifications at the wrapper level, in
			// addition to the subscriber topic set up below.
			UPTK_Extension.UPTK_Extension_Wrapper.SubscribeStandardInterfaceNotification(CONFIG_STDINT_COMPONENT);
			_StdIntSubscriber.subscribeToTopic(CONFIG_STDINT_COMPONENT);
			_StdIntSubscriber.subscribeToTopic("IPS_SECURITY_STANDARD_INTERFACE");
			_StdIntSubscriber.subscribeToTopic("MCAST_DESCRIPTOR_STANDARD_INT");
			changeState(_States.STATE_NONE);
		}

		/// <summary>
		/// Must be called after construction so that application-state changes start the startup
		/// timer and installer password changes refresh the configuration; a second call attaches
		/// both handlers again.
		/// </summary>
		public void attachApplicationModel()
		{
			Models.Instance.ModelApplication.ChangedStatus += ModelApplication_ChangedStatus;

			Models.Instance.ModelSecurity.InstallerPasswordChanged += ModelSecurity_InstallerPasswordChanged;


		}

		/// <summary>
		/// Returns at once; updateConfigFile runs on a task continuation one second after the
		/// password change.
		/// </summary>
		private void ModelSecurity_InstallerPasswordChanged(object sender, string newInstallerPwd)
		{
            Task.Delay(1000).ContinueWith(t =>updateConfigFile(newInstallerPwd));
        }

        /// <summary>
        /// Uses the first entry of the diagnostic configurations list as the source. It enables
        /// distribution capability, re-imports the remote configuration from that entry's owner
        /// into the user configuration path, and records it in the project with the new password,
        /// the entry's timestamp and its system id. Nothing happens when there is no interface, the
        /// list is empty or the entry has no owner.
        /// </summary>
        private void updateConfigFile(string newInstallerPwd)
        {
            var iface = UPTKManager.Instance.SelectedInterface;
            if (iface != null)
            {
                var configDistDescriptors = Models.Instance.ModelDiagnostic.getConfigurationsList();
                if (configDistDescriptors.Count > 0)
                {
                    UPTKManager.Instance.enableDisableConfigurationDistributionCapability(true, iface.MacAddr, true);

                    var device = configDistDescriptors.Values.First();
                    DeviceDescriptorExtended owner = device.Owner;
                    if (owner != null)
                    {
                        UPTKManager.Instance.importRemoteConfiguration(iface.MacAddr, owner.mac_addr, owner.ip_addr, Project.Instance.getUserConfigurationPath(), null);

                        Project.Instance.onConfigurationImported(newInstallerPwd, device.TimeStamp, device.SystemId, false);
                        OnChangedConfigurationData();
                    }
                }
            }
        }

		/// <summary>
		/// MethodImplOptions.Synchronized locks on this instance, so this handler and
		/// _tmrRequestKeyAndConf_Tick never run at the same time; a status change waits while the
		/// tick's acquisition loop is running.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		private void ModelApplication_ChangedStatus(object sender, EventArgs e)
		{
            // Re-applies the current state so that ChangedStatus is raised, and the loaded hook
            // runs again when the state is LOADED.
            changeState(_State);
            // The Enabled check keeps repeated connected notifications from restarting a startup
            // sequence that is already pending.
            if ((Models.Instance.ModelApplication.State == ApplicationModel._States.STATE_CONNECTED) &&
                !(_tmrRequestKeyAndConf.Enabled))
            {
                _aborted = false;

                // Switches distribution capability off on the selected interface before
                // acquisition starts, so this tool does not distribute while it is still
                // receiving.
                UPTKManager.Instance.enableDisableConfigurationDistributionCapability(false, UPTKManager.Instance.SelectedInterface.MacAddr, true);

                _tmrRequestKeyAndConf.Enabled = true;
                _tmrRequestKeyAndConf.Start();
            }
		}

		/// <summary>
		/// Releases the subscriber and stops and drops the server-check timer so its one-minute
		/// ticks end.
		/// </summary>
		public void Dispose()
		{
			USharpShared.Logger.log("Configuration Model disposed.");
			if (_StdIntSubscriber != null)
			{
				_StdIntSubscriber.Dispose();
			}
			if (mServerCheckTimer != null)
			{
				mServerCheckTimer.Stop();
				mServerCheckTimer.Dispose();
				mServerCheckTimer = null;
			}
		}

		#region PUBLIC_METHODS

		/// <summary>
		/// Returns to STATE_NONE; _isConfigurationLoaded keeps whatever value it had, since only
		/// entering LOADED changes it.
		/// </summary>
		public void init()
		{
			changeState(_States.STATE_NONE);
		}
		/// <summary>
		/// Both password checks read the in-memory project passwords and treat a zero-length string
		/// as not set.
		/// </summary>
		public bool isPasswordAdministratorSet()
		{
			return Project.Instance.PwdAdministrator.Length > 0;
		}
		public bool isPasswordInstallerSet()
		{
			return Project.Instance.PwdInstaller.Length > 0;
		}

		/// <summary>
		/// Offline import of the project's own user configuration file; the installer password is
		/// prompted for inside importConfigurationFromFile.
		/// </summary>
		public bool importConfigurationOffline()
		{
			return startImportConfigurationFromFile(Project.Instance.getUserConfigurationPath());
		}

		/// <summary>
		/// On success moves to STATE_LOADED, which also latches _isConfigurationLoaded and notifies
		/// the configuration manager.
		/// </summary>
		public bool startImportConfigurationFromFile(string cfgpath)
		{
			bool b = importConfigurationFromFile(cfgpath);
			if (b)
			{
				changeState(_States.STATE_LOADED);
			}
			return b;
		}

		/// <summary>
		/// Server path of startup acquisition. With known server info it asks for the administrator
		/// password, turns receiver capability on and fetches keys, then configuration, from the
		/// server with 20 s timeouts. Afterwards it turns the capability off whatever the outcome.
		/// A configuration result of -1, or -2 on a system whose id reads 0, still counts as
		/// success, while -16 flags a system-id mismatch for the caller. Returns false when there
		/// is no server info, no interface or an empty password.
		/// </summary>
		private bool requestInitialKeysAndConfToServer(out string targetDevice, out bool wrongSystemID, bool firstAttemptFailed)
		{
			bool result = false;
			targetDevice = "";
			string serverMac = "";
			string ip_addr = "";
			wrongSystemID = false;
			USharpShared.Logger.log("*** requestInitialKeysAndConf (to Server) ***");
			// Taken when the application runs against a server or the project is remote;
			// serverless systems go through requestInitialKeysAndConf instead.
			if (Models.Instance.ModelApplication.getSystemMode() == ApplicationModel.SystemMode.SERVER_BASED_SYSTEM || Project.Instance.getProjectSettigs().isRemote)
			{
				NorviDorServerInfo serverInfo = Models.Instance.ModelDiagnostic.ServerInfo;

				if (serverInfo != null)
				{
					targetDevice = serverInfo.mac;
					serverMac = serverInfo.mac;
					ip_addr = serverInfo.ip;
					// Blocks on the password prompt; firstAttemptFailed is passed through so the
					// prompt knows whether the previous attempt failed.
					string adminpwd = frmMain.instance.askAdministratorPassword(firstAttemptFailed);
					if (Project.Instance != null)
					{
						// The entered password is stored in the project before it is verified; the
						// tick loop clears it after a counted failure.
						Project.Instance.PwdAdministrator = adminpwd;
					}
					InterfaceDefinition selectedInterface = UPTKManager.Instance.SelectedInterface;
					if (selectedInterface != null && adminpwd.Length > 0)
					{
						bool keysAndConfigImported = false;
						bool b = UPTKManager.Instance.enableDisableConfigurationReceiverCapability(true, selectedInterface.MacAddr);
						Logger.log($"Capability CONFIG_RECEIVER changed to true with result = {b}");
						Logger.log("CONFIG_RECEIVER capability is " + UPTKManager.Instance.IsConfigReceiverCapabilityOn().ToString());
						int ret = UPTK_Extension.UPTK_Extension_Wrapper.GetRemoteKeys(selectedInterface.MacAddr, ip_addr, serverMac, 20000, adminpwd);
						Logger.log("Trying to import keys from device " + serverMac + "/" + ip_addr + ": " + ret);
						// Configuration is requested only after keys succeed; a negative key
						// result leaves keysAndConfigImported false.
						if (ret >= 0)
						{
							Logger.log("Successfully imported keys from server " + serverMac);
							ret = UPTK_Extension.UPTK_Extension_Wrapper.GetAndSetRemoteConfiguration(selectedInterface.MacAddr, ip_addr, serverMac, 20000, Project.Instance.getUPTKConfigurationPath());
							Logger.log("Trying to import configuration from device " + serverMac + "/" + ip_addr + ": " + ret);
							if (ret >= 0)
							{
								Logger.log("Successfully imported configuration from server " + serverMac);
								keysAndConfigImported = true;
							}
							else if (ret == -1)
							{
								Logger.log("Server " + serverMac + " seems not configured. Ok, we'll live with that.");
								keysAndConfigImported = true;
							}
							else if (ret == -2)
							{
								if (NorviDorFirmwareUtils.Instance.getSystemID() == 0L)
								{
									Logger.log("Error importing configuration from server, but system is unconfigured. We'll try to live with that...");
									keysAndConfigImported = true;
								}
							}
							else if (ret == -16)
							{
								Logger.log("Seems the system id of the connected system doesn't match our one");
								wrongSystemID = true;
								keysAndConfigImported = false;
							}
						}
						// Receiver capability is switched off whether or not the import worked.
						b = UPTKManager.Instance.enableDisableConfigurationReceiverCapability(false, selectedInterface.MacAddr);
						Logger.log($"Capability CONFIG_RECEIVER changed to false with result = {b}");
						Logger.log("CONFIG_RECEIVER capability is " + UPTKManager.Instance.IsConfigReceiverCapabilityOn().ToString());
						if (keysAndConfigImported)
						{
							Logger.log("We are all set. Keys and configuration imported from server: " + serverMac);
							long latestKeyTimeStamp;
							// Polls every 500 ms until a non-zero key timestamp appears. When the
							// configuration result was -1, the loop exits at once and a zero
							// timestamp is accepted.
							for (latestKeyTimeStamp = UPTKManager.Instance.getLatestKeyTimeStamp(); latestKeyTimeStamp == 0L && ret != -1; latestKeyTimeStamp = UPTKManager.Instance.getLatestKeyTimeStamp())
							{
								Thread.Sleep(500);
							}
							Project.Instance.onKeysAcquired(latestKeyTimeStamp);
							// The configuration manager is created only after the keys are
							// recorded in the project; listeners are then told that configuration
							// data changed.
							ConfigurationManager.create(true);
							OnChangedConfigurationData();
							// The installer authorization check runs only when the project has a
							// non-empty UID and the application is connected.
							if (Project.Instance.getProjectSettigs().getNorviDorUID() != "" && Models.Instance.ModelApplication.State == ApplicationModel._States.STATE_CONNECTED)//We have a key system
							{
								Models.Instance.ModelApplication.checkForAuthorizedInstaller();
							}
							// For remote projects ServerOnline is raised on every successful
							// acquisition; otherwise it is raised at most once, when a server
							// descriptor is visible.
							if ((!_serverOnlineDiscovered && isServerOnline()) || Project.Instance.getProjectSettigs().isRemote)
							{
								_serverOnlineDiscovered = true;
								OnServerOnline();
							}
                            IsMandatoryServerCheckFailed = false;
                            // Starts, or restarts, the one-minute server validation polling.
                            startCheckingForServerIfNeeded();
							result = true;
						}
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Serverless path of startup acquisition. It scans the sorted descriptors for alive
		/// devices that have a configuration, can provide it and match the project's system id (any
		/// id when the project's is 0), keeping the largest keys timestamp. For example, eligible
		/// devices with keys 100 and 250 give 250. If such a device exists it asks for the password
		/// and imports keys, then configuration, from a device carrying that timestamp. With none,
		/// it only asks for a password and succeeds if one is given.
		/// </summary>
		private bool requestInitialKeysAndConf(out string targetDevice, bool firstAttemptFailed)
		{
			bool result = false;
			bool noConfiguredDevices = false;
			targetDevice = "";
			long newestKeysTimestamp = 0L;
			USharpShared.Logger.log("*** requestInitialKeysAndConf ***");
			List<UPTK_Extension.UPTK_Extension_Wrapper.descriptor> devices = UPTKManager.Instance.GetDescriptorListCopy();
			devices = sortDevicesBySmartness(devices);
			long projectSystemId = Project.Instance.getProjectSettigs().systemId;
			if (devices.Count > 0)
			{
				for (int i = 0; i < devices.Count; i++)
				{
					UPTK_Extension.UPTK_Extension_Wrapper.descriptor descriptor = devices.ElementAt(i);
					if (ConfigurationManager.isConsideredForImportingKeysAndConfiguration(descriptor) && descriptor.isAlive && descriptor.configTimestamp > 0 && UPTKManager.Instance.canProvideConfiguration(descriptor) && ((descriptor.systemId == projectSystemId) || (projectSystemId == 0)))
					{
						if (descriptor.keysTimestamp > 0 && descriptor.keysTimestamp > newestKeysTimestamp)
						{
							newestKeysTimestamp = descriptor.keysTimestamp;
						}
					}
				}
				if (newestKeysTimestamp > 0L)
				{
					Models.Instance.ModelApplication.checkForAuthorizedInstaller();
					string adminpwd = frmMain.instance.askAdministratorPassword(firstAttemptFailed);
					if (Project.Instance != null)
					{
						Project.Instance.PwdAdministrator = adminpwd;
					}
					if (newestKeysTimestamp > 0)
					{
						string remotemac = "";
						string remoteip = "";
						int retries = 0;
						string installerpwd = "";
						// The administrator password doubles as the password for the key import.
						installerpwd = adminpwd;
						InterfaceDefinition selectedInterface = UPTKManager.Instance.SelectedInterface;
						if (selectedInterface != null && installerpwd.Length > 0)
						{
							bool b = UPTKManager.Instance.enableDisableConfigurationReceiverCapability(true, selectedInterface.MacAddr);
							Logger.log($"Capability CONFIG_RECEIVER changed to true with result = {b}");
							Logger.log("CONFIG_RECEIVER capability is " + UPTKManager.Instance.IsConfigReceiverCapabilityOn().ToString());

							Logger.log("Importing keys from device " + selectedInterface.MacAddr);

							// cfgtimestamp 0 means only the keys timestamp is matched;
							// capabilities are switched by this method, so the helper is told not
							// to manage them.
							bool importSucceeded = cfgDistImportRemoteKeysAlgo(selectedInterface.MacAddr, installerpwd, ref remotemac, ref remoteip, ref retries, 0L, newestKeysTimestamp, null, false);
							Logger.log("Trying to import configuration from device " + remotemac + "/" + remoteip + ":" + importSucceeded.ToString());
							Logger.log("CONFIG_RECEIVER capability is " + UPTKManager.Instance.IsConfigReceiverCapabilityOn().ToString());
							targetDevice = remotemac;
							result = importSucceeded;
							if (importSucceeded)
							{
								Logger.log("CONFIG_RECEIVER capability is " + UPTKManager.Instance.IsConfigReceiverCapabilityOn().ToString());
								// Configuration is first requested from the device the keys came
								// from. The fallback asks other devices whose config timestamp
								// equals newestKeysTimestamp, because that value is passed as the
								// configuration timestamp.
								importSucceeded = cfgDistImportRemoteConfigurationAlgo(newestKeysTimestamp, selectedInterface.MacAddr, remotemac, remoteip, Project.Instance.getUPTKConfigurationPath(), null, false);
								Logger.log("CONFIG_RECEIVER capability is " + UPTKManager.Instance.IsConfigReceiverCapabilityOn().ToString());
								result = importSucceeded;
							}
							b = UPTKManager.Instance.enableDisableConfigurationReceiverCapability(false, selectedInterface.MacAddr);
							Logger.log($"Capability CONFIG_RECEIVER changed to false with result = {b}");
							Logger.log("CONFIG_RECEIVER capability is " + UPTKManager.Instance.IsConfigReceiverCapabilityOn().ToString());
							if (importSucceeded)
							{
								Logger.log("Configured devices found. Keys imported from device: " + targetDevice);
								Project.Instance.onInitialConfigurationImported();
								OnChangedConfigurationData();
								if (!_serverOnlineDiscovered && isServerOnline())
								{
									_serverOnlineDiscovered = true;
									OnServerOnline();
								}

                                IsMandatoryServerCheckFailed = false;
                                startCheckingForServerIfNeeded();
							}
						}
					}
				}
				else
				{
					noConfiguredDevices = true;
				}
			}
			else
			{
				noConfiguredDevices = true;
			}
			// With nothing to import from, success needs only a non-empty password; the local
			// config and keys timestamps are just logged, and the configuration manager is created
			// if it does not exist yet.
			if (noConfiguredDevices)
			{
				// This prompt always passes false as the first-attempt flag, whatever happened
				// earlier.
				string adminpwd = frmMain.instance.askAdministratorPassword(firstAttemptFailed: false);
				if (adminpwd.Length == 0)
				{
					result = false;
				}
				else
				{
					if (Project.Instance != null)
					{
						Project.Instance.PwdAdministrator = adminpwd;
					}
					Logger.log("No configured devices: my config TS is " + UPTKManager.Instance.getConfigTimeStamp().ToString() + " and my keys TS is " + UPTKManager.Instance.getLatestKeyTimeStamp().ToString());

					if (!ConfigurationManagerLite.isInstanciated())
					{
						ConfigurationManager.create(true);
					}
					result = true;
				}
			}
			return result;
		}

		/// <summary>
		/// Imports keys and configuration matching the given timestamp from the live system. On
		/// success it records them with the wrapper's timestamp and system id, refreshes system
		/// status and security state, and moves to STATE_LOADED.
		/// </summary>
		public bool startImportConfigurationFromSystem(long configurationts, string configurationfilepath)
		{
			string pwd = "";
			bool b = cfgDistImportFromSystem(configurationts, configurationfilepath);
			if (b)
			{
				Project.Instance.onConfigurationImported(pwd, UPTKManager.Instance.ConfigTimeStamp, UPTKManager.Instance.getSystemIdFromCurrentConfig(), true);
				Models.Instance.ModelDiagnostic.StdIntGetSystemStatus();
				Models.Instance.ModelSecurity.setEnabledDisabled();
				changeState(_States.STATE_LOADED);
				OnChangedConfigurationData();
			}
			return b;
		}

		public bool startApplyConfigurationChanges(string configurationfilepath)
		{
			return applyConfigurationChanges(configurationfilepath);
		}

		//Importa nuova configurazione da file.
		public bool configurationFileEdited(string cfgpath)
		{
			// Same import as startImportConfigurationFromFile, but a success moves to
			// STATE_MODIFIED instead of STATE_LOADED, so this path does not set
			// _isConfigurationLoaded.
			bool b = importConfigurationFromFile(cfgpath);
			if (b)
			{
				changeState(_States.STATE_MODIFIED);
			}
			return b;
		}

		/// <summary>
		/// Returns the largest positive timestamp in the diagnostic configurations list, or 0 when
		/// the list is null, empty or has no positive timestamps. It also outputs the distinct
		/// system ids in the order first seen. For example, entries (ts 500, id 7), (ts 0, id 7)
		/// and (ts 800, id 9) give 800 and [7, 9].
		/// </summary>
		public long getConnectedSystemConfigurationTimestamp(out long[] systemIds)
		{
			long result = 0L;
			List<long> distinctSystemIds = new List<long>();
			Dictionary<string, ConfigurationListItem> configurationsList = Models.Instance.ModelDiagnostic.getConfigurationsList();
			if (configurationsList != null)
			{
				ConfigurationListItem[] configurations = configurationsList.Values.ToArray();
				foreach (ConfigurationListItem configurationListItem in configurations)
				{
					if (configurationListItem.TimeStamp > 0L && configurationListItem.TimeStamp >= result)
					{
						result = configurationListItem.TimeStamp;
					}
					if (!distinctSystemIds.Contains(configurationListItem.SystemId))
					{
						distinctSystemIds.Add(configurationListItem.SystemId);
					}
				}
			}
			systemIds = distinctSystemIds.ToArray();
			return result;
		}

		/// <summary>
		/// Without an available project configuration this does nothing, and the state stays as it
		/// was.
		/// </summary>
		public void workOffline()
		{
			if (Project.Instance.getProjectSettigs().configAvailable)
			{
				changeState(_States.STATE_LOADED);
				OnChangedConfigurationData();
				return;
			}
		}

		#endregion

		#region PRIVATE_METHODS

		/// <summary>
		/// Every change logs, updates _State and raises ChangedStatus. Entering LOADED, even when
		/// it is re-entered, also latches _isConfigurationLoaded and calls
		/// ConfigurationManager.onConfigurationLoaded.
		/// </summary>
		private void changeState(_States newstate)
		{
			Logger.log("ConfigurationModel new state:" + newstate.ToString());
			_State = newstate;
			if (_State == _States.STATE_LOADED)
			{
				_isConfigurationLoaded = true;
				ConfigurationManager.onConfigurationLoaded();
			}
			OnChangedStatus();
		}

		/// <summary>
		/// Maps codes -1 through -13 to the matching STR_ERR_n text. Any other code, positive or
		/// below -13, yields an empty string, so callers' dialogs show only their prefix text.
		/// </summary>
		public static string getConfigurationMessageError(int ret)
		{
			string result = "";
			switch (ret)
			{
				case -1:
					result = T.getText("STR_ERR_1");
					break;
				case -2:
					result = T.getText("STR_ERR_2");
					break;
				case -3:
					result = T.getText("STR_ERR_3");
					break;
				case -4:
					result = T.getText("STR_ERR_4");
					break;
				case -5:
					result = T.getText("STR_ERR_5");
					break;
				case -6:
					result = T.getText("STR_ERR_6");
					break;
				case -7:
					result = T.getText("STR_ERR_7");
					break;
				case -8:
					result = T.getText("STR_ERR_8");
					break;
				case -9:
					result = T.getText("STR_ERR_9");
					break;
				case -10:
					result = T.getText("STR_ERR_10");
					break;
				case -11:
					result = T.getText("STR_ERR_11");
					break;
				case -12:
					result = T.getText("STR_ERR_12");
					break;
				case -13:
					result = T.getText("STR_ERR_13");
					break;
			}
			return result;
		}


		/// <summary>
		/// Variant that takes the installer password from the caller instead of prompting for it;
		/// otherwise it loads, records and reports exactly like the single-argument overload.
		/// </summary>
		private bool importConfigurationFromFile(string cfgpath, string installerpwd)
		{
			bool result = false;

			Models.Instance.ModelSysLogs.resetLogsUI();
			int ret = 0;
			ret = UPTK_Extension.UPTK_Extension_Wrapper.SetConfDataFromFile(cfgpath, installerpwd, true);
			Logger.log("2. SetConfDataFromFile(" + cfgpath + "): " + ret.ToString());
			if (ret >= 0)
			{
				// After a successful load the password, timestamp and creation timestamp read back
				// from the wrapper are recorded, then listeners are notified.
				Project.Instance.onConfigurationImported(installerpwd, UPTK_Extension.UPTK_Extension_Wrapper.GetConfigTimeStamp(), UPTK_Extension.UPTK_Extension_Wrapper.GetConfigCreationTimeStamp(), true);
				OnChangedConfigurationData();
				result = true;
			}
			else
			{
				string configurationMessageError = getConfigurationMessageError(ret);
				MessageBox.Show(T.getText("STR_ERR_SETTING_CONFIG") + configurationMessageError, T.getText("STR_NEW_CONFIG"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
				Logger.log("Set new configuration. Error setting conf data from file:" + ret.ToString());
			}
			return result;
		}

		/// <summary>
		/// Prompts for the installer password in a modal dialog. A cancelled dialog or an empty
		/// entry returns false without calling the wrapper or showing an error.
		/// </summary>
		private bool importConfigurationFromFile(string cfgpath)
		{
			bool result = false;
			string installerpwd = "";
			frmStyledInputBox frmStyledInputBox = new frmStyledInputBox(T.getText("STR_IMPORT_CONFIGURATION"), T.getText("STR_PLEASE_INSERT_INSTALLER_PASSWORD"), "", isPwd: true);
			if (frmStyledInputBox.ShowDialog() == DialogResult.OK)
			{
				installerpwd = frmStyledInputBox.getText();
			}
			if (installerpwd.Length > 0)
			{
				Models.Instance.ModelSysLogs.resetLogsUI();
				int ret = 0;
				ret = UPTK_Extension.UPTK_Extension_Wrapper.SetConfDataFromFile(cfgpath, installerpwd, true);
				Logger.log("3. SetConfDataFromFile(" + cfgpath + "): " + ret.ToString());
				if (ret >= 0)
				{
					Project.Instance.onConfigurationImported(installerpwd, UPTK_Extension.UPTK_Extension_Wrapper.GetConfigTimeStamp(), UPTK_Extension.UPTK_Extension_Wrapper.GetConfigCreationTimeStamp(), true);
					OnChangedConfigurationData();
					result = true;
				}
				else
				{
					string configurationMessageError = getConfigurationMessageError(ret);
					MessageBox.Show(T.getText("STR_ERR_SETTING_CONFIG") + configurationMessageError, T.getText("STR_NEW_CONFIG"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
					Logger.log("Set new configuration. Error setting conf data from file:" + ret.ToString());
				}
			}
			return result;
		}



		/// <summary>
		/// Walks the descriptors in server-first order, skipping ones that are not considered or
		/// cannot provide configuration. It tries a key import from each device whose config
		/// timestamp equals cfgtimestamp or whose keys timestamp equals keyts; a zero argument
		/// disables that match. It stops at the first success, recording that device's keys
		/// timestamp in the project, or after 10 failed imports. remotemac and remoteip end up
		/// holding the last device tried.
		/// </summary>
		private bool cfgDistImportRemoteKeysAlgo(string localmac, string adminpwd, ref string remotemac, ref string remoteip, ref int retries, long cfgtimestamp, long keyts, frmProcedureExecutionLog frmExe = null, bool manageCapabilities = true)
		{
			int maxAttempts = 10;
			int failedAttempts = 0;
			bool keysImported = false;
			remotemac = "";
			remoteip = "";
			if (manageCapabilities)
			{
				UPTKManager.Instance.enableDisableConfigurationReceiverCapability(true, localmac);
			}
			UPTKManager.Instance.GetLocalKeyTimestamp();
			if (frmExe != null)
			{
				frmExe.addRow(T.getText("STR_IMPORTING_KEYS"));
			}
			List<UPTK_Extension.UPTK_Extension_Wrapper.descriptor> devices = UPTKManager.Instance.GetDescriptorListCopy();
			devices = sortDevicesBySmartness(devices);
			if (devices.Count > 0)
			{
				Logger.log("Importing keys, checking the best among " + devices.Count.ToString() + " devices.");
				for (int i = 0; i < devices.Count; i++)
				{
					UPTK_Extension.UPTK_Extension_Wrapper.descriptor descriptor = devices.ElementAt(i);
					if (!ConfigurationManager.isConsideredForImportingKeysAndConfiguration(descriptor) || !UPTKManager.Instance.canProvideConfiguration(descriptor))
					{
						Logger.log("Ignoring " + descriptor.mac_addr + " because is a stupid device or unreachable");
						continue;
					}
					// For example, with cfgtimestamp 0 and keyts 250, a device with keys 250
					// matches whatever its config timestamp is; with cfgtimestamp 900 and keyts
					// 250, either match is enough.
					if ((cfgtimestamp > 0 && descriptor.configTimestamp == cfgtimestamp) || (keyts > 0 && descriptor.keysTimestamp == keyts))
					{
						remoteip = descriptor.ip_addr;
						remotemac = descriptor.mac_addr;
						if (UPTKManager.Instance.importRemoteKeys(localmac, adminpwd, descriptor.mac_addr, descriptor.ip_addr, frmExe, manageCapability: false))
						{
							keysImported = true;
							Logger.log("Successflly imported keys from " + descriptor.mac_addr);
							Project.Instance.onKeysAcquired(descriptor.keysTimestamp);
							break;
						}
						Logger.log("Tried to import keys (" + descriptor.keysTimestamp.ToString() + ") from " + descriptor.model + "/" + descriptor.mac_addr + ", but I failed :(");
						failedAttempts++;
						if (failedAttempts < maxAttempts)
						{
							continue;
						}
						if (frmExe != null)
						{
							frmExe.addRow(string.Format(T.getText("STR_ABORT_IMPORT_CONFIG")));
						}
						// The tenth failure breaks out of the loop; with fewer matching devices,
						// the loop simply ends with keysImported still false.
						keysImported = false;
						break;
					}
					Logger.log("Ignoring " + descriptor.mac_addr + " because he doesn't have the same config or keys timestamp as me");
				}
			}
			else
			{
				if (frmExe != null)
				{
					frmExe.addRow(string.Format(T.getText("STR_NO_DEVICES_TO_ASK")));
				}
			}
			bool result = keysImported;
			if (manageCapabilities)
			{
				UPTKManager.Instance.enableDisableConfigurationReceiverCapability(false, localmac);
			}
			return result;
		}

		/// <summary>
		/// True when any discovered descriptor has the server device type; an empty list gives
		/// false.
		/// </summary>
		private bool isServerOnline()
		{
			List<UPTK_Extension.UPTK_Extension_Wrapper.descriptor> devices = UPTKManager.Instance.GetDescriptorListCopy();
			if (devices.Count > 0)
			{
				for (int i = 0; i < devices.Count; i++)
				{
					if (devices.ElementAt(i).dev_type == UPTK_Extension.UPTK_Extension_Wrapper.McastDevType.SERVER)
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// First tries the given device when both its mac and ip are set. Otherwise, or when that
		/// fails, it asks each eligible device whose config timestamp equals cfgtimestamp, stopping
		/// after 10 failures. A first-try success returns true directly, while a fallback success
		/// returns the result of the project's configuration conversion.
		/// </summary>
		private bool cfgDistImportRemoteConfigurationAlgo(long cfgtimestamp, string localmac, string remotemac, string remoteip, string filepath2saveconfiguration, frmProcedureExecutionLog frmExe = null, bool manageCapabilities = true)
		{
			int maxAttempts = 10;
			int failedAttempts = 0;
			bool configImported = false;
			bool askOtherDevices = true;

			if (frmExe != null)
			{
				frmExe.addRow(USharpShared.T.getText("STR_TRYING_CONFIG", remoteip, remotemac));
			}
			if (manageCapabilities)
			{
				UPTKManager.Instance.enableDisableConfigurationReceiverCapability(true, localmac);
			}
			// An empty mac or ip, as left by a failed key search, goes straight to the fallback
			// scan.
			if (remotemac.Length > 0 && remoteip.Length > 0)
			{
				int ret = UPTK_Extension.UPTK_Extension_Wrapper.GetAndSetRemoteConfiguration(localmac, remoteip, remotemac, 20000, filepath2saveconfiguration);
				Logger.log("cfgDistImportRemoteConfigurationAlgo, first GetAndSetRemoteConfiguration on " + remoteip + "/" + remotemac + " returns " + ret.ToString());
				if (ret >= 0)
				{
					askOtherDevices = false;
					configImported = true;
					if (frmExe != null)
					{
						frmExe.addRow(USharpShared.T.getText("STR_SUCCESS"));
					}
				}
				else if (frmExe != null)
				{
					frmExe.addRow(T.getText("STR_ERROR"));
				}
			}
			if (askOtherDevices)
			{
				Logger.log("cfgDistImportRemoteConfigurationAlgo proceeding");
				List<UPTK_Extension.UPTK_Extension_Wrapper.descriptor> devices = UPTKManager.Instance.GetDescriptorListCopy();
				devices = sortDevicesBySmartness(devices);
				if (devices.Count > 0)
				{
					for (int i = 0; i < devices.Count; i++)
					{
						UPTK_Extension.UPTK_Extension_Wrapper.descriptor descriptor = devices.ElementAt(i);
						if (ConfigurationManager.isConsideredForImportingKeysAndConfiguration(descriptor) && UPTKManager.Instance.canProvideConfiguration(descriptor) && descriptor.configTimestamp == cfgtimestamp)
						{
							remotemac = descriptor.mac_addr;
							remoteip = descriptor.ip_addr;
							if (frmExe != null)
							{
								frmExe.addRow(USharpShared.T.getText("STR_TRYING_CONFIG", remoteip, remotemac));
							}
							int ret = UPTK_Extension.UPTK_Extension_Wrapper.GetAndSetRemoteConfiguration(localmac, remoteip, remotemac, 20000, filepath2saveconfiguration);
							Logger.log("cfgDistImportRemoteConfigurationAlgo, second GetAndSetRemoteConfiguration on " + remoteip + "/" + remotemac + " returns " + ret.ToString());
							if (ret >= 0)
							{
								Logger.log("cfgDistImportRemoteConfigurationAlgo OK");
								if (frmExe != null)
								{
									frmExe.addRow(USharpShared.T.getText("STR_SUCCESS"));
								}

								// Only the fallback path runs the conversion, and the conversion
								// result, not the transfer result, decides success.
								configImported = Project.Instance.convertConfigurationToLatestNorviDorVersion();
								break;
							}
							if (frmExe != null)
							{
								frmExe.addRow(T.getText("STR_ERROR"));
							}
							failedAttempts++;
							if (failedAttempts >= maxAttempts)
							{
								Logger.log("cfgDistImportRemoteConfigurationAlgo giving up");
								if (frmExe != null)
								{
									frmExe.addRow(string.Format(T.getText("STR_ABORT_IMPORT_CONFIG")));
								}
								configImported = false;
								break;
							}
							Logger.log("cfgDistImportRemoteConfigurationAlgo trying again " + failedAttempts.ToString());
						}
					}
				}
				else
				{
					if (frmExe != null)
					{
						frmExe.addRow(string.Format(T.getText("STR_NO_DEVICES_TO_ASK")));
					}
					Logger.log("cfgDistImportRemoteConfigurationAlgo no device to ask");
				}
			}
			if (manageCapabilities)
			{
				UPTKManager.Instance.enableDisableConfigurationReceiverCapability(false, localmac);
			}
			return configImported;
		}

		/// <summary>
		/// Uses the stored administrator password. An empty password or no interface returns false
		/// without opening the progress window. Keys are matched on the requested configuration
		/// timestamp or the project's keys timestamp, and configuration is fetched only after keys
		/// succeed. The progress window is always marked complete.
		/// </summary>
		private bool cfgDistImportFromSystem(long configurationts, string configurationfilepath)
		{
			bool result = false;
			string remotemac = "";
			string remoteip = "";
			int retries = 0;
			string cfgfilepath = "";
			string adminpwd = Project.Instance.PwdAdministrator;
			cfgfilepath = configurationfilepath;
			long cfgtimestamp = configurationts;
			InterfaceDefinition selectedInterface = UPTKManager.Instance.SelectedInterface;
			if (selectedInterface != null && adminpwd.Length > 0)
			{
				// Both helpers also switch receiver capability on and off themselves; the enable
				// here and the disable after them bracket the whole procedure.
				UPTKManager.Instance.enableDisableConfigurationReceiverCapability(true, UPTKManager.Instance.SelectedInterface.MacAddr);
				frmProcedureExecutionLog frmExe = new frmProcedureExecutionLog(USharpShared.T.getText("STR_IMPORT_KEY_AND_CONFIG"));
				frmExe.Show();
				if (cfgDistImportRemoteKeysAlgo(selectedInterface.MacAddr, adminpwd, ref remotemac, ref remoteip, ref retries, cfgtimestamp, Project.Instance.getProjectSettigs().keysTimestamp, frmExe, manageCapabilities: true))
				{
					result = cfgDistImportRemoteConfigurationAlgo(cfgtimestamp, selectedInterface.MacAddr, remotemac, remoteip, cfgfilepath, frmExe, manageCapabilities: true);
				}
				UPTKManager.Instance.enableDisableConfigurationReceiverCapability(false, UPTKManager.Instance.SelectedInterface.MacAddr);
				frmExe.operationCompleted();
			}
			return result;
		}

		private bool checkAndSetKeys()
		{
			 bool result = false;

			return result;
		}

		/// <summary>
		/// Runs inside WaitWindow. It requests a lock for the project's system id, reports lockOK
		/// as the result and, when locked, sleeps 3 s before returning.
		/// </summary>
		private void LockerWorker(object sender, WaitWindowEventArgs e)
		{
			Models.Instance.ModelSecurity.LockSystemBeforeDistribution(Project.Instance.getProjectSettigs().systemId);
			e.Result = Models.Instance.ModelSecurity.lockOK;
			if (Models.Instance.ModelSecurity.lockOK)
			{
				Logger.log("System successfully locked, waiting 3 secs before returning...");
				Thread.Sleep(3000);
			}
		}
		/// <summary>
		/// Distribution. It enters STATE_DISTRIBUTION and locks the system first unless it is
		/// already LOCKED, restoring the previous state if locking fails. It then enables
		/// distribution and receiver capabilities and sends the new installer key and
		/// configuration. On success it records the new timestamps, arms a 900-tick countdown and
		/// returns true, and the tick handler finishes the run. A send failure shows the error and
		/// moves to STATE_LOADED.
		/// </summary>
		private bool applyConfigurationChanges(string configurationfilepath)
		{
			bool result = false;
			string kXmlfileName = configurationfilepath;
			InterfaceDefinition selectedInterface = UPTKManager.Instance.SelectedInterface;
			_States previousState = _State;
			changeState(_States.STATE_DISTRIBUTION);
			Logger.log("Lock status before distribution: " + Models.Instance.ModelDiagnostic.isSystemLocked());
			if (Models.Instance.ModelDiagnostic.isSystemLocked() != eSystemLockedStatus.LOCKED)
			{
				// WaitWindow.Show runs LockerWorker and hands back its e.Result, which is cast to
				// bool here.
				bool lockerresult = (bool)WaitWindow.Show(LockerWorker, T.getText("STR_PLEASE_WAIT"), true);
				if (!lockerresult)
				{
					MessageBox.Show(T.getText("STR_SYSTEM_LOCK_FAILED"), T.getText("STR_ERROR"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
					// Zeroes the countdown before the previous state is restored.
					abortDistribution();
					changeState(previousState);
					return false;
				}
				else
				{
					Logger.log("System locked, commit project");
					// The project is committed only after a lock obtained here, not when the
					// system was already locked.
					Project.Instance.commit();
				}
			}
			else
			{
				Logger.log("Won't lock before distribution, system is LOCKED");
			}

			try
			{
				UPTKManager.Instance.enableDisableConfigurationDistributionCapability(true, selectedInterface.MacAddr, true);
				UPTKManager.Instance.enableDisableConfigurationReceiverCapability(true, selectedInterface.MacAddr);

				if (UPTKManager.Instance.IsConfigDistributionCapabilityOn() && selectedInterface != null)
				{
					string macAddr = selectedInterface.MacAddr;
					int ret = 0;
					// The configurations list starts empty for this distribution, so later
					// convergence checks see only what is reported after it.
					Models.Instance.ModelDiagnostic.clearConfigurationsList();
					Logger.log("Distributing configuration AND keys");
					Models.Instance.ModelSysLogs.resetLogsUI();
					// tries starts at 3, so a persistent negative result sends three times (3, 2,
					// 1, then 0 stops the loop), while any non-negative result stops after that
					// send.
					int tries = 3;
					do
					{
						ret = UPTK_Extension.UPTK_Extension_Wrapper.SetAndDistributeNewInstallerKeyAndConf(macAddr, Project.Instance.PwdAdministrator, Project.Instance.getProjectSettigs().installerPassword, true, kXmlfileName);
						--tries;
					} while (ret < 0 && tries > 0);
					if (ret >= 0)
					{
						Models.Instance.ModelSysLogs.resetLogsUI();
						Project.Instance.onConfigurationImported(Project.Instance.getProjectSettigs().installerPassword, UPTK_Extension.UPTK_Extension_Wrapper.GetConfigTimeStamp(), UPTK_Extension.UPTK_Extension_Wrapper.GetConfigCreationTimeStamp(), false);
						Project.Instance.onConfigurationDistributed(UPTK_Extension.UPTK_Extension_Wrapper.GetConfigTimeStamp());
						OnChangedConfigurationData();
						// 900 ticks of the 1 s timer is about 15 minutes before the tick handler
						// declares the distribution finished with error.
						_TotIntervalTmroperation = 900;
						_cntIntervalOperation = _TotIntervalTmroperation;
						_tmrOperation.Enabled = true;
						_cntIntervalOperation = _TotIntervalTmroperation;
						// Re-entering the state raises ChangedStatus again, and
						// OnOperationProgress reports the full countdown.
						changeState(_States.STATE_DISTRIBUTION);
						_OperationCompletedWithError = false;
						OnOperationProgress();
						result = true;
					}
					else
					{
						string configurationMessageError = getConfigurationMessageError(ret);
						MessageBox.Show(T.getText("STR_ERR_SETTING_CONFIG") + configurationMessageError, T.getText("STR_NEW_CONFIG"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
						Logger.log("Set new configuration. Error setting conf data from file:" + ret.ToString());
						changeState(_States.STATE_LOADED);
					}
				}
			}
			catch (Exception ex)
			{
				Logger.log("Push configuration exception. Error:" + ex.Message);
				Logger.log(ex.StackTrace);
				MessageBox.Show(T.getText("STR_ERR_PUSHING") + " " + ex.Message, T.getText("STR_NEW_CONFIG"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
			return result;
		}
		/// <summary>
		/// Builds a message only when an interface is selected and returns null otherwise; the
		/// arguments are copied into the fields as given.
		/// </summary>
		private UPTK_Extension.UPTK_Extension_Wrapper.IPSStandardMessage prepareStdIntMessage(string component, string command, string subcommand, string parameters = "")
		{
			UPTK_Extension.UPTK_Extension_Wrapper.IPSStandardMessage result = null;
			if (UPTKManager.Instance.SelectedInterface != null)
			{
				result = new UPTK_Extension.UPTK_Extension_Wrapper.IPSStandardMessage();
				result.component = component;
				result.command = command;
				result.subCommand = subcommand;
				result.parameter = parameters;
			}
			return result;
		}
		/// <summary>
		/// Runs every second on a timer thread. While distributing, it counts ticks on which no
		/// device has a newer or older configuration, and in server mode the server must also
		/// report itself configured. On the fourth such tick it calls distributionComplete and
		/// returns. Otherwise it decrements the countdown; at zero it flags an error, disables the
		/// timer and capabilities, and moves to STATE_DISTRIBUTED.
		/// </summary>
		private void _tmrOperation_Tick(object sender, EventArgs e)
		{
			if (State == _States.STATE_DISTRIBUTION)
			{
				if (Models.Instance.ModelApplication.getSystemMode() == ApplicationModel.SystemMode.SERVERLESS_SYSTEM)
				{
					if (Models.Instance.ModelDiagnostic.ListDevicesNewerConfiguration.Count() == 0 && Models.Instance.ModelDiagnostic.ListDevicesOlderConfiguration.Count() == 0)
					{
						// Post-increment: the values 0, 1 and 2 fall through, and the tick that
						// reads 3 completes the distribution.
						if (_cnt++ >= 3)
						{
							_cnt = 0;
							distributionComplete();
							// Returning here skips the countdown and progress notification for
							// this tick.
							return;
						}
					}
				}
				else
				{
					bool isServerConfigured = Models.Instance.ModelDiagnostic.ServerInfo.isConfigured;
					if (Models.Instance.ModelDiagnostic.ListDevicesNewerConfiguration.Count() == 0 && Models.Instance.ModelDiagnostic.ListDevicesOlderConfiguration.Count() == 0 && isServerConfigured)
					{
						if (_cnt++ >= 3)
						{
							_cnt = 0;
							distributionComplete();
							return;
						}
					}
				}
			}
			if (_cntIntervalOperation > 0)
			{
				_cntIntervalOperation--;
			}
			// Reaching zero, whether by counting down or through abortDistribution, ends the run
			// as completed with error.
			if (_cntIntervalOperation == 0)
			{
				_OperationCompletedWithError = true;
				_tmrOperation.Enabled = false;
				InterfaceDefinition selectedInterface = UPTKManager.Instance.SelectedInterface;
				if (selectedInterface != null)
				{
					UPTKManager.Instance.enableDisableConfigurationDistributionCapability(false, selectedInterface.MacAddr, true);
					UPTKManager.Instance.enableDisableConfigurationReceiverCapability(false, selectedInterface.MacAddr);
				}
				changeState(_States.STATE_DISTRIBUTED);
			}
			// Progress is raised on every tick that does not complete early, including the one
			// that reaches zero.
			OnOperationProgress();
		}

		/// <summary>
		/// Ignored unless more than two ticks have passed since the countdown started. With 900
		/// total, Progress 898 gives 2 and is ignored, while 897 gives 3 and completes. Completion
		/// clears the countdown, disables the timer and capabilities, locks the system if needed
		/// and moves to STATE_DISTRIBUTED without error.
		/// </summary>
		public void distributionComplete()
		{
			if (_TotIntervalTmroperation - _cntIntervalOperation > 2)
			{
				_cntIntervalOperation = 0;
				_tmrOperation.Enabled = false;
                _OperationCompletedWithError = false;
                InterfaceDefinition selectedInterface = UPTKManager.Instance.SelectedInterface;
                if (selectedInterface != null)
                {
                    UPTKManager.Instance.enableDisableConfigurationDistributionCapability(false, selectedInterface.MacAddr, true);
                    UPTKManager.Instance.enableDisableConfigurationReceiverCapability(false, selectedInterface.MacAddr);
                }
				Logger.log("Distribution complete, trying to lock system.");
				Models.Instance.ModelSecurity.LockSystemIfNeeded();
				changeState(_States.STATE_DISTRIBUTED);
			}
		}

		/// <summary>
		/// Only zeroes the countdown; while the timer runs, its next tick then ends the
		/// distribution as failed.
		/// </summary>
		public void abortDistribution()
		{
			_cntIntervalOperation = 0;
		}

		/// <summary>
		/// Stops the startup timer and sets _aborted, so a running acquisition loop exits after its
		/// current attempt, then returns to STATE_NONE.
		/// </summary>
		public void abortStartup()
		{
			_tmrRequestKeyAndConf.Enabled = false;
			_tmrRequestKeyAndConf.Stop();
			_aborted = true;
			changeState(_States.STATE_NONE);
		}

		/// <summary>
		/// Startup acquisition. Early returns leave the timer running while
		/// frmMain.ServerDetectedInServerlessMode is set, while a serverless system has no
		/// descriptors yet, or while a password prompt is open. After eight counted ticks it stops
		/// the timer and loops until keys and configuration arrive or startup is aborted, choosing
		/// the server or serverless request path by system mode each time.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		private void _tmrRequestKeyAndConf_Tick(object sender, EventArgs e)
		{
			bool keysAndConfigReceived = false;
			bool closeApplication = false;
			if (frmMain.ServerDetectedInServerlessMode)
			{
                return;
            }
			if (Models.Instance.ModelApplication.getSystemMode() == ApplicationModel.SystemMode.SERVERLESS_SYSTEM && UPTKManager.Instance.GetDescriptorListCopy().Count == 0)
			{
				return;
			}
			if (frmMain.instance.isAskingAdminPassword())
			{
				return;
			}
			// Only ticks past the three guards count, so at 500 ms each, acquisition starts at
			// least 4 s after the timer starts.
			_initialTicks++;
			if (_initialTicks < 8)
			{
				return;
			}
			_initialTicks = 0;
			// The timer is stopped before the long loop so no further ticks fire while the loop
			// runs.
			_tmrRequestKeyAndConf.Enabled = false;
			_tmrRequestKeyAndConf.Stop();
            bool isFirstAttemptFailed = false;
            while (!keysAndConfigReceived && !_aborted)
            {
                string targetDevice;
                bool wrongSystemID = false;
                if (Models.Instance.ModelApplication.getSystemMode() == ApplicationModel.SystemMode.SERVER_BASED_SYSTEM || Project.Instance.getProjectSettigs().isRemote)
                {
                    keysAndConfigReceived = requestInitialKeysAndConfToServer(out targetDevice, out wrongSystemID, isFirstAttemptFailed);
                }
                else
                {
                    keysAndConfigReceived = requestInitialKeysAndConf(out targetDevice, isFirstAttemptFailed);
                }
                // Each failure makes the next prompt report a failed previous attempt; every
                // attempt is followed by a 1 s pause.
                isFirstAttemptFailed = !keysAndConfigReceived;
                Thread.Sleep(1000);
                USharpShared.Logger.log("ret = " + keysAndConfigReceived.ToString() + "firstAttemptFailed = " + isFirstAttemptFailed.ToString());
                if (!keysAndConfigReceived)
                {
                    // A system-id mismatch cancels loading and shows the first live id, or an
                    // unknown marker when there is none, against the project's id. It offers to
                    // commit pending changes, then restarts the program.
                    if (wrongSystemID)
                    {
                        frmMain.instance.cancelLoading();
                        long[] systemIds;
                        getConnectedSystemConfigurationTimestamp(out systemIds);

                        string systemIDString = T.getText("STR_UNKNOWN");
                        if (systemIds.Length > 0)
                            systemIDString = systemIds[0].ToString();

                        MessageBox.Show(T.getText("STR_ERROR_SYSTEM_ID_MISMATCH", systemIDString, Project.Instance.getProjectSettigs().systemId.ToString()), T.getText("STR_ERROR"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        if ((Project.Instance != null) && (Project.Instance.hasPendingChanges == true))
                        {
                            if (MessageBox.Show(T.getText("STR_WARNING_PROJECT_HAS_PENDING_CHANGES"), T.getText("STR_WARNING"), MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
                            {
                                Project.Instance.commit();
                            }
                        }
                        Program.Restart();
                    }
                    else
                    {
                        if (frmMain.instance.IsNetworkSettingsDialogOn())
                        {
                            //Network config dialog open; just quit and wait for it to be closed by user
                            return;
                        }

                        // IsErrorDialogOn guards the retry bookkeeping: when it is already set,
                        // this attempt is not counted and the password is not cleared. The flag is
                        // cleared afterwards either way.
                        if (!frmMain.instance.IsErrorDialogOn)
                        {
                            frmMain.instance.IsErrorDialogOn = true;
                            _passwordRetries++;
                            if (_passwordRetries >= MAX_PASSWORD_RETRIES)
                            {
                                MessageBox.Show(T.getText("STR_ERR_MAX_PASSWORD_RETRIES_EXHAUSTED"), "", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                closeApplication = true;
                                keysAndConfigReceived = true; //Just to abort
                            }
							// Clears the stored administrator password after each counted failure.
							Project.Instance.PwdAdministrator = "";
                        }
                        frmMain.instance.IsErrorDialogOn = false;
                    }
                }
                else
                {
                    // On success it marks the model connected, checks the live system ids against
                    // the project (which may restart the program) and checks the installer. It
                    // starts diagnostics on server or remote setups and starts system logs.
                    // Finally it sets isReady, notifies listeners, uploads the configuration to
                    // the site if needed and tries to lock the system.
                    _isConnected = true;
                    checkSystemIdForMismatch();

                    Models.Instance.ModelApplication.checkForAuthorizedInstaller();


                    if (Models.Instance.ModelApplication.getSystemMode() == ApplicationModel.SystemMode.SERVER_BASED_SYSTEM || Project.Instance.getProjectSettigs().isRemote)
                    {
                        Models.Instance.ModelDiagnostic.startDiagnosticsBecauseWeGotInitialKeys();
                    }

                    Models.Instance.ModelSysLogs.start();

                    _isReady = true;
                    OnChangedConfigurationData();
                    ConfigurationManager.instance().uploadKXMLToSiteIfNeeded();

					USharpShared.Logger.log("Keys and config acquired, trying to lock system.");
					Models.Instance.ModelSecurity.LockSystemIfNeeded();
				}
            }
            // Closing is requested only after the loop ends, and only once the retry limit was
            // reached.
            if (closeApplication)
            {
                Models.Instance.ModelApplication.requestCloseApplication();
            }
        }

		/// <summary>
		/// Only a project with system id 0 facing a live non-zero id is checked. When
		/// checkExistingProject returns a non-empty name for the live id, it latches
		/// _isProjectDuplicate, cancels loading, shows that name and restarts unless dieOnError is
		/// false. Returns the latched flag, so once true it stays true.
		/// </summary>
		public bool checkDuplicateProject(long mySystemId, long liveSystemId, bool dieOnError = true)
		{
			if (_isProjectDuplicate == false)
			{
				if ((Project.Instance != null) && (mySystemId == 0) && (liveSystemId != 0))
				{
					string existingProjectName = Project.Instance.checkExistingProject(liveSystemId);
					if (existingProjectName != string.Empty)
					{
						_isProjectDuplicate = true;
						frmMain.instance.cancelLoading();
						MessageBox.Show(T.getText("STR_ERROR_ALREADY_A_PROJECT_FOR_THIS_SYSTEM_ID", existingProjectName), T.getText("STR_ERROR"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
						if (dieOnError)
						{
							Program.Restart();
						}
					}
				}
			}
			return _isProjectDuplicate;
		}

		/// <summary>
		/// Reads the live system ids. With several ids, a project without an id warns once and
		/// restarts, while a project whose id is among them warns once and treats its own id as the
		/// live one. It then runs the duplicate-project check. A configured project whose id is
		/// absent from a configured live system gets a one-time mismatch error and a restart. Any
		/// exception is caught and ignored.
		/// </summary>
		public void checkSystemIdForMismatch()
		{
			try
			{
				long[] systemIds;
				NorviDorFirmwareUtils.Instance.getSystemID(out systemIds);
				//Check sum of systemIds, if it's zero we're unconfigured
				long sumOfTrue = 0;
				for (int i = 0; i < systemIds.Length; i++)
				{
					sumOfTrue += systemIds[i];
				}

				// mySysID falls back to 0 without a project, and liveSystemId defaults to the
				// first reported id, or 0 when none are reported.
				long mySysID = Project.Instance != null ? Project.Instance.getProjectSettigs().systemId : 0;
				long liveSystemId = systemIds.Length > 0 ? systemIds[0] : 0;

				long[] outSystemIds;
				if (NorviDorFirmwareUtils.Instance.checkForMultipleSystemIDs(out outSystemIds))
				{
					if (mySysID == 0)
					{
						frmMain.instance.cancelLoading();
						if (mMultipleSystemIdsWarningShown == false)
						{
							mMultipleSystemIdsWarningShown = true;
							MessageBox.Show(T.getText("STR_WARNING_MULTIPLE_SYSTEM_IDS"),
								T.getText("STR_WARNING"),
								MessageBoxButtons.OK,
								MessageBoxIcon.Warning);

							if ((Project.Instance != null) && (Project.Instance.hasPendingChanges == true))
							{
								if (MessageBox.Show(T.getText("STR_WARNING_PROJECT_HAS_PENDING_CHANGES"), T.getText("STR_WARNING"), MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
								{
									Project.Instance.commit();
								}
							}
							Program.Restart();
						}
					}
					else
					{
						if (outSystemIds.Contains(mySysID))
						{
							//Yes, we have the same system id
							liveSystemId = mySysID;

							if (mMultipleSystemIdsWarningShown == false)
							{
								mMultipleSystemIdsWarningShown = true;
								MessageBox.Show(T.getText("STR_WARNING_MULTIPLE_SYSTEM_IDS"),
									T.getText("STR_WARNING"),
									MessageBoxButtons.OK,
									MessageBoxIcon.Warning);

								OnChangedStatus();
							}
						}
					}
				}

				if (systemIds.Length > 0)
				{
					checkDuplicateProject(mySysID, liveSystemId);
				}

				if (mySysID > 0)
				{
					// For example, live ids [0, 0] sum to 0 and skip the mismatch check, while [0,
					// 42] sum to 42, so a project id of 17 that is absent from the array shows the
					// error.
					if (sumOfTrue > 0)
					{
						if (!systemIds.Contains(mySysID))
						{
							if(mWrongProjectDialogShown == false)
                            {
								mWrongProjectDialogShown = true;
								frmMain.instance.cancelLoading();
								MessageBox.Show(T.getText("STR_ERROR_SYSTEM_ID_MISMATCH", systemIds[0].ToString(), mySysID.ToString()), T.getText("STR_ERROR"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
								if ((Project.Instance != null) && (Project.Instance.hasPendingChanges == true))
								{
									if (MessageBox.Show(T.getText("STR_WARNING_PROJECT_HAS_PENDING_CHANGES"), T.getText("STR_WARNING"), MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
									{
										Project.Instance.commit();
									}
								}
								Program.Restart();
							}
						}
					}
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Handles only messages for the configuration component. new_conf raises
		/// KeysAndConfigReceived. A validation result either sets the mandatory-server-check
		/// failure flag and raises its event, or clears the flag on validation_ok; any other
		/// parameter leaves it unchanged.
		/// </summary>
		private void _StdIntSubscriber_NewSubscriberMessage(object sender, UPTK_Extension.UPTK_Extension_Wrapper.IPSStandardMessage newmsg)
		{
			if (newmsg.component == CONFIG_STDINT_COMPONENT)
			{
				if (newmsg.command == "new_conf")
				{
					OnKeysAndConfigReceived();
				}
				else if (newmsg.command == "notify_conf_validation_result")
				{
					string param = newmsg.parameter;
					if (param == "mandatory_server_check_failed")
					{
                        IsMandatoryServerCheckFailed = true;
                        OnMandatoryServerCheckFailed();
                    }
					else if (param == "validation_ok")
                    {
                        IsMandatoryServerCheckFailed = false;
                    }
                }
			}
		}

		/// <summary>
		/// Sends decrypt_config_file with the source path, destination path and installer password
		/// joined by '|' plus a trailing '|', then waits up to 5 s for the matching reply. The
		/// wait's own result is returned unless the reply is RESPONSE_OK, which forces true.
		/// </summary>
		public bool decryptConfigFile(string cfgfilepath, string decryptedfilepath, string installerpwd)
		{
			bool result = false;
			UPTK_Extension.UPTK_Extension_Wrapper.IPSStandardMessage iPSStandardMessage = new UPTK_Extension.UPTK_Extension_Wrapper.IPSStandardMessage();
			iPSStandardMessage.component = CONFIG_STDINT_COMPONENT;
			iPSStandardMessage.command = "decrypt_config_file";
			iPSStandardMessage.parameter = cfgfilepath + "|" + decryptedfilepath + "|" + installerpwd + "|";
			int stdIntMsgID = iPSStandardMessage.SendCommand();
			UPTK_Extension.UPTK_Extension_Wrapper.IPSStandardMessage newmsg = new UPTK_Extension.UPTK_Extension_Wrapper.IPSStandardMessage();
			result = _StdIntSubscriber.waitForStdIntResponse(stdIntMsgID, 5000, ref newmsg);
			if (newmsg != null && newmsg.response == "RESPONSE_OK")
			{
				result = true;
			}
			return result;
		}

		/// <summary>
		/// Same exchange using encrypt_config_file, but here only a RESPONSE_OK reply gives true;
		/// the wait result is overwritten either way.
		/// </summary>
		public bool encryptConfigFile(string cfgfilepath, string decryptedfilepath, string installerpwd)
		{
			bool result = false;
			UPTK_Extension.UPTK_Extension_Wrapper.IPSStandardMessage iPSStandardMessage = new UPTK_Extension.UPTK_Extension_Wrapper.IPSStandardMessage();
			iPSStandardMessage.component = CONFIG_STDINT_COMPONENT;
			iPSStandardMessage.command = "encrypt_config_file";
			iPSStandardMessage.parameter = cfgfilepath + "|" + decryptedfilepath + "|" + installerpwd + "|";
			int stdIntMsgID = iPSStandardMessage.SendCommand();
			UPTK_Extension.UPTK_Extension_Wrapper.IPSStandardMessage newmsg = new UPTK_Extension.UPTK_Extension_Wrapper.IPSStandardMessage();
			result = _StdIntSubscriber.waitForStdIntResponse(stdIntMsgID, 5000, ref newmsg);
			if (newmsg.response == "RESPONSE_OK")
			{
				result = true;
			}
			else
			{
				result = false;
			}
			return result;
		}

		/// <summary>
		/// Hex-decodes the input, then XORs each character with xorKey, cycling through the key by
		/// index modulo its length, so index 3 pairs with key character 3 % length.
		/// </summary>
		private string decodeConfiguratorEncryptedInstallerPassword(string input)
		{
			StringBuilder sb = new StringBuilder();
			input = UtilityClass.Utils.FromHexString(input);
			for (int i = 0; i < input.Length; i++)
			{
				sb.Append((char)(input[i] ^ xorKey[i % xorKey.Length]));
			}
			return sb.ToString();
		}

		/// <summary>
		/// Expects at least four lines: encoded password, configuration path, timestamp and
		/// creation timestamp. CRLF pairs are removed before the text is split on lone CR
		/// characters, so only bare CR separators produce separate lines. Returns false on empty
		/// content, fewer than four lines, or any exception.
		/// </summary>
		public bool openConfiguratorReturnFile(string filepath, ref string pwd, ref string path, ref int timestamp, ref int creationTimestamp, bool autodelete)
		{
			bool result = false;
			pwd = "";
			path = "";
			timestamp = 0;
			try
			{
				string content = File.ReadAllText(filepath).Replace("\r\n", "");
				string[] lines = content.Split("\r".ToCharArray());
				if (content.Length > 0 && lines.Length >= 4)
				{
					pwd = lines[0];
					path = lines[1];
					// Numbers that fail to parse become 0 instead of failing the read.
					if (!int.TryParse(lines[2], out timestamp))
					{
						timestamp = 0;
					}
					if (!int.TryParse(lines[3], out creationTimestamp))
					{
						creationTimestamp = 0;
					}
					pwd = decodeConfiguratorEncryptedInstallerPassword(pwd);
					// The return file is deleted only after a successful parse, and only when
					// autodelete is set.
					if (autodelete)
					{
						File.Delete(filepath);
					}
					result = true;
				}
			}
			catch (Exception ex)
			{
				Logger.log(ex.StackTrace);
				result = false;
			}
			return result;
		}

		/// <summary>
		/// Keys count as present only when the local key timestamp is positive; zero or negative
		/// means absent.
		/// </summary>
		public bool uptkHasKeys()
		{
			bool result = false;
			if (UPTKManager.Instance.GetLocalKeyTimestamp() > 0L)
			{
				result = true;
			}
			return result;
		}

		/// <summary>
		/// Configuration counts as present only when its timestamp is positive.
		/// </summary>
		public bool uptkHasConfiguration()
		{
			bool result = false;
			if (UPTKManager.Instance.getConfigTimeStamp() > 0L)
			{
				result = true;
			}
			return result;
		}

		/// <summary>
		/// Only an unlocked or partially unlocked system can be virgin, and then only when no
		/// positive configuration timestamp is known; any other lock status returns false.
		/// </summary>
		public bool IsSystemVirgin()
		{
			bool isVirgin = true;
			eSystemLockedStatus eSystemLockedStatus = Models.Instance.ModelDiagnostic.isSystemLocked();
			if (eSystemLockedStatus == eSystemLockedStatus.UNLOCKED || eSystemLockedStatus == eSystemLockedStatus.PARTIALLY_UNLOCKED)
			{
				long[] systemIds = null;
				isVirgin = Models.Instance.ModelConfiguration.getConnectedSystemConfigurationTimestamp(out systemIds) == 0;
				return isVirgin;
			}
			return false;
		}

		/// <summary>
		/// Sends set_key/installer to the security component with the administrator password,
		/// installer password and interface MAC joined by '|', and waits up to 5 s; returns true
		/// only on a RESPONSE_OK reply.
		/// </summary>
		private bool applyInstallerPassword()
		{
			bool result = false;
			InterfaceDefinition selectedInterface = UPTKManager.Instance.SelectedInterface;
			if (selectedInterface != null)
			{
				UPTK_Extension.UPTK_Extension_Wrapper.IPSStandardMessage iPSStandardMessage = new UPTK_Extension.UPTK_Extension_Wrapper.IPSStandardMessage();
				iPSStandardMessage.component = "IPS_SECURITY_STANDARD_INTERFACE";
				iPSStandardMessage.command = "set_key";
				iPSStandardMessage.subCommand = "installer";
				iPSStandardMessage.parameter = Project.Instance.PwdAdministrator + "|" + Project.Instance.PwdInstaller + "|" + selectedInterface.MacAddr;
				int stdIntMsgID = iPSStandardMessage.SendCommand();
				UPTK_Extension.UPTK_Extension_Wrapper.IPSStandardMessage newmsg = new UPTK_Extension.UPTK_Extension_Wrapper.IPSStandardMessage();
				_StdIntSubscriber.waitForStdIntResponse(stdIntMsgID, 5000, ref newmsg);
				if (newmsg != null && newmsg.response == "RESPONSE_OK")
				{
					result = true;
				}
			}
			return result;
		}

		/// <summary>
		/// Sends check_key/installer with the key and interface MAC; returns true only on a
		/// RESPONSE_OK reply, and false when no interface is selected.
		/// </summary>
		private bool checkIfInstallerKeyIsEqual(string key)
		{
			bool result = false;
			InterfaceDefinition selectedInterface = UPTKManager.Instance.SelectedInterface;
			if (selectedInterface != null)
			{
				UPTK_Extension.UPTK_Extension_Wrapper.IPSStandardMessage iPSStandardMessage = new UPTK_Extension.UPTK_Extension_Wrapper.IPSStandardMessage();
				iPSStandardMessage.component = "IPS_SECURITY_STANDARD_INTERFACE";
				iPSStandardMessage.command = "check_key";
				iPSStandardMessage.subCommand = "installer";
				iPSStandardMessage.parameter = key + "|" + selectedInterface.MacAddr;

				int stdIntMsgID = iPSStandardMessage.SendCommand();
				UPTK_Extension.UPTK_Extension_Wrapper.IPSStandardMessage newmsg = new UPTK_Extension.UPTK_Extension_Wrapper.IPSStandardMessage();
				_StdIntSubscriber.waitForStdIntResponse(stdIntMsgID, 5000, ref newmsg);
				if (newmsg != null && newmsg.response == "RESPONSE_OK")
				{
					result = true;
				}
			}
			return result;
		}

		/// <summary>
		/// Sets the installer password when the interface has no keys, or when it has keys but the
		/// check does not confirm the project's installer password. Nothing happens without an
		/// interface, and the result of the set is not used.
		/// </summary>
		public void ApplyKeys()
		{
			if (UPTKManager.Instance.SelectedInterface != null)
			{
				if (uptkHasKeys())
				{
					if (!checkIfInstallerKeyIsEqual(Project.Instance.PwdInstaller))
					{
						applyInstallerPassword();
					}
				}
				else
				{
					applyInstallerPassword();
				}
			}
		}

		/// <summary>
		/// Creates fresh temp files for the result and the devices list, and writes the device
		/// descriptors once discovery is done and the configuration manager exists. It then
		/// launches the configurator in new-configuration mode, passing language, run level and
		/// region. Dashes in the culture name become underscores, so en-US becomes en_US. The call
		/// blocks until the configurator exits and its exit handler has run.
		/// </summary>
		public int startConfiguratorProcessForNewConfiguration(string pathofconfiguration)
        {
			int result = 0;

			_ConfiguratorProcessData.ReturnFilePath = Path.GetTempFileName();
			_ConfiguratorProcessData.ConfigFilePath = pathofconfiguration;
			_ConfiguratorProcessData.XmlDevices = Path.GetTempFileName();

			if (Models.Instance.ModelApplication.State >= ApplicationModel._States.STATE_SERVER_DISCOVERY_DONE)
			{
				if (ConfigurationManager.isInstanciated())
				{
					ConfigurationManager.instance().serializeDescriptorsToXmlForConfiguratorToFileViaUPTK(_ConfiguratorProcessData.XmlDevices);
				}
			}

			string language = SharedGlobal.getApplicationLanguage().cultureInfo.ToString().Replace("-", "_");
			// A cloudRegion setting of 0 maps to eu, and any other value to cn.
			string region = SharedGlobal.SettingsManager.GetAppSetting<int>("cloudRegion", 0) == 0 ? "eu" : "cn";
			string runLevel = NorviDorGlobals.getRunLevel();
			string LaunchParameters = string.Format("--mode edit_connect --cmd new --src \"{0}\" --result \"{1}\" --devices_file \"{2}\" --lang \"{3}\" --env \"{4}\" --region \"{5}\"", pathofconfiguration, _ConfiguratorProcessData.ReturnFilePath, _ConfiguratorProcessData.XmlDevices, language, runLevel, region);

			result = startConfiguratorProcess(LaunchParameters);

			return result;
        }

		/// <summary>
		/// Returns -1 without launching when the file does not exist. A positive project system id
		/// is passed as --timestamp_requested; otherwise that option is left out. isImporting
		/// decides whether a failed or cancelled exit shows the import-canceled warning.
		/// </summary>
		public int startConfiguratorProcessForImportFromFile(string pathofconfiguration, bool isImporting)
        {
			int result = 0;

            if (File.Exists(pathofconfiguration))
            {
                _ConfiguratorProcessData.ReturnFilePath = Path.GetTempFileName();
                _ConfiguratorProcessData.ConfigFilePath = pathofconfiguration;
                _ConfiguratorProcessData.XmlDevices = Path.GetTempFileName();

				if (Models.Instance.ModelApplication.State >= ApplicationModel._States.STATE_SERVER_DISCOVERY_DONE)
				{
					if (ConfigurationManager.isInstanciated())
					{
						ConfigurationManager.instance().serializeDescriptorsToXmlForConfiguratorToFileViaUPTK(_ConfiguratorProcessData.XmlDevices);
					}
				}

				string language = SharedGlobal.getApplicationLanguage().cultureInfo.ToString().Replace("-", "_");
				string LaunchParameters = "";
				long systemId = Project.Instance.getProjectSettigs().systemId;
				string region = SharedGlobal.SettingsManager.GetAppSetting<int>("cloudRegion", 0) == 0 ? "eu" : "cn";
				string runLevel = NorviDorGlobals.getRunLevel();
				if (systemId > 0L)
				{
					LaunchParameters = string.Format("--mode edit_connect --cmd load_enc --src \"{0}\" --result \"{1}\" --devices_file \"{2}\" --lang \"{3}\" --timestamp_requested \"{4}\" --env \"{5}\" --region \"{6}\"", pathofconfiguration, _ConfiguratorProcessData.ReturnFilePath, _ConfiguratorProcessData.XmlDevices, language, systemId, runLevel, region);
				}
				else
				{
					LaunchParameters = string.Format("--mode edit_connect --cmd load_enc --src \"{0}\" --result \"{1}\" --devices_file \"{2}\" --lang \"{3}\" --env \"{4}\" --region \"{5}\"", pathofconfiguration, _ConfiguratorProcessData.ReturnFilePath, _ConfiguratorProcessData.XmlDevices, language, runLevel, region);
				}

				_userIsImportingConfiguration = isImporting;
				result = startConfiguratorProcess(LaunchParameters);
            }
            else
            {
				result = -1;
            }
			return result;
		}

		/// <summary>
		/// Returns -2 when the configurator executable is missing, otherwise 0 once the process has
		/// exited and its exit handling has finished, whatever the exit code. Any previous process
		/// object is detached and disposed first. The devices-file watcher is created once and
		/// retargeted on later launches, with its Deleted handler removed and re-added so it stays
		/// attached exactly once.
		/// </summary>
		public int startConfiguratorProcess(string launchparameters)
        {
			int result = 0;
			string applicationWin32 = UtilityClass.Utils.getConfiguratorLocalPath();

			if (File.Exists(applicationWin32))
			{
				if (_ConfiguratorProcessData.ConfigProcess != null)
				{
					_ConfiguratorProcessData.ConfigProcess.Exited -= _ConfiguratorProcess_Exited;
					_ConfiguratorProcessData.ConfigProcess.Close();
					_ConfiguratorProcessData.ConfigProcess.Dispose();
					_ConfiguratorProcessData.ConfigProcess = null;
				}

				_userIsEditingConfiguration = true;
				// Reset before starting, so the wait below cannot pass on a signal left over from
				// an earlier launch.
				_configuratorExitHandled.Reset();
				_ConfiguratorProcessData.ConfigProcess = Process.Start(applicationWin32, launchparameters);
				_ConfiguratorProcessData.ConfigProcess.Exited += _ConfiguratorProcess_Exited;
				// Subscribed after _ConfiguratorProcess_Exited; since multicast handlers run in
				// subscription order, the event is set only after that handler returns.
				_ConfiguratorProcessData.ConfigProcess.Exited += (s, e) => _configuratorExitHandled.Set();
				_ConfiguratorProcessData.ConfigProcess.EnableRaisingEvents = true;

				if (_ConfiguratorProcessData.FsWatcher == null)
				{
					_ConfiguratorProcessData.FsWatcher = new FileSystemWatcher(Path.GetDirectoryName(_ConfiguratorProcessData.XmlDevices), Path.GetFileName(_ConfiguratorProcessData.XmlDevices));
				}
				else
				{
					_ConfiguratorProcessData.FsWatcher.Deleted -= FsWatcher_Deleted;
					_ConfiguratorProcessData.FsWatcher.Path = Path.GetDirectoryName(_ConfiguratorProcessData.XmlDevices);
					_ConfiguratorProcessData.FsWatcher.Filter = Path.GetFileName(_ConfiguratorProcessData.XmlDevices);
				}
				_ConfiguratorProcessData.FsWatcher.Deleted += FsWatcher_Deleted;
				_ConfiguratorProcessData.FsWatcher.EnableRaisingEvents = true;

				_configuratorOpen = true;
				_ConfiguratorProcessData.ConfigProcess.WaitForExit();
				// Under Mono WaitForExit may return before the Exited handler ran: the caller goes on
				// (e.g. drops the configuration backup) only once the handler is done.
				while (!_configuratorExitHandled.WaitOne(50))
				{
					// Keeps pumping UI messages between each 50 ms wait.
					Application.DoEvents();
				}
			}
			else
			{
				result = -2;
			}			
			return result;
		}
		
		/// <summary>
		/// Does nothing until a configurator has been launched at least once; after that, each call
		/// rewrites the devices file once discovery is done.
		/// </summary>
		public void processUpdateForConfigurator()
        {
			//setup/disposition has changed, re-generate descriptors xml and pass it to configurator
			if (_userIsEditingConfiguration)
			{
				if (Models.Instance.ModelApplication.State >= ApplicationModel._States.STATE_SERVER_DISCOVERY_DONE)
				{
					if (ConfigurationManager.isInstanciated())
					{
						ConfigurationManager.instance().serializeDescriptorsToXmlForConfiguratorToFileViaUPTK(_ConfiguratorProcessData.XmlDevices);
					}
				}
			}
		}

		/// <summary>
		/// Reads the exit code: 0 or 2 is a save, 4 an incompatible configuration, and anything
		/// else a cancellation. For a save, the return file is parsed and deleted, and its creation
		/// timestamp is checked against a positive project system id; a mismatch or a duplicate
		/// project stops the import. On success the temporary configuration is copied into the
		/// project and recorded with the decoded password and timestamps. The source is also copied
		/// to the user configuration path when it differs.
		/// </summary>
		private void _ConfiguratorProcess_Exited(object sender, EventArgs e)
		{
			bool ok = false;
			string pwd = "";
			string path = "";
			int timestamp = 0;
			int creationTimestamp = 0;
			_configuratorOpen = false;
			int exitcode = _ConfiguratorProcessData.ConfigProcess.ExitCode;
			if (exitcode == 2 || exitcode == 0)//FILE_SAVED or application exit
			{
				Logger.log("FILE_SAVED");

				if (openConfiguratorReturnFile(_ConfiguratorProcessData.ReturnFilePath, ref pwd, ref path, ref timestamp, ref creationTimestamp, true))
				{
					//Hai inserito la password giusta
					long cloudSysid = Project.Instance.getProjectSettigs().systemId;
					// The creation timestamp from the return file is compared directly with the
					// project's system id. With project id 42, a file value of 42 continues, 43
					// shows the mismatch error, and a project id of 0 skips the check.
					if ((cloudSysid > 0) && (creationTimestamp != cloudSysid))
					{
						ok = false;
						MessageBox.Show(T.getText("STR_ERROR_SYSTEM_ID_MISMATCH", creationTimestamp.ToString(), cloudSysid.ToString()), T.getText("STR_ERROR"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
						OnConfigImportFromFileFailed();
						Logger.log("Ko. Not compatible.");
					}
					else
					{
						// Called with dieOnError false, so a duplicate only shows the message and
						// ends exit handling without a restart.
						if (Models.Instance.ModelConfiguration.checkDuplicateProject(cloudSysid, creationTimestamp, dieOnError: false))
						{
							return;
                        }
					    Project.Instance.copyTemporaryConfigFileIntoProject(path);
						Project.Instance.onNewConfigurationCreated(pwd, timestamp, creationTimestamp);
						Models.Instance.ModelDiagnostic.StdIntGetSystemStatus();
						Logger.log("Ok. Decoded.");
						ok = true;
					}
				}
				else
				{
					ok = false;

					if (_userIsImportingConfiguration)
					{
						MessageBox.Show(T.getText("STR_IMPORT_CANCELED"), T.getText("STR_WARNING"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
					}
					_userIsImportingConfiguration = false;
					OnConfigImportFromFileFailed();
					Logger.log("User didn't save.");
				}
			}
			else if (exitcode == 4)//ERROR_COMPATIBLE_CONFIGURATION
			{
				ok = false;
				if (_userIsImportingConfiguration)
				{
					MessageBox.Show(T.getText("STR_IMPORT_CANCELED"), T.getText("STR_WARNING"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
					_userIsImportingConfiguration = false;
				}
				else
                {
					long cloudSysid = Project.Instance.getProjectSettigs().systemId;
					MessageBox.Show(T.getText("STR_ERROR_SYSTEM_ID_MISMATCH", creationTimestamp.ToString(), cloudSysid.ToString()), T.getText("STR_ERROR"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
				}
				OnConfigImportFromFileFailed();
				Logger.log("Ko. Not compatible.");
			}
			else
			{
				ok = false;
				if (_userIsImportingConfiguration)
				{
					MessageBox.Show(T.getText("STR_IMPORT_CANCELED"), T.getText("STR_WARNING"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
				}
				_userIsImportingConfiguration = false;
				OnConfigImportFromFileFailed();
				Logger.log("User didn't enter a password.");
			}

			if (ok)
			{
				// Copies the source only when it is not already the user configuration path, which
				// avoids copying a file onto itself.
				if (_ConfiguratorProcessData.ConfigFilePath != Project.Instance.getUserConfigurationPath())
				{
					SharedUtils.Copy(_ConfiguratorProcessData.ConfigFilePath, Project.Instance.getUserConfigurationPath());
				}
				Project.Instance.PwdInstaller = pwd;
				OnChangedConfigurationData();
			}

			_ConfiguratorProcessData.FsWatcher.EnableRaisingEvents = false;
		}

		/// <summary>
		/// When the watched devices file is deleted, it is regenerated once discovery is done; any
		/// serialization error is only logged.
		/// </summary>
		private void FsWatcher_Deleted(object sender, FileSystemEventArgs e)
		{
			try
			{
				if (Models.Instance.ModelApplication.State >= ApplicationModel._States.STATE_SERVER_DISCOVERY_DONE)
				{
					ConfigurationManager.instance().serializeDescriptorsToXmlForConfiguratorToFileViaUPTK(_ConfiguratorProcessData.XmlDevices);
				}
			}
			catch (Exception ex)
			{
				Logger.log("Error during serialization of file. " + ex.Message.ToString());
			}
		}

		/// <summary>
		/// Stable grouping by device type: servers first, then installer tools, diagnostic tools
		/// and all others, each group keeping its original order. For example, [diagnostic D1,
		/// other O1, server S1, installer I1] becomes [S1, I1, D1, O1].
		/// </summary>
		private List<UPTK_Extension.UPTK_Extension_Wrapper.descriptor> sortDevicesBySmartness(List<UPTK_Extension.UPTK_Extension_Wrapper.descriptor> devices)
		{
			List<UPTK_Extension.UPTK_Extension_Wrapper.descriptor> sorted = new List<UPTK_Extension.UPTK_Extension_Wrapper.descriptor>();
			List<UPTK_Extension.UPTK_Extension_Wrapper.descriptor> installerTools = new List<UPTK_Extension.UPTK_Extension_Wrapper.descriptor>();
			List<UPTK_Extension.UPTK_Extension_Wrapper.descriptor> diagnosticTools = new List<UPTK_Extension.UPTK_Extension_Wrapper.descriptor>();
			List<UPTK_Extension.UPTK_Extension_Wrapper.descriptor> otherDevices = new List<UPTK_Extension.UPTK_Extension_Wrapper.descriptor>();
			foreach (UPTK_Extension.UPTK_Extension_Wrapper.descriptor device in devices)
			{
				if (device.dev_type.Equals(UPTK_Extension.UPTK_Extension_Wrapper.McastDevType.SERVER))
				{
					sorted.Add(device);
				}
				else if (device.dev_type.Equals(UPTK_Extension.UPTK_Extension_Wrapper.McastDevType.NORVIDOR_INSTALLER_TOOL))
				{
					installerTools.Add(device);
				}
				else if (device.dev_type.Equals(UPTK_Extension.UPTK_Extension_Wrapper.McastDevType.DIAGNOSTIC_TOOL))
				{
					diagnosticTools.Add(device);
				}
				else
				{
					otherDevices.Add(device);
				}
			}
			sorted.AddRange(installerTools);
			sorted.AddRange(diagnosticTools);
			sorted.AddRange(otherDevices);
			return sorted;
		}

		/// <summary>
		/// Does nothing in offline mode and returns false. Otherwise it creates the one-minute
		/// timer on first use or stops the existing one, then starts it, so each call restarts the
		/// full minute.
		/// </summary>
		public bool startCheckingForServerIfNeeded()
		{
			bool result = false;

            if (!Models.Instance.ModelApplication.isOfflineMode)
            {
				if (mServerCheckTimer != null)
				{
					mServerCheckTimer.Stop();
				}
				else
				{
					mServerCheckTimer = new System.Timers.Timer();
					mServerCheckTimer.Elapsed += MServerCheckTimer_Tick;
					mServerCheckTimer.Interval = 60000;// 60 * 1000ms = 1 min
				}
				mServerCheckTimer.Start();
                result = true;
            }
			return result;
		}

		private void MServerCheckTimer_Tick(object sender, EventArgs e)
		{
			ServerCheckImmediate();
		}
		/// <summary>
		/// Sends notify_conf_validation_result with an empty subcommand and does not keep the
		/// message id; messages with this command are handled in
		/// _StdIntSubscriber_NewSubscriberMessage.
		/// </summary>
		public void ServerCheckImmediate()
        {
			UPTK_Extension.UPTK_Extension_Wrapper.IPSStandardMessage im = new UPTK_Extension.UPTK_Extension_Wrapper.IPSStandardMessage();
			im.component = CONFIG_STDINT_COMPONENT;
			im.command = "notify_conf_validation_result";
			im.subCommand = "";
			im.SendCommand();
		}

		#endregion
	}
}
