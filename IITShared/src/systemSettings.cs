/*
 * Checks whether the network settings held in this object agree with the live IPv4 state of the
 * host adapter whose MAC address matches the interface selected in UPTKManager. checkConsistency
 * finds that adapter, collects its gateway and DNS addresses, and fills a systemSettingsInfo with
 * one row per setting: configured value, live value and a pass flag. The live address and mask
 * come from getLiveIPAddress and getLiveNetmask. The result is logged through result.dump(), and
 * the return value is result.isValid(). Static helpers pack dotted IPv4 strings into UInt32,
 * compare two addresses under a mask, and build a suggested address from the mask and the gateway.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using USharpShared;
using FensaRa.Uptk;

namespace IITShared
{
    /// <summary>
    /// Holds all configuration AddressSettings and can perform some basic checks on parameters consistency 
    /// </summary>
    public class systemSettings
    {
        #region Properties
        public string Language { get; set; }
        public string Timezone { get; set; }
        public string AddressingType { get; set; }
        public string NetworkSettings { get; set; }
        public string NetworkMask { get; set; }
        public string Gateway { get; set; }
        public string DNS { get; set; }
        public string IP { get; set; }
        #endregion

        #region Constructors
        /// <summary>
        /// Default constructor
        /// </summary>
        public systemSettings()
        {
            // IP is not in this chain, so after this constructor it remains null while every other
            // property is "".
            Language = Timezone = AddressingType = NetworkSettings = NetworkMask = Gateway = DNS = "";
        }

        /// <summary>
        /// Full constructor
        /// </summary>
        /// <param name="l">Language</param>
        /// <param name="tz">TimeZone</param>
        /// <param name="at">AddressingType</param>
        /// <param name="ns">Dhcp or static config for network settings</param>
        /// <param name="nm">Net mask</param>
        /// <param name="gw">Gateway IP address</param>
        /// <param name="dns">DNS IP address</param>
        /// <param name="ip">IP address</param>
        public systemSettings(string l, string tz, string at, string ns,
            string nm, string gw, string dns, string ip)
        {
            this.Language = l;
            this.Timezone = tz;
            this.AddressingType = at;
            this.NetworkSettings = ns;
            this.NetworkMask = nm;
            this.Gateway = gw;
            this.DNS = dns;
            this.IP = ip;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Check consistency of network-related params
        /// </summary>
        /// <param name="result">A struct containing check outcome</param>
        /// <returns>True if all network params are compatibles, False otherwise</returns>
        public bool checkConsistency(out systemSettingsInfo result)
        {
            // When no interface is selected or no adapter matches, this empty result goes straight
            // to dump() and isValid() unchanged.
            result = new systemSettingsInfo("");

            InterfaceDefinition sel = UPTKManager.Instance.SelectedInterface;

            if (sel != null)
            {
                NetworkInterface[] nics = NetworkInterface.GetAllNetworkInterfaces();
                IPGlobalProperties.GetIPGlobalProperties();
                NetworkInterface ni = null;

                // ---- I know what I want, just check it
                result.AdapterMAC = sel.MacAddr;

                // Declared outside the loop, so an adapter that reports an empty physical address
                // is compared using the previous adapter's formatted MAC.
                string macAddress = "";
                bool dhcp_dns_is_included = true;
                bool dhcp_gateway_is_included = true;
                string dhcpDNSs = "";
                foreach (NetworkInterface netInterface in nics)
                {
                    String macAddr = netInterface.GetPhysicalAddress().ToString();
                    if (macAddr != null && macAddr != "")
                    {
                        // GetPhysicalAddress().ToString() yields bare hex digits, e.g.
                        // "0A1B2C3D4E5F", which become "0A:1B:2C:3D:4E:5F" to match the colon form
                        // of sel.MacAddr; the comparison below is exact and case-sensitive.
                        macAddress = macAddr.Substring(0, 2) + ":" + macAddr.Substring(2, 2) + ":" + macAddr.Substring(4, 2)
                            + ":" + macAddr.Substring(6, 2) + ":" + macAddr.Substring(8, 2) + ":" + macAddr.Substring(10, 2);
                    }
                    // The loop stops at the first adapter that has the selected MAC and supports
                    // IPv4, so ni stays null when none qualifies.
                    if (macAddress.Equals(sel.MacAddr) && netInterface.Supports(NetworkInterfaceComponent.IPv4))
                    {
                        ni = netInterface;
                        break;
                    }
                }
                if (ni != null)
                {

                    IPInterfaceProperties p = ni.GetIPProperties();
                    IPv4InterfaceProperties propertyv4 = p.GetIPv4Properties();
                    if (propertyv4 != null)
                    {
                        IPAddressCollection dns = p.DnsAddresses;
                        // A blank or unparseable DNS leaves dhcp_dns_is_included true, so the DNS
                        // row then reports OK.
                        if (DNS != "")
                        {
                            if (System.Net.IPAddress.TryParse(DNS, out System.Net.IPAddress ip_dns))
                            {
                                dhcp_dns_is_included = dns.Contains(ip_dns);
                            }
                        }


                        if (Gateway != "")
                        {
                            if (System.Net.IPAddress.TryParse(Gateway, out System.Net.IPAddress gateway))
                            {
                                // Once Gateway parses, the flag starts false and becomes true only
                                // if the adapter lists that gateway, matched by string form.
                                dhcp_gateway_is_included = false;
                                foreach (GatewayIPAddressInformation gw in p.GatewayAddresses)
                                {
                                    if (gw.Address.ToString() == Gateway)
                                    {
                                        dhcp_gateway_is_included = true;
                                    }
                                    if (dhcpDNSs.Length > 0)
                                    {
                                        dhcpDNSs += "; ";
                                    }
                                    dhcpDNSs += gw.Address.ToString();
                                }
                            }
                            // "- - -" marks an adapter with no gateways; if Gateway is blank this
                            // step is skipped and the string stays "".
                            if (dhcpDNSs.Length == 0)
                            {
                                dhcpDNSs = "- - -";
                            }
                        }
                        // - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - -

                        // Check results
                        if (NetworkSettings == "1")   // DHCP
                        {
                            // Rows are indexed 0 addressing mode, 1 IP address, 2 netmask, 3
                            // gateway, 4 DNS; in DHCP mode the configured IP, mask and gateway
                            // show as "- - -".
                            result.cfgSettings[0] = T.getText("STR_IPADDRESSING_DYNAMIC");
                            result.nwkSettings[0] = T.getText("STR_IPADDRESSING_DYNAMIC");
                            // In DHCP mode rows 0 to 3 all fail together when the adapter is
                            // statically addressed, and rows 1 to 3 pass otherwise.
                            if (!propertyv4.IsDhcpEnabled)
                            {
                                result.nwkSettings[0] = T.getText("STR_IPADDRESSING_STATIC");
                                result.isOk[0] = false;

                                result.cfgSettings[1] = "- - -";
                                result.nwkSettings[1] = getLiveIPAddress(p);
                                result.isOk[1] = false;

                                result.cfgSettings[2] = "- - -";
                                result.nwkSettings[2] = getLiveNetmask(p);
                                result.isOk[2] = false;

                                result.cfgSettings[3] = "- - -";
                                result.nwkSettings[3] = dhcpDNSs;
                                result.isOk[3] = false;
                            }
                            else
                            {
                                result.cfgSettings[1] = "- - -";
                                result.nwkSettings[1] = getLiveIPAddress(p);
                                result.isOk[1] = true;

                                result.cfgSettings[2] = "- - -";
                                result.nwkSettings[2] = getLiveNetmask(p);
                                result.isOk[2] = true;

                                result.cfgSettings[3] = "- - -";
                                result.nwkSettings[3] = dhcpDNSs;
                                result.isOk[3] = true;
                            }
                        }
                        else if (NetworkSettings == "2") //static
                        {
                            // For any NetworkSettings value other than "1" or "2", rows 0 to 3
                            // keep their initial contents and only the DNS row below is filled.
                            result.cfgSettings[0] = T.getText("STR_IPADDRESSING_STATIC");
                            result.nwkSettings[0] = T.getText("STR_IPADDRESSING_STATIC");
                            if (propertyv4.IsDhcpEnabled)
                            {
                                result.isOk[0] = false;
                                result.nwkSettings[0] = T.getText("STR_IPADDRESSING_DYNAMIC");
                            }

                            result.cfgSettings[1] = IP;
                            result.nwkSettings[1] = getLiveIPAddress(p);
                            result.isOk[1] = result.nwkSettings[1] == result.cfgSettings[1];

                            result.cfgSettings[2] = NetworkMask;
                            result.nwkSettings[2] = getLiveNetmask(p);
                            result.isOk[2] = result.cfgSettings[2] == result.nwkSettings[2];

                            result.cfgSettings[3] = Gateway;
                            result.nwkSettings[3] = dhcpDNSs;
                            // Passes when the configured gateway is one of the adapter's gateways,
                            // or when Gateway is blank or unparseable.
                            result.isOk[3] = dhcp_gateway_is_included;
                        }

                        // The DNS row reads OK unless a configured DNS address is absent from the
                        // adapter's DNS list, in which case both columns describe the missing
                        // server.
                        result.nwkSettings[4] = T.getText("STR_OK");
                        if (!dhcp_dns_is_included)
                        {
                            result.cfgSettings[4] = DNS;
                            result.nwkSettings[4] = T.getText("STR_DNS_NOT_INCLUDED", new string[] { DNS });
                        }
                    }
                }
            }

            Logger.log(result.dump());
            return result.isValid();
        }

        private string getLiveIPAddress(IPInterfaceProperties p)
        {
            string ipAddr = "0.0.0.0";
            foreach (UnicastIPAddressInformation info in p.UnicastAddresses)
            {
                if (info.Address.AddressFamily == AddressFamily.InterNetwork && info.Address.ToString() != "0.0.0.0")
                {
                    ipAddr = info.Address.ToString();
                    break;
                }
            }
            return ipAddr;
        }

        private string getLiveNetmask(IPInterfaceProperties p)
        {
            var netmask = IPAddress.Parse("0.0.0.0");
            foreach (UnicastIPAddressInformation info in p.UnicastAddresses)
            {
                if (info.Address.AddressFamily == AddressFamily.InterNetwork)
                {
                    netmask = info.IPv4Mask;
                    break;
                }
            }
            return netmask.ToString();
        }

        private static bool CheckWhetherInSameNetwork(string firstIP, string subNet, string secondIP)
        {
            UInt32 ipAddress = ConvertIPToUint(subNet);
            UInt32 ipAddress1 = ConvertIPToUint(firstIP);
            UInt32 ipAddress2 = ConvertIPToUint(secondIP);

            UInt32 network1 = ipAddress1 & ipAddress;
            UInt32 network2 = ipAddress2 & ipAddress;

            if (network1 == network2)
            {
                return true;
            }
            return false;
        }

        public static UInt32 ConvertIPToUint(string ipAddress)
        {
            byte[] senderBytes = IPAddress.Parse(ipAddress).GetAddressBytes();
            return (UInt32)((((UInt32)senderBytes[3]) << 24) + (((UInt32)senderBytes[2]) << 16) + (((UInt32)senderBytes[1]) << 8) + ((UInt32)senderBytes[0]));
        }

        private string suggestCompatibleIPAddress()
        {
            // Returned as is when NetworkMask or Gateway fails to parse.
            string ip = "UNKNOWN";
            string t = "";                              // temporary output string
            IPAddress subnetMask;
            IPAddress gateway;

            if (IPAddress.TryParse(NetworkMask, out subnetMask) && IPAddress.TryParse(Gateway, out gateway))
            {
                for (int i = 0; i < 4; i++)
                {
                    byte sm = subnetMask.GetAddressBytes()[i];
                    // Each gateway octet is masked; a non-zero network octet is copied into the
                    // suggestion.
                    byte gw = (byte)(gateway.GetAddressBytes()[i] & sm);
                    if (gw > 0)
                    {
                        t += gw.ToString();
                    }
                    else
                    {
                        t += ((byte)(~sm) - 1).ToString();
                    }
                    if (i < 3)
                    {
                        t += ".";
                    }
                }
                ip = t;
            }
            return ip;
        }
        #endregion
    }
}
