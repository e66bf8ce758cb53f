using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using SelroVia;
using static UPTK_Extension.UPTK_Extension_Wrapper;

namespace DorroVan
{
    /// <summary>
    /// Device discovery of the updater over the UPTK library: starts provisioning and the server
    /// discovery on the chosen interface, searches the devices (FindDevices) and turns their
    /// descriptors into DeviceDescriptors for the types the updater handles.
    /// </summary>
    public class ProvisioningService
    {
        public enum eFindDeviceMode
        {
            STOP,
            ADAPTIVE_SCAN,
            REFRESH_ONLY
        }

        public delegate void GetDevicesHandler(List<descriptor> deviceList);

        /// <summary>
        /// Raised on a worker thread when a search ends (not after STOP).
        /// </summary>
        public event GetDevicesHandler OnFindDevicesCompleted;

        /// <summary>
        /// One search round waits this long for descriptor answers.
        /// </summary>
        public const int ScanRoundTimeoutMs = 5000;
        /// <summary>
        /// An adaptive scan runs at most this many rounds, and stops earlier once a round finds
        /// as many devices as the one before and no descriptor changed for the quiet time.
        /// </summary>
        public const int MaxScanRounds = 6;
        public static readonly TimeSpan QuietTime = TimeSpan.FromSeconds(10);
        /// <summary>
        /// Quiet time once a server answered the discovery: it hands the maps over at once.
        /// </summary>
        public static readonly TimeSpan ShortQuietTime = TimeSpan.FromSeconds(2);

        private static readonly object m_lock = new object();
        private static ProvisioningService m_instance;
        private static string m_uptkVersion;

        private string m_localMac;
        private DateTime m_lastMCastRefresh = DateTime.Now;
        private volatile bool m_shortWait;
        private volatile bool m_stopRequested;

        private ProvisioningService()
        {
        }

        public static ProvisioningService Instance
        {
            get
            {
                lock (m_lock)
                {
                    if (m_instance == null)
                    {
                        m_instance = new ProvisioningService();
                    }
                    return m_instance;
                }
            }
        }

        public static string UPTK_VERSION
        {
            get
            {
                if (string.IsNullOrEmpty(m_uptkVersion) && getUPTKVersion(out string version))
                {
                    m_uptkVersion = version;
                }
                return m_uptkVersion ?? string.Empty;
            }
        }

        /// <summary>
        /// Starts provisioning as an updater device (UPGRADER_TCP_TRANSFER) on localMac/localIp, then
        /// the server discovery, whose result arrives as UPTK_HANDLER_STD_INT/EndOfDiscovery. False
        /// when the library cannot start provisioning (its socket is busy).
        /// </summary>
        public bool StartService(string localMac, string localIp)
        {
            string uptkPath = Path.Combine(Utils.ApplicationDataPath, "UPTK");
            Directory.CreateDirectory(uptkPath);
            string version = typeof(ProvisioningService).Assembly.GetName().Version.ToString(3);

            int result = StartProvisioning(uptkPath, localIp, localMac, "Norvidor Updater", "Firmware updater", version, McastDevType.UPGRADER_TCP_TRANSFER);
            Utils.LogV("StartProvisioning [IP:" + localIp + " MAC:" + localMac + "] = " + result);
            if (result < 0)
            {
                return false;
            }

            m_localMac = localMac;
            m_shortWait = false;
            SetLastMCastRefresh();
            // Map changes keep the adaptive scan waiting even while the windows have their own
            // map notifications switched off.
            StandardInterface.getInstance().Subscribe(msg => SetLastMCastRefresh(), true, "MCAST_DESCRIPTOR_STANDARD_INT", "COMMAND_NOTIFY", "DESCRIPTORS_MAP_CHANGED");
            StartServerDiscovery(localMac);
            return true;
        }

        /// <summary>
        /// ADAPTIVE_SCAN searches in rounds until the device list settles; REFRESH_ONLY makes one
        /// round over the maps already loaded. Both run on a worker thread, report through
        /// progress, write the found descriptors to mapContentFile and raise
        /// OnFindDevicesCompleted. STOP ends a running search without raising it.
        /// </summary>
        public void FindDevices(eFindDeviceMode mode, PhaseProgressNotifier progress = null, string mapContentFile = null)
        {
            if (mode == eFindDeviceMode.STOP)
            {
                m_stopRequested = true;
                return;
            }

            m_stopRequested = false;
            Task.Run(() => RunSearch(mode, progress, mapContentFile));
        }

        private void RunSearch(eFindDeviceMode mode, PhaseProgressNotifier progress, string mapContentFile)
        {
            List<descriptor> devices = new List<descriptor>();
            string content = string.Empty;
            int rounds = mode == eFindDeviceMode.ADAPTIVE_SCAN ? MaxScanRounds : 1;
            int previousCount = -1;

            try
            {
                Utils.LogV("FindDevices " + mode.ToString());
                progress?.SetPhaseProgress(0);
                for (int round = 1; round <= rounds; round++)
                {
                    if (m_stopRequested)
                    {
                        Utils.LogV("FindDevices stopped");
                        return;
                    }

                    LOCATEDEVICES locate = new LOCATEDEVICES
                    {
                        nTypeLocate = _DeviceDescriptorType.DD_ALL,
                        nTimeoutResponse = ScanRoundTimeoutMs
                    };
                    string xml;
                    if (EnumDevicesOnBuffer(locate, out xml, m_localMac) > 0 && !string.IsNullOrEmpty(xml))
                    {
                        content = xml;
                        // Dead devices are kept: the list shows them as not responding.
                        devices = parseDescriptor(xml, true);
                    }
                    else
                    {
                        content = string.Empty;
                        devices = new List<descriptor>();
                    }
                    progress?.SetPhaseProgress(100.0 * round / rounds);

                    TimeSpan quiet = m_shortWait ? ShortQuietTime : QuietTime;
                    if (devices.Count == previousCount && Utils.TimeElapsed(m_lastMCastRefresh, quiet))
                    {
                        break;
                    }
                    previousCount = devices.Count;
                }
                progress?.SetPhaseProgress(100);

                if (!string.IsNullOrEmpty(mapContentFile))
                {
                    File.WriteAllText(mapContentFile, content);
                }
            }
            catch (Exception ex)
            {
                Utils.LogException(ex);
            }

            Utils.LogV("FindDevices completed: " + devices.Count + " descriptors");
            if (!m_stopRequested)
            {
                OnFindDevicesCompleted?.Invoke(devices);
            }
        }

        /// <summary>
        /// Returns null for a null descriptor and for types the updater does not handle; then
        /// forbiddenType tells that the type, not the data, was the reason.
        /// </summary>
        public DeviceDescriptor GetFilteredDescriptor(descriptor desc, out bool forbiddenType)
        {
            forbiddenType = false;
            if (desc == null)
            {
                return null;
            }
            if (IsBannedDeviceType(desc.dev_type) || desc.dev_type == McastDevType.UPGRADER_TCP_TRANSFER)
            {
                forbiddenType = true;
                return null;
            }
            return new DeviceDescriptor(desc);
        }

        /// <summary>
        /// Types without updatable firmware: PC tools, virtual types and unknown numbers.
        /// </summary>
        public bool IsBannedDeviceType(McastDevType devType)
        {
            switch (devType)
            {
                case McastDevType.TEST_CHAT:
                case McastDevType.CONFIGURATOR:
                case McastDevType.ALL_DEVICES:
                case McastDevType.DIAGNOSTIC_TOOL:
                case McastDevType.NORVIDOR_INSTALLER_TOOL:
                case McastDevType.UNKNOWN_DEV_TYPE:
                case McastDevType.UNKNOWN:
                    return true;
                default:
                    return !Enum.IsDefined(typeof(McastDevType), devType);
            }
        }

        public void SetLastMCastRefresh()
        {
            m_lastMCastRefresh = DateTime.Now;
        }

        public void SetShortWait()
        {
            m_shortWait = true;
        }

        public void EraseMCastMap()
        {
            EraseDevicesMaps(m_localMac);
        }
    }
}
