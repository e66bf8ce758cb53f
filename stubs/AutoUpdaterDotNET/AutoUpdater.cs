// Stand-in for AutoUpdater.NET (package Autoupdater.NET.Official, 1.5.x API), which is not served
// here. Only the members IITLauncher's FormIntro calls: Start fetches the update manifest
// (<item><version/><url/><mandatory/><args/></item>), compares its version with the entry
// assembly's and raises CheckForUpdateEvent (args null when the manifest cannot be had);
// DownloadUpdate downloads the offered file into DownloadPath and starts it; a failure is shown
// and DownloadUpdate returns false.
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml;

namespace AutoUpdaterDotNET
{
    public delegate void CheckForUpdateEventHandler(UpdateInfoEventArgs args);

    public class UpdateInfoEventArgs : EventArgs
    {
        public bool IsUpdateAvailable { get; set; }
        public string DownloadURL { get; set; }
        public Version CurrentVersion { get; set; }
        public Version InstalledVersion { get; set; }
        public bool Mandatory { get; set; }
        public string InstallerArgs { get; set; }
    }

    public static class AutoUpdater
    {
        public static event CheckForUpdateEventHandler CheckForUpdateEvent;

        public static string DownloadPath;

        private static UpdateInfoEventArgs mArgs;

        public static void Start(string appCast)
        {
            Task.Run(() =>
            {
                UpdateInfoEventArgs args = null;
                try
                {
                    XmlDocument doc = new XmlDocument();
                    using (WebClient client = new WebClient())
                    {
                        doc.LoadXml(client.DownloadString(appCast));
                    }
                    XmlNode item = doc.SelectSingleNode("item");
                    args = new UpdateInfoEventArgs();
                    args.CurrentVersion = new Version(item.SelectSingleNode("version").InnerText.Trim());
                    args.InstalledVersion = Assembly.GetEntryAssembly().GetName().Version;
                    args.IsUpdateAvailable = args.CurrentVersion > args.InstalledVersion;
                    args.DownloadURL = new Uri(new Uri(appCast), item.SelectSingleNode("url").InnerText.Trim()).ToString();
                    XmlNode mandatory = item.SelectSingleNode("mandatory");
                    args.Mandatory = mandatory != null && bool.Parse(mandatory.InnerText.Trim());
                    XmlNode installerArgs = item.SelectSingleNode("args");
                    args.InstallerArgs = installerArgs != null ? installerArgs.InnerText : null;
                }
                catch (Exception)
                {
                    args = null;
                }
                mArgs = args;
                CheckForUpdateEvent?.Invoke(args);
            });
        }

        /// <summary>
        /// True when the update was downloaded and started.
        /// </summary>
        public static bool DownloadUpdate()
        {
            if (mArgs == null || mArgs.DownloadURL == null)
                return false;
            string folder = DownloadPath ?? Path.GetTempPath();
            string file = Path.Combine(folder, Path.GetFileName(new Uri(mArgs.DownloadURL).LocalPath));
            try
            {
                using (WebClient client = new WebClient())
                {
                    client.DownloadFile(mArgs.DownloadURL, file);
                }
                Process.Start(new ProcessStartInfo(file, mArgs.InstallerArgs ?? "") { UseShellExecute = true });
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, e.GetType().ToString(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            return true;
        }
    }
}
