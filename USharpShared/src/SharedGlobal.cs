using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Threading;
using USharpShared.SettingsManager;

namespace USharpShared
{
    /// <summary>
    /// Language, settings and small helpers shared by every program of the suite.
    /// </summary>
    public class SharedGlobal
    {
        public static int languageSet;

        public static readonly AppSettingsManager SettingsManager = new AppSettingsManager();

        // The 17 languages of the ResourceStringLoaders, as specific cultures.
        private static readonly string[] mLanguages = {
            "en-US", "it-IT", "nl-NL", "nl-BE", "fr-FR", "es-ES", "de-DE", "ru-RU", "cs-CZ",
            "he-IL", "pl-PL", "pt-PT", "sl-SI", "tr-TR", "zh-CN", "zh-HK", "zh-TW" };

        private static languageInfo mApplicationLanguage;

        public static List<languageInfo> GetLanguages()
        {
            List<languageInfo> languages = new List<languageInfo>();
            foreach (string name in mLanguages)
                languages.Add(new languageInfo(new CultureInfo(name)));
            return languages;
        }

        /// <summary>
        /// The "language" setting, else the installed UI culture, mapped to a supported language
        /// (same name, else same two-letter language); en-US when none matches.
        /// </summary>
        public static languageInfo getCurrentLanguage()
        {
            CultureInfo culture = CultureInfo.InstalledUICulture;
            string language = SettingsManager.GetAppSetting<string>("language");
            if (language != "")
                culture = new CultureInfo(language);

            string found = Array.Find(mLanguages, n => n.Equals(culture.Name, StringComparison.OrdinalIgnoreCase))
                ?? Array.Find(mLanguages, n => n.StartsWith(culture.TwoLetterISOLanguageName + "-", StringComparison.OrdinalIgnoreCase))
                ?? "en-US";
            return new languageInfo(new CultureInfo(found));
        }

        /// <summary>
        /// The language last given to setLanguage, else the current one.
        /// </summary>
        public static languageInfo getApplicationLanguage()
        {
            if (mApplicationLanguage == null)
                mApplicationLanguage = getCurrentLanguage();
            return mApplicationLanguage;
        }

        /// <summary>
        /// Sets the language of T and of the UI threads; the setting itself is not written.
        /// </summary>
        public static void setLanguage(CultureInfo culture)
        {
            mApplicationLanguage = new languageInfo(culture);
            Thread.CurrentThread.CurrentUICulture = culture;
            CultureInfo.DefaultThreadCurrentUICulture = culture;
        }

        public static languageInfo stringToLanguageInfo(string language)
        {
            return new languageInfo(new CultureInfo(language));
        }

        public static bool isValideMail(string mail)
        {
            return mail != null && Regex.IsMatch(mail, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
        }

        public static void GoToSite(string url)
        {
            Process.Start(url);
        }

        /// <summary>
        /// Milliseconds since this program started.
        /// </summary>
        public static long MillisecondsElapsed()
        {
            return (long)(DateTime.Now - Process.GetCurrentProcess().StartTime).TotalMilliseconds;
        }
    }
}
