using System.Configuration;

namespace IITLauncher.Properties
{
    /// <summary>
    /// The launcher's own settings: the values a fresh store reads (SharedGlobal.SettingsManager
    /// falls back to them). The servers default to the hosts the code names.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("release")]
        public string runLevel
        {
            get { return (string)this["runLevel"]; }
            set { this["runLevel"] = value; }
        }

        /// <summary>Self-update manifest (AutoUpdater XML); also the internet check's target.</summary>
        [UserScopedSetting]
        [DefaultSettingValue("https://updates.example/NorviDor/BrinoRex/getIITManifest.php")]
        public string updateServerUrl
        {
            get { return (string)this["updateServerUrl"]; }
            set { this["updateServerUrl"] = value; }
        }

        /// <summary>Firmware manifest (IPerFWInfoManager).</summary>
        [UserScopedSetting]
        [DefaultSettingValue("https://firmware.example/Releases/getManifest.php")]
        public string firmwareServerUrl
        {
            get { return (string)this["firmwareServerUrl"]; }
            set { this["firmwareServerUrl"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("https://usage-stats.example/Stats/info.php")]
        public string usageStatsUrl
        {
            get { return (string)this["usageStatsUrl"]; }
            set { this["usageStatsUrl"] = value; }
        }
    }
}
