using System.Linq;

namespace IITShared
{
    /// <summary>
    /// Outcome of systemSettings.checkConsistency: rows 0-4 are addressing, IP address, netmask,
    /// gateway and DNS, as configured (cfgSettings) and as found on the adapter (nwkSettings).
    /// A row counts as ok until the check marks it failed.
    /// </summary>
    public class systemSettingsInfo
    {
        public string AdapterMAC;
        public string[] cfgSettings = { "- - -", "- - -", "- - -", "- - -", "- - -" };
        public string[] nwkSettings = { "- - -", "- - -", "- - -", "- - -", "- - -" };
        public bool[] isOk = { true, true, true, true, true };

        public systemSettingsInfo(string adapterMAC)
        {
            AdapterMAC = adapterMAC;
        }

        public bool isValid()
        {
            return isOk.All(ok => ok);
        }

        public string dump()
        {
            string s = "Network settings check on adapter " + AdapterMAC + ":";
            for (int i = 0; i < isOk.Length; i++)
            {
                s += "\n  " + i + ": configuration=" + cfgSettings[i] + " adapter=" + nwkSettings[i] + (isOk[i] ? " ok" : " KO");
            }
            return s;
        }
    }
}
