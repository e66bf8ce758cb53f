/*
 * Holds a server's MAC and IP; when the IP is non-empty, the constructor sets isOnMySubnet from
 * Utils.CheckWhetherInSameNetwork, comparing it against the selected interface's subnet and
 * address.
 */
using System;
using UtilityClass;
using FensaRa.Uptk;

namespace BrinoRex
{
    public class NorviDorServerInfo
    {
        public Boolean isConfigured;
        public string mac = "";
        public string ip = "";
        public Boolean isOnMySubnet = true;
        public NorviDorServerInfo(String m, String i)
        {
            this.mac = m;
            this.ip = i;
            // An empty IP skips the check, so isOnMySubnet keeps its default of true; i must not
            // be null, since its Length is read directly.
            if (this.ip.Length > 0)
            {
                var IfSelected = UPTKManager.Instance.SelectedInterface;
                this.isOnMySubnet = Utils.CheckWhetherInSameNetwork(this.ip, IfSelected.SubNet, IfSelected.IpAddr.ToString());
            }
        }
    }
}
