/*
 * Starts the launcher by loading default settings and letting command-line arguments override
 * them. It then loads translations, applies the current language, configures logging and runs the
 * intro form. Arguments are applied after the defaults so they win, and runLevel is read only
 * afterwards.
 */
using System;
using System.Windows.Forms;
using USharpShared;

namespace IITLauncher
{
    static class Program
    {
        /// <summary>
        /// Arguments "key=value" are stored as settings first (e.g. updateServerUrl=, firmwareServerUrl=,
        /// usageStatsUrl=, runLevel=), then the launcher window runs.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            SharedGlobal.SettingsManager.InitializeAppSettings(Properties.Settings.Default);
            foreach (string arg in args)
            {
                int i = arg.IndexOf('=');
                // Splits at the first '=', so "a=b=c" sets a to "b=c"; arguments without '=' or
                // with an empty key are skipped.
                if (i > 0)
                    SharedGlobal.SettingsManager.SetAppSetting(arg.Substring(0, i), arg.Substring(i + 1));
            }

            SharedGlobal.languageSet = 1;
            USharpShared.ResourceStringLoader.LoadTranslations();
            ZalneTro.ResourceStringLoader.LoadTranslations();
            IITShared.ResourceStringLoader.LoadTranslations();
            ResourceStringLoader.LoadTranslations();
            SharedGlobal.setLanguage(SharedGlobal.getCurrentLanguage().cultureInfo);

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // The first argument is true for any run level other than exactly "release", e.g.
            // "qac" or "debug".
            Logger.logConfig(SharedGlobal.SettingsManager.GetAppSetting<string>("runLevel") != "release", "IITLauncher.log");
            Application.Run(new FormIntro());
        }
    }
}
