/*
 * Acts as the single shared gateway between the application and the UPTK_Extension_Wrapper layer
 * for one selected network interface. It starts server discovery, remote-system connection,
 * offline mode or provisioning, and reports the outcome through events. Incoming
 * standard-interface messages arrive in onReceiveStdIntData and are republished by component name
 * to a subscriber. They reach m_StdInt_NewSubscriberMessage only for topics the start methods
 * subscribe to, and only while ModeProvFromNotify is true. Enumeration results and map-change
 * notifications feed updateDataListInternal, which rebuilds the per-MAC device list and statistics
 * under _lockThis. The query and import helpers read copies of that descriptor list, so
 * SelectedInterface must be set and a start method called first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UPTK_Extension;
using Microsoft.Win32;
using UtilityClass;
using System.Timers;
using System.Windows.Forms;
using System.Threading;
using System.IO;
using System.Runtime.CompilerServices;
using USharpShared;
using System.Xml.XPath;

namespace FensaRa.Uptk
{
    /// <summary>
    /// Built only through Instance, since the constructor is private. The one instance per process
    /// owns the descriptor list, device statistics, subscriber and deletion timer. Dispose releases
    /// only the subscriber and leaves the instance reachable.
    /// </summary>
    public class UPTKManager : IDisposable
    {
        /// <summary>
        /// Created lazily by Instance and null until the first access.
        /// </summary>
        static UPTKManager _instance = null;
        /// <summary>
        /// Guards construction only; descriptor and device data use _lockThis instead.
        /// </summary>
        static readonly object _ctorlock = new object();
        /// <summary>
        /// Static and shared by initialize and AreUPTKPortsInUse, so translations load once per
        /// process whichever runs first. This includes the static port check running before any
        /// instance exists.
        /// </summary>
        static bool _resourcesLoaded = false;

        /// <summary>
        /// Guards _DescriptorList, capabilities_columns and the DevicesObject list and counters.
        /// GetLocalDeviceDesciptor uses a different lock, the instance itself, through
        /// MethodImplOptions.Synchronized.
        /// </summary>
        object _lockThis = new object();

        /// <summary>
        /// Drives the repeated remote reset started by startDeletingConfiguration.
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, and with AutoReset at its
        /// default it keeps firing until stopDeletingConfiguration disables it.
        /// </summary>
        private System.Timers.Timer m_TmrDeleting = new System.Timers.Timer();
        /// <summary>
        /// Interval in milliseconds between reset attempts while deletion is active.
        /// </summary>
        private const int TIMER_DELETE_CONFIGURATION = 3000;
        private const int ENUM_DEVICES_BUFFER_SIZE = 30270000;

        //----------------------------------------------------------------------------
        // variabili pubbliche per gestire tutto quello che NON riguarda WINDOWS FORM
        //----------------------------------------------------------------------------
        public const int MAX_CAPABILITES_COLUMNS = 10;      // Massimo numero di colonne capabilities da mostrare
        /// <summary>
        /// Passed to GetRemoteConfiguration as its timeout value in importRemoteConfiguration.
        /// </summary>
        public const int IMPORT_CONFIGURATION_TIMEOUT_MILLIS = 20000; 
        /// <summary>
        /// Collects duplicate and invalid address and topologic findings. It is reset at each
        /// non-empty descriptor pass and read through ProblemsCount and ProblemsList.
        /// </summary>
        Problems _problems = new Problems();

        /// <summary>
        /// Receives the messages _StdIntPublisher republishes for the topics subscribed in the
        /// start methods, and forwards them to m_StdInt_NewSubscriberMessage.
        /// </summary>
        private PubSubSubscriber_StdInt _StdIntSubscriber;
        /// <summary>
        /// Kept in a field so the callback delegate handed to InitStandardInterface stays
        /// referenced for as long as the manager lives, not only for the duration of the call.
        /// </summary>
        private UPTK_Extension.UPTK_Extension_Wrapper.pfnStdIntReceiveData pstdIntCallBack;
        private InterfaceDefinition _SelectedInterface;
        private bool m_DeletingConfiguration;
        /// <summary>
        /// Cached descriptors from the last enumeration or notification. updateDataListInternal may
        /// replace this reference, so readers go through GetDescriptorListCopy rather than holding
        /// it.
        /// </summary>
        private List<UPTK_Extension.UPTK_Extension_Wrapper.descriptor> _DescriptorList;
        private PubSubPublisher<UPTK_Extension.UPTK_Extension_Wrapper.IPSStandardMessage> _StdIntPublisher;
        /// <summary>
        /// Counts MACs first added to the device list since the last provisioning start. It is not
        /// reduced when devices disappear or lists are cleared.
        /// </summary>
        private int _numDevicesDiscovered;
        /// <summary>
        /// Set by the start methods and cleared only by a successful UPTKShutDown.
        /// startServerDetection and connectToRemoteSystem do nothing while it is set.
        /// </summary>
        private bool _UPTKInit;
        /// <summary>
        /// When true, descriptor updates from enumeration run on the thread pool, and map-change
        /// notifications trigger a full statistics rebuild.
        /// </summary>
        public bool _NewBindMode;

        /// <summary>
        /// Holds findings keyed by the duplicated value. Count adds the sizes of the three finding
        /// collections, so a duplicated IP shared by three MACs counts once.
        /// </summary>
        private class Problems
        {
            public int Count
            {
                get 
                {
                    return  _lstProbDupIp.Count +
                            _lstProbDupTopo.Count +
                            _lstProbInvTopo.Count;
                }
            }

            public void Reset()
            {
                // Clears the per-value maps together with the findings, so no entry from a
                // previous descriptor pass survives into the next one.
                _tmpLstIp.Clear();
                _tmpLstTopo.Clear();
                _lstProbDupIp.Clear();
                _lstProbDupTopo.Clear();
                _lstProbInvTopo.Clear();
            }

            /// <summary>
            /// Builds one text block per finding: a header naming the duplicated value, then one
            /// CRLF-separated line per involved MAC. For example, an IP shared by M1 and M2 gives
            /// "Duplicated Ip:X" followed by M1 and M2 on their own lines.
            /// </summary>
            public List<string> getProblemsList() {
                List<string> probs = new List<string>();

                foreach (KeyValuePair<string, List<ElmProbDupIp>> kvp in _lstProbDupIp) {
                    string sTmp = String.Format("Duplicated Ip:{0}", kvp.Key);
                    foreach (ElmProbDupIp v in kvp.Value) {
                        sTmp += String.Format("\r\n{0}", v.ToString());
                    }
                    probs.Add(sTmp);
                }
                foreach (KeyValuePair<string, List<ElmProbDupTopo>> kvp in _lstProbDupTopo) {
                    string sTmp = String.Format("Duplicated Topologic:{0}", kvp.Key);
                    foreach (ElmProbDupTopo v in kvp.Value) {
                        sTmp += String.Format("\r\n{0}", v.ToString());
                    }
                    probs.Add(sTmp);
                }
                foreach (ElmProbInvTopo v in _lstProbInvTopo) {
                    // Invalid topologic entries become single-line items that start with a CRLF.
                    // The duplicate blocks instead start with their header.
                    string sTmp = String.Format("\r\nInvalid Topologic:{0} Mac:{1}", v.Topo, v.Mac);
                    probs.Add(sTmp);
                }
                return probs;
            }

            // data structures
            //  Ip           -> Mac
            public Dictionary<string, string> _tmpLstIp = new Dictionary<string, string>();
            //  topologic    -> Mac
            public Dictionary<string, string> _tmpLstTopo = new Dictionary<string, string>();

            // Problems lists
            public Dictionary<string, List<ElmProbDupIp>> _lstProbDupIp = new Dictionary<string, List<ElmProbDupIp>>();
            public Dictionary<string, List<ElmProbDupTopo>> _lstProbDupTopo = new Dictionary<string, List<ElmProbDupTopo>>();
            public List<ElmProbInvTopo> _lstProbInvTopo = new List<ElmProbInvTopo>();
        }

        /// <summary>
        /// Finding element for a duplicated IP. ToString yields only the MAC, because
        /// getProblemsList already puts the IP in the block header.
        /// </summary>
        public class ElmProbDupIp
        {
            public string Ip;
            public string Mac;
            public ElmProbDupIp(string ip, string mac)
            {
                Ip = ip;
                Mac = mac;
            }
            public override string ToString()
            {
                return String.Format("{0}", Mac);
            }
        }

        /// <summary>
        /// Finding element for a duplicated topologic code. Like the IP element, it prints only its
        /// MAC under the header built by getProblemsList.
        /// </summary>
        public class ElmProbDupTopo
        {
            public string Topo;
            public string Mac;
            public ElmProbDupTopo(string topo, string mac)
            {
                Topo = topo;
                Mac = mac;
            }
            public override string ToString()
            {
                return String.Format("{0}", Mac);
            }
        }
        /// <summary>
        /// Element for an invalid topologic code. getProblemsList reads Topo and Mac directly
        /// instead of calling ToString.
        /// </summary>
        public class ElmProbInvTopo
        {
            public string Topo;
            public string Mac;
            public ElmProbInvTopo(string topo, string mac)
            {
                Topo = topo;
                Mac = mac;
            }
            public override string ToString()
            {
                return String.Format("{0}", Mac);
            }
        }
        /// <summary>
        /// Holds the per-MAC device list, the type and model counts, and the config comparison
        /// counters that updateDataListInternal rebuilds. Callers get the same object through
        /// ObjDevices, not a copy.
        /// </summary>
        DevicesObject _ObjDevices = new DevicesObject();

        public delegate void UPTKManagerLogEventHandler(object sender, string msgtolog, bool newline);
        /// <summary>
        /// Payload of ServerDiscoveryDone, built in OnServerDiscoveryDone from the fields parsed
        /// out of an EndOfDiscovery notification.
        /// </summary>
        public class ServerDiscoveryEventArgs : EventArgs
        {
            public UPTKManager.UPTKServerStatus Data { get; set; }
            public string serverMAC { get; set; }
            public string serverIP { get; set; }
            public bool isSystemLocked { get; set;  }
            public ServerDiscoveryEventArgs(UPTKManager.UPTKServerStatus data, string serverMACAddr, string serverIPAddr, bool isLocked)
            {
                Data = data;
                isSystemLocked = isLocked;
                serverMAC = serverMACAddr;
                serverIP = serverIPAddr;
                
            }

        }

        private List<int> capabilities_columns = new List<int>();              // Lista dei capabilities bit da mostrare su Columns
        /// <summary>
        /// The getter returns a copy so callers can iterate without holding the lock. The setter
        /// clears and then refills the same list, so a null value throws from AddRange after the
        /// old columns are already gone.
        /// </summary>
        public List<int> CapabilitiesColumns 
        {
            get
            {
                lock(_lockThis)
                {
                    return new List<int>(capabilities_columns);
                }
            }
            set
            {
                lock(_lockThis)
                {
                    capabilities_columns.Clear();
                    capabilities_columns.AddRange(value);
                }
            }
        }

        public DateTime Epoch { get { return _Epoch; } }
        /// <summary>
        /// Asks the wrapper on every access rather than returning the _ConfigTimeStamp field cached
        /// during updateDataListInternal.
        /// </summary>
        public long ConfigTimeStamp {
            get {
                return UPTK_Extension_Wrapper.GetConfigTimeStamp();

            }
        }

        private List<string> _LocalIpList;
        /// <summary>
        /// Filled in initialize and replaced by refreshLocalInterfacesList. The getter hands out
        /// the list itself, not a copy.
        /// </summary>
        public List<string> LocalIpList { get { return _LocalIpList; } }

        private bool _modeProvFromNotify = false;
        /// <summary>
        /// While false, m_StdInt_NewSubscriberMessage ignores every message, so no discovery,
        /// remote-connection or map-change events are raised.
        /// </summary>
        public bool ModeProvFromNotify
        {
            get
            {
                return _modeProvFromNotify;
            }
            set { _modeProvFromNotify = value; }
        }

        public int ProblemsCount
        {
            get
            {
                return _problems.Count;
            }
        }

        /// <summary>
        /// Builds a fresh list of formatted strings on each read.
        /// </summary>
        public List<string> ProblemsList
        {
            get
            {
                return _problems.getProblemsList();
            }
        }

        /// <summary>
        /// The setter stores the caller's list itself, so later changes the caller makes to that
        /// list show through the property.
        /// </summary>
        public List<int> BlackListTypesConfiguration
        {
            get
            {
                return _BlackListTypesConfiguration;
            }
            set
            {
                _BlackListTypesConfiguration = value;
            }
        }

        public List<int> BlackListTypesSecurity
        {
            get
            {
                return _BlackListTypesSecurity;
            }
            set
            {
                _BlackListTypesSecurity = value;
            }
        }

        public PubSubPublisher<UPTK_Extension.UPTK_Extension_Wrapper.IPSStandardMessage> StdIntPublisher
        {
            get
            {
                return _StdIntPublisher;
            }
        }

        /// <summary>
        /// Values arrive as integers in EndOfDiscovery notifications and are cast without a range
        /// check. An integer outside these members yields an unnamed enum value.
        /// </summary>
        public enum UPTKServerStatus
        {
            SERVERLESS = 0,
            IS_SERVER = 1,
            WITH_SERVER = 2,
            DISCOVERING = 3,
            OFFLINE = 4,
            LEGACY = 5,
            UNKNOWN = 6
        }

        /// <summary>
        /// Unix epoch in UTC, the base to which getConfigTimeStampAsDateTime adds the configuration
        /// timestamp as seconds.
        /// </summary>
        private readonly DateTime _Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Read once at construction and overwritten on each updateDataListInternal pass. The
        /// consistency counters are only computed while it is greater than 0.
        /// </summary>
        private long _ConfigTimeStamp = UPTK_Extension.UPTK_Extension_Wrapper.GetConfigTimeStamp();
        private List<int> _BlackListTypesConfiguration = new List<int>();    // Black list dei tipi che non sono interessati all'analisi della configurazione
        private List<int> _BlackListTypesSecurity = new List<int>();         // Black list dei tipi che non sono interessati all'analisi della security
        /// <summary>
        /// Stored by startServerDetection and by a successful connectToRemoteSystem.
        /// </summary>
        private string _workPath = "";
        //------------------------------------
        // Costruttore per SINGLETON
        private UPTKManager()
        {
            // Deletion stays inactive until startDeletingConfiguration. The Elapsed handler is
            // attached once here, so repeated start/stop cycles never attach it twice.
            m_DeletingConfiguration = false;
            m_TmrDeleting.Elapsed += new ElapsedEventHandler(m_TmrDeleting_Elapsed);
            // initialize registers the receive callback with the wrapper, so messages can arrive
            // as soon as Instance returns.
            initialize();
        }
        //------------------------------------
        private void initialize()
        {
            // Translations load once per process, sharing the static flag with AreUPTKPortsInUse.
            if (!_resourcesLoaded){
                ResourceStringLoader.LoadTranslations();
                _resourcesLoaded = true;
            }
            pstdIntCallBack = new UPTK_Extension.UPTK_Extension_Wrapper.pfnStdIntReceiveData(onReceiveStdIntData);
            // The callback is registered before the publisher exists. onReceiveStdIntData checks
            // _StdIntPublisher for null, so a message arriving in between is only logged.
            UPTK_Extension.UPTK_Extension_Wrapper.InitStandardInterface(pstdIntCallBack);
            _StdIntPublisher = new PubSubPublisher<UPTK_Extension.UPTK_Extension_Wrapper.IPSStandardMessage>();
            _StdIntSubscriber = new PubSubSubscriber_StdInt();
            // The subscriber only sees what this publisher publishes. Each topic still has to be
            // added with subscribeToTopic by one of the start methods.
            _StdIntSubscriber.setPublisher(_StdIntPublisher);
            _StdIntSubscriber.NewSubscriberMessage += new PubSubSubscriber_StdInt.NewSubscriberMessageHandler(m_StdInt_NewSubscriberMessage);
            _DescriptorList = new List<UPTK_Extension.UPTK_Extension_Wrapper.descriptor>();
            _LocalIpList = UtilityClass.Utils.LocalIPAddress();
        }
        //------------------------------------
        public static UPTKManager Instance
        {
            get
            {
                // Double-checked creation. The outer test skips the lock once the instance exists;
                // the inner test stops two threads that both saw null from each running the
                // constructor.
                if (_instance == null) {
                    lock (_ctorlock) {
                        if (_instance == null) {
                            _instance = new UPTKManager(); 
                        }
                    }
                }
                return _instance;
            }
        }

        //----------------------------------------------------------------------------
        // Notifica cambio topologia mostrata
        //----------------------------------------------------------------------------
        public event EventHandler DevicesMapChanged;
        protected virtual void OnDevicesMapChanged(EventArgs e)
        {
            // Each On... method raises its event synchronously on the calling thread; with no
            // handlers attached, nothing happens.
            if (DevicesMapChanged != null) {
                DevicesMapChanged(this, e);
            }
        }

        //----------------------------------------------------------------------------
        // Notifica fine gestione messaggi UPTK
        //----------------------------------------------------------------------------
        public event EventHandler DeletingConfigurationChange;
        protected virtual void OnDeletingConfigurationChange(EventArgs e)
        {
            // Raised by both startDeletingConfiguration and stopDeletingConfiguration after they
            // change DeletingConfiguration, so handlers read that property to learn the new state.
            if (DeletingConfigurationChange != null) {
                DeletingConfigurationChange(this, e);
            }
        }

        //----------------------------------------------------------------------------
        // Notifica  nuovo log
        //----------------------------------------------------------------------------
        public event UPTKManagerLogEventHandler NewLogItem;
        protected virtual void OnNewLog(string msgtolog, bool newline)
        {
            // Raised for every message that reaches onReceiveStdIntData, carrying the message's
            // ToString text.
            if (NewLogItem != null) {
                NewLogItem(this, msgtolog, newline);
            }
        }

        //----------------------------------------------------------------------------
        // Notifica  nuovo log applicazione
        //----------------------------------------------------------------------------
        public event UPTKManagerLogEventHandler NewApplicationLog;
        protected virtual void OnNewApplicationLog(string msgtolog, bool newline)
        {
            // Carries the progress lines written by the start methods.
            if (NewApplicationLog != null) {
                NewApplicationLog(this, msgtolog, newline);
            }
        }


        //----------------------------------------------------------------------------
        // Notifica inizio provisioning
        //----------------------------------------------------------------------------
        public event EventHandler ProvisioningStarted;
        protected virtual void OnProvisioningStarted(EventArgs e)
        {
            // Raised only after provisioning succeeded and the topologic code command was sent,
            // even if that command's response reported an error.
            if (ProvisioningStarted != null) {
                ProvisioningStarted(this, e);
            }
        }

        //----------------------------------------------------------------------------
        // Notifica inizio discovery per UPTK server
        //----------------------------------------------------------------------------
        public event EventHandler ServerDiscoveryStarted;
        protected virtual void OnServerDiscoveryStarted(EventArgs e)
        {
            // Raised right after StartServerDiscovery is called. The matching completion comes
            // later through an EndOfDiscovery notification.
            if (ServerDiscoveryStarted != null) {
                ServerDiscoveryStarted(this, e);
            }
        }

        //----------------------------------------------------------------------------
        //Notifica inizio connessione UPTK server remoto
        //----------------------------------------------------------------------------
        public event EventHandler RemoteConnectionStarted;
        protected virtual void OnRemoteConnectionStarted(EventArgs e)
        {
            // Raised only when ConnectToRemoteSystem returned 0.
            if (RemoteConnectionStarted != null) {
                RemoteConnectionStarted(this, e);
            }
        }

        /// <summary>
        /// Notify end of connection process to UPTK remote server
        /// </summary>

        public delegate void RemoteConnectionDoneHandler(object sender, bool success, string reason, string data, string serverMAC, string serverIP, bool isSystemLocked, bool serverAvailable);
        public event RemoteConnectionDoneHandler RemoteConnectionDone;
        /// <summary>
        /// details receives the notification's command name, such as RemoteSystemConnectionTimeout.
        /// serverAvailable comes from the optional fourth parameter field of
        /// ConnectedToRemoteSystem.
        /// </summary>
        protected virtual void OnRemoteConnectionDone(bool success, string details, string data, string serverMAC, string serverIP, bool isSystemLocked, bool serverAvailable)
        {
            if (RemoteConnectionDone != null) {
                RemoteConnectionDone(this, success, details, data, serverMAC, serverIP, isSystemLocked, serverAvailable);
            }
        }

        /// <summary>
        /// Notify serverless mode activation, a DEVICE request server opening
        /// </summary>

        public delegate void DevicesRebootingInServerlessModeHandler(object sender);
        public event DevicesRebootingInServerlessModeHandler DevicesRebootingInServerlessMode;
        /// <summary>
        /// Raised for DevicesRebootingInServerlessMode notifications.
        /// </summary>
        protected virtual void OnDevicesRebootingInServerlessMode()
        {
            if (DevicesRebootingInServerlessMode != null) {
                DevicesRebootingInServerlessMode(this);
            }
        }


        //----------------------------------------------------------------------------
        // Notifica fine discovery per UPTK server
        //----------------------------------------------------------------------------
        public event EventHandler<ServerDiscoveryEventArgs> ServerDiscoveryDone;
        protected virtual void OnServerDiscoveryDone(UPTKServerStatus serverStatus, string serverMAC, string serverIP, bool isSystemLocked)
        {
            if (ServerDiscoveryDone != null) {
                ServerDiscoveryDone(this, new ServerDiscoveryEventArgs(serverStatus, serverMAC, serverIP, isSystemLocked));
            }
        }

        //----------------------------------------------------------------------------
        // Notif inizio enumerazione dispositivi
        //----------------------------------------------------------------------------
        public event EventHandler DeviceEnumerateStart;
        /// <summary>
        /// Raised at the start of enumerateDevices, before the wrapper is queried.
        /// </summary>
        protected virtual void OnDeviceEnumerateStart(EventArgs e)
        {
            if (DeviceEnumerateStart != null) {
                DeviceEnumerateStart(this, e);
            }
        }

        //----------------------------------------------------------------------------
        // Notif fine enumerazione dispositivi
        //----------------------------------------------------------------------------
        public event EventHandler DeviceEnumerateComplete;
        /// <summary>
        /// Raised last in enumerateDevices, after DevicesMapChanged.
        /// </summary>
        protected virtual void OnDeviceEnumerateComplete(EventArgs e)
        {
            if (DeviceEnumerateComplete != null) {
                DeviceEnumerateComplete(this, e);
            }
        }

        //----------------------------------------------------------------------------
        // Notif. inizio distribuzione configurazione
        //----------------------------------------------------------------------------
        public delegate void UPTKManagerConfigDistributionEnabledHandler(object sender, bool enabled);
        public event UPTKManagerConfigDistributionEnabledHandler ConfigDistributionEnabled;
        /// <summary>
        /// Raised on every enableDisableConfigurationDistributionCapability call with the requested
        /// state, even when no command was sent.
        /// </summary>
        protected virtual void OnConfigDistributionEnabled(bool enabled)
        {
            if (ConfigDistributionEnabled != null) {
                ConfigDistributionEnabled(this, enabled);
            }
        }

        //----------------------------------------------------------------------------
        // Notif. configuratore abilitato
        //----------------------------------------------------------------------------
        public event UPTKManagerConfigDistributionEnabledHandler ConfigReceiverEnabled;
        /// <summary>
        /// Raised on every enableDisableConfigurationReceiverCapability call with the requested
        /// state, whether or not the capability changed.
        /// </summary>
        protected virtual void OnConfigReceiverEnabled(bool enabled)
        {
            if (ConfigReceiverEnabled != null) {
                ConfigReceiverEnabled(this, enabled);
            }
        }

        /// <summary>
        /// Notifica un upper a PC server in modalit Serverless
        /// </summary>
        public event ServerDetectedInServerlessModeHandler ServerDetectedInServerlessMode;
        public delegate void ServerDetectedInServerlessModeHandler(object sender);





        /// <summary>
        /// Returns the wrapper's current configuration timestamp as is, including -1.
        /// getConfigTimeStamp, by contrast, maps -1 to 0.
        /// </summary>
        public int getConfigTimeStampFromCurrentConfig()
        {
            return UPTK_Extension_Wrapper.GetConfigTimeStamp();
        }
        /// <summary>
        /// Returns the configuration creation timestamp under the name system id.
        /// </summary>
        public int getSystemIdFromCurrentConfig()
        {
            return UPTK_Extension_Wrapper.GetConfigCreationTimeStamp();
        }
        protected virtual void OnServerDetectedInServerlessMode()
        {
            // Raised for InvalidServerlessMode notifications.
            if (ServerDetectedInServerlessMode != null) {
                ServerDetectedInServerlessMode(this);
            }
        }

        /// <summary>
        /// Gets Client Interface selected
        /// </summary>
        public InterfaceDefinition SelectedInterface
        {
            get
            {
                return _SelectedInterface;
            }
            set
            {
                _SelectedInterface = value;
            }
        }

        /// <summary>
        /// Used by map-change notifications for newly announced live devices. It appends without
        /// checking whether the MAC is already cached.
        /// </summary>
        private void AddDescriptor(UPTK_Extension.UPTK_Extension_Wrapper.descriptor dsc)
        {
            lock (_lockThis)
            {
                _DescriptorList.Add(dsc);
            }
        }

        public int DescriptorListCount
        {
            get
            {
                lock (_lockThis)
                {
                    return _DescriptorList.Count();
                }
            }
        }

        /// <summary>
        /// Copies the list under the lock so callers can iterate while notifications change it. The
        /// descriptors are the same objects, so field updates made by the notification handler show
        /// through the copy.
        /// </summary>
        public List<UPTK_Extension.UPTK_Extension_Wrapper.descriptor> GetDescriptorListCopy()
        {
            lock (_lockThis)
            {
                return new List<UPTK_Extension.UPTK_Extension_Wrapper.descriptor>(_DescriptorList);
            }
        }

        /// <summary>
        /// Set by start/stopDeletingConfiguration. The setter alone does not start or stop the
        /// timer.
        /// </summary>
        public bool DeletingConfiguration
        {
            get
            {
                return m_DeletingConfiguration;
            }
            set
            {
                m_DeletingConfiguration = value;
            }
        }

        public DevicesObject ObjDevices
        {
            get
            {
                return _ObjDevices;
            }
        }

        public int MaxNumberCapabilitiesColumn
        {
            get { return MAX_CAPABILITES_COLUMNS; }

        }

        public int NumDevicesDiscovered
        {
            get { return _numDevicesDiscovered; }
        }

        /// <summary>
        /// Disposes only the subscriber. The singleton remains reachable through Instance
        /// afterwards.
        /// </summary>
        public void Dispose()
        {
            if (_StdIntSubscriber != null) {
                _StdIntSubscriber.Dispose();
            }
        }

        /// <summary>
        /// Reads RootFolderPath from the registry key, falling back to a fixed default when the key
        /// is missing or reading throws. If the key exists but the value is absent or not a string,
        /// the as cast gives null.
        /// </summary>
        private string getUptkPath()
        {
            string uptkRoot = @"C:\Belbedex";
            try {
                using (RegistryKey rkKey = Registry.LocalMachine.OpenSubKey("Software\\Belbedex\\{C704A0C2-AE53-4167-98FE-0FD710E00A3D}")) {
                    if (rkKey != null) {
                        uptkRoot = rkKey.GetValue("RootFolderPath") as string;
                    }
                }
            }
            catch (Exception) {
                uptkRoot = @"C:\Belbedex";
            }
            return uptkRoot;
        }
        
        /// <summary>
        /// Start UPTK in offline operational mode
        /// </summary>
        /// <param name="keysPath">Path of source private key file to be used in offline mode</param>
        /// <param name="uptkPath">Path of PC UPTK for source PC and UPTK user for target PC</param>
        /// <param name="lastMac">Last mac value set in interface settings tool</param>
        /// <param name="onlineKeysPath">Ful path of source online key file to be used in offline mode</param>
        /// <returns></returns>
        public bool startOfflineMode(string keysPath, string uptkPath, string lastMac, string onlineKeysPath)
        {
            // The interface is marked disconnected before the offline start and stays so even if
            // the wrapper fails. Only a return of 0 counts as success.
            if (_SelectedInterface != null)
                _SelectedInterface.IsConnected = false;

            if (UPTK_Extension.UPTK_Extension_Wrapper.StartOfflineMode(keysPath, uptkPath, lastMac, onlineKeysPath) == 0) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Start UPTK Provisioning Interface with default values - use in IST
        /// </summary>
        /// <returns>Execution status of operation</returns>
        public bool startProvisioning(UPTK_Extension.UPTK_Extension_Wrapper.McastDevType devType = UPTK_Extension.UPTK_Extension_Wrapper.McastDevType.NORVIDOR_INSTALLER_TOOL)
        {
            // The working folder is the parent of the roaming application-data folder plus the
            // product name. For example, ...\AppData\Roaming becomes ...\AppData\ProductName.
            string path = Path.GetDirectoryName(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)) + @"\" + Application.ProductName;
            return startProvisioning(path, devType);
        }
        //------------------------------------
        /// <summary>
        /// Start UPTK Provisioning Interface with IST folder manage - use in IST
        /// </summary>
        /// <returns>Execution status of operation</returns>
        public bool startISTProvisioning(UPTK_Extension.UPTK_Extension_Wrapper.McastDevType devType)
        {
            // Same base folder as startProvisioning; startISTProvisioning then appends a per-MAC
            // subfolder.
            string path = Path.GetDirectoryName(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)) + @"\" + Application.ProductName;
            return startISTProvisioning(path, devType);
        }
        //------------------------------------

        /// <summary>
        /// Enable/disable writting log on file
        /// </summary>
        public bool enableLocalLog(string tag)
        {
            // The wrapper signals success with 0; any other code gives false.
            return UPTK_Extension.UPTK_Extension_Wrapper.EnableLocalLog(tag) == 0;
        }

        //------------------------------------
        /// <summary>
        /// Initialize log on file
        /// </summary>
        public bool initLocalLogs(string path)
        {
            return UPTK_Extension.UPTK_Extension_Wrapper.InitLocalLogs(path) == 0;
        }

        //------------------------------------
        /// <summary>
        /// Search for existing LEGACY/UPTK servers on current network - use in SERVER and PC
        /// </summary>
        /// <param name="path">working folder to store configuration</param>
        /// <returns>Execution status of operation</returns>
        public bool startServerDetection(string workPath)
        {
            // Runs only once until UPTKShutDown clears _UPTKInit, and only with an interface
            // selected. The result reflects the subscription call only; StartServerDiscovery's
            // return value is not checked.
            bool result = false;

            if (!_UPTKInit && _SelectedInterface != null) {
                string macaddress = _SelectedInterface.MacAddr;
                OnNewApplicationLog("Start UPTK server detection...", true);
                UPTK_Extension.UPTK_Extension_Wrapper.StartServerDiscovery(macaddress);
                OnServerDiscoveryStarted(new EventArgs());

                // The wrapper subscription and the local topic subscription are made for the same
                // topic. The local one decides which republished messages reach
                // m_StdInt_NewSubscriberMessage.
                int response = UPTK_Extension.UPTK_Extension_Wrapper.SubscribeStandardInterfaceNotification("UPTK_HANDLER_STD_INT");
                _StdIntSubscriber.subscribeToTopic("UPTK_HANDLER_STD_INT");
                _UPTKInit = true;
                _workPath = workPath;
                result = response == 0;
            }
            return result;
        }

        public bool connectToRemoteSystem(string workPath, string proxyIP, long remoteSystemID, string installerPassword)
        {
            bool result = false;

            // Subscribes before connecting, so routing for the connection notifications is in
            // place when the wrapper reports back. If the connect call fails, _UPTKInit stays
            // false and a later call can try again.
            if (!_UPTKInit && _SelectedInterface != null) {
                string macaddress = _SelectedInterface.MacAddr;

                int response = UPTK_Extension.UPTK_Extension_Wrapper.SubscribeStandardInterfaceNotification("UPTK_HANDLER_STD_INT");
                _StdIntSubscriber.subscribeToTopic("UPTK_HANDLER_STD_INT");

                OnNewApplicationLog("Start Connection to remote system...", true);
                int iResult = UPTK_Extension.UPTK_Extension_Wrapper.ConnectToRemoteSystem(macaddress, proxyIP, installerPassword, remoteSystemID);
                if (iResult == 0) {
                    OnRemoteConnectionStarted(new EventArgs());
                    _UPTKInit = true;
                    _workPath = workPath;
                    // Success needs both a 0 from the connect call and a 0 from the subscription.
                    result = response == 0;
                }
            }
            return result;
        }


        /// <summary>
        /// Start UPTK Provisioning Interface - use in IST
        /// </summary>
        /// <param name="path">working folder to store configuration</param>
        /// <returns>Execution status of operation</returns>
        public bool startProvisioning(string workPath, UPTK_Extension.UPTK_Extension_Wrapper.McastDevType deviceType = UPTK_Extension.UPTK_Extension_Wrapper.McastDevType.NORVIDOR_INSTALLER_TOOL)
        {
            bool bResult = false;
            // Key-file cleanup applies to every device type except the installer-tool default;
            // with the default, the existing key file is kept.
            bool doCleanup = (deviceType != UPTK_Extension.UPTK_Extension_Wrapper.McastDevType.NORVIDOR_INSTALLER_TOOL);

            // _UPTKInit is set even when no interface is selected and nothing starts, which blocks
            // startServerDetection and connectToRemoteSystem until UPTKShutDown.
            if (!_UPTKInit) {
                OnNewApplicationLog("Start provisioning...", true);
                _UPTKInit = true;
            }

            if (_SelectedInterface != null) {
                // Any non-negative result counts as success, unlike the 0-only checks elsewhere.
                if (0 <= UPTK_Extension.UPTK_Extension_Wrapper.StartProvisioning(workPath, _SelectedInterface.IpAddr, _SelectedInterface.MacAddr,
                    _SelectedInterface.Name, _SelectedInterface.Description, _SelectedInterface.Version, deviceType)) {


                    // The receiver capability is switched on here and is not switched back off by
                    // this method.
                    Instance.enableDisableConfigurationReceiverCapability(true, _SelectedInterface.MacAddr);

                    _SelectedInterface.IsConnected = true;
                    OnNewApplicationLog("started", true);

                    // The maps file lives in the working folder alongside the key file and
                    // configuration data.
                    UPTK_Extension.UPTK_Extension_Wrapper.SetUPTKMapsFilePath(Path.Combine(workPath, "uptkmaps.dat"), _SelectedInterface.MacAddr);

                    //  Viene sottoscritta notifica messaggi tipo MCAST descriptor
                    UPTK_Extension.UPTK_Extension_Wrapper.SubscribeStandardInterfaceNotification("MCAST_DESCRIPTOR_STANDARD_INT");
                    _StdIntSubscriber.subscribeToTopic("MCAST_DESCRIPTOR_STANDARD_INT");

                    // Subscription notifica messaggi standard inteface security
                    UPTK_Extension.UPTK_Extension_Wrapper.SubscribeStandardInterfaceNotification("IPS_SECURITY_STANDARD_INTERFACE");
                    _StdIntSubscriber.subscribeToTopic("IPS_SECURITY_STANDARD_INTERFACE");

                    // The discovery count restarts with each provisioning start.
                    _numDevicesDiscovered = 0;
                    string keyfile = Path.Combine(workPath, "uptkkeys.dat");
                    // With doCleanup false (the installer-tool type), an existing uptkkeys.dat is
                    // kept and handed to SetSecurityDataPath as it is.
                    if (File.Exists(keyfile) & doCleanup) {
                        File.Delete(keyfile);
                    }
                    UPTK_Extension.UPTK_Extension_Wrapper.SetSecurityDataPath(keyfile, _SelectedInterface.MacAddr, "NOT_SET");

                    // A negative result only shows an error box; provisioning continues and still
                    // reports success.
                    if (UPTK_Extension.UPTK_Extension_Wrapper.SetConfDataPathAndInterface(workPath, _SelectedInterface.MacAddr) < 0) {
                        MessageBox.Show("Error setting configuration temporary path.", "New configuration", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }

                    //
                    // Viene settato il topologic code
                    UPTK_Extension.UPTK_Extension_Wrapper.IPSStandardMessage ipsMsg = new UPTK_Extension_Wrapper.IPSStandardMessage();
                    // The parameter is the MAC followed by the six topologic code parts,
                    // pipe-separated, e.g. M|site|block|stair|floor|apt|device.
                    ipsMsg.component    = "MCAST_DESCRIPTOR_STANDARD_INT";
                    ipsMsg.command      = "COMMAND_SET";
                    ipsMsg.subCommand   = "LOCAL_DESCRIPTOR_TOPOLOGIC_CODE";
                    ipsMsg.parameter    = _SelectedInterface.MacAddr    + "|" +
                                          _SelectedInterface.TopoCodeSite   + "|" +
                                          _SelectedInterface.TopoCodeBlock  + "|" +
                                          _SelectedInterface.TopoCodeStair  + "|" +
                                          _SelectedInterface.TopoCodeFloor  + "|" +
                                          _SelectedInterface.TopoCodeApt    + "|" +
                                          _SelectedInterface.TopoCodeDevice;
                    ipsMsg.SendCommand();
                    UPTK_Extension.UPTK_Extension_Wrapper.IPSStandardMessage ipsResponse = new UPTK_Extension_Wrapper.IPSStandardMessage();
                    // A positive ReadResponse result is treated as a failure and shown to the
                    // user, but the method still returns true.
                    if (ipsResponse.ReadResponse(5000, 1024) > 0) {
                        MessageBox.Show("ERROR to set topologic code");
                    }

                    OnProvisioningStarted(new EventArgs());
                    bResult = true;
                }
            }

            return bResult;
        }

        public bool startISTProvisioning(string path, UPTK_Extension.UPTK_Extension_Wrapper.McastDevType deviceType = UPTK_Extension.UPTK_Extension_Wrapper.McastDevType.NORVIDOR_INSTALLER_TOOL)
        {
            bool bResult = false;

            if (!_UPTKInit) {
                OnNewApplicationLog("Start provisioning...", true);
                _UPTKInit = true;
            }

            if (_SelectedInterface != null) {
                // Each interface gets its own working folder named from its MAC with colons
                // replaced by hyphens, e.g. AA:BB:CC becomes AA-BB-CC.
                string workPath = Path.Combine(path, _SelectedInterface.MacAddr.Replace(":", "-"));
                // Unlike startProvisioning, this path does not enable the configuration receiver
                // capability.
                if (0 <= UPTK_Extension.UPTK_Extension_Wrapper.StartProvisioning(workPath, _SelectedInterface.IpAddr, _SelectedInterface.MacAddr,
                    _SelectedInterface.Name, _SelectedInterface.Description, _SelectedInterface.Version, deviceType)) {
                    _SelectedInterface.IsConnected = true;
                    OnNewApplicationLog("started", true);

                    UPTK_Extension.UPTK_Extension_Wrapper.SetUPTKMapsFilePath(Path.Combine(workPath, "uptkmaps.dat"), _SelectedInterface.MacAddr);

                    //  Viene sottoscritta notifica messaggi tipo MCAST descriptor
                    UPTK_Extension.UPTK_Extension_Wrapper.SubscribeStandardInterfaceNotification("MCAST_DESCRIPTOR_STANDARD_INT");
                    _StdIntSubscriber.subscribeToTopic("MCAST_DESCRIPTOR_STANDARD_INT");

                    // Subscription notifica messaggi standard inteface security
                    UPTK_Extension.UPTK_Extension_Wrapper.SubscribeStandardInterfaceNotification("IPS_SECURITY_STANDARD_INTERFACE");
                    _StdIntSubscriber.subscribeToTopic("IPS_SECURITY_STANDARD_INTERFACE");

                    _numDevicesDiscovered = 0;
                    string keyPath = Path.Combine(workPath, "uptkkeys.dat");
                    // The key file is deleted here whatever the device type, so each IST
                    // provisioning starts without stored keys.
                    if (File.Exists(keyPath)) {
                        File.Delete(keyPath);
                    }
                    UPTK_Extension.UPTK_Extension_Wrapper.SetSecurityDataPath(keyPath, _SelectedInterface.MacAddr, "NOT_SET");

                    if (UPTK_Extension.UPTK_Extension_Wrapper.SetConfDataPathAndInterface(workPath, _SelectedInterface.MacAddr) < 0) {
                        MessageBox.Show("Error setting configuration temporary path.", "New configuration", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }

                    //
                    // Viene settato il topologic code
                    UPTK_Extension.UPTK_Extension_Wrapper.IPSStandardMessage ipsMsg = new UPTK_Extension_Wrapper.IPSStandardMessage();
                    ipsMsg.component    = "MCAST_DESCRIPTOR_STANDARD_INT";
                    ipsMsg.command      = "COMMAND_SET";
                    ipsMsg.subCommand   = "LOCAL_DESCRIPTOR_TOPOLOGIC_CODE";
                    ipsMsg.parameter    = _SelectedInterface.MacAddr    + "|" +
                                          _SelectedInterface.TopoCodeSite   + "|" +
                                          _SelectedInterface.TopoCodeBlock  + "|" +
                                          _SelectedInterface.TopoCodeStair  + "|" +
                                          _SelectedInterface.TopoCodeFloor  + "|" +
                                          _SelectedInterface.TopoCodeApt    + "|" +
                                          _SelectedInterface.TopoCodeDevice;
                    ipsMsg.SendCommand();
                    UPTK_Extension.UPTK_Extension_Wrapper.IPSStandardMessage ipsResponse = new UPTK_Extension_Wrapper.IPSStandardMessage();
                    if (ipsResponse.ReadResponse(5000, 1024) > 0) {
                        MessageBox.Show("ERROR to set topologic code");
                    }

                    OnProvisioningStarted(new EventArgs());
                    bResult = true;
                }
            }

            return bResult;
        }
        //------------------------------------
        /// <summary>
        /// Load my local descriptor
        /// </summary>
        /// <returns>descriptor record or null if error</returns>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public UPTK_Extension.UPTK_Extension_Wrapper.descriptor GetLocalDeviceDesciptor()
        {
            // Marked Synchronized, so calls lock on the manager instance. Each call reads the
            // wrapper afresh and returns only the first parsed descriptor. It returns null with no
            // interface, a negative wrapper result or an empty parse.
            UPTK_Extension.UPTK_Extension_Wrapper.descriptor dsc = null;

            string dscData;
            if (_SelectedInterface != null) {
                if (UPTK_Extension.UPTK_Extension_Wrapper.GetLocalDeviceDescriptorOnBuffer(out dscData, _SelectedInterface.MacAddr) >= 0) {
                    List<UPTK_Extension.UPTK_Extension_Wrapper.descriptor> descriptorList = UPTK_Extension.UPTK_Extension_Wrapper.parseDescriptor(dscData, false);
                    if (descriptorList.Count > 0) {
                        dsc = descriptorList[0];
                    }
                }
            }

            return dsc;
        }

        //------------------------------------
        /// <summary>
        /// Retrieve a descriptor saved at given list index
        /// </summary>
        /// <returns>descriptor record or null if error</returns>
        public UPTK_Extension.UPTK_Extension_Wrapper.descriptor getDescriptorFromListWithIndex(int selectedindex)
        {
            UPTK_Extension.UPTK_Extension_Wrapper.descriptor dsc = null;
            lock (_lockThis) {
                // A negative or out-of-range index returns null instead of throwing.
                if ((selectedindex >= 0) && (_DescriptorList.Count > selectedindex)) {
                    dsc = _DescriptorList[selectedindex];
                }
            }
            return dsc;
        }

        //------------------------------------
        /// <summary>
        /// Erase device maps
        /// </summary>
        public void eraseDevices()
        {
            // Without a selected interface, nothing is erased or enumerated. The local lists are
            // cleared under the lock before re-enumerating, so no stale device survives if the
            // enumeration returns nothing.
            if (_SelectedInterface != null) {
                UPTK_Extension.UPTK_Extension_Wrapper.EraseDevicesMaps(_SelectedInterface.MacAddr);

                lock (_lockThis) {
                    _DescriptorList.Clear();
                    _ObjDevices.devicesList.Clear();
                }
                enumerateDevices();
            }
        }

        //------------------------------------
        /// <summary>
        /// send command to UPTK to enumerate devices - UPTK_GetDeviceDescriptor
        /// </summary>
        /// returns number of descriptors in the map updated
        public int enumerateDevices()
        {
            int _numOfDescriptors = -1;

            if (_SelectedInterface != null) {
                OnDeviceEnumerateStart(new EventArgs());

                UPTK_Extension.UPTK_Extension_Wrapper.LOCATEDEVICES StructLocateDevice = new UPTK_Extension.UPTK_Extension_Wrapper.LOCATEDEVICES();
                StructLocateDevice.nTimeoutResponse = 10000;     // 10 secs
                StructLocateDevice.nTypeLocate = UPTK_Extension.UPTK_Extension_Wrapper._DeviceDescriptorType.DD_ALL; ;

                string dscData;
                List<UPTK_Extension.UPTK_Extension_Wrapper.descriptor> descriptorList = new List<UPTK_Extension_Wrapper.descriptor>();
                // Only a positive result is parsed. Zero or a negative result leaves the list
                // empty, and updateDataList then clears the device list and counters.
                if (UPTK_Extension.UPTK_Extension_Wrapper.EnumDevicesOnBuffer(StructLocateDevice, out dscData, _SelectedInterface.MacAddr) > 0) {
                    descriptorList = UPTK_Extension.UPTK_Extension_Wrapper.parseDescriptor(dscData, false);
                }
                updateDataList(descriptorList);

                // DevicesMapChanged is raised before DeviceEnumerateComplete. In new bind mode
                // both can fire before the background rebuild has finished.
                OnDevicesMapChanged(new EventArgs());
                OnDeviceEnumerateComplete(new EventArgs());
            }

            return _numOfDescriptors;
        }
        #region datacalculations

        private void updateDataList(List<UPTK_Extension.UPTK_Extension_Wrapper.descriptor> newList)
        {
            // In new bind mode the rebuild runs on a thread-pool thread and the caller returns at
            // once. Otherwise it runs on the caller's thread before enumerateDevices raises its
            // events.
            if (_NewBindMode) {
                ThreadPool.QueueUserWorkItem(
                    new WaitCallback(delegate (object arg)
                    {
                        updateDataListInternal(newList);
                        return;
                    }));
            }
            else {
                updateDataListInternal(newList);
            }
        }

        private void updateDataListInternal(List<UPTK_Extension.UPTK_Extension_Wrapper.descriptor> newList)
        {
            lock (_lockThis) {
                // The timestamp is read once and used both for the field and for every comparison
                // in this pass, so all counters refer to one value.
                long _LocalConfigTimestamp = UPTK_Extension.UPTK_Extension_Wrapper.GetConfigTimeStamp();
                _ConfigTimeStamp = _LocalConfigTimestamp;

                // Clearing acts on the old list before the reference is replaced. Callers
                // therefore pass a copy: passing _DescriptorList itself would empty the very list
                // being loaded.
                _DescriptorList.Clear();

                if (newList.Count > 0) {
                    // The passed list becomes the cache by reference, so any later change the
                    // caller makes to it changes the cache too.
                    _DescriptorList = newList;

                    _ObjDevices.resetCounters();
                    _problems.Reset();
                    
                    foreach (UPTK_Extension.UPTK_Extension_Wrapper.descriptor dsc in _DescriptorList) {

                        // step 1: conteggio per tipi e models
                        if ((int)dsc.dev_type >= 0 & (int)dsc.dev_type <= 28) {
                            // Model names are trimmed, so "X " and "X" count as the same model.
                            string d_model = dsc.model.Trim();

                            // Scorro i tipi  i talker, gli audio, ecc.
                            _ObjDevices.DeviceTypes[(int)dsc.dev_type]++;

                            // Scorro i modelli
                            if (_ObjDevices.DeviceModels.ContainsKey(d_model)) {
                                int iTmp;
                                iTmp = _ObjDevices.DeviceModels[d_model];
                                _ObjDevices.DeviceModels[d_model] = ++iTmp;
                            }
                            else {
                                _ObjDevices.DeviceModels.Add(d_model, 1);
                            }
                        }

                        // Step 2: Aggiornamento lista devices con ricerca della mac
                        DeviceDescriptorForList d;
                        bool isnew = false;
                        // Matches on exact MAC text. A MAC already present is refreshed in place,
                        // so duplicates within newList collapse into one entry holding the last
                        // descriptor's data. SingleOrDefault throws if the list ever holds two
                        // entries with the same MAC.
                        d = _ObjDevices.devicesList.SingleOrDefault(p => p.Mac == dsc.mac_addr);

                        if (d == null) {
                            _numDevicesDiscovered = _numDevicesDiscovered + 1;
                            isnew = true;
                            d = new DeviceDescriptorForList(dsc);
                            // Ids are 1-based in insertion order: with 4 entries, the next new
                            // device gets 5. After the list is cleared, numbering restarts at 1.
                            d.Id = _ObjDevices.devicesList.Count + 1;
                        }
                        else {
                            d.setFromDescriptor(dsc);
                        }

                        // Step 3: Aggiornamento variabili statistica
                        if (dsc.configTimestamp > _ObjDevices.m_LatestConfigTs) {
                            _ObjDevices.m_LatestConfigTs = dsc.configTimestamp;
                        }
                        if (dsc.keysTimestamp > _ObjDevices.m_LatestKeyTs) {
                            _ObjDevices.m_LatestKeyTs = dsc.keysTimestamp;
                        }

                        // The new entry is appended after the statistics step, so the Id computed
                        // earlier equals its position in the list.
                        if (isnew) {
                            _ObjDevices.devicesList.Add(d);
                        }
                        checkProblem(dsc);
                    }

                    //
                    // Calcolo consistenza gielle
                    //
                    foreach (DeviceDescriptorForList d in _ObjDevices.devicesList) {
                        // The consistency counters are touched only when a configuration timestamp
                        // greater than 0 exists; otherwise no device is counted in this pass.
                        if (_ConfigTimeStamp > 0) {
                            // verifico che il devices sia tra quelli nella configurazione in quanto solo questi vanno considerati


                            if (UPTK_Extension.UPTK_Extension_Wrapper.IsDeviceInConfiguration(d.Mac) == -1) {
                                _ObjDevices.countDevicesNotInConfig++;
                            }
                            else {
                                // Example with a local timestamp of 1000: a device at 0 or 900
                                // counts as older, 1000 as same, 1100 as newer. A missing
                                // timestamp (0) always counts as older.
                                if (d.Config_Ts == 0 || d.Config_Ts < _LocalConfigTimestamp) {
                                    _ObjDevices.countDevicesOlderConfig++;
                                }
                                else if (d.Config_Ts == _LocalConfigTimestamp) {
                                    _ObjDevices.countDevicesSameConfig++;
                                }
                                else if (d.Config_Ts > _LocalConfigTimestamp) {
                                    _ObjDevices.countDevicesNewerConfig++;
                                }

                            }
                        }
                    }

                }
                else {
                    // An empty list clears the devices, counters and both latest timestamps, so a
                    // failed enumeration shows an empty map.
                    _ObjDevices.devicesList.Clear();
                    _ObjDevices.resetCounters();
                    _ObjDevices.m_LatestConfigTs = 0;
                    _ObjDevices.m_LatestKeyTs = 0;
                }
            }
        }

        #endregion
        #region Device Security capability
        /// <summary>
        /// Verify if another device is locking the configuration
        /// </summary>
        /// <returns>true if another device is locking the configuration</returns>
        public bool checkIfAnotherDeviceISInConfiguration(ref string mac, ref string ip)
        {
            // The outputs are cleared first, so on false both hold empty strings. On true they
            // name the first cached descriptor, in list order, with the configuration-lock bit
            // set.
            bool bReturn = false;
            mac = "";
            ip = "";
            List<UPTK_Extension.UPTK_Extension_Wrapper.descriptor> lstDvcOther = GetDescriptorListCopy();
            foreach (UPTK_Extension.UPTK_Extension_Wrapper.descriptor dsc in lstDvcOther) {
                if (dsc.bitCapabilities[(int)UPTK_Extension.UPTK_Extension_Wrapper._DeviceCapabilities.CONFIGURATION_LOCK])
                {
                    mac = dsc.mac_addr;
                    ip = dsc.ip_addr;
                    bReturn = true;
                    break;
                }
            }
            return bReturn;
        }

        /// <summary>
        /// Send command to set norvidor configuration lock to local device
        /// </summary>
        public bool setNorvidorConfigurationCapability(string localmac, ref string holderIp, ref string holderMac, ref string holderModel)
        {
            bool bReturn = false;

            // blocco la configurazione se possibile
            if (UPTK_Extension.UPTK_Extension_Wrapper.SetLocalCapEx((int)UPTK_Extension.UPTK_Extension_Wrapper._DeviceCapabilities.CONFIGURATION_LOCK, true, localmac, out holderIp, out holderMac, out holderModel) != 4) {
                // diversamente da 4 allora ho ottenuto la lock oppure ho un errore di comunicazione col driver o non cera nessuno.

                holderIp = "";
                holderMac = "";
                holderModel = "";
                bReturn = true;
            }
            return bReturn;
        }
        //------------------------------------
        /// <summary>
        /// Send command to release norvidor configuration lock to local device
        /// </summary>
        public bool releaseNorvidorConfigurationCapability(string localmac, ref string holderIp, ref string holderMac, ref string holderModel)
        {
            bool bReturn = false;
            // Same result rule as setting the lock: any code other than 4 counts as released and
            // blanks the holder outputs.
            if (UPTK_Extension.UPTK_Extension_Wrapper.SetLocalCapEx((int)UPTK_Extension.UPTK_Extension_Wrapper._DeviceCapabilities.CONFIGURATION_LOCK, false, localmac, out holderIp, out holderMac, out holderModel) != 4) {
                holderIp = "";
                holderMac = "";
                holderModel = "";
                bReturn = true;
            }
            return bReturn;
        }

        #endregion

        /// <summary>
        /// Delete configuration on all Norvidor devices
        /// </summary>

        private bool mIgnoreDeleteingConfigurationErrors = false;
        public bool startDeletingConfiguration(bool ignoreErrors = false)
        {
            bool bReturn = false;
            // The error flag is replaced even when deletion is already running, so a second call
            // changes how the running timer reports errors.
            mIgnoreDeleteingConfigurationErrors = ignoreErrors;
            // Starting is refused, returning false, while the timer is already enabled.
            if (!m_TmrDeleting.Enabled) {
                DeletingConfiguration = true;
                m_TmrDeleting.Interval = TIMER_DELETE_CONFIGURATION;
                m_TmrDeleting.Enabled = true;
                OnDeletingConfigurationChange(new EventArgs());
                bReturn = true;
            }
            return bReturn;
        }

        /// <summary>
        /// Stop deleting configuration on all Norvidor devices
        /// </summary>
        public bool stopDeletingConfiguration()
        {
            bool bReturn = false;
            // Stopping when the timer is not running changes nothing and raises no event.
            if (m_TmrDeleting.Enabled) {
                DeletingConfiguration = false;
                m_TmrDeleting.Enabled = false;
                OnDeletingConfigurationChange(new EventArgs());
            }
            return bReturn;
        }

        void m_TmrDeleting_Elapsed(object sender, EventArgs e)
        {
            // Runs on a timer thread at every interval. A negative result shows a message box from
            // that thread unless errors are being ignored. The next tick tries again regardless.
            if (UPTK_Extension.UPTK_Extension_Wrapper.ResetAllRemoteKeysAndConf() < 0 && !mIgnoreDeleteingConfigurationErrors) {
                MessageBox.Show(T.getText("STR_ERR_SENDING_COMMAND"), T.getText("STR_ERROR"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

        }

        internal void onReceiveStdIntData(int nMessageType, int nIdMessage, string sComponent,
                                            string sCommand, string sSubCommand, string sParams,
                                            string sData, int nLenData, string sEvtResponse,
                                            string sResponse, string sRegister0, string sRegister1)
        {
            // Packs the callback arguments into one message object, the form the publisher and
            // subscribers work with.
            UPTK_Extension.UPTK_Extension_Wrapper.IPSStandardMessage ipsMessageReceived = new UPTK_Extension.UPTK_Extension_Wrapper.IPSStandardMessage();
            ipsMessageReceived.messageType  = nMessageType;
            ipsMessageReceived.idMessage    = nIdMessage;
            ipsMessageReceived.component    = sComponent;
            ipsMessageReceived.command      = sCommand;
            ipsMessageReceived.subCommand   = sSubCommand;
            ipsMessageReceived.parameter    = sParams;
            ipsMessageReceived.sData        = sData;
            ipsMessageReceived.dataLen      = nLenData;
            ipsMessageReceived.evtResponse  = sEvtResponse;
            ipsMessageReceived.response     = sResponse;
            ipsMessageReceived.register[0]  = sRegister0;
            ipsMessageReceived.register[1]  = sRegister1;
            #region notificationManager
            if (_StdIntPublisher != null) {
                // The component name serves as the topic, so only subscribers registered for that
                // component receive the message. Logging happens for every message, subscribed or
                // not.
                _StdIntPublisher.publish(ipsMessageReceived.component, ipsMessageReceived);
            }
            OnNewLog(ipsMessageReceived.ToString(), true);
            #endregion

        }

        /// <summary>
        /// Get device Locking
        /// </summary>
        /// <returns>locking status of pc</returns>
        public bool IsConfigDistributionCapabilityOn()
        {
            // Fetches the local descriptor from the wrapper on each call rather than using the
            // cache. With no selected interface or no descriptor, the result is false.
            bool blocked = false;
            UPTK_Extension.UPTK_Extension_Wrapper.descriptor dsc = Instance.GetLocalDeviceDesciptor();
            if (dsc != null) {
                if (dsc.bitCapabilities[(int)UPTK_Extension.UPTK_Extension_Wrapper._DeviceCapabilities.CONFIGURATION_DISTRIBUTION]) {
                    blocked = true;
                }
            }

            return blocked;
        }

        public bool IsAutoconfiguratorCapabilityOn()
        {
            // Same pattern as the distribution check, testing the auto-configurator bit of a
            // freshly read local descriptor.
            bool blocked = false;
            UPTK_Extension.UPTK_Extension_Wrapper.descriptor dsc = Instance.GetLocalDeviceDesciptor();
            if (dsc != null) {
                if (dsc.bitCapabilities[(int)UPTK_Extension.UPTK_Extension_Wrapper._DeviceCapabilities.AUTO_CONFIGURATOR]) {
                    blocked = true;
                }
            }

            return blocked;

        }

        public bool IsConfigReceiverCapabilityOn()
        {
            // Same pattern, testing the configuration receiver bit; the receiver toggling in the
            // import methods relies on this fresh read.
            bool blocked = false;
            UPTK_Extension.UPTK_Extension_Wrapper.descriptor dsc = Instance.GetLocalDeviceDesciptor();
            if (dsc != null) {
                if (dsc.bitCapabilities[(int)UPTK_Extension.UPTK_Extension_Wrapper._DeviceCapabilities.CONFIGURATION_RECEIVER]) {
                    blocked = true;
                }
            }

            return blocked;
        }

        /// <summary>
        /// Send new action value for Configuration distribution if device is enabled
        /// </summary>
        /// <param name="action">Action to perform</param>
        public bool enableDisableConfigurationDistributionCapability(bool action, string localmac, bool autoconfigurator = false)
        {
            bool result = false;
            // A command is sent only when the requested state differs from the local descriptor;
            // enabling when already on sends nothing and returns false. The auto-configurator
            // group and the event still follow.
            if ((action && !IsConfigDistributionCapabilityOn()) ||
                (!action && IsConfigDistributionCapabilityOn())) {
                result = true;
                UPTK_Extension.UPTK_Extension_Wrapper.SetLocalCap((int)UPTK_Extension.UPTK_Extension_Wrapper._DeviceCapabilities.CONFIGURATION_DISTRIBUTION, action, localmac);
            }
            if (autoconfigurator) {
                enableDisableAutoConfiguratorCapability(action, localmac);
            }
            OnConfigDistributionEnabled(action);
            return result;
        }
        /// <summary>
        /// Send new action value for Configuration Receiver if device is enabled
        /// </summary>
        /// <param name="action">Action to perform</param>
        public bool enableDisableConfigurationReceiverCapability(bool action, string localmac)
        {
            bool result = false;
            // Returns true only when a change was sent. importRemoteKeys and
            // importRemoteConfiguration use this to switch the receiver back off only if they
            // switched it on.
            if ((action && !IsConfigReceiverCapabilityOn()) ||
                (!action && IsConfigReceiverCapabilityOn())) {
                result = true;
                UPTK_Extension.UPTK_Extension_Wrapper.SetLocalCap((int)UPTK_Extension.UPTK_Extension_Wrapper._DeviceCapabilities.CONFIGURATION_RECEIVER, action, localmac);
            }
            OnConfigReceiverEnabled(action);
            return result;
        }

        //------------------------------------
        /// <summary>
        /// Send new action value for AutoConfigurator portion of BIG if device is enabled
        /// </summary>
        /// <param name="action">Action to perform</param>
        public bool enableDisableAutoConfiguratorCapability(bool action, string localmac)
        {
            bool result = false;
            // Three bits move together: auto-configurator, can-be-detected and auto-provisioning.
            // All three are decided by the current state of the auto-configurator bit alone.
            if ((action && !IsAutoconfiguratorCapabilityOn()) ||
                (!action && IsAutoconfiguratorCapabilityOn())) {
                result = true;
                // AutoConfigurator
                UPTK_Extension.UPTK_Extension_Wrapper.SetLocalCap((int)UPTK_Extension.UPTK_Extension_Wrapper._DeviceCapabilities.AUTO_CONFIGURATOR, action, localmac);
                // CanBeDetected
                UPTK_Extension.UPTK_Extension_Wrapper.SetLocalCap((int)UPTK_Extension.UPTK_Extension_Wrapper._DeviceCapabilities.CAN_BE_DETECTED, action, localmac);
                // Auto_Provisioning
                UPTK_Extension.UPTK_Extension_Wrapper.SetLocalCap((int)UPTK_Extension.UPTK_Extension_Wrapper._DeviceCapabilities.AUTO_PROVISIONING, action, localmac);
            }
            return result;
        }


        //------------------------------------
        /// <summary>
        /// Get system status (locked/unlocked) check all devices in list
        /// </summary>
        /// <returns>system status (locked/unlocked)</returns>
        public bool IsSystemLocked()
        {
            bool blocked = false;
            try {
                // Scans the cached copy; any descriptor with the security-locked bit makes the
                // system count as locked. Any exception during the scan is swallowed and gives
                // false.
                List<UPTK_Extension.UPTK_Extension_Wrapper.descriptor> lstDvcInConfig = GetDescriptorListCopy();
                foreach (UPTK_Extension.UPTK_Extension_Wrapper.descriptor descriptor in lstDvcInConfig) {
                    if(descriptor.bitCapabilities[(int)UPTK_Extension.UPTK_Extension_Wrapper._DeviceCapabilities.SECURITY_LOCKED]) {
                        blocked = true;
                        break;
                    }
                }
            }
            catch {
            }


            return blocked;
        }
        /// <summary>
        /// Get the number of devices which support security
        /// </summary>
        /// <returns>the number of devices which support security</returns>
        public int NumDevicesWithSecurity(List<int> ignorelist, bool inconfig = false)
        {
            int result = 0;
            // Counts cached descriptors whose type is not in ignorelist and, when inconfig is
            // true, that the wrapper reports as part of the configuration. That check is one
            // wrapper call per device.
            List<UPTK_Extension.UPTK_Extension_Wrapper.descriptor> lstDvcInConfig = GetDescriptorListCopy();
            foreach (UPTK_Extension.UPTK_Extension_Wrapper.descriptor dsc in lstDvcInConfig) {
                if (!ignorelist.Contains((int)dsc.dev_type)) {
                    if (!inconfig || (UPTK_Extension.UPTK_Extension_Wrapper.IsDeviceInConfiguration(dsc.mac_addr) != -1)) {
                        result += 1;
                    }
                }
            }

            return result;
        }
        public void NumDevicesLockedUnlocked(List<int> ignorelist, out int locked, out int unlocked, bool inconfig = false)
        {
            // locked plus unlocked equals the number of devices passing both filters; five devices
            // with two locked give 2 and 3.
            locked = 0;
            unlocked = 0;

            int numSecDvcs = 0;
            List<UPTK_Extension.UPTK_Extension_Wrapper.descriptor> lstDvcInConfig = GetDescriptorListCopy();
            foreach (UPTK_Extension.UPTK_Extension_Wrapper.descriptor dsc in lstDvcInConfig) {

                if (!ignorelist.Contains((int)dsc.dev_type)) {
                    if (!inconfig || (UPTK_Extension.UPTK_Extension_Wrapper.IsDeviceInConfiguration(dsc.mac_addr) != -1)) {
                        numSecDvcs += 1;
                        if (dsc.bitCapabilities[(int)UPTK_Extension.UPTK_Extension_Wrapper._DeviceCapabilities.SECURITY_LOCKED]) {
                            locked +=1;
                        }
                        else {
                            unlocked +=1;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Get the number of devices which support security and are locked
        /// </summary>
        /// <returns>the number of devices which support security and are locked</returns>
        public int NumDevicesLocked(List<int> ignorelist, bool inconfig = false)
        {
            // Counts the same devices NumDevicesLockedUnlocked reports as locked, using the same
            // two filters.
            int result = 0;
 
            List<UPTK_Extension.UPTK_Extension_Wrapper.descriptor> lstDvcInConfig = GetDescriptorListCopy();
            foreach (UPTK_Extension.UPTK_Extension_Wrapper.descriptor dsc in lstDvcInConfig) {

                if (!ignorelist.Contains((int)dsc.dev_type)) {
                    if (!inconfig || (UPTK_Extension.UPTK_Extension_Wrapper.IsDeviceInConfiguration(dsc.mac_addr) != -1)) {
                        if (dsc.bitCapabilities[(int)UPTK_Extension.UPTK_Extension_Wrapper._DeviceCapabilities.SECURITY_LOCKED]) {
                            result += 1;
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Get the number of devices which support security and are un-locked
        /// </summary>
        /// <returns>the number of devices which support security and are un-locked</returns>
        public int NumDevicesUnlocked(List<int> ignorelist, bool inconfig = false)
        {
            // Counts the same devices NumDevicesLockedUnlocked reports as unlocked, using the same
            // two filters.
            int result = 0;
            List<UPTK_Extension.UPTK_Extension_Wrapper.descriptor> lstDvcInConfig = GetDescriptorListCopy();
            foreach (UPTK_Extension.UPTK_Extension_Wrapper.descriptor dsc in lstDvcInConfig) {

                if (!ignorelist.Contains((int)dsc.dev_type)) {
                    if (!inconfig || (UPTK_Extension.UPTK_Extension_Wrapper.IsDeviceInConfiguration(dsc.mac_addr) != -1)) {
                        if (!dsc.bitCapabilities[(int)UPTK_Extension.UPTK_Extension_Wrapper._DeviceCapabilities.SECURITY_LOCKED]) {
                            result += 1;
                        }
                    }
                }
            }

            return result;
        }

        public void NumDevicesForPasswordStates(List<int> ignorelist, long locTs, out int same, out int older, out int newer, bool inconfig = false)
        {
            // Classifies key timestamps against locTs. With locTs 100: 100 is same, 90 older, 110
            // newer. With locTs 0, no device is classified and all three stay 0.
            same = 0;
            older = 0;
            newer = 0;
            int numSecDvcs = 0;
            List<UPTK_Extension.UPTK_Extension_Wrapper.descriptor> lstDvcInConfig = GetDescriptorListCopy();
            foreach (UPTK_Extension.UPTK_Extension_Wrapper.descriptor dsc in lstDvcInConfig) {

                if (!ignorelist.Contains((int)dsc.dev_type)) {
                    if (!inconfig || (UPTK_Extension.UPTK_Extension_Wrapper.IsDeviceInConfiguration(dsc.mac_addr) != -1)) {
                        numSecDvcs += 1;
                        if (locTs != 0)  {
                            if (dsc.keysTimestamp == locTs) {
                                same += 1;
                            }
                            else if (dsc.keysTimestamp < locTs) {
                                older += 1;
                            }
                            else {
                                newer += 1;
                            }
                        }
                    }
                }
            }
        }

        public bool isUptkVersionAligned()
        {
            // Returns false as soon as one cached descriptor meets three conditions: its UPTK
            // version differs from the local one, its type is in the listed set, and it carries
            // the current configuration timestamp or 0. Version differences on other types do not
            // count.
            bool bRet = true;
            string localVersion;

            UPTK_Extension.UPTK_Extension_Wrapper.getUPTKVersion(out localVersion);
            // getConfigTimeStamp maps -1 to 0. So without a configuration, a listed device at
            // timestamp 0 with another version still makes the result false.
            long configTS = getConfigTimeStamp();

            List<UPTK_Extension.UPTK_Extension_Wrapper.descriptor> lstDvcInConfig = GetDescriptorListCopy();

            foreach (UPTK_Extension.UPTK_Extension_Wrapper.descriptor descriptor in lstDvcInConfig) {
                if (descriptor.uptk_version != localVersion) {
                    // filtro per device types che possono usare una versione di uptk differente, polling door, SWB ed altri
                    if(
                        descriptor.dev_type == UPTK_Extension.UPTK_Extension_Wrapper.McastDevType.TALKER ||
                        descriptor.dev_type == UPTK_Extension.UPTK_Extension_Wrapper.McastDevType.CM ||
                        descriptor.dev_type == UPTK_Extension.UPTK_Extension_Wrapper.McastDevType.SWB ||
                        descriptor.dev_type == UPTK_Extension.UPTK_Extension_Wrapper.McastDevType.PACM ||
                        descriptor.dev_type == UPTK_Extension.UPTK_Extension_Wrapper.McastDevType.ADP ||
                        descriptor.dev_type == UPTK_Extension.UPTK_Extension_Wrapper.McastDevType.CLOCK ||
                        descriptor.dev_type == UPTK_Extension.UPTK_Extension_Wrapper.McastDevType.PEIP ||
                        descriptor.dev_type == UPTK_Extension.UPTK_Extension_Wrapper.McastDevType.GATEWAY
                      ) {
                        if (descriptor.configTimestamp == configTS || descriptor.configTimestamp == 0) {
                            bRet = false;
                            break;
                        }
                    }
                }
            }
            return bRet;
        }

        public List<UPTK_Extension.UPTK_Extension_Wrapper.descriptor> getListOfMismatchingUptk()
        {
            string localVersion;
            // Collects exactly the descriptors that make isUptkVersionAligned return false,
            // keeping all of them instead of stopping at the first.
            List<UPTK_Extension.UPTK_Extension_Wrapper.descriptor> mismatchList = new List<UPTK_Extension.UPTK_Extension_Wrapper.descriptor>();

            UPTK_Extension.UPTK_Extension_Wrapper.getUPTKVersion(out localVersion);
            long configTS = getConfigTimeStamp();

            List<UPTK_Extension.UPTK_Extension_Wrapper.descriptor> lstDvcInConfig = GetDescriptorListCopy();

            foreach (UPTK_Extension.UPTK_Extension_Wrapper.descriptor descriptor in lstDvcInConfig) {
                if (descriptor.uptk_version != localVersion) {
                    // filtro per device types che possono usare una versione di uptk differente, polling door, SWB ed altri
                    if (
                        descriptor.dev_type == UPTK_Extension.UPTK_Extension_Wrapper.McastDevType.TALKER ||
                        descriptor.dev_type == UPTK_Extension.UPTK_Extension_Wrapper.McastDevType.CM ||
                        descriptor.dev_type == UPTK_Extension.UPTK_Extension_Wrapper.McastDevType.SWB ||
                        descriptor.dev_type == UPTK_Extension.UPTK_Extension_Wrapper.McastDevType.PACM ||
                        descriptor.dev_type == UPTK_Extension.UPTK_Extension_Wrapper.McastDevType.ADP ||
                        descriptor.dev_type == UPTK_Extension.UPTK_Extension_Wrapper.McastDevType.CLOCK ||
                        descriptor.dev_type == UPTK_Extension.UPTK_Extension_Wrapper.McastDevType.PEIP ||
                        descriptor.dev_type == UPTK_Extension.UPTK_Extension_Wrapper.McastDevType.GATEWAY
                        ) {
                        if (descriptor.configTimestamp == configTS || descriptor.configTimestamp == 0) {
                            mismatchList.Add(descriptor);
                        }
                    }
                }
            }
            return mismatchList;
        }



        public long GetLocalKeyTimestamp()
        {
            // Zero when no local descriptor can be read.
            long numts = 0;
            UPTK_Extension.UPTK_Extension_Wrapper.descriptor dsc = Instance.GetLocalDeviceDesciptor();
            if (dsc != null) {
                numts = dsc.keysTimestamp;
            }
            return numts;
        }

        /// <summary>
        /// Deteremine the latest key timestamp of descriptors
        /// </summary>
        public long getLatestKeyTimeStamp()
        {
            // Maximum keysTimestamp over the cached copy; 0 for an empty list or when no value is
            // positive.
            long numts = 0;
            List<UPTK_Extension.UPTK_Extension_Wrapper.descriptor> lstDvcInConfig = GetDescriptorListCopy();
            if (lstDvcInConfig.Count > 0) {
                lock (_lockThis) {
                    foreach (UPTK_Extension.UPTK_Extension_Wrapper.descriptor descriptor in lstDvcInConfig) {
                        if (descriptor.keysTimestamp > numts) {
                            numts = descriptor.keysTimestamp;
                        }
                    }
                }
            }
            return numts;
        }

        /// <summary>
        /// Get Configuration TimeStamp as DateTime
        /// </summary>
        public DateTime getConfigTimeStampAsDateTime()
        {
            DateTime dtStamp;
            dtStamp = new DateTime();
            // A -1 from the wrapper maps to the epoch itself; any other value is added as seconds,
            // so 86400 gives one day after the epoch.
            int iCfgTime = UPTK_Extension.UPTK_Extension_Wrapper.GetConfigTimeStamp();
            if (iCfgTime == -1) {
                dtStamp = _Epoch;
            }
            else {
                dtStamp = _Epoch.AddSeconds(iCfgTime);
            }
            return dtStamp;
        }

        /// <summary>
        /// Get Configuration TimeStamp as number
        /// </summary>
        public long getConfigTimeStamp()
        {
            long numts = 0;
            // -1 becomes 0; other values, negative ones included, pass through unchanged.
            int iCfgTime = UPTK_Extension.UPTK_Extension_Wrapper.GetConfigTimeStamp();
            if (iCfgTime != -1) {
                numts = iCfgTime;
            }
            return numts;
        }


        /// <summary>
        /// Import Remote Keys 
        /// 
        /// </summary>
        public bool importRemoteKeys(string localmac, string adminpwd, string remotemac, string remoteip, frmProcedureExecutionLog frmExe = null, bool manageCapability=true)
        {
            bool result = false;
            bool justSet = false;
            if (manageCapability) {
                // justSet is true only when this call actually switched the receiver on, so a
                // capability that was already on stays on afterwards.
                justSet = Instance.enableDisableConfigurationReceiverCapability(true, localmac);
            }

            if (frmExe != null) {
                 frmExe.addRow(T.getText("STR_TRYING", new string[] { remoteip, remotemac}) );
            }
            int iResult = UPTK_Extension.UPTK_Extension_Wrapper.GetRemoteKeys(localmac, remoteip, remotemac, 1000, adminpwd);
            // Any non-negative result is success. Codes -1, -2 and -3 map to the three failure
            // texts; any other negative code logs nothing.
            if (iResult >= 0) {
                if (frmExe != null) {
                    frmExe.addRow(String.Format(T.getText("STR_SUCCESS")));
                }

                result = true;
            }
            else {
                if (frmExe != null) {
                    switch (iResult) {
                        case -1:
                            frmExe.addRow(String.Format(T.getText("STR_FAIL1")));
                            break;
                        case -2:
                            frmExe.addRow(String.Format(T.getText("STR_FAIL2")));
                            break;
                        case -3:
                            frmExe.addRow(String.Format(T.getText("STR_FAIL3")));
                            break;
                    }
                }
            }
            if (manageCapability && justSet) {
                Instance.enableDisableConfigurationReceiverCapability(false, localmac);
            }
            return result;
        }


        /// <summary>
        /// Check if model name corresponds to a decoder for HDD EF450 configuration
        /// </summary>
        public bool isSpecialDecoder(string modelName)
        {
            // Exact, case-sensitive comparison, so a model string with surrounding spaces does not
            // match.
            return ("1060.84".Equals(modelName));
        }

        public bool isMax(string modelName)
        {
            // Prefix test, so any model name starting with one of these strings matches; null
            // gives false.
            if(
                (modelName != null) && (
                    (modelName.StartsWith("1717.2")) ||  
                    (modelName.StartsWith("1717.3")) || 
                    (modelName.StartsWith("1717.4")) ||
                    (modelName.StartsWith("1761.2")) ||
                    (modelName.StartsWith("1761.3")) ||
                    (modelName.StartsWith("1761.4")) ||
                    (modelName.StartsWith("1741.1"))
                )
              ) {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Check if model name corresponds to a keyreader
        /// </summary>
        public bool isKeyReader(string modelName)
        {
            if (("1060.82".Equals(modelName)) || ("1060.86".Equals(modelName))) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Check if model name corresponds to a lift interface
        /// </summary>
        public bool isLiftInterface(string modelName)
        {
            return ("1060.37".Equals(modelName));

        }
        public bool isLightDeviceModel(string modelName)
        {
            // Models matching any of these three checks are skipped as key or configuration
            // sources by both import algorithms.
            return isSpecialDecoder(modelName) || isKeyReader(modelName) || isLiftInterface(modelName);
        }
        public bool importRemoteKeysAlgo(string localmac, string adminpwd, ref string remotemac, ref string remoteip, ref int retries, ref long remotekeyts, frmProcedureExecutionLog frmExe = null)
        {
            int maxRetry = MAX_CAPABILITES_COLUMNS; // trucco... non esiste una costante specifica.
            int numretry = 0;
            bool result = false;
            remotemac = "";
            remoteip = "";
            // The receiver is switched on unconditionally here and switched off at the end
            // whatever its earlier state. importRemoteKeys, by contrast, restores only its own
            // change.
            enableDisableConfigurationReceiverCapability(true, localmac);

            remotekeyts = 0;
            long latestkeyts = getLatestKeyTimeStamp();
            long localkeyts = GetLocalKeyTimestamp();
            if (frmExe != null) {
                 frmExe.addRow(T.getText("STR_IMPORTING_KEYS"));
            }
            // When the local key timestamp already equals the newest cached one, nothing is
            // imported and remotekeyts reports that value. Otherwise only full devices holding the
            // newest timestamp are tried: with latest 500 and local 400, each device at 500 is
            // tried.
            if (localkeyts != latestkeyts) {
                List<UPTK_Extension.UPTK_Extension_Wrapper.descriptor> lstDvcInConfig = GetDescriptorListCopy();
                if (lstDvcInConfig.Count > 0) {
                    foreach (UPTK_Extension.UPTK_Extension_Wrapper.descriptor descriptor in lstDvcInConfig) {
                        if ((!isLightDeviceModel(descriptor.model)) && (descriptor.keysTimestamp == latestkeyts)) {
                            // When the local descriptor already shows the receiver on,
                            // importRemoteKeys neither enables nor disables it, leaving the
                            // switching to this method.
                            if (importRemoteKeys(localmac, adminpwd, descriptor.mac_addr, descriptor.ip_addr, frmExe)) {
                                remoteip = descriptor.ip_addr;
                                remotemac = descriptor.mac_addr;
                                result = true;
                                break;
                            }
                            else {
                                numretry += 1;
                            }
                            // Only failures count. With maxRetry 10, the loop aborts after the
                            // tenth failed candidate; if fewer candidates exist and all fail, it
                            // ends with false and no abort message.
                            if (numretry >= maxRetry) {
                                if (frmExe != null) {
                                     frmExe.addRow(String.Format(T.getText("STR_ABORT_IMPORT_CONFIG")));
                                }
                                result = false;
                                break;
                            }
                        }
                    }
                }
                else {
                    if (frmExe != null) {
                         frmExe.addRow(String.Format(T.getText("STR_NO_DEVICES_TO_ASK")));
                    }
                }
            }
            else {
                result = true;
                remotekeyts = localkeyts;
                if (frmExe != null) {
                     frmExe.addRow(T.getText("STR_NO_NEED_TO_IMPORT"));
                }
            }


            bool result2 = result;
            enableDisableConfigurationReceiverCapability(false, localmac);
            return result2;

        }

        //------------------------------------
        /// <summary>
        /// Import Remote Keys from device
        /// 
        /// </summary>
        public bool importRemoteKeysFromDevice(string localmac, string adminpwd, string remotemac, string remoteip)
        {
            bool result = false;
            // Single attempt with no capability handling and no logging; a non-negative result
            // means success.
            int iResult = UPTK_Extension.UPTK_Extension_Wrapper.GetRemoteKeys(localmac, remoteip, remotemac, 1000, adminpwd);
            if (iResult >= 0) {
                result = true;
            }
            return result;
        }


        //------------------------------------
        public bool canProvideConfiguration(UPTK_Extension.UPTK_Extension_Wrapper.descriptor dvc)
        {
            // A null descriptor gives false instead of throwing.
            return dvc != null && dvc.bitCapabilities[(int)UPTK_Extension.UPTK_Extension_Wrapper._DeviceCapabilities.CONFIGURATION_DISTRIBUTION];
        }
        public bool canProvideConfiguration(string macAddress)
        {
            bool _retBool = false;
            List<UPTK_Extension.UPTK_Extension_Wrapper.descriptor> lstDvcInConfig = GetDescriptorListCopy();
            foreach (UPTK_Extension.UPTK_Extension_Wrapper.descriptor descriptor in lstDvcInConfig) {
                // The MAC comparison ignores case, and the first match decides.
                if (descriptor.mac_addr.ToUpper() == macAddress.ToUpper()) {
                    {
                        _retBool = canProvideConfiguration(descriptor);
                        break;
                    }
                }
            }
            return _retBool;

        }


        public bool importRemoteConfigurationAlgo(long latestkeyts, string localmac, string remotemac, string remoteip, string filepath2saveconfiguration, frmProcedureExecutionLog frmExe = null)
        {
            int maxRetry = MAX_CAPABILITES_COLUMNS; // trucco... non esiste una costante specifica.
            int numretry = 0;
            bool result = false;
            enableDisableConfigurationReceiverCapability(true, localmac);

            //
            // Prima di tutto lo provo con quello mostrato!
            //
            bool bSkipFirstTime = true;
            // The caller's suggested device is tried first when both its MAC and IP are non-empty.
            // remotemac and remoteip are value parameters, so the device chosen by the scan is not
            // reported back.
            if (remotemac.Length > 0 && remoteip.Length > 0) {
                //
                if (importRemoteConfiguration(localmac, remotemac, remoteip, filepath2saveconfiguration, frmExe)) {
                    bSkipFirstTime = false;
                    result = true;
                }
            }
            if (bSkipFirstTime) {
                List<UPTK_Extension.UPTK_Extension_Wrapper.descriptor> lstDvcInConfig = GetDescriptorListCopy();
                if (lstDvcInConfig.Count > 0) {
                    foreach (UPTK_Extension.UPTK_Extension_Wrapper.descriptor descriptor in lstDvcInConfig) {
                        // Scan candidates must be full devices that advertise configuration
                        // distribution and hold the given key timestamp. The suggested device can
                        // be tried a second time if it qualifies.
                        if ((!isLightDeviceModel(descriptor.model))  && canProvideConfiguration(descriptor) && (descriptor.keysTimestamp == latestkeyts)) {
                            remotemac = descriptor.mac_addr;
                            remoteip = descriptor.ip_addr;
                            if (importRemoteConfiguration(localmac, remotemac, remoteip, filepath2saveconfiguration, frmExe)) {
                                result = true;
                                break;
                            }
                            else {
                                numretry += 1;
                            }
                            // Same retry rule as the key import: only failed attempts count toward
                            // maxRetry.
                            if (numretry >= maxRetry) {
                                if (frmExe != null) {
                                    frmExe.addRow(String.Format("Aborting import configuration.\r\n"));
                                }
                                result = false;
                                break;
                            }
                        }
                    }
                }
                else {
                    if (frmExe != null) {
                        frmExe.addRow(String.Format("No devices to ask key/configuration.\r\n"));
                    }
                }
            }
            // Switched off regardless of whether the receiver was on before the call.
            enableDisableConfigurationReceiverCapability(false, localmac);
            return result;
        }


        /// <summary>
        /// Import Remote Keys 
        /// 
        /// </summary>
        public bool importRemoteConfiguration(string localmac, string remotemac, string remoteip, string filepath2saveconfiguration, frmProcedureExecutionLog frmExe = null)
        {
            bool result = false;
            // _changed is true only if this call turned the receiver on, and only then is it
            // turned back off at the end.
            bool _changed = enableDisableConfigurationReceiverCapability(true, localmac);

            if (frmExe != null) {
                frmExe.addRow(T.getText("STR_TRYING_CONFIG", new string[] { remoteip, remotemac }));
            }
            int iResult = UPTK_Extension.UPTK_Extension_Wrapper.GetRemoteConfiguration(localmac, remoteip, remotemac, IMPORT_CONFIGURATION_TIMEOUT_MILLIS, filepath2saveconfiguration);
            if (iResult >= 0) {
                if (frmExe != null) {
                    frmExe.addRow(T.getText("STR_SUCCESS"));
                }
                result = true;
            }
            else {
                if (frmExe != null) {
                    // -4 shows the third failure text and -3 the fourth; any other negative code
                    // logs nothing.
                    switch (iResult) {
                        case -1:
                            frmExe.addRow(T.getText("STR_FAIL1"));
                            break;
                        case -2:
                            frmExe.addRow(T.getText("STR_FAIL2"));
                            break;
                        case -4:
                            frmExe.addRow(T.getText("STR_FAIL3"));
                            break;
                        case -3:
                            frmExe.addRow(T.getText("STR_FAIL4"));
                            break;
                    }
                }
                result = false;
            }

            if (_changed) {
                enableDisableConfigurationReceiverCapability(false, localmac);
            }
            return result;
        }

        public void refreshLocalInterfacesList()
        {
            _LocalIpList = UtilityClass.Utils.LocalIPAddress();
        }
        /// <summary>
        /// Disconnect from UPTK
        /// </summary>
        public void disconnect()
        {
            // Only marks the interface disconnected; the wrapper keeps running until UPTKShutDown.
            if (_SelectedInterface != null) {
                _SelectedInterface.IsConnected = false;
            }
        }

        /// <summary>
        /// Shut down the UPTK and perform cleanup before closing Norvidor Configurator
        /// </summary>
        /// <returns>True if operation is successful false otherwise</returns>
        public bool UPTKShutDown(bool dispose = false)
        {
            // Viene disinserita la connessione con UPTK
            bool bReturn = false;

            disconnect();

            // On a non-zero shutdown result the interface is still marked disconnected, but
            // _UPTKInit stays set, so the start-once checks still block.
            if (UPTK_Extension.UPTK_Extension_Wrapper.ShutdownUPTK() == 0) {
                // Viene eseguita la shut down di UPTK
                if (dispose) {
                    Dispose();
                }
                bReturn = true;
                _UPTKInit = false;
            }

            return bReturn;
        }

        //------------------------------------
        // Seziona di check duplicazioni
        //------------------------------------
        private void checkProblem(UPTK_Extension.UPTK_Extension_Wrapper.descriptor dsc)
        {
        }

        //------------------------------------
        /// <summary>
        /// Write all descriptors information in xml format for configurator
        /// </summary>
        /// <returns></returns>
        public string serializeDescriptorsToXmlForConfigurator()
        {
            // Writes one self-closing device element per cached descriptor, with dev_type as its
            // integer value, e.g. a device element with model="M" devType="3" plus mac, name and
            // version attributes.
            StringBuilder sbXmlDoc = new StringBuilder();
            sbXmlDoc.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\r\n");
            sbXmlDoc.Append("<descriptors>\r\n");
            List<UPTK_Extension.UPTK_Extension_Wrapper.descriptor> lstDvcInConfig = GetDescriptorListCopy();
            foreach (UPTK_Extension.UPTK_Extension_Wrapper.descriptor dsc in lstDvcInConfig) {
                string xmlInfo = "";
                xmlInfo = String.Format("<device model=\"{0}\" devType=\"{1}\" mac=\"{2}\" name=\"{3}\" version=\"{4}\"/>\r\n", dsc.model, Convert.ToInt32(dsc.dev_type), dsc.mac_addr, dsc.name, dsc.version);
                sbXmlDoc.Append(xmlInfo);
            }
            sbXmlDoc.Append("</descriptors>\r\n");

            return sbXmlDoc.ToString();
        }

        public bool serializeDescriptorsToXmlForConfiguratorToFile(string filepath)
        {
            bool bRet = false;
            try {
                string xmlText = serializeDescriptorsToXmlForConfigurator();
                // A StreamWriter opened with only a path writes UTF-8, matching the encoding
                // declared in the text. Any exception gives false.
                StreamWriter sw = new StreamWriter(filepath);
                sw.Write(xmlText);
                sw.Flush();
                sw.Close();
                bRet = true;
            }
            catch {
                bRet = false;
            }
            return bRet;
        }

        //------------------ handling messages



        public bool MakeNetworkServerless()
        {
            // Sends MakeNetworkServerless with no parameters, then waits through the subscriber
            // for the reply matching the returned message id. Only a response text of exactly "ok"
            // counts as success.
            UPTK_Extension.UPTK_Extension_Wrapper.IPSStandardMessage response = new UPTK_Extension.UPTK_Extension_Wrapper.IPSStandardMessage();
            int messageID = sendStandardInterfaceMessage("UPTK_HANDLER_STD_INT", "MakeNetworkServerless", null);
            bool result = false;
            _StdIntSubscriber.waitForStdIntResponse(messageID, 1000, ref response);
            if(response != null && response.response == "ok") {
                result = true;
            }
            return result;
        }

        private void m_StdInt_NewSubscriberMessage(object sender, UPTK_Extension.UPTK_Extension_Wrapper.IPSStandardMessage newmsg)
        {
            // Every message is ignored unless ModeProvFromNotify is true.
            if (_modeProvFromNotify) {

                /******* SERVER DISCOVERY *********/

                if (newmsg.component == "UPTK_HANDLER_STD_INT" && newmsg.command == "EndOfDiscovery") {

                    int status = 0;
                    // EndOfDiscovery carries mac|ip|lock state in parameter and the server status
                    // as an integer in sData. With other than exactly three fields, MAC and IP
                    // stay empty and the lock flag stays false. Parameter M|I|Locked gives locked,
                    // because the text is lower-cased before comparing.
                    string[] fullParam = newmsg.parameter.Split(new char[] { '|' });
                    bool bLocked = false;
                    string macAddr = "";
                    string ipAddr  = "";
                    if (fullParam != null && fullParam.Length == 3) {
                        macAddr = fullParam[0];
                        ipAddr  = fullParam[1];
                        bLocked = (fullParam[2].ToLower() == "locked") ? true : false;
                    }

                    // A non-numeric sData reports SERVERLESS with empty addresses but keeps the
                    // parsed lock flag.
                    if (Int32.TryParse(newmsg.sData, out status)) {
                        OnServerDiscoveryDone((UPTKManager.UPTKServerStatus)status, macAddr, ipAddr, bLocked);
                    }
                    else {
                        OnServerDiscoveryDone(UPTKManager.UPTKServerStatus.SERVERLESS, "", "", bLocked);
                    }
                    
                }

                else if (newmsg.component == "UPTK_HANDLER_STD_INT" && newmsg.command == "InvalidServerlessMode") {
                    OnServerDetectedInServerlessMode();
                }

                /******* REMOTE SERVER ACCESS *********/

                else if (newmsg.component == "UPTK_HANDLER_STD_INT" && newmsg.command == "ConnectedToRemoteSystem") {
                    // ConnectedToRemoteSystem carries mac|ip plus optional fields. The lock flag
                    // needs at least three fields; server availability needs a fourth field equal
                    // to server, ignoring case.
                    string[] parameters = newmsg.parameter.Split(new char[] { '|' });
                    bool bLocked = false;
                    if(parameters != null && parameters.Length >= 3) {
                        bLocked = (parameters[2].ToLower() == "locked") ? true : false;
                    }
                    bool isServerInterface = false;
                    if (parameters != null && parameters.Length >= 4) {
                        isServerInterface = (parameters[3].ToLower() == "server") ? true : false;
                    }
                    OnRemoteConnectionDone(true, newmsg.command, newmsg.sData, parameters[0], parameters[1], bLocked, isServerInterface);
                }

                else if (newmsg.component == "UPTK_HANDLER_STD_INT" && newmsg.command == "RemoteSystemConnectionTimeout") {
                    // Every failure command reports through the same event with success false, the
                    // command name as the reason, and empty addresses.
                    OnRemoteConnectionDone(false, newmsg.command, newmsg.sData, "", "", false, false);
                }

                else if (newmsg.component == "UPTK_HANDLER_STD_INT" && newmsg.command == "RemoteSystemUnavailable") {
                    OnRemoteConnectionDone(false, newmsg.command, newmsg.sData, "", "", false, false);
                }


                else if (newmsg.component == "UPTK_HANDLER_STD_INT" && newmsg.command == "RemoteNorvidorServerUnavailable") {
                    OnRemoteConnectionDone(false, newmsg.command, newmsg.sData, "", "", false, false);
                }

                else if (newmsg.component == "UPTK_HANDLER_STD_INT" && newmsg.command == "RemoteAccessUnauthorized") {
                    OnRemoteConnectionDone(false, newmsg.command, newmsg.sData, "", "", false, false);
                }

                else if (newmsg.component == "UPTK_HANDLER_STD_INT" && newmsg.command == "DevicesRebootingInServerlessMode") {
                    OnDevicesRebootingInServerlessMode();
                }

                else if (newmsg.component == "MCAST_DESCRIPTOR_STANDARD_INT" && newmsg.command == "COMMAND_NOTIFY" && newmsg.subCommand == "DESCRIPTORS_MAP_CHANGED") {

                    bool isNewDevice = false;

                    // The wrapper parses the descriptor and reports through isNewDevice whether
                    // its MAC is new.
                    UPTK_Extension_Wrapper.descriptor dsc = UPTK_Extension.UPTK_Extension_Wrapper.parseDescriptorFromStandardInterface(newmsg.parameter, out isNewDevice);

                    if (dsc != null) {

                        // A new device is cached only while alive; one announced as not alive on
                        // first sight is dropped.
                        if (isNewDevice) {
                            if (dsc.isAlive)
                            { 
                                AddDescriptor(dsc);
                            }
                        }
                        else {
                            // An existing descriptor is updated field by field rather than
                            // replaced, so copies from GetDescriptorListCopy, which share the
                            // descriptor objects, see the new values. A MAC reported as known but
                            // absent from the cache is ignored.
                            UPTK_Extension.UPTK_Extension_Wrapper.descriptor original = _DescriptorList.Find(d => d.mac_addr == dsc.mac_addr);
                            if (original != null) {
                                original.bitCapabilities = dsc.bitCapabilities;
                                original.c_data = dsc.c_data;
                                original.configTimestamp = dsc.configTimestamp;
                                original.description = dsc.description;
                                original.dev_type = dsc.dev_type;
                                original.introduceMeCounter = dsc.introduceMeCounter;
                                original.introduceMeInterval = dsc.introduceMeInterval;
                                original.introduceMeMultiple = dsc.introduceMeMultiple;
                                original.ip_addr = dsc.ip_addr;
                                original.isAlive = dsc.isAlive;
                                original.keysTimestamp = dsc.keysTimestamp;
                                original.listening_port = dsc.listening_port;
                                original.local_mac_addr = dsc.local_mac_addr;
                                original.mac_addr = dsc.mac_addr;
                                original.model = dsc.model;
                                original.name = dsc.name;
                                original.os_type = dsc.os_type;
                                original.strCapabilities = dsc.strCapabilities;
                                original.tpc_apt = dsc.tpc_apt;
                                original.tpc_block = dsc.tpc_block;
                                original.tpc_device = dsc.tpc_device;
                                original.tpc_floor = dsc.tpc_floor;
                                original.tpc_site = dsc.tpc_site;
                                original.tpc_stair = dsc.tpc_stair;
                                original.uptk_version = dsc.uptk_version;
                                original.version = dsc.version;
                            }
                        }
                        // In new bind mode the statistics are rebuilt here, synchronously, from a
                        // copy, because updateDataListInternal clears the cached list before
                        // swapping in the one it receives.
                        if (_NewBindMode) {
                            updateDataListInternal(GetDescriptorListCopy());
                        }

                        OnDevicesMapChanged(new EventArgs());
                    }
                }
            }
        }

        /// <summary>
        /// Joins the parameters with '|' and drops the trailing separator: a and b give a|b, while
        /// null or an empty array gives an empty parameter. Returns -1 without sending when there
        /// is no subscriber, otherwise SendCommand's id, used to match the reply.
        /// </summary>
        private int sendStandardInterfaceMessage(string component, string cmd, string subcmd, string[] parameters)
        {
            int idSnd = -1;

            if (_StdIntSubscriber != null) {
                UPTK_Extension.UPTK_Extension_Wrapper.IPSStandardMessage standardmsg = new UPTK_Extension.UPTK_Extension_Wrapper.IPSStandardMessage();
                standardmsg.component = component;
                standardmsg.command = cmd;
                standardmsg.subCommand = subcmd;
                standardmsg.parameter = "";
                if (parameters != null) {
                    foreach (string s in parameters) {
                        standardmsg.parameter += s + "|";
                    }
                    if (standardmsg.parameter.Length > 0) {
                        standardmsg.parameter = standardmsg.parameter.Substring(0, standardmsg.parameter.Length - 1);
                    }
                }
                idSnd = standardmsg.SendCommand();
            }
            return idSnd;
        }
        
        /// <summary>
        /// Same as the overload above, but subCommand is left unset.
        /// </summary>
        private int sendStandardInterfaceMessage(string component, string cmd, string[] parameters)
        {
            int idSnd = -1;

            if (_StdIntSubscriber != null) {
                UPTK_Extension.UPTK_Extension_Wrapper.IPSStandardMessage standardmsg = new UPTK_Extension.UPTK_Extension_Wrapper.IPSStandardMessage();
                standardmsg.component = component;
                standardmsg.command = cmd;
                standardmsg.parameter = "";
                if (parameters != null) {
                    foreach (string s in parameters) {
                        standardmsg.parameter += s + "|";
                    }
                    if (standardmsg.parameter.Length > 0) {
                        standardmsg.parameter = standardmsg.parameter.Substring(0, standardmsg.parameter.Length - 1);
                    }
                }
                idSnd = standardmsg.SendCommand();
            }
            return idSnd;
        }

        public void SetNewBindMode(bool newBindMode)
        {
            // Takes effect from the next descriptor update; a rebuild already queued on the thread
            // pool still runs.
            _NewBindMode = newBindMode;
        }
 
        // Controlla se le porte utilizzate dall'UPTK sono disponibili o meno
        // versione modificata di un metodo DuplicateInstance, puntava a registri e file di conf inesistenti in versioni pi recenti dell'os
        public static bool AreUPTKPortsInUse()
        {
            bool bRet = false;
            // Loads translations itself because it is static and may run before Instance exists;
            // the error message text depends on them.
            if (!_resourcesLoaded) {
                ResourceStringLoader.LoadTranslations();
                _resourcesLoaded = true;
            }

            PortsUseReport ports = UPTK_Extension.UPTK_Extension_Wrapper.CheckUPTKPortsInUse();

            // Ports reported as only temporarily unavailable also count as in use.
            if (ports.HasUnavailablePorts() || ports.HasOnlyTemporarilyUnavailablePorts()) {
                string temp = "";
                List<TcpPortState> listOfPorts = new List<TcpPortState>();
                // Port numbers are joined with commas, each listed once: 5000, 5000 and 5001 give
                // 5000,5001. The value 5 is passed to ListPort as is.
                listOfPorts = ports.ListPort(5);
                for (int i = 0; i < listOfPorts.Count; i++) {
                    if (!temp.Contains(listOfPorts[i].Port.ToString() + ",")) {
                        temp = temp + listOfPorts[i].Port.ToString() + ",";
                    }
                }
                if (temp.Length > 0) {
                    temp = temp.Substring(0, temp.Length - 1);
                }
                MessageBox.Show(T.getText("STR_UPTK_PORTS_IN_USE", new string[] { temp }), T.getText("STR_ERROR"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                bRet = true;
            }
            return bRet;
        }
        // versione senza alcuna costruzione di GUI
        public static bool AreUPTKPortsInUseNoGUI()
        {
            // Same check with no translations and no message box; only the boolean result reaches
            // the caller.
            bool bRet = false;
            PortsUseReport ports = UPTK_Extension.UPTK_Extension_Wrapper.CheckUPTKPortsInUse();
            if (ports.HasUnavailablePorts() || ports.HasOnlyTemporarilyUnavailablePorts()) {
                string temp = "";
                List<TcpPortState> listOfPorts = new List<TcpPortState>();
                listOfPorts = ports.ListPort(5);
                for (int i = 0; i < listOfPorts.Count; i++) {
                    if (!temp.Contains(listOfPorts[i].Port.ToString() + ",")) {
                        temp = temp + listOfPorts[i].Port.ToString() + ",";
                    }
                }
                if (temp.Length > 0) {
                    temp = temp.Substring(0, temp.Length - 1);
                }
                bRet = true;
            }
            return bRet;
        }
    }
}
