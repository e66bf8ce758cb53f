using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using System.Net;
using FensaRa.Uptk;
using System.Globalization;
using System.Text.RegularExpressions;
using USharpShared;

namespace IITShared.IPerFWInfo
{
    /// <summary>
    /// Single instance created through create(); releases stays null until readInfoFromServer() has
    /// run.
    /// </summary>
    public class IPerFWInfoManager
    {

        private const bool enableLogging = false;
        public static IPerFWInfoManager Instance;

        public Releases releases;
        public class IPerRelease
        {
            /// <summary>
            /// Set when the device's current firmware matches the expected one; a false value means
            /// the release was picked for the device model but a firmware update is needed.
            /// </summary>
            public bool perfectMatch = false;       // This flag is used to inform callers that this                                          
            // release was selected for the provided device but
            // that this release does not match triplet M-V-F of the target.
            // Hence there will be a need for a new software version.
            public string realm = "";
            public string family = "";

            public string expectedFW = "";
            public string currentFW = "";

            public string[] mupURLs = new string[] { };
            public string iitURL = "";

            public string displayName = "";
            public string uptkVersion = "";
            public string sclVersion = "";

            public IPerRelease(string r, string f,
                string eFW, string cFW, string n)
            {
                realm = r;
                family = f;

                expectedFW = eFW;
                currentFW = cFW;
                // A prefix test, so expected "1.2" also counts as a match for current "1.2.10".
                perfectMatch = currentFW.StartsWith(expectedFW);

                displayName = n;

                uptkVersion = sclVersion = "";
            }

            public IPerRelease(string r, string f,
                 string[] mup_urls, string IITUrl, string n, string uptk, string scl)
            {
                realm = r;
                family = f;

                expectedFW = "";
                currentFW = "";
                // Release-level entries have no device firmware to compare, so they always count
                // as a perfect match.
                perfectMatch = true;

                mupURLs = mup_urls;
                iitURL = IITUrl;

                displayName = n;

                uptkVersion = uptk;
                sclVersion = scl;
            }
        }

        // ------------------
        public List<Release> getAllNorviDorReleases(string runLevel)
        {
            List<Release> l = new List<Release>();

            foreach (Release r in releases.Release)
            {
                // Realm and status are compared exactly and case-sensitively here, while
                // getAllNorviDorReleaseFamilies treats the level keys case-insensitively.
                if (r.Realm == "NorviDor" && r.Latest_version.Status == runLevel)
                {
                    l.Add(r);
                }
            }
            return l;
        }

        public Release hasRelease(Release r, string runlevel)
        {
            string fam = r.Family;

            List<Release> refs = getAllNorviDorReleases(runlevel);
            foreach (Release f in refs)
            {
                if (f.Family == fam)
                {
                    return f;
                }
            }
            return null;
        }

        // ------------------
        public List<Release> getAllNorviDorReleaseFamilies(string runLevel)
        {
            var Releases = new Dictionary<string, List<Release>>(StringComparer.OrdinalIgnoreCase)
            {
                ["release"] = getAllNorviDorReleases("release"),
                ["qac"] = getAllNorviDorReleases("qac"),
                ["debug"] = getAllNorviDorReleases("debug")
            };

            // Fallback order for each family: debug accepts debug, then qac, then release; qac
            // accepts qac, then release; any other value accepts release only.
            string[] order = runLevel.Equals("debug", StringComparison.OrdinalIgnoreCase)
                ? new[] { "debug", "qac", "release" }
                : (runLevel.Equals("qac", StringComparison.OrdinalIgnoreCase)
                    ? new[] { "qac", "release" }
                    : new[] { "release" });

            var ByLevelBestPerFamily = new Dictionary<string, Dictionary<string, Release>>(StringComparer.OrdinalIgnoreCase);

            foreach (var kv in Releases)
            {
                // Group by "family key" (compare-by-value), pick best per family within this level
                ByLevelBestPerFamily[kv.Key] = kv.Value
                    .GroupBy(r => GetFamilyKey(r), StringComparer.OrdinalIgnoreCase)
                    .ToDictionary(g => g.Key, g => ChooseBestWithinSameRunLevel(g), StringComparer.OrdinalIgnoreCase);
            }

            // Families found only at levels outside the order set are still counted here, but they
            // get no chosen release and are dropped below.
            var AllKeys = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var lvl in Releases.Keys)
                foreach (var r in Releases[lvl])
                    AllKeys.Add(GetFamilyKey(r));

            var Result = new List<Release>(AllKeys.Count);

            foreach (string fam in AllKeys)
            {
                Release chosen = null;
                foreach (string lvl in order)
                {
                    if (ByLevelBestPerFamily[lvl].TryGetValue(fam, out chosen))
                        break;
                }

                if (chosen != null)
                    Result.Add(chosen);
            }

            return Result;
        }

        private static string GetFamilyKey(Release r)
        {
            return r.Family;
        }

        private static Release ChooseBestWithinSameRunLevel(IEnumerable<Release> candidates)
        {
            // Versions are compared as strings, so "10.0" sorts below "9.0".
            return candidates
                .OrderByDescending(r => r.Latest_version.Version)
                .First();
        }


        public IITZip getOfficialIITReleaseForFamily(string family, 
            string runLevel)
        {
            IITZip res = null;
            //if family == 2.2.0-23, return manual one
            if (family == "2.2.0-23")
            {
                //2.2.0-30
                res = new IITZip();
                res.Url = new Uri(new Uri(mServerUrl), "NorviDor-2.2.0-23/release/BrinoRex2.2.0-30.zip").AbsoluteUri;
                res.Text = "2.2.0-30";
                return res;
            }


            List<Release> candidates = getAllNorviDorReleaseFamilies(runLevel);
            for (int i = 0; i < candidates.Count; i++)
            {
                if (candidates[i].Family == family)
                {
                    res = candidates[i].IIT_Info;
                    break;
                }
            }

            // If the requested run level fails for whatever reason, 
            // try to "rescue" something is production
            if (res == null && runLevel != "release")
            {
                // Try to find release
                candidates = getAllNorviDorReleaseFamilies("release");
                for (int i = 0; i < candidates.Count; i++)
                {
                    if (candidates[i].Family == family)
                    {
                        res = candidates[i].IIT_Info;
                        break;
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Create a new instance of IPerFWInfoManager
        /// </summary>
        /// <param name="appPath">Absolute path where running App is located</param>
        public static void create(string appPath)
        {
            // Only the first call takes effect; later calls with another appPath are ignored.
            if (Instance == null)
            {
                Instance = new IPerFWInfoManager(appPath);
            }
        }


        // The setting "firmwareServerUrl" (shared by the launcher and BrinoRex) overrides the server.
        private string mServerUrl = SharedGlobal.SettingsManager.GetAppSetting<string>("firmwareServerUrl", "https://firmware.example/Releases/getManifest.php");
        private string MANIFEST_LOCAL_PATH = "";

        private string mStartupPath = "";

        private IPerFWInfoManager(string appPath)
        {
            mStartupPath = appPath;
            MANIFEST_LOCAL_PATH = System.IO.Path.Combine(mStartupPath, "manifest.xml");
        }


        /// <summary>
        /// Set IPer Firmware Info server URL programmatically
        /// </summary>
        /// <param name="u">New URL to be used</param>
        public void setServerUrl(string u)
        {
            mServerUrl = u;
        }


        private bool mReady = false;
        /// <summary>
        /// Read and download IPer Firmware Info manifest file from remote server
        /// </summary>
        /// <returns>True if manifest file was successfully read/updated, False otherwise</returns>
        public bool readInfoFromServer()
        {
            // The download result is ignored; on failure, parsing falls back to whatever
            // manifest.xml is already on disk; with none (or an unreadable one) there are no
            // releases and the result is false.
            downloadManifestFile(mServerUrl, MANIFEST_LOCAL_PATH);
            try
            {
                releases = FromXml<Releases>(MANIFEST_LOCAL_PATH, out mReady);
            }
            catch (Exception ex)
            {
                Logger.log("No firmware manifest: " + ex.Message);
                releases = new Releases();
                mReady = false;
            }
            return mReady;
        }

        /// <summary>
        /// Query IPer Firmware Info server to obtain info about expected FW for specified device
        /// </summary>
        /// <param name="device">Parameters holding the device to query</param>
        /// <returns>'null' if the request is invalid or some error occurred, details otherwise</returns>
        public IPerRelease getReleaseInfo(DeviceDescriptorForList device)
        {
            IPerRelease r = null;
            bool isCustomFw = false;
            if (mReady)
            {
                for (int i = 0; i < releases.Release.Count; i++)
                {
                    Release l = releases.Release[i];
                    for (int j = 0; j < l.Latest_version.Devices.Device.Count; j++)
                    {
                        Device d = l.Latest_version.Devices.Device[j];
                        // Every release listing this model is checked, and the last one whose
                        // regex matches wins.
                        if (d.Model.Equals(device.Model))
                        {
                            // Set once the model is listed anywhere, even if no version regex
                            // matches.
                            isCustomFw = true;
                            Regex rgx;
                            string ver = device.Ver;
                            rgx = new Regex(d.Regex);
                            if (rgx.Match(ver).Success)
                            {
                                Logger.log("OK\n");
                                r = new IPerRelease(l.Realm, l.Family, d.Text, ver, l.Latest_version.Version);
                                string dFw = d.Text.Replace("_ROOT", "");
                                string escapedDFw = Regex.Escape(dFw);
                                // The expected firmware, without a "_ROOT" suffix, must equal the
                                // device version exactly or be followed by "_" and any suffix,
                                // e.g. "3.1.2" matches "3.1.2_b7" but not "3.1.20".
                                rgx = new Regex("^" + escapedDFw + "(_.*)?$");
                                if (rgx.Match(ver).Success)
                                {
                                    r.perfectMatch = true;
                                }
                            }
                        }
                    }
                }
            }
            // A model that is listed but has no matching version gets a placeholder release with
            // realm set to the run level, so callers can tell a known model from an unknown one,
            // which gets null.
            if (r == null & isCustomFw)
            {
                //return fake release
                string runlevel = SharedGlobal.SettingsManager.GetAppSetting<string>("runLevel", null);
                string curFam = NorviDorFirmwareUtils.CURRENT_IIT_FAMILY;
                r = new IPerRelease(runlevel, "", "Bogus", device.Ver,
                     device.Ver);
            }
            return r;
        }

        /// <summary>
        /// Query IPer Firmware Info server to obtain info about a specific iPer release
        /// </summary>
        /// <returns>'null' if the request is invalid or some error occurred, details otherwise</returns>
        public IPerRelease getLatestWellKnownReleaseInfo()
        {
            IPerRelease r = null;
            Version minVer = new Version();
            if (mReady)
            {
                string runlevel = SharedGlobal.SettingsManager.GetAppSetting<string>("runLevel", null);
                for (int i = 0; i < releases.Release.Count; i++)
                {
                    bool add = false;
                    Release l = releases.Release[i];
                    // A run level other than release, qac or debug adds nothing, so the result is
                    // null.
                    if (runlevel == "release")
                    {
                        if (l.Latest_version.Status.Equals("release"))
                        {
                            add = true;
                        }
                    }
                    else if (runlevel == "qac")
                    {
                        if (l.Latest_version.Status.Equals("release") || l.Latest_version.Status.Equals("qac"))
                        {
                            add = true;
                        }
                    }
                    else if (runlevel == "debug")
                    {
                        add = true;
                    }
                    if (add == true)
                    {
                        // Keep track of the most recent IIT
                        Version testVer;
                        // The family is compared as a version, part by part: "2.2.0" is later than
                        // "2.1.10", and "2.2.0-23" reads as 2.2.0.23. A family that does not read as
                        // a version is never chosen.
                        Version.TryParse(l.Family.Replace("-", "."), out testVer);
                        if (testVer > minVer)
                        {
                            string IITUrl = "";
                            try
                            {
                                // A missing IIT_Info leaves the URL empty instead of failing the
                                // lookup.
                                IITUrl = l.IIT_Info.Url;
                            }
                            catch
                            {
                            }

                            r = new IPerRelease(l.Realm, l.Family, 
                                l.Latest_version.Url_mup, IITUrl, l.Latest_version.Version,
                                l.Latest_version.Uptk_version, l.Latest_version.Scl_version);
                            minVer = testVer;
                        }
                    }
                }
            }
            return r;
        }

        public IPerRelease getLatestWellKnownReleaseInfoForFamily(string family)
        {
            IPerRelease r = null;
            int minVer = 0;
            if (mReady)
            {
                string runlevel = SharedGlobal.SettingsManager.GetAppSetting<string>("runLevel", null);
                for (int i = 0; i < releases.Release.Count; i++)
                {
                    bool add = false;
                    Release l = releases.Release[i];
                    if (l.Family == family)
                    {
                        if (runlevel == "release")
                        {
                            if (l.Latest_version.Status.Equals("release"))
                            {
                                add = true;
                            }
                        }
                        else if (runlevel == "qac")
                        {
                            if (l.Latest_version.Status.Equals("release") || l.Latest_version.Status.Equals("qac"))
                            {
                                add = true;
                            }
                        }
                        else if (runlevel == "debug")
                        {
                            add = true;
                        }
                    }
                    if (add == true)
                    {
                        // Keep track of the most recent IIT
                        int testVer;
                        int.TryParse(l.Family.Replace(".", ""), out testVer);
                        // Using >= lets a later manifest entry with the same family value replace
                        // an earlier one, and it also lets unparsable families with value 0
                        // through.
                        if (testVer >= minVer)
                        {
                            string IITUrl = "";
                            try
                            {
                                IITUrl = l.IIT_Info.Url;
                            }
                            catch
                            {
                            }

                            r = new IPerRelease(l.Realm, l.Family,
                                l.Latest_version.Url_mup, IITUrl,
                                l.Latest_version.Version,
                                l.Latest_version.Uptk_version,
                                l.Latest_version.Scl_version
                                );
                            minVer = testVer;
                        }
                    }
                }
            }
            return r;
        }

        public DateTime getReleaseDate(Release rel)
        {
            DateTime res = DateTime.MinValue;
            CultureInfo invariant = CultureInfo.InvariantCulture;
            // Builds an M/D/Y string and parses it with a matching pattern; a malformed date
            // returns DateTime.MinValue.
            string rDate = rel.Latest_version.Release_date.Month + "/" + rel.Latest_version.Release_date.Day + "/" + rel.Latest_version.Release_date.Year;
            string formatString = "M/d/yyyy";
            try
            {
                res = DateTime.ParseExact(rDate, formatString, invariant);
            }
            catch
            {
            }
            return res;
        }

        public IPerRelease getWellKnownReleaseInfo(string v)
        {
            IPerRelease r = null;
            if (mReady)
            {
                for (int i = 0; i < releases.Release.Count; i++)
                {
                    Release l = releases.Release[i];
                    // The last entry with this family wins, whatever its status.
                    if (l.Family.Equals(v))
                    {
                        string IITUrl = "";
                        if (l.IIT_Info != null)
                        {
                             IITUrl = l.IIT_Info.Url;
                        }
                        r = new IPerRelease(l.Realm, l.Family, l.Latest_version.Url_mup, IITUrl,
                              l.Latest_version.Version, l.Latest_version.Uptk_version,
                              l.Latest_version.Scl_version);
                    }
                }
            }
            return r;
        }

        /// <summary>
        /// Download manifest file containing details about iPer Firmware Info
        /// </summary>
        /// <param name="destination">Absolute local file path where manifest file will be saved in</param>
        /// <returns></returns>
        private bool downloadManifestFile(string url, string destination)
        {
            bool d = false;
            try
            {
                string runlevel = SharedGlobal.SettingsManager.GetAppSetting<string>("runLevel", null);
                string cloudRegion = (SharedGlobal.SettingsManager.GetAppSetting<int>("cloudRegion", 0) == 1) ?
                                      "cn" : "eu";

                // The query adds the run level and the region, which is "cn" for cloudRegion 1 and
                // "eu" for anything else.
                url = url + "?version=v3&level="+runlevel+ "&region=" + cloudRegion;
                WebRequest request = WebRequest.Create(url);
                using (WebResponse response = request.GetResponse())
                {
                    using (Stream responseStream = response.GetResponseStream())
                    {
                        using (StreamReader stReader = new StreamReader(responseStream))
                        {
                            // An exception before this point keeps the previous manifest.xml,
                            // which then serves as the offline copy.
                            string content = stReader.ReadToEnd();
                            using (StreamWriter stWriter = new StreamWriter(destination))
                            {
                                stWriter.Write(content);
                                stWriter.Close();
                                stReader.Close();
                                d = true;
                            }
                        }
                    }
                }
            }
            catch
            {
                //OFFLINE situation, try to use local manifest if any
                destination = Path.Combine(mStartupPath, "manifest.xml");
                // On failure this reports success when a local copy exists, and returns false
                // otherwise.
                if (File.Exists(destination))
                {
                    d = true;
                }
            }
            return d;
        }

        /// <summary>
        /// Convert XML file into serializable object type
        /// </summary>
        /// <typeparam name="T">Type of serializable object</typeparam>
        /// <param name="url">Path where readable XML file is located</param>
        /// <returns>A serializable object initialized with data from XML file</returns>
        private T FromXml<T>(string url, out bool isOk)
        {
            T returnedXmlClass = default(T);

            isOk = false;

            // Throws if the file is missing or is not valid XML; isOk is true only after a
            // successful deserialize.
            using (System.IO.StreamReader reader = new System.IO.StreamReader(url))
            {
                returnedXmlClass = (T)new XmlSerializer(typeof(T)).Deserialize(reader);
                isOk = true;
            }


            return returnedXmlClass;
        }
    }
}
