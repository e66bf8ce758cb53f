using UPTK_Extension;

namespace FensaRa.Uptk
{
    /// <summary>
    /// One row of the device list UPTKManager keeps (ObjDevices.devicesList): the fields shown
    /// and compared, plus the descriptor it was last filled from.
    /// </summary>
    public class DeviceDescriptorForList
    {
        private UPTK_Extension_Wrapper.descriptor m_Descriptor;

        public int Id { get; set; }
        public string Mac { get; set; }
        public string Ip { get; set; }
        public string Model { get; set; }
        public string Ver { get; set; }
        public long Config_Ts { get; set; }

        public DeviceDescriptorForList(UPTK_Extension_Wrapper.descriptor dsc)
        {
            setFromDescriptor(dsc);
        }

        public void setFromDescriptor(UPTK_Extension_Wrapper.descriptor dsc)
        {
            m_Descriptor = dsc;
            Mac = dsc.mac_addr;
            Ip = dsc.ip_addr;
            Model = dsc.model;
            Ver = dsc.version;
            Config_Ts = dsc.configTimestamp;
        }

        public UPTK_Extension_Wrapper.descriptor getDeviceDescriptor()
        {
            return m_Descriptor;
        }
    }
}
