namespace BrinoRex.Properties
{
    /// <summary>
    /// BrinoRex's own settings, handed to SharedGlobal.SettingsManager at start: the run level and
    /// the language (no cloud region: until the login form detects and stores one, the callers'
    /// defaults apply, -1 for the login form's detection).
    /// </summary>
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("release")]
        public string runLevel
        {
            get { return ((string)(this["runLevel"])); }
            set { this["runLevel"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string language
        {
            get { return ((string)(this["language"])); }
            set { this["language"] = value; }
        }
    }
}
