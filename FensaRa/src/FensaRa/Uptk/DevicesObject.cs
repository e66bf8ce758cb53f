using System.Collections.Generic;

namespace FensaRa.Uptk
{
    /// <summary>
    /// Statistics of the enumerated devices (UPTKManager.ObjDevices): count per device type
    /// (0..28) and per model, the device list, the latest configuration and key timestamps seen,
    /// and how many devices hold an older, the same or a newer configuration than the PC.
    /// </summary>
    public class DevicesObject
    {
        public int[] DeviceTypes = new int[(int)UPTK_Extension.UPTK_Extension_Wrapper.McastDevType.UNKNOWN_DEV_TYPE];
        public Dictionary<string, int> DeviceModels = new Dictionary<string, int>();
        public List<DeviceDescriptorForList> devicesList = new List<DeviceDescriptorForList>();
        public long m_LatestConfigTs;
        public long m_LatestKeyTs;
        public int countDevicesNotInConfig;
        public int countDevicesOlderConfig;
        public int countDevicesSameConfig;
        public int countDevicesNewerConfig;

        /// <summary>
        /// Clears the per-type and per-model counts and the configuration comparison counts; the
        /// device list and the latest timestamps are kept.
        /// </summary>
        public void resetCounters()
        {
            for (int i = 0; i < DeviceTypes.Length; i++)
                DeviceTypes[i] = 0;
            DeviceModels.Clear();
            countDevicesNotInConfig = 0;
            countDevicesOlderConfig = 0;
            countDevicesSameConfig = 0;
            countDevicesNewerConfig = 0;
        }
    }
}
