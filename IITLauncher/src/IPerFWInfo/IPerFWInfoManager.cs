/*
 * Fetches a release manifest over HTTP, keeps a local XML copy, and deserializes it into the
 * release model that the query methods read. A single instance is created through create(), and
 * readInfoFromServer must run before the lookups. They read the releases field it fills, and most
 * of them check the ready flag it sets. Lookups filter releases by realm, status and family, match
 * a device's model and firmware text against per-device regular expressions, or pick the newest
 * family by version number. Results come back as IPerRelease objects holding either a device's
 * expected and current firmware or a release's download locations.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using IPerFWInfo;
using USharpShared;
using System.Xml.Serialization;
using System.IO;
using System.Net;
using System.Diagnostics;
using System.Text.RegularExpressions;
using FensaRa.Uptk;

namespace IITLauncher.IPerFWInfo
{
    public class IPerFWInfoManager
    {
        /// <summary>
        /// Base address only. downloadManifestFile appends the version and level query string at
        /// each download, so a value given to setServerUrl should carry no query of its own.
        /// </summary>
        string mServerUrl = "https://uapk.belbedex.com/Releases/getManifest.php";
        /// <summary>
        /// Fixed next to the executable. The download overwrites it and readInfoFromServer always
        /// deserializes from here, so a previous copy is what is read when a download fails.
        /// </summary>
        string MANIFEST_LOCAL_PATH = Path.Combine(Application.StartupPath, "manifest.xml");

        public static IPerFWInfoManager Instance;

        public Releases releases;
        /// <summary>
        /// Set through the out argument of FromXml. Most lookups return null while it is false, but
        /// getAllNorviDorReleases and the methods built on it read releases without checking it.
        /// </summary>
        bool mReady = false;

        /// <summary>
        /// Returns the NorviDor releases whose latest-version status equals runLevel exactly. An
        /// unknown runLevel gives an empty list.
        /// </summary>
        public List<Release> getAllNorviDorReleases(string runLevel)
        {
            List<Release> ret = new List<Release>();
            // Needs releases to be filled by readInfoFromServer first; before that the loop
            // dereferences null.
            foreach (Release r in releases.Release)
            {
                if (r.Realm == "NorviDor" && r.Latest_version.Status == runLevel)
                {
                    ret.Add(r);
                }
            }

            return ret;
        }

        /// <summary>
        /// Returns the first release of the same family among those with the given status, or null
        /// if that family has none at that status.
        /// </summary>
        public Release hasRelease(Release r, string runlevel)
        {
            string family = r.Family;
            foreach (Release k in getAllNorviDorReleases(runlevel))
            {
                if (k.Family == family)
                {
                    return k;
                }
            }

            return null;
        }

        public List<Release> getAllNorviDorReleaseFamilies(string runLevel)
        {
            List<Release> ret = new List<Release>();

            //Here came the funniest logics, trust me
            List<Release> tutti = getAllNorviDorReleases("release");
            if (runLevel == "release")
            {
                ret = tutti;
            }
            else if (runLevel == "qac")
            {
                ret = tutti;
                // Replacing entries in place leaves releases untouched, since tutti is a new list
                // built by this call.
                for (int i=0;i<ret.Count;i++)
                {
                    Release r = hasRelease(ret[i], "qac");
                    if (r != null)
                        ret[i] = r;
                }
            }
            else if (runLevel == "debug")
            {
                ret = tutti;
                for (int i = 0; i < ret.Count; i++)
                {
                    Release r = hasRelease(ret[i], "debug");
                    if (r != null)
                        ret[i] = r;
                }
            }


            return ret;
        }

        public IITZip getOfficialIITReleaseForFamily(string family, string runLevel)
        {
            IITZip zip = null;


            // This family is answered with a fixed archive without consulting the manifest,
            // whatever the run level.
            if (family == "2.2.0-23")
            {
                //el caso llanero
                zip = new IITZip();
                zip.Url = @"https://uapk.belbedex.com/Releases/NorviDor-2.2.0-23/release/BrinoRex2.2.0-30.zip";
                zip.Text = "2.2.0-30";
                return zip;
            }

            List<Release> versions = getAllNorviDorReleaseFamilies(runLevel);
            for (int i = 0; i < versions.Count; i++)
            {
                if (versions[i].Family == family)
                {
                    zip = versions[i].IIT_Info;
                    break;
                }
            }

            // Falls back to the release-status entry when the family was not found, or when the
            // entry found at qac or debug has no IIT_Info. An unrecognized run level gets an empty
            // first list and so always reaches this fallback.
            if (zip == null && runLevel != "release")
            {
                versions = getAllNorviDorReleaseFamilies("release");
                for (int i = 0; i < versions.Count; i++)
                {
                    if (versions[i].Family == family)
                    {
                        zip = versions[i].IIT_Info;
                        break;
                    }
                }
            }

            return zip;

        }

        /// <summary>
        /// Creates the instance only once; later calls keep the existing one, with its server URL
        /// and loaded manifest.
        /// </summary>
        public static void create()
        {
            if (Instance == null)
            {
                Instance = new IPerFWInfoManager();
            }
        }



        public void setServerUrl(string u)
        {
            mServerUrl = u;
        }

        private IPerFWInfoManager()
        {
        }

        public  bool readInfoFromServer()
        {
            // The download result is not checked: the local file is deserialized whether it was
            // just written or left from an earlier run. If no file exists, the StreamReader in
            // FromXml throws and the exception reaches the caller.
            downloadManifestFile(mServerUrl, MANIFEST_LOCAL_PATH);
            releases = FromXml<Releases>(MANIFEST_LOCAL_PATH, out mReady);
            return mReady;
        }

        /// <summary>
        /// This method gets an IPerRelease class for a given device
        /// </summary>
        /// <param name="device">Device to consider, for instance model 1717.41_A64 with firmware Vers.02.09.0449</param>
        /// <returns></returns>
        public IPerRelease getReleaseInfo(DeviceDescriptorForList device)
        {
            Trace.Write("getReleaseInfo " + device.Model + " ("+device.Ver+")");
            IPerRelease ret = null;
            bool modelFoundButVersionWasNot = false;
            // Walks every release regardless of realm or status and returns the first device entry
            // with an equal model and a matching regex, so manifest order decides between
            // overlapping entries.
            if (mReady)
            {
                foreach (Release r in releases.Release)
                {
                    foreach (Device d in r.Latest_version.Devices.Device)
                    {

                        if (d.Model.Equals(device.Model))
                        {
                            modelFoundButVersionWasNot = true;

                            string fwVer = device.Ver;

                            Regex regex = new Regex(d.Regex);
                            Trace.Write("Checking " + d.Model + "\'s " + fwVer + " as possible version for " + r.Realm + "/"+r.Family+"/"+d.Model+"...");

                            if (regex.Match(fwVer).Success)
                            {
                                Trace.Write(@"OK" + "\n");
                                ret = new IPerRelease(r.Realm, r.Family, d.Text, fwVer);


                                // Sets perfectMatch when the firmware equals the expected text
                                // with any _ROOT removed, optionally followed by an underscore
                                // suffix. Example: expected 02.09.0449_ROOT becomes
                                // ^02\.09\.0449(_.*)?$, which matches 02.09.0449 and 02.09.0449_X
                                // but not 02.09.04490.
                                string escaped = Regex.Escape(d.Text.Replace("_ROOT", ""));

                                regex = new Regex("^" + escaped + "(_.*)?$");
                                if (regex.Match(fwVer).Success)
                                    ret.perfectMatch = true;


                                return ret;
                            }
                            else
                            {
                                Trace.Write(@"NO, sorry about that" + "\n");
                            }
                        }
                    }
                }
            }

            //Not able to identify the version, so we're stucked with the version the device is running
            if (ret == null & modelFoundButVersionWasNot)
                {
                    // Reached only when the model appeared but no regex matched, since a match
                    // returns early. The realm becomes the configured run level and the family
                    // stays empty. An unknown model, or a manifest that is not ready, returns null
                    // instead.
                    string runlevel = SharedGlobal.SettingsManager.GetAppSetting<string>("runLevel", null);

                    ret = new IPerRelease(runlevel, "" , "Bogus", device.Ver);//Modificato a causa di problemi sorti (vedi 1746.1 nel modello) le certificazioni mente!?
                }

            return ret;
        }

        public IPerRelease getLatestWellKnownReleaseInfo()
        {
            IPerRelease ret = null;
            // new Version() is 0.0, so any parsable family beats it. Because the loop needs
            // strictly greater, the first of several equal versions is kept.
            Version latest = new Version();
            if (mReady)
            {
                string currentRunlevel= SharedGlobal.SettingsManager.GetAppSetting<string>("runLevel", null);

                for (int channel = 0; channel < releases.Release.Count; channel++)
                {
                    Release r = releases.Release[channel];
                    bool ok = false;
                    // A release run level accepts only release status, qac accepts release or qac,
                    // and debug accepts every status. Any other or missing run level accepts none,
                    // which leaves the result null.
                    if(currentRunlevel=="release")
                    {
                        if (r.Latest_version.Status.Equals("release"))
                        {
                            ok = true;
                        }
                    }
                    else if(currentRunlevel=="qac")
                    {
                        if (r.Latest_version.Status.Equals("release") || r.Latest_version.Status.Equals("qac"))
                        {
                            ok = true;
                        }
                    }
                    else if (currentRunlevel == "debug")
                    {
                            ok = true;
                    }

                    if (ok)
                    {
                        Version val;
                        Version.TryParse(r.Family.Replace("-","."),out val);

                        if(val>latest)
                        {
                            string url = "";
                            // A release without IIT_Info throws here and keeps url empty instead
                            // of dropping the release.
                            try
                            {
                                url = r.IIT_Info.Url;
                            }
                            catch{}
                            ret = new IPerRelease(r.Realm, r.Family, r.Latest_version.Url_mup,url);
                            latest = val;
                        }
                    }
                   
                }
            }

            // Checked only in debug builds; elsewhere callers can receive null.
            Debug.Assert(ret != null,"getLatestWellKnownReleaseInfo must succeed");

            return ret;
        }

        public DateTime getReleaseDate(Release rel)
        {
            DateTime ret = DateTime.MinValue;
            CultureInfo provider = CultureInfo.InvariantCulture;
            // Builds the date as M/D/YYYY text and parses it with a matching pattern. If parsing
            // fails, DateTime.MinValue is returned.
            string str = rel.Latest_version.Release_date.Month + "/" + rel.Latest_version.Release_date.Day + "/" + rel.Latest_version.Release_date.Year;
            string format = "M/d/yyyy";
            try
            {
                ret = DateTime.ParseExact(str, format, provider);
            }
            catch
            {

            }

            return ret;

        }

        /// <summary>
        /// Gets info about the latest known release for a given family
        /// </summary>
        /// <param name="v">Family, 2.1.5-1</param>
        /// <returns></returns>
        public IPerRelease getWellKnownReleaseInfo(string v)
        {
            IPerRelease ret = null;
            if (mReady)
            {
                // The loop does not stop at the first match, so when several releases share the
                // family the last one in the manifest wins.
                foreach (Release r in releases.Release)
                {
                    if (r.Family.Equals(v))
                    {
                        // Passed as the IITUrl argument; stays empty when the release has no
                        // IIT_Info.
                        string mupUrl = "";
                        if (r.IIT_Info != null)
                        {
                            mupUrl = r.IIT_Info.Url;
                        }
                        ret =  new IPerRelease(r.Realm, r.Family, r.Latest_version.Url_mup, mupUrl);
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Carries either a device comparison (first constructor: expected and current firmware) or
        /// release download data (second constructor: mup and IIT URLs); fields the chosen
        /// constructor does not set keep their defaults.
        /// </summary>
        public class IPerRelease
        {

            public bool perfectMatch = false;
            public string realm = "";
            public string family = "";

            public string expectedFW = "";
            public string currentFW = "";
            public string[] mupURLs = new string[0];
            public string iitURL = "";

            public IPerRelease(string r, string f, string eFW, string cFW)
            {
                realm = r;
                family = f;
                expectedFW = eFW;
                currentFW = cFW;
                // A prefix test: expected 02.09 and current 02.09.0449 give true. getReleaseInfo
                // may later set it true through a stricter pattern as well.
                perfectMatch = currentFW.StartsWith(expectedFW);
            }

            public IPerRelease(string r, string f , string[] mup_urls, string IITUrl)
            {
                realm = r;
                family = f;
                expectedFW = "";
                currentFW = "";
                // Release-info results carry no firmware comparison, so they count as matching.
                perfectMatch = true;
                mupURLs = mup_urls;
                iitURL = IITUrl;
            }

        }

        bool downloadManifestFile(string url, string destination)
        {
            bool ret = false;
            try
            {
                string runLevel = SharedGlobal.SettingsManager.GetAppSetting<string>("runLevel", null);

                // A null run-level setting adds an empty level value, since string concatenation
                // treats null as empty.
                url = url + "?version=v2&level=" + runLevel;

                using (WebResponse response = WebRequest.Create(url).GetResponse())
                using (Stream stream = response.GetResponseStream())
                using (StreamReader reader = new StreamReader(stream))
                {
                    string content = reader.ReadToEnd();
                    // A StreamWriter opened on a path replaces any existing file, so a successful
                    // download always overwrites the earlier manifest.
                    using (StreamWriter writer = new StreamWriter(destination))
                    {
                        writer.Write(content);

                        writer.Close();
                    }
                    reader.Close();
                    ret = true;
                }
            }
            catch
            {
                // Any failure, whether in the request or in writing the file, returns true only if
                // a manifest file already exists at the startup path.
                destination = Path.Combine(Application.StartupPath, "manifest.xml");
                if (File.Exists(destination))
                    ret = true;
            }
            return ret;
        }

        /// <summary> Deserializes an object from the specified XML file. </summary>
        /// <param name="url">Path of the XML file.</param>
        /// <param name="isOk">
        /// Boolean value indicating result of invokation to this method. True if success, false if failed.
        /// </param>
        /// <returns>Deserialized object.</returns>
        T FromXml<T>(string url, out bool isOk)
        {
            T objectOut = default(T);
            isOk = false;
            // isOk is false before reading and becomes true only after deserialization returns.
            // Because readInfoFromServer passes the mReady field itself, a failed read leaves it
            // false while the exception propagates.
            using (StreamReader reader = new StreamReader(url))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(T));
                objectOut = (T)serializer.Deserialize(reader);
                isOk = true;
            }
            return objectOut;
        }
    }
}
