/*
 * Tracks the diagnostic state of the devices seen on the selected UPTK interface and turns it into
 * counts, category lists and a paged table for a diagnostic panel. It enables the diagnostic
 * capability and subscribes two standard-interface subscribers to the diagnostic component. After
 * that, start asks for a full system status. Replies and notifications arrive in
 * _StdIntSubscriber_NewSubscriberMessage, which parses the device XML into mDevices and rebuilds
 * statistics in updateStats. A timer then copies changed devices into mDataTable, which paging,
 * sorting and filtering read. Synchronous request methods send a command and block on a subscriber
 * until the matching reply arrives or the timeout passes.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Timers;
using System.Threading;
using System.Xml;
using System.Data;
using System.Linq;
using System.Security.Policy;
using System.ComponentModel;

using FensaRa.Uptk;
using UPTK_Extension;
using static UPTK_Extension.UPTK_Extension_Wrapper;
using IITShared;
using USharpShared;



namespace BrinoRex
{
    /// <summary>
    /// Disposing stops the refresh timer, unregisters from status updates, releases both
    /// subscribers and switches the diagnostic capability off again on the selected interface.
    /// </summary>
    public class DiagnosticModel : IDisposable
    {
        /// <summary>
        /// Component name put on every outgoing standard-interface message and used to subscribe
        /// both subscribers, so incoming messages are matched against it.
        /// </summary>
        private const string DIAGNOSTICS_STDINT_COMPONENT = "DIAGNOSTIC_STANDARD_INTERFACE";

        /// <summary>
        /// Guards mDevices and the data tables between the subscriber message handler, the timer
        /// refresh and full table rebuilds.
        /// </summary>
        object mLock = new object();
        /// <summary>
        /// Latest diagnostic record per device, keyed by the MAC address reported in the status
        /// XML; the selected interface's own MAC is never stored.
        /// </summary>
        Dictionary<string, DiagnosticData> mDevices = new Dictionary<string, DiagnosticData>();
        /// <summary>
        /// One counter per eCountDevicesOptions value, with MAX giving the array size; updateStats
        /// zeroes and refills it, and the counts are read under lock(mStats).
        /// </summary>
        int[] mStats = new int[(int)eCountDevicesOptions.MAX];

        /// <summary>
        /// Number of table pages, recomputed by updateDataTable from the row count; it starts at 1
        /// so pageDown cannot move past page 0 while the table is empty.
        /// </summary>
        int mTotalPages = 1;
        /// <summary>
        /// Current sort direction for each of the 13 table columns, indexed by column id;
        /// sortColumn flips an entry before it sorts, so the first click on a column sorts
        /// ascending.
        /// </summary>
        string[] mColOrders = { "desc", "desc", "desc", "desc", "desc", "desc",
                                "desc", "desc", "desc", "desc", "desc", "desc" ,"desc" };

        public eDisplayDevicesFilters _Filter;

        /// <summary>
        /// mDataTable holds every visible device row; mPaginatedDataTable is refilled with only the
        /// current page's rows for display, and both use the MAC column as primary key.
        /// </summary>
        DataTable mDataTable;
        DataTable mPaginatedDataTable;
        /// <summary>
        /// The first subscriber receives the asynchronous notifications and answers synchronous
        /// requests; the second has no message handler and is used for system id and
        /// distribution-list queries.
        /// </summary>
        PubSubSubscriber_StdInt _StdIntSubscriber = null;
        PubSubSubscriber_StdInt _StdIntSubscriber2 = null;
        /// <summary>
        /// Periodic refresh timer created in init; OnTimedEvent can lengthen its interval when a
        /// refresh runs long.
        /// </summary>
        System.Timers.Timer mTimer;

        /// <summary>
        /// Panel passed to the timer as SynchronizingObject; it is read in init, so setGUI has to
        /// be called before init for Elapsed to run on the panel's thread.
        /// </summary>
        usrPanelDiagnostic mPanel = null;
        /// <summary>
        /// Zero-based page index; the filters and sorting reset it to 0, and pageUp and pageDown
        /// keep it within 0 .. mTotalPages - 1.
        /// </summary>
        int mCurrentPage = 0;
        public const int DIAGNOSTIC_PAGE_SIZE = 30;

        /// <summary>
        /// Server details, set by initLockStatusAndServerInfo or fetched in start for server-based
        /// systems; updateDataTable writes the configured flag of the matching device into it.
        /// </summary>
        NorviDorServerInfo mServerInfo;
        /// <summary>
        /// Count of device entries received since the last timer refresh; OnTimedEvent only
        /// rebuilds the table when it is above zero and resets it afterwards.
        /// </summary>
        int mRefreshedDevices = 0;
        public bool AutoRefresh { get; set; } = false;

        // Filtering
        int mOperatingModeFilter;

        /// <summary>
        /// Lock state of the system, which can be set by server discovery, by initLockStatus, and
        /// by updateStats; updateStats resets it to NOTSET on every run and derives it again from
        /// the smart devices.
        /// </summary>
        eSystemLockedStatus mSystemLocked = eSystemLockedStatus.NOTSET;
        /// <summary>
        /// Last configuration alignment reported to listeners, so ConfigurationAlignmentChanged
        /// fires only when the value changes.
        /// </summary>
        bool mAligned = false;

        /// <summary>
        /// Column indexes into the table rows; they follow the order of the header text in init and
        /// of the row array built in updateDataTable.
        /// </summary>
        public const int COL_DEVICE_NAME = 0;
        public const int COL_DEVICE_TYPE = 1;
        public const int COL_DEVICE_FIRMWARE_VER = 2;
        public const int COL_DEVICE_UPTK_VER = 3;
        public const int COL_DEVICE_MAC = 4;
        public const int COL_DEVICE_IP = 5;
        public const int COL_DEVICE_CONFIG_TS = 6;
        public const int COL_DEVICE_MODE = 7;
        public const int COL_DEVICE_ALIVE = 8;
        public const int COL_DEVICE_ALIGNED = 9;
        public const int COL_DEVICE_CONFIGURED = 10;
        public const int COL_DEVICE_AUTOTEST_OK = 11;
        public const int COL_DEVICE_LOCKED = 12;

        /// <summary>
        /// Category lists rebuilt from mDevices on every updateStats run; the public List
        /// properties return these same instances, so callers see them cleared and refilled.
        /// </summary>
        List<DeviceDescriptorExtended> mlistDevicesInConfiguration = new List<DeviceDescriptorExtended>();
        List<DeviceDescriptorExtended> mlistDevicesNotInConfiguration = new List<DeviceDescriptorExtended>();
        List<DeviceDescriptorExtended> mlistDevicesOlderConfiguration = new List<DeviceDescriptorExtended>();
        List<DeviceDescriptorExtended> mlistDevicesNewerConfiguration = new List<DeviceDescriptorExtended>();
        List<DeviceDescriptorExtended> mlistDevicesWithSamePassword = new List<DeviceDescriptorExtended>();
        List<DeviceDescriptorExtended> mlistDevicesWithOlderPassword = new List<DeviceDescriptorExtended>();
        List<DeviceDescriptorExtended> mlistDevicesWithNewerPassword = new List<DeviceDescriptorExtended>();
        List<DeviceDescriptorExtended> mlistDevicesLocked = new List<DeviceDescriptorExtended>();
        List<DeviceDescriptorExtended> mlistDevicesUnlocked = new List<DeviceDescriptorExtended>();
        List<DeviceDescriptorExtended> mlistDevicesUPTKMismatch = new List<DeviceDescriptorExtended>();
        /// <summary>
        /// MAC addresses in upper case of alive devices that are considered for configuration,
        /// filled by updateStats.
        /// </summary>
        List<string> mlistDevicesAlive = new List<string>();

        /// <summary>
        /// Configurations found among alive devices, keyed by the configuration timestamp as a
        /// string, with a device count and owner for each; filled by
        /// updateConfigurationListIfNeeded.
        /// </summary>
        Dictionary<string, ConfigurationListItem> mConfigurationsList = new Dictionary<string, ConfigurationListItem>();

        /// <summary>
        /// Static map from numeric device type to a translated display name, filled in the
        /// constructor.
        /// </summary>
        public static Dictionary<int, string> UPTKDevices = new Dictionary<int, string>();

        /// <summary>
        /// Text filter matched without case against device name and MAC; an empty string turns the
        /// text filter off.
        /// </summary>
        string mFilterText = "";
        /// <summary>
        /// UPTK version of this program, read once in the constructor; each device's version is
        /// compared with it for the aligned flag and the compatibility check.
        /// </summary>
        string mUPTKVersion = "";

        /// <summary>
        /// Cache of system ids by MAC filled by requestSystemIdToDevice; only positive answers are
        /// stored, and clearConfigurationsList empties it.
        /// </summary>
        Dictionary<string, int> mSystemIds = new Dictionary<string, int>();

        /// <summary>
        /// Set when the first successful full status arrives, through OnDiagnosticStarted.
        /// </summary>
        bool mStarted = false;

        public NorviDorServerInfo ServerInfo
        {
            get { return mServerInfo; }
        }

        /******************* PUBLIC INTERFACE *******************/
        public DiagnosticModel()
        {
            // Keys are device type numbers and values come from the translation table; Add throws
            // if a key is already present in this static map.
            UPTKDevices.Add(0, T.getText("Video Doorphone"));
            UPTKDevices.Add(1, T.getText("Call Module"));
            UPTKDevices.Add(2, T.getText("Switchboard"));
            UPTKDevices.Add(4, T.getText("Alarm Sensor"));
            UPTKDevices.Add(10, T.getText("Special Decoder"));
            UPTKDevices.Add(11, T.getText("Lift Interface"));
            UPTKDevices.Add(12, T.getText("Lift Interface Controller"));
            UPTKDevices.Add(13, T.getText("Alarm Server"));
            UPTKDevices.Add(15, T.getText("Pacm"));
            UPTKDevices.Add(16, T.getText("Audio Doorphone"));
            UPTKDevices.Add(17, T.getText("Keyreader"));
            UPTKDevices.Add(19, T.getText("PEIP"));
            UPTKDevices.Add(21, T.getText("Clock"));
            UPTKDevices.Add(22, T.getText("Gateway"));
            UPTKDevices.Add(23, T.getText("NorviDor Server"));
            UPTKDevices.Add(24, T.getText("IPerTalk Server"));
            UPTKDevices.Add(25, T.getText("iPassan"));

            // Diagnostics are started from these events: device enumeration covers the local
            // serverless case and server discovery records the lock state.
            UPTKManager.Instance.DeviceEnumerateStart += Instance_DeviceEnumerateStart;
            UPTKManager.Instance.ServerDiscoveryDone += Instance_ServerDiscoveryDone;

            // The version read here is compared with each device's reported version in
            // addOrUpdateDevices and updateStats.
            UPTK_Extension_Wrapper.getUPTKVersion(out mUPTKVersion);

            Logger.log("DiagnosticModel::CTOR");
        }
        
        private void Instance_ServerDiscoveryDone(object sender, UPTKManager.ServerDiscoveryEventArgs e)
        {
            Logger.log("Server discovery done, locked = " + e.isSystemLocked);
            // Server discovery reports the lock state directly, and it holds until updateStats
            // resets and derives it from the devices again.
            mSystemLocked = e.isSystemLocked ? eSystemLockedStatus.LOCKED : eSystemLockedStatus.UNLOCKED;
        }

        public void initLockStatus(bool isSystemLocked)
        {
            Logger.log("initLockStatus, locked = " + isSystemLocked);
            mSystemLocked = isSystemLocked ? eSystemLockedStatus.LOCKED : eSystemLockedStatus.UNLOCKED;
        }

        public void initLockStatusAndServerInfo(bool isSystemLocked, string serverMAC, string serverIP)
        {
            initLockStatus(isSystemLocked);
            // Server details given here let start skip the leader query in getNorviDorServerInfo.
            mServerInfo = new NorviDorServerInfo(serverMAC, serverIP);
            Logger.log("initLockStatusAndServerInfo, locked = " + isSystemLocked);
        }

        /// <summary>
        /// Starts diagnostics for server-based or remote projects, the cases
        /// Instance_DeviceEnumerateStart skips, so only one of the two paths runs for a given mode.
        /// </summary>
        public void startDiagnosticsBecauseWeGotInitialKeys()
        {
            if(Models.Instance.ModelApplication.getSystemMode() == ApplicationModel.SystemMode.SERVER_BASED_SYSTEM ||
                Projects.Project.Instance.getProjectSettigs().isRemote)
            {
                var InterfaceCollection2 = UPTKManager.Instance.SelectedInterface;

                // Nothing starts unless an interface is selected and at least one diagnostic
                // capability could be set on it.
                if (InterfaceCollection2 != null && enableDisableDiagnosticsCapability(true, InterfaceCollection2.MacAddr))
                {
                    Thread.Sleep(5000);        // important, give time to configManager to kick in (start subscribers)
                    // Subscribers are created before start, because start may call
                    // getNorviDorServerInfo, which waits on the first subscriber, and
                    // StdIntGetSystemStatus sends nothing while that subscriber is null.
                    checkAndSetSubscription();
                    start();
                }
            }
        }
        /// <summary>
        /// Event handler for device enumeration; it starts diagnostics only for a local serverless
        /// project, the case startDiagnosticsBecauseWeGotInitialKeys does not cover.
        /// </summary>
        public void Instance_DeviceEnumerateStart(object sender, EventArgs e)
        {
            // Remote projects and any mode other than serverless return here and are started by
            // startDiagnosticsBecauseWeGotInitialKeys instead.
            if (Projects.Project.Instance.getProjectSettigs().isRemote || (Models.Instance.ModelApplication.getSystemMode() != ApplicationModel.SystemMode.SERVERLESS_SYSTEM))
            {
                return; // do not start
            }

            var InterfaceCollection2 = UPTKManager.Instance.SelectedInterface;

            if (InterfaceCollection2 != null && enableDisableDiagnosticsCapability(true, InterfaceCollection2.MacAddr))
            {
                Thread.Sleep(5000);        // important, give time to configManager to kick in (start subscribers)
                
                // Same order as the other start path: subscribe first, then send the requests
                // whose replies the subscriber receives.
                checkAndSetSubscription();
                start();
            }
        }

        /// <summary>
        /// Sends the opening requests; the status reply is handled asynchronously in
        /// _StdIntSubscriber_NewSubscriberMessage, which then registers for incremental updates.
        /// </summary>
        public void start()
        {
            // if we are a client and we have our copy of the server model
            if (Models.Instance.ModelApplication.getSystemMode() == ApplicationModel.SystemMode.SERVER_BASED_SYSTEM)
            {
                if(mServerInfo == null)
                {
                    // Needs the first subscriber, since getNorviDorServerInfo waits on it, so
                    // checkAndSetSubscription must have run first.
                    mServerInfo = getNorviDorServerInfo();
                }

                // The UPTK maps request is sent only once the server is known; if the leader query
                // failed, mServerInfo stays null and the next start tries again.
                if(mServerInfo != null)
                {
                    UPTK_Extension_Wrapper.RequestUPTKMapsToServer(UPTKManager.Instance.SelectedInterface.MacAddr);
                }
            }

            Models.Instance.ModelDateTime.requestInitialDateTime();
            // Its reply, GetSystemStatus ok, fills mDevices from scratch and fires
            // DiagnosticStarted; a ko reply makes the handler send this request again.
            StdIntGetSystemStatus();
        }
        /// <summary>
        /// Builds both tables with identical string columns and sets up the refresh timer; it has
        /// to run before any table method, since they use mDataTable and mPaginatedDataTable
        /// without null checks.
        /// </summary>
        public void init()
        {
            // The order here sets the column indexes used by the COL_ constants, the row arrays
            // and the Field reads in getDiagnosticDataSource, so all of them change together.
            string[] headerText = {
                T.getText("STR_DEVICE_NAME"),   // 0
                T.getText("STR_MODEL"),         // 1
                T.getText("STR_FIRMWARE"),      // 2
                T.getText("STR_UPTK"),          // 3
                T.getText("STR_MAC"),           // 4
                T.getText("STR_IP_ADDRESS"),    // 5
                T.getText("STR_CONFIG_TIMESTAMP"),    // 6
                T.getText("STR_MODE"),          // 7
                T.getText("STR_ALIVE"),         // 8
                T.getText("STR_ALIGNED"),       // 9
                T.getText("STR_CONFIGURED"),    // 10
                T.getText("STR_AUTOTEST_OK"),   // 11
                T.getText("STR_SYSTEM_ID")      // 12
            };

            mDataTable = new DataTable();
            mPaginatedDataTable = new DataTable();

            DataColumn[] PrimaryKeyColumns = new DataColumn[1];
            DataColumn[] PrimaryKeyColumns2 = new DataColumn[1];

            for (int i = 0; i < headerText.Length; i++)
            {
                DataColumn dataColumn = new DataColumn();
                dataColumn.DataType = System.Type.GetType("System.String");
                dataColumn.ColumnName = headerText[i];
                dataColumn.ReadOnly = false;
                // Column 4 holds the MAC and is unique, so each device has at most one row; it
                // also becomes the primary key that Rows.Find uses.
                dataColumn.Unique = (i == 4); // MAC unique
                mDataTable.Columns.Add(dataColumn);

                DataColumn dataColumn2 = new DataColumn();
                dataColumn2.DataType = System.Type.GetType("System.String");
                dataColumn2.ColumnName = headerText[i];
                dataColumn2.ReadOnly = false;
                dataColumn2.Unique = (i == 4); // MAC unique
                mPaginatedDataTable.Columns.Add(dataColumn2);

                if (i == 4)
                {
                    PrimaryKeyColumns[0] = dataColumn;
                    PrimaryKeyColumns2[0] = dataColumn2;
                }
            }
            
            // Rows.Find in updateDataTable looks rows up by this key, so each table needs it set.
            mDataTable.PrimaryKey = PrimaryKeyColumns;
            mPaginatedDataTable.PrimaryKey = PrimaryKeyColumns2;

            int mGUIRefreshPeriod = 1;
            // Interval is 10000 ms times the multiplier, so 10 seconds with the value 1.
            mTimer = new System.Timers.Timer(10000 * mGUIRefreshPeriod);
            mTimer.Elapsed += OnTimedEvent;
            mTimer.AutoReset = true;
            mTimer.Enabled = true;
            // Elapsed is marshalled through the panel when one was set before this call; with a
            // null panel it runs on a thread-pool thread.
            mTimer.SynchronizingObject = mPanel;
        }
        public void setGUI(usrPanelDiagnostic g)
        {
            mPanel = g;
        }
        /// <summary>
        /// Timer callback that copies changed devices into the table under mLock, then lengthens
        /// the interval when the work took longer than one period.
        /// </summary>
        private void OnTimedEvent(object source, ElapsedEventArgs e)
        {
            DateTime refreshStart = DateTime.Now;

            lock (mLock)
            {
                // It skips the work when there are no devices, or when no status data has arrived
                // since the last refresh.
                if (mDevices.Count > 0 && mRefreshedDevices > 0)
                {
                    Logger.log("REFRESH START");
                    // Listeners are told a refresh is starting and get a short pause before the
                    // rows change; DiagnosticDataDone closes the refresh with the new row count.
                    OnDiagnosticDataReady();

                    Thread.Sleep(50);

                    foreach (DiagnosticData d in mDevices.Values)
                    {
                        try
                        {
                            // Only records flagged modified are rewritten, but filtering runs for
                            // every record, so filtered devices are still removed; an exception
                            // for one device is swallowed so the others still refresh.
                            updateDataTable(d);
                        }
                        catch { }
                    }
                    OnDiagnosticDataDone(mDataTable.Rows.Count);

                    Logger.log("REFRESH END, " + mRefreshedDevices + " devices changed");
                    // Resetting the counter means the next tick does nothing until more status
                    // data arrives.
                    mRefreshedDevices = 0;
                }
            }

            TimeSpan elapsed = DateTime.Now - refreshStart;
            // The interval becomes the elapsed time plus 20 percent; for example a 12000 ms
            // refresh against a 10000 ms interval sets 12000 + 12000 / 100 * 20 = 14400 ms, and
            // the interval never shrinks back.
            if (elapsed.TotalMilliseconds > mTimer.Interval)
            {
                mTimer.Interval = elapsed.TotalMilliseconds + elapsed.TotalMilliseconds / 100 * 20;
                Logger.log("Diagnostic is slow, extending timer to " + mTimer.Interval + "msecs");
            }
        }
        public void Dispose()
        {
            Logger.log("Diagnostic Model disposed.");

            if (mTimer != null)
            {
                mTimer.Stop();
                mTimer.Dispose();
            }

            if (_StdIntSubscriber != null)
            {
                // The unregister message is sent before the subscriber is disposed, because
                // sendStandardInterfaceMessage sends nothing once no subscriber is set.
                StdIntUnRegisterToSystemStatusUpdates();
                _StdIntSubscriber.Dispose();
            }

            if (_StdIntSubscriber2 != null)
            {
                _StdIntSubscriber2.Dispose();
            }
            InterfaceDefinition Interfaces2 = UPTKManager.Instance.SelectedInterface;

            // Both diagnostic capabilities are switched off through the same method that enabled
            // them, which also sets the server one only for a local serverless project.
            if (Interfaces2 != null)
                enableDisableDiagnosticsCapability(false, Interfaces2.MacAddr);
        }
        /// <summary>
        /// Returns the system id of the first entry in the configuration list's enumeration order,
        /// or 0 when no configuration has been found.
        /// </summary>
        public long getConnectedSystemId()
        {
            long id = 0;

            lock (mConfigurationsList)
            {
                if (mConfigurationsList.Count > 0)
                {
                    id = mConfigurationsList.First().Value.SystemId;
                }
            }

            return id;
        }
        /// <summary>
        /// Creates each subscriber at most once, so a repeated start does not subscribe twice; only
        /// the first one gets the message handler and the notification subscription in the wrapper.
        /// </summary>
        private void checkAndSetSubscription()
        {
            if (_StdIntSubscriber == null)
            {
                _StdIntSubscriber = new PubSubSubscriber_StdInt();
                _StdIntSubscriber.setPublisher(UPTKManager.Instance.StdIntPublisher);
                _StdIntSubscriber.NewSubscriberMessage += (_StdIntSubscriber_NewSubscriberMessage);
                UPTK_Extension_Wrapper.SubscribeStandardInterfaceNotification(DIAGNOSTICS_STDINT_COMPONENT);
                _StdIntSubscriber.subscribeToTopic(DIAGNOSTICS_STDINT_COMPONENT);
            }

            if (_StdIntSubscriber2 == null)
            {
                _StdIntSubscriber2 = new PubSubSubscriber_StdInt();
                _StdIntSubscriber2.setPublisher(UPTKManager.Instance.StdIntPublisher);
                _StdIntSubscriber2.subscribeToTopic(DIAGNOSTICS_STDINT_COMPONENT);
            }
        }
        /// <summary>
        /// Builds descriptors from a snapshot of mDevices under lock(mDevices); null records are
        /// skipped.
        /// </summary>
        public List<descriptor> getAllDeviceDescriptors()
        {
            List<descriptor> listDescriptors = new List<descriptor>();

            lock (mDevices)
            {
                foreach (DiagnosticData diagData in mDevices.Values)
                {
                    if (diagData != null)
                    {
                        listDescriptors.Add(diagData.toDeviceDescriptor());
                    }
                }
            }

            return listDescriptors;
        }

        private void disableAutoRefresh()
        {
            AutoRefresh = false;
        }

        internal DataRowCollection getAllRows()
        {
            return mDataTable.Rows;
        }

        /// <summary>
        /// Handles every message on the diagnostic component: status snapshots and notifications
        /// update the device records, and the other commands are turned into events.
        /// </summary>
        private void _StdIntSubscriber_NewSubscriberMessage(object sender, IPSStandardMessage newmsg)
        {
            if (newmsg.component == DIAGNOSTICS_STDINT_COMPONENT)
            {
                // A full snapshot replaces mDevices entirely, so devices missing from it are
                // dropped; only after that does the model register for incremental notifications
                // and report that it has started.
                if (newmsg.command == "GetSystemStatus" && newmsg.response == "ok")
                {
                    lock (mLock)
                    {
                        Logger.log(newmsg.sData);
                        XmlDocument xmldoc = new XmlDocument();
                        xmldoc.LoadXml(newmsg.sData);

                        // Clearing comes before the add, so the dictionary holds exactly the
                        // devices in this reply, except the local interface.
                        mDevices.Clear();
                        int numDevices = addOrUpdateDevices(xmldoc.DocumentElement.GetElementsByTagName("Device"));
                        updateStats();

                        Logger.log($"Received message {newmsg.command}, devices: {numDevices}");
                    }

                    StdIntRegisterToSystemStatusUpdates();
                    OnDiagnosticStarted();
                }
                else if (newmsg.command == "SystemStatusNotify" && newmsg.response != "ko")
                {
                    lock (mLock)
                    {
                        try
                        {

                            Logger.log(newmsg.sData);
                            XmlDocument xmldoc = new XmlDocument();
                            xmldoc.LoadXml(newmsg.sData);

                            int numDevices = addOrUpdateDevices(xmldoc.DocumentElement.GetElementsByTagName("Device"));
                            updateStats();

                            Logger.log($"Received message {newmsg.command}, devices: {numDevices}");
                        }
                        catch
                        {
                            Logger.log("Corrupted XML? --> " + newmsg.sData);
                        }
                    }
                }
                else if (newmsg.command == "GetSystemStatus" && newmsg.response == "ko")
                {
                    OnDiagnosticFailed();
                    StdIntGetSystemStatus();
                }
                else if (newmsg.command == "SystemStatusNotify" && newmsg.response == "ko")
                {
                    StdIntRegisterToSystemStatusUpdates();
                }
                else if (newmsg.command == "PingNotify")
                {
                    string MACAddress = newmsg.sData;
                    // PingNotify reports a completed ping and PingTimeout a timed-out one; both
                    // carry only the device MAC in sData.
                    OnPingResultReady(false, MACAddress);
                }
                else if (newmsg.command == "PingTimeout")
                {
                    string MACAddress = newmsg.sData;
                    OnPingResultReady(true, MACAddress);
                }
                else if (newmsg.command == "CheckInternetConnectionNotify")
                {
                    string MACAddress = newmsg.sData;
                    OnCheckInternetConnectionResultReady(newmsg.response=="ok", MACAddress);
                }
                else if (newmsg.command == "GetUPSStatusNotify")
                {
                    // UPS status and date time count as successful unless the response is ko, and
                    // the raw sData is passed on.
                    OnGetUPSStatusResultReady(!newmsg.response.Equals("ko"), newmsg.sData);
                }
                else if (newmsg.command == "DateTimeNotify")
                {
                    OnDateTimeReceived(!newmsg.response.Equals("ko"), newmsg.sData);
                }
            }
        }

        public Dictionary<string,ConfigurationListItem> getConfigurationsList()
        {
            return mConfigurationsList;
        }

        /// <summary>
        /// Turns each Device element into a new DiagnosticData record flagged modified and stores
        /// it by MAC; it returns the number of elements processed, including the skipped local
        /// interface entry.
        /// </summary>
        private int addOrUpdateDevices(XmlNodeList xmlNodeList)
        {
            int devices = 0;

            lock (mDevices)
            {
                foreach (XmlNode dev in xmlNodeList)
                {
                    // Counted for every element, so the timer refresh also runs when only the
                    // local interface reported.
                    mRefreshedDevices++;

                    DiagnosticData diag = new DiagnosticData();
                    diag.modified   = true;
                    diag.name       = dev.Attributes["name"]?.InnerText;
                    diag.macAddress = dev.Attributes["macAddress"]?.InnerText;
                    diag.ipAddress  = dev.Attributes["ipAddress"]?.InnerText;
                    // Numeric fields start at 0 so a missing attribute means not seen, not
                    // configured, or no system id.
                    diag.systemId = diag.configTimeStamp = diag.keysTimestamp = diag.lastSeen = 0;

                    try
                    {
                        if(dev.Attributes["lastSeen"]!=null)
                        {
                            // A lastSeen value that cannot be parsed is treated as 0, apart from
                            // the other timestamps.
                            diag.lastSeen = Convert.ToInt64(dev.Attributes["lastSeen"].InnerText);
                        }
                    }
                    catch
                    {
                        diag.lastSeen = 0;
                    }

                    try
                    {
                        if (dev.Attributes["configTimestamp"] != null)
                        {
                            diag.configTimeStamp = Convert.ToInt64(dev.Attributes["configTimestamp"].InnerText);
                        }
                        if (dev.Attributes["keysTimestamp"] != null)
                        {
                            diag.keysTimestamp = Convert.ToInt64(dev.Attributes["keysTimestamp"].InnerText);
                        }
                        if (dev.Attributes["systemId"] != null)
                        {
                            diag.systemId = Convert.ToInt64(dev.Attributes["systemId"].InnerText);
                        }
                    }
                    catch
                    {
                        Logger.log("Trapped exception! One or more xml attributes are missing!!!");
                        // When any of the three timestamps fails to parse, systemId becomes -1,
                        // and isHiddenByFilter treats any systemId of 0 or less as matching the
                        // project.
                        diag.systemId = -1;
                    }

                    diag.uptkVersion = dev.Attributes["uptkVersion"]?.InnerText;
                    diag.devType    = dev.Attributes["devType"]?.InnerText;
                    diag.model      = dev.Attributes["model"]?.InnerText;
                    diag.fwVersion  = dev.Attributes["fwVersion"]?.InnerText;
                    // The alive value is used as 0, 1 or another value later; updateDataTable
                    // shows 0 as no, 1 as yes and anything else as a question mark.
                    diag.alive      = int.Parse(dev.Attributes["alive"]?.InnerText);
                    diag.autotestFailure = dev.Attributes["autotestFailure"].InnerText.Equals("1"); // failure if it's 1
                    // A device is aligned only when its UPTK version string equals this program's
                    // exactly; updateStats uses the looser isUPTKCompatible check for the mismatch
                    // list.
                    diag.isAligned  = diag.uptkVersion==mUPTKVersion;
                    // Configured means a positive configuration timestamp, so a timestamp that
                    // failed to parse counts as not configured.
                    diag.isConfigured = (diag.configTimeStamp > 0);
                    diag.isInConfiguration = dev.Attributes["inConfiguration"].InnerText.Equals("1"); // inconfiguration if it's 1
                    // When deviceLocked is missing, the field keeps the default of a new
                    // DiagnosticData and only an anomaly is logged.
                    if(dev.Attributes.GetNamedItem("deviceLocked")!=null)
                    {
                        diag.deviceLocked = dev.Attributes["deviceLocked"].InnerText.Equals("1"); // lock if it's 1
                    }
                    else
                    {
                        Logger.log("Anomaly");
                    }
                    diag.usingServer = dev.Attributes["usingServer"].InnerText.Equals("1"); // server mode if it's 1

                    // Failure child elements are read only when the failure flag is set; each one
                    // adds a numeric reason and a description to the record.
                    if (diag.autotestFailure)
                    {
                        foreach (XmlNode devChild in dev)
                        {
                            if (devChild.Name == "Failure")
                            {
                                diag.addFailureReason(diag,
                                        int.Parse(devChild.Attributes["reason"].InnerText),
                                        devChild.Attributes["description"].InnerText);
                            }
                        }
                    }

                    // The selected interface's own entry is left out of mDevices, and nothing is
                    // stored while no interface is selected.
                    if (UPTKManager.Instance.SelectedInterface != null && diag.macAddress != UPTKManager.Instance.SelectedInterface.MacAddr)
                    {
                        // This nested lock on mDevices is the same monitor already held above and
                        // is re-entrant, so it does not block.
                        lock (mDevices)
                        {
                            if (mDevices.Keys.Contains(diag.macAddress))
                                mDevices[diag.macAddress] = diag;
                            else
                                mDevices.Add(diag.macAddress, diag);
                        }
                    }

                    devices++;
                }
            }

            return devices;
        }

        /// <summary>
        /// Groups alive, in-configuration devices that are considered for import by their
        /// configuration timestamp; each group counts its devices and records an owner device.
        /// </summary>
        private void updateConfigurationListIfNeeded(DiagnosticData d)
        {
            long configUniqueTimestamp = d.configTimeStamp;

            if (Program.ULTRADEBUG)
                Logger.log("updateConfigurationListIfNeeded for " + d.macAddress + "/" + configUniqueTimestamp + "/" +
                    d.systemId + "," + ConfigurationManager.isConsideredForImportingKeysAndConfiguration(d.toDeviceDescriptor()) + "," +
                    d.alive + "," + d.isInConfiguration);

            // Only alive devices that are in a configuration with a positive timestamp and pass
            // the import check count toward a configuration group.
            if (ConfigurationManager.isConsideredForImportingKeysAndConfiguration(d.toDeviceDescriptor()) &&
                d.alive == 1 && d.isInConfiguration && configUniqueTimestamp > 0)
            {
                if (mConfigurationsList.ContainsKey(configUniqueTimestamp.ToString()) == false)
                {
                    // A group is created only by a device with a positive system id; until one
                    // arrives the timestamp has no entry, and devices without one add nothing.
                    if(d.systemId > 0)
                    {
                        ConfigurationListItem newConfiguration = new ConfigurationListItem(d.systemId, configUniqueTimestamp, 1, d.toDeviceDescriptor());
                        mConfigurationsList.Add(configUniqueTimestamp.ToString(), newConfiguration);

                        if (Program.ULTRADEBUG)
                            Logger.log(">>> Found configuration -> MAC: " + d.macAddress + " systemId:" + d.systemId + ", timestamp:" + configUniqueTimestamp);
                    }
                }
                else
                {
                    ConfigurationListItem existingConfiguration = mConfigurationsList[configUniqueTimestamp.ToString()];

                    if (Program.ULTRADEBUG)
                        Logger.log(">>> Updating configuration " + configUniqueTimestamp + ":" + existingConfiguration);

                    if (existingConfiguration != null)
                    {
                        // Later devices with the same timestamp raise the count, and a device
                        // whose type string is "0" becomes the group's owner.
                        existingConfiguration.Devices++;
                        if(d.devType == 0.ToString())
                        {
                            existingConfiguration.Owner = d.toDeviceDescriptor();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Also empties the system id cache, so later lookups ask the devices again; updateStats
        /// calls it on every run.
        /// </summary>
        public void clearConfigurationsList()
        {
            lock (mConfigurationsList)
            {
                mConfigurationsList.Clear();
            }

            lock(mSystemIds)
            {
                mSystemIds.Clear();
            }
        }

        /// <summary>
        /// Returns the cached system id for the MAC or asks the device through
        /// getConfigurationCreationTimestamp; only answers above 0 are cached, so a timeout or a 0
        /// answer is asked again next time.
        /// </summary>
        private int requestSystemIdToDevice(descriptor dvc)
        {
            int systemId = 0;
            lock(mSystemIds)
            {
                if(mSystemIds.TryGetValue(dvc.mac_addr, out systemId) == false)
                {
                    Logger.log($"Asking system id to {dvc.mac_addr} ({dvc.configTimestamp})");
                    systemId = getConfigurationCreationTimestamp(dvc.mac_addr);
                    if (systemId > 0)
                        mSystemIds.Add(dvc.mac_addr, systemId);
                }
            }

            return systemId;
        }

        public void requestUpdate()
        {
            updateStats();
        }

        /// <summary>
        /// Recomputes every counter, category list, the configuration list and the lock state from
        /// mDevices, then raises DiagnosticStatsReady and, if alignment changed,
        /// ConfigurationAlignmentChanged.
        /// </summary>
        private void updateStats()
        {
            lock (mStats)
            {
                // harvest all published configurations
                Models.Instance.ModelConfiguration.processUpdateForConfigurator();

                for (int ix = 0; ix < mStats.Length; ix++)
                {
                    // Counts start from zero on each run because they are rebuilt from the full
                    // device set, not changed incrementally.
                    mStats[ix] = 0;
                }

                lock (mDevices)
                {
                    mlistDevicesInConfiguration.Clear();
                    mlistDevicesNotInConfiguration.Clear();
                    mlistDevicesNewerConfiguration.Clear();
                    mlistDevicesOlderConfiguration.Clear();
                    mlistDevicesWithSamePassword.Clear();
                    mlistDevicesWithOlderPassword.Clear();
                    mlistDevicesWithNewerPassword.Clear();
                    mlistDevicesLocked.Clear();
                    mlistDevicesUnlocked.Clear();
                    mlistDevicesUPTKMismatch.Clear();
                    mlistDevicesAlive.Clear();
                    // Lock state is derived again below; it stays NOTSET when no configured smart
                    // device is found.
                    mSystemLocked = eSystemLockedStatus.NOTSET;

                    Logger.log("----------------------");

                    // Device timestamps are compared with the project's configuration timestamp
                    // and the local key timestamp to sort devices into same, older and newer
                    // lists.
                    long projectConfigTimestamp = Projects.Project.Instance.getProjectSettigs().configTimestamp;
                    long projectKeysTimestamp = UPTKManager.Instance.GetLocalKeyTimestamp();

                    lock (mConfigurationsList)
                    {
                        // Called while lock(mConfigurationsList) is already held; the monitor is
                        // re-entrant, so the same thread takes it again.
                        clearConfigurationsList();

                        foreach (DiagnosticData data in mDevices.Values)
                        {
                            var deviceDescriptor = data.toDeviceDescriptor();

                            // This all-devices count only checks alive, a positive timestamp and
                            // in-configuration, and excludes type strings "24" and "25"; it
                            // ignores the configuration and security checks below.
                            if (data.alive != 0 && data.configTimeStamp > 0 && data.isInConfiguration)
                            {
                                if (data.devType != 24.ToString() &&
                                    data.devType != 25.ToString())
                                {
                                    mStats[(int)eCountDevicesOptions.COUNT_DEVICES_ALIVE_AND_CONFIGURED_ALL]++;
                                }
                            }
                            
                            // The remaining counters and lists include only devices considered for
                            // configuration or for security.
                            if (ConfigurationManagerLite.isConsideredForConfiguration(deviceDescriptor) ||
                                ConfigurationManagerLite.isConsideredForSecurity(deviceDescriptor))
                            {
                                if (data.usingServer)
                                    mStats[(int)eCountDevicesOptions.COUNT_DEVICES_IN_SERVER_MODE]++;
                                
                                if (data.alive != 0)
                                    mStats[(int)eCountDevicesOptions.COUNT_DEVICES_ALIVE]++;

                                if (data.alive!= 0 && data.isInConfiguration)
                                {
                                    mStats[(int)eCountDevicesOptions.COUNT_DEVICES_ALIVE_AND_CONFIGURED]++;
                                }

                                if (data.alive != 0)
                                {
                                    updateConfigurationListIfNeeded(data);

                                    if (ConfigurationManagerLite.isConsideredForConfiguration(deviceDescriptor))
                                    {
                                        mStats[(int)eCountDevicesOptions.COUNT_DEVICES_ALIVE_AND_CONFIGURABLE]++;

                                        // Each configurable device goes into one list: not in
                                        // configuration, or same, older or newer configuration;
                                        // for example, with a project timestamp of 1000, a device
                                        // at 900 goes to the older list and one at 1100 to the
                                        // newer list.
                                        if (!data.isInConfiguration)           // not in configuration
                                        {
                                            mlistDevicesNotInConfiguration.Add(deviceDescriptor);
                                        }
                                        else if (data.configTimeStamp == projectConfigTimestamp && data.isInConfiguration)     // same config, everything ok
                                        {
                                            mlistDevicesInConfiguration.Add(deviceDescriptor);
                                        }
                                        else if (data.configTimeStamp < projectConfigTimestamp && data.isInConfiguration)       // older config
                                        {
                                            mlistDevicesOlderConfiguration.Add(deviceDescriptor);
                                        }
                                        else if (data.configTimeStamp > projectConfigTimestamp && data.isInConfiguration)       // newer config
                                        {
                                            mlistDevicesNewerConfiguration.Add(deviceDescriptor);
                                        }
                                        if (data.alive != 0)
                                        {
                                            // Only devices that need UPTK alignment and whose
                                            // version fails the compatibility check are listed as
                                            // mismatched.
                                            if ((ConfigurationManager.isConsideredForUPTKAlignment(deviceDescriptor)) &&
                                                (!ConfigurationManager.isUPTKCompatible(data.uptkVersion, mUPTKVersion))) // check compatible
                                            {
                                                mlistDevicesUPTKMismatch.Add(deviceDescriptor);
                                                mStats[(int)eCountDevicesOptions.COUNT_DEVICES_UPTK_MISMATCH]++;
                                            }
                                            // MACs are stored in upper case so lookups do not
                                            // depend on how a device reports letter case.
                                            mlistDevicesAlive.Add(deviceDescriptor.mac_addr.ToUpper());
                                        }
                                    }
                                    if (ConfigurationManagerLite.isConsideredForSecurity(deviceDescriptor))
                                    {
                                        if (data.configTimeStamp > 0 && data.isInConfiguration)
                                        {
                                            // Securable and lockable counts include only devices
                                            // that are configured and in a configuration; lockable
                                            // also needs a smart device model.
                                            mStats[(int)eCountDevicesOptions.COUNT_DEVICES_ALIVE_AND_SECURABLE]++;

                                            if (ConfigurationManager.isSmartDevice(data.model))
                                            {
                                                mStats[(int)eCountDevicesOptions.COUNT_DEVICES_ALIVE_AND_LOCKABLE]++;
                                            }
                                        }

                                        // Key lists compare the device keys timestamp with the
                                        // local one; for example, with a local value of 50, a
                                        // device at 40 goes to the older password list.
                                        if (data.configTimeStamp > 0 && data.keysTimestamp == projectKeysTimestamp && data.isInConfiguration)
                                        {
                                            mlistDevicesWithSamePassword.Add(deviceDescriptor);
                                        }
                                        else if (data.configTimeStamp > 0 && data.keysTimestamp < projectKeysTimestamp && data.isInConfiguration)
                                        {
                                            mlistDevicesWithOlderPassword.Add(deviceDescriptor);
                                        }
                                        else if (data.configTimeStamp > 0 && data.keysTimestamp > projectKeysTimestamp && data.isInConfiguration)
                                        {
                                            mlistDevicesWithNewerPassword.Add(deviceDescriptor);
                                        }
                                        if (ConfigurationManager.isSmartDevice(data.model) && data.configTimeStamp > 0)
                                        {
                                            // decide if the system is locked or unlocked
                                            if (mSystemLocked == eSystemLockedStatus.NOTSET)   // if not yet decided
                                                mSystemLocked = eSystemLockedStatus.UNLOCKED; // set to unlocked
                                            if (data.deviceLocked)  // if even one device is locked..
                                                mSystemLocked = eSystemLockedStatus.LOCKED;   // set to locked

                                            Logger.log("Found a smart device, system lock status is now " + mSystemLocked);

                                            if (data.isInConfiguration)
                                            {
                                                if (data.deviceLocked)
                                                {
                                                    mlistDevicesLocked.Add(deviceDescriptor);
                                                }
                                                else
                                                {
                                                    mlistDevicesUnlocked.Add(deviceDescriptor);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Raised after every lock is released, so handlers can call back into the model
            // without waiting on these monitors.
            OnDiagnosticStatsReady();

            // Configuration alignment
            bool freshAlignment = Models.Instance.ModelConfiguration.IsConfigurationAlignedToSystem();
            // Only a change is reported; the first call reports true when the system is aligned,
            // because mAligned starts false.
            if (mAligned != freshAlignment) // alignment status changed
            {
                mAligned = freshAlignment;
                OnConfigurationAlignmentChanged(mAligned);
            }
        }
        /// <summary>
        /// Brings one device's row in line with its record: filtered devices lose their row, and
        /// modified records are inserted or overwritten and then marked unmodified.
        /// </summary>
        private void updateDataTable(DiagnosticData d)
        {
            DataRow dr = mDataTable.Rows.Find(d.macAddress);

            // has to be hidden?
            if (isHiddenByFilter(d))
            {
                // A device hidden by the current filters loses its row, but its record stays in
                // mDevices, so clearing the filter brings it back.
                if (dr != null)
                    mDataTable.Rows.Remove(dr);

                return;
            }

            if (d.modified == true)
            {
                // refresh model
                string[] array = { d.name,
                                   d.model,
                                   d.fwVersion,
                                   d.uptkVersion,
                                   d.macAddress,
                                   d.ipAddress,
                                   d.configTimeStamp == 0 ? "- - -" : UtilityClass.Utils.ConvertEpochToLocalTime(d.configTimeStamp).ToString(),
                                   d.usingServer ? T.getText("STR_SERVER_MODE"): T.getText("STR_SERVERLESS_MODE"),
                                   null,
                                   d.isAligned ? T.getText("STR_YES") : T.getText("STR_NO"),
                                   d.isConfigured ? T.getText("STR_YES") : T.getText("STR_NO"),
                                   d.autotestFailure ? T.getText("STR_NO"): T.getText("STR_YES"),
                                   d.systemId.ToString(),
                };

                switch (d.alive)
                {
                    case 0: array[8] = T.getText("STR_NO"); break;
                    case 1: array[8] = T.getText("STR_YES"); break;
                    case 2:
                    default:
                        array[8] = "?"; break;
                }

                // This model is shown under a combined label in the model column only; the record
                // keeps the reported model.
                if (d.model == "1139.3")
                {
                    array[1] = "1160.3-1139.3"; // hack best visualization
                }

                // device type = 23?
                if (d.devType == 23.ToString() && mServerInfo != null)
                {
                    mServerInfo.isConfigured = d.isConfigured;
                }

                // For models this check matches, the system id and mode columns show dashes in
                // place of values.
                if (ConfigurationManager.isStupidDevice(d.model)) // stupid device handling
                {
                    array[12] = "- - -";
                    array[7] = "- - -";
                }

                if (dr == null)
                {
                    mDataTable.Rows.Add(array);
                }
                else
                {
                    // An existing row is overwritten field by field between BeginEdit and EndEdit,
                    // so it keeps its position in the table and its current sort place.
                    dr.BeginEdit();

                    for (int ii = 0; ii < array.Length; ii++)
                    {
                        dr.SetField(ii, array[ii]);
                    }

                    dr.EndEdit();
                }

                // Clearing the flag lets the timer skip this record until new status data arrives.
                d.modified = false;
            }

            // Integer division happens before Floor, so for example 65 rows give 65 / 30 = 2 and 2
            // + 1 = 3 pages, and an empty table gives 1 page.
            mTotalPages = (int)(Math.Floor((double)(mDataTable.Rows.Count / DIAGNOSTIC_PAGE_SIZE)) + 1);
        }
        private int sendStandardInterfaceMessage(string cmd, string [] parameters)
        {
            return sendStandardInterfaceMessage(cmd, "" /*no subcommand*/, parameters);
        }
        /// <summary>
        /// Builds a message on the diagnostic component and sends it through the message object;
        /// with no first subscriber nothing is sent and -1 is returned.
        /// </summary>
        private int sendStandardInterfaceMessage(string cmd, string subCmd, string[] parameters)
        {
            int reqid = -1;

            if (_StdIntSubscriber != null)
            {
                IPSStandardMessage msg = new IPSStandardMessage();
                msg.component = DIAGNOSTICS_STDINT_COMPONENT;
                msg.command = cmd;
                msg.subCommand = subCmd;

                msg.parameter = "";
                if (parameters != null)
                {
                    foreach (string param in parameters)
                    {
                        msg.parameter += param + "|";
                    }
                    if (msg.parameter.Length > 0)
                        msg.parameter = msg.parameter.Substring(0, msg.parameter.Length - 1);
                }

                // The returned request id is what the synchronous callers pass to
                // waitForStdIntResponse to match the reply.
                reqid = msg.SendCommand();
            }

            return reqid;
        }
        /// <summary>
        /// Sets or clears the client capability, and the server one only for a local serverless
        /// project; the result is true when at least one call returned 0 or more.
        /// </summary>
        private bool enableDisableDiagnosticsCapability(bool action, string localmac)
        {
            bool result = false;

            if (UPTK_Extension_Wrapper.SetLocalCap(15 /* DIAGNOSTIC_CLIENT */, action, localmac) >= 0)
            {
                Logger.log($"Capability DIAGNOSTIC_CLIENT changed to {action}");
                result = true;
            }

            if (Models.Instance.ModelApplication.getSystemMode() == ApplicationModel.SystemMode.SERVERLESS_SYSTEM && Projects.Project.Instance.getProjectSettigs().isRemote == false &&
                UPTK_Extension_Wrapper.SetLocalCap(14 /* DIAGNOSTIC_SERVER */, action, localmac) >= 0)
            {
                Logger.log($"Capability DIAGNOSTIC_SERVER changed to {action}");
                result = true;
            }

            return result;
        }
        /// <summary>
        /// Returns true only when the state was NOTSET and was set to unlocked here; a locked or
        /// unlocked state is left alone.
        /// </summary>
        public bool decideSystemLockedStatusIfNeeded()
        {
            bool changed = false;

            if (mSystemLocked == eSystemLockedStatus.NOTSET) // not set
            {
                mSystemLocked = eSystemLockedStatus.UNLOCKED;   // first device is new, set it to unlocked
                changed = true;
            }
            return changed;
        }
        public eSystemLockedStatus isSystemLocked()
        {
            return mSystemLocked;
        }
        /// <summary>
        /// Refills the paged table with copies of the current page's rows; for example, page 1
        /// copies rows 30 to 59, or fewer on the last page.
        /// </summary>
        public DataTable getDiagnosticDataSource()
        {
            mPaginatedDataTable.Rows.Clear();

            for (int ix = 0; ix < DIAGNOSTIC_PAGE_SIZE; ix++)
            {
                int idx = mCurrentPage * DIAGNOSTIC_PAGE_SIZE + ix;

                // Indexes past the end are skipped, so the last page may hold fewer than
                // DIAGNOSTIC_PAGE_SIZE rows.
                if (idx < mDataTable.Rows.Count)
                {
                    DataRow originalRow = mDataTable.Rows[idx];

                    string[] array = { originalRow.Field<string>(0),
                                       originalRow.Field<string>(1),
                                       originalRow.Field<string>(2),
                                       originalRow.Field<string>(3),
                                       originalRow.Field<string>(4),
                                       originalRow.Field<string>(5),
                                       originalRow.Field<string>(6),
                                       originalRow.Field<string>(7),
                                       originalRow.Field<string>(8),
                                       originalRow.Field<string>(9),
                                       originalRow.Field<string>(10),
                                       originalRow.Field<string>(11),
                                       originalRow.Field<string>(12),
                    };

                    mPaginatedDataTable.Rows.Add(array);
                }
            }

            return mPaginatedDataTable;
        }
        /// <summary>
        /// Flips the column's sort direction, goes back to page 0 and replaces mDataTable with a
        /// sorted copy, so row order follows the chosen column.
        /// </summary>
        public void sortColumn(string colName, int colId)
        {
            mCurrentPage = 0;

            // Directions are kept per column id, so colId must stay between 0 and 12 for the
            // 13-entry array.
            if (mColOrders[colId] == "desc")
                mColOrders[colId] = "asc";
            else
                mColOrders[colId] = "desc";

            DataView dv = mDataTable.DefaultView;
            dv.Sort = colName + " " + mColOrders[colId];

            // force refreshing
            mDataTable = dv.ToTable();

            DataColumn[] PrimaryKeyColumns = new DataColumn[1];
            PrimaryKeyColumns[0] = mDataTable.Columns[4];
            // Rows.Find in updateDataTable needs the MAC key, so it is set again on the new table.
            mDataTable.PrimaryKey = PrimaryKeyColumns;
        }
        public int getCurrentpage()
        {
            return mCurrentPage;
        }
        public int getTotalPages()
        {
            return mTotalPages;
        }
        public void pageUp()
        {
            if (mCurrentPage > 0)
                mCurrentPage--;
        }
        public void pageDown()
        {
            if (mCurrentPage < mTotalPages - 1)
                mCurrentPage++;
        }
        /// <summary>
        /// Sends the full status request; the result is only the request id, and the reply is
        /// handled by the message event.
        /// </summary>
        public int StdIntGetSystemStatus()
        {
            return sendStandardInterfaceMessage("GetSystemStatus", null);
        }
        public int StdIntRegisterToSystemStatusUpdates()
        {
            return sendStandardInterfaceMessage("RegisterToSystemStatusUpdates", null);
        }
        public int StdIntUnRegisterToSystemStatusUpdates()
        {
            return sendStandardInterfaceMessage("UnRegisterToSystemStatusUpdates", null);
        }
        /// <summary>
        /// Sends a reboot for one MAC and blocks up to 5 seconds on the first subscriber; true only
        /// for an ok reply.
        /// </summary>
        public bool StdIntRebootDevice(string MACAddress)
        {
            IPSStandardMessage msg = new IPSStandardMessage();
            string[] array = { MACAddress };

            int reqid = sendStandardInterfaceMessage("RebootDevice", array);

            bool rebootok = false;

            // The first subscriber must exist here, meaning checkAndSetSubscription has run; with
            // no subscriber the request id is -1.
            _StdIntSubscriber.waitForStdIntResponse(reqid, 5000, ref msg);

            if (msg != null && msg.response == "ok")
                rebootok = true;

            return rebootok;
        }
        /// <summary>
        /// Same request-and-wait pattern as StdIntRebootDevice with a different command; the reply
        /// is logged whenever one arrives.
        /// </summary>
        public bool StdIntRebootAllDevices(string MACAddress)
        {
            IPSStandardMessage msg = new IPSStandardMessage();
            string[] array = { MACAddress };

            int reqid = sendStandardInterfaceMessage("RebootAllDevices", array);

            bool rebootok = false;

            _StdIntSubscriber.waitForStdIntResponse(reqid, 5000, ref msg);

            if (msg != null)
            {
                Logger.log("Reboot all devices: " + msg.response);

                if (msg.response == "ok")
                    rebootok = true;
            }

            return rebootok;
        }
        /// <summary>
        /// Sends a synchronous ping with MAC and IP and waits up to the given timeout, 5000 ms by
        /// default.
        /// </summary>
        public bool StdIntPingDevice(string MACAddress, string IP, int timeout = 5000)
        {
            IPSStandardMessage msg = new IPSStandardMessage();
            string[] array = { MACAddress, IP};

            int reqid = sendStandardInterfaceMessage("SyncPingDevice", array);

            bool pingok = false;

            _StdIntSubscriber.waitForStdIntResponse(reqid, timeout, ref msg);

            if (msg!=null && msg.response == "ok")
                pingok = true;

            return pingok;
        }
        /// <summary>
        /// UPS status query with a 1 second wait; true only for an ok reply, with status details
        /// arriving as GetUPSStatusNotify.
        /// </summary>
        public bool StdIntGetUPSStatus(string MACAddress)
        {
            IPSStandardMessage msg = new IPSStandardMessage();
            string[] array = { MACAddress };

            int reqid = sendStandardInterfaceMessage("GetUPSStatus", array);

            bool retval = false;

            _StdIntSubscriber.waitForStdIntResponse(reqid, 1000, ref msg);

            if (msg != null && msg.response == "ok")
                retval = true;

            return retval;
        }
        /// <summary>
        /// Reads the failure reasons stored from the status XML for the MAC; false with empty
        /// details when the device is unknown.
        /// </summary>
        public bool GetAutotestFailureReason(string MACAddress, out string details)
        {
            bool retval=false;
            details = "";
            DiagnosticData dd = null;

            // The dictionary is read here without mLock while the message handler may be changing
            // it.
            if (mDevices.TryGetValue(MACAddress, out dd)==true)
            {
                details = dd.getAutoTestFailureReason();
                retval = true;
            }

            return retval;
        }
        /// <summary>
        /// Asks the device to check its internet connection against a fixed host sent as the
        /// subcommand, waiting up to 1 second.
        /// </summary>
        public bool StdIntCheckInternetConnection(string MACAddress)
        {
            IPSStandardMessage msg = new IPSStandardMessage();
            string[] array = { MACAddress };

            int reqid = sendStandardInterfaceMessage("CheckInternetConnection", "https://uapk.belbedex.com" /*host*/, array);

            bool retval = false;

            _StdIntSubscriber.waitForStdIntResponse(reqid, 1000, ref msg);

            if (msg != null && msg.response == "ok")
                retval = true;

            return retval;
        }
        /// <summary>
        /// Erases keys and configuration on one remote device; with retry it makes up to 3 attempts
        /// and stops at the first result of 0 or more.
        /// </summary>
        public int doEraseConfig(string mac, bool retry)
        {
            int ret = -1;
            if(!retry)
            {
                ret = UPTK_Extension_Wrapper.ResetSingleRemoteKeysAndConf(mac);
            }
            else
            {
                const int RETRIES = 3;
                // The loop condition tests ret first, so an attempt that succeeds ends the loop;
                // for example results -1, -1, 0 take three calls and return 0.
                for (int ix = RETRIES; ret<0 && ix>0; ix--)
                {
                    ret = UPTK_Extension_Wrapper.ResetSingleRemoteKeysAndConf(mac);
                }
            }

            return ret;
        }

        /// <summary>
        /// Erases the configuration on devices whose descriptors report isStupid and that have a
        /// positive configuration timestamp, walking the same, newer and older configuration lists.
        /// </summary>
        public void DeleteConfigOnStupidDevices()
        {
            // Skips the work unless updateStats found at least one alive, configured device in the
            // all-devices count.
            if(NumDevicesAliveAndConfiguredIncludingStupidOnes > 0)
            {
                lock(ListDevicesInConfiguration)
                {
                    try
                    {
                        // Each list is walked from the end, and an exception inside one list's
                        // loop ends that list only.
                        for (int ix = ListDevicesInConfiguration.Count - 1; ix >= 0; ix--)
                        {
                            var dvc = ListDevicesInConfiguration.ElementAt(ix);
                            if (dvc.isStupid() && dvc.configTimestamp > 0)
                            {
                                int ret = doEraseConfig(dvc.mac_addr, false);
                                Logger.log("Erasing config on stupid device: " + dvc.model + " " + dvc.mac_addr + ":" + ret);
                            }
                        }
                    }
                    catch { }
                }
                lock (ListDevicesNewerConfiguration)
                {
                    try
                    {
                        for (int ix = ListDevicesNewerConfiguration.Count - 1; ix >= 0; ix--)
                        {
                            var dvc = ListDevicesNewerConfiguration.ElementAt(ix);
                            if (dvc.isStupid() && dvc.configTimestamp > 0)
                            {
                                int ret = doEraseConfig(dvc.mac_addr, false);
                                Logger.log("Erasing config on stupid device: " + dvc.model + " " + dvc.mac_addr + ":" + ret);
                            }
                        }
                    }
                    catch { }
                }

                lock (ListDevicesOlderConfiguration)
                {
                    try
                    {
                        for (int ix = ListDevicesOlderConfiguration.Count - 1; ix >= 0; ix--)
                        {
                            var dvc = ListDevicesOlderConfiguration.ElementAt(ix);
                            if (dvc.isStupid() && dvc.configTimestamp > 0)
                            {
                                doEraseConfig(dvc.mac_addr, false);
                            }
                        }
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Sends a factory reset by writing an ASCII command to the device through the selected
        /// interface; false when no interface is selected or the write returns a negative result.
        /// </summary>
        public bool doFactoryReset(string mac, string ipaddress)
        {
            int result = -1;

            var InterfaceCollection2 = UPTKManager.Instance.SelectedInterface;
            if (InterfaceCollection2 != null)
            {
                string message = "FACTORY_RESET";
                string outParam = "&%FACTORY_RESET%$";

                byte[] byMessage = System.Text.Encoding.ASCII.GetBytes(message);
                result = UPTK_Extension_Wrapper.WriteToDeviceTAG(byMessage, byMessage.Length, mac, outParam, ipaddress, true, InterfaceCollection2.MacAddr, false);
                Logger.log(Environment.NewLine + $"WriteToDeviceTAG({message}, {mac}, {outParam}, {ipaddress}, true, {InterfaceCollection2.MacAddr})" + Environment.NewLine);
            }

            return (result >= 0);
        }
        /// <summary>
        /// Standard-interface version of factory reset, waiting up to 5 seconds for an ok reply.
        /// </summary>
        public bool StdIntFactoryReset(string MACAddress)
        {
            IPSStandardMessage msg = new IPSStandardMessage();
            string[] array = { MACAddress };

            int reqid = sendStandardInterfaceMessage("FactoryResetDevice", "", array);

            bool resetok = false;

            _StdIntSubscriber.waitForStdIntResponse(reqid, 5000, ref msg);

            if (msg != null && msg.response == "ok")
                resetok = true;

            return resetok;
        }
        /// <summary>
        /// Requests the device date time and waits up to 5 seconds; the data itself comes through
        /// DateTimeNotify and DateTimeReceived.
        /// </summary>
        public bool StdIntGetDateTime(string MACAddress)
        {
            IPSStandardMessage msg = new IPSStandardMessage();
            string[] array = { MACAddress };

            int reqid = sendStandardInterfaceMessage("GetDateTime", "", array);

            bool getDateTimeok = false;

            _StdIntSubscriber.waitForStdIntResponse(reqid, 5000, ref msg);

            if (msg != null && msg.response == "ok")
                getDateTimeok = true;

            return getDateTimeok;
        }

        /// <summary>
        /// Indexes into mStats; MAX is the count and is not a valid index.
        /// </summary>
        public enum eCountDevicesOptions
        {
            COUNT_DEVICES_IN_SERVER_MODE,
            COUNT_DEVICES_ALIVE,
            COUNT_DEVICES_ALIVE_AND_CONFIGURED,
            COUNT_DEVICES_ALIVE_AND_CONFIGURABLE,
            COUNT_DEVICES_ALIVE_AND_SECURABLE,
            COUNT_DEVICES_ALIVE_AND_CONFIGURED_ALL,
            COUNT_DEVICES_ALIVE_AND_LOCKABLE,
            COUNT_DEVICES_UPTK_MISMATCH,
            MAX
        }

        /// <summary>
        /// Display filters for category lists; askConfigurationListDevices,
        /// askLockedUnlockedDevices and askDevicesForPassword each turn a subset of them into query
        /// parameters.
        /// </summary>
        public enum eDisplayDevicesFilters
        {
            DISP_DEVICES_CONFIGURED,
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
        /// Returns the stored count for an option below MAX and 0 for MAX or above; the alive count
        /// also logs the total number of devices.
        /// </summary>
        public int getDeviceCount(eCountDevicesOptions options)
        {
            int retval = 0;

            if (options < eCountDevicesOptions.MAX)
            {
                lock (mStats)
                {
                    retval = mStats[(int)options];
                }
            }

            if (options == eCountDevicesOptions.COUNT_DEVICES_ALIVE)
            {
                Logger.log("ALIVE DEVICES: " + retval + "/" + mDevices.Count);
            }

            return retval;
        }
        /// <summary>
        /// Asks which device is the elected leader and builds server info from its mac and ip
        /// attributes; null on timeout, a non-ok reply or a root node that is not Leader.
        /// </summary>
        public NorviDorServerInfo getNorviDorServerInfo()
        {

            NorviDorServerInfo serverInfo = null;

            // ask which mac address corresponds to the leader of this system
            IPSStandardMessage msg = new IPSStandardMessage();

            msg.component = DIAGNOSTICS_STDINT_COMPONENT;
            msg.command = "GetElectedLeader";
            msg.subCommand = "";

            msg.parameter = 61.ToString();
            // The message is sent directly rather than through sendStandardInterfaceMessage, but
            // the reply is still awaited on the first subscriber, which therefore must exist.
            int reqid = msg.SendCommand();

            IPSStandardMessage newmsg = new IPSStandardMessage();
            _StdIntSubscriber.waitForStdIntResponse(reqid, 2000, ref newmsg);

            if (newmsg != null && newmsg.response == "ok")
            {
                XmlDocument xmldoc = new XmlDocument();
                xmldoc.LoadXml(newmsg.sData);

                // The second top-level node of the reply is read as the element; the code expects
                // the Leader element there.
                XmlNode xn = xmldoc.ChildNodes[1];
                if (xn.Name == "Leader")
                {

                    string mac = xn.Attributes["mac"].Value;
                    string ip = xn.Attributes["ip"].Value;

                    serverInfo = new NorviDorServerInfo(mac, ip);
                }
            }

            return serverInfo;
        }
        /// <summary>
        /// Asks a device for its system id with a GetSystemId request and waits up to 2400 ms on
        /// the second subscriber; returns 0 on timeout or when the answer does not parse as an int.
        /// </summary>
        public int getConfigurationCreationTimestamp(string remoteMac)
        {
            int result = 0;

            // Use system ID as config timestamp
            IPSStandardMessage msg = new IPSStandardMessage();

            msg.component = DIAGNOSTICS_STDINT_COMPONENT;
            msg.command = "GetSystemId";
            msg.subCommand = "";

            msg.parameter = remoteMac + "|" + 1500;
            int reqid = msg.SendCommand();

            IPSStandardMessage newmsg = new IPSStandardMessage();
            if (_StdIntSubscriber2.waitForStdIntResponse(reqid, 2400, ref newmsg))
            {
                if (newmsg != null)
                {
                    int.TryParse(newmsg.sData, out result);
                    Logger.log("Asked config creation TS (system ID) to " + remoteMac + ", answer: " + result);
                }
            }
            else
            {
                Logger.log("Asked config creation TS (system ID) to " + remoteMac + ", TIMEOUT!!!");
            }

            return result;
        }
        /// <summary>
        /// Each filter change goes back to page 0 and rebuilds the whole table, because rows
        /// already present also have to be removed or added again.
        /// </summary>
        public void filterData(string filterText)
        {
            mCurrentPage = 0;
            mFilterText = filterText;
            updateWholeDataTable();
        }
        /// <summary>
        /// Operating mode 0 shows every device, 1 hides devices that meet the preset conditions in
        /// isHiddenByFilter, and 2 shows only those devices; other values act as 0.
        /// </summary>
        public void filterData(int operatingMode)
        {
            mCurrentPage = 0;
            mOperatingModeFilter = operatingMode;
            updateWholeDataTable();
        }
        public void filterDataOff()
        {
            mCurrentPage = 0;
            mFilterText = "";
            updateWholeDataTable();
        }
        /// <summary>
        /// Marks every record modified and runs it through updateDataTable under mLock, so the
        /// whole table reflects the current filters; unlike the timer, it does not catch
        /// exceptions.
        /// </summary>
        private void updateWholeDataTable()
        {
            lock (mLock)
            {
                Logger.log("REFRESH START");
                OnDiagnosticDataReady();

                Thread.Sleep(50);

                foreach (DiagnosticData d in mDevices.Values)
                {
                    d.modified = true;
                    updateDataTable(d);
                }
                OnDiagnosticDataDone(mDataTable.Rows.Count);

                Logger.log("REFRESH END, " + mDevices.Count() + " devices changed");

            }
        }
        /// <summary>
        /// Returns true when the device should be hidden: a failed text match always hides it, and
        /// otherwise the operating-mode filter decides.
        /// </summary>
        private bool isHiddenByFilter(DiagnosticData d)
        {
            bool filterok = true;
            long systemId = Projects.Project.Instance.getProjectSettigs().systemId;

            long filterSystemId = systemId; // set a filter by system ID by default

            if (mFilterText.Length > 0)
            {
                // Name and MAC are matched as case-insensitive substrings, so either one matching
                // is enough.
                if (!d.name.ToLower().Contains(mFilterText.ToLower()) && !d.macAddress.ToLower().Contains(mFilterText.ToLower()))
                {
                    filterok = false;
                }
            }

            if (filterok)
            {
                // Preset means alive, aligned, configured, no autotest failure, and a system id
                // that is either 0 or less or equal to the project's.
                bool presetConditions = d.alive == 1 && d.isAligned && d.isConfigured && !d.autotestFailure
                                        && (d.systemId <= 0 || d.systemId == filterSystemId);

                if (presetConditions)
                {
                    // server based system
                    if (Models.Instance.ModelApplication.getSystemMode() == ApplicationModel.SystemMode.SERVERLESS_SYSTEM && d.usingServer)
                    {
                        presetConditions = false;
                    }
                    else if (Models.Instance.ModelApplication.getSystemMode() == ApplicationModel.SystemMode.SERVER_BASED_SYSTEM && !d.usingServer)
                    {
                        presetConditions = false;
                    }
                }

                switch (mOperatingModeFilter)
                {
                    // Mode 0 and any value other than 1 or 2 keep the device visible.
                    default:
                    case 0: // ALL
                        filterok = true;
                        break;
                    case 1: // SERVERLESS
                        filterok = !presetConditions;
                        break;
                    case 2: // SERVER
                        filterok = presetConditions;
                        break;
                }
            }

            // filterok means visible, so the result is negated to answer whether the device is
            // hidden.
            return !filterok;
        }
        /// <summary>
        /// Queries the configuration distribution list for one filter and parses the returned
        /// devices; an empty list comes back on missing interface, timeout, a non-ok reply or a
        /// different root element.
        /// </summary>
        private List<DeviceDescriptorExtended> askConfigurationListDevices(eDisplayDevicesFilters filtertype)
        {
            List<DeviceDescriptorExtended> listDevicesInConfiguration = new List<DeviceDescriptorExtended>();

            var InterfaceCollection2 = UPTKManager.Instance.SelectedInterface;
            if (InterfaceCollection2 != null)
            {
                string parameters = "";

                // Each filter maps to fixed codes after the local MAC; filters not listed leave
                // the parameters empty.
                switch (filtertype)
                {
                    case eDisplayDevicesFilters.DISP_DEVICES_CONFIGURED:
                        parameters = InterfaceCollection2.MacAddr + "|0|0"; break;
                    case eDisplayDevicesFilters.DISP_DEVICES_NEW_CONFIGURATION:
                        parameters = InterfaceCollection2.MacAddr + "|1|0"; break;
                    case eDisplayDevicesFilters.DISP_DEVICES_NOT_IN_CONFIGURATION:
                        parameters = InterfaceCollection2.MacAddr + "|3|0"; break;
                    case eDisplayDevicesFilters.DISP_DEVICES_WAITING:
                        parameters = InterfaceCollection2.MacAddr + "|2|0"; break;
                }

                IPSStandardMessage msg = prepareStdIntMessage(
                                                    DIAGNOSTICS_STDINT_COMPONENT,
                                                    "ListDevicesByDistributionStatus",
                                                    "configurationDistribution",
                                                    parameters
                                                );

                if (msg != null)
                {
                    IPSStandardMessage newmsg = new IPSStandardMessage();

                    int reqid = msg.SendCommand();

                    // Distribution queries wait on the second subscriber, which has no message
                    // handler.
                    if (_StdIntSubscriber2.waitForStdIntResponse(reqid, 5000, ref newmsg))
                    {
                        if (newmsg != null && newmsg.response == "ok" && newmsg.command == "ListDevicesByDistributionStatus")
                        {

                            switch (newmsg.subCommand)
                            {
                                case "configurationDistribution":
                                    if (newmsg.response == "ok")
                                    {
                                        XmlDocument xmldoc = new XmlDocument();
                                        xmldoc.LoadXml(newmsg.sData);

                                        // The second top-level node is expected to be the Devices
                                        // element; each child gives one descriptor, and a missing
                                        // attribute throws out of this method.
                                        XmlNode xn = xmldoc.ChildNodes[1];
                                        if (xn.Name == "Devices")
                                        {
                                            foreach (XmlNode xn2 in xn.ChildNodes)
                                            {
                                                DeviceDescriptorExtended dvc = new DeviceDescriptorExtended();

                                                dvc.dev_type = (McastDevType)Convert.ToInt32(xn2.Attributes["devType"].Value);
                                                dvc.model = xn2.Attributes["model"].Value;
                                                dvc.mac_addr = xn2.Attributes["macAddress"].Value;
                                                dvc.ip_addr = xn2.Attributes["ip"].Value;
                                                dvc.configTimestamp = Convert.ToInt64(xn2.Attributes["cfgTimestamp"].Value);
                                                dvc.tpc_site = xn2.Attributes["site"].Value;
                                                dvc.tpc_block = xn2.Attributes["block"].Value;
                                                dvc.tpc_stair = xn2.Attributes["stair"].Value;
                                                dvc.tpc_floor = xn2.Attributes["floor"].Value;
                                                dvc.tpc_apt = xn2.Attributes["apt"].Value;
                                                dvc.tpc_device = xn2.Attributes["device"].Value;

                                                listDevicesInConfiguration.Add(dvc);
                                            }
                                        }
                                    }
                                    break;
                            }
                            Logger.log(newmsg.subCommand + " " + newmsg.parameter + " : " + listDevicesInConfiguration.Count);
                        }
                    }
                }
            }

            return listDevicesInConfiguration;
        }
        /// <summary>
        /// Same query as askConfigurationListDevices on the lock distribution, with the code chosen
        /// by the locked flag; the local interface's own MAC is left out of the result.
        /// </summary>
        private List<DeviceDescriptorExtended> askLockedUnlockedDevices(bool locked)
        {
            List<DeviceDescriptorExtended> listDevicesInConfiguration = new List<DeviceDescriptorExtended>();

            var InterfaceCollection2 = UPTKManager.Instance.SelectedInterface;
            if (InterfaceCollection2 != null)
            {
                string parameters = "";

                if (locked)
                {
                    parameters = InterfaceCollection2.MacAddr + "|1|0"; // locked
                }
                else
                {
                    parameters = InterfaceCollection2.MacAddr + "|0|0"; // unlocked
                }

                IPSStandardMessage msg = prepareStdIntMessage(
                                                    DIAGNOSTICS_STDINT_COMPONENT,
                                                    "ListDevicesByDistributionStatus", 
                                                    "lockDistribution",
                                                    parameters
                                                );

                if (msg != null)
                {
                    IPSStandardMessage newmsg = new IPSStandardMessage();

                    int reqid = msg.SendCommand();

                    if (_StdIntSubscriber2.waitForStdIntResponse(reqid, 5000, ref newmsg))
                    {
                        if (newmsg != null && newmsg.response == "ok" && newmsg.command == "ListDevicesByDistributionStatus")
                        {

                            switch (newmsg.subCommand)
                            {
                                case "lockDistribution":
                                    if (newmsg.response == "ok")
                                    {
                                        XmlDocument xmldoc = new XmlDocument();
                                        xmldoc.LoadXml(newmsg.sData);

                                        XmlNode xn = xmldoc.ChildNodes[1];
                                        if (xn.Name == "Devices")
                                        {
                                            foreach (XmlNode xn2 in xn.ChildNodes)
                                            {
                                                DeviceDescriptorExtended dvc = new DeviceDescriptorExtended();

                                                dvc.dev_type = (McastDevType)Convert.ToInt32(xn2.Attributes["devType"].Value);
                                                dvc.model = xn2.Attributes["model"].Value;
                                                dvc.mac_addr = xn2.Attributes["macAddress"].Value;
                                                dvc.ip_addr = xn2.Attributes["ip"].Value;
                                                dvc.configTimestamp = Convert.ToInt64(xn2.Attributes["cfgTimestamp"].Value);
                                                dvc.tpc_site = xn2.Attributes["site"].Value;
                                                dvc.tpc_block = xn2.Attributes["block"].Value;
                                                dvc.tpc_stair = xn2.Attributes["stair"].Value;
                                                dvc.tpc_floor = xn2.Attributes["floor"].Value;
                                                dvc.tpc_apt = xn2.Attributes["apt"].Value;
                                                dvc.tpc_device = xn2.Attributes["device"].Value;

                                                if (UPTKManager.Instance.SelectedInterface != null && dvc.mac_addr != UPTKManager.Instance.SelectedInterface.MacAddr)
                                                {
                                                    listDevicesInConfiguration.Add(dvc);
                                                }
                                            }
                                        }
                                    }
                                    break;
                            }
                            Logger.log(newmsg.subCommand + " " + newmsg.parameter + " : " + listDevicesInConfiguration.Count);
                        }
                    }
                }
            }

            return listDevicesInConfiguration;
        }
        /// <summary>
        /// Same query on the keys distribution, for the three password filters; other filters leave
        /// the parameters empty.
        /// </summary>
        private List<DeviceDescriptorExtended> askDevicesForPassword(eDisplayDevicesFilters filtertype)
        {
            List<DeviceDescriptorExtended> listDevicesInConfiguration = new List<DeviceDescriptorExtended>();

            var InterfaceCollection2 = UPTKManager.Instance.SelectedInterface;
            if (InterfaceCollection2 != null)
            {
                string parameters = "";

                switch (filtertype)
                {
                    case eDisplayDevicesFilters.DISP_DEVICES_PWD_SAME:
                        parameters = InterfaceCollection2.MacAddr + "|0|0"; break;
                    case eDisplayDevicesFilters.DISP_DEVICES_PWD_OLDER:
                        parameters = InterfaceCollection2.MacAddr + "|1|0"; break;
                    case eDisplayDevicesFilters.DISP_DEVICES_PWD_NEWER:
                        parameters = InterfaceCollection2.MacAddr + "|3|0"; break;
                }

                IPSStandardMessage msg = prepareStdIntMessage(
                                                    DIAGNOSTICS_STDINT_COMPONENT, 
                                                    "ListDevicesByDistributionStatus", 
                                                    "keysDistribution",
                                                    parameters
                                                );

                if (msg != null)
                {
                    IPSStandardMessage newmsg = new IPSStandardMessage();

                    int reqid = msg.SendCommand();

                    if (_StdIntSubscriber2.waitForStdIntResponse(reqid, 5000, ref newmsg))
                    {
                        if (newmsg != null && newmsg.response == "ok" && newmsg.command == "ListDevicesByDistributionStatus")
                        {

                            switch (newmsg.subCommand)
                            {
                                case "keysDistribution":
                                    if (newmsg.response == "ok")
                                    {
                                        XmlDocument xmldoc = new XmlDocument();
                                        xmldoc.LoadXml(newmsg.sData);

                                        XmlNode xn = xmldoc.ChildNodes[1];
                                        if (xn.Name == "Devices")
                                        {
                                            foreach (XmlNode xn2 in xn.ChildNodes)
                                            {
                                                DeviceDescriptorExtended dvc = new DeviceDescriptorExtended();

                                                dvc.dev_type = (McastDevType)Convert.ToInt32(xn2.Attributes["devType"].Value);
                                                dvc.model = xn2.Attributes["model"].Value;
                                                dvc.mac_addr = xn2.Attributes["macAddress"].Value;
                                                dvc.ip_addr = xn2.Attributes["ip"].Value;
                                                dvc.configTimestamp = Convert.ToInt64(xn2.Attributes["cfgTimestamp"].Value);
                                                dvc.tpc_site = xn2.Attributes["site"].Value;
                                                dvc.tpc_block = xn2.Attributes["block"].Value;
                                                dvc.tpc_stair = xn2.Attributes["stair"].Value;
                                                dvc.tpc_floor = xn2.Attributes["floor"].Value;
                                                dvc.tpc_apt = xn2.Attributes["apt"].Value;
                                                dvc.tpc_device = xn2.Attributes["device"].Value;

                                                listDevicesInConfiguration.Add(dvc);
                                            }
                                        }
                                    }
                                    break;
                            }
                            Logger.log(newmsg.subCommand + " " + newmsg.parameter + " : " + listDevicesInConfiguration.Count);
                        }
                    }
                }
            }

            return listDevicesInConfiguration;
        }
        /// <summary>
        /// Returns null when no interface is selected, and each ask method treats that as "send
        /// nothing".
        /// </summary>
        private IPSStandardMessage prepareStdIntMessage(string component, string command, string subcommand, string parameters = "")
        {
            IPSStandardMessage newmsg = null;

            if (UPTKManager.Instance.SelectedInterface != null)
            {
                newmsg = new IPSStandardMessage();
                newmsg.component = component;
                newmsg.command = command;
                newmsg.subCommand = subcommand;
                newmsg.parameter = parameters;
            }

            return newmsg;
        }

        /// <summary>
        /// These properties return the live lists that updateStats clears and refills, not copies.
        /// </summary>
        public List<DeviceDescriptorExtended> ListDevicesInConfiguration
        {
            get { return mlistDevicesInConfiguration; }
        }
        public List<DeviceDescriptorExtended> ListDevicesNotInConfiguration
        {
            get { return mlistDevicesNotInConfiguration; }
        }
        public List<DeviceDescriptorExtended> ListDevicesOlderConfiguration
        {
            get { return mlistDevicesOlderConfiguration; }
        }
        public List<DeviceDescriptorExtended> ListDevicesNewerConfiguration
        {
            get { return mlistDevicesNewerConfiguration; }
        }
        public List<DeviceDescriptorExtended> ListDevicesWithSamePassword
        {
            get { return mlistDevicesWithSamePassword; }
        }
        public List<DeviceDescriptorExtended> ListDevicesWithOlderPassword
        {
            get { return mlistDevicesWithOlderPassword; }
        }
        public List<DeviceDescriptorExtended> ListDevicesWithNewerPassword
        {
            get { return mlistDevicesWithNewerPassword; }
        }
        public List<DeviceDescriptorExtended> ListDevicesLocked
        {
            get { return mlistDevicesLocked; }
        }
        public List<DeviceDescriptorExtended> ListDevicesUnlocked
        {
            get { return mlistDevicesUnlocked; }
        }
        public List<DeviceDescriptorExtended> ListDevicesUPTKMismatch
        {
            get { return mlistDevicesUPTKMismatch; }
        }
        public List<string> ListAliveMacAddresses
        {
            get { return mlistDevicesAlive; }
        }

        /// <summary>
        /// Counters are read here without lock(mStats), unlike getDeviceCount.
        /// </summary>
        public int NumDevicesInServerMode { get { return mStats[(int)eCountDevicesOptions.COUNT_DEVICES_IN_SERVER_MODE]; } }
        public int NumDevicesAlive { get { return mStats[(int)eCountDevicesOptions.COUNT_DEVICES_ALIVE]; } }
        public int NumDevicesAliveAndConfigured { get { return mStats[(int)eCountDevicesOptions.COUNT_DEVICES_ALIVE_AND_CONFIGURED]; } }
        public int NumDevicesAliveAndConfiguredIncludingStupidOnes { get { return mStats[(int)eCountDevicesOptions.COUNT_DEVICES_ALIVE_AND_CONFIGURED_ALL]; } }
        public int NumDevicesAliveAndConfigurable { get { return mStats[(int)eCountDevicesOptions.COUNT_DEVICES_ALIVE_AND_CONFIGURABLE]; } }
        public int NumDevicesAliveAndSecurable { get { return mStats[(int)eCountDevicesOptions.COUNT_DEVICES_ALIVE_AND_SECURABLE]; } }
        public int NumDevicesAliveAndLockable { get { return mStats[(int)eCountDevicesOptions.COUNT_DEVICES_ALIVE_AND_LOCKABLE]; } }
        public int NumDevicesUPTKMismatch { get { return mStats[(int)eCountDevicesOptions.COUNT_DEVICES_UPTK_MISMATCH]; } }

        public delegate void DiagnosticStatsReadyHandler(object sender, 
                                                         int aliveDevices,
                                                         int aliveDevicesAndConfigurable,
                                                         int aliveDevicesAndSecurable,
                                                         int aliveDevicesAndLockable,
                                                         int devicesInConfiguration,
                                                         int devicesNotInConfiguration, 
                                                         int devicesOlderConfiguration, 
                                                         int devicesNewerConfiguration,
                                                         int devicesWithSamePassword,
                                                         int devicesWithOlderPassword, 
                                                         int devicesWithNewerPassword,
                                                         int devicesLocked,
                                                         int devicesUnlocked,
                                                         int devicesUPTKMismatch);
        public event DiagnosticStatsReadyHandler DiagnosticStatsReady;
        /// <summary>
        /// Passes the counters and the sizes of the category lists as they were after the last
        /// updateStats run.
        /// </summary>
        protected virtual void OnDiagnosticStatsReady()
        {
            if (DiagnosticStatsReady != null)
                DiagnosticStatsReady(this, 
                                        NumDevicesAlive,
                                        NumDevicesAliveAndConfigurable,
                                        NumDevicesAliveAndSecurable,
                                        NumDevicesAliveAndLockable,
                                        ListDevicesInConfiguration.Count(),
                                        ListDevicesNotInConfiguration.Count(),
                                        ListDevicesOlderConfiguration.Count(), 
                                        ListDevicesNewerConfiguration.Count(),
                                        ListDevicesWithSamePassword.Count(),
                                        ListDevicesWithOlderPassword.Count(), 
                                        ListDevicesWithNewerPassword.Count(),
                                        ListDevicesLocked.Count,
                                        ListDevicesUnlocked.Count,
                                        NumDevicesUPTKMismatch);
        }

        public delegate void ConfigurationAlignmentChangedHandler(object sender, bool isAligned);
        public event ConfigurationAlignmentChangedHandler ConfigurationAlignmentChanged;
        protected virtual void OnConfigurationAlignmentChanged(bool isAligned)
        {
            if (ConfigurationAlignmentChanged != null)
                ConfigurationAlignmentChanged(this, isAligned);
        }

        public delegate void DiagnosticDataReadyHandler(object sender);
        public event DiagnosticDataReadyHandler DiagnosticDataReady;
        protected virtual void OnDiagnosticDataReady()
        {
            if (DiagnosticDataReady != null)
                DiagnosticDataReady(this);
        }

        public delegate void DiagnosticDataDoneHandler(object sender, int numDevices);
        public event DiagnosticDataDoneHandler DiagnosticDataDone;
        protected virtual void OnDiagnosticDataDone(int numDevices)
        {
            if (DiagnosticDataDone != null)
                DiagnosticDataDone(this, numDevices);
        }

        public delegate void PingResultHandler(object sender, bool timedOut, string MACAddress);
        public event PingResultHandler PingResultReady;
        protected virtual void OnPingResultReady(bool timedOut, string MACAddress)
        {
            if (PingResultReady != null)
                PingResultReady(this, timedOut, MACAddress);
        }

        public delegate void CheckInternetConnectionResultHandler(object sender, bool connected, string MACAddress);
        public event CheckInternetConnectionResultHandler CheckInternetConnectionResultReady;
        protected virtual void OnCheckInternetConnectionResultReady(bool connected, string MACAddress)
        {
            if (CheckInternetConnectionResultReady != null)
                CheckInternetConnectionResultReady(this, connected, MACAddress);
        }

        public delegate void GetUPSStatusResultHandler(object sender, bool success, string statusInfo);
        public event GetUPSStatusResultHandler GetUPSStatusResultReady;
        protected virtual void OnGetUPSStatusResultReady(bool success, string statusInfo)
        {
            if (GetUPSStatusResultReady != null)
                GetUPSStatusResultReady(this, success, statusInfo);
        }

        public delegate void DateTimeReceivedHandler(object sender, bool success, DiagnosticDateTimeInfo statusInfo);
        public event DateTimeReceivedHandler DateTimeReceived;
        /// <summary>
        /// The XML is parsed with fromXml only when there is a subscriber, and the parsed value is
        /// passed on.
        /// </summary>
        protected virtual void OnDateTimeReceived(bool success, string xmlStatusInfo)
        {
            if (DateTimeReceived != null)
                DateTimeReceived(this, success, DiagnosticDateTimeInfo.fromXml(xmlStatusInfo));
        }

        public delegate void DiagnosticFailedHandler(object sender);
        public event DiagnosticFailedHandler DiagnosticFailed;
        protected virtual void OnDiagnosticFailed()
        {
            if (DiagnosticFailed != null)
                DiagnosticFailed(this);
        }

        public delegate void DiagnosticStartedHandler(object sender);
        public event DiagnosticFailedHandler DiagnosticStarted;
        protected virtual void OnDiagnosticStarted()
        {
            // The flag is set before the event, so handlers that read IsStarted already see true.
            mStarted = true;

            if (DiagnosticStarted != null)
                DiagnosticStarted(this);
        }

        public bool IsStarted { get { return mStarted; } }
    }
}
