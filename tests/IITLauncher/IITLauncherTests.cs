using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows.Forms;
using FensaRa.Uptk;
using IITLauncher;
using IITShared;
using IITShared.IPerFWInfo;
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
        /// firmwareServerUrl names (the launcher's argument), as the launcher's start does.
        /// </summary>
        private static bool ReadManifest(string server)
        {
            SharedGlobal.SettingsManager.SetAppSetting("firmwareServerUrl", server + "Releases/getManifest.php");
            IPerFWInfoManager.Instance = null;
            IPerFWInfoManager.create(Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "iit-" + Guid.NewGuid().ToString("N"))).FullName);
            NorviDorFirmwareUtils.create("3.5.0");
            // On a worker thread, the window's loop running, as the launcher's start reads it (FormIntro).
            return Tests.BrinoRex.MainWindowFixture.Pump(System.Threading.Tasks.Task.Run(() => IPerFWInfoManager.Instance.readInfoFromServer()));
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
        /// Closes every box the test opened besides the dialog under test as soon as it shows (its title
        /// added to boxes), and the dialog itself after a minute with Abort, which no test expects (it
        /// then fails instead of hanging the run).
        /// </summary>
        private Timer closeBoxes(Form dialog, List<string> boxes = null)
        {
            DateTime end = DateTime.Now.AddMinutes(1);
            Timer close = new Timer { Interval = 500 };
            close.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f != dialog && !mOpenBefore.Contains(f)).ToList())
                {
                    boxes?.Add(f.Text);
                    f.Close();
                }
                if (DateTime.Now > end)
                    dialog.DialogResult = DialogResult.Abort;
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
        public void CheckSystemVersionDetectsTheSiteVersionFromItsDevices()
        {
            LoadManifest();
            InterfaceDefinition nic = InterfaceDefinition.getLocalInterfaces()[0];
            Assert.True(FormConnectUPTK.connect(nic));
            UPTKManager.Instance.enumerateDevices();

            bool toolsNotFound = true;
            NorviDorFirmwareUtils.Instance.detectNorviDorVersion(ref toolsNotFound);

            // The three devices of the stand-in site run the firmware of 3.4.0.
            Assert.False(toolsNotFound);
            Assert.Equal("3.4.0", NorviDorFirmwareUtils.Instance.getNorviDorVersion());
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

        [Fact]
        public void ManageSiteInstallsTheComponentFromItsZip()
        {
            string dir = Path.Combine(Path.GetTempPath(), "iit-" + Guid.NewGuid().ToString("N"));
            string zip = dir + ".zip";
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "BrinoRex.exe"), "new");
            ZipFile.CreateFromDirectory(dir, zip);
            string dest = Path.Combine(dir, "3.4.0");
            Directory.CreateDirectory(dest);
            File.WriteAllText(Path.Combine(dest, "BrinoRex.exe"), "old");

            using (FormUpdateComponent form = new FormUpdateComponent("NorviDor Installer Tools", "3.4.0", new Uri(zip).AbsoluteUri, dest))
            using (closeBoxes(form))
            {
                Assert.Equal(DialogResult.OK, form.ShowDialog());
            }
            Assert.Equal("new", File.ReadAllText(Path.Combine(dest, "BrinoRex.exe")));
        }

        [Fact]
        public void ABrokenComponentZipIsNotInstalled()
        {
            string zip = Path.GetTempFileName();
            File.WriteAllText(zip, "not a zip");
            string dest = Path.Combine(Path.GetTempPath(), "iit-" + Guid.NewGuid().ToString("N"));
            List<string> boxes = new List<string>();

            using (FormUpdateComponent form = new FormUpdateComponent("NorviDor Installer Tools", "3.4.0", new Uri(zip).AbsoluteUri, dest))
            using (closeBoxes(form, boxes))
            {
                Assert.Equal(DialogResult.Cancel, form.ShowDialog());
            }
            Assert.Equal(new[] { T.getText("STR_PROBLEM_DETECTED") }, boxes);
            Assert.False(Directory.Exists(dest) && Directory.EnumerateFileSystemEntries(dest).Any());
        }
    }
}
