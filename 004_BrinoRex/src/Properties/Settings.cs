namespace BrinoRex.Properties
{
    /// <summary>
    /// BrinoRex's own settings, handed to SharedGlobal.SettingsManager at start: the cloud region
    /// (0 international, 1 China), the run level and the language.
    /// </summary>
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int cloudRegion
        {
            get { return ((int)(this["cloudRegion"])); }
            set { this["cloudRegion"] = value; }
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
