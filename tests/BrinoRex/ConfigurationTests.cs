using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using BrightIdeasSoftware;
using BrinoRex;
using BrinoRex.Projects;
using FensaRa.Uptk;
using Xunit;

namespace Tests.BrinoRex
{
    /// <summary>Puts the device stand-in's site back as the other tests expect it (configured, unlocked).</summary>
    public class SiteRestore : IDisposable
    {
        public void Dispose()
        {
            FensaRa.UptkSession.StubResetSite();
            // A connected window sees the site unlocked before the next test asks it (MainWindowFixture.Site).
            MainWindowFixture.PumpUntil(() => frmMain.instance == null || Models.Instance.ModelApplication.State != ApplicationModel._States.STATE_CONNECTED
                || Models.Instance.ModelDiagnostic.isSystemLocked() != eSystemLockedStatus.LOCKED, 10);
        }
    }

    /// <summary>
    /// The Configuration panel on the device stand-in, connected once (keys and configuration taken
    /// from the site at start), then each of its actions as the user clicks it.
    /// </summary>
    [Collection("Uptk")]
    public class ConfigurationTests : IClassFixture<SiteRestore>
    {
        private static List<string> sStartDialogs;
        private readonly frmMain mMain = frmMain.instance ?? new MainWindowFixture().Main;
        private readonly usrPanelConfiguration mPanel = MainWindowFixture.Field<usrPanelConfiguration>(frmMain.instance, "pnlConfiguration");
        private readonly ConfigurationModel mModel = Models.Instance.ModelConfiguration;

        public ConfigurationTests()
        {
            if (sStartDialogs == null)
            {
                sStartDialogs = MainWindowFixture.Connect();
                // The user works once the start has locked the site (an Apply before locks it first, taking the site's configuration).
                Assert.True(MainWindowFixture.PumpUntil(() => Models.Instance.ModelDiagnostic.isSystemLocked() == eSystemLockedStatus.LOCKED, 30));
            }
        }

        /// <summary>Runs action while the user answers: password boxes get password, the first first (see MainWindowFixture.AsUser).</summary>
        private static List<string> withUser(string password, Action action, string first = null)
        {
            return MainWindowFixture.AsUser(action, password, first: first);
        }

        private void click(string handler)
        {
            MainWindowFixture.Click(mPanel, handler);
        }

        private static long[] deviceConfigTimestamps()
        {
            return UPTKManager.Instance.GetDescriptorListCopy().Where(d => d.configTimestamp > 0).Select(d => d.configTimestamp).ToArray();
        }

        [Fact]
        public void EditedConfigurationIsModifiedThenAppliedAndDistributed()
        {
            MainWindowFixture.WithConfigurator(() =>
            {
                long before = Project.Instance.getProjectSettigs().configTimestamp;
                // A wrong password typed in the configurator: it saves nothing, nothing is asked.
                Assert.Empty(withUser("admin", () =>
                {
                    click("btnCfgDistEdit_Click");
                    // The window runs on before the user's next click (the refusal reaches the panel meanwhile).
                    MainWindowFixture.PumpUntil(() => false, 1);
                }));
                Assert.Equal(before, Project.Instance.getProjectSettigs().configTimestamp);
                // Edit with PC network settings other than the adapter's: the configurator saves the
                // file; the watcher marks the configuration modified once its installer password is
                // given, asked once.
                Environment.SetEnvironmentVariable("CONFIGURATOR_STUB_PASSWORD", "admin");
                List<string> dialogs = withUser("admin", () =>
                {
                    click("btnCfgDistEdit_Click");
                    MainWindowFixture.PumpUntil(() => mModel.State == ConfigurationModel._States.STATE_MODIFIED, 30);
                    MainWindowFixture.PumpUntil(() => false, 2);
                });
                Assert.Equal(new[] { T_("STR_IMPORT_CONFIGURATION") }, dialogs);
                Assert.Equal(ConfigurationModel._States.STATE_MODIFIED, mModel.State);
                // The configurator was given the site's devices in an XML file it can read.
                string[] started = File.ReadAllLines(Path.Combine(Path.GetDirectoryName(UtilityClass.Utils.getConfiguratorLocalPath()), "configurator.log")).Last().Split('\t');
                Assert.NotEmpty(System.Xml.Linq.XDocument.Load(started[Array.IndexOf(started, "--devices_file") + 1]).Root.Elements("device"));
                long edited = Project.Instance.getProjectSettigs().configTimestamp;
                Assert.True(edited > before);
                Assert.False(mModel.IsConfigurationAlignedToSystem());
                Assert.False(Project.Instance.isConfigurationBackupAvailable());
                // Import from file: the user picks a copy of it in the file dialog; once the configurator is done the panel
                // shows the file imported and keeps no backup.
                string copy = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".ccf");
                File.Copy(Project.Instance.getUserConfigurationPath(), copy);
                MainWindowFixture.AsUser(() => click("btnCfgDistImportFromFile_Click"), onForm: f => MainWindowFixture.PickFile(f, copy));
                Assert.Equal(copy + " (" + T_("STR_IMPORTED") + ")", MainWindowFixture.Field<Label>(mPanel, "lblFilePath").Text);
                Assert.False(Project.Instance.isConfigurationBackupAvailable());

                // Apply: distributed, complete once no device is older; the distribution ends showing the PC's network
                // settings against the configuration's (the dialog stops the configuration model: the user reconnects).
                string mismatch = USharpShared.T.getText("STR_NETWORK_SETTINGS_MISMATCH", UPTKManager.Instance.SelectedInterface.MacAddr);
                dialogs = new List<string>();
                MainWindowFixture.AsUser(() =>
                {
                    click("btnCfgDistApply_Click");
                    MainWindowFixture.PumpUntil(() => dialogs.Contains(mismatch) && !Application.OpenForms.OfType<frmNetworkSettings>().Any(), 60);
                    MainWindowFixture.PumpUntil(() => Models.Instance.ModelDiagnostic.ListDevicesInConfiguration.Count == 2, 20);
                }, "", seen: dialogs);
                Assert.Contains(mismatch, dialogs);
                Assert.False(mModel.OperationCompletedWithError);
                Assert.True(Project.Instance.getProjectSettigs().isLocked);
                Assert.Equal(2, Models.Instance.ModelDiagnostic.ListDevicesInConfiguration.Count);
                Assert.True(mModel.IsConfigurationAlignedToSystem() && deviceConfigTimestamps().Min() >= edited);
            }, "PASSWORD", "wrong", "PC_ADDRESSING", "static", "PC_IP", "127.0.0.99");
        }

        [Fact]
        public void AbortEndsTheDistributionWithAnError()
        {
            withUser("", () =>
            {
                click("btnCfgDistApply_Click");
                click("buttonAbort_Click");
                MainWindowFixture.PumpUntil(() => mModel.State == ConfigurationModel._States.STATE_DISTRIBUTED, 30);
            });
            Assert.Equal(ConfigurationModel._States.STATE_DISTRIBUTED, mModel.State);
            Assert.True(mModel.OperationCompletedWithError);
        }

        [Fact]
        public void ImportFromSystemTakesTheConfigurationTheDevicesHold()
        {
            // Edited first: the project's configuration is newer than the devices'.
            MainWindowFixture.Edit("PASSWORD", "admin");
            long devices = deviceConfigTimestamps().Max();
            Assert.NotEqual(devices, Project.Instance.getProjectSettigs().configTimestamp);
            withUser("", () =>
            {
                click("btnCfgDistImportFromSystem_Click");
                frmImportConfigurationFromSystemWizard wizard = Application.OpenForms.OfType<frmImportConfigurationFromSystemWizard>().Single();
                ListView list = wizard.Controls.OfType<ListView>().Single();
                // One configuration on the site, offered and selected.
                Assert.Single(list.Items);
                Button next = MainWindowFixture.Field<Button>(wizard, "btnNext");
                next.PerformClick();
                // No password given: the project's installer password is kept; Import.
                next.PerformClick();
            });
            Assert.Equal(devices, Project.Instance.getProjectSettigs().configTimestamp);
            Assert.Equal(ConfigurationModel._States.STATE_LOADED, mModel.State);
            foreach (Form f in Application.OpenForms.OfType<frmProcedureExecutionLog>().ToList())
                f.Close();
        }

        [Fact]
        public void TheFourDeviceListsShowTheirDevices()
        {
            withUser("", () =>
            {
                click("btnCfgDistShowDevicesConfigured_Click");
                click("btnCfgDistShowDevicesNotInConfiguration_Click");
                click("btnCfgDistShowDevicesWaitingForConfiguration_Click");
                click("btnCfgDistShowDevicesWithNewConfiguration_Click");
                MainWindowFixture.PumpUntil(() => false, 1);
            });
            // The site's three devices: the entrance panel and the decoder hold its configuration, none is out of it, older or newer.
            List<frmDeviceDescriptorsList> lists = Application.OpenForms.OfType<frmDeviceDescriptorsList>().ToList();
            Assert.Equal(new[] { 2, 0, 0, 0 }, lists.Select(l => MainWindowFixture.Field<ObjectListView>(l, "olvDescriptors").Items.Count));
            foreach (Form f in lists)
                f.Close();
        }

        private static string T_(string key)
        {
            return USharpShared.T.getText(key);
        }
    }
}
