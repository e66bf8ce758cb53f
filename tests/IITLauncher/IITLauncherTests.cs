using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using FensaRa.Uptk;
using IITLauncher;
using IITShared;
using IITShared.IPerFWInfo;
using Tests.BrinoRex;
using USharpShared;
using Xunit;

namespace Tests.IITLauncher
{
    [Collection("Uptk")]
    public class IITLauncherTests : IDisposable
    {
        private readonly IPerFWInfoManager mManager = IPerFWInfoManager.Instance;
        private readonly string mFamily = NorviDorFirmwareUtils.CURRENT_IIT_FAMILY;
        private readonly Form[] mOpenBefore = Application.OpenForms.Cast<Form>().ToArray();

        /// <summary>
        /// A fresh manager over a new folder that downloads the manifest from the server the setting
        /// firmwareServerUrl names (the launcher's argument), as the launcher's start does; the folder may
        /// hold the manifest of an earlier start.
        /// </summary>
        private static bool ReadManifest(string server, string manifestOnDisk = null)
        {
            SharedGlobal.SettingsManager.SetAppSetting("firmwareServerUrl", server + "Releases/getManifest.php");
            IPerFWInfoManager.Instance = null;
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "iit-" + Guid.NewGuid().ToString("N"))).FullName;
            if (manifestOnDisk != null)
                File.WriteAllText(Path.Combine(folder, "manifest.xml"), manifestOnDisk);
            IPerFWInfoManager.create(folder);
            NorviDorFirmwareUtils.create("3.5.0");
            // On a worker thread, the window's loop running, as the launcher's start reads it (FormIntro).
            return MainWindowFixture.Pump(System.Threading.Tasks.Task.Run(() => IPerFWInfoManager.Instance.readInfoFromServer()));
        }

        /// <summary>The manifest the cloud stand-in serves.</summary>
        private static void LoadManifest()
        {
            Assert.True(ReadManifest("https://" + new FendaTia.CloudStandIn().Host + "/tool/"));
        }

        /// <summary>The manifest manager is process-wide (BrinoRex's firmware check reads it too): put it back.</summary>
        public void Dispose()
        {
            IPerFWInfoManager.Instance = mManager;
            NorviDorFirmwareUtils.CURRENT_IIT_FAMILY = mFamily;
        }

        /// <summary>
        /// Closes every box the test opened but the update dialog as it shows (its title added to boxes),
        /// and the dialog after a minute with Abort, which no test expects (it fails instead of hanging).
        /// </summary>
        private Timer closeBoxes(List<string> boxes = null)
        {
            DateTime end = DateTime.Now.AddMinutes(1);
            Timer close = new Timer { Interval = 500 };
            close.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => !mOpenBefore.Contains(f)).ToList())
                {
                    if (f is FormUpdateComponent && DateTime.Now > end)
                        f.DialogResult = DialogResult.Abort;
                    else if (!(f is FormUpdateComponent))
                    {
                        boxes?.Add(f.Text);
                        f.Close();
                    }
                }
            };
            close.Start();
            return close;
        }

        /// <summary>An online start on the cloud stand-in at host for the XDG_DATA_HOME dir (no cloud host stored yet), until it stores it.</summary>
        public static void StartOnline(string host, string dir)
        {
            ProcessStartInfo start = new ProcessStartInfo("mono", string.Format("\"{0}\" updateServerUrl={1}NorviDor/BrinoRex/getIITManifest.php firmwareServerUrl={1}Releases/getManifest.php usageStatsUrl={1}Stats/info.php",
                typeof(FormIntro).Assembly.Location, "https://" + host + "/tool/")) { UseShellExecute = false };
            start.EnvironmentVariables["XDG_DATA_HOME"] = dir;
            using (Process launcher = Process.Start(start))
            {
                string file = Path.Combine(dir, "USharpShared", "settings.xml");
                for (int i = 0; i < 300 && !(File.Exists(file) && File.ReadAllText(file).Contains(">" + host + "<")); i++)
                    launcher.WaitForExit(200);
                launcher.Kill();
            }
        }

        /// <summary>The launcher's start as a process of its own (LauncherDriver in exe, else here), the servers a closed port; what it showed.</summary>
        private static string startOffline(string data, string exe = null)
        {
            string bin = Path.GetDirectoryName(typeof(FormIntro).Assembly.Location), driver = Path.Combine(exe ?? bin, "LauncherDriver.exe");
            if (exe != null)
                File.Copy(Path.Combine(bin, "LauncherDriver.exe"), driver);
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + driver + "\" updateServerUrl=http://127.0.0.1:1/ firmwareServerUrl=http://127.0.0.1:1/ technician") { UseShellExecute = false, RedirectStandardOutput = true };
            start.EnvironmentVariables["XDG_DATA_HOME"] = data;
            start.EnvironmentVariables["MONO_PATH"] = bin;
            using (Process p = Process.Start(start))
            {
                System.Threading.Tasks.Task<string> shown = p.StandardOutput.ReadToEndAsync();
                bool ended = p.WaitForExit(60000);
                if (!ended)
                    p.Kill();
                Assert.True(ended);
                return shown.Result;
            }
        }

        [Fact]
        public void OfflineTheLauncherGoesOnFor180DaysAfterAnOnlineStartAndRefusesTheTechnicianPassword()
        {
            const string NO = "MESSAGE No internet connection: ", ASK = NO + "The update server cannot be reached. Continue offline?\n";
            string data = Path.Combine(Path.GetTempPath(), "iit-" + Guid.NewGuid().ToString("N"));
            // A new PC, no manifest kept: asked, yes, it says so and ends.
            Assert.Equal(ASK + NO + "The list of NorviDor releases could not be read.\n", startOffline(data, Directory.CreateDirectory(data + "-exe").FullName));
            // An online start stores its date, keeps manifest.xml: offline the window opens, the technician password is refused.
            StartOnline(new FendaTia.CloudStandIn().Host, data);
            Assert.Equal(ASK + "REFUSED Password: Wrong password.\n", startOffline(data));
            // 181 days on: only the date the online start stored is aged (no test waits half a year).
            new USharpShared.SettingsManager.AppSettingsManager(Path.Combine(data, "USharpShared", "settings.xml")).SetAppSetting("lastCheckForUpdates", DateTime.Now.AddDays(-181));
            Assert.Equal(NO + "The launcher has not been online for too long. Connect this PC to the internet and start it again.\n", startOffline(data));
        }

        [Fact]
        public void TheSupportedVersionsAreTheManifestFamiliesOfTheRunLevel()
        {
            LoadManifest();
            SubComponentManager.HandleComponents();

            // 2.2.0 is offered as its two builds; the qac-only 3.6.0 is not offered at release level.
            Assert.Equal(new[] { "2.2.0-23", "2.2.0-32", "3.4.0", "3.5.0" }, SubComponentManager.Instance.getSupportedVersions());
            Assert.False(SubComponentManager.Instance.isCurrentVersionAddedManually());
            Assert.Equal("3.6.0-12", IPerFWInfoManager.Instance.getOfficialIITReleaseForFamily("3.6.0", "qac").Text);
            Assert.Null(IPerFWInfoManager.Instance.getOfficialIITReleaseForFamily("3.6.0", "release"));
        }

        [Fact]
        public void WithNoManifestAtAllTheReadFailsInsteadOfThrowing()
        {
            Assert.False(ReadManifest("http://127.0.0.1:1/"));
            Assert.Empty(IPerFWInfoManager.Instance.getAllNorviDorReleaseFamilies("release"));
        }

        [Fact]
        public void TheUpgradeIsOfferedToTheHighestFamily()
        {
            // Offline at release level (the launcher's argument runLevel=release), the manifest on disk:
            // families compare part by part, a build after the dash.
            SharedGlobal.SettingsManager.SetAppSetting("runLevel", "release");
            string releases = string.Concat(new[] { "2.1.10", "2.3.0-5", "2.2.0" }.Select(f =>
                "<Release><Realm>NorviDor</Realm><Family>" + f + "</Family><Latest_version><Status>release</Status></Latest_version></Release>"));
            Assert.True(ReadManifest("http://127.0.0.1:1/", "<Releases>" + releases + "</Releases>"));
            Assert.Equal("2.3.0-5", NorviDorFirmwareUtils.Instance.getLatestNorviDorVersionName());
        }

        [Fact]
        public void CheckSystemVersionDetectsTheSiteVersionFromItsDevices()
        {
            LoadManifest();
            string title = null;
            // The adapter offered first; the user reads the report.
            using (FormConnectUPTK form = new FormConnectUPTK(null))
                MainWindowFixture.AsUser(() =>
                {
                    form.Show();
                    MainWindowFixture.Click(form, "buttonStart_Click");
                    MainWindowFixture.PumpUntil(() => title != null, 90);
                }, onForm: f => f is FormReport && f.BeginInvoke((MethodInvoker)(() => { title = MainWindowFixture.Field<Label>(f, "labelVersion").Text; f.Close(); })) != null);

            // The three devices of the stand-in site run the firmware of 3.4.0.
            Assert.Equal(T.getText("STR_OUTCOME_OK_TITLE", new string[] { "3.4.0" }), title);
            Assert.Equal("3.4.0-21", NorviDorFirmwareUtils.Instance.getDetectedNorviDorVersionName());
            Assert.Equal(3, NorviDorFirmwareUtils.Instance.DeviceVersions.Count);
        }

        [Fact]
        public void TheFirmwareUpgradeHandsTheReleaseToTheUpdater()
        {
            LoadManifest();
            FWUModel.Create(false);
            IPerFWInfoManager.IPerRelease release = IPerFWInfoManager.Instance.getWellKnownReleaseInfo("3.5.0");
            InterfaceDefinition nic = InterfaceDefinition.getLocalInterfaces()[0];

            string file = UpdaterInterchange.PackToFile(FWUModel.getInstance().buildUpdaterParams(release, nic, 1000));
            UpdaterParams p = UpdaterInterchange.UnPackFromFile(file);

            // What DorroVan checks before it upgrades the site.
            Assert.Equal("3.5.0-12", p.MupVersion);
            Assert.True(UpdaterParams.CheckFormatMupVersion(p.MupVersion));
            Assert.True(UpdaterParams.CheckFormatMacInterface(p.MacInterface));
            Assert.True(UpdaterParams.CheckFormatLanguage(p.Language));
            Assert.Equal(1000 + UpdaterInterchange.VALIDITY_TIMEOUT_SECS, p.ExpirationTime);
            Assert.Equal(Application.ExecutablePath, p.RelaunchCommand);
        }

        /// <summary>Manage site 2.2.0-23's update (boxes closed); its folder.</summary>
        private string updateComponent(bool expected, List<string> boxes = null)
        {
            SubComponentManager.HandleComponents();
            using (closeBoxes(boxes))
                Assert.Equal(expected, SubComponentManager.Instance.updateComponent("2.2.0-23"));
            return Path.GetDirectoryName(NorviDorUtils.getIITExePath("2.2.0-23"));
        }

        [Fact]
        public void ManageSiteInstallsTheZipOfTheFirmwareServer()
        {
            LoadManifest();
            string dest = updateComponent(true);
            // The stand-in's BrinoRex zip, stamped with the family and build.
            Assert.Equal("2.2.0-23 release 2.2.0-30\n", File.ReadAllText(Path.Combine(dest, "build.txt")));
            Assert.True(File.Exists(Path.Combine(dest, "BrinoRex.exe")));
            Directory.Delete(dest, true);
        }

        [Fact]
        public void AFailedDownloadInstallsNothing()
        {
            ReadManifest("http://127.0.0.1:1/");
            List<string> boxes = new List<string>();
            string dest = updateComponent(false, boxes);
            Assert.Equal(new[] { T.getText("STR_PROBLEM_DETECTED") }, boxes);
            Assert.False(Directory.Exists(dest) && Directory.EnumerateFileSystemEntries(dest).Any());
        }
    }
}
