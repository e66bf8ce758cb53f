using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using FensaRa.Uptk;
using IITShared.IPerFWInfo;
using USharpShared;

namespace IITLauncher
{
    /// <summary>
    /// State of the firmware-upgrade wizard: the site is upgraded by the firmware updater
    /// (DorroVan.exe next to the launcher), handed the release data of the manifest through
    /// UpdaterInterchange, as BrinoRex's maintenance panel does. DorroVan starts the launcher
    /// again when it is done.
    /// </summary>
    public class FWUModel
    {
        private static FWUModel mInstance;

        public bool Simplified { get; private set; }

        private FWUModel(bool simplified)
        {
            Simplified = simplified;
        }

        public static void Create(bool simplified)
        {
            if (mInstance == null)
                mInstance = new FWUModel(simplified);
        }

        public static FWUModel getInstance()
        {
            return mInstance;
        }

        public void Destroy()
        {
            if (mInstance == this)
                mInstance = null;
        }

        public static string getUpdaterPath()
        {
            return Path.Combine(Application.StartupPath, "DorroVan.exe");
        }

        /// <summary>
        /// The parameters DorroVan needs to upgrade the site on the chosen adapter to a release.
        /// </summary>
        public UpdaterParams buildUpdaterParams(IPerFWInfoManager.IPerRelease release, InterfaceDefinition nic, long now)
        {
            UpdaterParams p = new UpdaterParams();
            p.MacInterface = nic.MacAddr;
            p.MupVersion = release.displayName;
            p.IupgVersion = File.Exists(getUpdaterPath()) ? FileVersionInfo.GetVersionInfo(getUpdaterPath()).ProductVersion : "";
            p.CloudEnvironment = SharedGlobal.SettingsManager.GetAppSetting<string>("runLevel");
            p.CloudRegion = SharedGlobal.SettingsManager.GetAppSetting<int>("cloudRegion", 0).ToString();
            p.HtpDateServer = SharedGlobal.SettingsManager.GetAppSetting<string>("firmwareServerUrl");
            p.ExpirationTime = now + UpdaterInterchange.VALIDITY_TIMEOUT_SECS;
            p.RelaunchCommand = Application.ExecutablePath;
            p.SuccessfulUpdateRelaunchCommand = Application.ExecutablePath;
            p.UseSimplifiedMode = Simplified;
            p.Language = SharedGlobal.getApplicationLanguage().cultureInfo.Name;
            string maps = Path.Combine(FormConnectUPTK.getUPTKWorkPath(), "uptkmaps.dat");
            if (File.Exists(maps))
                p.DescriptorList = Convert.ToBase64String(File.ReadAllBytes(maps));
            return p;
        }

        /// <summary>
        /// Starts DorroVan for the release; false when it is not installed.
        /// </summary>
        public bool launchUpdater(IPerFWInfoManager.IPerRelease release, InterfaceDefinition nic)
        {
            if (!File.Exists(getUpdaterPath()))
                return false;
            string server = SharedGlobal.SettingsManager.GetAppSetting<string>("firmwareServerUrl");
            long now = System.Threading.Tasks.Task.Run(() => SharedUtils.GetSecureTimestampFromServer(server)).Result;
            if (now <= 0)
                now = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
            UpdaterParams p = buildUpdaterParams(release, nic, now);
            Logger.log("Launching DorroVan for release " + release.displayName + " (UPTK " + release.uptkVersion + ", SCL " + release.sclVersion + ")");
            Process.Start(new ProcessStartInfo(getUpdaterPath(), "\"" + UpdaterInterchange.PackToFile(p) + "\"") { WorkingDirectory = Application.StartupPath });
            return true;
        }
    }
}
