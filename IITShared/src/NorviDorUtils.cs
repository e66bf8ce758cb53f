using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Windows.Forms;
using USharpShared;

namespace IITShared
{
    /// <summary>
    /// Launcher helpers: where each installer-tools version lives, the firewall rule for the
    /// launcher, the internet check and the look of the report grids.
    /// </summary>
    public class NorviDorUtils
    {
        public static NorviDorUtils Instance;

        public static void create()
        {
            if (Instance == null)
            {
                Instance = new NorviDorUtils();
            }
        }

        /// <summary>
        /// The installer tools of a version family are unpacked in a folder of that name next to
        /// the launcher, e.g. "&lt;launcher dir&gt;\3.5.0\BrinoRex.exe".
        /// </summary>
        public static string getIITExePath(string family)
        {
            return Path.Combine(Application.StartupPath, family, "BrinoRex.exe");
        }

        /// <summary>
        /// Lets the launcher through the Windows firewall (in and out); there is no Windows
        /// firewall on other systems.
        /// </summary>
        public void checkFirewall()
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                Logger.log("No Windows firewall on this system");
                return;
            }
            foreach (string dir in new string[] { "in", "out" })
            {
                string rule = "name=\"NorviDor Installer Tools (" + dir + ")\"";
                Process p = Process.Start(new ProcessStartInfo("netsh", "advfirewall firewall show rule " + rule)
                { CreateNoWindow = true, UseShellExecute = false });
                p.WaitForExit();
                if (p.ExitCode != 0)
                {
                    Process.Start(new ProcessStartInfo("netsh", "advfirewall firewall add rule " + rule + " dir=" + dir +
                        " action=allow program=\"" + Application.ExecutablePath + "\"")
                    { CreateNoWindow = true, UseShellExecute = false }).WaitForExit();
                }
            }
        }

        /// <summary>
        /// True when the update server (setting "updateServerUrl") answers at all.
        /// </summary>
        public bool CheckForInternetConnection()
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(SharedGlobal.SettingsManager.GetAppSetting<string>("updateServerUrl"));
                request.Timeout = 10000;
                using (request.GetResponse())
                {
                    return true;
                }
            }
            catch (WebException ex)
            {
                // An HTTP error is still an answer.
                return ex.Response != null;
            }
            catch
            {
                return false;
            }
        }

        public static void improveGridView(DataGridView grid)
        {
            grid.AllowUserToAddRows = false;
            grid.AllowUserToDeleteRows = false;
            grid.AllowUserToResizeRows = false;
            grid.RowHeadersVisible = false;
            grid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            grid.BackgroundColor = System.Drawing.SystemColors.ControlLightLight;
            grid.BorderStyle = BorderStyle.None;
        }
    }
}
