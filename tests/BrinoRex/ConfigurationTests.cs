using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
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
        }
    }

    /// <summary>
    /// The Configuration panel on the device stand-in, connected once (keys and configuration taken
    /// from the site at start), then each of its actions as the panel calls its model.
    /// </summary>
    [Collection("Uptk")]
    public class ConfigurationTests : IClassFixture<SiteRestore>
    {
        private static List<string> sStartDialogs;
        // The PC's key timestamp and configuration receiver once connected (the Apply of a test renews the keys).
        private static long sKeysTs;
        private static bool sReceiverOn;
        private readonly frmMain mMain = frmMain.instance ?? new MainWindowFixture().Main;
        private readonly usrPanelConfiguration mPanel = MainWindowFixture.Field<usrPanelConfiguration>(frmMain.instance, "pnlConfiguration");
        private readonly ConfigurationModel mModel = Models.Instance.ModelConfiguration;

        public ConfigurationTests()
        {
            if (sStartDialogs == null)
            {
                sStartDialogs = MainWindowFixture.Connect();
                sKeysTs = UPTKManager.Instance.GetLocalKeyTimestamp();
                sReceiverOn = UPTKManager.Instance.IsConfigReceiverCapabilityOn();
            }
        }

        /// <summary>Runs action while the user answers: password boxes get password, the first first (see MainWindowFixture.AsUser).</summary>
        private static List<string> withUser(string password, Action action, string first = null)
        {
            return MainWindowFixture.AsUser(action, password, first: first);
        }

        private void click(string handler)
        {
            typeof(usrPanelConfiguration).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(mPanel, new object[] { null, EventArgs.Empty });
        }

        private static long[] deviceConfigTimestamps()
        {
            return UPTKManager.Instance.GetDescriptorListCopy().Where(d => d.configTimestamp > 0).Select(d => d.configTimestamp).ToArray();
        }

        [Fact]
        public void KeysAndConfigurationAreTakenFromTheSiteAtConnection()
        {
            Assert.Equal(2, sStartDialogs.Count(d => d == T_("STR_ADMINISTRATOR_PASSWORD")));
            Assert.True(mModel.isReady);
            // The site's keys are this PC's, and its configuration receiver is off again.
            Assert.Equal(1695000000L, sKeysTs);
            Assert.False(sReceiverOn);
            // The configuration and system id of the site's devices are the project's now.
            Assert.Equal(1690000000, Project.Instance.getProjectSettigs().systemId);
            Assert.True(Project.Instance.getProjectSettigs().configAvailable);
            Assert.True(File.Exists(Project.Instance.getUserConfigurationPath()));
            Assert.Equal(Project.Instance.getProjectSettigs().projectName, ConfigurationManager.getSiteName());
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
                long edited = Project.Instance.getProjectSettigs().configTimestamp;
                Assert.True(edited > before);
                Assert.False(mModel.IsConfigurationAlignedToSystem());
                Assert.False(Project.Instance.isConfigurationBackupAvailable());
                // The PC's network settings are shown against the configuration's.
                Assert.Contains(USharpShared.T.getText("STR_NETWORK_SETTINGS_MISMATCH", UPTKManager.Instance.SelectedInterface.MacAddr), withUser("", mMain.showNetworkSettingsChangedWarningIfNeeded));
                // Import from file: once the configurator is done the project holds the file, the
                // one before it kept as backup.
                string copy = Path.GetTempFileName();
                File.Copy(Project.Instance.getUserConfigurationPath(), copy, true);
                Assert.Equal(0, mModel.startConfiguratorProcessForImportFromFile(copy, true));
                Assert.True(Project.Instance.isConfigurationBackupAvailable());

                // Apply: locked first, distributed, complete once no device is older.
                withUser("", () =>
                {
                    Assert.True(mModel.startApplyConfigurationChanges(Project.Instance.getUserConfigurationPath()));
                    MainWindowFixture.PumpUntil(() => mModel.State == ConfigurationModel._States.STATE_DISTRIBUTED, 60);
                    MainWindowFixture.PumpUntil(() => Models.Instance.ModelDiagnostic.ListDevicesInConfiguration.Count == 2, 20);
                });
                Assert.Equal(ConfigurationModel._States.STATE_DISTRIBUTED, mModel.State);
                Assert.False(mModel.OperationCompletedWithError);
                Assert.True(Project.Instance.getProjectSettigs().isLocked);
                Assert.Equal(2, Models.Instance.ModelDiagnostic.ListDevicesInConfiguration.Count);
                Assert.True(mModel.IsConfigurationAlignedToSystem());
            }, "PASSWORD", "wrong", "PC_ADDRESSING", "static", "PC_IP", "127.0.0.99");
        }

        [Fact]
        public void AbortEndsTheDistributionWithAnError()
        {
            withUser("", () =>
            {
                Assert.True(mModel.startApplyConfigurationChanges(Project.Instance.getUserConfigurationPath()));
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
            List<frmDeviceDescriptorsList> lists = Application.OpenForms.OfType<frmDeviceDescriptorsList>().ToList();
            Assert.Equal(4, lists.Count);
            DiagnosticModel d = Models.Instance.ModelDiagnostic;
            int[] expected = { d.ListDevicesInConfiguration.Count, d.ListDevicesNotInConfiguration.Count, d.ListDevicesOlderConfiguration.Count, d.ListDevicesNewerConfiguration.Count };
            Assert.Equal(expected.OrderBy(n => n), lists.Select(l => MainWindowFixture.Field<ObjectListView>(l, "olvDescriptors").Items.Count).OrderBy(n => n));
            foreach (Form f in lists)
                f.Close();
        }

        private static string T_(string key)
        {
            return USharpShared.T.getText(key);
        }
    }
}
