using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;
using DorroVan.Fup;
using System.Net.NetworkInformation;
using System.IO;
using DorroVan.FileTransfer;
using System.Net;
using System.Threading.Tasks;
using UPTK_Extension;
using SelroVia;

namespace DorroVan.VillaKit
{
	public partial class UpdaterWnd : Window, INotifyPropertyChanged
	{
		#region Enumerations
		/// <summary>
		/// Recoverable keeps a recover code so Retry can resume. Serious and Success keep none.
		/// </summary>
		private enum eErrorLevel
		{
			EL_Success = 0,
			EL_Recoverable = 1,
			EL_Serious = 2,
		}
		#endregion

		#region Private members
		private string m_SubState;
		private double m_Progress;
		private DorroVan.Fup.LocalUpdateSession UpdateAutomation;
		private UFDownloader.UFInfo SelectedMupInfo;
		private UFDownloader m_mupDownloader;

		/// <summary>
		/// These stay empty until the subscription made in OnWindowLoaded.
		/// </summary>
		private string SubscriptionKey01 = String.Empty;
		private string SubscriptionKey05 = String.Empty;
		#endregion

		public UpdaterWnd()
		{
			InitializeComponent();

			// The XAML bindings resolve against this window's own properties.
			DataContext = this;
		}

		#region Events
		public event PropertyChangedEventHandler PropertyChanged;
		protected void NotifyPropertyChanged([CallerMemberName] String propertyName = "")
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}
		#endregion

		#region Public interface
		public string SubState
		{
			get { return m_SubState; }
			set
			{
				m_SubState = value;
				NotifyPropertyChanged("SubState");
			}
		}

		public double Progress
		{
			get { return m_Progress; }
			set
			{
				m_Progress = value;
				NotifyPropertyChanged("Progress");
			}
		}

		public Configuration CurrentConfiguration { get { return Configuration.Instance; } }
		public DorroVan.Fup.FWUpdateManager FupDistributor { get { return DorroVan.Fup.FWUpdateManager.Instance; } }
		public DorroVan.Fup.FWCheckManager FupValidator { get { return DorroVan.Fup.FWCheckManager.Instance; } }

		private ProvisioningService Provisioning { get { return ProvisioningService.Instance; } }
		private StandardInterface SI { get { return StandardInterface.getInstance(); } }
		#endregion

		#region Private methods
		private void OnWindowLoaded(object sender, RoutedEventArgs e)
		{
			//Handle network events
			NetworkChange.NetworkAddressChanged += new NetworkAddressChangedEventHandler(OnNetworkAvailabilityChanged);
			//Enable the listening server
			RxWorker.RxUpdateDataEvent += OnUpdateDataReceived;
			RxWorker.StartService();

			Provisioning.OnFindDevicesCompleted += new ProvisioningService.GetDevicesHandler(OnProvisioningCompleted);
			FupValidator.ImportResultEvent += new FWCheckManager.ImportResultEventHandler(OnFupValidatorResult);
			FupValidator.ImportProgressEvent += new FWCheckManager.ImportProgressEventHandler(OnFupValidatorProgress);

			FupDistributor.AutomaticRefresh = false;

			CurrentConfiguration.DeviceDataChanged += new PropertyChangedEventHandler(OnDeviceDataChanged);

			//Subscribe to distributor standard int to collect the connection notification
			SubscriptionKey01 = SI.Subscribe(OnDeviceMapUpdated, false, "MCAST_DESCRIPTOR_STANDARD_INT", "COMMAND_NOTIFY", "DESCRIPTORS_MAP_CHANGED");

			//Get the network info
			if (!setActiveNetworkInfo())
			{
				this.SetSessionResult(Application.Current.Resources["VK_Error101"].ToString(), eErrorLevel.EL_Serious);
				return;
			}

			string IfaceIpv4 = ActiveNetInfo.IpAddress.ToString();
			string IfaceMac = App.STARTUP_PARAM.MacInterface;

			//Enable server listening the provision messages
			if (!Provisioning.StartService(IfaceMac, IfaceIpv4))
			{
				this.SetSessionResult(Application.Current.Resources["VK_Error103"].ToString(), eErrorLevel.EL_Serious);
				return;
			}

			//Enable listening thread to give cmds to the devices
			FupDistributor.FupCapStart(IfaceMac);

			FupValidator.LocalNetworkIp = IfaceIpv4;
			FupDistributor.LocalNetworkMac = IfaceMac;

			//Wait to complete the server initialization before searching the device
			Dispatcher.InvokeAsync(OnInitializationCompleted);
		}

		//Threaded method
		private void OnInitializationCompleted()
		{
			if (IsSeriousErrorSignaled())
				return;

			// A ratio of 100 maps the whole search onto the full 0–100 progress range.
			double ProvisioningRatio = 100.0f; // This variable expresses the ratio of the provisioning task against the whole update session task.
			PhaseProgressNotifier mySearchDevicesProgress = new PhaseProgressNotifier(0.0f, ProvisioningRatio);
			mySearchDevicesProgress.GlobalProgress += new PhaseProgressNotifier.ProgressEventHandler(OnProvisioningProgress);

			SubState = Application.Current.Resources["VK_SubState1"].ToString(); //Searching devices

			// Without a descriptor list the network is scanned adaptively. With one, the maps are
			// preloaded first and the scan only refreshes them. Notifications stay off during
			// either scan.
			if (String.IsNullOrEmpty(App.STARTUP_PARAM.DescriptorList))
			{
				//Fast start mode: Wait for the first descriptor update
				SI.SetEnableNotification(SubscriptionKey01, false);
				Provisioning.FindDevices(ProvisioningService.eFindDeviceMode.ADAPTIVE_SCAN, mySearchDevicesProgress, null);
			}
			else
			{
				byte[] descriptorListBin = App.STARTUP_PARAM.DecodeDescriptorList();
				UPTK_Extension_Wrapper.LoadMapsFromBuffer(descriptorListBin, descriptorListBin.Length, App.STARTUP_PARAM.MacInterface);

				//Conditioned start mode: Scan the network to refresh the device list
				SI.SetEnableNotification(SubscriptionKey01, false);

				Provisioning.FindDevices(ProvisioningService.eFindDeviceMode.REFRESH_ONLY, mySearchDevicesProgress, null);
			}

		}

		private void OnProvisioningProgress(Double globalProgress)
		{
			Progress = globalProgress;
		}

		private void UpdateConfiguration(List<UPTK_Extension_Wrapper.descriptor> deviceList)
		{
			try
			{
				foreach (UPTK_Extension_Wrapper.descriptor TemporaryDescriptor in deviceList)
				{
                    bool ForbiddenType;
                    DeviceDescriptor filteredDescriptor = Provisioning.GetFilteredDescriptor(TemporaryDescriptor, out ForbiddenType);
					if (filteredDescriptor == null)
					{
                        Utils.LogV("Discarding device type <" + TemporaryDescriptor.typeAsString + "> [IP:" + TemporaryDescriptor.ip_addr + " MAC:" + TemporaryDescriptor.mac_addr + "]");
						continue;
					}
					CurrentConfiguration.AddDevice(filteredDescriptor);
				}
			}
			catch (Exception ex)
			{
				Utils.LogException(ex);
			}
			finally
			{
				// This runs even when a descriptor throws midway. The devices added up to that
				// point are still published to the distributor.
				CurrentConfiguration.SetDevices(false);
				FupDistributor.DeviceList = CurrentConfiguration.GetAllDevices();
			}
		}

		private void CheckSubnetMatch()
		{
			//Used to determine if all detected devices have an IP address matching the local network.
			string networkIP = string.Empty;
			System.Net.IPAddress subnetMask = new System.Net.IPAddress(0);

			if (ActiveNetInfo != null)
			{
				networkIP = Utils.GetNetworkAddress(ActiveNetInfo?.IpAddress, ActiveNetInfo.SubnetMask).ToString();
				subnetMask = ActiveNetInfo.SubnetMask;
			}

			if (CurrentConfiguration.DeviceCount > 0 && !String.IsNullOrEmpty(networkIP))
			{
				int matchingDevicesCount = CurrentConfiguration.GetAllDevices().Count(t => t.CheckSubnetIP(networkIP, subnetMask));

				// All devices in the subnet passes. A partial match and no match both end the
				// session as serious, so no retry is offered.
				if (matchingDevicesCount == CurrentConfiguration.DeviceCount)
				{
					//Perfect network setup
					Utils.LogV("Network address check: PASSED");
				}
				else if (matchingDevicesCount > 0)
				{
					//We are in a situation where we need to make this a partial success
					Utils.LogV("Network address check: WARNING - Some IP addresses are outside of the current subnet");
					this.SetSessionResult(Application.Current.Resources["VK_Error104"].ToString(), eErrorLevel.EL_Serious);
				}
				else
				{
					//The subnet doesn't match. The update session is doomed to fail, but the user will have a chance to make a second attempt after correcting the subnet
					Utils.LogV("Network address check: ERROR - The current subnet does not include any device");
					this.SetSessionResult(Application.Current.Resources["VK_Error105"].ToString(), eErrorLevel.EL_Serious);
				}
			}
		}

		//Threaded method
		private void OnProvisioningCompleted(List<UPTK_Extension_Wrapper.descriptor> deviceList)
		{
			UpdateConfiguration(deviceList);

			// Device notifications are re-enabled only once devices exist. With none, the session
			// ends with the same message as a full subnet mismatch.
			if (CurrentConfiguration.DeviceCount > 0)
			{
				SI.SetEnableNotification(SubscriptionKey01, true);

				CheckSubnetMatch();

				if (IsSeriousErrorSignaled())
					return;

				//Download the firmware bundle (MUP) compatible with the installed norvidor devices
				//We use the version 3 of the API; the parameters are customizable through the startup parameters of the updater
				new UFDownloader().GetCloudList("v3", App.STARTUP_PARAM.CloudRegion, new UFDownloader.CloudListCallback(OnCloudListReceived));
			}
			else
			{
				Utils.LogV("ERROR - No device detected");
				this.SetSessionResult(Application.Current.Resources["VK_Error105"].ToString(), eErrorLevel.EL_Serious);
			}
		}

		/// <summary>
		/// A serious error sets no recover code, so the error stays unrecoverable. Callbacks that
		/// arrive after it, or after a shutdown request, stop here instead of moving to the next
		/// phase.
		/// </summary>
		private bool IsSeriousErrorSignaled()
		{
			return CustomMessageBox.PendingShutdown || (SessionError && !SessionRecoverable);
		}

		//Threaded method
		private void OnCloudListReceived(eUFResult result, List<UFDownloader.UFInfo> cloudList)
		{
			if (IsSeriousErrorSignaled())
				return;
			cloudList = cloudList.Distinct().ToList();

			//Filter by version
			if (!String.IsNullOrEmpty(App.STARTUP_PARAM.MupVersion))
			{
				// The version filter matches by prefix, so "2.1" keeps both "2.1.0" and "2.10.3".
				// If nothing matches, the list ends up empty and the session fails with
				// VK_Error01, which can be retried.
				cloudList = cloudList.Where(x => x.Version.StartsWith(App.STARTUP_PARAM.MupVersion)).ToList();
			}

			//Filter by product
			if (cloudList.Any(x => x.Target.Contains("villakit")))
			{
				cloudList = cloudList.Where(t => t.Target.Contains("villakit")).ToList();
			}

			//Filter by branch
			if (cloudList.Any(x => x.Flavour.Equals("yokis-v6")))
			{
				cloudList = cloudList.Where(t => t.Flavour.Equals("yokis-v6")).ToList();
			}

			//Finally select the first remaining MUP
			SelectedMupInfo = cloudList.FirstOrDefault();

			if (SelectedMupInfo != null)
			{
				FupValidator.ImportAllowed = true;

				//The MUP file has been downloaded on a temp file
				//In case the user quits before the update process completes, the file will be removed
				SelectedMupInfo.LocalPath = System.IO.Path.Combine(App.TempFolder, SelectedMupInfo.Filename);

				Progress = 0;
				SubState = Application.Current.Resources["VK_SubState2"].ToString(); // Downloading update file
				PhaseProgressNotifier progressMupDownload = new PhaseProgressNotifier(0.0f, 100.0f);
				progressMupDownload.GlobalProgress += OnMupDownloadProgress;

				//Registered software and hardware match: download MUP file
				m_mupDownloader = new UFDownloader();
				m_mupDownloader.DownloadFile(SelectedMupInfo, SelectedMupInfo.LocalPath, progressMupDownload, new UFDownloader.DownloadCallback(OnMupDownloadFinished));
			}
			else
			{
				this.SetSessionResult(Application.Current.Resources["VK_Error01"].ToString(), eErrorLevel.EL_Recoverable);
			}
		}


		//Method called by external threads
		private void OnMupDownloadProgress(Double globalProgress)
		{
			Progress = globalProgress;
		}

		//Threaded method
		private void OnMupDownloadFinished(eUFResult result, UFDownloader.UFInfo ufinfo)
		{
			// A null downloader means this download's result was already handled or no download is
			// pending, so a repeated or late callback is dropped. The field is cleared before any
			// other work so only the first callback proceeds.
			if (m_mupDownloader == null)
				return;

			m_mupDownloader = null;

			if (IsSeriousErrorSignaled())
				return;
			try
			{
				if (result == eUFResult.UF_SUCCESS)
				{
					FupDistributor.SetLocalMupInfo(null);
					Progress = 0;
					SubState = Application.Current.Resources["VK_SubState3"].ToString(); //Loading update file
					FupValidator.ImportMupFile(ufinfo.LocalPath);
				}
				else
				{
					// A failed download can be retried without fetching the cloud list again.
					this.SetSessionResult(Application.Current.Resources["VK_Error02"].ToString(), eErrorLevel.EL_Recoverable, (int)ErrorCodes.RecoverCode.RetryMupDownload);
				}
			}
			catch (Exception ex)
			{
				Utils.LogException(ex);
			}
		}

		//Threaded method
		private void OnDeviceMapUpdated(UPTK_Extension_Wrapper.IPSStandardMessage msg)
		{
			//Update the last mcast refresh time
			Provisioning.SetLastMCastRefresh();
            
			bool isUpperResponse;
			UPTK_Extension_Wrapper.descriptor temporaryDescriptor = UPTK_Extension_Wrapper.parseDescriptorFromStandardInterface(msg.parameter, out isUpperResponse);

            bool forbidByType;
            DeviceDescriptor filteredDescriptor = Provisioning.GetFilteredDescriptor(temporaryDescriptor, out forbidByType);
            if (filteredDescriptor != null)
			{
				//Update an existing or add a new device among those connected
				if (!isUpperResponse)
					CurrentConfiguration.UpdateDevice(filteredDescriptor);
			}
		}

		private void OnDeviceDataChanged(object sender, PropertyChangedEventArgs arg)
		{
			//Automatically called when any device datum changes
			string changedProperty = arg.PropertyName;

			DeviceDescriptor deviceChanged = sender as DeviceDescriptor;
			if (deviceChanged != null)
			{
				// Version, Owner and Checked changes all refresh the command eligibility. An
				// address change re-runs the subnet check against the current interface.
				if (changedProperty.Equals("Version"))
				{
					deviceChanged.WriteLog("Property <Version> updated: " + deviceChanged.Version);

					//Update the flag "Can execute commands"
					FupDistributor.SetCanExeCommands();
				}
				else if (changedProperty.Equals("Owner") ||
					changedProperty.Equals("Checked"))
				{
					//Update the flag "Can execute commands"
					FupDistributor.SetCanExeCommands();
				}
				else if (changedProperty.Equals("IpAddr"))
				{
					deviceChanged.WriteLog("Property <IpAddr> updated: " + deviceChanged.IpAddr);

					//Check that the new IP addresses is correct
					if (ActiveNetInfo != null)
					{
						string networkIP = Utils.GetNetworkAddress(ActiveNetInfo?.IpAddress, ActiveNetInfo?.SubnetMask).ToString();
						System.Net.IPAddress subnetMask = ActiveNetInfo.SubnetMask;

						deviceChanged.CheckSubnetIP(networkIP, subnetMask);
					}

				}
			}
		}

		//Method called by external threads
		private void OnFupValidatorProgress(double progress)
		{
			// Progress events are applied only while the validator runs, so events arriving after
			// it stops don't move the bar.
			if (FupValidator.IsRunning)
			{
				this.Progress = progress;
				Utils.LogV("FupValidatorProgress = " + progress.ToString("0.#") + "%");
			}
		}

		//Threaded method
		private void OnFupValidatorResult(bool success, string error)
		{
			if (IsSeriousErrorSignaled())
				return;

			List<FtpInformation> FupDetails = FupValidator.FupDetails;

			if (success)
			{
				FupDistributor.SetRemoteMupInfo(null);
				FupDistributor.SetLocalMupInfo(FupDetails);

				// Every installed model needs a firmware in the bundle. If one is missing, the
				// session ends as serious.
				if (CurrentConfiguration.CheckFupReadyForAllModels())
				{
					//Update the progress bar one last time, since the FupValidator will call the ImportProgressEvent function before completing
					Progress = 0;

					string FirmwareName = System.IO.Path.GetFileNameWithoutExtension(FupValidator.SelectedFup);
					SubState = String.Format(Application.Current.Resources["VK_SubState4"].ToString(), FirmwareName); //Updating device firmware
					CurrentConfiguration.SetPollingMode(ePollingMode.FULL);
					//Select all devices
					CurrentConfiguration.CheckAll(true);
					//Start upgrading automation
					UpdateAutomation = new LocalUpdateSession();
					// The end handler is attached before Start so an end raised during Start is
					// still received. Progress is attached only when Start returns true.
					UpdateAutomation.OnSessionEnd += new CmdSession.EndSessionHandler(OnUpdateSessionEnd);
					if (UpdateAutomation.Start(5) == true)
						UpdateAutomation.CmdManager.CommandProgressEvent += new FWUpdateManager.CommandProgressEventHandler(OnUpdateSessionProgress);
					
				}
				else
				{
					this.SetSessionResult(Application.Current.Resources["VK_Error106"].ToString(), eErrorLevel.EL_Serious);
				}
			}
			else
			{
				FupValidator.Clear();

				if (FupDetails.Count > 0)
				{
					int i = 1;
					Utils.LogN("Update File error: ");
					foreach (var FupDetail in FupDetails)
					{
						string Information = String.Format("{0}) Model <{1}>: TargetVersion <{2}> ", i, FupDetail.DestinationModel, FupDetail.FileVersion);
						if (FupDetail.Tested == false)
						{
							Information = Information + "- Error <" + FupDetail.FupDetails + ">";
						}
						Utils.LogN(Information);
						i++;
					}
				}
				else
				{
					Utils.LogN("Update File error: Content empty");
				}

				// A failed validation retries by importing the same local file again.
				this.SetSessionResult(Application.Current.Resources["VK_Error03"].ToString(), eErrorLevel.EL_Recoverable, (int)ErrorCodes.RecoverCode.RetrySessionUpgrade);
			}
		}
		#endregion

		#region Session result properties
		private bool m_sessionError;
		private int m_recoverCode;

		private string m_sessionResult = "";

		public string SessionResult
		{
			get { return m_sessionResult; }
			set
			{
				m_sessionResult = value;
				NotifyPropertyChanged("SessionResult");
			}
		}

		public bool SessionError
		{
			get { return m_sessionError; }
			set
			{
				m_sessionError = value;
				NotifyPropertyChanged("SessionError");
			}
		}

		private void SetRecoverCode(int code)
		{
			m_recoverCode = code;
			NotifyPropertyChanged("SessionRecoverable");
		}

		public bool SessionRecoverable
		{
			// This has no setter. SetRecoverCode raises its change notification so the Retry
			// button visibility binding updates.
			get { return m_recoverCode != (int)ErrorCodes.RecoverCode.None; }
		}

		/// <summary>
		/// Errors that name no recover code default to retrying from the cloud list.
		/// </summary>
		private void SetSessionResult(string result, eErrorLevel errLevel, int recoverCode = (int)ErrorCodes.RecoverCode.RetryFromCloudList)
		{
			SubState = result;

			if (errLevel == eErrorLevel.EL_Success)
			{
				SessionError = false;
				SetRecoverCode((int)ErrorCodes.RecoverCode.None);
				SessionResult = Application.Current.Resources["VK_MainState2"].ToString();
				Utils.LogN("Update session completed successully");
			}
			else
			{
				SessionError = true;
				// The recover code is kept only for recoverable errors. A serious error clears it,
				// which hides the Retry button.
				SetRecoverCode(errLevel == eErrorLevel.EL_Recoverable ? recoverCode : (int)ErrorCodes.RecoverCode.None);
				SessionResult = Application.Current.Resources["VK_MainState3"].ToString();
				Utils.LogN("Update session failed: " + result);
			}

		}
		#endregion

		#region Error recovery methods
		private void ErrorRecovery()
		{
			SessionError = false;
			SessionResult = String.Empty;
			Progress = 0;

			// The stored recover code picks the phase that resumes. Each phase restarts without
			// repeating the earlier steps. With no recover code nothing restarts.
			switch (m_recoverCode)
			{
				case (int)ErrorCodes.RecoverCode.RetryFromCloudList:
					SubState = Application.Current.Resources["VK_SubState2"].ToString(); //Downloading update file
					//Download the firmware bundle (MUP) compatible with the installed norvidor devices
					//We use the version 3 of the API; the parameters are customizable through the startup parameters of the updater
					new UFDownloader().GetCloudList("v3", App.STARTUP_PARAM.CloudRegion, new UFDownloader.CloudListCallback(OnCloudListReceived));
					break;

				// This reuses the bundle chosen by the last cloud list, including its local path.
				case (int)ErrorCodes.RecoverCode.RetryMupDownload:
					SubState = Application.Current.Resources["VK_SubState2"].ToString(); //Downloading update file
					PhaseProgressNotifier newProgressMupDownload = new PhaseProgressNotifier(0.0f, 100.0f);
					newProgressMupDownload.GlobalProgress += OnMupDownloadProgress;

					//Registered software and hardware match: download MUP file
					m_mupDownloader = new UFDownloader();
					m_mupDownloader.DownloadFile(SelectedMupInfo, SelectedMupInfo.LocalPath, newProgressMupDownload, new UFDownloader.DownloadCallback(OnMupDownloadFinished));
					break;

				// This re-imports the file that was already downloaded, without downloading it
				// again.
				case (int)ErrorCodes.RecoverCode.RetrySessionUpgrade:
					FupDistributor.SetLocalMupInfo(null);
					SubState = Application.Current.Resources["VK_SubState3"].ToString(); //Loading update file
					FupValidator.ImportMupFile(SelectedMupInfo.LocalPath);
					break;

				case (int)ErrorCodes.RecoverCode.RetryUpgradeAutomation:
					string FirmwareName = System.IO.Path.GetFileNameWithoutExtension(FupValidator.SelectedFup);
					SubState = String.Format(Application.Current.Resources["VK_SubState4"].ToString(), FirmwareName); //Updating device firmware
					CurrentConfiguration.SetPollingMode(ePollingMode.FULL);
					//Select all devices
					CurrentConfiguration.CheckAll(true);

					//Start upgrading automation
					UpdateAutomation = new LocalUpdateSession();
					UpdateAutomation.OnSessionEnd += new CmdSession.EndSessionHandler(OnUpdateSessionEnd);
					if (UpdateAutomation.Start(5) == true)
						UpdateAutomation.CmdManager.CommandProgressEvent += new FWUpdateManager.CommandProgressEventHandler(OnUpdateSessionProgress);
					break;
			}
		}
		#endregion

		#region Update automation
		//Method called by external threads
		private void OnUpdateDataReceived(string senderIp, string senderMac, byte[] data)
		{
			try
			{
				// The payload is decoded with the system default code page before it reaches the
				// distributor.
				string rxData = Encoding.Default.GetString(data);
				FupDistributor.OnDeviceMessage(senderIp, senderMac, rxData);
			}
			catch (Exception ex)
			{
				Utils.LogException(ex);
			}
		}

		//Method called by external threads
		private void OnUpdateSessionProgress(double progress)
		{
			//Update the UI as long as the update session is active
			if (FupDistributor.ManagerState != FWUpdateState.IDLE)
			{
				this.Progress = progress;
			}
		}

		//Threaded method
		private void OnUpdateSessionEnd(CmdSession.eCmdResult result)
		{
			// These handlers are detached and the session reference is cleared so a retry can
			// create a new session and attach fresh handlers.
			UpdateAutomation.OnSessionEnd -= new CmdSession.EndSessionHandler(OnUpdateSessionEnd);
			UpdateAutomation.CmdManager.CommandProgressEvent -= new FWUpdateManager.CommandProgressEventHandler(OnUpdateSessionProgress);
			UpdateAutomation = null;

			int deviceTotalCount = CurrentConfiguration.GetAllDevices().Count;
			// Success requires every device to report MATCH. For example, 2 of 3 matching gives
			// VK_Error04, and Retry restarts the automation. With zero devices both counts are 0,
			// which counts as success.
			if (CurrentConfiguration.GetAllDevices().Count(x => x.VersionMatch == DeviceDescriptor.eVersionMatch.MATCH) == deviceTotalCount)
			{
				//All devices are up-to-date
				//Successful installation. Display the message and enable the Exit button
				this.SetSessionResult(Application.Current.Resources["VK_Success"].ToString(), eErrorLevel.EL_Success);
				App.SystemUpdated = true;
			}
			else
			{
				//Installation failed
				this.SetSessionResult(Application.Current.Resources["VK_Error04"].ToString(), eErrorLevel.EL_Recoverable, (int)ErrorCodes.RecoverCode.RetryUpgradeAutomation);
			}
		}

		#endregion

		#region Network properties
		public Utils.NetworkInterfaceData ActiveNetInfo { get; set; }

		public bool setActiveNetworkInfo()
		{
			//Get the network info
			try
			{
				//The inetrface is defined according to the startup parameters
				string IfacePhAddress = DorroVan.App.STARTUP_PARAM.MacInterface.Replace(":", "");

				PhysicalAddress inputMAC = PhysicalAddress.Parse(IfacePhAddress);
				List<Utils.NetworkInterfaceData> interfaces = Utils.GetActiveNetworkInterfaces();
				ActiveNetInfo = interfaces.FirstOrDefault(x => x.MacAddress.Equals(inputMAC));
			}
			catch
			{
			}

			return ActiveNetInfo != null;
		}
		#endregion

		#region Network events
		private void OnNetworkAvailabilityChanged(object sender, EventArgs e)
		{
			// The handler runs on the UI dispatcher because it updates bound properties and shared
			// network state.
			this.Dispatcher.Invoke(() =>
			{
				try
				{
					// Nothing is checked until an address has been resolved once. After that,
					// losing the interface or any IPv4 change ends the session with VK_Error102.
					string oldIpv4 = ActiveNetInfo?.IpAddress.ToString();
					if (!String.IsNullOrEmpty(oldIpv4))
					{
						if (!setActiveNetworkInfo() || !oldIpv4.Equals(ActiveNetInfo?.IpAddress.ToString()))
							this.SetSessionResult(Application.Current.Resources["VK_Error102"].ToString(), eErrorLevel.EL_Serious);
					}
				}
				catch { }
			});
		}

		#endregion

		#region Window control
		private void OnWindowClosing(object sender, CancelEventArgs e)
		{
			// Teardown errors are only logged, so closing the window is never cancelled.
			try { 
				//Stop servers
				App.StopServers();

				FupDistributor.AutomaticRefresh = false;
				CurrentConfiguration.CheckAll(false);
				Provisioning.FindDevices(ProvisioningService.eFindDeviceMode.STOP);
				
				Provisioning.OnFindDevicesCompleted -= new ProvisioningService.GetDevicesHandler(OnProvisioningCompleted);

				SI.SetEnableNotification(SubscriptionKey01, false);

				//Disable the listening server
				RxWorker.ExitLoop = true;
				RxWorker.RxUpdateDataEvent -= OnUpdateDataReceived;

				//Give time to the Watchdog to stop
				System.Threading.Thread.Sleep(300);

				//Stop the remote command processes
				FupDistributor.Dispose();

				FupValidator.ImportResultEvent -= new FWCheckManager.ImportResultEventHandler(OnFupValidatorResult);
				FupValidator.ImportProgressEvent -= new FWCheckManager.ImportProgressEventHandler(OnFupValidatorProgress);

				Provisioning.OnFindDevicesCompleted -= new ProvisioningService.GetDevicesHandler(OnProvisioningCompleted);

				CurrentConfiguration.DeviceDataChanged -= new PropertyChangedEventHandler(OnDeviceDataChanged);

				NetworkChange.NetworkAddressChanged -= new NetworkAddressChangedEventHandler(OnNetworkAvailabilityChanged);

                SI.Dispose();
			}
			catch (Exception ex)
			{
				Utils.LogException(ex);
			}
		}

		private void OnButton_Retry(object sender, RoutedEventArgs e)
		{
			ErrorRecovery();
		}

		private async void OnButton_Exit(object sender, RoutedEventArgs e)
		{
			// Both buttons are disabled so Exit and Retry can't fire again while closing. The
			// short await lets the new SubState render before Close runs.
			Button_Retry.IsEnabled = false;
			Button_Exit.IsEnabled = false;
			SubState = Application.Current.Resources["VK_SubState0"].ToString();
			
			await Task.Delay(200);
			Close();
		}

		private void OnTitleMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// DragMove is called only while the left button is held, which is the state WPF
			// requires for it.
			if (e.ButtonState == MouseButtonState.Pressed)
			{
				DragMove();
			}
		}
		#endregion
	}
}
