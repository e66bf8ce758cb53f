using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Windows.Forms;
using System.Xml.Linq;
using BrinoRex.Projects;
using FendaTia.BelbedexHttp;
using FensaRa.Uptk;
using IITShared;
using UPTK_Extension;
using USharpShared;

namespace BrinoRex
{
    /// <summary>
    /// The site configuration as BrinoRex reads it, on top of the shared device allow-lists of
    /// ConfigurationManagerLite: site name, the site's cloud id (NorviDorUID, the configuration's
    /// system id), and the IPerCloud (avatar) and call-manager (CMM/KXML) data. The site name is the
    /// project's. The avatar nodes, the cloud environment and region and the PC network settings are
    /// read from the project's configuration file, in the plain format the stand-ins write (stubs/uptk).
    /// </summary>
    public class ConfigurationManager : ConfigurationManagerLite
    {
        public enum eAvatarError
        {
            eAvatarErrorNone,
            eAvatarErrorNotVerified,
            eAvatarErrorNoCloud
        }

        public static event EventHandler NorviDorUIDAvailable;

        public string NorviDorUID = "";
        public string SiteName = "";
        private XDocument mCMMData;

        public static new ConfigurationManager instance()
        {
            return mInstance as ConfigurationManager;
        }

        /// <summary>
        /// Makes the manager of the current configuration (again, after new keys/configuration).
        /// </summary>
        public static bool create(bool reload)
        {
            if (instance() == null || reload)
                mInstance = new ConfigurationManager();
            onConfigurationLoaded();
            return true;
        }

        /// <summary>
        /// True when the selected adapter is up; otherwise tells the user to check the cable.
        /// </summary>
        public static bool checkCableConnection()
        {
            InterfaceDefinition sel = UPTKManager.Instance.SelectedInterface;
            // The adapters are listed as the selection was made, so their addresses read alike.
            bool up = sel != null && InterfaceDefinition.getLocalInterfaces().Any(i => i.MacAddr == sel.MacAddr);
            if (!up)
            {
                MessageBox.Show(T.getText("STR_ERROR_CABLE_DISCONNECTED"), T.getText("STR_ERROR"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return up;
        }

        public static string getSiteName()
        {
            if (instance() != null && instance().SiteName != "")
                return instance().SiteName;
            if (Project.Instance != null && Project.Instance.getProjectSettigs() != null)
                return Project.Instance.getProjectSettigs().siteName != "" ? Project.Instance.getProjectSettigs().siteName : Project.Instance.getProjectSettigs().projectName;
            return "";
        }

        /// <summary>
        /// Reads the site id of the loaded configuration again and announces it.
        /// </summary>
        public static void onConfigurationLoaded()
        {
            ConfigurationManager cm = instance();
            if (cm == null || Project.Instance == null)
                return;
            cm.SiteName = getSiteName();
            Project.Instance.getProjectSettigs().siteName = cm.SiteName;
            cm.getNorviDorUidFromSmartConfigLib();
            if (cm.NorviDorUID != "" && NorviDorUIDAvailable != null)
                NorviDorUIDAvailable(cm, EventArgs.Empty);
        }

        /// <summary>
        /// Keys and configuration are imported from the devices that hold a configuration; with a
        /// server only from the server.
        /// </summary>
        public static bool isConsideredForImportingKeysAndConfiguration(UPTK_Extension_Wrapper.descriptor dd)
        {
            return isConsideredForImportingKeysAndConfiguration(dd, Models.Instance.ModelApplication.getSystemMode() == ApplicationModel.SystemMode.SERVER_BASED_SYSTEM);
        }

        /// <summary>
        /// The devices whose UPTK version must match the others: those that take a configuration.
        /// </summary>
        public static bool isConsideredForUPTKAlignment(UPTK_Extension_Wrapper.descriptor dd)
        {
            return isConsideredForConfiguration(dd);
        }

        /// <summary>
        /// Smart devices run the full firmware (configuration, standard interface); the others
        /// (stupid devices) only take keys and maps.
        /// </summary>
        public static bool isSmartDevice(string model)
        {
            return isConsideredForConfiguration(new UPTK_Extension_Wrapper.descriptor { model = model });
        }

        public static bool isStupidDevice(string model)
        {
            return !isSmartDevice(model);
        }

        /// <summary>
        /// Two UPTK versions work together when major and minor match ("3.5.1" with "3.5.7").
        /// </summary>
        public static bool isUPTKCompatible(string v1, string v2)
        {
            string[] a = (v1 ?? "").Split('.');
            string[] b = (v2 ?? "").Split('.');
            return a.Length >= 2 && b.Length >= 2 && a[0] == b[0] && a[1] == b[1];
        }

        /// <summary>
        /// The site id on the cloud: the configuration's system id (its creation timestamp).
        /// </summary>
        public void getNorviDorUidFromSmartConfigLib()
        {
            long systemId = Project.Instance != null ? Project.Instance.getProjectSettigs().systemId : 0;
            if (systemId <= 0)
                systemId = UPTK_Extension_Wrapper.GetConfigCreationTimeStamp();
            NorviDorUID = systemId > 0 ? systemId.ToString() : "";
            if (Project.Instance != null && NorviDorUID != "")
                Project.Instance.getProjectSettigs().norviDorUID = NorviDorUID;
        }

        /// <summary>
        /// The cloud answers on its host: a TCP connection to it is the internet check.
        /// </summary>
        public bool CheckForInternetConnection()
        {
            try
            {
                Uri uri = BelbedexHttpClient.Client.BaseAddress;
                using (TcpClient c = new TcpClient())
                {
                    return c.ConnectAsync(uri.Host, uri.Port).Wait(5000) && c.Connected;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The cloud environment (run level) and region the site's configuration was made for: its
        /// "env=" and "region=" (eu, cn) lines. False (unknown) when it has none: no check.
        /// </summary>
        public bool GetEnvironmentAndRegionFromUPTK(ref int region, ref string level)
        {
            string[] lines = configurationLines();
            string env = lineValue(lines, "env");
            if (env == null)
                return false;
            level = env;
            region = lineValue(lines, "region") == "cn" ? BelbedexHttpClient.BELBEDEX_CLOUD_REGION_CHINA : BelbedexHttpClient.BELBEDEX_CLOUD_REGION_EU;
            return true;
        }

        /// <summary>
        /// The PC network settings the configuration asks for: its "pcaddressing=" (dhcp, static),
        /// "pcip=", "pcnetmask=", "pcgateway=", "pcdns=", "pclanguage=" and "pctimezone=" lines; none
        /// gives empty settings (nothing to check).
        /// </summary>
        public override systemSettings getSystemSettingsFromConfiguration()
        {
            string[] lines = configurationLines();
            string addressing = lineValue(lines, "pcaddressing") ?? "";
            mSystemSettings = new systemSettings(lineValue(lines, "pclanguage") ?? "", lineValue(lines, "pctimezone") ?? "", addressing,
                addressing == "dhcp" ? "1" : addressing == "static" ? "2" : "",
                lineValue(lines, "pcnetmask") ?? "", lineValue(lines, "pcgateway") ?? "", lineValue(lines, "pcdns") ?? "", lineValue(lines, "pcip") ?? "");
            return mSystemSettings;
        }

        /// <summary>
        /// Token shared for the IPerCloud test mode: the cloud's sharing token of the site's avatar
        /// channel (the KXML's channel 1 of the site, "&lt;site id&gt;_1" on the cloud); "" without one.
        /// </summary>
        public string GetSharingToken()
        {
            BelbedexCloudShare share = BelbedexCloudShare.getInstance();
            if (share == null || share.GetSiteID() < 0 || !hasAvatarNodes())
                return "";
            FendaTia.JSONElements.JSONChannel channel = new FendaTia.JSONElements.JSONChannel(1, getSiteName(), "", "1") { channel_id = share.GetSiteID() + "_1" };
            // Under the wait window, as the other cloud calls: the call waits on a thread of its own while the
            // caller's loop runs, so continuations the call posts to the caller's thread still run.
            try
            {
                ZalneTro.WaitWindow.Show((s, e) => BelbedexCloudChannel.GetSharingToken(channel).GetAwaiter().GetResult(), T.getText("STR_CONNECTING"), true);
            }
            catch (Exception)
            {
                return "";
            }
            return channel.sharing_token ?? "";
        }

        /// <summary>
        /// The lines of the project's configuration file, read at each question (the file changes under
        /// the manager): its IPerCloud (avatar) nodes are the "avatarnodes=" line (device MACs separated
        /// by commas), its test mode the "avatartestmode=1" line.
        /// </summary>
        private string[] configurationLines()
        {
            string path = Project.Instance != null ? Project.Instance.getUserConfigurationPath() : null;
            return path != null && File.Exists(path) ? File.ReadAllLines(path) : new string[0];
        }

        private static string lineValue(string[] lines, string key)
        {
            string line = lines.FirstOrDefault(l => l.StartsWith(key + "="));
            return line == null ? null : line.Substring(key.Length + 1);
        }

        private static List<string> avatarNodes(string[] lines)
        {
            string line = lines.FirstOrDefault(l => l.StartsWith("avatarnodes="));
            return line == null ? new List<string>() : line.Substring("avatarnodes=".Length).Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
        }

        public bool hasAvatarNodes()
        {
            return avatarNodes(configurationLines()).Count > 0;
        }

        public bool isAvatarTestModeEnabled()
        {
            string[] lines = configurationLines();
            return avatarNodes(lines).Count > 0 && lines.Contains("avatartestmode=1");
        }

        /// <summary>
        /// Avatar (IPerCloud) nodes need a cloud login and a verified installer.
        /// </summary>
        public eAvatarError checkAvatar()
        {
            if (!Global.BelbedexCloudLoggedIn || Models.Instance.ModelApplication.BelbedexCloudUser == null)
                return eAvatarError.eAvatarErrorNoCloud;
            if (!Models.Instance.ModelApplication.BelbedexCloudUser.isVerifiedInstaller())
                return eAvatarError.eAvatarErrorNotVerified;
            return eAvatarError.eAvatarErrorNone;
        }

        /// <summary>
        /// The avatar nodes' channels are registered on the cloud with the site's KXML.
        /// </summary>
        public bool registerAvatarChannels()
        {
            return hasAvatarNodes() && checkAvatar() == eAvatarError.eAvatarErrorNone && mergeAndStoreKXMLOnUrmetCloud();
        }

        /// <summary>
        /// Starts the call-manager data (KXML) of the site: one channel per avatar node, numbered from 1.
        /// </summary>
        public bool initCMMDataFile()
        {
            XElement site = new XElement("site", new XAttribute("name", getSiteName()), new XAttribute("uid", NorviDorUID));
            mCMMData = new XDocument(new XElement("sites", site));
            foreach (string node in avatarNodes(configurationLines()))
                site.Add(new XElement("channel", new XAttribute("channel_number", site.Elements("channel").Count() + 1), new XAttribute("id", node)));
            return true;
        }

        /// <summary>
        /// Marks which channels belong to alive devices; onlyAlive drops the others.
        /// </summary>
        public bool updateCMMData(List<string> aliveMacs, bool onlyAlive)
        {
            if (mCMMData == null)
                return false;
            foreach (XElement ch in mCMMData.Root.Descendants("channel").ToList())
            {
                bool alive = aliveMacs.Contains((string)ch.Attribute("id"));
                if (!alive && onlyAlive)
                    ch.Remove();
                else
                    ch.SetAttributeValue("alive", alive);
            }
            return true;
        }

        public bool flushCMMDataFile(string path, bool keep)
        {
            if (mCMMData == null)
                return false;
            mCMMData.Save(path);
            if (!keep)
                mCMMData = null;
            return true;
        }

        /// <summary>
        /// Merges the site's KXML (the one being built, else a new one) with the one on the cloud and
        /// stores it, encrypted as SyncWorker reads it, as the site's installer data; the site's
        /// transfer status is read again then (with its installer data on the cloud it may be transferred).
        /// </summary>
        public bool mergeAndStoreKXMLOnUrmetCloud()
        {
            BelbedexCloudShare share = BelbedexCloudShare.getInstance();
            if (share == null || (mCMMData == null && !initCMMDataFile()))
                return false;
            string fromCloud = share.GetSiteKXMLData(NorviDorUID, true).GetAwaiter().GetResult();
            if (fromCloud != "")
                fromCloud = SharedUtils.StringCipher.ForkDecrypt(fromCloud, "KXML_CIPHER_KEY_PLACEHOLDER");
            string merged = share.MergeKXML(mCMMData.ToString(), fromCloud);
            if (!share.SetSiteKXMLData(SharedUtils.StringCipher.ForkEncrypt(merged, "KXML_CIPHER_KEY_PLACEHOLDER"), NorviDorUID, true).GetAwaiter().GetResult().IsSuccess())
                return false;
            share.ReloadTransferStatus().GetAwaiter().GetResult();
            return true;
        }

        /// <summary>
        /// After the keys: a site with avatar nodes and a cloud login gets its KXML on the cloud.
        /// </summary>
        public void uploadKXMLToSiteIfNeeded()
        {
            if (hasAvatarNodes() && Global.BelbedexCloudLoggedIn)
                mergeAndStoreKXMLOnUrmetCloud();
        }

        public bool serializeDescriptorsToXmlForConfiguratorToFileViaUPTK(string path)
        {
            return UPTKManager.Instance.serializeDescriptorsToXmlForConfiguratorToFile(path);
        }
    }
}
