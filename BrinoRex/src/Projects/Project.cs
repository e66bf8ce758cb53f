using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using FendaTia.BelbedexHttp;
using Newtonsoft.Json;
using USharpShared;

namespace BrinoRex.Projects
{
    /// <summary>
    /// The open site project. A project is a folder under ProjectsRoot (one folder per site) holding:
    /// project.json (ProjectSettings), uptk/ (UPTK's work folder: uptkkeys.dat, uptkmaps.dat,
    /// configuration data), keys_offline.dat, the user configuration smartconfig.ccf, its
    /// temporary copy for the configurator, the copy imported through UPTK, a backup copy and the
    /// downloaded system-log database. A cloud project is the same folder, also stored on the
    /// cloud as the blob "BrinoRex-Site-&lt;name&gt;" (zip) and listed in "BrinoRex-Sites".
    /// Settings changes stay pending until commit() writes them.
    /// </summary>
    public class Project
    {
        public static Project Instance;

        public static string ProjectsRoot = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Belbedex", "BrinoRex", "Projects");

        private const string SETTINGS_FILE = "project.json";
        private const string RECENT_PROJECTS = "recentProjects";
        private const int MAX_RECENT_PROJECTS = 10;

        private readonly string mPath;
        private ProjectSettings mSettings;
        private bool mPendingChanges;

        public string PwdAdministrator { get; set; } = "";
        public string PwdInstaller { get; set; } = "";

        public bool hasPendingChanges { get { return mPendingChanges; } }

        private Project(string path, ProjectSettings settings)
        {
            mPath = path;
            mSettings = settings;
        }

        /// <summary>
        /// Opens the project in folder path, or makes it when isNew. A cloud project is first
        /// fetched from the cloud (when it is not new). The fourth argument is false at the only
        /// call and changes nothing.
        /// </summary>
        public static bool Create(string path, bool isCloud, bool isNew, bool b4)
        {
            try
            {
                string name = Path.GetFileName(path.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
                ProjectSettings settings;
                if (isNew)
                {
                    if (File.Exists(Path.Combine(path, SETTINGS_FILE)))
                        return false;
                    Directory.CreateDirectory(path);
                    settings = new ProjectSettings { projectName = name, isCloud = isCloud };
                }
                else
                {
                    if (isCloud && Global.BelbedexCloudLoggedIn)
                        downloadFromCloud(name, path);
                    string file = Path.Combine(path, SETTINGS_FILE);
                    if (!File.Exists(file))
                        return false;
                    settings = JsonConvert.DeserializeObject<ProjectSettings>(File.ReadAllText(file));
                    settings.projectName = name;
                    settings.isCloud = settings.isCloud || isCloud;
                }
                Instance = new Project(path, settings);
                if (isNew)
                    Instance.commit();
                return true;
            }
            catch (Exception ex)
            {
                Logger.log("Project " + path + " cannot be opened: " + ex.Message);
                return false;
            }
        }

        public static List<string> getRecentProjects()
        {
            string stored = SharedGlobal.SettingsManager.GetAppSetting<string>(RECENT_PROJECTS, "");
            return stored.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries).ToList();
        }

        public static void addToRecentProjects(string path)
        {
            List<string> recent = getRecentProjects();
            recent.Remove(path);
            recent.Insert(0, path);
            SharedGlobal.SettingsManager.SetAppSetting(RECENT_PROJECTS, string.Join("|", recent.Take(MAX_RECENT_PROJECTS)));
        }

        /// <summary>
        /// Stores the site id read from the configuration (manual import without the configurator)
        /// and hands it to the cloud share.
        /// </summary>
        public static void setUrmetCloudNorviDorUID()
        {
            if (Instance == null || !ConfigurationManager.isInstanciated())
                return;
            ConfigurationManager.instance().getNorviDorUidFromSmartConfigLib();
            Instance.mSettings.norviDorUID = ConfigurationManager.instance().NorviDorUID ?? "";
            Instance.mSettings.siteName = ConfigurationManager.getSiteName();
            Instance.mPendingChanges = true;
            Instance.commit();
            if (BelbedexCloudShare.getInstance() != null)
                _ = BelbedexCloudShare.getInstance().SetNorviDorUID(Instance.mSettings.norviDorUID, Instance.mSettings.siteName);
        }

        public ProjectSettings getProjectSettigs()
        {
            return mSettings;
        }

        public string getWorkingDirectory()
        {
            string dir = Path.Combine(mPath, "uptk");
            Directory.CreateDirectory(dir);
            return dir;
        }

        public string getOfflineKeysPath() { return Path.Combine(mPath, "keys_offline.dat"); }
        // UPTK writes the keys it acquires online into its work folder (UPTKManager.startProvisioning).
        public string getOnlineKeysPath() { return Path.Combine(getWorkingDirectory(), "uptkkeys.dat"); }
        public string getUserConfigurationPath() { return Path.Combine(mPath, "smartconfig.ccf"); }
        public string getTmpConfigurationPath() { return Path.Combine(mPath, "smartconfig.tmp.ccf"); }
        public string getUPTKConfigurationPath() { return Path.Combine(mPath, "uptkconfig.ccf"); }
        public string getConfigurationBackupPath() { return Path.Combine(mPath, "smartconfig.bak.ccf"); }
        public string getLogFilePath() { return Path.Combine(mPath, "syslog.db"); }

        public bool isConfigurationBackupAvailable()
        {
            return File.Exists(getConfigurationBackupPath());
        }

        public void deleteConfigurationBackup()
        {
            if (File.Exists(getConfigurationBackupPath()))
                File.Delete(getConfigurationBackupPath());
        }

        /// <summary>
        /// Name of another project under the same root made for systemId, "" if there is none.
        /// </summary>
        public string checkExistingProject(long systemId)
        {
            string root = Path.GetDirectoryName(Path.GetFullPath(mPath));
            foreach (string dir in Directory.GetDirectories(root))
            {
                if (Path.GetFullPath(dir) == Path.GetFullPath(mPath))
                    continue;
                string file = Path.Combine(dir, SETTINGS_FILE);
                if (!File.Exists(file))
                    continue;
                try
                {
                    if (JsonConvert.DeserializeObject<ProjectSettings>(File.ReadAllText(file)).systemId == systemId)
                        return Path.GetFileName(dir);
                }
                catch (Exception ex)
                {
                    Logger.log("Unreadable project " + dir + ": " + ex.Message);
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Writes the settings; a cloud project is uploaded too.
        /// </summary>
        public void commit()
        {
            File.WriteAllText(Path.Combine(mPath, SETTINGS_FILE), JsonConvert.SerializeObject(mSettings, Formatting.Indented));
            mPendingChanges = false;
            if (mSettings.isCloud && Global.BelbedexCloudLoggedIn)
                uploadToCloud();
        }

        /// <summary>
        /// Makes the configuration imported through UPTK the project's user configuration. Rewriting
        /// it in the newest format is the configuration library's work (not in the tree): the file
        /// is taken as UPTK gave it.
        /// </summary>
        public bool convertConfigurationToLatestNorviDorVersion()
        {
            if (!File.Exists(getUPTKConfigurationPath()))
                return false;
            File.Copy(getUPTKConfigurationPath(), getUserConfigurationPath(), true);
            return true;
        }

        public void copyTemporaryConfigFileIntoProject(string path)
        {
            if (File.Exists(getUserConfigurationPath()))
                File.Copy(getUserConfigurationPath(), getConfigurationBackupPath(), true);
            File.Copy(path, getUserConfigurationPath(), true);
        }

        public void onConfigurationDistributed(long timestamp)
        {
            // The devices hold the new configuration: the backup of the old one is no longer restored.
            deleteConfigurationBackup();
            mSettings.configTimestamp = timestamp;
            mPendingChanges = true;
        }

        /// <summary>
        /// A configuration came into the project. isImport is true when it came from outside
        /// (file, system): the project keeps it as pending until commit; false after BrinoRex's own
        /// distribution or a password change, which are saved at once.
        /// </summary>
        public void onConfigurationImported(string installerPwd, long configTimestamp, long systemId, bool isImport)
        {
            mSettings.installerPassword = installerPwd ?? "";
            mSettings.configTimestamp = configTimestamp;
            mSettings.systemId = systemId;
            mSettings.configAvailable = true;
            mPendingChanges = true;
            if (!isImport)
                commit();
        }

        /// <summary>
        /// At connection the keys and configuration came from the system: the UPTK copy becomes the
        /// user configuration and the timestamps are UPTK's. The site id on the cloud is read from it
        /// again (the installer check that follows links the site).
        /// </summary>
        public void onInitialConfigurationImported()
        {
            if (File.Exists(getUPTKConfigurationPath()))
                File.Copy(getUPTKConfigurationPath(), getUserConfigurationPath(), true);
            mSettings.configTimestamp = UPTK_Extension.UPTK_Extension_Wrapper.GetConfigTimeStamp();
            mSettings.systemId = UPTK_Extension.UPTK_Extension_Wrapper.GetConfigCreationTimeStamp();
            mSettings.keysTimestamp = FensaRa.Uptk.UPTKManager.Instance.getLatestKeyTimeStamp();
            mSettings.configAvailable = mSettings.configTimestamp > 0;
            mPendingChanges = true;
            ConfigurationManager.onConfigurationLoaded();
        }

        public void onKeysAcquired(long keysTimestamp)
        {
            mSettings.keysTimestamp = keysTimestamp;
            if (FensaRa.Uptk.UPTKManager.Instance.SelectedInterface != null)
                mSettings.lastUsedMac = FensaRa.Uptk.UPTKManager.Instance.SelectedInterface.MacAddr;
            mPendingChanges = true;
        }

        public void onNewConfigurationCreated(string installerPwd, long timestamp, long creationTimestamp)
        {
            mSettings.installerPassword = installerPwd ?? "";
            mSettings.configTimestamp = timestamp;
            mSettings.systemId = creationTimestamp;
            mSettings.configAvailable = true;
            mPendingChanges = true;
        }

        public void onSiteLockStatusChanged(bool locked, string adminPwd)
        {
            mSettings.isLocked = locked;
            PwdAdministrator = adminPwd;
            mPendingChanges = true;
        }

        public void onSystemLogsDownloaded()
        {
            mSettings.lastLogsDownload = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
            mPendingChanges = true;
        }

        /// <summary>
        /// The program closes: the configurator's temporary copy goes, and the UPTK keys are kept
        /// as the offline key file for the next offline start.
        /// </summary>
        public void onProgramClosing()
        {
            if (File.Exists(getTmpConfigurationPath()))
                File.Delete(getTmpConfigurationPath());
            if (File.Exists(getOnlineKeysPath()))
                File.Copy(getOnlineKeysPath(), getOfflineKeysPath(), true);
        }

        /// <summary>
        /// Offline: loads the project's configuration into UPTK.
        /// </summary>
        public void setConfigurationToIIT()
        {
            if (!File.Exists(getUserConfigurationPath()))
                return;
            int result = UPTK_Extension.UPTK_Extension_Wrapper.SetConfDataFromFile(getUserConfigurationPath(), mSettings.installerPassword, true);
            Logger.log("SetConfDataFromFile returns " + result);
        }

        private static string cloudKey(string name)
        {
            return BelbedexCloudBlob.IIT_PROJECT_KEY + name;
        }

        private static void downloadFromCloud(string name, string path)
        {
            using (Stream blob = BelbedexCloudBlob.getBlobAsStream(cloudKey(name)))
            {
                if (blob == null)
                    return;
                Directory.CreateDirectory(path);
                using (ZipArchive zip = new ZipArchive(blob, ZipArchiveMode.Read))
                {
                    foreach (ZipArchiveEntry entry in zip.Entries)
                    {
                        string target = Path.Combine(path, entry.FullName);
                        Directory.CreateDirectory(Path.GetDirectoryName(target));
                        entry.ExtractToFile(target, true);
                    }
                }
            }
        }

        private void uploadToCloud()
        {
            try
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    using (ZipArchive zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
                    {
                        foreach (string file in Directory.GetFiles(mPath, "*", SearchOption.AllDirectories))
                        {
                            if (file == getTmpConfigurationPath())
                                continue;
                            zip.CreateEntryFromFile(file, file.Substring(mPath.Length).TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar).Replace('\\', '/'));
                        }
                    }
                    ms.Position = 0;
                    // Under the wait window, as the other cloud calls: the post's continuation may be posted to this thread.
                    ZalneTro.WaitWindow.Show((s, e) => BelbedexCloudBlob.sendBlobAsync(cloudKey(mSettings.projectName), ms).GetAwaiter().GetResult(), T.getText("STR_CONNECTING"), true);
                }
                UrmetCloudProjectManager.addProjectToCloudList(mSettings.projectName);
            }
            catch (Exception ex)
            {
                Logger.log("Cloud upload of project " + mSettings.projectName + " failed: " + ex.Message);
            }
        }
    }
}
