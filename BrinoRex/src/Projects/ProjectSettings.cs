namespace BrinoRex.Projects
{
    /// <summary>
    /// What a project keeps about its site, saved as project.json in the project folder by
    /// Project.commit. systemId is the creation timestamp of the site's configuration (0 while the
    /// project has none); the timestamps are epoch seconds as UPTK gives them.
    /// </summary>
    public class ProjectSettings
    {
        public string projectName = "";
        public string siteName = "";
        public long systemId;
        public long configTimestamp;
        public long keysTimestamp;
        public bool configAvailable;
        public string installerPassword = "";
        public string lastUsedMac = "";
        public bool isCloud;
        public bool isLocked;
        public long lastLogsDownload;
        public string norviDorUID = "";

        // A remote project reaches its site through a UPTK proxy instead of the local network.
        public bool isRemote;
        public string UPTKProxy = "";
        public long remoteSystemId;

        /// <summary>
        /// The site's id on the cloud, "" while the configuration has not given one.
        /// </summary>
        public string getNorviDorUID()
        {
            return norviDorUID ?? "";
        }
    }
}
