/*
 * Runs the main window of a device update tool: it finds networked devices, works out from server
 * reports which role this station may play, and drives the import and distribution of update files
 * to the devices. On load it subscribes to standard-interface notifications, matches the network
 * interface named in the startup parameters and starts provisioning. The scan result then fills
 * the shared Configuration, checks the devices against the local subnet and starts mode detection.
 * The detected GuiMode sets polling, import permission and remote notifications; in a usable mode
 * the cloud file list is fetched and the import dialog opens. A successful import leads into the
 * plant update flow, and state changes from the update manager decide the automatic recovery and
 * retry steps. Shared state such as Working, AutomationLevel, RecycleCounter, m_oldUpdateState and
 * the GoDeepCheckingDevices guard ties these paths together, and OnWindowClosing undoes the
 * subscriptions in a fixed order.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Security.Policy;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using DorroVan.Converters;
using DorroVan.Fup;
using DorroVan.Projects;
using Microsoft.Win32;
using SelroVia;
using static SelroVia.UFDownloader;
using static SelroVia.Utils;
using static UPTK_Extension.UPTK_Extension_Wrapper;
using Brush = System.Windows.Media.Brush;
using ComboBox = System.Windows.Controls.ComboBox;
using ListBox = System.Windows.Controls.ListBox;
using MenuItem = System.Windows.Controls.MenuItem;
using MessageBox = System.Windows.MessageBox;
using TextBox = System.Windows.Controls.TextBox;
using DorroVan.FileTransfer;
using System.Windows.Controls.Primitives;

namespace DorroVan
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Win32 values for the system-command message and the menu flags passed to InsertMenu.
        /// _AboutSysMenuID is the command ID given to the inserted menu item in OnWindowLoaded and
        /// compared in WndProc, so the two uses must stay equal.
        /// </summary>
        public const int WM_SYSCOMMAND = 0x112;
        public const int MF_SEPARATOR = 0x800;
        public const int MF_BYPOSITION = 0x400;
        public const int MF_STRING = 0x0;
        public const int _AboutSysMenuID = 1000;

        /// <summary>
        /// Registry value name, under App.SettingRegistryKey in the current user's hive, that
        /// stores whether the UPTK trace log is on. LoadUptkLogOption reads it and
        /// SaveUptkLogOption writes it.
        /// </summary>
        private const string uptkLogValueName = "uptkLog";

        /// <summary>
        /// Window-procedure hook added in OnWindowLoaded. It reacts only to a system command that
        /// carries _AboutSysMenuID: it shows the version box, owned by the application's main
        /// window because a static method has no instance, and marks the message handled. Every
        /// other message passes through with a zero result and handled left unchanged.
        /// </summary>
        private static IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_SYSCOMMAND && wParam.ToInt32() == _AboutSysMenuID)
            {
                CustomMessageBox cmb = new CustomMessageBox(Application.Current.MainWindow, true);
                cmb.Topmost = false;
                cmb.ShowVersionInfo(App.TOOL_VERSION, ProvisioningService.UPTK_VERSION);
                handled = true;
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Model names shown in the filter combo box. PopulateModelsList rebuilds the list and
        /// inserts the no-filter entry at index 0 whenever at least one model exists.
        /// </summary>
        private List<string> m_models = new List<String>();
        /// <summary>
        /// UpdateDeviceListView replaces this with a fresh collection on each refresh, so nothing
        /// should keep a reference to an older instance.
        /// </summary>
        private ObservableCollection<DeviceDescriptor> DisplayedDevices = new ObservableCollection<DeviceDescriptor>();
        private string m_provInfo = string.Empty;

        /// <summary>
        /// Cloud entries offered in the import dialog. The list stays null until
        /// OnCloudListReceived runs, and a finished download overwrites the entry whose UID
        /// matches.
        /// </summary>
        private List<UFInfo> AllowedMups;
        private bool m_ExpanderDevicesEnabled;
        private bool m_ExpanderCommandsEnabled;

        private bool m_working = false;
        private double m_provProgress = 0;
        /// <summary>
        /// Re-entrancy guard for check-box handling. Bulk selection code sets it to false so that
        /// the check-box events it triggers don't start another bulk change or a selection-state
        /// update, and it sets it back to true in finally.
        /// </summary>
        private bool GoDeepCheckingDevices = true;
        /// <summary>
        /// Update-manager state seen before the current one. OnFupDistributorStateChanged writes it
        /// only after its handlers have run, so OnManagerState_IDLE and OnManagerState_WARNING can
        /// compare against the previous state.
        /// </summary>
        private FWUpdateState m_oldUpdateState = FWUpdateState.IDLE;
        /// <summary>
        /// 0 means no automation. A local update, or a plant update in FULL mode, sets 1. A plant
        /// update in ACTIVE mode sets 2, which lets a successful run hand over update control
        /// afterwards.
        /// </summary>
        private int m_automationLevel = 0;
        /// <summary>
        /// Number of update cycles in the current automation run. A start sets it to 1, each
        /// automatic retry adds 1 and StopAutomation resets it to 0.
        /// </summary>
        private int m_recycleCounter = 0;
        private double m_distributorProgress = 0;


        /// <summary>
        /// These volatile fields are shared between the mode-detection worker on
        /// FupDistributor.Supervisor and the handlers that feed or abort it. OnFupModeResult writes
        /// m_lastReceivedMode before it signals NewModeAvailable, so a worker that wakes reads the
        /// new value.
        /// </summary>
        private volatile bool m_modeDetectionRunning = false;
        private volatile eGuiMode m_lastReceivedMode = eGuiMode.UNDEFINED_MODE;
        /// <summary>
        /// Auto-reset event: one Set releases one waiting worker and then resets itself. Workers
        /// call Reset before they wait, so a signal left over from an earlier report is not taken
        /// as the answer. AbortFupModeDetection also sets it to wake a waiting worker.
        /// </summary>
        private AutoResetEvent NewModeAvailable = new AutoResetEvent(false);
        private string m_modeDetectionInfo = String.Empty;
        private double m_modeDetectionProgress = 0;
        private bool m_canReleaseControl = false;
        private bool m_fullPlantUpdate = false;
        /// <summary>
        /// In-memory copy of the persisted trace-log option, kept in step with the registry by the
        /// enable and disable service commands.
        /// </summary>
        private bool m_uptkLogOn;
        private ProjectData m_GuiOptions = new ProjectData();

        private int m_passwordLen;
        /// <summary>
        /// Not null only while a cloud download is running. OnMupDownloadFinished and
        /// OnWindowClosing each copy it and set it to null, so whichever runs first owns it and the
        /// other one does nothing.
        /// </summary>
        private UFDownloader m_mupDownloader = null;
        private string m_fileOperationInfo = string.Empty;
        private UInt32 m_fileProgress = 0;

        /// <summary>
        /// Last client size recorded by OnWindowResize. The expander handlers reuse its height when
        /// they resize the expander areas.
        /// </summary>
        private Size m_wndClientSize = new Size(0, 0);

        /// <summary>
        /// Single command-info window, created on demand by ShowCommandInfoPopup and cleared in
        /// OnCmdInfoWindowClosed.
        /// </summary>
        private CmdInfoWindow m_CmdInfoWindow = null;

        /// <summary>
        /// Sets the window as its own DataContext so that the XAML bindings resolve against the
        /// properties below. Working = false raises no notification here, because the setter
        /// notifies only when the value changes and m_working already starts as false.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            this.DataContext = this;
            Working = false;
        }

        #region mainWindow
        /// <summary>
        /// Creates a new WindowInteropHelper on every access. The handle is zero until the native
        /// window exists, which is why the system-menu and hook code runs from Loaded.
        /// </summary>
        public IntPtr Handle => new WindowInteropHelper(this).Handle;
        /// <summary>
        /// Roles the station can take. UNDEFINED_MODE stands for "no usable answer".
        /// DecodeFupModeResult maps server reports onto these values, and
        /// OnMainWindowPropertyChanged applies the settings for each one.
        /// </summary>
        public enum eGuiMode
        {
            UNDEFINED_MODE = 0,
            DISABLED_MODE,
            PASSIVE_MODE,
            ACTIVE_MODE,
            FULL_MODE
        }

        /// <summary>
        /// Gets the StandardInterface singleton on every access instead of caching it.
        /// </summary>
        StandardInterface SI { get => StandardInterface.getInstance(); }

        /// <summary>
        /// Handles returned by SI.Subscribe in OnWindowLoaded. Other methods pass them to
        /// SetEnableNotification to switch each notification stream on or off, and OnWindowClosing
        /// switches all the assigned ones off.
        /// </summary>
        private string SubscriptionKey01 = String.Empty;
        private string SubscriptionKey02 = String.Empty;
        private string SubscriptionKey03 = String.Empty;
        private string SubscriptionKey04 = String.Empty;
        private string SubscriptionKey05 = String.Empty;
        private string SubscriptionKey06 = String.Empty;

        /// <summary>
        /// Startup order: attach the network, receive, provisioning, validator, distributor and
        /// configuration handlers; add the About item and its hook; subscribe to the notifications.
        /// It then verifies the interface, restores the trace log, starts provisioning with the
        /// interface IP and MAC, and queues OnInitializationCompleted. Each early return below
        /// leaves initialization stopped with the handlers still attached.
        /// </summary>
        private async void OnWindowLoaded(object sender, RoutedEventArgs e)
        {
            NetworkChange.NetworkAddressChanged += OnNetworkAvailabilityChanged;
            UpdateTitleBar();

            RxWorker.RxUpdateDataEvent += OnUpdateDataReceived;
            RxWorker.StartService();
            Provisioning.OnFindDevicesCompleted += OnProvisioningCompleted;

            FupValidator.ImportResultEvent += OnFupValidatorResult;
            FupValidator.ImportProgressEvent += OnFupValidatorProgress;

            FupDistributor.PropertyChanged += OnFupDistributorPropertyChanged;
            FupDistributor.CommandProgressEvent += OnFupDistributorProgress;

            GuiOptions.PropertyChanged += OnGuiOptionsChanged;
            this.PropertyChanged += OnMainWindowPropertyChanged;
            CurrentConfiguration.DeviceDataChanged += OnDeviceDataChanged;

            // A separator at menu position 5 and the About item at position 6, with text from the
            // "AboutItem" resource. The item's command ID reaches WndProc through the hook that is
            // registered next.
            IntPtr hSysMenu = NativeMethods.GetSystemMenu(Handle, false);
            NativeMethods.InsertMenu(hSysMenu, 5, MF_BYPOSITION | MF_SEPARATOR, 0, string.Empty); // <-- Add a menu seperator
            string sAbout = Application.Current.Resources["AboutItem"].ToString();
            NativeMethods.InsertMenu(hSysMenu, 6, MF_BYPOSITION, _AboutSysMenuID, sAbout); // <-- Add your own custom menu item.

            HwndSource source = HwndSource.FromHwnd(Handle);
            source.AddHook(new HwndSourceHook(WndProc));
            UpdateExpanderState();

            // [SubState1]
            SubscriptionKey01 = SI.Subscribe(OnDeviceMapUpdated, false, "MCAST_DESCRIPTOR_STANDARD_INT", "COMMAND_NOTIFY", "DESCRIPTORS_MAP_CHANGED");
            // [SubState2]
            SubscriptionKey02 = SI.Subscribe(OnFupModeResult, false, "FUP_SRV_STD_INT", "FUP_SRV_CARRIER_EVENT", "DIRECTOR_INFO");

            // [SubState3]
            SubscriptionKey03 = SI.Subscribe(OnRemoteMupInfo, false, "FUP_SRV_STD_INT", "FUP_SRV_CARRIER_EVENT", "MUP_INFO");
            // Device-status reports go to key 04. OnMainWindowPropertyChanged switches keys 03 and
            // 04 on only in PASSIVE_MODE and off in the other defined modes.
            SubscriptionKey04 = SI.Subscribe(OnRemoteDeviceStatus, false, "FUP_SRV_STD_INT", "FUP_SRV_CARRIER_EVENT", "DEV_STATUS");

            // [SubState6]
            SubscriptionKey06 = SI.Subscribe(OnServerDiscoveryResult, true, "UPTK_HANDLER_STD_INT", "EndOfDiscovery", "");

            // Without a matching interface nothing after this point runs, so provisioning, the
            // validator's network settings and the device scan never start.
            if (!setActiveNetworkInfo())
            {
                CustomMessageBox cmb = new CustomMessageBox(this, true);
                cmb.ShowNetworkUnavailable();
                return;
            }

            // When the saved option is on, the trace commands run on a worker thread and are
            // awaited, so provisioning starts only after they have been sent and the UI thread is
            // not blocked by their 500 ms pauses.
            if (LoadUptkLogOption())
            {
                await Task.Run(ServiceCommand_EnableUptkLog);
            }

            // The matched interface's IP and the MAC from the startup parameters are used for
            // provisioning, packet capture, the validator and the distributor, and both are shown
            // in tboxCurrentNetwork.
            string localIp = this.ActiveNetInfo.IpAddress.ToString();
            string localMAC = App.STARTUP_PARAM.MacInterface;
            bool Result = Provisioning.StartService(localMAC, localIp);
            // If provisioning cannot start, initialization stops here in the same way as the
            // missing-interface case above.
            if (!Result)
            {
                CustomMessageBox cmb = new CustomMessageBox(this, true);
                cmb.ShowUPTKSocketBusy();
                return;
            }

            FupDistributor.FupCapStart(localMAC);
            FupValidator.LocalNetworkIp = localIp;
            FupDistributor.LocalNetworkMac = localMAC;

            tboxCurrentNetwork.Text = localIp + " [" + localMAC + "]";
            // With no version filter given at startup, the target-version box shows the
            // "MupFilterEmpty" resource text.
            if (string.IsNullOrEmpty(App.STARTUP_PARAM.MupVersion))
            {
                tboxTargetVersion.Text = Application.Current.Resources["MupFilterEmpty"].ToString();
            }
            else
            {
                tboxTargetVersion.Text = App.STARTUP_PARAM.MupVersion;
            }

            // Queued on the dispatcher rather than called directly, so the device scan starts on a
            // later dispatcher pass after Loaded has returned.
            this.Dispatcher.InvokeAsync(OnInitializationCompleted);
        }

        public NetworkInterfaceData ActiveNetInfo { get; set; }

        /// <summary>
        /// Looks up the active interface whose hardware address equals the startup MAC. Colons are
        /// removed first, so "aa:bb:cc:dd:ee:ff" reaches PhysicalAddress.Parse as "aabbccddeeff".
        /// Any exception is swallowed and ActiveNetInfo keeps its previous value, so the result
        /// then reflects that older value. The method returns true when an interface is set.
        /// </summary>
        public bool setActiveNetworkInfo()
        {
            try
            {
                string inputMAC = App.STARTUP_PARAM.MacInterface.Replace(":", "");
                PhysicalAddress mac0 = PhysicalAddress.Parse(inputMAC);

                List<NetworkInterfaceData> netInterfaces = SelroVia.Utils.GetActiveNetworkInterfaces();
                ActiveNetInfo = netInterfaces.FirstOrDefault(x => x.MacAddress.Equals(mac0));
            }
            catch
            { }

            return ActiveNetInfo != null;
        }

        /// <summary>
        /// Loads the download history, resets the provisioning progress and sets up a 0–100
        /// progress notifier feeding ProvisioningProgress. It also picks a rotating map-content
        /// log. Both branches mute the map notifications (key 01), reset the FUP mode and set
        /// Working before they scan; OnProvisioningCompleted switches the notifications back on.
        /// </summary>
        public void OnInitializationCompleted()
        {
            UFDownloader.LoadDownloadHistory("DownloadHistory.xml");

            ProvisioningProgress = 0;
            ProvisioningInfo = Application.Current.Resources["VK_SubState1"].ToString();

            PhaseProgressNotifier provProgNotifier = new PhaseProgressNotifier(0, 100);
            provProgNotifier.GlobalProgress += OnProvisioningProgress;
            string mapContentFilename = getCyclicFilename(App.LogFolder, "DevMapContent{0:D2}.log", 5);

            if (String.IsNullOrEmpty(App.STARTUP_PARAM.DescriptorList))
            {
                SI.SetEnableNotification(this.SubscriptionKey01, false);
                ResetFupMode();
                Working = true;
                Provisioning.FindDevices(ProvisioningService.eFindDeviceMode.ADAPTIVE_SCAN, provProgNotifier, mapContentFilename);
            }
            else
            {
                // When the startup parameters carry a descriptor list, the decoded bytes are
                // loaded into the maps for this interface, and the scan only refreshes them
                // instead of running the adaptive discovery.
                byte[] data = App.STARTUP_PARAM.DecodeDescriptorList();
                UPTK_Extension.UPTK_Extension_Wrapper.LoadMapsFromBuffer(data, data.Length, App.STARTUP_PARAM.MacInterface);

                SI.SetEnableNotification(this.SubscriptionKey01, false);
                ResetFupMode();
                Working = true;
                Provisioning.FindDevices(ProvisioningService.eFindDeviceMode.REFRESH_ONLY, provProgNotifier, mapContentFilename);
            }
        }

        /// <summary>
        /// Returns the first index from 1 to maxIndex whose formatted file doesn't exist. For
        /// example, with "DevMapContent{0:D2}.log" and maxIndex 5, if 01 and 02 exist it returns
        /// DevMapContent03.log. A maxIndex of zero or less throws ArgumentException.
        /// </summary>
        string getCyclicFilename(string folder, string fnFormat, int maxIndex)
        {
            if (maxIndex <= 0)
            {
                throw new ArgumentException("maxIndex shall be greater than 0");
            }
            int index = 0;

            string Result;
            do
            {
                // When all maxIndex files exist, slot 1 is deleted and reused. The loop then ends
                // because that file no longer exists, so after 05 the next run writes 01 again.
                if (++index > maxIndex)
                {
                    Result = Path.Combine(folder, String.Format(fnFormat, 1));
                    File.Delete(Result);
                }
                else
                {
                    Result = Path.Combine(folder, String.Format(fnFormat, index));
                }
            } while (File.Exists(Result));

            return Result;
        }

        /// <summary>
        /// Receives the global progress from the notifier created in OnInitializationCompleted and
        /// publishes it to the bound ProvisioningProgress.
        /// </summary>
        private void OnProvisioningProgress(double globalProgress)
        {
            ProvisioningProgress = globalProgress;
        }

        /// <summary>
        /// Ends a scan. It clears the new-device flag, merges the list into the configuration and
        /// switches map notifications back on, then refreshes expanders, the list and the model
        /// filter. After that it reports the count by replacing "{0}" in the "ProvisioningReport"
        /// text, checks the subnet and starts mode detection, in that order.
        /// </summary>
        void OnProvisioningCompleted(List<UPTK_Extension.UPTK_Extension_Wrapper.descriptor> deviceList)
        {
            NewDevicesAvailable = false;
            UpdateConfiguration(deviceList);

            SI.SetEnableNotification(this.SubscriptionKey01, true);
            UpdateExpanderState();
            UpdateDeviceListView(false);

            PopulateModelsList();

            string progInfo = Application.Current.Resources["ProvisioningReport"].ToString();
            ProvisioningInfo = progInfo.Replace("{0}", CurrentConfiguration.DeviceCount.ToString());

            CheckSubnetMatch();
            StartFupModeDetection();
        }

        /// <summary>
        /// Filters each descriptor: null means an unsupported type, which is logged and skipped;
        /// the rest are added. hasChanged ORs the added flags, so one new device is enough to make
        /// it true. The finally block runs even after an exception, so SetDevices and the
        /// distributor's device list are always brought up to date.
        /// </summary>
        private void UpdateConfiguration(List<UPTK_Extension.UPTK_Extension_Wrapper.descriptor> deviceList)
        {
            bool hasChanged = false;
            try
            {
                foreach (var desc in deviceList)
                {
                    DeviceDescriptor discoveredDev = Provisioning.GetFilteredDescriptor(desc, out bool added);
                    hasChanged |= added;

                    if (discoveredDev == null)
                    {
                        Utils.LogV("Discarding device type <" + desc.typeAsString + "> [IP:" + desc.ip_addr + " MAC:" + desc.mac_addr + "]");
                    }
                    else
                    {
                        this.CurrentConfiguration.AddDevice(discoveredDev);
                    }
                }
            }
            catch (Exception e)
            {
                Utils.LogException(e);
            }
            finally
            {
                CurrentConfiguration.SetDevices(hasChanged);
                FupDistributor.DeviceList = CurrentConfiguration.GetAllDevices();
            }
        }

        void CheckSubnetMatch()
        {
            string networkIP = string.Empty;
            IPAddress subnetMask = new IPAddress(0);

            if (ActiveNetInfo != null)
            {
                networkIP = Utils.GetNetworkAddress(ActiveNetInfo?.IpAddress, ActiveNetInfo.SubnetMask).ToString();
                subnetMask = ActiveNetInfo.SubnetMask;
            }

            if (CurrentConfiguration.DeviceCount > 0 && !string.IsNullOrEmpty(networkIP))
            {
                this.Dispatcher.Invoke(() =>
                {
                    // The counting and the dialogs run synchronously on the UI thread through
                    // Dispatcher.Invoke. CheckSubnetIP is called on every device, and its result
                    // decides whether that device counts.
                    int visibleDevices = CurrentConfiguration.GetAllDevices().Count(t => t.CheckSubnetIP(networkIP, subnetMask));
                    if (visibleDevices == CurrentConfiguration.DeviceCount)
                    {
                        Utils.LogV("Network address check: PASSED");
                        expCommands.IsExpanded = true;
                    }
                    else if (visibleDevices > 0)
                    {
                        expCommands.IsExpanded = true;
                        expDevices.IsExpanded = true;
                        Utils.LogV("Network address check: WARNING - Some IP addresses are outside of the current subnet");
                        CustomMessageBox cmb = new CustomMessageBox(this, true);
                        cmb.ShowSubnetCheckWarning();
                    }
                    else
                    {
                        expDevices.IsExpanded = true;
                        Utils.LogV("Network address check: ERROR - The current subnet does not include any device");
                        CustomMessageBox cmb = new CustomMessageBox(this, true);
                        cmb.ShowSubnetCheckError();
                    }
                });

                // The calling thread pauses 100 ms once the UI work above has returned.
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// An empty or whitespace value means off. Any other text goes to bool.Parse, which accepts
        /// "True" or "False" in any letter case and throws on anything else. The result is also
        /// stored in m_uptkLogOn.
        /// </summary>
        bool LoadUptkLogOption()
        {
            string data = SelroVia.Utils.SystemRegistryManager.ReadRegKeyStringValue(0x80000001u /* HKEY_CURRENT_USER */, App.SettingRegistryKey, uptkLogValueName);
            m_uptkLogOn = !string.IsNullOrWhiteSpace(data) && bool.Parse(data);
            return m_uptkLogOn;
        }

        /// <summary>
        /// Writes the bool as "True" or "False", which is the form LoadUptkLogOption parses back.
        /// </summary>
        void SaveUptkLogOption()
        {
            string data = this.m_uptkLogOn.ToString();
            SelroVia.Utils.SystemRegistryManager.WriteRegKeyStringValue(0x80000001u /* HKEY_CURRENT_USER */, App.SettingRegistryKey, uptkLogValueName, data);
        }

        /// <summary>
        /// Cloud-list callback. It removes duplicates, keeps entries for the one fixed target and,
        /// when a version filter was given, keeps versions that start with it. If no update file is
        /// ready yet and import is allowed, the import dialog is queued on the window's dispatcher.
        /// </summary>
        void OnCloudListReceived(eUFResult result, List<SelroVia.UFDownloader.UFInfo> cloudList)
        {
            // Distinct relies on UFInfo's own equality. The target must equal "norvidor" exactly,
            // case included.
            cloudList = cloudList.Distinct().ToList();
            cloudList = cloudList.Where(x => x.Target.Equals("norvidor")).ToList();

            // The filter is a plain text prefix: "3.4" keeps "3.4.0" and "3.4.12", and also
            // "3.40.1".
            if (string.IsNullOrEmpty(App.STARTUP_PARAM.MupVersion))
            {
                this.AllowedMups = cloudList;
            }
            else
            {
                this.AllowedMups = cloudList.Where(x => x.Version.StartsWith(App.STARTUP_PARAM.MupVersion)).ToList();
            }

            if (!FupValidator.MupReady && FupValidator.ImportAllowed)
            {
                this.Dispatcher.InvokeAsync(SelectUpdateFileForImport);
            }
        }
        #endregion

        #region DeviceMaps
        /// <summary>
        /// Handles a multicast map notification for a single device. It parses the descriptor and
        /// filters it by type; unknown types are dropped. A new MAC that is not in the
        /// configuration only raises NewDevicesAvailable and is not added here. An existing device
        /// is updated in place.
        /// </summary>
        void OnDeviceMapUpdated(IPSStandardMessage msg)
        {
            // Records the refresh time for every notification, whatever the filtering below
            // decides.
            Provisioning.SetLastMCastRefresh();

            // Status changed on One Device
            bool added;
            descriptor disc = parseDescriptorFromStandardInterface(msg.parameter, out added);
            DeviceDescriptor fdev = Provisioning.GetFilteredDescriptor(disc, out bool dummy);

            if (fdev == null)
            {
                // Discard devices of unknown type
            }
            else if (added)
            {
                // A descriptor that is reported as added but whose MAC is already configured falls
                // through without any action.
                if (CurrentConfiguration.GetDevice(fdev.MacAddr) == null)
                {
                    NewDevicesAvailable = true;
                    Utils.LogV("New Device Available [MAC=" + fdev.MacAddr + "]");
                }
            }
            else
            {
                CurrentConfiguration.UpdateDevice(fdev);
            }
        }

        public List<string> Models
        {
            get { return m_models; }
            set
            {
                m_models = value;
                NotifyPropertyChanged("Models");
            }
        }

        public bool ExpanderDevicesEnabled
        {
            get { return m_ExpanderDevicesEnabled; }
            set
            {
                m_ExpanderDevicesEnabled = value;
                NotifyPropertyChanged("ExpanderDevicesEnabled");
            }
        }

        public bool ExpanderCommandsEnabled
        {
            get { return m_ExpanderCommandsEnabled; }
            set
            {
                m_ExpanderCommandsEnabled = value;
                NotifyPropertyChanged("ExpanderCommandsEnabled");
            }
        }

        /// <summary>
        /// Raises a notification only on an actual change. OnMainWindowPropertyChanged reacts by
        /// locking or unlocking all devices, switching automatic refresh to the opposite value,
        /// recomputing the control flags and updating the expanders. Imports, downloads, scans and
        /// busy manager states set it to true, and their completion paths set it back to false.
        /// </summary>
        public bool Working
        {
            get { return m_working; }
            set
            {
                if (value != Working)
                {
                    m_working = value;
                    NotifyPropertyChanged("Working");
                }
            }
        }

        public string ProvisioningInfo
        {
            get { return m_provInfo; }
            set
            {
                m_provInfo = value;
                NotifyPropertyChanged("ProvisioningInfo");
            }
        }

        public double ProvisioningProgress
        {
            get { return m_provProgress; }
            set
            {
                m_provProgress = value;
                NotifyPropertyChanged("ProvisioningProgress");
            }
        }
        #endregion

        #region FupDistribution
        /// <summary>
        /// Configuration singleton that holds every discovered device, its filter, its check state
        /// and its polling mode.
        /// </summary>
        public Configuration CurrentConfiguration =>
            Configuration.Instance;


        /// <summary>
        /// Read by the state handlers to decide whether a finished or failed cycle continues
        /// automatically. The values are described at m_automationLevel.
        /// </summary>
        public int AutomationLevel
        {
            get { return m_automationLevel; }
            set
            {
                m_automationLevel = value;
                NotifyPropertyChanged("AutomationLevel");
            }
        }

        /// <summary>
        /// Read by OnManagerState_WARNING to cap automatic retries at five cycles.
        /// </summary>
        public int RecycleCounter
        {
            get { return m_recycleCounter; }
            set
            {
                m_recycleCounter = value;
                NotifyPropertyChanged("RecycleCounter");
            }
        }

        public double DistributorProgress
        {
            get { return m_distributorProgress; }
            set
            {
                m_distributorProgress = value;
                NotifyPropertyChanged("DistributorProgress");
            }
        }

        /// <summary>
        /// While the validator is running, its own progress goes to FileProgress, so distributor
        /// progress is ignored. Only values that differ from the current one are logged and
        /// published.
        /// </summary>
        void OnFupDistributorProgress(double progress)
        {
            if (!FupValidator.IsRunning && progress != DistributorProgress)
            {
                Utils.LogV("FupDistributorProgress = " + progress.ToString("0.#") + "%");
                DistributorProgress = progress;
            }
        }
        #endregion

        #region FupValidation
        /// <summary>
        /// Handles the end of an import. On success it drops any remote file info, stores the local
        /// details, shows the loaded file name and then starts the plant-update flow. On failure it
        /// resets file progress and the validator, logs each entry and shows the failure message.
        /// Both outcomes clear Working and expand the device list first.
        /// </summary>
        void OnFupValidatorResult(bool success, string message)
        {
            List<FtpInformation> FupDetails = FupValidator.FupDetails;
            if (success)
            {
                // Clearing the remote info first lets the local file details take its place in the
                // distributor.
                FupDistributor.SetRemoteMupInfo(null);
                FupDistributor.SetLocalMupInfo(FupDetails);
                String info = Application.Current.Resources["Loaded_Mup_Info"].ToString();
                FileOperationInfo = info.Replace("{0}", Path.GetFileName(FupValidator.SelectedFup));
            }
            else
            {
                FileProgress = 0;
                FileOperationInfo = String.Empty;
                FupValidator.Clear();
                // Entries are numbered from 1, for example "1) Model <X>: TargetVersion <Y> -
                // Error <...>". The error part is appended only for entries whose Tested flag is
                // false.
                if (FupDetails.Count() > 0)
                {
                    Int32 i = 1;
                    Utils.LogN("Update File error: ");
                    foreach (FtpInformation curManager in FupDetails)
                    {

                        String Entry = i.ToString() + ") Model <" + curManager.DestinationModel + ">: TargetVersion <" + curManager.FileVersion + "> ";
                        if (!curManager.Tested)
                        {
                            Entry = Entry + "- Error <" + curManager.FupDetails + ">";
                        }

                        Utils.LogN(Entry);
                        i++;
                    }
                }
                else
                {
                    Utils.LogN("Update File error: Content empty");
                }
            }
            Working = false;
            UpdateDeviceListView(true);

            if (success)
            {
                StartPlantUpdate();
            }
            else
            {
                CustomMessageBox cmb = new CustomMessageBox(this, true);
                cmb.ShowMupProcessingFailed(message);
            }
        }

        /// <summary>
        /// Reports only while the validator is running. The value is cast to uint, so 42.7 is shown
        /// as 42.
        /// </summary>
        void OnFupValidatorProgress(double progress)
        {
            if (FupValidator.IsRunning)
            {
                FileProgress = (uint)progress;
                Utils.LogV("FupValidatorProgress = " + progress.ToString("0.#") + "%");
            }
        }
        #endregion

        #region FupUpdate
        /// <summary>
        /// Reacts to only two distributor properties. A state change goes to the state dispatcher,
        /// and a change in MupReady recomputes the release and full-update flags.
        /// </summary>
        void OnFupDistributorPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ManagerState")
            {
                FWUpdateState newState = FupDistributor.ManagerState;
                OnFupDistributorStateChanged(newState);
            }
            else if (e.PropertyName == "MupReady")
            {
                SetCanReleaseControl();
            }
        }

        /// <summary>
        /// The busy states set Working, start the animation and enable automatic refresh. IDLE and
        /// WARNING go to their handlers, which compare against m_oldUpdateState. That field is
        /// written only after the switch, so those handlers still see the previous state.
        /// </summary>
        void OnFupDistributorStateChanged(FWUpdateState state)
        {
            Utils.LogN("Update Manager State = " + state.ToString());
            switch (state)
            {
                case FWUpdateState.IDLE:
                    OnManagerState_IDLE();
                    break;

                case FWUpdateState.WARNING:
                    OnManagerState_WARNING();
                    break;

                // REUNIFY MAIN STATES
                case FWUpdateState.SRV_MONITOR:         // Start Server Monitoring
                case FWUpdateState.SAFE_DOWNLOAD:       // Devices with downloading status
                case FWUpdateState.SMART_UPDATE:       // Devices with Waiting Update Status
                case FWUpdateState.APPLY_FLEX_OPT:       // Devices with Waiting Update Status
                case FWUpdateState.CLEAR_WARNING:  // Clearing Errors
                    this.Working = true;
                    PlayWorkingAnimation(true);
                    FupDistributor.AutomaticRefresh = true;
                    break;

                default:
                    break;
            }
            m_oldUpdateState = state;
        }

        /// <summary>
        /// A return to IDLE ends any busy state. What follows depends on the previous state: after
        /// an update, automation stops; after a successful error clear, automation starts the next
        /// cycle; after server monitoring, a switch to ACTIVE_MODE is awaited.
        /// </summary>
        void OnManagerState_IDLE()
        {
            Working = false;
            PlayWorkingAnimation(false);
            if (m_oldUpdateState == FWUpdateState.SAFE_DOWNLOAD || m_oldUpdateState == FWUpdateState.SMART_UPDATE)
            {
                // The level has to be read before StopAutomation resets it to 0. Level 2 comes
                // only from an ACTIVE_MODE plant update, so only that kind of run hands over
                // control here, and only when CanReleaseControl allows it.
                bool restoreAutomatic = AutomationLevel > 1;
                StopAutomation(true);

                if (restoreAutomatic && CanReleaseControl)
                {
                    ReleaseUpdateControl();
                }
                // Set after every update run that ends in IDLE, whether or not automation was on.
                App.SystemUpdated = true;
            }
            else if (m_oldUpdateState == FWUpdateState.CLEAR_WARNING)
            {
                // Going from CLEAR_WARNING to IDLE means the clear succeeded. With automation on,
                // StartUpdateCommand(true) starts the next cycle and adds 1 to RecycleCounter.
                if (AutomationLevel > 0)
                {
                    StartUpdateCommand(true);
                }
            }
            else if (m_oldUpdateState == FWUpdateState.SRV_MONITOR)
            {
                // Server monitoring has ended, so wait up to 5 seconds for a report that this
                // station is in ACTIVE_MODE.
                StartFupModeSwitch(eGuiMode.ACTIVE_MODE, TimeSpan.FromSeconds(5));
            }
        }

        /// <summary>
        /// A WARNING state stops the busy display, and the previous state then chooses the next
        /// step. With automation on, errors during idle, an update or a flex-option step start an
        /// automatic clear. Otherwise the user is told to clear them by hand. A failed clear always
        /// stops automation.
        /// </summary>
        void OnManagerState_WARNING()
        {
            Working = false;
            PlayWorkingAnimation(false);

            if (m_oldUpdateState == FWUpdateState.IDLE)
            {
                if (AutomationLevel > 0)
                {
                    Utils.LogV("AUTOMATION is ON: Starting Error Recovery");
                    ClearErrorsCommand();
                }
                else
                {
                    this.Dispatcher.InvokeAsync(() =>
                    {
                        Utils.LogV("ERRORS DURING IDLE STATE: Proceed with manual clear errors");
                        CustomMessageBox cmb = new CustomMessageBox(this, true);
                        cmb.ShowAlertFromIdle();

                    });
                }
            }
            else if (m_oldUpdateState == FWUpdateState.SAFE_DOWNLOAD || m_oldUpdateState == FWUpdateState.SMART_UPDATE)
            {
                // Retry cap, traced: the run starts with RecycleCounter at 1 and each retry adds
                // 1. A warning at counters 1 to 4 starts recovery, and a warning at 5 stops
                // automation, so a run has at most five update cycles.
                if (AutomationLevel > 0 && RecycleCounter < 5)
                {
                    Utils.LogV("AUTOMATION is ON: Starting Error Recovery");
                    ClearErrorsCommand();
                }
                else
                {
                    this.Dispatcher.InvokeAsync(() =>
                    {
                        Utils.LogV("UPDATE FAILED: Proceed with manual clear errors");
                        StopAutomation(true);

                        CustomMessageBox cmb = new CustomMessageBox(this, true);
                        cmb.ShowAlertFromUpdate();
                    });
                }
            }
            else if (m_oldUpdateState == FWUpdateState.APPLY_FLEX_OPT)
            {
                if (AutomationLevel > 0)
                {
                    Utils.LogV("AUTOMATION is ON: Starting Error Recovery");
                    ClearErrorsCommand();
                }
                else
                {
                    this.Dispatcher.InvokeAsync(() =>
                    {
                        Utils.LogV("APPLY_FLEX_OPT FAILED: Proceed with manual clear errors");

                        CustomMessageBox cmb = new CustomMessageBox(this, true);
                        cmb.ShowAlertFromSetFlex();
                    });
                }
            }
            else if (m_oldUpdateState == FWUpdateState.CLEAR_WARNING)
            {
                // A failed clear stops automation and restores full polling before the alert, so
                // no further automatic attempt follows.
                StopAutomation(true);
                this.Dispatcher.InvokeAsync(() =>
                {
                    Utils.LogV("CLEAR ERROR FAILED: Proceed with manual device uncheck");

                    CustomMessageBox cmb = new CustomMessageBox(this, true);
                    cmb.ShowAlertFromClearWarning();                        
                });
            }
        }

        /// <summary>
        /// Starts the working animation 100 ms into the media, or stops it. Any exception from the
        /// media element is only written to the console.
        /// </summary>
        void PlayWorkingAnimation(bool play)
        {
            try
            {
                if (play)
                {
                    long pos = 100;
                    this.m_upgradeStateAnimation.Position = TimeSpan.FromMilliseconds(pos);
                    this.m_upgradeStateAnimation.Play();
                }
                else
                {
                    this.m_upgradeStateAnimation.Stop();
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// Loops the animation by jumping back to the same 100 ms position each time the media
        /// ends.
        /// </summary>
        void OnAnimationMediaEnded(object sender, RoutedEventArgs e)
        {
            long pos = 100;
            this.m_upgradeStateAnimation.Position = TimeSpan.FromMilliseconds(pos);
            this.m_upgradeStateAnimation.Play();
        }
        #endregion

        #region UpdateFupMode
        /// <summary>
        /// Builds the title from the "WindowTitle" resource plus the tool version, queued on the
        /// dispatcher. A missing resource is ignored.
        /// </summary>
        private void UpdateTitleBar()
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    string ver = Application.Current.Resources["WindowTitle"].ToString() + " " + App.TOOL_VERSION;
                    Title = ver;
                }
                catch { }
            }));
        }

        /// <summary>
        /// NetworkChange raises this event off the UI thread, so the check runs through
        /// Dispatcher.Invoke. It acts only when an IP was known before. It warns when the interface
        /// can no longer be found or its IP text has changed. Exceptions are ignored.
        /// </summary>
        void OnNetworkAvailabilityChanged(object sender, EventArgs e)
        {
            this.Dispatcher.Invoke(() =>
            {
                try
                {
                    string IpAddress = ActiveNetInfo?.IpAddress.ToString();
                    if (!string.IsNullOrEmpty(IpAddress))
                    {
                        if (!setActiveNetworkInfo() || !IpAddress.Equals(ActiveNetInfo?.IpAddress.ToString()))
                        {
                            CustomMessageBox cmb = new CustomMessageBox(this, true);
                            cmb.ShowNetworkDisconnected();
                        }
                    }
                }
                catch
                {
                }

            });
        }
        #endregion

        #region ServerModeDetection
        /// <summary>
        /// Does nothing while mode detection is running. Otherwise it forbids import, drops remote
        /// file info, turns polling off and refreshes the distributor's command availability.
        /// </summary>
        private void ResetFupMode(bool releaseControl = false)
        {
            if (ModeDetectionRunning)
            {
                return;
            }

            FupValidator.ImportAllowed = false;
            FupDistributor.SetRemoteMupInfo(null);
            CurrentConfiguration.SetPollingMode(ePollingMode.OFF);

            // Keeps the last defined mode in m_oldGuiMode, so an UNDEFINED_MODE value never
            // overwrites it.
            if (GuiMode != eGuiMode.UNDEFINED_MODE)
            {
                m_oldGuiMode = GuiMode;
            }

            FupDistributor.SetCanExeCommands();

            // Releasing control marks the capture inactive and sets GuiMode to UNDEFINED_MODE. The
            // GuiMode handler returns at once for that value, so it changes nothing further.
            if (releaseControl)
            {
                FupDistributor.FupCapInactive(App.STARTUP_PARAM.MacInterface);
                GuiMode = eGuiMode.UNDEFINED_MODE;
            }
            return;
        }

        /// <summary>
        /// Also read and written by the detection workers on the supervisor thread. Setting it to
        /// false is how detection is aborted.
        /// </summary>
        public bool ModeDetectionRunning
        {
            get => m_modeDetectionRunning;
            set
            {
                m_modeDetectionRunning = value;
                NotifyPropertyChanged("ModeDetectionRunning");
            }
        }

        public string ModeDetectionInfo
        {
            get => m_modeDetectionInfo;
            set
            {
                m_modeDetectionInfo = value;
                NotifyPropertyChanged("ModeDetectionInfo");
            }
        }

        public double ModeDetectionProgress
        {
            get => m_modeDetectionProgress;
            set
            {
                m_modeDetectionProgress = value;
                NotifyPropertyChanged("ModeDetectionProgress");
            }
        }

        /// <summary>
        /// Clears the running flag first and then wakes the waiting worker. The worker then sees
        /// the flag as false and returns without publishing a mode.
        /// </summary>
        private void AbortFupModeDetection()
        {
            if (ModeDetectionRunning)
            {
                ModeDetectionRunning = false;
                NewModeAvailable.Set();
            }
        }

        /// <summary>
        /// Does nothing if detection is already running or a shutdown is pending. The worker waits
        /// 2 seconds, asks for director info and waits up to 8 seconds for OnFupModeResult, so one
        /// pass can take about 10 seconds. A timeout leaves the mode as UNDEFINED_MODE.
        /// </summary>
        void StartFupModeDetection()
        {
            if (ModeDetectionRunning || CustomMessageBox.PendingShutdown)
            {
                return;
            }
            this.ModeDetectionRunning = true;
            this.ModeDetectionInfo = Application.Current?.Resources["ModeDetectionRunning"].ToString();
            this.ModeDetectionProgress = 0;
            SI.SetEnableNotification(this.SubscriptionKey02, true);

            FupDistributor.Supervisor.InvokeAsync(() =>
            {
                Utils.LogV("StartFupModeDetection");
                // Reset before the request goes out, so only a report that arrives after this
                // point wakes the wait.
                this.NewModeAvailable.Reset();
                eGuiMode newMode = eGuiMode.UNDEFINED_MODE;
                Thread.Sleep(2000);
                StandardInterface.Send_CMD_UPGRADE_GET_DIRECTOR_INFO();
                if (this.NewModeAvailable.WaitOne(8000))
                {
                    newMode = m_lastReceivedMode;
                }

                // If the flag was cleared during the wait, the run was aborted, so nothing is
                // published.
                if (!this.ModeDetectionRunning)
                {
                    return;
                }

                this.ModeDetectionRunning = false;
                GuiModeStringConverter converter = new GuiModeStringConverter();
                this.ModeDetectionInfo = (string)converter.Convert(newMode, Type.GetType("string", false, false), null, null);
                this.ModeDetectionProgress = 100;

                // For DISABLED_MODE or UNDEFINED_MODE the mode is set and explained in a message
                // box. Working is not cleared on this path.
                if (newMode == eGuiMode.DISABLED_MODE || newMode == eGuiMode.UNDEFINED_MODE)
                {
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        this.GuiMode = newMode;
                        CustomMessageBox cmb = new CustomMessageBox(this, true);
                        cmb.ShowGuiModeMessage(newMode);
                    }));
                }
                else
                {
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        this.GuiMode = newMode;
                        this.Working = false;

                        // Only a usable mode clears Working and fetches the cloud file list, whose
                        // result arrives in OnCloudListReceived.
                        new UFDownloader().GetCloudList("v3", App.STARTUP_PARAM.CloudRegion, this.OnCloudListReceived);
                    }));
                }
            });
        }

        /// <summary>
        /// Waits for the server to report a given mode. It is used after monitoring ends
        /// (ACTIVE_MODE, 5 s) and when control is released (PASSIVE_MODE, 120 s). An UNDEFINED_MODE
        /// target is refused, and so is a call while detection is already running.
        /// </summary>
        void StartFupModeSwitch(eGuiMode targetGuiMode, TimeSpan timeOut)
        {
            if (ModeDetectionRunning || targetGuiMode == eGuiMode.UNDEFINED_MODE)
            {
                return;
            }

            this.ModeDetectionRunning = true;
            this.ModeDetectionInfo = Application.Current?.Resources["ModeDetectionRunning"].ToString();
            this.ModeDetectionProgress = 0;
            SI.SetEnableNotification(this.SubscriptionKey02, true);

            FupDistributor.Supervisor.InvokeAsync(() =>
            {
                Utils.LogV("StartFupModeSwitch to " + targetGuiMode.ToString());
                this.NewModeAvailable.Reset();
                eGuiMode newMode = eGuiMode.UNDEFINED_MODE;
                DateTime start = DateTime.Now;
                // Waits passively for reports until the target mode arrives or the time is up. The
                // timeout is checked only after each wait of up to 8 seconds, so with a 5-second
                // timeout and no reports the loop ends after about 8 seconds.
                while (this.ModeDetectionRunning && targetGuiMode != newMode)
                {
                    if (this.NewModeAvailable.WaitOne(8000))
                    {
                        newMode = m_lastReceivedMode;
                    }

                    if (Utils.TimeElapsed(start, timeOut))
                    {
                        break;
                    }
                }

                // If the target was not reached, one explicit request is sent and answered as in
                // StartFupModeDetection.
                if (this.ModeDetectionRunning && targetGuiMode != newMode)
                {
                    // In case of trigger for mode switch, try once more to retrieve the server status
                    StandardInterface.Send_CMD_UPGRADE_GET_DIRECTOR_INFO();
                    if (this.NewModeAvailable.WaitOne(8000))
                    {
                        newMode = m_lastReceivedMode;
                    }

                    // If the target is still missing, a failure message is shown, but the code
                    // below still publishes the mode that was last received.
                    if (this.ModeDetectionRunning && targetGuiMode != newMode)
                    {
                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            CustomMessageBox cmb = new CustomMessageBox(this, true);
                            cmb.ShowGuiModeSwitchFailed(targetGuiMode, newMode);
                        }));
                    }
                }

                // An abort during any of the waits above ends the run here without publishing.
                if (!this.ModeDetectionRunning)
                {
                    return;
                }
                this.ModeDetectionRunning = false;

                GuiModeStringConverter converter = new GuiModeStringConverter();
                this.ModeDetectionInfo = (string)converter.Convert(newMode, Type.GetType("string", false, false), null, null);
                this.ModeDetectionProgress = 100;

                if (newMode == eGuiMode.DISABLED_MODE || newMode == eGuiMode.UNDEFINED_MODE)
                {
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        this.GuiMode = newMode;
                        CustomMessageBox cmb = new CustomMessageBox(this, true);
                        cmb.ShowGuiModeMessage(newMode);
                    }));
                }
                else
                {
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        this.GuiMode = newMode;
                        this.Working = false;
                    }));
                }
            });
        }

        /// <summary>
        /// Raises the notification and logs only when the value actually changes.
        /// </summary>
        public bool CanReleaseControl
        {
            get => m_canReleaseControl;
            set
            {
                if (m_canReleaseControl != value)
                {
                    m_canReleaseControl = value;
                    Utils.LogV("CanReleaseControl: " + m_canReleaseControl.ToString());
                    NotifyPropertyChanged("CanReleaseControl");
                }
            }
        }

        /// <summary>
        /// Raises the notification and logs only when the value actually changes, in the same way
        /// as CanReleaseControl.
        /// </summary>
        public bool FullPlantUpdate
        {
            get => m_fullPlantUpdate;
            set
            {
                if (m_fullPlantUpdate != value)
                {
                    m_fullPlantUpdate = value;
                    Utils.LogV("FullPlantUpdate: " + m_fullPlantUpdate.ToString());
                    NotifyPropertyChanged("FullPlantUpdate");
                }
            }
        }
        /// <summary>
        /// Both flags are false while busy, while no update file is ready or while the manager is
        /// not IDLE. Otherwise, in status bit 4 stands for a smart update and bit 2 for a safe
        /// update. Example: in ACTIVE_MODE with every model's file ready and status 2,
        /// CanReleaseControl is false (bit 4 missing) and FullPlantUpdate is true.
        /// </summary>
        public void SetCanReleaseControl()
        {
            if (this.Working || !FupValidator.MupReady || FupDistributor.ManagerState != FWUpdateState.IDLE)
            {
                FullPlantUpdate = CanReleaseControl = false;
                return;
            }

            bool FlexReady = CurrentConfiguration.CheckFupReadyForAllModels();
            bool FullModeActive = GuiMode == eGuiMode.FULL_MODE;
            bool ActiveModeActive = GuiMode == eGuiMode.ACTIVE_MODE;
            int deviceStatus = CurrentConfiguration.GetDeviceVersionStatus();
            bool SmartUpdatePossible = (deviceStatus & 4) != 0;
            bool SafeUpdatePossible = (deviceStatus & 2) != 0;

            this.CanReleaseControl = ActiveModeActive && FlexReady && SmartUpdatePossible;
            this.FullPlantUpdate = (FullModeActive || ActiveModeActive) && (SmartUpdatePossible || SafeUpdatePossible) && FlexReady;
        }

        /// <summary>
        /// On the supervisor thread it waits 1.5 seconds and asks for the remote file info. If the
        /// send fails, it retries once after 500 ms.
        /// </summary>
        void AskMupInfo()
        {
            FupDistributor.Supervisor.InvokeAsync(() =>
            {
                Thread.Sleep(1500);
                if (!StandardInterface.Send_CMD_UPGRADE_GET_MUP_INFO())
                {
                    Thread.Sleep(500);
                    StandardInterface.Send_CMD_UPGRADE_GET_MUP_INFO();
                }
            });
        }

        /// <summary>
        /// If the leader MAC equals the local MAC, the mode is ACTIVE_MODE when a server is present
        /// and FULL_MODE when not. If a remote leader is set (not "NOT_SET") and the local device
        /// type is UPGRADER_TCP_TRANSFER, the mode is DISABLED_MODE. A remote leader with a server
        /// present gives PASSIVE_MODE when caps contains 'R' and ACTIVE_MODE otherwise. Every other
        /// case gives UNDEFINED_MODE.
        /// </summary>
        eGuiMode DecodeFupModeResult(string leaderMac, int devType, int subType, bool serverPresent, string caps)
        {
            eGuiMode newMode = eGuiMode.UNDEFINED_MODE;

            bool LocalServer = leaderMac.Equals(App.STARTUP_PARAM.MacInterface);
            bool RemoteServer = !LocalServer && !leaderMac.Equals("NOT_SET");
            bool DisabledLocal = (int)devType == (int)McastDevType.UPGRADER_TCP_TRANSFER;
            bool RemoteRouteFup = caps.Contains('R');

            if (LocalServer)
            {
                newMode = serverPresent ? eGuiMode.ACTIVE_MODE : eGuiMode.FULL_MODE;
            }
            else if (RemoteServer)
            {
                if (DisabledLocal)
                {
                    newMode = eGuiMode.DISABLED_MODE;
                }
                else if (serverPresent)
                {
                    newMode = RemoteRouteFup ? eGuiMode.PASSIVE_MODE : eGuiMode.ACTIVE_MODE;
                }
                else
                {
                    newMode = eGuiMode.UNDEFINED_MODE;
                }
            }
            else
            {
                newMode = eGuiMode.UNDEFINED_MODE;
            }
            return newMode;
        }

        /// <summary>
        /// The parameter is "leaderMac|devType|subType|serverPresent|caps". It needs at least five
        /// fields and integer values in fields 1 to 3. A report that doesn't fit still signals the
        /// waiters, carrying UNDEFINED_MODE, so they don't wait for the timeout. CanStopMonitor
        /// changes only when the report parses.
        /// </summary>
        void OnFupModeResult(IPSStandardMessage msg)
        {
            Utils.LogV("OnFupModeResult: " + msg.parameter);

            List<string> strings = new List<string>(msg.parameter.Split('|'));
            eGuiMode newMode = eGuiMode.UNDEFINED_MODE;
            if (strings.Count >= 5 && int.TryParse(strings[1], out int devType) && int.TryParse(strings[2], out int subType) && int.TryParse(strings[3], out int serverPres))
            {
                newMode = DecodeFupModeResult(strings[0], devType, subType, serverPres != 0, strings[4]);
                FupDistributor.CanStopMonitor = newMode != eGuiMode.PASSIVE_MODE;
            }
            this.m_lastReceivedMode = newMode;
            this.NewModeAvailable.Set();
            return;
        }

        /// <summary>
        /// Passes the "|"-separated remote file info to the distributor and refreshes the list. If
        /// the request for the status of all devices ("*") is sent, server monitoring starts.
        /// Exceptions are logged.
        /// </summary>
        void OnRemoteMupInfo(IPSStandardMessage msg)
        {
            try
            {
                List<string> strings = new List<string>(msg.parameter.Split('|'));
                if (strings.Count > 0)
                {
                    FupDistributor.SetRemoteMupInfo(strings);
                    UpdateDeviceListView(true);
                }

                if (StandardInterface.Send_CMD_UPGRADE_ASK_DEV_STATUS("*"))
                {
                    FupDistributor.StartServerMonitor();
                }
            }
            catch (Exception e)
            {
                Utils.LogException(e);
            }
        }

        /// <summary>
        /// The first field, trimmed, is the message key and the rest are its arguments. For
        /// example, " K |a|b" is passed as key "K" with ["a","b"].
        /// </summary>
        void OnRemoteDeviceStatus(IPSStandardMessage msg)
        {
            try
            {
                List<string> strings = new List<string>(msg.parameter.Split('|'));
                if (strings.Count > 0)
                {
                    string key = strings[0].Trim();
                    strings.RemoveAt(0);
                    FupDistributor.OnServerMessage(key, strings);
                }
            }
            catch (Exception e)
            {
                Utils.LogException(e);
            }
        }

        /// <summary>
        /// Handles the end of server discovery. Only a return code of 2 with at least a MAC and an
        /// IP field leads to action. It builds a remote descriptor with a fixed model and copies
        /// name, description and version from a configured device with the same MAC, using default
        /// texts when there is none. It then registers the descriptor for the local interface.
        /// </summary>
        void OnServerDiscoveryResult(IPSStandardMessage msg)
        {
            try
            {
                List<string> strings = new List<string>(msg.parameter.Split('|'));
                if (int.TryParse(msg.sData, out int retCode) && retCode == 2 && strings.Count > 1)
                {
                    REMOTE_DEVINFO sdev = new REMOTE_DEVINFO
                    {
                        mac = strings[0].Trim(),
                        ip = strings[1].Trim(),
                        devType = McastDevType.UPGRADER_SERVER,
                        model = "1060.1"
                    };

                    DeviceDescriptor local = CurrentConfiguration.GetDevice(sdev.mac);
                    if (local == null)
                    {
                        sdev.name = "Norvidor server";
                        sdev.description = "Auto detected server";
                        sdev.version = "Unknown";
                    }
                    else
                    {
                        sdev.name = local.Name;
                        sdev.description = local.Description;
                        sdev.version = local.Version;
                    }

                    // hr starts at -1 and becomes -2 when the call throws. Any negative result is
                    // logged; a success is not.
                    int hr = -1;
                    try
                    {
                        hr = AddRemoteDeviceDescriptor(App.STARTUP_PARAM.MacInterface, sdev);
                        Provisioning.SetShortWait();
                    }
                    catch
                    {
                        hr = -2;
                    }
                    finally
                    {
                        if (hr < 0)
                        {
                            Utils.LogV("AddRemoteDeviceDescriptor error = " + hr);
                        }
                    }
                }

            }
            catch (Exception e)
            {
                Utils.LogException(e);
            }

        }
        #endregion

        #region DeviceManagement
        /// <summary>
        /// Pattern shared by the bulk menu actions: the guard is switched off during the bulk
        /// change so the resulting check-box events don't cascade. The finally block switches it
        /// back on and refreshes the list, and it runs even when the catch returns.
        /// </summary>
        private void OnMenuItemInvertSelection(object sender, RoutedEventArgs e)
        {
            try
            {
                GoDeepCheckingDevices = false;
                CurrentConfiguration.ToggleCheckVisible();
            }
            catch 
            {
                return;
            }
            finally
            {
                GoDeepCheckingDevices = true;
                UpdateDeviceListView();
            }
        }

        /// <summary>
        /// Passes straight to the distributor's start/stop refresh toggle.
        /// </summary>
        private void OnMenuItemSinglePollingCycle(object sender, RoutedEventArgs e)
        {
            FupDistributor.StartStopRefresh();
        }

        /// <summary>
        /// When devices exist, it clears the multicast map and the configuration, then refreshes
        /// the list, the model filter and the expanders. The report text is filled through
        /// string.Format with the new count.
        /// </summary>
        private void EraseDevices()
        {
            try
            {
                if (CurrentConfiguration != null && CurrentConfiguration.DeviceCount > 0)
                {
                    Provisioning.EraseMCastMap();
                    CurrentConfiguration.ClearDevices();
                    this.UpdateDeviceListView();
                    this.PopulateModelsList();
                    this.UpdateExpanderState();

                    string instr = Application.Current.Resources["ProvisioningReport"].ToString();
                    int count = CurrentConfiguration.DeviceCount;
                    this.ProvisioningInfo = string.Format(instr, count.ToString());
                }
            }
            catch (Exception e)
            {
                Utils.LogException(e);
            }
        }

        /// <summary>
        /// Sets the "select all" and "select visible" header boxes to match the configuration. The
        /// guard is off around each assignment, so these programmatic changes don't run
        /// SelectAllDevices or CheckVisible back into the configuration.
        /// </summary>
        void UpdateSelectionCheckBoxState()
        {
            try
            {
                bool AllSelected = CurrentConfiguration.IsAllChecked();
                SelectAllCheckBox.Dispatcher.Invoke(() =>
                {
                    if (SelectAllCheckBox.IsChecked != AllSelected)
                    {
                        GoDeepCheckingDevices = false;
                        SelectAllCheckBox.IsChecked = AllSelected;
                        GoDeepCheckingDevices = true;
                    }
                });

                bool AllDispSelected = CurrentConfiguration.IsAllVisibleChecked();
                SelectVisibleCheckBox.Dispatcher.Invoke(() =>
                {
                    if (SelectVisibleCheckBox.IsChecked != AllDispSelected)
                    {
                        GoDeepCheckingDevices = false;
                        SelectVisibleCheckBox.IsChecked = AllDispSelected;
                        GoDeepCheckingDevices = true;
                    }
                });
            }
            catch (Exception e)
            {
                Utils.LogException(e);
            }
        }

        /// <summary>
        /// Rebuilds the displayed collection from the filtered devices. Sorting is applied again
        /// because a new collection has its own default view. The selection boxes are then synced,
        /// and the device expander is opened when expand is true. Everything runs synchronously on
        /// the UI thread, and RefreshUI runs last even after an error.
        /// </summary>
        private void UpdateDeviceListView(bool expand = false)
        {
            this.Dispatcher.Invoke(() =>
            {
                try
                {
                    // The old ItemsSource is detached before the new collection is assigned.
                    DevicesListView.ItemsSource = null;
                    DisplayedDevices = new ObservableCollection<DeviceDescriptor>(CurrentConfiguration.GetFilteredDevices());
                    DevicesListView.ItemsSource = DisplayedDevices;
                    SortDevicesListView();

                    UpdateSelectionCheckBoxState();

                    if (expand)
                    {
                        expDevices.IsExpanded = true;
                    }
                }
                catch (Exception e)
                {
                    Utils.LogException(e);
                    return;
                }
                finally
                {
                    this.RefreshUI();
                }
            });
        }

        /// <summary>
        /// Sorting uses the saved column name as the property path, so GridView header names must
        /// match property names of the device type. With no saved column, the current order is
        /// kept.
        /// </summary>
        void SortDevicesListView()
        {
            try
            {
                if (string.IsNullOrWhiteSpace(GuiOptions.OrderingColumn))
                {
                    return;
                }
                Console.Out.Write("Ordering DeviceListView by " + GuiOptions.OrderingColumn + ", " + GuiOptions.OrderingDirection.ToString());
                ICollectionView defaultView = CollectionViewSource.GetDefaultView(DisplayedDevices);

                defaultView.SortDescriptions.Clear();
                SortDescription sd = new SortDescription(GuiOptions.OrderingColumn, GuiOptions.OrderingDirection);
                defaultView.SortDescriptions.Add(sd);
                defaultView.Refresh();
            }
            catch (Exception e)
            {
                Utils.LogException(e);
            }
        }
        /// <summary>
        /// Runs on a worker thread. It replaces the model list, puts the no-filter entry first when
        /// there are models and publishes the list. After 300 ms it selects index 0 on the UI
        /// thread if nothing is selected, and index 0 maps to the no-filter entry in
        /// OnModelFilterChanged.
        /// </summary>
        private void PopulateModelsList()
        {
            Task.Run(() =>
            {
                try
                {
                    m_models.Clear();
                    m_models = CurrentConfiguration.GetModelList();
                    if (m_models.Count() > 0)
                    {
                        m_models.Insert(0, Configuration.Filter.NO_FILTER);
                    }

                    this.Models = m_models;
                    Thread.Sleep(300);
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (cmbModelFilter.SelectedIndex < 0 && cmbModelFilter.Items.Count > 0)
                        {
                            cmbModelFilter.SelectedIndex = 0;
                        }
                    }));
                }
                catch
                {
                    return;
                }
                finally
                {
                    this.RefreshUI();
                }
            });
        }

        /// <summary>
        /// Checks every visible device, unless the guard shows that this event came from a
        /// programmatic update of the check box.
        /// </summary>
        private void OnSelectVisibleChecked(object sender, RoutedEventArgs e)
        {
            if (GoDeepCheckingDevices)
            {
                try
                {
                    GoDeepCheckingDevices = false;
                    CurrentConfiguration.CheckVisible(true);
                }
                catch 
                {
                    return;
                }
                finally
                {
                    GoDeepCheckingDevices = true;
                    UpdateDeviceListView();
                }
            }
        }

        /// <summary>
        /// Unchecks every visible device, guarded in the same way as OnSelectVisibleChecked.
        /// </summary>
        private void OnSelectVisibleUnchecked(object sender, RoutedEventArgs e)
        {
            if (GoDeepCheckingDevices)
            {
                try
                {
                    GoDeepCheckingDevices = false;
                    CurrentConfiguration.CheckVisible(false);
                }
                catch
                {
                    return;
                }
                finally
                {
                    GoDeepCheckingDevices = true;
                    UpdateDeviceListView();
                }
            }
        }

        /// <summary>
        /// Used by the "select all" box and by StartPlantUpdate. If the guard is already off,
        /// because a bulk change is running or the box is being synced, the call does nothing.
        /// </summary>
        private void SelectAllDevices(bool on)
        {
            if (GoDeepCheckingDevices)
            {
                try
                {
                    GoDeepCheckingDevices = false;
                    CurrentConfiguration.CheckAll(on);
                }
                catch
                {
                    return;
                }
                finally
                {
                    GoDeepCheckingDevices = true;
                    UpdateDeviceListView();
                }
            }
        }

        private void OnSelectAllChecked(object sender, RoutedEventArgs e)
        {
            SelectAllDevices(true);
        }

        private void OnSelectAllUnchecked(object sender, RoutedEventArgs e)
        {
            SelectAllDevices(false);
        }
        #endregion

        #region BasePropertyChange
        /// <summary>
        /// The ordering column and direction kept here are read by SortDevicesListView and changed
        /// by the column-header click handler.
        /// </summary>
        public ProjectData GuiOptions
        {
            get => m_GuiOptions;
            set
            {
                m_GuiOptions = value;
                NotifyPropertyChanged("GuiOptions");
            }
        }
        #endregion

        #region PropertyChangedImplementation
        /// <summary>
        /// Singleton update manager (distributor) and check manager (validator), used throughout
        /// the window.
        /// </summary>
        public FWUpdateManager FupDistributor => FWUpdateManager.Instance;
        public FWCheckManager FupValidator => FWCheckManager.Instance;
        #endregion

        #region PropertyChangedImplementation
        /// <summary>
        /// The event is raised on whichever thread sets the property, including the supervisor and
        /// worker threads used above.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        #region DataReceivedFromPlant
        delegate void ProcessState();

        /// <summary>
        /// Callback from the receive worker. The payload bytes are decoded with Encoding.Default
        /// and passed to the distributor together with the sender's IP and MAC. Errors are logged
        /// and the message is dropped.
        /// </summary>
        void OnUpdateDataReceived(string senderIp, string senderMac, byte[] data)
        {
            try
            {
                string decoded = Encoding.Default.GetString(data);
                FupDistributor.OnDeviceMessage(senderIp, senderMac, decoded);
            }
            catch (Exception e)
            {
                Utils.LogException(e);
                return;
            }
        }
        #endregion

        #region ListView
        /// <summary>
        /// Keeps the log box scrolled to its newest text by moving the caret to the end on each
        /// change.
        /// </summary>
        private void LogWindow_TextChanged(object sender, TextChangedEventArgs e)
        {
            this.txtLogWindow.CaretIndex = txtLogWindow.Text.Length;
            this.txtLogWindow.ScrollToEnd();
        }

        /// <summary>
        /// Clicking a new column sorts it ascending. Clicking the current column switches between
        /// ascending and descending. For example, a second click on "Version" gives descending and
        /// a third gives ascending again. Padding headers are ignored.
        /// </summary>
        private void OnClickDeviceListColumnHeader(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource is GridViewColumnHeader headerClicked && headerClicked.Role != GridViewColumnHeaderRole.Padding)
            {
                if (headerClicked.Name != GuiOptions.OrderingColumn || GuiOptions.OrderingDirection == ListSortDirection.Descending)
                {
                    GuiOptions.OrderingDirection = ListSortDirection.Ascending;
                }
                else
                {
                    GuiOptions.OrderingDirection = ListSortDirection.Descending;
                }
                GuiOptions.OrderingColumn = headerClicked.Name;
                SortDevicesListView();
            }

        }
        #endregion

        #region FupManager
        /// <summary>
        /// Counts the checked devices per entry of Models and keeps only non-zero counts, in the
        /// Models order. Example: Models [no-filter, A, B] with three A devices checked gives {A:
        /// 3}.
        /// </summary>
        private Dictionary<string, int> GetSelectionMapByModel()
        {
            IEnumerable<DeviceDescriptor> checkedDevices = FupDistributor.SelectedDevices.ToList();
            Dictionary<string, int> sortedMap = new Dictionary<string, int>();

            foreach (var model in this.Models)
            {
                int ScenarioCount = checkedDevices.Count(d => d.Model.Equals(model));
                if (ScenarioCount > 0)
                {
                    sortedMap[model] = ScenarioCount;
                }
            }

            return sortedMap;
        }

        /// <summary>
        /// With retry, which comes from automation, it starts the next cycle if the distributor can
        /// update and stops automation otherwise. Without retry, it asks for confirmation with the
        /// per-model counts, then sets full polling, counter 1 and automation level 1 before
        /// starting.
        /// </summary>
        public void StartUpdateCommand(bool retry)
        {
            if (retry)
            {
                this.Dispatcher.InvokeAsync(() =>
                {
                    if (FupDistributor.CanUpdate)
                    {
                        // Pauses the UI thread for 200 ms before it counts and starts the retry.
                        Thread.Sleep(200);
                        RecycleCounter++;
                        Utils.LogV("AUTOMATION is ON: Starting Update Cycle " + RecycleCounter.ToString());
                        FupDistributor.StartUpdate();
                    }
                    else
                    {
                        StopAutomation(true);
                    }
                });
            }
            else
            {
                this.Dispatcher.InvokeAsync(() =>
                {
                    CustomMessageBox cmb = new CustomMessageBox(this, true);
                    if (cmb.ShowConfirmUpdate(GetSelectionMapByModel()) == MessageBoxResult.Yes && FupDistributor.CanUpdate)
                    {
                        CurrentConfiguration.SetPollingMode(ePollingMode.FULL);
                        RecycleCounter = 1;
                        AutomationLevel = 1;
                        Utils.LogV("AUTOMATION is ON: Starting Update Cycle " + RecycleCounter.ToString());
                        FupDistributor.StartUpdate();
                    }
                });
            }
        }

        /// <summary>
        /// Explains why a plant update cannot start, checking in this order: update files missing
        /// for some model, with a flag for whether any device still needs an update (bits 2 or 4);
        /// no device needs an update; the manager is not IDLE.
        /// </summary>
        private void OnPlantUpdateDisabled()
        {
            int deviceStatus = CurrentConfiguration.GetDeviceVersionStatus();
            bool FlexReady = CurrentConfiguration.CheckFupReadyForAllModels();

            if (!FlexReady)
            {
                CustomMessageBox cmb = new CustomMessageBox(this, true);
                cmb.ShowMissingFupAlert((deviceStatus & 6) != 0);
            }
            else if ((deviceStatus & 6) == 0)
            {
                CustomMessageBox cmb = new CustomMessageBox(this, true);
                cmb.ShowPlantAlreadyUpdated();
            }
            else if (FupDistributor.ManagerState != FWUpdateState.IDLE)
            {
                CustomMessageBox cmb = new CustomMessageBox(this, true);
                cmb.ShowClearWarningAlert();
            }
        }

        /// <summary>
        /// In ACTIVE_MODE a confirmed plant update checks every device, uses protected polling and
        /// sets automation level 2; if no update can start, it hands over control when that is
        /// allowed. In FULL_MODE it uses full polling and level 1. When FullPlantUpdate is false,
        /// the reason is shown. Other modes do nothing.
        /// </summary>
        public void StartPlantUpdate()
        {
            if (GuiMode == eGuiMode.ACTIVE_MODE)
            {
                if (FullPlantUpdate)
                {
                    this.Dispatcher.InvokeAsync(() =>
                    {
                        CustomMessageBox cmb = new CustomMessageBox(this, true);
                        if (cmb.ShowConfirmUpdate(null) == MessageBoxResult.Yes)
                        {
                            // Every device is checked before CanUpdate is read, so that check sees
                            // the full selection.
                            this.SelectAllDevices(true);
                            if (FupDistributor.CanUpdate)
                            {
                                CurrentConfiguration.SetPollingMode(ePollingMode.PROTECTED);
                                RecycleCounter = 1;
                                AutomationLevel = 2;
                                Utils.LogV("AUTOMATION is ON: Starting Update Cycle " + RecycleCounter.ToString());
                                FupDistributor.StartUpdate();
                            }
                            else if (this.CanReleaseControl)
                            {
                                ReleaseUpdateControl();
                            }
                        }
                    });
                }
                else
                {
                    Action DisableAction = OnPlantUpdateDisabled;
                    this.Dispatcher.InvokeAsync(DisableAction);
                }
            }
            else if (GuiMode == eGuiMode.FULL_MODE)
            {
                if (FullPlantUpdate)
                {
                    this.Dispatcher.InvokeAsync(() =>
                    {
                        CustomMessageBox cmb = new CustomMessageBox(this, true);
                        if (cmb.ShowConfirmUpdate(null) == MessageBoxResult.Yes)
                        {
                            this.SelectAllDevices(true);
                            if (FupDistributor.CanUpdate)
                            {
                                CurrentConfiguration.SetPollingMode(ePollingMode.FULL);
                                RecycleCounter = 1;
                                AutomationLevel = 1;
                                Utils.LogV("AUTOMATION is ON: Starting Update Cycle " + RecycleCounter.ToString());
                                FupDistributor.StartUpdate();
                            }
                        }
                    });
                }
                else
                {
                    Action DisableAction = OnPlantUpdateDisabled;
                    this.Dispatcher.InvokeAsync(DisableAction);
                }
            }
        }

        void OnButtonLocalUpdate(object sender, RoutedEventArgs e)
        {
            StartUpdateCommand(false);
        }

        /// <summary>
        /// Runs on the UI dispatcher and pauses it for 200 ms before asking the distributor to
        /// clear errors.
        /// </summary>
        public void ClearErrorsCommand()
        {
            this.Dispatcher.InvokeAsync(() =>
            {
                Thread.Sleep(200);
                FupDistributor.ClearErrors();
            });
        }

        void OnButtonClearErrors(object sender, RoutedEventArgs e)
        {
            ClearErrorsCommand();
        }

        /// <summary>
        /// Runs synchronously on the UI thread: it shows the per-model confirmation and applies the
        /// flex configuration only on Yes.
        /// </summary>
        public void SetFlexCommand()
        {
            this.Dispatcher.Invoke(() =>
            {
                CustomMessageBox cmb = new CustomMessageBox(this, true);
                if (cmb.ShowConfirmFlexOptions(GetSelectionMapByModel()) == MessageBoxResult.Yes)
                {
                    FupDistributor.SetFlexConf();
                }
            });
        }
        void OnButtonSetFlexConfig(object sender, RoutedEventArgs e)
        {
            SetFlexCommand();
        }
        #endregion

        #region ButtonHandling
        /// <summary>
        /// Closing is cancelled while an FTP or TFTP transfer is running. Otherwise any download is
        /// aborted and the servers are stopped. Detection, scanning and every assigned notification
        /// are shut off, then the handlers are detached and the distributor and interface are
        /// disposed. Exceptions are only logged, so the window still closes.
        /// </summary>
        private void OnWindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (FileTransfer.Agent.FtpTransferInProgress || FileTransfer.Agent.TftpTransferInProgress)
            {
                CustomMessageBox cmb = new CustomMessageBox(this, true);
                cmb.ShowFtpDownloadWarning();
                e.Cancel = true;
                return;
            }

            // The field is cleared before Abort, so OnMupDownloadFinished finds null and does
            // nothing.
            UFDownloader downloader = m_mupDownloader;
            if (downloader != null)
            {
                m_mupDownloader = null;
                downloader.Abort = true;
            }

            try
            {
                App.StopServers();

                FupDistributor.AutomaticRefresh = false;

                CurrentConfiguration.CheckAll(false);
                // Detection is aborted before ResetFupMode(true), which returns early while
                // detection is still marked as running and would then not release control.
                AbortFupModeDetection();
                Provisioning.FindDevices(ProvisioningService.eFindDeviceMode.STOP, null, null);
                SI.SetEnableNotification(SubscriptionKey01, false);
                SI.SetEnableNotification(SubscriptionKey02, false);
                SI.SetEnableNotification(SubscriptionKey03, false);
                SI.SetEnableNotification(SubscriptionKey04, false);
                SI.SetEnableNotification(SubscriptionKey06, false);

                AutomationLevel = 0;
                // The property handler is still attached at this point, so setting Working locks
                // all devices and turns automatic refresh off.
                Working = true;
                GuiOptions.PropertyChanged -= OnGuiOptionsChanged;
                ResetFupMode(true);
                RxWorker.ExitLoop = true;
                RxWorker.RxUpdateDataEvent -= OnUpdateDataReceived;
                // The receive loop is told to exit and the thread waits 300 ms before the
                // distributor's handlers are removed and it is disposed.
                Thread.Sleep(300);

                FupDistributor.PropertyChanged -= OnFupDistributorPropertyChanged;
                FupDistributor.CommandProgressEvent -= OnFupDistributorProgress;
                FupDistributor.Dispose();

                FupValidator.ImportResultEvent -= OnFupValidatorResult;
                FupValidator.ImportProgressEvent -= OnFupValidatorProgress;

                Provisioning.OnFindDevicesCompleted -= OnProvisioningCompleted;

                this.PropertyChanged -= OnMainWindowPropertyChanged;
                CurrentConfiguration.DeviceDataChanged -= OnDeviceDataChanged;

                NetworkChange.NetworkAddressChanged -= OnNetworkAvailabilityChanged;
                SI.Dispose();
            }
            catch (Exception error)
            {
                Utils.LogException(error);
            }
        }

        private void OnButtonClearLog(object sender, RoutedEventArgs e)
        {
            Logger.Clear();
        }

        /// <summary>
        /// Suggests a zip name stamped with the current time as yyyyMMddHHmmss, and the filter
        /// reuses its ".zip" extension. The log is exported only when the dialog returns true.
        /// </summary>
        private void OnButtonExportLog(object sender, RoutedEventArgs e)
        {
            string fname = "IpUpdaterLog_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".zip";
            string ext = Path.GetExtension(fname);
            SaveFileDialog saveFileDialog = new SaveFileDialog
            {
                Title = Application.Current.Resources["SaveLogDialog_Title"].ToString(),
                FileName = fname,
                Filter = "Log file|*" + ext
            };

            if (saveFileDialog.ShowDialog() == true)
            {
                string fullpath = saveFileDialog.FileName;
                Logger.Export(fullpath);
                Utils.LogN("Log exported to '" + fullpath + "'");
            }
        }

        /// <summary>
        /// Starts tracing into UPTK_Extension.log in the log folder. If that succeeds, it enables a
        /// fixed list of trace categories with 500 ms between commands. The option is saved only
        /// when it was off before, so the startup call doesn't rewrite it. Failures and exceptions
        /// both end in the "FAILED" log line.
        /// </summary>
        void ServiceCommand_EnableUptkLog()
        {
            try
            {
                string logFile = Path.Combine(App.LogFolder, "UPTK_Extension.log");
                // Start logging of IPS message
                if (StandardInterface.Send_SUB_IPSTRACE_INIT(5, 127, logFile))
                {
                    int clientId = 0;
                    Thread.Sleep(500);
                    StandardInterface.Send_SUB_IPSTRACE_ENABLE(clientId, "IPS_NET", 0);
                    Thread.Sleep(500);
                    StandardInterface.Send_SUB_IPSTRACE_ENABLE(clientId, "IPS", 0);
                    Thread.Sleep(500);
                    StandardInterface.Send_SUB_IPSTRACE_ENABLE(clientId, "IPS_NET_MCAST", 0);
                    Thread.Sleep(500);
                    StandardInterface.Send_SUB_IPSTRACE_ENABLE(clientId, "UPTK_HANDLER", 0);
                    Thread.Sleep(500);
                    StandardInterface.Send_SUB_IPSTRACE_ENABLE(clientId, "UPGRADER_SERVICE", 0);
                    Thread.Sleep(500);
                    StandardInterface.Send_SUB_IPSTRACE_ENABLE(clientId, "LEADER_ELECTION", 0);
                    Thread.Sleep(500);
                    StandardInterface.Send_SUB_IPSTRACE_ENABLE(clientId, "TCP_CONN_UTILS", 1);
                    if (!m_uptkLogOn)
                    {
                        m_uptkLogOn = true;
                        SaveUptkLogOption();
                    }
                    Utils.LogN("UptkLog = ON");
                    return;
                }

            }
            catch
            {
            }

            Utils.LogN("Enable UptkLog FAILED");
        }

        /// <summary>
        /// Sends the trace init with zero arguments to stop tracing, and saves the option only if
        /// it was on. As in the enable command, exceptions fall through to the failure log line.
        /// </summary>
        void ServiceCommand_DisableUptkLog()
        {
            try
            {
                string logFile = Path.Combine(App.LogFolder, "UPTK_Extension.log");
                // Stop logging of IPS message
                if (StandardInterface.Send_SUB_IPSTRACE_INIT(0, 0, logFile))
                {
                    if (m_uptkLogOn)
                    {
                        m_uptkLogOn = false;
                        SaveUptkLogOption();
                    }
                    Utils.LogN("UptkLog = OFF");
                    return;
                }
            }
            catch
            {
            }

            Utils.LogN("Disable UptkLog FAILED: ");
        }


        /// <summary>
        /// Length of the service password, published for binding whenever the password box changes.
        /// </summary>
        public int PasswordLen
        {
            get { return m_passwordLen; }
            set
            {
                m_passwordLen = value;
                NotifyPropertyChanged("PasswordLen");
            }
        }

        void onPasswordChanged(object sender, RoutedEventArgs e)
        {
            this.PasswordLen = this.m_PasswordBox.Password.Length;
        }

        /// <summary>
        /// The password box is cleared before the comparison. Each of five fixed codes starts one
        /// service action: enable, disable or report the trace log, or change the FTP port used at
        /// the next start-up. Any other input is ignored without a message.
        /// </summary>
        async void OnButtonServiceCommand(object sender, RoutedEventArgs e)
        {
            string currPass = this.m_PasswordBox.Password;
            this.m_PasswordBox.Password = string.Empty;

            if (currPass == "24111080")
            {
                await Task.Run(ServiceCommand_EnableUptkLog);
            }
            else if (currPass == "24111081")
            {
                await Task.Run(ServiceCommand_DisableUptkLog);
            }
            else if (currPass == "24111082")
            {
                string stateStr = m_uptkLogOn ? "ON" : "OFF";
                Utils.LogN("UPTK log state is " + stateStr);
            }
            else if (currPass == "24112101")
            {
                int port = FtpInformation.ChangeFtpPort(false, false);
                Utils.LogN("FTP server port: " + port.ToString() + " at next start-up");
            }
            else if (currPass == "24112100")
            {
                int port = FtpInformation.ChangeFtpPort(true, false);
                Utils.LogN("FTP server port: " + port.ToString() + " at next start-up");
            }
        }

        /// <summary>
        /// Rejects an empty path and refuses when import is not allowed in the current mode.
        /// Otherwise it drops the previous local file info, resets progress and starts the
        /// validator. Working stays true until OnFupValidatorResult clears it.
        /// </summary>
        private void ImportMupFile(String upgradeFile)
        {
            if (string.IsNullOrWhiteSpace(upgradeFile))
            {
                CustomMessageBox cmb = new CustomMessageBox(this, true);
                cmb.ShowInvalidMupFile();
                return;
            }

            if (!FupValidator.ImportAllowed)
            {
                CustomMessageBox cmb = new CustomMessageBox(this, true);
                cmb.ShowImportNotAllowed();
                return;
            }

            try
            {
                FupDistributor.SetLocalMupInfo(null);
                FupValidator.CloseFupInfo();

                FileProgress = 0;
                FupValidator.ImportMupFile(upgradeFile);
                FileOperationInfo = Application.Current.Resources["VK_SubState3"].ToString();
                Working = true;
            }
            catch (Exception e)
            {
                Utils.LogException(e);
            }
        }

        /// <summary>
        /// A single device check changes only the header boxes, and only when it isn't part of a
        /// guarded bulk change.
        /// </summary>
        private void OnDeviceChecked(object sender, RoutedEventArgs e)
        {
            if (GoDeepCheckingDevices)
            {
                UpdateSelectionCheckBoxState();
            }
        }

        public UInt32 FileProgress
        {
            get { return m_fileProgress; }
            set
            {
                m_fileProgress = value;
                NotifyPropertyChanged("FileProgress");
            }
        }

        public string FileOperationInfo
        {
            get => m_fileOperationInfo;
            set
            {
                m_fileOperationInfo = value;
                NotifyPropertyChanged("FileOperationInfo");
            }
        }

        /// <summary>
        /// Download progress is shown truncated to a whole percentage, for example 73.6 is shown as
        /// 73, and logged with one decimal.
        /// </summary>
        private void OnMupDownloadProgress(double globalProgress)
        {
            FileProgress = (uint)globalProgress;
            Utils.LogV("MUP Download = " + globalProgress.ToString("0.#") + "%");
        }

        /// <summary>
        /// Returns at once if no download is registered, which is the case after closing aborted
        /// it. On success it stores the downloaded entry in place of the matching UID, saves the
        /// history and imports the local file. On failure it clears Working and shows an error.
        /// </summary>
        void OnMupDownloadFinished(eUFResult result, UFInfo ufinfo)
        {
            UFDownloader downloader = m_mupDownloader;
            if (downloader == null)
            {
                return;
            }
            m_mupDownloader = null;

            FileProgress = 0;
            FileOperationInfo = string.Empty;

            this.Dispatcher.Invoke(() =>
            {
                try
                {
                    if (result == eUFResult.UF_SUCCESS)
                    {
                        int index = AllowedMups.FindIndex(x => x.UID == ufinfo.UID);
                        if (index >= 0)
                        {
                            AllowedMups[index] = ufinfo;
                        }
                        UFDownloader.SaveDownloadHistory("DownloadHistory.xml");
                        this.ImportMupFile(ufinfo.LocalPath);
                    }
                    else
                    {
                        this.Working = false;
                        CustomMessageBox cmb = new CustomMessageBox(this, true);
                        cmb.ShowMupDownloadFailed();
                    }
                }
                catch (Exception e)
                {
                    Utils.LogException(e);
                }
            });
        }

        /// <summary>
        /// The extensions depend on the leading x.y.z of the version filter. "3.2.7-beta" gives
        /// 3.2.7, which is below 3.3.0, so "*.xmup;*.mup"; "3.3.0" and above give "*.smup". With no
        /// parseable version, or a missing one that makes Regex.Match throw, all three extensions
        /// are allowed.
        /// </summary>
        private string GetValidMupExtensions()
        {
            string exts = "*.smup;*.xmup;*.mup";
            try
            {
                const string regexp = @"^\d+\.\d+\.\d+";
                string ver = Regex.Match(App.STARTUP_PARAM.MupVersion, regexp).Value;
                System.Version targetVersion;
                if (System.Version.TryParse(ver, out targetVersion))
                {
                    exts = targetVersion < System.Version.Parse("3.3.0") ? "*.xmup;*.mup" : "*.smup";
                }
            }
            catch
            {
            }

            return exts;
        }

        /// <summary>
        /// Skipped while a shutdown is pending. A confirmed dialog with a cloud entry starts a
        /// download into the chosen local path and records the downloader, and completion continues
        /// in OnMupDownloadFinished. Without a cloud entry the local file is imported directly.
        /// Exceptions are ignored.
        /// </summary>
        private void SelectUpdateFileForImport()
        {
            if (CustomMessageBox.PendingShutdown)
            {
                return;
            }

            try
            {
                UFImportWnd cmb = new UFImportWnd(AllowedMups);
                cmb.Owner = this;
                cmb.ValidExtensions = GetValidMupExtensions();

                if (cmb.ShowDialog() == true)
                {
                    string lfile = cmb.LocalFile;
                    if (cmb.CloudFile != null)
                    {
                        m_mupDownloader = new UFDownloader();
                        this.FileProgress = 0;
                        this.FileOperationInfo = Application.Current.Resources["VK_SubState2"].ToString();
                        PhaseProgressNotifier progNotifier = new PhaseProgressNotifier(0, 100);
                        progNotifier.GlobalProgress += OnMupDownloadProgress;
                        Working = true;
                        m_mupDownloader.DownloadFile(cmb.CloudFile, lfile, progNotifier, OnMupDownloadFinished);
                    }
                    else
                    {
                        this.ImportMupFile(lfile);
                    }
                }
            }
            catch { }
        }
        private void OnButtonOpenMup(object sender, RoutedEventArgs e)
        {
            SelectUpdateFileForImport();
        }

        private void OnButtonMupDetails(object sender, RoutedEventArgs e)
        {
            FupValidator.ShowFupInfo(this);
        }

        /// <summary>
        /// Creates the command-info window once, owned by this window, and shows it again on later
        /// calls until it is closed.
        /// </summary>
        private void ShowCommandInfoPopup()
        {
            try
            {
                if (m_CmdInfoWindow == null)
                {
                    m_CmdInfoWindow = new CmdInfoWindow();
                    m_CmdInfoWindow.Owner = this;
                    m_CmdInfoWindow.Closed += OnCmdInfoWindowClosed;
                }
                m_CmdInfoWindow.Show();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Collects every device type that provisioning does not ban, leaves out
        /// UPGRADER_TCP_TRANSFER and sorts the rest by name.
        /// </summary>
        private List<McastDevType> GetHandledDevTypes()
        {
            List<McastDevType> devtypes = new List<McastDevType>();
            foreach (McastDevType item in Enum.GetValues(typeof(McastDevType)))
            {
                if (!Provisioning.IsBannedDeviceType(item) && item != McastDevType.UPGRADER_TCP_TRANSFER)
                {
                    devtypes.Add(item); ;
                }
            }
            return devtypes.OrderBy(x => x.ToString()).ToList();
        }

        /// <summary>
        /// Detaches the handler and forgets the window, so the next popup creates a new one.
        /// </summary>
        private void OnCmdInfoWindowClosed(object sender, EventArgs e)
        {
            if (m_CmdInfoWindow != null)
            {
                m_CmdInfoWindow.Closed -= OnCmdInfoWindowClosed;
                m_CmdInfoWindow = null;
            }
        }

        /// <summary>
        /// Index 0 removes the filter, a higher index filters by the selected model and -1 keeps
        /// the current filter. The list, the model list and the expanders are refreshed in every
        /// case.
        /// </summary>
        private void OnModelFilterChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ComboBox combo = sender as ComboBox;
                if (combo.SelectedIndex == 0)
                {
                    CurrentConfiguration.SetFilter(Configuration.Filter.NO_FILTER);
                }
                else if (combo.SelectedIndex > 0)
                {
                    string modelFilter = combo.SelectedItem as string;
                    CurrentConfiguration.SetFilter(modelFilter);
                }
                UpdateDeviceListView();
                PopulateModelsList();
                UpdateExpanderState();
            }
            catch (Exception error)
            {
                Utils.LogException(error);
            }
        }

        /// <summary>
        /// Unchecks visible devices that are already updated, using the same guard-and-refresh
        /// pattern as the other bulk actions.
        /// </summary>
        private void OnMenuItemExcludeUpdatedDevices(object sender, RoutedEventArgs e)
        {
            try
            {
                GoDeepCheckingDevices = false;
                CurrentConfiguration.UncheckVisibleUpdated();
            }
            catch 
            {
                return;
            }
            finally
            {
                GoDeepCheckingDevices = true;
                UpdateDeviceListView();
            }
        }


        /// <summary>
        /// Unchecks visible devices that are not alive, with the same guard-and-refresh pattern.
        /// </summary>
        private void OnMenuItemExcludeDeadDevices(object sender, RoutedEventArgs e)
        {
            try
            {
                GoDeepCheckingDevices = false;
                CurrentConfiguration.UncheckVisibleNotAlive();
            }
            catch
            {
                return;
            }
            finally
            {
                GoDeepCheckingDevices = true;
                UpdateDeviceListView();
            }
        }

        /// <summary>
        /// Can only be set inside this class. Each assignment, including one to the same value,
        /// raises the notification that OnMainWindowPropertyChanged acts on.
        /// </summary>
        public eGuiMode GuiMode
        {
            get { return m_GuiMode; }
            private set
            {
                m_GuiMode = value;
                NotifyPropertyChanged("GuiMode");
            }
        }


        volatile eGuiMode m_GuiMode = eGuiMode.UNDEFINED_MODE;
        volatile eGuiMode m_oldGuiMode = eGuiMode.FULL_MODE;

        volatile bool m_newDevices = false;
        /// <summary>
        /// Set when the map reports an unknown MAC and cleared when a scan completes.
        /// </summary>
        public bool NewDevicesAvailable
        {
            get { return m_newDevices; }
            private set
            {
                m_newDevices = value;
                NotifyPropertyChanged("NewDevicesAvailable");
            }
        }

        void OnGuiOptionsChanged(object sender, PropertyChangedEventArgs arg)
        {
        }

        /// <summary>
        /// Provisioning singleton that runs the scans, filters descriptors and owns the multicast
        /// map.
        /// </summary>
        ProvisioningService Provisioning => ProvisioningService.Instance;
        /// <summary>
        /// Applies each GuiMode. DISABLED_MODE marks the capture inactive. PASSIVE_MODE marks it
        /// passive, listens for remote file info and device status, and asks for the file info.
        /// ACTIVE_MODE and FULL_MODE mark it active, allow import and poll fully. DISABLED_MODE and
        /// PASSIVE_MODE forbid import and turn polling off. UNDEFINED_MODE changes nothing.
        /// </summary>
        void OnMainWindowPropertyChanged(object sender, PropertyChangedEventArgs arg)
        {
            string propName = arg.PropertyName;

            if (propName == "GuiMode")
            {
                switch (GuiMode)
                {
                    case eGuiMode.UNDEFINED_MODE:
                    default:
                        return;

                    case eGuiMode.DISABLED_MODE:
                        Utils.LogN("GuiMode = DISABLED");
                        FupDistributor.FupCapInactive(App.STARTUP_PARAM.MacInterface);
                        SI.SetEnableNotification(this.SubscriptionKey03, false);
                        SI.SetEnableNotification(this.SubscriptionKey04, false);

                        FupValidator.ImportAllowed = false;
                        CurrentConfiguration.SetPollingMode(ePollingMode.OFF);
                        return;

                    case eGuiMode.PASSIVE_MODE:
                        Utils.LogN("GuiMode = PASSIVE");
                        FupDistributor.FupCapPassive(App.STARTUP_PARAM.MacInterface);
                        SI.SetEnableNotification(this.SubscriptionKey03, true);
                        SI.SetEnableNotification(this.SubscriptionKey04, true);

                        FupValidator.ImportAllowed = false;
                        CurrentConfiguration.SetPollingMode(ePollingMode.OFF);
                        AskMupInfo();
                        return;

                    case eGuiMode.ACTIVE_MODE:
                        Utils.LogN("GuiMode = ACTIVE");
                        SI.SetEnableNotification(this.SubscriptionKey03, false);
                        SI.SetEnableNotification(this.SubscriptionKey04, false);

                        FupDistributor.FupCapActive(App.STARTUP_PARAM.MacInterface);

                        FupValidator.ImportAllowed = true;
                        CurrentConfiguration.SetPollingMode(ePollingMode.FULL);
                        return;

                    case eGuiMode.FULL_MODE:
                        Utils.LogN("GuiMode = FULL");
                        SI.SetEnableNotification(this.SubscriptionKey03, false);
                        SI.SetEnableNotification(this.SubscriptionKey04, false);

                        FupDistributor.FupCapActive(App.STARTUP_PARAM.MacInterface);

                        FupValidator.ImportAllowed = true;
                        CurrentConfiguration.SetPollingMode(ePollingMode.FULL);
                        return;
                }
            }
            else if (propName == "Working")
            {
                // While Working is true the devices are locked and automatic refresh is off; both
                // switch back when it clears.
                CurrentConfiguration.LockAll(this.Working);
                FupDistributor.AutomaticRefresh = !this.Working;
                SetCanReleaseControl();
                UpdateExpanderState();
            }
        }

        /// <summary>
        /// A change to Version, Owner or Checked recomputes the control flags and the distributor's
        /// command availability; a Version change is also logged on the device. An IpAddr change is
        /// logged and checked again against the local subnet when an interface is known.
        /// </summary>
        void OnDeviceDataChanged(object sender, PropertyChangedEventArgs arg)
        {
            string propName = arg.PropertyName;
            DeviceDescriptor device = sender as DeviceDescriptor;

            if (device != null)
            {
                if (propName.Equals("Version"))
                {
                    device.WriteLog("Property <Version> updated: " + device.Version, Log.eVerbosity.V_INFO);
                    SetCanReleaseControl();
                    FupDistributor.SetCanExeCommands();
                }
                else if (propName.Equals("Owner") || propName.Equals("Checked"))
                {
                    SetCanReleaseControl();
                    FupDistributor.SetCanExeCommands();
                }
                else if (propName.Equals("IpAddr"))
                {
                    device.WriteLog("Property <IpAddr> updated: " + device.IpAddr, Log.eVerbosity.V_INFO);

                    if (device != null && ActiveNetInfo != null)
                    {
                        string networkIP = Utils.GetNetworkAddress(ActiveNetInfo?.IpAddress, ActiveNetInfo?.SubnetMask).ToString();
                        IPAddress subnetMask = ActiveNetInfo.SubnetMask;
                        device.CheckSubnetIP(networkIP, subnetMask);
                    }
                }
            }
        }

        /// <summary>
        /// nonBusy is fixed to true, so both expanders are enabled exactly when the configuration
        /// is initialized.
        /// </summary>
        private void UpdateExpanderState()
        {
            bool nonBusy = true;
            bool initialized = CurrentConfiguration.Initialized;

            ExpanderDevicesEnabled = nonBusy && initialized;
            ExpanderCommandsEnabled = nonBusy && initialized;
        }

        /// <summary>
        /// Synchronously runs an empty action at ContextIdle priority, so work queued at higher
        /// priorities, such as layout and rendering, is processed before this returns.
        /// </summary>
        private void RefreshUI()
        {
            this.Dispatcher.Invoke(new Action(() => { }), DispatcherPriority.ContextIdle, null);
        }
        #endregion

        #region Windows Event Handler
        /// <summary>
        /// Resizes the areas for the new layout and hides the command-info popup, since the
        /// commands are visible again.
        /// </summary>
        private void OnExpCommandsExpanded(object sender, RoutedEventArgs e)
        {
            AdaptExpanderHeight(m_wndClientSize.Height);
            m_CmdInfoWindow?.Hide();
        }

        /// <summary>
        /// Resizes the areas and, while a command is running, shows the info popup in place of the
        /// collapsed commands.
        /// </summary>
        private void OnExpCommandsCollapsed(object sender, RoutedEventArgs e)
        {
            AdaptExpanderHeight(m_wndClientSize.Height);
            if (FupDistributor.CommandRunning)
            {
                this.ShowCommandInfoPopup();
            }
        }

        private void OnExpDevicesExpanded(object sender, RoutedEventArgs e)
        {
            AdaptExpanderHeight(m_wndClientSize.Height);
        }

        private void OnExpDevicesCollapsed(object sender, RoutedEventArgs e)
        {
            AdaptExpanderHeight(m_wndClientSize.Height);
        }

        /// <summary>
        /// Divides the height left after the headers and a fixed 76 between the expanded areas in
        /// proportion to their MaxHeight, each on top of its MinHeight. Example: 800 high with
        /// 34-high headers leaves 656. With MinHeights 100 and 200 it becomes 356, and with
        /// MaxHeights 300 and 900 the heights are 300/1200·356+100 = 189 and 900/1200·356+200 =
        /// 467. An area keeps its height when it is collapsed or has no MinHeight.
        /// </summary>
        private void AdaptExpanderHeight(double windowHeight)
        {
            FrameworkElement expCommandsHeader = expCommands.Template.FindName("HeaderSite", expCommands) as FrameworkElement;
            FrameworkElement expDevicesHeader = expDevices.Template.FindName("HeaderSite", expDevices) as FrameworkElement;

            // When a template header can't be found, 34 is used as its height.
            double expCommandsHeaderHeight = expCommandsHeader != null ? expCommandsHeader.ActualHeight : 34;
            double expDevicesHeaderHeight = expDevicesHeader != null ? expDevicesHeader.ActualHeight : 34;

            double residual = windowHeight - 76 - expCommandsHeaderHeight - expDevicesHeaderHeight;

            double totalHeight = 0;
            double[] numerators = new double[] { 0, 0 };
            double[] offsets = new double[] { 0, 0 };
            double[] outputs = new double[] { 0, 0 };

            if (expCommands.IsExpanded)
            {
                numerators[0] = this.expCommandsCltArea.MaxHeight;
                offsets[0] = this.expCommandsCltArea.MinHeight;

                residual -= offsets[0];
                totalHeight += numerators[0];
            }

            if (expDevices.IsExpanded)
            {
                numerators[1] = this.expDevicesCltArea.MaxHeight;
                offsets[1] = this.expDevicesCltArea.MinHeight;

                residual -= offsets[1];
                totalHeight += numerators[1];
            }

            if (totalHeight > 0)
            {
                for (int idx = 0; idx < numerators.Length; idx++)
                {
                    if (offsets[idx] > 0)
                    {
                        double perc = (double)(numerators[idx] / totalHeight);
                        outputs[idx] = perc * residual + offsets[idx];
                    }
                }
            }

            if (outputs[0] > 0)
            {
                Console.WriteLine("New height for Command Expander = {0}", outputs[0]);
                this.expCommandsCltArea.Height = outputs[0];
            }
            if (outputs[1] > 0)
            {
                Console.WriteLine("New height for Device Expander = {0}", outputs[1]);
                this.expDevicesCltArea.Height = outputs[1];
            }
            Console.WriteLine("AdaptExpanderHeight");
        }


        /// <summary>
        /// Reads the client height with GetClientRect and falls back to the event's new height if
        /// the call fails. The areas are resized only when the height has changed, and the size is
        /// recorded for the expander handlers.
        /// </summary>
        private void OnWindowResize(object sender, SizeChangedEventArgs e)
        {
            double clientHeight;
            if (NativeMethods.GetClientRect(new WindowInteropHelper(this).Handle, out NativeMethods.RECT rect))
            {
                clientHeight = rect.bottom - rect.top;
            }
            else
            {
                clientHeight = e.NewSize.Height;
            }

            if (m_wndClientSize.Height != clientHeight)
            {
                AdaptExpanderHeight(clientHeight);
            }

            m_wndClientSize.Height = clientHeight;
            m_wndClientSize.Width = rect.right - rect.left;
        }

        /// <summary>
        /// Turns the distributor's automatic refresh on from the context menu.
        /// </summary>
        private void OnMenuItemAutomaticPollingOn(object sender, RoutedEventArgs e)
        {
            if (FupDistributor != null)
            {
                FupDistributor.AutomaticRefresh = true;
            }
        }

        /// <summary>
        /// Turns the distributor's automatic refresh off from the context menu.
        /// </summary>
        private void OnMenuItemAutomaticPollingOff(object sender, RoutedEventArgs e)
        {
            if (FupDistributor != null)
            {
                FupDistributor.AutomaticRefresh = false;
            }
        }

        /// <summary>
        /// Takes the device from the button's DataContext. On a new thread it sends a silent
        /// reboot, waits 200 ms and sends an upgrade reboot. Only a successful second send is
        /// reported to the device.
        /// </summary>
        private void OnButtonReboot(object sender, RoutedEventArgs e)
        {
            var feButton = sender as FrameworkElement;
            DeviceDescriptor device = feButton.DataContext as DeviceDescriptor;

            Thread thread = new Thread(() =>
            {
                device.sendReboot(App.STARTUP_PARAM.MacInterface, DeviceDescriptor.eRebootMode.TRAME_REBOOT_SILENT, 1);
                Thread.Sleep(200);
                if (device.sendReboot(App.STARTUP_PARAM.MacInterface, DeviceDescriptor.eRebootMode.UPGRADE_REBOOT, 1))
                {
                    device.OnRebootCmdResult(true);
                }
            });

            thread.Start();
        }

        /// <summary>
        /// Marks the window busy, releases control and then waits up to 120 seconds for the server
        /// to report PASSIVE_MODE.
        /// </summary>
        private void ReleaseUpdateControl()
        {
            Working = true;
            ResetFupMode(true);
            StartFupModeSwitch(eGuiMode.PASSIVE_MODE, TimeSpan.FromSeconds(120));
        }

        private void OnButtonFullUpdate(object sender, RoutedEventArgs e)
        {
            StartPlantUpdate();
        }

        /// <summary>
        /// Resets the level and the counter only when automation is on, so a second call logs
        /// nothing. Full polling is restored only when asked, which the stop button does not do.
        /// </summary>
        public void StopAutomation(bool restoreFullPolling = false)
        {
            if (AutomationLevel > 0)
            {
                Utils.LogV("AUTOMATION switched OFF");
                RecycleCounter = 0;
                AutomationLevel = 0;
            }

            if (restoreFullPolling)
            {
                CurrentConfiguration.SetPollingMode(ePollingMode.FULL);
            }
        }

        /// <summary>
        /// Stops automation after confirmation, without changing the polling mode.
        /// </summary>
        private void OnButtonStopAutomation(object sender, RoutedEventArgs e)
        {
            CustomMessageBox cmb = new CustomMessageBox(this, true);
            if (cmb.ShowConfirmStopAutomation() == MessageBoxResult.Yes)
            {
                StopAutomation();
            }
        }

        /// <summary>
        /// Marks the right-button press on an item as handled, so the item does not process it.
        /// </summary>
        private void OnListViewItemPreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// The device context menu is suppressed while busy or when there are no devices.
        /// </summary>
        private void OnDevicesListContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            if (this.Working || CurrentConfiguration.DeviceCount == 0)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Keeps a minimum column width: 50 for DevType, 160 for Version and 100 for every other
        /// column. A column made narrower is set back to that width.
        /// </summary>
        private void GridViewColumnHeader_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            GridViewColumnHeader header = sender as GridViewColumnHeader;
            double defMinWidth = 100;
            switch (header?.Name)
            {
                case "DevType":
                    defMinWidth = 50;
                    break;

                case "Version":
                    defMinWidth = 160;
                    break;

                default:
                    break;
            }
            GridViewColumn gv = header?.Column;
            if (gv != null)
            {
                if (e.NewSize.Width < defMinWidth)
                {
                    gv.Width = defMinWidth;
                }
            }
        }
        #endregion
    }
}
