using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using USharpShared.SettingsManager;
using Xunit;

namespace Tests.BrinoRex
{
    public class ProgramTests
    {
        /// <summary>
        /// BrinoRex.exe started as a user starts it, with its own settings folder: the run level of
        /// the arguments picks the cloud hosts and is stored for the next start.
        /// </summary>
        [Fact]
        public void TheRunLevelArgumentIsStoredWhenNoCloudHostIsGiven()
        {
            string data = Path.Combine(Path.GetTempPath(), "brinorex-data-" + Guid.NewGuid().ToString("N"));
            string settings = Path.Combine(data, "USharpShared", "settings.xml");
            new AppSettingsManager(settings).SetAppSetting("firmwareServerUrl", "http://127.0.0.1:1/Releases/getManifest.php");
            string exe = typeof(global::BrinoRex.Global).Assembly.Location;

            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + exe + "\" runLevel=qac noUPTKCheck=1 lang=en-US")
            {
                UseShellExecute = false,
                WorkingDirectory = Path.GetDirectoryName(exe)
            };
            start.EnvironmentVariables["XDG_DATA_HOME"] = data;
            using (Process p = Process.Start(start))
            {
                string runLevel = "";
                for (int i = 0; i < 300 && runLevel == "" && !p.HasExited; i++)
                {
                    Thread.Sleep(100);
                    try
                    {
                        runLevel = new AppSettingsManager(settings).GetAppSetting<string>("runLevel");
                    }
                    catch (System.Xml.XmlException)
                    {
                        // read while the program writes it: read again
                    }
                }
                if (!p.HasExited)
                    p.Kill();
                Assert.Equal("qac", runLevel);
            }
        }
    }
}
