using FensaRa.Uptk;

namespace BrinoRex
{
    /// <summary>
    /// Lock state of the site, as DiagnosticModel stores it and SecurityModel tests it. A locked
    /// system is LOCKED: SYSTEM_LOCKED is the same state under the name SecurityModel uses.
    /// </summary>
    public enum eSystemLockedStatus
    {
        NOTSET,
        UNLOCKED,
        PARTIALLY_UNLOCKED,
        LOCKED,
        SYSTEM_LOCKED = LOCKED
    }

    /// <summary>
    /// One configuration seen on the system: its system id, its timestamp, how many devices hold it
    /// and the device it is imported from.
    /// </summary>
    public class ConfigurationListItem
    {
        public long SystemId { get; set; }
        public long TimeStamp { get; set; }
        public int Devices { get; set; }
        public DeviceDescriptorExtended Owner { get; set; }

        public ConfigurationListItem(long systemId, long timeStamp, int devices, DeviceDescriptorExtended owner)
        {
            SystemId = systemId;
            TimeStamp = timeStamp;
            Devices = devices;
            Owner = owner;
        }
    }

    /// <summary>
    /// A device descriptor as the device lists show it.
    /// </summary>
    public class DeviceDescriptorExtended : UPTK_Extension.UPTK_Extension_Wrapper.descriptor
    {
        public bool isStupid()
        {
            return ConfigurationManager.isStupidDevice(model);
        }

        public string configTimestampAsString
        {
            get
            {
                if (configTimestamp <= 0)
                    return "";
                return UtilityClass.Utils.ConvertEpochToLocalTime(configTimestamp).ToString();
            }
        }
    }
}
