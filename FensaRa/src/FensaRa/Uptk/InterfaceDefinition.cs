using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace FensaRa.Uptk
{
    /// <summary>
    /// The PC network adapter the UPTK session runs on (UPTKManager.SelectedInterface): its
    /// addresses, the names passed to StartProvisioning and the topologic code of the PC.
    /// MacAddr is upper case with colons ("00:1A:2B:3C:4D:5E"), the form the callers compare.
    /// </summary>
    public class InterfaceDefinition
    {
        public string MacAddr { get; set; } = "";
        public string IpAddr { get; set; } = "";
        public string SubNet { get; set; } = "";
        public string Name { get; set; } = "";
        public string Description { get; set; } = "";
        public string Version { get; set; } = "";
        public string TopoCodeSite { get; set; } = "";
        public string TopoCodeBlock { get; set; } = "";
        public string TopoCodeStair { get; set; } = "";
        public string TopoCodeFloor { get; set; } = "";
        public string TopoCodeApt { get; set; } = "";
        public string TopoCodeDevice { get; set; } = "";
        public bool IsConnected { get; set; }

        public override string ToString()
        {
            return Name + " (" + IpAddr + ")";
        }

        /// <summary>
        /// The adapters that are up and have an IPv4 address, one entry per address; the loopback
        /// adapter comes last.
        /// </summary>
        public static List<InterfaceDefinition> getLocalInterfaces()
        {
            List<InterfaceDefinition> list = new List<InterfaceDefinition>();
            List<InterfaceDefinition> loopback = new List<InterfaceDefinition>();
            foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
            {
                bool isLoopback = ni.NetworkInterfaceType == NetworkInterfaceType.Loopback;
                if (ni.OperationalStatus != OperationalStatus.Up && !isLoopback)
                    continue;
                byte[] mac = ni.GetPhysicalAddress().GetAddressBytes();
                string macAddr = "";
                for (int i = 0; i < 6; i++)
                    macAddr += (i > 0 ? ":" : "") + (i < mac.Length ? mac[i] : 0).ToString("X2");
                foreach (UnicastIPAddressInformation ua in ni.GetIPProperties().UnicastAddresses)
                {
                    if (ua.Address.AddressFamily != AddressFamily.InterNetwork)
                        continue;
                    InterfaceDefinition def = new InterfaceDefinition();
                    def.MacAddr = macAddr;
                    def.IpAddr = ua.Address.ToString();
                    def.SubNet = ua.IPv4Mask != null ? ua.IPv4Mask.ToString() : "255.0.0.0";
                    def.Name = ni.Name;
                    def.Description = ni.Description;
                    (isLoopback ? loopback : list).Add(def);
                }
            }
            list.AddRange(loopback);
            return list;
        }
    }
}
