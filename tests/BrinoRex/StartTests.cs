using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using BrinoRex;
using BrinoRex.Projects;
using FensaRa.Uptk;
using IITShared.IPerFWInfo;
using Xunit;

namespace Tests.BrinoRex
{
    /// <summary>
    /// One main window for the class: building it builds and wires every model, as at start.
    /// The firmware manifest server is a closed loopback port (no manifest: the check stays idle).
    /// </summary>
    public class MainWindowFixture : IDisposable
    {
        public frmMain Main { get; private set; }

        public MainWindowFixture()
        {
            if (IPerFWInfoManager.Instance == null)
                IPerFWInfoManager.create(Path.Combine(Path.GetTempPath(), "brinorex-" + Guid.NewGuid().ToString("N")));
            IPerFWInfoManager.Instance.setServerUrl("http://127.0.0.1:1/Releases/getManifest.php");
            // Cloud calls no test points elsewhere go to a closed loopback port, never to the code's hosts.
            if (frmMain.instance == null)
                global::FendaTia.BelbedexHttp.BelbedexHttpClient.RestartClient(new string[] { "127.0.0.1:1" });
            // One main window per process, as in the program (the models are process-wide).
            Main = frmMain.instance ?? new frmMain();
            IntPtr handle = Main.Handle;
        }

        public static string NewProjectPath()
        {
            return Path.Combine(Path.GetTempPath(), "brinorex-projects-" + Guid.NewGuid().ToString("N"), "site");
        }

        /// <summary>Runs the UI loop until done() or the timeout.</summary>
        public static bool PumpUntil(Func<bool> done, int seconds)
        {
            Stopwatch sw = Stopwatch.StartNew();
            while (!done() && sw.Elapsed.TotalSeconds < seconds)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
            return done();
        }

        public void Dispose()
        {
        }
    }

    [Collection("Uptk")]
    public class StartTests : IClassFixture<MainWindowFixture>
    {
        private readonly MainWindowFixture mFixture;

        public StartTests(MainWindowFixture fixture)
        {
            mFixture = fixture;
        }

        [Fact]
        public void OnlineStartDiscoversTheSiteAndEndsConnected()
        {
            // Logged in already: the installer check has no cloud share to ask and lets the start go on.
            Models.Instance.ModelApplication.BelbedexCloudUser = new global::FendaTia.JSONElements.JSONAdministrator { email = "installer@localhost", prof_category = "installer" };
            Global.BelbedexCloudLoggedIn = true;
            frmMain main = mFixture.Main;
            Assert.True(main.openProject(MainWindowFixture.NewProjectPath(), false, true));
            main.selectInterface(new InterfaceDefinition { MacAddr = "02:00:00:00:00:01", IpAddr = "127.0.0.1", SubNet = "255.0.0.0", Name = "lo" });

            main.startOnline();
            bool connected = MainWindowFixture.PumpUntil(() => Models.Instance.ModelApplication.State == ApplicationModel._States.STATE_CONNECTED, 60);
            // The key acquisition that follows asks the administrator password: not in this test.
            Models.Instance.ModelConfiguration.abortStartup();

            Assert.True(connected);
            Assert.False(Models.Instance.ModelApplication.isOfflineMode);
            Assert.Equal(3, UPTKManager.Instance.DescriptorListCount);
            Assert.True(UPTKManager.Instance.SelectedInterface.IsConnected);
        }

        [Fact]
        public void OfflineStartNeedsTheProjectConfiguration()
        {
            frmMain main = mFixture.Main;
            Assert.True(main.openProject(MainWindowFixture.NewProjectPath(), false, true));
            main.selectInterface(new InterfaceDefinition { MacAddr = "02:00:00:00:00:01", IpAddr = "127.0.0.1", Name = "lo" });

            // A new project has no configuration: offline refuses.
            Assert.False(main.startOffline());

            File.WriteAllText(Project.Instance.getOnlineKeysPath(), "keys");
            Project.Instance.onNewConfigurationCreated("inst", 1700000000, 1690000000);
            Assert.True(main.startOffline());

            Assert.True(Models.Instance.ModelApplication.isOfflineMode);
            Assert.Equal(ConfigurationModel._States.STATE_LOADED, Models.Instance.ModelConfiguration.State);
            // The online keys are copied as the offline key file.
            Assert.True(File.Exists(Project.Instance.getOfflineKeysPath()));
        }
    }
}
