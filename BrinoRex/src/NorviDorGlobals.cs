using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;
using BrinoRex.Projects;
using FensaRa.Uptk;
using USharpShared;

namespace BrinoRex
{
    /// <summary>
    /// Hand-over to the firmware updater (DorroVan) and the run level as the models read it.
    /// </summary>
    public static class NorviDorGlobals
    {
        public static string getRunLevel()
        {
            return Global.getRunLevel();
        }

        /// <summary>
        /// Packs the update parameters into a file (UpdaterInterchange), starts DorroVan.exe from
        /// startupPath with that file and closes BrinoRex. DorroVan relaunches BrinoRex with
        /// relaunchCmd when it is done.
        /// </summary>
        public static async Task launchDorroVanAndDie(string relaunchCmd, string releaseName, string startupPath, string url, bool simplified, string uptkVersion, string sclVersion)
        {
            string exe = Path.Combine(startupPath, "DorroVan.exe");
            if (!File.Exists(exe))
            {
                MessageBox.Show(T.getText("STR_ERROR_FILE_NOT_FOUND", exe), T.getText("STR_ERROR"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            UpdaterParams p = new UpdaterParams();
            p.MacInterface = UPTKManager.Instance.SelectedInterface != null ? UPTKManager.Instance.SelectedInterface.MacAddr : "";
            p.MupVersion = releaseName;
            p.IupgVersion = FileVersionInfo.GetVersionInfo(exe).ProductVersion;
            p.CloudEnvironment = getRunLevel();
            p.CloudRegion = SharedGlobal.SettingsManager.GetAppSetting<int>("cloudRegion", 0).ToString();
            p.HtpDateServer = url;
            long now = await SharedUtils.GetSecureTimestampFromServer(url);
            if (now <= 0)
                now = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
            p.ExpirationTime = now + UpdaterInterchange.VALIDITY_TIMEOUT_SECS;
            p.RelaunchCommand = relaunchCmd;
            p.SuccessfulUpdateRelaunchCommand = relaunchCmd;
            p.UseSimplifiedMode = simplified;
            p.Language = SharedGlobal.getApplicationLanguage().cultureInfo.Name;
            // The device maps of the open project spare DorroVan a full scan.
            string maps = Project.Instance != null ? Path.Combine(Project.Instance.getWorkingDirectory(), "uptkmaps.dat") : null;
            if (maps != null && File.Exists(maps))
                p.DescriptorList = Convert.ToBase64String(File.ReadAllBytes(maps));

            Logger.log("Launching DorroVan for release " + releaseName + " (UPTK " + uptkVersion + ", SCL " + sclVersion + ")");
            Process.Start(new ProcessStartInfo(exe, "\"" + UpdaterInterchange.PackToFile(p) + "\"") { WorkingDirectory = startupPath });
            Global.Exit(0, false, false);
        }
    }
}
