using System;
using System.Collections.Generic;
using System.Linq;
using FensaRa.Uptk;
using IITShared.IPerFWInfo;
using UPTK_Extension;
using USharpShared;

namespace IITShared
{
    /// <summary>
    /// Detects the NorviDor version of the connected site: the devices UPTK has enumerated are
    /// matched to the releases of the firmware manifest (IPerFWInfoManager.getReleaseInfo).
    /// getNorviDorVersion gives "" (no device), T("STR_MIXED") + " [f1,f2]" (devices of several
    /// families, "?" for devices of no known release), T("STR_UNKNOWN") (no known release),
    /// "family?" (known family, some firmware not the official one) or "family".
    /// </summary>
    public class NorviDorFirmwareUtils
    {
        public static NorviDorFirmwareUtils Instance;
        public static string CURRENT_IIT_FAMILY = "3.5.0";

        public Dictionary<DeviceDescriptorForList, string> DeviceVersions = new Dictionary<DeviceDescriptorForList, string>();

        private string mNorviDorVersion = "";
        private string mDetectedVersionName = "";

        public static void create(string family)
        {
            CURRENT_IIT_FAMILY = family;
            if (Instance == null)
            {
                Instance = new NorviDorFirmwareUtils();
            }
        }

        /// <summary>
        /// Reads the devices of the last enumeration. toolsNotFound is set when none of them is a
        /// model the manifest knows.
        /// </summary>
        public void detectNorviDorVersion(ref bool toolsNotFound)
        {
            Dictionary<DeviceDescriptorForList, string> versions = new Dictionary<DeviceDescriptorForList, string>();
            List<string> families = new List<string>();
            List<string> names = new List<string>();
            bool perfect = true;

            foreach (DeviceDescriptorForList d in UPTKManager.Instance.ObjDevices.devicesList.ToList())
            {
                IPerFWInfoManager.IPerRelease r = IPerFWInfoManager.Instance.getReleaseInfo(d);
                if (r == null)
                {
                    continue;
                }
                // A listed model whose firmware matches no release comes back with no family.
                string family = r.family == "" ? "?" : r.family;
                if (!families.Contains(family)) families.Add(family);
                if (r.family != "" && !names.Contains(r.displayName)) names.Add(r.displayName);
                perfect = perfect && r.perfectMatch;
                versions[d] = r.family == "" ? "?" : r.displayName;
            }

            toolsNotFound = versions.Count == 0;
            DeviceVersions = versions;
            mDetectedVersionName = names.Count == 1 && families.Count == 1 ? names[0] : "";

            if (families.Count == 0)
            {
                mNorviDorVersion = "";
            }
            else if (families.Count > 1)
            {
                families.Sort((a, b) => a == "?" ? -1 : (b == "?" ? 1 : string.CompareOrdinal(a, b)));
                mNorviDorVersion = T.getText("STR_MIXED") + " [" + string.Join(",", families) + "]";
            }
            else if (families[0] == "?")
            {
                mNorviDorVersion = T.getText("STR_UNKNOWN");
            }
            else
            {
                mNorviDorVersion = families[0] + (perfect ? "" : "?");
            }
            Logger.log("Detected NorviDor version: " + mNorviDorVersion + " (" + versions.Count + " devices)");
        }

        public string getNorviDorVersion()
        {
            return mNorviDorVersion;
        }

        /// <summary>
        /// Release name (manifest version) of the detected family; "" when none or several.
        /// </summary>
        public string getDetectedNorviDorVersionName()
        {
            return mDetectedVersionName;
        }

        /// <summary>
        /// The family of the latest release offered at this run level: the version to upgrade to.
        /// </summary>
        public string getLatestNorviDorVersionName()
        {
            IPerFWInfoManager.IPerRelease r = IPerFWInfoManager.Instance.getLatestWellKnownReleaseInfo();
            return r == null ? "" : r.family;
        }

        public bool versionForFamilyAvailable(string family)
        {
            return IPerFWInfoManager.Instance.getLatestWellKnownReleaseInfoForFamily(family) != null;
        }

        /// <summary>
        /// System ids of the site's devices, the most frequent first (0 = unconfigured device).
        /// </summary>
        public long getSystemID(out long[] ids)
        {
            ids = UPTKManager.Instance.GetDescriptorListCopy()
                .Where(d => d.dev_type != UPTK_Extension_Wrapper.McastDevType.NORVIDOR_INSTALLER_TOOL && d.systemId >= 0)
                .GroupBy(d => d.systemId)
                .OrderByDescending(g => g.Count())
                .Select(g => g.Key)
                .ToArray();
            return ids.Length > 0 ? ids[0] : 0;
        }

        public long getSystemID()
        {
            long[] ids;
            return getSystemID(out ids);
        }

        /// <summary>
        /// True when configured devices belong to more than one system; ids holds those systems.
        /// </summary>
        public bool checkForMultipleSystemIDs(out long[] ids)
        {
            getSystemID(out ids);
            ids = ids.Where(id => id != 0).ToArray();
            return ids.Length > 1;
        }
    }
}
