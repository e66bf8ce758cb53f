using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.IO;
using System.Xml;
using System.Reflection;
using System.ComponentModel;
using System.Diagnostics;
using System.Text.Json;
using System.Linq.Expressions;

namespace UPTK_Extension
{
    public static class UPTK_Extension_Wrapper
    {
        /// <summary>
        /// Every DllImport below loads this DLL by name, so it must be on the native search path.
        /// The first call that reaches it throws DllNotFoundException if it is missing.
        /// </summary>
        public const string libRSPlay = "UPTK_Extension.dll";

        /// <summary>
        /// Bit flags combined into the nOptions value for log formatting.
        /// </summary>
        public enum LogPartOptions_
        {
            USE_NO_OPTIONS = 0x00,
            USE_DATATIME = 0x01,
            USE_TIMESTAMP = 0x02,
            USE_SOURCEDETAILS = 0x04,  //SourceFilename, SourceLineNumber, SourceFunctionName
            USE_LOCALMAC = 0x08,
            USE_SRCFILENAME = 0x10,
            USE_SRCLINENUMBER = 0x20,
            USE_SRCFUNCTIONNAME = 0x40,
            /// <summary>
            /// Equals 0x0F, so it covers only the four lowest flags. The source file, line and
            /// function flags (0x10 to 0x40) are not included.
            /// </summary>
            USE_ALL_OPTIONS = 0x0F  //default
        };

        /// <summary>
        /// Bit flags for log outputs.
        /// </summary>
        public enum LogType_
        {
            LOG_DISABLE = 0x00,
            LOG_ENABLE = 0x01,
            LOG_CONSOLE = 0x02,
            LOG_FILE = 0x04,
            LOG_FILE_FASTMODE = 0x08,
            LOG_IP = 0x10,
            /// <summary>
            /// Equals 0x17. LOG_FILE_FASTMODE (0x08) is left out.
            /// </summary>
            LOG_TYPE_ALL = LOG_ENABLE | LOG_CONSOLE | LOG_FILE | LOG_IP  //default
        }

        /// <summary>
        /// Ordered from most to least detailed. The native side receives these ordinal values (0 to
        /// 4), so the order must not change.
        /// </summary>
        public enum TraceLevel_
        {
            TR_VERBOSE = 0,
            TR_DEBUG,
            TR_WARNING,
            TR_ERROR,
            TR_DISABLE // for lower layers (for example use in DTLS where we want to remove knowledge of politi and atonomo)
        }

        /// <summary>
        /// Ordinal values (0 to 3) are passed to EnableRemoteLog, so the order must match the
        /// native enumeration.
        /// </summary>
        public enum LogTarget_
        {
            TARGET_LOCAL,
            TARGET_REMOTE,
            TARGET_BOTH,
            TARGET_UNKNOWN
        }

        /// <summary>
        /// Addresses and session of one network source.
        /// </summary>
        public class NetworkSrcInfo
        {
            public int sessionId;
            public string remoteMac;
            public string localMac;
            public string remoteIP;
        }

        // Device Descriptor structure definition
        [StructLayout(LayoutKind.Sequential)]
        public class DEVICEDESCRIPTOR
        {
            [MarshalAs(UnmanagedType.LPStr)]
            public string name;
            [MarshalAs(UnmanagedType.LPStr)]
            public string description;
            [MarshalAs(UnmanagedType.LPStr)]
            public string ip;
            public int listeningPort;
            [MarshalAs(UnmanagedType.LPStr)]
            public string mac_address;
            McastDevType devType;
            /// <summary>
            /// Stored inline as a fixed 32-character buffer, not as a pointer, unlike the other
            /// strings in this structure.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string capabilities;
            OSvType os;
            [MarshalAs(UnmanagedType.LPStr)]
            public string ver;
            [MarshalAs(UnmanagedType.LPStr)]
            public string site;
            [MarshalAs(UnmanagedType.LPStr)]
            public string user_hub;
            [MarshalAs(UnmanagedType.LPStr)]
            public string password_hub;
            [MarshalAs(UnmanagedType.LPStr)]
            public string hub_url;
            int hub_port;
        };

        [StructLayout(LayoutKind.Sequential)]
        public class REMOTE_DEVINFO
        {
            public McastDevType devType;
            [MarshalAs(UnmanagedType.LPStr)]
            public string model;
            [MarshalAs(UnmanagedType.LPStr)]
            public string name;
            [MarshalAs(UnmanagedType.LPStr)]
            public string description;
            [MarshalAs(UnmanagedType.LPStr)]
            public string ip;
            [MarshalAs(UnmanagedType.LPStr)]
            public string mac;
            [MarshalAs(UnmanagedType.LPStr)]
            public string version;
        };

        [StructLayout(LayoutKind.Sequential)]
        public class TOPOLOGICODE
        {
            [MarshalAs(UnmanagedType.LPStr)]
            private string m_sSite;
            [MarshalAs(UnmanagedType.LPStr)]
            private string m_sBlock;
            [MarshalAs(UnmanagedType.LPStr)]
            private string m_sStair;
            [MarshalAs(UnmanagedType.LPStr)]
            private string m_sFloor;
            [MarshalAs(UnmanagedType.LPStr)]
            private string m_sApt;
        };

        //###Declaring the enumeration types
        public enum _DeviceDescriptorType
        {
            /// <summary>
            /// The values are sent as integers to the native search and are listed in the
            /// search-filter docs below, so they must keep these numbers.
            /// </summary>
            DD_ALL = 0, //Leave blank the search params
            DD_BYTYPE = 1, //Search by device type (fill the DeviceType value)
            DD_BYCAPABILITY = 2, //Search by device capability (fill the Capability value)
            DD_BYMAC = 3, //Search by device mac (fill the sSearchString value)
            DD_BYMODEL = 4, //Search by device model (fill the sSearchString value)
            DD_BYTOPOLOGIC = 5, //Search by device topologic (fill the topo code struct)
            DD_UNKNOWN = 6 //Unknown type
        };

        //Structure for searching device type 
        [StructLayout(LayoutKind.Sequential)]
        public class LOCATEDEVICES
        {
            [MarshalAs(UnmanagedType.LPStr)]
            public string sPathFileResult; //File path of the search results (give a path if you want to write a file)
            public _DeviceDescriptorType nTypeLocate; //Type of device descriptor (see the enumeration types)
            public McastDevType DeviceType; //Device search field (to search by device type)
            public CapabilityType Capability; //Capability search field (to search by capability)
            [MarshalAs(UnmanagedType.LPStr)]
            public string sSearchString; //Text search field (to search by mac or model)
            public int nTimeoutResponse; //Timeout for flood of locate descriptor response 
            /// <summary>
            /// Embedded as a nested sequential structure with five string pointers.
            /// </summary>
            public TOPOLOGICODE topoCode;
        }

        public enum StdIntMessageTypes
        {
            STDINT_MESSAGE_RESPONSE = 1,
            STDINT_MESSAGE_NOTIFY = 2
        }

        /// <summary>
        /// Each value is a bit index in the 256-bit capability set of a descriptor. Numbers must
        /// not be reused or shifted. UNKNOWN_CAP follows 97, so it is 98.
        /// </summary>
        public enum CapabilityType
        {
            [Description("CALL_RX_AUDIO")]
            CALL_RX_AUDIO = 0,
            [Description("CALL_RX_VIDEO")]
            CALL_RX_VIDEO = 1,
            [Description("CALL_TX_AUDIO")]
            CALL_TX_AUDIO = 2,
            [Description("CALL_TX_VIDEO")]
            CALL_TX_VIDEO = 3,
            [Description("TVCC_RX")]
            TVCC_RX = 4,
            [Description("TVCC_TX")]
            TVCC_TX = 5,
            [Description("ALARM_TX")]
            ALARM_TX = 6,
            [Description("ALARM_RX")]
            ALARM_RX = 7,
            [Description("PANIC_TX")]
            PANIC_TX = 8,
            [Description("PANIC_RX")]
            PANIC_RX = 9,
            [Description("ROOM_MONITOR_TX")]
            ROOM_MONITOR_TX = 10,
            [Description("ROOM_MONITOR_RX")]
            ROOM_MONITOR_RX = 11,
            [Description("DOOR_GATE_SERVER")]
            DOOR_GATE_SERVER = 12,
            [Description("DOOR_GATE_CLIENT")]
            DOOR_GATE_CLIENT = 13,
            [Description("DIAGNOSTIC_SERVER")]
            DIAGNOSTIC_SERVER = 14,
            [Description("DIAGNOSTIC_CLIENT")]
            DIAGNOSTIC_CLIENT = 15,
            [Description("OUTPUT_ONBOARD")]
            OUTPUT_ONBOARD = 16,
            [Description("INPUT_ONBOARD")]
            INPUT_ONBOARD = 17,
            [Description("RTSP_CLIENT")]
            RTSP_CLIENT = 18,
            [Description("RTSP_SERVER")]
            RTSP_SERVER = 19,
            [Description("TXT_MESSAGE_RX")]
            TXT_MESSAGE_RX = 20,
            [Description("TXT_MESSAGE_TX")]
            TXT_MESSAGE_TX = 21,
            [Description("CHAT_ENABLED")]
            CHAT_ENABLED = 22,
            [Description("TCP_SERVER")]
            TCP_SERVER = 23,
            [Description("IPS_TCP")]
            IPS_TCP = 24,
            [Description("IPS_REMOTE_LOG")]
            IPS_REMOTE_LOG = 25,
            [Description("MAIL_SENDER")]
            MAIL_SENDER = 26,
            [Description("UPN_CONNECTION")]
            UPN_CONNECTION = 27,
            [Description("TECNICAL_CONNECTION_ALLOWED")]
            TECNICAL_CONNECTION_ALLOWED = 28,
            [Description("BELBEDEX_SERVER_REGISTRATION")]
            BELBEDEX_SERVER_REGISTRATION = 29,
            [Description("BELBEDEX_SERVER_CONNECTION")]
            BELBEDEX_SERVER_CONNECTION = 30,
            [Description("CONFIG_SOURCE")]
            CONFIG_SOURCE = 31,
            [Description("FW_UPGRADEABLE")]
            FW_UPGRADEABLE = 32,
            [Description("CONFIG_RECEIVER")]
            CONFIG_RECEIVER = 33,
            [Description("CONFIG_AUTO_UPDATE")]
            CONFIG_AUTO_UPDATE = 34,
            [Description("BINDING_MODE")]
            BINDING_MODE = 35,
            [Description("ALARM_SIREN")]
            ALARM_SIREN = 36,
            [Description("ALARM_INPUT")]
            ALARM_INPUT = 37,
            [Description("VIDEO_DOORPHONE_SERVICE")]
            VIDEO_DOORPHONE_SERVICE = 38,
            [Description("SPECIALDECODER_SERVICE")]
            SPECIALDECODER_SERVICE = 39,
            [Description("ACCESS_PROFILE_SERVER")]
            ACCESS_PROFILE_SERVER = 40,
            [Description("TRAME_SERVER")]
            TRAME_SERVER = 41,
            [Description("KEYREADER_SERVICE")]
            KEYREADER_SERVICE = 42,
            [Description("DATETIMESYNC_SERVICE")]
            DATETIMESYNC_SERVICE = 43,
            [Description("AUTO_CONFIGURATOR")]
            AUTO_CONFIGURATOR = 44,
            [Description("NETWORK_CONFIG_SERVICE")]
            NETWORK_CONFIG_SERVICE = 45,
            [Description("NORVIDOR_CONFIGURATION")]
            NORVIDOR_CONFIGURATION = 46,
            [Description("NORVIDOR_TOPOLOGY_SOURCE")]
            NORVIDOR_TOPOLOGY_SOURCE = 47,
            [Description("NORVIDOR_TOPOLOGY_TARGET")]
            NORVIDOR_TOPOLOGY_TARGET = 48,    
            [Description("SWB_INTERCEPTING")]
            SWB_INTERCEPTING = 49,
            [Description("SWB_NOT_CALLABLE")]
            SWB_NOT_CALLABLE = 50,
            [Description("SWB_RESERVED")]
            SWB_RESERVED = 51,
            [Description("ALARM_SENDER")]
            ALARM_SENDER = 52,
            [Description("ALARM_VIEWER")]
            ALARM_VIEWER = 53,
            [Description("ALARM_VIEWER_LOCAL")]
            ALARM_VIEWER_LOCAL = 54,
            [Description("ALARM_VIEWER_COMPETENCE")]
            ALARM_VIEWER_COMPETENCE = 55,
            [Description("DATETIMESYNC_SERVICE_SOURCE")]
            DATETIMESYNC_SERVICE_SOURCE = 56,
            [Description("DEVICE_LOCKED")]
            DEVICE_LOCKED = 57,
            [Description("DEVICES_POLLER")]
            DEVICES_POLLER = 58,
            [Description("DEVICES_REPRESENTATIVE")]
            DEVICES_REPRESENTATIVE = 59,
            [Description("DATETIMESYNC_SERVICE_PRIORITY_SOURCE")]
            DATETIMESYNC_SERVICE_PRIORITY_SOURCE = 60,
            [Description("NORVIDOR_SERVER")]
            NORVIDOR_SERVER = 61,            
            [Description("INTRODUCER")]
            INTRODUCER = 62,
            [Description("SYSTEM_LOGGER")]
            SYSTEM_LOGGER = 63,
            [Description("SYSTEM_LOG_REPLICATOR")]
            SYSTEM_LOG_REPLICATOR = 64,
            [Description("CONFIG_DISTRIBUTION_COORDINATOR")]
            CONFIG_DISTRIBUTION_COORDINATOR = 65,
            [Description("DEVICE_DESCRIPTORS_PROVIDER")]
            DEVICE_DESCRIPTORS_PROVIDER = 66,
            [Description("DEVICES_POLLING_COORDINATOR")]
            DEVICES_POLLING_COORDINATOR = 67,
            [Description("SYSTEM_LOG_LISTENER")]
            SYSTEM_LOG_LISTENER = 68,
            [Description("WORKING_IN_SERVER_MODE")]
            WORKING_IN_SERVER_MODE = 69,
            [Description("AUTOTEST_FAILURE")]
            AUTOTEST_FAILURE = 70,
            [Description("IPASSAN_MANAGER_SERVICE")]
            IPASSAN_MANAGER_SERVICE = 71,
            [Description("UPS")]
            UPS = 72,
            [Description("OUTPUT_STATUS_VIEWER")]
            OUTPUT_STATUS_VIEWER = 73,            
            [Description("BACKUP_RESTORE_SERVER")]
            BACKUP_RESTORE_SERVER = 74,
            [Description("BACKUP_RESTORE_CLIENT")]
            BACKUP_RESTORE_CLIENT = 75,
            [Description("FIRMWARE_UPGRADE_SERVER")]
            FIRMWARE_UPGRADE_SERVER = 76,
            [Description("FIRMWARE_UPGRADE_CLIENT")]
            FIRMWARE_UPGRADE_CLIENT = 77,
            [Description("DATETIMESYNC_SERVICE_VALID_TIME")]
            DATETIMESYNC_SERVICE_VALID_TIME = 78,
            [Description("FIRMWARE_UPGRADE_DIRECTOR")]
            FIRMWARE_UPGRADE_DIRECTOR = 79,
            [Description("FIRMWARE_UPGRADE_RUNNING")]
            FIRMWARE_UPGRADE_RUNNING = 80,
            [Description("CALL_ME_GATEWAY")]
            CALL_ME_GATEWAY = 81,
            [Description("NORVIDOR_CONFIG_MENU_ACCESSIBLE")]
            NORVIDOR_CONFIG_MENU_ACCESSIBLE = 82,
            [Description("DISTRIBUTED_STORAGE")]
            DISTRIBUTED_STORAGE = 83,
            [Description("DATETIMESYNC_SERVICE_FROM_INTERNET")]
            DATETIMESYNC_SERVICE_FROM_INTERNET = 84,
            [Description("ACTIVATION_ACTUATOR")]
            ACTIVATION_ACTUATOR = 85,
            [Description("CALL_ME_GATEWAY_AVATAR_PRI_0")]
            CALL_ME_GATEWAY_AVATAR_PRI_0 = 86,
            [Description("CALL_ME_GATEWAY_AVATAR_PRI_1")]
            CALL_ME_GATEWAY_AVATAR_PRI_1 = 87,
            [Description("CALL_ME_GATEWAY_AVATAR_PRI_2")]
            CALL_ME_GATEWAY_AVATAR_PRI_2 = 88,
            [Description("CALL_ME_GATEWAY_AVATAR_PRI_3")]
            CALL_ME_GATEWAY_AVATAR_PRI_3 = 89,
            [Description("REMOTE_SERVICE_CONTROLLER")]
            REMOTE_SERVICE_CONTROLLER = 90,
            [Description("REMOTE_COMMANDS")]
            REMOTE_COMMANDS = 91,
            [Description("REMOTE_ACCESS_SERVICE")]
            REMOTE_ACCESS_SERVICE = 92,
            [Description("STANDALONE_DEVICE_SERVICE")]
            STANDALONE_DEVICE_SERVICE = 93,
            [Description("INPUT_OUTPUT_SERVICE")]
            INPUT_OUTPUT_SERVICE = 94,
            [Description("FULL_UPTK_LIFT_INTERFACE_SERVICE")]
            FULL_UPTK_LIFT_INTERFACE_SERVICE = 95,
            [Description("ALARM_VIEWER_LEADER")]
            ALARM_VIEWER_LEADER = 96,
            [Description("HISTORY_SERVICE")]
            HISTORY_SERVICE = 97,
            [Description("UNKNOWN_CAP")]
            UNKNOWN_CAP
            
        };

        /// <summary>
        /// Sequential values starting at VDP = 0 are exchanged as integers with the native side and
        /// in descriptors. New types must go before UNKNOWN_DEV_TYPE only if the native numbering
        /// does the same.
        /// </summary>
        public enum McastDevType
        {
            [Description("VDP")]
            VDP,
            [Description("CM")]
            CM,
            [Description("SWB")]
            SWB,
            [Description("PBX")]
            PBX,
            [Description("ALARM_SENSOR")]
            ALARM_SENSOR,
            [Description("TEST_CHAT")]
            TEST_CHAT,
            [Description("WEBSERVER_INTR500")]
            WEBSERVER_INTR500,
            [Description("CONFIGURATOR")]
            CONFIGURATOR,
            [Description("UPGRADE_SERVER")]
            UPGRADE_SERVER,
            [Description("ALL_DEVICES")]
            ALL_DEVICES,
            [Description("SPECIAL_DECODER")]
            SPECIAL_DECODER,
            [Description("LIFT_INTERFACE")]          //This dev type responds with these capabilities #include TVCC_TX,#include TVCC_RX,#include CALL_RX_VIDEO,#include CALL_TX_VIDEO,#include ROOM_MONITOR_RX,#include ROOM_MONITOR_TX,#include CALL_RX_AUDIO,#include CALL_TX_AUDIO,#include ALARM_TX,#include ALARM_RX,#include PANIC_TX,#include PANIC_RX
            LIFT_INTERFACE,                          //Or These capabilities #include ROOM_MONITOR_RX,#include ROOM_MONITOR_TX,#include CALL_RX_AUDIO,#include CALL_TX_AUDIO,#include ALARM_TX,#include ALARM_RX,#include PANIC_TX,#include PANIC_RX
            [Description("LIFT_INTERFACE_CONTROLLER")]
            LIFT_INTERFACE_CONTROLLER,               //This dev type responds with this capabilities #include DOOR_GATE_SERVER,#include LIFT_INTERFACE_CONTROLLER
            [Description("ALARM_SERVER")]
            ALARM_SERVER,
            [Description("CALL_FORWARDER")]
            CALL_FORWARDER,
            [Description("PACM")]
            PACM,
            [Description("ADP")]
            ADP,
            [Description("KEYREADER")]
            KEYREADER,
            [Description("MIXED_DEVICE")]
            MIXED_DEVICE,
            [Description("PEIP")]
            PEIP,
            [Description("DIAGNOSTIC_TOOL")]
            DIAGNOSTIC_TOOL,
            [Description("CLOCK")]
            CLOCK,
            [Description("GATEWAY")]
            GATEWAY,
            [Description("SERVER")]
            SERVER,
            [Description("IPERTALK")]
            IPERTALK,
            [Description("IPASSAN")]
            IPASSAN,
            [Description("MCS")]
            MCS,
            [Description("NORVIDOR_INSTALLER_TOOL")]
            NORVIDOR_INSTALLER_TOOL,
            [Description("UNKNOWN_DEV_TYPE")]
            UNKNOWN_DEV_TYPE,
            // Names used by callers written for other versions of this list; the native side
            // numbers them after UNKNOWN_DEV_TYPE.
            [Description("TALKER")]
            TALKER,
            [Description("DEVTYPE_CONCENTRATOR4")]
            DEVTYPE_CONCENTRATOR4,
            [Description("DEVTYPE_CONCENTRATOR16")]
            DEVTYPE_CONCENTRATOR16,
            [Description("UPGRADER_TCP_TRANSFER")]
            UPGRADER_TCP_TRANSFER,
            [Description("UPGRADER_SERVER")]
            UPGRADER_SERVER,
            [Description("UNKNOWN")]
            UNKNOWN
        };

        /// <summary>
        /// Capability bits the managers read on descriptors and set on the local device, by the
        /// names they use; where the list above has the same bit, they point at it.
        /// </summary>
        public enum _DeviceCapabilities
        {
            CONFIGURATION_DISTRIBUTION = CapabilityType.CONFIG_SOURCE,
            CONFIGURATION_RECEIVER = CapabilityType.CONFIG_RECEIVER,
            AUTO_CONFIGURATOR = CapabilityType.AUTO_CONFIGURATOR,
            CONFIGURATION_LOCK = CapabilityType.NORVIDOR_CONFIGURATION,
            SECURITY_LOCKED = CapabilityType.DEVICE_LOCKED,
            CAN_BE_DETECTED = 100,
            AUTO_PROVISIONING = 101
        }

        /// <summary>
        /// Local capabilities of a master installer tool.
        /// </summary>
        public enum LocalCaps
        {
            CAP_IS_MASTER = 102,
            CAP_SUPPORTS_SERVER = 103,
            CAP_SUPPORTS_MASTER_BACKUP = 104,
            CAP_SUPPORT_ANALYZER = 105
        }

        /// <summary>
        /// Extended capabilities that ask the devices for a reset.
        /// </summary>
        public enum EXTCAP
        {
            EXTCAP_RST_ALL = 106,
            EXTCAP_CONFIG_CLEAR = 107,
            EXTCAP_FACT_RESET = 108
        }

        /// <summary>
        /// Response text of the configuration, date-time, security and backup-restore interfaces.
        /// </summary>
        public const string RESPONSE_OK = "RESPONSE_OK";

        /// <summary>
        /// Ordinal values start at Windows = 0.
        /// </summary>
        public enum OSvType
        {
            Windows,
            Android,
            Linux,
            UNKNOWN_OS
        }

        //Delegates that define "calback"

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void pfnCALLBACK(string mac, string data, int size);

        /* Method definition for standard interface function
        * 1st parameter - Message Type (integer value):
        *       0 = Command Message
        *       1 = Response Message
        *       2 = Notify Message
        * 2nd parameter - Message ID (integer value):
        *       999 = Message onuRemoteStatus  ( status_regN: 0=disabled, 1=enabled, 2=locked )
        *          sMessagePar contains register number (string value)
        *          sResponseOrNotification contais registry status in 2nd register: 0,1,2
        *       998 = Message onuRemoteLog    (new remote log concept)
        *          sMessagePar contains LogStatus (enabled ON/OFF)
        *          sResponse contains remote address for remote log 
        *       997 = Message onuRemoteSpecialDecoder ()
        *          sMessagePar contains 
        *          sResponse contains 
        *       0 = Message used for a full parameters request or response (in personalized mode)
        *          sComponent, sCommand, sSubCommand, sMessagePar are set
        *          In response the sResponseOrNotification string value is present
        *       Other value = specific internal message (the parameters are set by specific IPS SW)
        * 3rd parameter - MCU Component (string can be NULL)
        * 4th parameter - MCU Command (string can be NULL)
        * 5th parameter - MCU Sub Command (string can be NULL)
        * 6th parameter - Message Parameters (string can be NULL)
        * 7th parameter - Message Data (void* can be NULL)
        * 8th parameter - Length of the Message Data (integer value)
        * 9th parameter - Response To Ping trx registers (r54-54-r56-r57-r58-r59-r99-r94) (string value)
        * 10th parameter - 
        */

        // ***    Method definitions for Wrapper_uptk_extension.dll methods   ***

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void pfnStdIntReceiveData(
            int nMessageType,
            int nIdMesasage,
            [param: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "FensaRa.Uptk.UTF8StringMarshaler")]
            string sComponent,
            [param: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "FensaRa.Uptk.UTF8StringMarshaler")]
            string sCommand,
            [param: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "FensaRa.Uptk.UTF8StringMarshaler")]
            string sSubCommand,
            [param: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "FensaRa.Uptk.UTF8StringMarshaler")]
            string sParams,
            [param: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "FensaRa.Uptk.UTF8StringMarshaler")]
            string sData,
            int nLenData,
            [param: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "FensaRa.Uptk.UTF8StringMarshaler")]
            string sEvtResponse,
            [param: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "FensaRa.Uptk.UTF8StringMarshaler")]
            string sResponse,
            [param: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "FensaRa.Uptk.UTF8StringMarshaler")]
            string sRegister0,
            [param: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "FensaRa.Uptk.UTF8StringMarshaler")]
            string sRegister1);

        /// <summary>
        /// The interface to start to use the standard interface      
        /// </summary>
        /// <param name="pCallBack">Delegate for STD INT notification</param>
        /// <returns>0 if no error occurs, -1 otherwise </returns>
        [DllImport(libRSPlay, CallingConvention = CallingConvention.Cdecl)]
        public static extern int InitStandardInterface(
            pfnStdIntReceiveData pCallBack);

        /// <summary>
        /// The interface to close the standard interface       
        /// </summary>
        [DllImport(libRSPlay, CallingConvention = CallingConvention.Cdecl)]
        public static extern void CloseStandardInterface(
            pfnStdIntReceiveData pCallBack);

        /// <summary>
        /// To active remote log function
        /// </summary>
        /// <param name="iProcAddress">A valid delegate that manages the callback incoming remote log</param>
        /// <param name="localMac">mac desired for the local source</param>
        /// <param name="remoteMac">mac of the remote device to be logged</param>
        /// <returns>0 if no error occurs, -1 otherwise </returns>
        [DllImport(libRSPlay, CallingConvention = CallingConvention.Cdecl)]
        public static extern int InitRemoteLog(pfnCALLBACK iProcAddress, [In][MarshalAs(UnmanagedType.LPStr)] string localMac, [In][MarshalAs(UnmanagedType.LPStr)] string remoteMac);

        /// <summary>
        /// Check the level of remote device for log service
        /// </summary>
        /// <param name="remoteMac">Remote destination mac</param>
        /// <param name="nType">0 = local service(internal), 1 = remote service(uptk)</param>
        /// <param name="nOptions">Options for log format</param>
        /// <param name="path">If different from empty string set this path for log file</param>
        /// <returns>If ok return 0, otherwise: 
        /// -1 remote device not yet known;
        /// -2 unknown error
        /// </returns>
        [DllImport(libRSPlay, CallingConvention = CallingConvention.Cdecl)]
        public static extern int SetTargetOptions([In][MarshalAs(UnmanagedType.LPStr)] string remoteMac, int nType, int nOptions, [In][MarshalAs(UnmanagedType.LPStr)] string path);

        /// <summary>
        /// Check the level of local device for log service
        /// </summary>
        /// <param name="path">If different from empty string set this path for log file</param>
        /// <returns>0 if is tutto ok</returns>
        [DllImport(libRSPlay, CallingConvention = CallingConvention.Cdecl)]
        public static extern int SetLocalOptions(bool bConsolle, bool bFastFile, [In][MarshalAs(UnmanagedType.LPStr)] string path);

        /// <summary>
        /// Enable the remote uptk log localTrace service
        /// </summary>
        /// <param name="remoteMac">Remote destination</param>
        /// <param name="sPrefix">Prefix for custom log</param>
        /// <param name="level">Trace Level</param>
        /// <param name="target">Destination of log local remote</param>
        /// <returns></returns>
        [DllImport(libRSPlay, CallingConvention = CallingConvention.Cdecl)]
        public static extern int EnableRemoteLog([In][MarshalAs(UnmanagedType.LPStr)] string remoteMac,
            [In][MarshalAs(UnmanagedType.LPStr)] string sPrefix, TraceLevel_ level, LogTarget_ target);

        /// <summary>
        /// To deactive remote log function
        /// </summary>
        /// <param name="remoteMac">Remote destination mac</param>
        [DllImport(libRSPlay, CallingConvention = CallingConvention.Cdecl)]
        public static extern void CloseRemoteLog([In][MarshalAs(UnmanagedType.LPStr)] string remoteMac);

        /// <summary>
        /// UPN to connect UPN devices to an external server, via ngrok client
        /// </summary>
        /// <param name="localMac">mac desired for the local source</param>
        /// <param name="proxyIP">Ip address of the server for UPN connection</param>
        /// <param name="installerPassword">Installer password (SHA1 format)</param>
        /// <param name="systemID">system ID</param>
        /// <returns>if <> 0 error occurred</returns>
        [DllImport(libRSPlay, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ConnectToRemoteSystem([In][MarshalAs(UnmanagedType.LPStr)] string localMac, [In][MarshalAs(UnmanagedType.LPStr)] string proxyIP, [In][MarshalAs(UnmanagedType.LPStr)] string installerPassword, long systemID);

        /// <summary>
        /// Start the server discovery, the Windows PC will act as a server and waits for the TPC
        /// </summary>
        /// <param name="mac">Our own device mac, it shoud be a Windows pc name</param>
        /// <returns>if <> 0 error occurred</returns>
        [DllImport(libRSPlay, CallingConvention = CallingConvention.Cdecl)]
        public static extern int StartServerDiscovery([In][MarshalAs(UnmanagedType.LPStr)] string mac);

        /// <summary>
        /// Should not be used, this method is deprecated and no more used. To stop the UPTK please use ShutdownUPTK.
        /// </summary>
        /// <param name="keys_path">The path where find the key data file, including client keys created from PC Connect. If it is NULL we assume it is the same path of method para</param>
        /// <param name="uptk_path">Uptk path to folder where are saved conf maps and keys</param>
        /// <param name="last_mac">It should be the last mac used in the offline mode, if it is NULL we will search this infomation on the conf maps in the input path</param>
        /// <param name="online_keys_path">The path where server temporaly saves the client keys.If it is NULL we will not save temporally the new keys in this mode</param>
        /// <returns>if <> 0 error occurred</returns>
        [DllImport(libRSPlay, CallingConvention = CallingConvention.Cdecl)]
        public static extern int StartOfflineMode([In][MarshalAs(UnmanagedType.LPStr)] string keys_path, [In][MarshalAs(UnmanagedType.LPStr)] string uptk_path, [In][MarshalAs(UnmanagedType.LPStr)] string last_mac, [In][MarshalAs(UnmanagedType.LPStr)] string online_keys_path);

        /// <summary>
        /// Shutdown the UPTK system
        /// </summary>
        /// <returns>if != 0 error occurred</returns>
        [DllImport(libRSPlay, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ShutdownUPTK();    

        /// <summary>
        /// Create the initial conf files from scratch directly on a temporary device, a TPC, using a provisioning mac address, we also create a default conf, key, site, site-block just valid for this provisioning address
        /// </summary>
        /// <param name="uptk_path">Uptk path to folder where are saved conf maps and keys</param>
        /// <param name="ip_addr">The provisioning ip address, this mac address should be unique on the pc to avoid collisions. Use the Norvidor tool to obtain a valid IP addr</param>
        /// <param name="mac">The provisioning mac address, this mac address should be unique on the pc to avoid collisions. Use the Norvidor tool to obtain a valid mac addr</param>
        /// <param name="name">The name of the device</param>
        /// <param name="description">The description of the device</param>
        /// <param name="version">The version of the device</param>
        /// <param name="myDeviceType">The device type of the device</param>
        /// <returns>if <> 0 error occurred</returns>
        [DllImport(libRSPlay, CallingConvention = CallingConvention.Cdecl)]
        public static extern int StartProvisioning([In][MarshalAs(UnmanagedType.LPStr)] string uptk_path, [In][MarshalAs(UnmanagedType.LPStr)] string ip_addr, [In][MarshalAs(UnmanagedType.LPStr)] string mac, [In][MarshalAs(UnmanagedType.LPStr)] string name, [In][MarshalAs(UnmanagedType.LPStr)] string description, [In][MarshalAs(UnmanagedType.LPStr)] string version, McastDevType myDeviceType);

        /// <summary>
        /// Initialize the uptk, the process automatically scan in search for all "available" devices and calls the C# device discovered event that will be alerted for each "live" device in sequence. 
        ///Useful to obtain on the fly updates from devices already in search for configuration or when added new device on the fly after we call this method.
        /// The event is DescriptorReceived, like in the sample code used to find a single device on the lan network.
        /// </summary>
        /// <param name="timeout">Timeout time for the scan in milliseconds, it should be> 60000</param>
        /// <param name="localMac">The provisioning mac address, this mac address should be unique on the pc to avoid collisions. Use the Norvidor tool to obtain a valid mac addr</param>
        /// <returns>If false error occurred</returns>
        [DllImport(libRSPlay, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool ScanForDevices(int timeout, [In][MarshalAs(UnmanagedType.LPStr)] string localMac);        

        /// <summary>
        /// Send an empty conf with an old timestamp.
        /// </summary>
        /// <param name="localMac">The provisioning mac address, this mac address should be unique on the pc to avoid collisions. Use the Norvidor tool to obtain a valid mac addr</param>
        /// <returns>If false error occurred</returns>
        [DllImport(libRSPlay, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SendMcastConfDelete([In][MarshalAs(UnmanagedType.LPStr)] string localMac);

        /// <summary>
        /// Start a multicast search process. Will call the event DescriptorReceived for each devices discovered. 
        /// Suggestion: devices in discovery update every minute their descriptor, to view a continuous change in the GUI should wait at least 1 minute before a second search.
        /// </summary>
        /// <param name="freq">Frequency of the searches</param>
        /// <param name="multi">Multiple of the introduce me messages</param>
        /// <param name="responserequested">BIT(!responserequested) (We will ignore the "needed message from other devices", and sure that all our descriptor will be send, no matter about old message already send. )</param>
        /// <param name="localMac">The provisioning mac address, this mac address should be unique on the pc to avoid collisions. Use the Norvidor tool to obtain a valid mac addr</param>
        /// <returns>If false error occurred</returns>
        [DllImport(libRSPlay, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool MulticastScan(int freq, int multi, int responserequested, [In][MarshalAs(UnmanagedType.LPStr)] string localMac);

        /// <summary>
        /// Send our conf and keys to devices, ONLY from a temporary device, a TPC.
        /// </summary>
        /// <param name="freq">Frequency of the searches</param>
        /// <param name="multi">Multiple of the introduce me messages</param>
        /// <param name="responserequested">BIT(!responserequested) (We will ignore the "needed message from other devices", and sure that all our descriptor will be send, no matter about old message already send. )</param>
        /// <param name="localMac">The provisioning mac address, this mac address should be unique on the pc to avoid collisions. Use the Norvidor tool to obtain a valid mac addr</param>
        /// <param name="randomRangeIntroduceMs">Max value of the random delay(0-USHRT_MAX ms)</param>
        /// <param name="timeIntroduceMeDelayed">Time gap for incoming introduce me messages received by other devices (0-USHRT_MAX ms)</param>
        /// <param name="minIntervalTimeForMpasAutostore">Interval time to fill the MPAS (in seconds) (0-USHRT_MAX s)</param>
        /// <param name="minIntervalForIntroduceMe">Interval time to send introduce me (in seconds) (0-USHRT_MAX s)</param>
        /// <param name="numOfIntroduceMeRecalls">Introduce me recall to increase reliability (0-UCHAR_MAX times)</param>
        /// <param name="maxCountForReply">Introduce me send will be stopped after this count (0-UCHAR_MAX times)</param>
        /// <param name="startupIntroduceMeNum">Number of messages to send on startup</param>
        /// <param name="startupIntroduceMeIntervalTime">Interval between messages on startup</param>
        /// <returns>If false error occurred</returns>
        [DllImport(libRSPlay, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SendProvisioningConfig(int freq, int multi, int responserequested, [In][MarshalAs(UnmanagedType.LPStr)] string localMac, int randomRangeIntroduceMs,
                                                int timeIntroduceMeDelayed, int minIntervalTimeForMpasAutostore, int minIntervalForIntroduceMe, int numOfIntroduceMeRecalls,
                                                int maxCountForReply, int startupIntroduceMeNum, int startupIntroduceMeIntervalTime);

        /// <summary>
        /// Send information about introduction device to other devices in the LAN
        /// </summary>
        /// <param name="freq">Frequency of the search</param>
        /// <param name="multi">Multiple of the frequency</param>
        /// <param name="responserequested">Currently not used</param>
        /// <param name="randomRangeIntroduceMs">Currently not used</param>
        /// <param name="timeIntroduceMeDelayed">Currently not used</param>
        /// <param name="minIntervalTimeForMpasAutostore">Currently not used</param>
        /// <param name="minIntervalForIntroduceMe">Currently not used</param>
        /// <param name="numOfIntroduceMeRecalls">Currently not used</param>
        /// <param name="maxCountForReply">Currently not used</param>
        /// <param name="startupIntroduceMeNum">Than number of retries will be reset after this count</param>
        /// <param name="startupIntroduceMeIntervalTime">Currently not used</param>
        /// <returns>If false error occurred</returns>
        [DllImport(libRSPlay, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool GetCompleteProvisioningConfig(ref int freq, ref int multi, ref int randomRangeIntroduceMs,
                                                ref int timeIntroduceMeDelayed, ref int minIntervalTimeForMpasAutostore, ref int minIntervalForIntroduceMe,
                                                ref int numOfIntroduceMeRecalls, ref int maxCountForReply, ref int startupIntroduceMeNum,
                                                ref int startupIntroduceMeIntervalTime);

        /// <summary>
        /// Set the conf from an XML path.
        /// </summary>
        /// <param name="path">XML file path</param>
        /// <param name="password">XML password or NULL</param>
        /// <param name="bypass_timestamp_check">If true, ignore the timestamps in xml conf(Do not compare with the conf used on the local lan)</param>
        /// <returns>If = 0 all OK, Error values:
        ///-1 dir configuration does not exists;
        ///-2 conf is older;
        ///-3 unknown conf version;
        ///-4 subnet is busy!
        /// </returns>
        [DllImport(libRSPlay, CallingConvention = CallingConvention.Cdecl)]
        public static extern int SetConfDataFromFile([In][MarshalAs(UnmanagedType.LPStr)] string path, [In][MarshalAs(UnmanagedType.LPStr)] string password, bool bypass_timestamp_check);

        /// <summary>
        /// Set the conf and key folder and path.
        /// </summary>
        /// <param name="path">UPTK path of conf maps and keys directory</param>
        /// <param name="localMAC">my local PC mac</param>
        /// <param name="previousMAC">empty ["-"]</param>
        [DllImport(libRSPlay, CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetSecurityDataPath([In][MarshalAs(UnmanagedType.LPStr)] string path, [In][MarshalAs(UnmanagedType.LPStr)] string localMAC, [In][MarshalAs(UnmanagedType.LPStr)] string previousMAC);

        /// <summary>
        /// Set the path where UPTK will find conf maps and keys. Is used in production TPC and ComTool
        /// </summary>
        /// <param name="path">UPTK path of conf maps and keys directory</param>
        /// <param name="localMAC">my local PC mac</param>
        /// <returns>0 if everything OK, other values : -1 Path to config file not exist;-2 TS error file is older;-3 Config file not loaded</returns>
        [DllImport(libRSPlay, CallingConvention = CallingConvention.Cdecl)]
        public static extern int SetConfDataPathAndInterface([In][MarshalAs(UnmanagedType.LPStr)] string path, [In][MarshalAs(UnmanagedType.LPStr)] string localMAC);

        /// <summary>
        /// Set a simple string in json format for the search criteria, to execute a targeted search for devices with specific capabilities.
        /// </summary>
        /// <param name="locateDev">Search filter format:
        /// {"nTimeoutResponse":"#Milliseconds for timeout search(Do not use a value lower than 5 seconds)",
        ///"nTypeLocate":#LocateDevice format(0="DD_ALL",1="DD_BYTYPE",2="DD_BYCAPABILITY",3="DD_BYMAC",4="DD_BYMODEL",5="DD_BYTOPOLOGIC",6="DD_UNKNOWN"),
        ///"sSearchString":"#Search string(Used in DD_BYMAC and DD_BYMODEL search format)",
        ///"DeviceType":#DEVICE_TYPE enum,
        ///"Capability":#CAPABILITY enum,
        ///"sPathFileResult":"#File path search results(give a path if you want to write a file)", 
        ///"topoCode":{"m_sbuilding":"#Building string(Needs nTypeLocate == DD_BYTOPOLOGIC)",
        ///"m_sBlock":"#Block string(Needs nTypeLocate == DD_BYTOPOLOGIC)",
        ///"m_sStair":"#Stair string(Needs nTypeLocate == DD_BYTOPOLOGIC)",
        ///"m_sFloor":"#Floor string(Needs nTypeLocate == DD_BYTOPOLOGIC)", 
        ///"m_sApt":"#Apt string(Needs nTypeLocate == DD_BYTOPOLOGIC)"}}
        /// </param>
        /// <param name="localMac">The provisioning mac address, this mac address should be unique on the pc to avoid collisions. Use the Norvidor tool to obtain a valid mac addr</param>
        /// <returns>Return if detector found at least one device, -1 no device was found</returns>
        [DllImport(libRSPlay, CallingConvention = CallingConvention.Cdecl)]
        public static extern int EnumDevices([In][MarshalAs(UnmanagedType.LPStruct)] LOCATEDEVICES locateDev, [In][MarshalAs(UnmanagedType.LPStr)] string localMac);

        /// <summary>
        /// Set a simple string in json format for the search criteria, to execute a targeted search for devices with specific capabilities.
        /// </summary>
        /// <param name="locateDev">Search filter format:
        /// {"nTimeoutResponse":"#Milliseconds for timeout search(Do not use a value lower than 5 seconds)",
        ///"nTypeLocate":#LocateDevice format(0="DD_ALL",1="DD_BYTYPE",2="DD_BYCAPABILITY",3="DD_BYMAC",4="DD_BYMODEL",5="DD_BYTOPOLOGIC",6="DD_UNKNOWN"),
        ///"sSearchString":"#Search string(Used in DD_BYMAC and DD_BYMODEL search format)",
        ///"DeviceType":#DEVICE_TYPE enum,
        ///"Capability":#CAPABILITY enum,
        ///"sPathFileResult":"#File path search results(give a path if you want to write a file)", 
        ///"topoCode":{"m_sbuilding":"#Building string(Needs nTypeLocate == DD_BYTOPOLOGIC)",
        ///"m_sBlock":"#Block string(Needs nTypeLocate == DD_BYTOPOLOGIC)",
        ///"m_sStair":"#Stair string(Needs nTypeLocate == DD_BYTOPOLOGIC)",
        ///"m_sFloor":"#Floor string(Needs nTypeLocate == DD_BYTOPOLOGIC)", 
        ///"m_sApt":"#Apt string(Needs nTypeLocate == DD_BYTOPOLOGIC)"}}
        /// </param>
        /// <param name="Buffer">Buffer in json format for devices found</param>
        /// <param name="localMac">The provisioning mac address, this mac address should be unique on the pc to avoid collisions. Use the Norvidor tool to obtain a valid mac addr</param>
        /// <returns>Return if detector found at least one device, -1 no device was found</returns>
        [DllImport(libRSPlay, CallingConvention = CallingConvention.Cdecl)]
        public static extern int EnumDevicesOnBuffer([In][MarshalAs(UnmanagedType.LPStruct)] LOCATEDEVICES locateDev,
                                    [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "FensaRa.Uptk.UTF8StringMarshaler")] out string Buffer,
                                    [In][MarshalAs(UnmanagedType.LPStr)] string localMac);

        /// <summary>
        /// local device descriptor on a json string
        /// </summary>
        /// <param name="Buffer">(out->out) Buffer json to fill</param>
        /// <param name="localMac">The provisioning mac address, this mac address should be unique on the pc to avoid collisions. Use the Norvidor tool to obtain a valid mac addr</param>
        /// <returns></returns>
        [DllImport(libRSPlay, CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetLocalDeviceDescriptorOnBuffer([MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "FensaRa.Uptk.UTF8StringMarshaler")] out string Buffer, [In][MarshalAs(UnmanagedType.LPStr)] string localMac);

        /// <summary>
        /// Enumerates capabilities of a module (read the closed port on module)
        /// </summary>
        /// <param name="remoteMac"></param>
        /// <param name="nTimeout">Expressed in milliseconds</param>
        /// <param name="pathFile">If not empty will be saved this path for file of cap list</param>
        /// <returns>Return if detector found at least one capabilities (ignoring if device responds off TYPE), -1 no cap was found</returns>
        [DllImport(libRSPlay, CallingConvention = CallingConvention.Cdecl)]
        public static extern int EnumerateTagModule([In][MarshalAs(UnmanagedType.LPStr)] string remoteMac, int nTimeout, [In][MarshalAs(UnmanagedType.LPStr)] string pathFile);

        /// <summary>
        /// Enumerates capabilities of a module (read the closed port on module)
        /// </summary>
        /// <param name="remoteMac">remote devic mac addr</param>
        /// <param name="nTimeout">Expressed in milliseconds</param>
        /// <param name="pathFile">If not empty will be saved this path for file of cap list</param>
        /// <param name="Buffer">Output buffer where will be saved capabilities list in json format</param>
        /// <returns>Return if detector found at least one capabilities (ignoring if device responds off TYPE), -1 no cap was found</returns>
        [DllImport(libRSPlay, CallingConvention = CallingConvention.Cdecl)]
        public static extern int EnumerateTagModuleOnBuffer([In][MarshalAs(UnmanagedType.LPStr)] string remoteMac, int nTimeout, [In][MarshalAs(UnmanagedType.LPStr)] string pathFile,
                                    [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "FensaRa.Uptk.UTF8StringMarshaler")] out string Buffer);

        /// <summary>
        /// Reset all keys and reload temporary device conf
        /// </summary>
        [DllImport(libRSPlay, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ResetAllRemoteKeysAndConf();

        /// <summary>
        /// Reset keys for new connection upon change of dipsw or installer reset
        /// </summary>
        /// <param name="remotemac"></param>
        /// <returns>if != 0, all ok, error otherwise</returns>
        [DllImport(libRSPlay, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ResetSingleRemoteKeysAndConf([In][MarshalAs(UnmanagedType.LPStr)] string remotemac);

        /// <summary>
        /// Erase all conf maps and keys from the local pc, only for Temporaries devices mode.
        /// </summary>
        /// <param name="localmac">The provisioning mac address, this mac address should be unique on the pc to avoid collisions. Use the Norvidor tool to obtain a valid mac addr</param> 
        /// <returns>if != 0, all ok, error otherwise</returns>
        [DllImport(libRSPlay, CallingConvention = CallingConvention.Cdecl)]
        public static extern int EraseAllRemoteDeviceMaps([In][MarshalAs(UnmanagedType.LPStr)] string localmac);

        /// <summary>
        /// For test only, send files maps and keys from local temporary device TPC to some remote dest.
        /// </summary>
        /// <param name="remoteIp">Destination ip</param> 
        /// <param name="remoteMac">Destination maca</param>
        /// <param name="localMac">The provisioning mac address, this mac address should be unique on the pc to avoid collisions. Use the Norvidor tool to obtain a valid mac addr</param>
        /// <returns>if != 0, all ok, error otherwise</returns>
        [DllImport(libRSPlay, CallingConvention = CallingConvention.Cdecl)]
        public static extern int PushMapsToRemote([In][MarshalAs(UnmanagedType.LPStr)] string remoteIp,[In][MarshalAs(UnmanagedType.LPStr)] string remoteMac, [In][MarshalAs(UnmanagedType.LPStr)] string localMac);
        
        /// <summary>
        /// Get configuration timestamp just in case of changes, is the first number used in the configuration file
        /// to compare the config to maps in file.
        /// </summary>
        /// <returns>if != 0, all ok, error otherwise</returns>
        [DllImport(libRSPlay, CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetConfigTimeStamp();

        /// <summary>
        /// Get creation time for configuration timestamp. Is the first number used in the configuration file to compare the config to maps in file.
        /// When in doubts for a new config the TS update
        /// </summary>
        /// <returns>if != 0, all ok, error otherwise</returns>
        [DllImport(libRSPlay, CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetConfigCreationTimeStamp();

        /// <summary>
        /// Get configuration timestamp  if is / when it occurres a new configuration modification. Is the second number used in the configuration file to compare the config version  to maps in file.
        /// </summary>
        /// <returns>if != 0, all ok, error otherwise</returns>
        [DllImport(libRSPlay, CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetLastModConfigTimeStamp();

        /// <summary>
        /// Check if a device is included in the configuration.
        /// </summary>
        /// <param name="devicemac">Remote device mac</param>
        /// <returns>0 if is in, otherwise returns -1</returns>
        [DllImport(libRSPlay, CallingConvention = CallingConvention.Cdecl)]
        public static extern int IsDeviceInConfiguration([In][MarshalAs(UnmanagedType.LPStr)] string devicemac);

        /// <summary>
        /// Set maps file path for a specific mac address. For example to set conf in an unique file format.
        /// </summary>
        /// <param name="path">File path</param>
        /// <param name="localMAC">Mac addr where we save this memory info</param>
        [DllImport(libRSPlay, CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetUPTKMapsFilePath([In][MarshalAs(UnmanagedType.LPStr)] string path, [In][MarshalAs(UnmanagedType.LPStr)] string localMAC);

        /// <summary>
        /// Stop Introduce Me process
        /// </summary>
        [DllImport(libRSPlay, CallingConvention = CallingConvention.Cdecl)]
        public static extern void StopListeningIntroduceMe();

        /// <summary>
        /// Start Introduce Me process
        /// </summary>
        [DllImport(libRSPlay, CallingConvention = CallingConvention.Cdecl)]
        public static extern void StartListeningIntroduceMe();

        /// <summary>
        /// Request to remote searched device to change uptk maps
        /// </summary>
        /// <param name="remoteip">Remote Device IP</param>
        /// <param name="remotemac">Remote Device Mac</param>
        /// <param name="localmac">The provisioning mac address, this mac address should be unique on the pc to avoid collisions. Use the Norvidor tool to obtain a valid mac addr</param>
        /// <returns>Ok bool</returns>
        [DllImport(libRSPlay, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool RequestMapsToRemote([In][MarshalAs(UnmanagedType.LPStr)] string remoteip, [In][MarshalAs(UnmanagedType.LPStr)] string remotemac, [In][MarshalAs(UnmanagedType.LPStr)] string localmac);

        /// <summary>
        /// Check if introduceme manager is running
        /// </summary>
        /// <returns>true if is running</returns>
        [DllImport(libRSPlay, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool IsListeningIntroduceMe();

        /// <summary>
        /// This method requests a json maps for UPTK
        /// </summary>
        /// <param name="localmac">The provisioning mac address, this mac address should be unique on the pc to avoid collisions. Use the Norvidor tool to obtain a valid mac addr</param>
        /// <returns>Ok bool</returns>
        [DllImport(libRSPlay, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool RequestUPTKMapsToServer([In][MarshalAs(UnmanagedType.LPStr)] string localmac);

        /// <summary>
        /// Get the current compiled uptk version
        /// </summary>
        /// <param name="version">Output uptk version</param>
        /// <returns>ok value</returns>
        [DllImport(libRSPlay, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool getUPTKVersion([MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "FensaRa.Uptk.UTF8StringMarshaler")] out string version);

        /// <summary>
        /// Gets the version number of the UPTK Extension DLL.
        /// 
        /// Command used:
        /// echo off
        /// for /F "tokens=3" %%a in ('SubWCRev.exe . ^|find "Revision"') do echo #ifndef SVNREVISION > ver.h & echo   #define SVNREVISION %%a >> ver.h & echo #endif >> ver.h & echo.char Build_Date[]=__DATE__; >> ver.h & echo char Build_Time[]=__TIME__; >>ver.h
        /// </summary>
        /// <param name="version">The version number of the DLL as a string.</param>
        /// <returns>True if the version number was successfully retrieved; otherwise, false.</returns>
        [DllImport(libRSPlay, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool getDLLVersion([MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "FensaRa.Uptk.UTF8StringMarshaler")] out string version);

        /// <summary>
        /// Write to single or multiple TAG(s) (multicast device too, only works with unit/multi matching mac addr)
        /// </summary>
        /// <param name="data">Data in EMC send mode format:
        /// Y aaa PCA command##pmc,data_length:c:data##pbs,data_length:c:data##prs,data_length:c:data[reply] (Data will substituded by data in the function parameter, useful to format the data):
        /// AA = Type of command, see below
        ///- ROBS(0*)or[REQTCM,ROBS] = "Request to Change TAG data"
        ///- NTDR(1*)or[TCM,NTDR] = "Notify To change TAG data"
        ///- REQC(2*)or[REQTCM,REQC] = "Request to Change TAG configuration"
        ///- OK(3*)or[TCM,OK] = "OK, TAG Configuration changed"
        ///- NO(4*)or[TCM,NO] = "NO, TAG configuration not changed"
        ///- RDC(5*)or[RDATA,REQC] = "Request TAG configuration"
        ///- TC(6*)or[RDATA,RC] = "TAG configuration"
        ///- REQC(7*)or[RDATA,ROBS] = "Request TAG data"
        ///- ROBS(8*)or[RDATA,PD] = "TAG data"
        ///- STRT(9*)or[TCM,STRT] = "Start command, used by the TCM to start service, for example Introduce Me"
        ///- STOP(10*)or[TCM,STOP] = "Stop command, used by the TCM to stop service, for example Introduce Me"
        ///</param>
        /// <param name="dataSize">
        /// Size of data array
        ///</param>
        /// <param name="mac">
        /// Specify remote mac for target to read in format xxxxxxxxxxxx. 
        ///Called with NULL, or "" empty string or invalid mac addr will not send the mac addr inside the mac addr field, will use send bmac9 or given address
        ///</param>
        /// <param name="tags">
        /// Selection of TAG(s) to read (eg. tags="pmc"). If selected pass NULL,"*" or empty string it will read all tag.
        ///</param>
        /// <param name="ip">
        /// Specify directly the ip address where to send remote messages, if NULL is specified, or is an empty string or the mac is "ffffffffffff" will send with ssdp.
        ///</param>
        /// <param name="encryption">
        /// True: Set crypto data, False: Plain data
        ///</param>
        /// <param name="localMac">
        /// Remotes["mac_local_addr"]. If NULL or "" empty string the first wan is selected as localmac.
        ///</param>
        /// <param name="compatibility">
        /// True: Read legacy IPC TAG data, False: uptk mode
        ///</param>
        /// <returns></returns>
        [DllImport(libRSPlay, CallingConvention = CallingConvention.Cdecl)]
        public static extern int WriteToDeviceTAG([In][MarshalAs(UnmanagedType.LPArray)] byte[] data, int dataSize,
                                    [In][MarshalAs(UnmanagedType.LPStr)] string mac, [In][MarshalAs(UnmanagedType.LPStr)] string tags,
                                    [In][MarshalAs(UnmanagedType.LPStr)] string ip, bool encryption,
                                    [In][MarshalAs(UnmanagedType.LPStr)] string localMac, bool compatibility);

        /// <summary>
        /// Reads TAG data from remote unit TCM
        /// Call AFTER EnumDevices to set IP of remote device
        /// </summary>
        /// <param name="timeout">Milliseconds to modus timeout</param>
        /// <param name="mac">dataRead EMC send mode format: Y,aaa,PCA command ##pmc,data_length:c:data##pbs,data_length:c:data##prs,data_length:c:data[reply] (Data will substituded by data in the function parameter, useful to format the data)</param>
        /// <param name="tags">AA = Type of command, see below
        ///Received MAC address of TCM that replied
        ///- ROBS(0*)or[REQTCM,ROBS] = "Request to Change TAG data"
        ///- NTDR(1*)or[TCM,NTDR] = "Notify To change TAG data"
        ///- REQC(2*)or[REQTCM,REQC] = "Request to Change TAG configuration"
        ///- OK(3*)or[TCM,OK] = "OK, TAG Configuration changed"
        ///- NO(4*)or[TCM,NO] = "NO, TAG configuration not changed"
        ///- RDC(5*)or[RDATA,REQC] = "Request TAG configuration"
        ///- TC(6*)or[RDATA,RC] = "TAG configuration"
        ///- REQC(7*)or[RDATA,ROBS] = "Request TAG data"
        ///- ROBS(8*)or[RDATA,PD] = "TAG data"
        ///- STRT(9*)or[TCM,STRT] = "Start command, used by the TCM to start service, for example Introduce Me"
        ///- STOP(10*)or[TCM,STOP] = "Stop command, used by the TCM to stop service, for example Introduce Me"</param>
        /// <param name="ip">remote IP</param>
        /// <param name="localMac">Selection of TAG(s) to be (eg. tags="pmc")</param>
        /// <param name="data">Buffer(eg. data[10240])</param>
        /// <returns>number of read bytes</returns>
        [DllImport(libRSPlay, CallingConvention = CallingConvention.Cdecl)]
        private static extern int ReadTAG(int timeout,
                                        [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "FensaRa.Uptk.UTF8StringMarshaler")] out string mac,
                                        [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "FensaRa.Uptk.UTF8StringMarshaler")] out string tags,
                                        [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "FensaRa.Uptk.UTF8StringMarshaler")] out string ip,
                                        [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "FensaRa.Uptk.UTF8StringMarshaler")] out string localMac,
                                        [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "FensaRa.Uptk.ByteArrayMarshaler")] out byte[] data);

        /// <summary>
        /// Set capability to local devices can set capacity and send to network
        /// </summary>
        /// <param name="id">Cpaability id</param>
        /// <param name="val">Value set or unset the cap</param>
        /// <param name="localMac">Set local device mac</param>
        /// <returns>0 if all ok, otherwise -1 if id==0 or negative for "other" errors</returns>
        [DllImport(libRSPlay, CallingConvention = CallingConvention.Cdecl)]
        public static extern int SetLocalCap(int id, bool val, [In][MarshalAs(UnmanagedType.LPStr)] string localMac);

        /// <summary>
        /// Set cap and return information
        /// </summary>
        /// <param name="id">Cpaability id</param>
        /// <param name="val">Value set or unset the cap</param>
        /// <param name="localMac">Set local device mac</param>
        /// <param name="holderIP"> mac request cap = FFFFFFFFFFFF o strlen(macholder)=0</param>
        /// <param name="holderMAC"></param>
        /// <param name="holderModel"></param>
        /// <returns></returns>
        [DllImport(libRSPlay, CallingConvention = CallingConvention.Cdecl)]
        public static extern int SetLocalCapEx(int id, bool val, [In][MarshalAs(UnmanagedType.LPStr)] string localMac,
                                        [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "FensaRa.Uptk.UTF8StringMarshaler")] out string holderIP,
                                        [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "FensaRa.Uptk.UTF8StringMarshaler")] out string holderMAC,
                                        [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "FensaRa.Uptk.UTF8StringMarshaler")] out string holderModel);

        /// <summary>
        /// Query local cap
        /// </summary>
        /// <param name="id">Cap id</param>
        /// <param name="localMac">Set local device mac</param>
        /// <returns>Status value true or false</returns>
        [DllImport(libRSPlay, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool GetLocalCap(int id, [In][MarshalAs(UnmanagedType.LPStr)] string localMac);

        /// <summary>
        /// Erase maps
        /// </summary>
        /// <param name="localMac">Set local device mac</param>
        [DllImport(libRSPlay, CallingConvention = CallingConvention.Cdecl)]
        public static extern void EraseDevicesMaps([In][MarshalAs(UnmanagedType.LPStr)] string localMac);

        /// <summary>
        /// Set local model
        /// </summary>
        /// <param name="model">Model of a device</param>
        /// <param name="localMac">Set local device mac</param>
        [DllImport(libRSPlay, CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetLocalModel([In][MarshalAs(UnmanagedType.LPStr)] string model, [In][MarshalAs(UnmanagedType.LPStr)] string localMac);

        /// <summary>
        /// Save maps in binary format to file
        /// </summary>
        /// <param name="localFilePath">File Path</param>
        /// <returns>Negative value or 0 if some error occurred</returns>
        [DllImport(libRSPlay, CallingConvention = CallingConvention.Cdecl)]
        public static extern int SaveMapsToFile([In][MarshalAs(UnmanagedType.LPStr)] string localFilePath);

        /// <summary>
        /// 
        /// </summary>
        /// <param name="localFilePath"></param>
        /// <param name="localMac"></param>
        /// <returns></returns>
        [DllImport(libRSPlay, CallingConvention = CallingConvention.Cdecl)]
        public static extern int LoadMapsFromFile([In][MarshalAs(UnmanagedType.LPStr)] string localFilePath, [In][MarshalAs(UnmanagedType.LPStr)] string localMac);

        /// <summary>
        /// Load maps from local file
        /// </summary>
        /// <param name="data">Bytes array with maps to set via Uptk Extension</param>
        /// <param name="maxSize">Max size of the bytes array</param>
        /// <param name="localMac">My mac</param>
        /// <returns></returns>
        [DllImport(libRSPlay, CallingConvention = CallingConvention.Cdecl)]
        public static extern int LoadMapsFromBuffer([In][MarshalAs(UnmanagedType.LPArray)] byte[] data, int maxSize, [In][MarshalAs(UnmanagedType.LPStr)] string localMac);
               
        /// <summary>
        /// This method automatically tells if the remote is alive or dead
        /// </summary>
        /// <param name="remotemac">Mac of destination device to test for alive</param>
        /// <returns>Bool true if device is alive</returns>
        [DllImport(libRSPlay, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool IsDeviceAlive([In][MarshalAs(UnmanagedType.LPStr)] string remotemac);

        /// <summary>
        /// To fill structure LOCATEDEVICES in EnumerateDevices
        /// </summary>
        /// <param name="locateDev">Structure LOCATEDEVICES</param>
        /// <param name="localMac">Mac of local device</param>
        /// <returns>Use GetDevicesBuffer to get devices back from LOCATEDEVICES structure</returns>
        [DllImport(libRSPlay, CallingConvention = CallingConvention.Cdecl)]
        public static extern int EnumerateDevices([In][MarshalAs(UnmanagedType.LPStruct)] LOCATEDEVICES locateDev, [In][MarshalAs(UnmanagedType.LPStr)] string localMac);

        /// <summary>
        /// Enumerate device read from LOCATEDEVICES with EnumerateDevices method
        /// </summary>
        /// <param name="strOut"></param>
        /// <returns>Return how many device were found</returns>
        [DllImport(libRSPlay, CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetDevicesBuffer([MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "FensaRa.Uptk.UTF8StringMarshaler")] out string strOut);

        /// <summary>
        /// To start the Uptk Extension Wrapper and all services, Calls start framework and start NorviDor library
        /// </summary>
        /// <returns>0 if no error occurs, -1 otherwise</returns>
        [DllImport(libRSPlay, CallingConvention = CallingConvention.Cdecl)]
        public static extern int InitUptk();

        /// <summary>
        /// Writes events to corrisponding IPS machine local observer
        /// </summary>
        /// <param name="rootEvt">es."IPS_CALLMANAGER" for Call Manager component</param>
        /// <param name="subEvts">eg."Connection_Accept"</param>
        /// <param name="buff">Buffer with binary data eg."010203040506"</param>
        /// <param name="len">Size of buffer</param>
        /// <returns>0 if no error occurs, -1 otherwise</returns>
        [DllImport(libRSPlay, CallingConvention = CallingConvention.Cdecl)]
        public static extern int WriteEvtToIPSLocal([In][MarshalAs(UnmanagedType.LPStr)] string rootEvt, [In][MarshalAs(UnmanagedType.LPStr)] string subEvts, [In][MarshalAs(UnmanagedType.LPArray)] byte[] buff, int len);

        /// <summary>
        /// Writes events to corrisponding IPS machine observer remote
        /// </summary>
        /// <param name="rootEvt">es."IPS_CALLMANAGER" for Call Manager component</param>
        /// <param name="subEvts">eg."Connection_Accept"</param>
        /// <param name="buff">Buffer with binary data eg."010203040506"</param>
        /// <param name="len">Size of buffer</param>
        /// <param name="remoteIp">Destination remote ip</param>
        /// <param name="remoteMac">Destination remote mac</param>
        /// <param name="localMac">Local mac</param>
        /// <returns>0 if no error occurs, -1 otherwise</returns>
        [DllImport(libRSPlay, CallingConvention = CallingConvention.Cdecl)]
        public static extern int WriteEvtToIPSRemote([In][MarshalAs(UnmanagedType.LPStr)] string rootEvt, [In][MarshalAs(UnmanagedType.LPStr)] string subEvts, [In][MarshalAs(UnmanagedType.LPArray)] byte[] buff, int len, [In][MarshalAs(UnmanagedType.LPStr)] string remoteIp, [In][MarshalAs(UnmanagedType.LPStr)] string remoteMac, [In][MarshalAs(UnmanagedType.LPStr)] string localMac);

        /// <summary>
        /// Create and register local observer to react to remote events, when used local component should implement observer interface
        /// </summary>
        /// <param name="component">Name of the local component to subscribe to</param>
        /// <returns>0 if no error occurs, -1 otherwise</returns>
        [DllImport(libRSPlay, CallingConvention = CallingConvention.Cdecl)]
        public static extern int SubscribeStandardInterfaceNotification([In][MarshalAs(UnmanagedType.LPStr)] string component);

        /// <summary>
        /// Sets and distributes a new installer key.
        /// </summary>
        /// <param name="localMac">Mac of the local computer or device</param>
        /// <param name="owner">Owner of the installer key</param>
        /// <param name="newInstaller">New installer key</param>
        /// <returns>0 if no error occurs, -1 otherwise</returns>
        [DllImport(libRSPlay, CallingConvention = CallingConvention.Cdecl)]
        public static extern int SetAndDistributeInstallerKey([In][MarshalAs(UnmanagedType.LPStr)] string localMac, [In][MarshalAs(UnmanagedType.LPStr)] string owner, [In][MarshalAs(UnmanagedType.LPStr)] string newInstaller);

        /// <summary>
        /// Distribute new installer password and conf to devices. Creates an IPC Connect.json file
        /// </summary>
        /// <param name="localMac">Local IPerTalk mac</param>
        /// <param name="adminPwd">Admin password to use for configuration</param>
        /// <param name="installerPwd">Something different from empty string</param>
        /// <param name="updateTimeStamp">Set true to change the timestamp of conf</param>
        /// <param name="filePath">To an empty string</param>
        /// <returns>0 if no error occurs, -1 otherwise</returns>
        [DllImport(libRSPlay, CallingConvention = CallingConvention.Cdecl)]
        public static extern int SetAndDistributeNewInstallerKeyAndConf([In][MarshalAs(UnmanagedType.LPStr)] string localMac, [In][MarshalAs(UnmanagedType.LPStr)] string adminPwd, [In][MarshalAs(UnmanagedType.LPStr)] string installerPwd, bool updateTimeStamp, [In][MarshalAs(UnmanagedType.LPStr)] string filePath);

        /// <summary>
        /// Forces a device to accept the new keys, used by installers when sure all other devices are in good standings and up to date.
        /// </summary>
        /// <param name="localMac">Mac of the local computer or device</param>
        /// <param name="owner">Owner key string</param>
        /// <param name="installer">Administration key string</param>
        /// <param name="timestamp">if =-1 for success creation of conf file, 0 if not (security key already set), if >0 the timestamp of conf file won't be updated</param>
        /// <returns>0 if no error occurs, -1 otherwise</returns>
        [DllImport(libRSPlay, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ForceKeys([In][MarshalAs(UnmanagedType.LPStr)] string localMac, [In][MarshalAs(UnmanagedType.LPStr)] string owner, [In][MarshalAs(UnmanagedType.LPStr)] string installer, long timestamp);

        /// <summary>
        /// Returns the version number of the configuration file. Only valid IPC CONNECT/REMOTEKEYS files.
        /// Call this method before every parsing of a file to verify veridity, integrity and version number. 
        /// The old method used for the same purpose CheckConfigurationFile is now deprecated and will be removed in the next version. In the new SetConfDataFromFile method the older version of XML are correctly and safely readed, it's not needed anymore to call the method convertConfigurationFile to convert XML configuration files.
        /// </summary>
        /// <param name="file">Path of file to check</param>
        /// <param name="password">File password</param>
        /// <param name="workPath">Work directory path</param>
        /// <returns>if = 0 all ok, error = -1,-2,-3 wrong password error, -4 file modified or damaged</returns>
        [DllImport(libRSPlay, CallingConvention = CallingConvention.Cdecl)]
        public static extern int CheckNorviDorVersion([In][MarshalAs(UnmanagedType.LPStr)] string file, [In][MarshalAs(UnmanagedType.LPStr)] string password, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "FensaRa.Uptk.UTF8StringMarshaler")] out string result, [In][MarshalAs(UnmanagedType.LPStr)] string workPath);

        /// <summary>
        /// Returns the version number of the configuration file. Only valid IPC CONNECT/REMOTEKEYS files. Default workpath is "" empty.
        /// Call this method before every parsing of a file to verify veridity, integrity and version number. 
        /// The old method used for the same purpose CheckConfigurationFile is now deprecated and will be removed in the next version. In the new SetConfDataFromFile method the older version of XML are correctly and safely readed, it's not needed anymore to call the method convertConfigurationFile to convert XML configuration files.
        /// </summary>
        /// <param name="file">Path of file to check</param>
        /// <param name="password">File password</param>
        /// <param name="workPath">Work directory path</param>
        /// <returns>if = 0 all ok, error = -1,-2,-3 wrong password error, -4 file modified or damaged</returns>
        [DllImport(libRSPlay, CallingConvention = CallingConvention.Cdecl)]
        public static extern int CheckConfigurationFile([In][MarshalAs(UnmanagedType.LPStr)] string file, [In][MarshalAs(UnmanagedType.LPStr)] string password, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "FensaRa.Uptk.UTF8StringMarshaler")] out string version, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "FensaRa.Uptk.UTF8StringMarshaler")] out string siteName, [In][MarshalAs(UnmanagedType.LPStr)] string workPath);        

        /// <summary>
        /// Converts a XML file Site.txt into a new encrypted format. Default workpath is "" empty. After converting a base site.txt is possible to distribuite this version to all devices.
        /// </summary>
        /// <param name="file">Path of file to convert</param>
        /// <param name="password">File password</param>
        /// <param name="workPath">Work directory path</param>
        /// <returns>if = 0 ok, error = -1 wrong password, -2 file not exists, -3 file not xml, -4 file modified or damaged, -101 file already converted, -102 not saved new version</returns>
        [DllImport(libRSPlay, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ConvertConfigurationFile([In][MarshalAs(UnmanagedType.LPStr)] string file, [In][MarshalAs(UnmanagedType.LPStr)] string password, [In][MarshalAs(UnmanagedType.LPStr)] string workPath);

        /// <summary>
        /// Helper method to get subtype from Type, Version and Model.
        /// </summary>
        /// <param name="type">Type of device</param>
        /// <param name="version">Software version</param>
        /// <param name="model">Hardware model</param>
        /// <returns></returns>
        [DllImport(libRSPlay, CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetSubtypeFromTypeVersionModel(int type, [In][MarshalAs(UnmanagedType.LPStr)] string version, [In][MarshalAs(UnmanagedType.LPStr)] string model);

        /// <summary>
        /// Sends a ping to one device and waits for up to timeOutMillis milliseconds.
        /// </summary>
        [DllImport(libRSPlay, CallingConvention = CallingConvention.Cdecl)]
        public static extern int PingDevice([In][MarshalAs(UnmanagedType.LPStr)] string localMac, [In][MarshalAs(UnmanagedType.LPStr)] string remoteMac, [In][MarshalAs(UnmanagedType.LPStr)] string remoteIp, McastDevType deviceType, int timeOutMillis);

        /// <summary>
        /// Writes the MAC found for remote_ip into remoteMac, decoded as UTF-8.
        /// </summary>
        [DllImport(libRSPlay, CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetRemoteMacAddress([In][MarshalAs(UnmanagedType.LPStr)] string localIp, [In][MarshalAs(UnmanagedType.LPStr)] string remote_ip,
                                                    [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "FensaRa.Uptk.UTF8StringMarshaler")] out string remoteMac);

        /// <summary>
        /// devInfo is marshaled by pointer with the REMOTE_DEVINFO layout.
        /// </summary>
        [DllImport(libRSPlay, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AddRemoteDeviceDescriptor([In][MarshalAs(UnmanagedType.LPStr)] string localMac, [In][MarshalAs(UnmanagedType.LPStruct)] REMOTE_DEVINFO devInfo);

        /// <summary>
        /// Registers an observer for the given root event name.
        /// </summary>
        [DllImport(libRSPlay, CallingConvention = CallingConvention.Cdecl)]
        public static extern int RegisterObserver([In][MarshalAs(UnmanagedType.LPStr)] string rootEvt);

        /// <summary>
        /// localmac, a device count and a flag for the old provisioning group are passed to the
        /// native call.
        /// </summary>
        [DllImport(libRSPlay, CallingConvention = CallingConvention.Cdecl)]
        public static extern int IntroduceMeBomb([In][MarshalAs(UnmanagedType.LPStr)] string localmac, int nrdevices, bool useoldprovgroup);

        /// <summary>
        /// timeoutms is in milliseconds. The owner password is passed as a plain ANSI string.
        /// </summary>
        [DllImport(libRSPlay, CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetRemoteKeys([In][MarshalAs(UnmanagedType.LPStr)] string localmac, [In][MarshalAs(UnmanagedType.LPStr)] string destip, [In][MarshalAs(UnmanagedType.LPStr)] string destmac, int timeoutms, [In][MarshalAs(UnmanagedType.LPStr)] string ownerpsw);

        /// <summary>
        /// Saves the received configuration to localFilePath. timeoutms is in milliseconds.
        /// </summary>
        [DllImport(libRSPlay, CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetRemoteConfiguration([In][MarshalAs(UnmanagedType.LPStr)] string localmac, [In][MarshalAs(UnmanagedType.LPStr)] string destip, [In][MarshalAs(UnmanagedType.LPStr)] string destmac, int timeoutms, [In][MarshalAs(UnmanagedType.LPStr)] string localFilePath);

        /// <summary>
        /// Same arguments as GetRemoteConfiguration.
        /// </summary>
        [DllImport(libRSPlay, CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetAndSetRemoteConfiguration([In][MarshalAs(UnmanagedType.LPStr)] string localmac, [In][MarshalAs(UnmanagedType.LPStr)] string destip, [In][MarshalAs(UnmanagedType.LPStr)] string destmac, int timeoutms, [In][MarshalAs(UnmanagedType.LPStr)] string localFilePath);

        /// <summary>
        /// Distributes the configuration in localFilePath from the device with MAC localmac.
        /// </summary>
        [DllImport(libRSPlay, CallingConvention = CallingConvention.Cdecl)]
        public static extern int SetAndDistributeNewConf([In][MarshalAs(UnmanagedType.LPStr)] string localmac, [In][MarshalAs(UnmanagedType.LPStr)] string localFilePath, bool useoldprovgroup);

        /// <summary>
        /// Passes the old and the new owner key as ANSI strings.
        /// </summary>
        [DllImport(libRSPlay, CallingConvention = CallingConvention.Cdecl)]
        public static extern int SetAndDistributeOwnerKey([In][MarshalAs(UnmanagedType.LPStr)] string localmac, [In][MarshalAs(UnmanagedType.LPStr)] string oldowner, [In][MarshalAs(UnmanagedType.LPStr)] string newowner);

        /// <summary>
        /// Takes the directory or file path for local logs.
        /// </summary>
        [DllImport(libRSPlay, CallingConvention = CallingConvention.Cdecl)]
        public static extern int InitLocalLogs([In][MarshalAs(UnmanagedType.LPStr)] string path);

        /// <summary>
        /// The tag selects which local log to enable.
        /// </summary>
        [DllImport(libRSPlay, CallingConvention = CallingConvention.Cdecl)]
        public static extern int EnableLocalLog([In][MarshalAs(UnmanagedType.LPStr)] string tag);

        /// <summary>
        /// The return is marshaled as a one-byte bool to match a native C++ bool. The default
        /// four-byte BOOL would read extra bytes.
        /// </summary>
        [DllImport(libRSPlay, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool IsCallMeManagerSupportEnabled();

        /// <summary>
        /// To check if important ports are in use by another external process and provides some who is using it
        /// </summary>
        /// <returns>if != 0, all ok, error otherwise</returns>
        [DllImport(libRSPlay, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool CheckUPTKPortsInUse(out uint activesCount, out IntPtr ports, out IntPtr ports_pid, out IntPtr ports_state);

        /// <summary>
        /// Messages sent by WebService to UPTK to call forward
        /// </summary>
        /// <param name="file">file path</param>
        /// <param name="password">file password</param>
        /// <param name="workPath">workPath</param>
        /// <param name="buildingStructure">Building structure of the device</param>
        /// <param name="callmeSiteId">CallmeSiteId of the devices</param>
        /// <param name="callforwardingUri">List of Call Forwarding Rules</param>
        /// <returns></returns>
        [DllImport(libRSPlay, CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetCallForwardingDataForIST([In][MarshalAs(UnmanagedType.LPStr)] string file, [In][MarshalAs(UnmanagedType.LPStr)] string password, [In][MarshalAs(UnmanagedType.LPStr)] string workPath,
                                                            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "FensaRa.Uptk.UTF8StringMarshaler")] out string buildingStructure,
                                                            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "FensaRa.Uptk.UTF8StringMarshaler")] out string callmeSiteId,
                                                            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "FensaRa.Uptk.UTF8StringMarshaler")] out string callforwardingUri);

        /// <summary>
        /// Send XML https message
        /// </summary>
        /// <param name="localMac">Local Device Mac Address</param>
        /// <param name="uri">Uri</param>
        /// <param name="header">Header of post</param>
        /// <param name="postData">Data of post</param>
        /// <param name="followRedirection">Enable following HTTP/s redirection</param>
        /// <param name="certificatePath">Path of certificate for server</param>
        /// <param name="privateKeyPath">Path of private key for server</param>
        /// <param name="CaCertificatePath">Path of Ca Certificate</param>
        /// <param name="result">Cirresponding reply</param>
        /// <returns></returns>
        [DllImport(libRSPlay, CallingConvention = CallingConvention.Cdecl)]
        public static extern int SyncHttpRequest([In][MarshalAs(UnmanagedType.LPStr)] string localMac, [In][MarshalAs(UnmanagedType.LPStr)] string uri,
                                                        [In][MarshalAs(UnmanagedType.LPStr)] string header, [In][MarshalAs(UnmanagedType.LPStr)] string postData,
                                                        bool followRedirection, [In][MarshalAs(UnmanagedType.LPStr)] string certificatePath,
                                                        [In][MarshalAs(UnmanagedType.LPStr)] string privateKeyPath, [In][MarshalAs(UnmanagedType.LPStr)] string CaCertificatePath,
                                                        [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "FensaRa.Uptk.UTF8StringMarshaler")] out string result);

        /// <summary>
        /// Sets installer key for all devices
        /// </summary>
        /// <param name="localmac">Mac of the exchanging device</param>
        /// <param name="owner">oner to pass (empty string accepetes all)</param>
        /// <param name="installer">installer to pass (long string)</param>
        /// <returns>0 if ok</returns>
        [DllImport(libRSPlay, CallingConvention = CallingConvention.Cdecl)]
        public static extern int setAndDistributeInstallerKey([In][MarshalAs(UnmanagedType.LPStr)] string localmac, [In][MarshalAs(UnmanagedType.LPStr)] string owner,
                                                            [In][MarshalAs(UnmanagedType.LPStr)] string installer);

        /// <summary>
        /// Sends Standard Interface command
        /// </summary>
        /// <param name="component">Component name</param>
        /// <param name="command">Command messages </param>
        /// <param name="sub_command">"" empty string</param>
        /// <param name="parameter">Extra parameter</param>
        /// <param name="data">Buffer for data</param>
        /// <param name="len">Buffer size</param>
        /// <returns>0 if ok</returns>
        [DllImport(libRSPlay, CallingConvention = CallingConvention.Cdecl)]
        private static extern int SendIPSStandardCommand([In][MarshalAs(UnmanagedType.LPStr)] string component, [In][MarshalAs(UnmanagedType.LPStr)] string command, [In][MarshalAs(UnmanagedType.LPStr)] string sub_command, [In][MarshalAs(UnmanagedType.LPStr)] string parameter, [In][MarshalAs(UnmanagedType.LPArray)] byte[] data, int len);

        /// <summary>
        /// Reads IPS Standard Command
        /// Request("CALLMANAGER", "REQ", "CALL_ON", "", "",0.01)
        /// Answer:IPS_Msg_Answer("IPS_CALLMANAGER","ANS","CALL_ON",msgParam.command,msgParam.sub_command,msgParam.parameter ) + '$'
        /// requestTimeout is expressed in seconds
        /// </summary>
        /// <param name="component">com</param>
        /// <param name="response">returns a response in IPS_Msg_Answer format</param>
        /// <param name="command"></param>
        /// <param name="sub_command"></param>
        /// <param name="parameter"></param>
        /// <param name="data">buffer for data</param>
        /// <param name="timeout">expressed in seconds</param>
        /// <returns></returns>
        [DllImport(libRSPlay, CallingConvention = CallingConvention.Cdecl)]
        private static extern int ReadIPSStandardCommand([MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "FensaRa.Uptk.UTF8StringMarshaler")] out string component,
                [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "FensaRa.Uptk.UTF8StringMarshaler")] out string response,
                [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "FensaRa.Uptk.UTF8StringMarshaler")] out string command,
                [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "FensaRa.Uptk.UTF8StringMarshaler")] out string sub_command,
                [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "FensaRa.Uptk.UTF8StringMarshaler")] out string parameter,
                [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "FensaRa.Uptk.ByteArrayMarshaler")] out byte[] data, int timeout);

        /// <summary>
        /// Takes no arguments. Returns the native integer result.
        /// </summary>
        [DllImport(libRSPlay, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ResetAllRemoteKeysIfNotConfigured();

        /// <summary>
        /// The only argument is a MAC, passed as an ANSI string.
        /// </summary>
        [DllImport(libRSPlay, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ResetSingleRemoteKeysIfNotConfigured([In][MarshalAs(UnmanagedType.LPStr)] string localmac);

        /// <summary>
        /// Replaces all "#$%" with "space" to rebuild a description back from serialization of a standard interface.
        /// </summary>
        /// <param name="src"></param>
        /// <returns></returns>
        internal static string deprepareStringFromSerialization(string src)
        {
            string s = src.Replace("#$%", " ");
            return s;
        }

        /// <summary>
        /// Converts a unix timestamp to a date time object
        /// </summary>
        /// <param name="unixTimeStamp"></param>
        /// <returns></returns>
        public static DateTime UnixTimeStampToDateTime(double unixTimeStamp)
        {
            // Unix timestamp is seconds past epoch
            System.DateTime dtDateTime = new DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc);
            // The base already has Kind Utc, so ToUniversalTime leaves the value unchanged.
            // Fractional seconds are kept by AddSeconds.
            dtDateTime = dtDateTime.AddSeconds(unixTimeStamp).ToUniversalTime();
            return dtDateTime;
        }

        /// <summary>
        /// Parse a standard interface notification to a device descriptor map
        /// </summary>
        /// <param name="data">Standard interface notification to parse</param>
        /// <param name="newdescriptor">True is out param it will receive a new descriptor or updated descriptor</param>
        /// <returns>A valid device descriptor or null object, printable for GUI useage with ToString</returns>
        /// <remarks>Descriptor example:
        /// new|xxxxxxxxxxxxxxxxxxxxxxx|<br/>
        /// model}name}description}ipAddr}macAddr}listeningPort}devType}typeAsString}osType}version}capabilities}tpcSite}tpcBlock}tpcStair}tpcFloor}tpcApt}tpcDevice}configTimestamp}stringData}localMac},modifyTimestamp}keysTimestamp
        /// </remarks>
        public static descriptor parseDescriptorFromStandardInterface(string data, out bool newdescriptor)
        {
            // Stays null unless both header fields are found, so callers must check for null
            // before use.
            descriptor dev_desc = null;
            // Slots 0 and 1 hold the two '|'-delimited header fields. Slot 2 holds everything
            // after the second '|'.
            string[] fields = new string[3];
            int n_fields = 0;
            int start_pos = 0;
            // Starts at -1 so that the first Substring begins at index 0.
            int prev_start_pos = -1;
            newdescriptor = false;

            // Only the first two '|' separators count. Any later '|' stays inside the body text in
            // slot 2.
            while (n_fields < 2)
            {
                // Searches from one past the previous separator. For "new|abc|x y" the first pass
                // finds index 3 and the second finds index 7.
                start_pos = data.IndexOf('|', start_pos + 1);
                if (start_pos < 0)
                    break;

                // Takes the text between two separators. With separators at 3 and 7 this is
                // Substring(4, 3), which gives "abc".
                fields[n_fields] = data.Substring(prev_start_pos + 1, start_pos - prev_start_pos - 1);
                n_fields++;
                prev_start_pos = start_pos;
            }
            // A body is present only if characters follow the last separator. A string ending in
            // '|' gives an empty body.
            if (data.Length > (prev_start_pos + 1))
            {
                fields[2] = data.Substring(prev_start_pos + 1);
            }
            else
            {
                fields[2] = "";
            }

            // Fewer than two separators means the text is not a descriptor, and null is returned.
            if (n_fields == 2)
            {
                // Body fields are separated by single spaces. That is why text fields arrive with
                // spaces encoded as "#$%" and are decoded below.
                string[] data_fields = fields[2].Split(' ');
                dev_desc = new descriptor();

                // Any first header value other than exactly "new" (case-sensitive) is treated as
                // an update to a known descriptor.
                if (fields[0] == "new")
                    newdescriptor = true;

                // Cleared here because this notification carries no type name, unlike the XML
                // path, which can fill it.
                dev_desc.typeAsString = "";
                // The capability field is a string of '0'/'1' characters, not the 64-character hex
                // form used by strCapabilities.
                dev_desc.setCapabilitiesFromSerialization(data_fields[0]);
                dev_desc.description = deprepareStringFromSerialization(data_fields[1]);
                // The integer is cast straight to the enum with no range check. Convert.ToInt32
                // throws FormatException if the field is not numeric, and the exception propagates
                // to the caller.
                dev_desc.dev_type = (McastDevType)Convert.ToInt32(data_fields[2]);
                dev_desc.ip_addr = data_fields[3];
                dev_desc.listening_port = Convert.ToInt32(data_fields[4]);
                dev_desc.mac_addr = data_fields[5];
                dev_desc.name = deprepareStringFromSerialization(data_fields[6]);
                // The OS field is kept as raw text. It is not mapped to OSvType.
                dev_desc.os_type = data_fields[7];
                dev_desc.version = deprepareStringFromSerialization(data_fields[8]);
                dev_desc.tpc_site = deprepareStringFromSerialization(data_fields[9]);
                dev_desc.tpc_block = deprepareStringFromSerialization(data_fields[10]);
                dev_desc.tpc_stair = deprepareStringFromSerialization(data_fields[11]);
                dev_desc.tpc_floor = deprepareStringFromSerialization(data_fields[12]);
                dev_desc.tpc_apt = deprepareStringFromSerialization(data_fields[13]);
                dev_desc.tpc_device = deprepareStringFromSerialization(data_fields[14]);
                // The timestamps are parsed as 64-bit values. A non-numeric field throws here, as
                // with the other Convert calls.
                dev_desc.configTimestamp = Convert.ToInt64(data_fields[15]);
                // Assigning c_data also parses it as JSON. A failed parse does not throw; it
                // leaves empty JSON data behind.
                dev_desc.c_data = data_fields[16];
                dev_desc.model = data_fields[17];
                dev_desc.local_mac_addr = data_fields[18];
                dev_desc.user_hub = data_fields[19];
                dev_desc.hub_url = data_fields[20];
                dev_desc.hub_port = Convert.ToInt32(data_fields[21]);
                // This notification carries no hub password, so the field is set to empty rather
                // than left null.
                dev_desc.password_hub = "";
                dev_desc.lastChange = Convert.ToInt64(data_fields[22]);
                dev_desc.keysTimestamp = Convert.ToInt64(data_fields[23]);
                // Read before isAlive is set, because liveness is derived from this counter.
                dev_desc.introduceMeCounter = Convert.ToInt32(data_fields[24]);
                dev_desc.introduceMeInterval = Convert.ToInt32(data_fields[25]);
                dev_desc.uptk_version = data_fields[26];
                dev_desc.introduceMeMultiple = Convert.ToInt32(data_fields[27]);
                // A counter of -2 marks a dead device. Every other value, including 0 and -1,
                // counts as alive.
                dev_desc.isAlive = !(dev_desc.introduceMeCounter == -2);
                // The subtype is computed by the native library from type, version and model, so
                // this line calls into the DLL and needs it loaded.
                dev_desc.dev_SubType = UPTK_Extension_Wrapper.GetSubtypeFromTypeVersionModel((int)dev_desc.dev_type, dev_desc.version, dev_desc.model);
            }

            return dev_desc;
        }

        /// <summary>
        /// Parses the returned result of the EnumDevicesOnBuffer method call
        /// </summary>
        /// <param name="xml">xml as returned by EnumDevicesOnBuffer</param>
        /// <param name="includeDeadDevices">set to true to include dead devices in the returned list</param>
        /// <returns></returns>
        public static List<descriptor> parseDescriptor(string xml, bool includeDeadDevices = false)
        {

            List<descriptor> devList = new List<descriptor>();

            try
            {
                XmlDocument doc = new System.Xml.XmlDocument();
                // With no resolver, external entities and DTDs referenced by the returned text are
                // not fetched while loading.
                doc.XmlResolver = null;
                doc.LoadXml(xml);
                // A root element is required. An empty or malformed string makes LoadXml throw
                // XmlException, which is not caught below.
                foreach (XmlNode item in doc.DocumentElement.ChildNodes)
                {
                    descriptor dev_desc = new descriptor();
                    // Empty means "not supplied". After the loop it is replaced with the enum name
                    // of dev_type.
                    dev_desc.typeAsString = "";
                    foreach (XmlNode node in item)
                    {
                        if (node.Name == "model")
                        {
                            dev_desc.model = node.InnerText;
                        }
                        else if (node.Name == "localMac")
                        {
                            dev_desc.local_mac_addr = node.InnerText;
                        }
                        else if (node.Name == "name")
                        {
                            dev_desc.name = node.InnerText;
                        }
                        else if (node.Name == "description")
                        {
                            dev_desc.description = node.InnerText;
                        }
                        else if (node.Name == "ipAddr")
                        {
                            dev_desc.ip_addr = node.InnerText;
                        }
                        else if (node.Name == "macAddr")
                        {
                            dev_desc.mac_addr = node.InnerText;
                        }
                        else if (node.Name == "listeningPort")
                        {
                            // Numeric elements go through Convert, so a non-numeric value throws
                            // and the whole parse is abandoned.
                            dev_desc.listening_port = Convert.ToInt32(node.InnerText);
                        }
                        else if (node.Name == "devType")
                        {
                            dev_desc.dev_type = (McastDevType)Convert.ToInt32(node.InnerText);
                        }
                        else if (node.Name == "subType")
                        {
                            dev_desc.dev_SubType = Convert.ToInt32(node.InnerText);
                        }
                        else if (node.Name == "typeAsString")
                        {
                            dev_desc.typeAsString = node.InnerText;
                        }
                        else if (node.Name == "osType")
                        {
                            dev_desc.os_type = node.InnerText;
                        }
                        else if (node.Name == "version")
                        {
                            dev_desc.version = node.InnerText;
                        }
                        else if (node.Name == "uptkVersion")
                        {
                            dev_desc.uptk_version = node.InnerText;
                        }
                        else if (node.Name == "capabilities")
                        {
                            // The capabilities setter requires exactly 64 hex characters and
                            // throws otherwise.
                            dev_desc.strCapabilities = node.InnerText;
                        }
                        else if (node.Name == "site")
                        {
                            // The topology setters keep at most two characters and map empty or
                            // "NOT_SET" values to "--".
                            dev_desc.tpc_site = node.InnerText;
                        }
                        else if (node.Name == "userHub")
                        {
                            dev_desc.user_hub = node.InnerText;
                        }
                        else if (node.Name == "passwordHub")
                        {
                            dev_desc.password_hub = node.InnerText;
                        }
                        else if (node.Name == "hubUrl")
                        {
                            dev_desc.hub_url = node.InnerText;
                        }
                        else if (node.Name == "hubPort")
                        {
                            dev_desc.hub_port = Convert.ToInt32(node.InnerText);
                        }
                        else if (node.Name == "block")
                        {
                            dev_desc.tpc_block = node.InnerText;
                        }
                        else if (node.Name == "stair")
                        {
                            dev_desc.tpc_stair = node.InnerText;
                        }
                        else if (node.Name == "floor")
                        {
                            dev_desc.tpc_floor = node.InnerText;
                        }
                        else if (node.Name == "apt")
                        {
                            dev_desc.tpc_apt = node.InnerText;
                        }
                        else if (node.Name == "dev")
                        {
                            dev_desc.tpc_device = node.InnerText;
                        }
                        else if (node.Name == "stringData")
                        {
                            dev_desc.c_data = node.InnerText;
                        }
                        else if (node.Name == "configTimestamp")
                        {
                            dev_desc.configTimestamp = Convert.ToInt64(node.InnerText);
                        }
                        else if (node.Name == "timestamp")
                        {
                            // The "timestamp" element holds the last-change time, not the
                            // configuration time.
                            dev_desc.lastChange = Convert.ToInt64(node.InnerText);
                        }
                        else if (node.Name == "keysTs")
                        {
                            dev_desc.keysTimestamp = Convert.ToInt64(node.InnerText);
                        }
                        else if (node.Name == "count")
                        {
                            dev_desc.introduceMeCounter = Convert.ToInt32(node.InnerText);
                        }
                        else if (node.Name == "interval")
                        {
                            dev_desc.introduceMeInterval = Convert.ToInt32(node.InnerText);
                        }
                        else if (node.Name == "multiple")
                        {
                            dev_desc.introduceMeMultiple = Convert.ToInt32(node.InnerText);
                        }
                    }

                    // Falls back to the enum name, such as "VDP". An unknown devType number cast
                    // to the enum yields its digits instead.
                    if (dev_desc.typeAsString.Length == 0)
                        dev_desc.typeAsString = dev_desc.dev_type.ToString();

                    // The same liveness rule as the standard-interface parser: only -2 means dead.
                    // A missing "count" element leaves 0, which counts as alive.
                    dev_desc.isAlive = !(dev_desc.introduceMeCounter == -2);

                    if (includeDeadDevices || dev_desc.isAlive)
                        devList.Add(dev_desc);
                }
            } 
            catch (System.IO.DirectoryNotFoundException) { }
            catch (System.IO.FileNotFoundException) { }
            
            return devList;
        }

        /// <summary>
        /// Holds one standard-interface message, used both for sending a command and for receiving
        /// a response or event.
        /// </summary>
        public class IPSStandardMessage
        {
            public int messageType;
            public int idMessage;
            public string component;
            public string command;
            public string subCommand;
            public string parameter;
            public string response;
            public string evtResponse;
            public byte[] data;
            public string sData;
            public int dataLen;
            public string[] register;

            public IPSStandardMessage()
            {
                // -1 marks type and ID as not yet received, since real message types start at 1.
                messageType = -1;
                idMessage = -1;
                component = "";
                command = "";
                subCommand = "";
                parameter = "";
                response = "";
                evtResponse = "";
                data = null;
                sData = "";
                dataLen = 0;
                // Ten register slots are allocated. Callers index into this fixed array, so keep
                // the size if registers are added.
                register = new string[10];
            }

            public override string ToString()
            {
                return string.Format("StdIntMessage: Type:{0}. ID:{1}. Component:{2}. Command:{3}. Subcommand:{4}. Params:{5} Data:{6}. Length:{7}. EvtResponse:{8}. Response:{9}", messageType, idMessage, component, command, subCommand, parameter, sData, dataLen, evtResponse, response);
            }

            /// <summary>
            /// IPS_Msg_Request("COMPONENT","COMMAND","SUBCOMMAND","Parameter","DataInByte", LenDataInByte)
            /// </summary>
            /// <returns></returns>
            public int SendCommand()
            {
                int datalen = 0;
                // The native call takes an array pointer. A one-byte placeholder is sent with
                // length 0, so the pointer is not null and no data is taken from it.
                if (data == null)
                {
                    // This placeholder stays in the data field after the call, so data is no
                    // longer null once SendCommand has run.
                    data = new byte[1];
                    datalen = 0;
                }
                else
                {
                    datalen = data.Length;
                }
                return UPTK_Extension_Wrapper.SendIPSStandardCommand(component, command, subCommand, parameter, data,datalen);
            }

            /// <summary>
            /// Read UPTK-Extension response to a sent IPS_Msg_Request or waits for an incoming events:
            /// </summary>
            /// <param name="timeout">seconds</param>
            /// <param name="maxLenBufferToReceive">arbitrary entire buffer to receive, useful fuor particular messages, for example big messages as SpecialDecoders Package updates</param>
            /// <returns></returns>
            public int ReadResponse(int timeout, int maxLenBufferToReceive = 1024)
            {
                // All six string and byte outputs are written directly into this instance's
                // fields. A successful read replaces everything that was set before the send.
                int ret = UPTK_Extension_Wrapper.ReadIPSStandardCommand(out component, out response, out command, out subCommand, out parameter, out data, timeout);
                // On a negative result the fields are reset to empty strings and null data, so no
                // partial values from the failed read are left behind.
                if (ret < 0)
                {
                    component = "";
                    command = "";
                    subCommand = "";
                    parameter = "";
                    response = "";
                    data = null;
                }
                return ret;
            }
        };

        /// <summary>
        /// Receives the output of a tag read. lenData is the byte count returned by the native
        /// read.
        /// </summary>
        public class DATAFORREADTAGS
        {
            public byte[] data;
            public string mac;
            public string local_mac;
            public string remote_ip;
            public string tags;
            public int lenData;

            /// <summary>
            /// 
            /// </summary>
            /// <param name="chatFormat">if true return a plain string corresponding to Data size, false rebuild a buffer accordingly to readTagSize</param>
            /// <returns></returns>
            public string Format(bool chatFormat = false)
            {
                string s = string.Empty;
                string answer = string.Empty;
                // Decoding runs only when the read returned a positive length. Otherwise the data
                // text stays empty. The whole data array is decoded as ASCII, so bytes above 0x7F
                // become '?'.
                if (lenData > 0)
                    answer = Encoding.ASCII.GetString(data);

                if (chatFormat)
                {
                    s = @answer;
                }                
                else
                {
                    s += "readTAG result:" + Environment.NewLine;
                    s += "Local mac: " + local_mac + Environment.NewLine;
                    s += "Remote mac: " + mac + Environment.NewLine;
                    s += "Remote ip: " + remote_ip + Environment.NewLine;
                    s += "Tags: " + tags + Environment.NewLine;
                    s += "Data: " + answer + Environment.NewLine;
                }
                return s;
            }
        };

        #region Classes mapping UPTK-Extension C++ entities
        /// <summary>
        /// Managed form of a device descriptor. It is filled from either the XML or the
        /// standard-interface form, and is printable through ToString for display.
        /// </summary>
        public class descriptor
        {
            public string model { get; set; }
            public string name { get; set; }
            public string description { get; set; }
            public string ip_addr { get; set; }
            public string mac_addr { get; set; }
            public string local_mac_addr { get; set; }
            /// <summary>
            /// -1 marks "no port received", because a real port is never negative.
            /// </summary>
            private int Listening_Port = -1;
            public int listening_port { get { return Listening_Port; } set { Listening_Port = value; } }
            /// <summary>
            /// The default is UNKNOWN_DEV_TYPE, so a descriptor with no devType field does not show
            /// as VDP, the enum's zero value.
            /// </summary>
            private McastDevType Dev_Type = McastDevType.UNKNOWN_DEV_TYPE;
            public McastDevType dev_type { get { return Dev_Type; } set { Dev_Type = value; } }
            private int Dev_SubType;
            public int dev_SubType { get { return Dev_SubType; } set { Dev_SubType = value; } }
            public string typeAsString { get; set; }
            public string os_type { get; set; }
            public string version { get; set; }

            /// <summary>
            /// There are 256 capability bits, which is enough for every CapabilityType value (0 to
            /// 98).
            /// </summary>
            private const int MAX_CAPABILITIES = 256;
            /// <summary>
            /// 256 bits written as two hex characters per byte gives 32 bytes, so 64 characters.
            /// </summary>
            private const int MAX_CAPABILITIES_STRING_SIZE = 64;
            private BitArray Capabilities = new BitArray(MAX_CAPABILITIES);

            /// <summary>
            /// Decodes 64 hex characters into 256 bits. Each character pair is one byte, and the
            /// low bit of the byte comes first. For example, "01" followed by 62 zeros sets only
            /// bit 0 (CALL_RX_AUDIO), while "80" sets only bit 7 (ALARM_RX).
            /// </summary>
            BitArray strToBitArray(string srtVal)
            {
                // Rejects any other length, including empty. A non-hex pair then throws
                // FormatException from Convert.ToByte.
                if (srtVal.Length != MAX_CAPABILITIES_STRING_SIZE)
                    throw new Exception("Wrong length, the string size must be " + MAX_CAPABILITIES_STRING_SIZE);

                BitArray d = new BitArray(MAX_CAPABILITIES);
                for (int i = 0; i < MAX_CAPABILITIES; i += 8)
                {
                    // Bit index i is a multiple of 8, so i / 4 is the character offset of byte i /
                    // 8. For example, i = 16 reads characters 4 and 5.
                    byte v = Convert.ToByte(srtVal.Substring(i / 4, 2), 16);
                    d.Set(i, (v & 0x01) != 0);
                    d.Set(i + 1, (v & 0x02) != 0);
                    d.Set(i + 2, (v & 0x04) != 0);
                    d.Set(i + 3, (v & 0x08) != 0);
                    d.Set(i + 4, (v & 0x10) != 0);
                    d.Set(i + 5, (v & 0x20) != 0);
                    d.Set(i + 6, (v & 0x40) != 0);
                    d.Set(i + 7, (v & 0x80) != 0);
                }

                return d;
            }

            /// <summary>
            /// Encodes bits into 64 uppercase hex characters. It is the inverse of strToBitArray:
            /// each group of 8 bits becomes one byte, with the lowest bit as 0x01.
            /// </summary>
            string BitArrayTostr(BitArray val)
            {
                string s = "";
                for (int i = 0; i < MAX_CAPABILITIES; i += 8)
                {
                    byte v = 0;
                    // A plain assignment is used because v starts at 0. The later bits are OR-ed
                    // in.
                    if (val.Get(i))
                        v = 0x01;
                    if (val.Get(i + 1))
                        v |= 0x02;
                    if (val.Get(i + 2))
                        v |= 0x04;
                    if (val.Get(i + 3))
                        v |= 0x08;
                    if (val.Get(i + 4))
                        v |= 0x10;
                    if (val.Get(i + 5))
                        v |= 0x20;
                    if (val.Get(i + 6))
                        v |= 0x40;
                    if (val.Get(i + 7))
                        v |= 0x80;

                    // Two uppercase digits per byte, so 32 bytes always produce 64 characters.
                    s += string.Format("{0:X2}", v);
                }
                return s;
            }

            /// <summary>
            /// Convert to bit array from string format comming from a standard interface comunication, where the capabilities were taken from getLocalDeviceCapabilitiesString
            /// </summary>
            /// <param name="stdintSerialized"></param>
            internal void setCapabilitiesFromSerialization(string stdintSerialized)
            {
                BitArray d = new BitArray(MAX_CAPABILITIES);
                d.SetAll(false);
                for (int i = 0; i < stdintSerialized.Length; i++)
                {
                    d.Set(i, stdintSerialized[stdintSerialized.Length - 1 - i] == '0' ? false : true);
                }
                // Stored through the hex property, so the value goes through the same 64-character
                // conversion as the XML path.
                strCapabilities = BitArrayTostr(d);
            }

            /// <summary>
            /// Hex view of the capability bits. The getter builds a new string on each call. The
            /// setter replaces the whole bit set and throws unless given 64 hex characters.
            /// </summary>
            public string strCapabilities
            {
                get
                {
                    return BitArrayTostr(Capabilities);
                }
                set
                {
                    Capabilities = strToBitArray(value);
                }
            }
            /// <summary>
            /// Returns the live BitArray, not a copy, so changes made by callers affect this
            /// descriptor.
            /// </summary>
            public BitArray bitCapabilities
            {
                get
                {
                    return Capabilities;
                }
                set
                {
                    Capabilities = value;
                }
            }
            /// <summary>
            /// Six topology parts in fixed order: site, block, stair, floor, apt, device. Each part
            /// is two characters once it has been set.
            /// </summary>
            string[] m_topology = new string[6];

            /// <summary>
            /// Reduces one topology part to two characters. Null, empty or blank becomes "--". "5"
            /// becomes "05". "ABC" becomes "AB". "NOT_SET" becomes "--" instead of "NO".
            /// </summary>
            string normalizedTopology(string input)
            {
                // The length checks run before the "NOT_SET" test, so only inputs longer than two
                // characters can match it.
                if (string.IsNullOrWhiteSpace(input))
                    return "--";
                else if (input.Length <= 2)
                    return input.PadLeft(2, '0');
                else if (input.Equals("NOT_SET"))
                    return "--";
                else
                    return input.Substring(0, 2);
            }

            /// <summary>
            /// Set and views only two first characters
            /// </summary>
            public string tpc_site
            {
                get
                {
                    return m_topology[0]; //Site
                }
                set { m_topology[0] = normalizedTopology(value); }
            }

            /// <summary>
            /// Set and views only two first characters
            /// </summary>
            public string tpc_block
            {
                get { return m_topology[1]; } //Block
                set { m_topology[1] = normalizedTopology(value); }
            }

            /// <summary>
            /// Set and views only two first characters
            /// </summary>
            public string tpc_stair
            {
                get { return m_topology[2]; } //Stair
                set { m_topology[2] = normalizedTopology(value); }
            }

            /// <summary>
            /// Set and views only two first characters
            /// </summary>
            public string tpc_floor
            {
                get { return m_topology[3]; } //Floor
                set { m_topology[3] = normalizedTopology(value); }
            }

            /// <summary>
            /// Set and views only two first characters
            /// </summary>
            public string tpc_apt
            {
                get { return m_topology[4]; } //Apt
                set { m_topology[4] = normalizedTopology(value); }
            }

            /// <summary>
            /// Set and views only two first characters
            /// </summary>
            public string tpc_device
            {
                get { return m_topology[5]; } //Dev
                set { m_topology[5] = normalizedTopology(value); }
            }
            /// <summary>
            /// Computed on each read from the JSON held in c_data.
            /// </summary>
            public long systemId { get { return getSystemId(); } }

            public long configTimestamp;

            private string _string_data;
            public string c_data
            {
                get { return _string_data; }
                // The raw text is stored and also parsed as JSON. Invalid JSON does not throw; it
                // leaves default JSON data.
                set
                {
                    parseStringData(value);
                }
            }
            public long lastChange;
            public long keysTimestamp;
            public string uptk_version;
            public int hub_port;
            public string user_hub;
            public string password_hub;
            public string hub_url;
            public int introduceMeCounter;
            public int introduceMeInterval;
            public int introduceMeMultiple;
            public bool isAlive;
            private DeviceDescriptorJsonData jsonData;


            /// <summary>
            /// Concatenates the six topology parts. When all parts are set the code is 12
            /// characters, such as "0102030405--".
            /// </summary>
            public string getTopologicCode()
            {
                try
                {
                    string d = tpc_site + tpc_block + tpc_stair + tpc_floor + tpc_apt + tpc_device;
                    return d;
                }
                catch
                {
                    // do nothing                
                }
                return string.Empty;

            }

            public string NameAndIPAddress
            {
                get
                {
                    return name + "(" + ip_addr + ")";
                }
            }

            /// <summary>
            /// Case-sensitive ordinal comparison of MAC text. Two descriptors with no MAC count as
            /// the same, and a null argument never matches.
            /// </summary>
            public bool hasSameMacAddress(descriptor obj)
            {
                return (obj != null) &&
                    (
                    (mac_addr == null && obj.mac_addr == null)
                    ||
                    (mac_addr != null && mac_addr.Equals(obj.mac_addr))
                    );
            }

            public override string ToString()
            {
                string s = "";
                s = "Mac:\t\t\t" + mac_addr + "\r\n";
                s += "Ip:\t\t\t" + ip_addr + "\r\n";
                // Shows the enum's Description text with the numeric subtype in parentheses.
                s += "DevType :\t\t" + dev_type.getEnumDescription() + " (" + dev_SubType.ToString() + ")\r\n";
                s += "Model:\t\t\t" + model + "\r\n";
                s += "Version:\t\t\t" + version + "\r\n";
                s += "Name:\t\t\t" + name + "\r\n";
                s += "Description:\t\t" + description + "\r\n";
                s += "Topologic:\t\t" + getTopologicCode() + "\r\n";
                s += "TS Config:\t\t" + configTimestamp.ToString() + "\r\n";
                s += "TS Keys:\t\t\t" + keysTimestamp.ToString() + "\r\n";
                s += "TS Change:\t\t" + lastChange.ToString() + "\r\n";
                s += "UPTK Version:\t\t" + uptk_version + "\r\n";
                s += "IntroduceMe Counter:\t\t" + introduceMeCounter.ToString() + "\r\n";
                s += "IntroduceMe Interval:\t\t" + introduceMeInterval.ToString() + "\r\n";
                s += "IntroduceMe Multiple:\t\t" + introduceMeMultiple.ToString() + "\r\n";
                s += "Data:\t\t" + c_data + "\r\n";

                s += "Capabilities details:\r\n";
                s += "\t";
                // Lists set capabilities from the highest bit index down to 0. Set bits with no
                // matching CapabilityType value give a null description, so only the separator is
                // added for them.
                for (int i = 0; i < bitCapabilities.Count; i++)
                {
                    int idx = bitCapabilities.Count - i - 1;
                    if (bitCapabilities[idx] == true)
                        s += ((CapabilityType)idx).getEnumDescription() + "\r\n\t";
                }

                return s;
            }

            public string getServerMode()
            {
                // Bit 69 (WORKING_IN_SERVER_MODE) decides between the two labels.
                if (bitCapabilities.Get((int)CapabilityType.WORKING_IN_SERVER_MODE))
                    return "Server";
                else
                    return "Serverless";
            }

            private void parseStringData(string jsonString)
            {
                _string_data = jsonString;
                try
                {
                    // Parse failures of any kind are replaced by an empty
                    // DeviceDescriptorJsonData, so getSystemId then reads its default.
                    jsonData = JsonSerializer.Deserialize<DeviceDescriptorJsonData>(jsonString, (JsonSerializerOptions)null);
                }
                catch
                {
                    jsonData = new DeviceDescriptorJsonData();
                }
            }

            private long getSystemId()
            {
                return (jsonData ?? new DeviceDescriptorJsonData()).SystemId;
            }
        }


        /// <summary>
        /// Data structure for messages sent by STD INT inteface
        /// </summary  >
        /// messageType: 1 = message response, 2 = message notify
        /// idMessage: 997 = onuRemoteSpecialDecoder message, 998 = onuRemoteLogService, 999 = onuRemoteKeyboard .. Otherwise is for IPS command
        /// component: Like"CALLMANAGER"
        /// command: Like "SPECDECO_SAVE"
        /// subCommand: Like "ANS" or for messages otherwise is for IPS command
        /// parameter: Like for SpecDecoder ID, for Remote Log "0"/"1" disable/enable, for Remote Keyboard "0r" register 0 etc
        /// response: Like for Onu Remote response to a passed byte sequnce
        /// data: Optional data
        /// register[0]: For onuRemoteKeyboard messages "0r" or "98r" Keyboard register 0 or 98 or "27" for count register
        /// register[1]: For onuRemoteKeyboard messages "OFF" A / "ON" D / "PU" F
        /// register[2]: For onuRemoteKeyboard messages 2rd optional parameter for o contact in example "A2r" for onuRemoteOcontact message

        #endregion

        #region Helpers
        /// <summary>
        /// Gets the description attribute value of an enumeration item
        /// </summary>
        /// <param name="value">the enum object</param>
        /// <returns>the description string</returns>
        public static string getEnumDescription(this Enum value)
        {
            Type type = value.GetType();
            // Enum.GetName returns null for values that are not defined, and that case ends in
            // null below.
            var name = Enum.GetName(type, value);
            if (name != null)
            {
                var field = type.GetField(name);
                if (field != null)
                {
                    var attr = Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute)) as DescriptionAttribute;
                    if (attr != null)
                    {
                        return attr.Description;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// For TCP applications only encapsulated in TPC MCU frames: simple wrapper method to set multicast mac
        /// </summary>
        /// <param name="data">Must be buffer in TPC MCU Frame</param>
        /// <param name="dataSize">Lenght of buffer TPC MCU Frame</param>
        /// <param name="tags">Destination TAG</param>
        /// <param name="encryption">Apply descriptor encryption</param>
        /// <param name="localMac">Local mac</param>
        /// <returns></returns>
        public static int WriteToMulticastTAG([In][MarshalAs(UnmanagedType.LPStr)] byte[] data, int dataSize, [In][MarshalAs(UnmanagedType.LPStr)] string tags, bool encryption, [In][MarshalAs(UnmanagedType.LPStr)] string localMac)
        {
            return WriteToDeviceTAG(data, dataSize, "MULTI_MAC", tags, "", encryption, localMac, false);
        }

        /// <summary>
        /// To obtain devices in buffer using LOCATEDEVICES on a EnumerateDevices
        /// </summary>
        /// <param name="locateDev">Structure LOCATEDEVICES</param>
        /// <param name="localMac">Self device mac</param>
        /// <returns></returns>
        public static string GetDevicesBufferEnumeration(LOCATEDEVICES locateDev, string localMac)
        {
            string devicesBuffer = "";
            int result = EnumerateDevices(locateDev, localMac);
            // The buffer is fetched only after a positive device count. With no hits the empty
            // string is returned and GetDevicesBuffer is not called.
            if (result > 0)
            {
                GetDevicesBuffer(out devicesBuffer);
                return devicesBuffer;
            }
            //devicesBuffer= {"id_0":{ devDescriptor},"id_1":{ device},"id_2":{ device},......."id_n":{ device}}  
            return devicesBuffer;
        }

        /// <summary>
        /// Read Tag but set size call back. Data is set through out
        /// </summary>
        /// <param name="data">Data structure from which query a read back</param>
        /// <param name="timeout">time to wait for data to return in milliseconds</param>
        /// <returns>return bool value for read ok or not</returns>
        public static int readTAG_Size(DATAFORREADTAGS data, int timeout)
        {
            // The out arguments write straight into the object's fields, so values from any
            // earlier read are replaced.
            data.lenData = ReadTAG(timeout, out data.mac, out data.tags, out data.remote_ip, out data.local_mac, out data.data);
            return data.lenData;
        }

        /// <summary>
        /// To check BELBEDEX/NORVIDOR application ports usage. Returns arrays of ports_id corresponding to ports_state and whoUse
        /// </summary>
        /// <returns>Returns how many applications are using ports, -1 if no applications found</returns>
        public static FensaRa.Uptk.PortsUseReport CheckUPTKPortsInUse()
        {
            uint activesCount;
            IntPtr ports, pid, state;
            // The three arrays share one length, activesCount. Mono cannot marshal out arrays
            // sized by another parameter, so they come as pointers and are copied here.
            if(CheckUPTKPortsInUse(out activesCount, out ports, out pid, out state))
            {
                return new FensaRa.Uptk.PortsUseReport(CopyAndFree(ports, activesCount), CopyAndFree(pid, activesCount), CopyAndFree(state, activesCount));
            }
            else
            {
                throw new Exception("Call to CheckUPTKPortsInUse failed");
            }
        }

        private static uint[] CopyAndFree(IntPtr p, uint count)
        {
            int[] v = new int[count];
            if (p != IntPtr.Zero)
            {
                Marshal.Copy(p, v, 0, (int)count);
                Marshal.FreeCoTaskMem(p);
            }
            return Array.ConvertAll(v, x => (uint)x);
        }

        #endregion

        /// <summary>
        /// Converts UTF8 encoded string to a UTF16 C# string
        /// </summary>
        /// <param name="str">UTF8 encoded byte value string as parameter</param>
        /// <returns>String in UTF16 (standard C# String format)</returns>
        public static string ToStringFromUTF8String(string str)
        {
            // Encoding.Default is the system ANSI code page on .NET Framework, so the result
            // depends on the machine's regional settings.
            byte[] utf8Bytes = Encoding.Default.GetBytes(str);
            char[] value = new char[Encoding.UTF8.GetCharCount(utf8Bytes, 0, utf8Bytes.Length)];
            Encoding.UTF8.GetChars(utf8Bytes, 0, utf8Bytes.Length, value, 0);
            return new string(value);
        }

        /// <summary>
        /// Converts a UTF16 C# string to a UTF8 encoded string
        /// </summary>
        /// <param name="str">C# string in UTF16 format</param>
        /// <returns>UTF8 encoded byte value string</returns>
        public static string ToUTF8StringFromString(string str)
        {
            byte[] utf8Bytes = Encoding.UTF8.GetBytes(str);
            // The character count is measured first so that the array exactly fits the decoded
            // ANSI text.
            char[] value = new char[Encoding.Default.GetCharCount(utf8Bytes, 0, utf8Bytes.Length)];
            Encoding.Default.GetChars(utf8Bytes, 0, utf8Bytes.Length, value, 0);
            return new string(value);
        }
    }

}
