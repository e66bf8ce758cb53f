using System;
using System.ComponentModel;
using System.Net;
using DorroVan.Fup;
using SelroVia;
using static UPTK_Extension.UPTK_Extension_Wrapper;

namespace DorroVan
{
    /// <summary>
    /// One device of the plant as the updater shows and drives it: the data of its UPTK descriptor,
    /// the selection, and the update state the FUP manager keeps for it. Changes of Version, Owner,
    /// Checked and IpAddr are also reported to the owning Configuration (DeviceDataChanged).
    /// </summary>
    public class DeviceDescriptor : INotifyPropertyChanged
    {
        public enum eGroupSelection
        {
            NONE,
            IPC_SERVER
        }

        public enum eDeviceStatus
        {
            OPERATIONAL,
            NOT_RESPONDING
        }

        /// <summary>
        /// Set by the FUP manager from the device version and the package entry of its model.
        /// </summary>
        public enum eVersionMatch
        {
            UNDEFINED,
            OBSOLETE,
            MISMATCH,
            MATCH
        }

        public enum eRebootMode
        {
            TRAME_REBOOT_SILENT,
            UPGRADE_REBOOT
        }

        private int m_id;
        private bool m_checked;
        private bool m_locked;
        private string m_ipAddr;
        private string m_name;
        private string m_description;
        private string m_version;
        private string m_mode;
        private string m_topologicCode;
        private McastDevType m_devType;
        private eDeviceStatus m_status;
        private eVersionMatch m_versionMatch = eVersionMatch.UNDEFINED;
        private ePollingMode m_polling = ePollingMode.FULL;
        private FWUpdateState m_state = FWUpdateState.IDLE;
        private FWUpdateSubstate m_substate = FWUpdateSubstate.IDLE;
        private string m_stateInfo = string.Empty;
        private double m_downloadPercentage;
        private bool m_subnetMatch = true;
        private Configuration m_owner;

        /// <summary>
        /// SERVER, UPGRADE_SERVER and UPGRADER_SERVER devices form the IPC server group, which is
        /// always selected as a whole.
        /// </summary>
        public DeviceDescriptor(descriptor desc)
        {
            MacAddr = desc.mac_addr;
            Model = desc.model;
            m_ipAddr = desc.ip_addr;
            m_name = desc.name;
            m_description = desc.description;
            m_version = desc.version;
            m_devType = desc.dev_type;
            m_mode = desc.getServerMode();
            m_topologicCode = desc.getTopologicCode();
            m_status = desc.isAlive ? eDeviceStatus.OPERATIONAL : eDeviceStatus.NOT_RESPONDING;
            GroupSelection = (desc.dev_type == McastDevType.SERVER || desc.dev_type == McastDevType.UPGRADE_SERVER || desc.dev_type == McastDevType.UPGRADER_SERVER)
                ? eGroupSelection.IPC_SERVER
                : eGroupSelection.NONE;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void Notify(string propertyName, bool toOwner = false)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            if (toOwner)
            {
                m_owner?.OnDeviceDataChanged(this, propertyName);
            }
        }

        #region Descriptor data
        public string MacAddr { get; private set; }
        public string Model { get; private set; }
        public eGroupSelection GroupSelection { get; private set; }

        public int Id
        {
            get { return m_id; }
            set { m_id = value; Notify("Id"); }
        }

        public string IpAddr
        {
            get { return m_ipAddr; }
            set
            {
                if (m_ipAddr != value)
                {
                    m_ipAddr = value;
                    Notify("IpAddr", true);
                }
            }
        }

        public string Name
        {
            get { return m_name; }
            set { m_name = value; Notify("Name"); }
        }

        public string Description
        {
            get { return m_description; }
            set { m_description = value; Notify("Description"); }
        }

        public string Version
        {
            get { return m_version; }
            set
            {
                if (m_version != value)
                {
                    m_version = value;
                    Notify("Version", true);
                }
            }
        }

        public McastDevType DevType
        {
            get { return m_devType; }
            set { m_devType = value; Notify("DevType"); }
        }

        /// <summary>
        /// "Server" or "Serverless", from the WORKING_IN_SERVER_MODE capability.
        /// </summary>
        public string Mode
        {
            get { return m_mode; }
            set { m_mode = value; Notify("Mode"); }
        }

        public string TopologicCode
        {
            get { return m_topologicCode; }
            set { m_topologicCode = value; Notify("TopologicCode"); }
        }

        public eDeviceStatus Status
        {
            get { return m_status; }
            set { m_status = value; Notify("Status"); }
        }

        /// <summary>
        /// Copies what a newer descriptor of the same device (same MAC) says.
        /// </summary>
        public void UpdateData(DeviceDescriptor src)
        {
            IpAddr = src.IpAddr;
            Name = src.Name;
            Description = src.Description;
            Version = src.Version;
            DevType = src.DevType;
            Mode = src.Mode;
            TopologicCode = src.TopologicCode;
            Status = src.Status;
        }
        #endregion

        #region Selection
        /// <summary>
        /// Ignored while the device is Locked. Checking one IPC server checks the whole group.
        /// </summary>
        public bool Checked
        {
            get { return m_checked; }
            set
            {
                if (m_locked || m_checked == value)
                    return;

                if (GroupSelection == eGroupSelection.IPC_SERVER && !GroupSelecting && m_owner != null)
                {
                    m_owner.CheckGroup(GroupSelection, value);
                    return;
                }
                m_checked = value;
                Notify("Checked", true);
            }
        }

        public bool Locked
        {
            get { return m_locked; }
            set { m_locked = value; Notify("Locked"); }
        }

        /// <summary>
        /// True while a group operation changes Checked.
        /// </summary>
        public bool GroupSelecting { get; set; }

        public Configuration Owner
        {
            get { return m_owner; }
            set
            {
                m_owner = value;
                Notify("Owner", true);
            }
        }
        #endregion

        #region Update state
        public eVersionMatch VersionMatch
        {
            get { return m_versionMatch; }
            set { m_versionMatch = value; Notify("VersionMatch"); }
        }

        public ePollingMode Polling
        {
            get { return m_polling; }
            set { m_polling = value; Notify("Polling"); }
        }

        public FWUpdateState State
        {
            get { return m_state; }
            set { m_state = value; Notify("State"); }
        }

        public FWUpdateSubstate Substate
        {
            get { return m_substate; }
            set { m_substate = value; Notify("Substate"); }
        }

        /// <summary>
        /// Text of the last error or state report of this device.
        /// </summary>
        public string StateInfo
        {
            get { return m_stateInfo; }
            set { m_stateInfo = value; Notify("StateInfo"); }
        }

        public double DownloadPercentage
        {
            get { return m_downloadPercentage; }
            set { m_downloadPercentage = value; Notify("DownloadPercentage"); }
        }

        /// <summary>
        /// Result of the last CheckSubnetIP.
        /// </summary>
        public bool SubnetMatch
        {
            get { return m_subnetMatch; }
            private set { m_subnetMatch = value; Notify("SubnetMatch"); }
        }

        /// <summary>
        /// Puts the device out of the running command: state, substate and info are set and the
        /// download progress cleared.
        /// </summary>
        public void SetInactive(FWUpdateState state, FWUpdateSubstate substate, string info)
        {
            State = state;
            Substate = substate;
            StateInfo = info;
            DownloadPercentage = 0;
        }

        /// <summary>
        /// True when the device address lies in the network networkIP/subnetMask.
        /// </summary>
        public bool CheckSubnetIP(string networkIP, IPAddress subnetMask)
        {
            bool match = false;
            if (IPAddress.TryParse(IpAddr, out IPAddress ip))
            {
                match = Utils.GetNetworkAddress(ip, subnetMask).ToString() == networkIP;
            }
            if (!match)
            {
                WriteLog("IP address " + IpAddr + " is outside of the network " + networkIP + "/" + subnetMask);
            }
            SubnetMatch = match;
            return match;
        }
        #endregion

        public void WriteLog(string text, Log.eVerbosity verbosity = Log.eVerbosity.VERBOSED)
        {
            Utils.Logger.Write("[" + Model + " " + MacAddr + "] " + text, verbosity);
        }

        /// <summary>
        /// Sends the reboot command to the device over the standard interface, up to retries times
        /// until the send succeeds.
        /// </summary>
        public bool sendReboot(string localMac, eRebootMode mode, int retries)
        {
            for (int i = 0; i < retries; i++)
            {
                IPSStandardMessage msg = new IPSStandardMessage
                {
                    component = StandardInterface.FUP_COMPONENT,
                    command = StandardInterface.FUP_COMMAND,
                    subCommand = "REBOOT",
                    parameter = MacAddr + "|" + IpAddr + "|" + mode.ToString() + "|" + localMac
                };
                if (msg.SendCommand() >= 0)
                {
                    WriteLog("Reboot command sent: " + mode.ToString());
                    return true;
                }
            }
            WriteLog("Reboot command failed: " + mode.ToString(), Log.eVerbosity.V_INFO);
            return false;
        }

        public void OnRebootCmdResult(bool success)
        {
            if (success)
            {
                Substate = FWUpdateSubstate.REBOOTING;
                Status = eDeviceStatus.NOT_RESPONDING;
            }
            WriteLog("Reboot " + (success ? "started" : "failed"), Log.eVerbosity.V_INFO);
        }
    }
}
