using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using BrinoRex;
using USharpShared;
using Xunit;

namespace Tests.BrinoRex
{
    /// <summary>The site online with its project and the diagnostics running, as after Connect.</summary>
    internal static class DiagnosticSite
    {
        public const string PANEL = "02:00:00:00:00:11";
        public const string DECODER = "02:00:00:00:00:13";
        private const System.Reflection.BindingFlags NPI = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;

        public static DiagnosticModel Start()
        {
            MainWindowFixture.Site();
            DiagnosticModel diag = Models.Instance.ModelDiagnostic;
            Assert.True(MainWindowFixture.PumpUntil(() => diag.IsStarted, 30), "the diagnostics did not start");
            return diag;
        }

        /// <summary>Every row of the table (internal to BrinoRex: the CSV export reads it).</summary>
        public static DataRowCollection AllRows(DiagnosticModel diag)
        {
            return (DataRowCollection)typeof(DiagnosticModel).GetMethod("getAllRows", NPI).Invoke(diag, null);
        }

        /// <summary>The device's uptime as its DateTimeNotify tells it.</summary>
        public static long Uptime(DiagnosticModel diag, string mac)
        {
            DiagnosticDateTimeInfo info = null;
            DiagnosticModel.DateTimeReceivedHandler h = (s, ok, i) => { if (ok) info = i; };
            diag.DateTimeReceived += h;
            try
            {
                Assert.True(diag.StdIntGetDateTime(mac));
                Assert.True(MainWindowFixture.PumpUntil(() => info != null, 10));
            }
            finally
            {
                diag.DateTimeReceived -= h;
            }
            Assert.Equal(mac, info.MACAddress);
            return info.uptimeInInSeconds;
        }

        private static readonly HashSet<UserPanel> sLoaded = new HashSet<UserPanel>();

        /// <summary>The user opens the panel from its button on the left (its first showing loads it; the window is not shown here).</summary>
        public static P Open<P>(string field) where P : UserPanel
        {
            P panel = MainWindowFixture.Field<P>(frmMain.instance, field);
            if (sLoaded.Add(panel))
                typeof(UserControl).GetMethod("OnLoad", NPI).Invoke(panel, new object[] { EventArgs.Empty });
            typeof(frmMain).GetMethod("showPanel", NPI).Invoke(frmMain.instance, new object[] { panel });
            return panel;
        }

        /// <summary>The user clicks the panel's button (enabled), answers OK to a question (OK/Cancel); the other boxes are read and closed.</summary>
        public static List<string> Click(UserControl panel, string button, int seconds = 60)
        {
            Assert.True(MainWindowFixture.Field<Button>(panel, button).Enabled, button);
            return MainWindowFixture.AsUser(() => MainWindowFixture.Click(panel, button + "_Click"), seconds: seconds, onForm: f =>
            {
                var b = MainWindowFixture.All(f).OfType<Button>();
                return b.Any(x => x.Text == "Cancel") && f.BeginInvoke((MethodInvoker)b.First(x => x.Text == "OK").PerformClick) != null;
            });
        }
    }

    /// <summary>The site with a UPS power supply, an entrance panel failing its autotest, an internet link and 35 devices (two pages of the table).</summary>
    public class LargeSite : IDisposable
    {
        private static readonly string[] ENV = { "UPTK_STUB_UPS", "UPTK_STUB_AUTOTEST_FAILURE", "UPTK_STUB_INTERNET", "UPTK_STUB_DEVICES" };

        public LargeSite()
        {
            for (int i = 0; i < 4; i++)
                Environment.SetEnvironmentVariable(ENV[i], i < 3 ? "1" : "35");
            // Unlocked now: the next MainWindowFixture.Site starts on it.
            FensaRa.UptkSession.StubResetSite();
        }

        public void Dispose()
        {
            foreach (string v in ENV)
                Environment.SetEnvironmentVariable(v, null);
            new SiteRestore().Dispose();
            // The window's list drops the large site's devices (an enumeration adds and never removes): maps erased, enumerated again.
            global::FensaRa.Uptk.UPTKManager.Instance.eraseDevices();
        }
    }

    /// <summary>The Diagnostic panel's table and device buttons, clicked with the device's row selected.</summary>
    [Collection("Uptk")]
    public class DiagnosticTests : IClassFixture<LargeSite>, IDisposable
    {
        private const string POWER_SUPPLY = "02:00:00:00:00:14";
        private readonly DiagnosticModel mDiag = DiagnosticSite.Start();
        private readonly usrPanelDiagnostic mPanel = DiagnosticSite.Open<usrPanelDiagnostic>("pnlDiagnostic");
        private readonly DataGridView mGrid;
        private readonly TextBox mSearch;

        public DiagnosticTests()
        {
            mGrid = MainWindowFixture.Field<DataGridView>(mPanel, "dataGridViewDevices");
            mSearch = MainWindowFixture.Field<TextBox>(mPanel, "textBoxSearch");
            Assert.True(MainWindowFixture.PumpUntil(() => DiagnosticSite.AllRows(mDiag).Count == 35 && mGrid.Rows.Count == 30, 30));
        }

        /// <summary>The user empties the search box and shows all (the table's rows are the model's: other tests read them).</summary>
        public void Dispose()
        {
            mSearch.Text = "";
            MainWindowFixture.Field<ComboBox>(mPanel, "cbFilter").SelectedIndex = 0;
        }

        /// <summary>The user finds the device with the search box, clicks its row, then the button.</summary>
        private List<string> click(string mac, string button)
        {
            MainWindowFixture.Click(mPanel, "textBoxSearch_Click");
            mSearch.Text = mac;
            MainWindowFixture.Click(mPanel, "dataGridViewDevices_CellClick", new DataGridViewCellEventArgs(0, 0));
            return DiagnosticSite.Click(mPanel, button);
        }

        private string[] shown(int col)
        {
            return mGrid.Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells[col].Value).ToArray();
        }

        [Fact]
        public void TheTablePagesAndFollowsSearchFilterAndSort()
        {
            // 30 rows a page: the right arrow (handler buttonPageDown_Click) shows the other 5.
            Assert.Equal(30, mGrid.Rows.Count);
            MainWindowFixture.Click(mPanel, "buttonPageDown_Click");
            Assert.Equal(5, mGrid.Rows.Count);
            Assert.True(MainWindowFixture.Field<Button>(mPanel, "buttonPageDown").Enabled);
            Assert.False(MainWindowFixture.Field<Button>(mPanel, "buttonPageUp").Enabled);

            // The search box matches names and MACs, without case, from the first page.
            MainWindowFixture.Click(mPanel, "textBoxSearch_Click");
            mSearch.Text = "DECOD";
            Assert.Equal(new[] { DiagnosticSite.DECODER }, shown(DiagnosticModel.COL_DEVICE_MAC));
            mSearch.Text = "";
            Assert.Equal(30, mGrid.Rows.Count);

            // "Working" needs alive, aligned, configured devices of the project's own system passing their autotest; "Broken" shows the rest.
            ComboBox filter = MainWindowFixture.Field<ComboBox>(mPanel, "cbFilter");
            filter.SelectedIndex = 1;
            Assert.Equal(new[] { DiagnosticSite.PANEL }, shown(DiagnosticModel.COL_DEVICE_MAC));
            filter.SelectedIndex = 2;
            Assert.Equal(30, mGrid.Rows.Count);
            filter.SelectedIndex = 0;

            // The first click on a column's header sorts ascending, the next descending.
            var header = new DataGridViewCellMouseEventArgs(DiagnosticModel.COL_DEVICE_NAME, -1, 0, 0, new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
            MainWindowFixture.Click(mPanel, "dataGridViewDevices_ColumnHeaderMouseClick", header);
            Assert.Equal("Apartment 1", shown(DiagnosticModel.COL_DEVICE_NAME)[0]);
            MainWindowFixture.Click(mPanel, "dataGridViewDevices_ColumnHeaderMouseClick", header);
            Assert.Equal("Power supply", shown(DiagnosticModel.COL_DEVICE_NAME)[0]);
        }

        [Fact]
        public void TheCsvExportHoldsTheTableRows()
        {
            // The user saves it under a new name in the file dialog: a header, then each row of the table (both pages).
            string csv = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".csv");
            MainWindowFixture.AsUser(() => MainWindowFixture.Click(mPanel, "buttonCSV_Click"), onForm: f => MainWindowFixture.PickFile(f, csv));
            Assert.Equal(DiagnosticSite.AllRows(mDiag).Cast<DataRow>().Select(r => string.Join(";", r.ItemArray.Select(c => "\"" + c + "\""))), File.ReadAllLines(csv).Skip(1));
        }

        /// <summary>The box the button ends with.</summary>
        [Theory]
        [InlineData(DiagnosticSite.DECODER, "buttonPing", "STR_DEVICE_REPLIED_CORRECTLY")]
        [InlineData(DiagnosticSite.DECODER, "buttonCheckInternetConnection", "STR_DEVICE_IS_CONNECTED_TO_INTERNET")]
        [InlineData(POWER_SUPPLY, "buttonUPSInfo", POWER_SUPPLY + ": UPS on mains, battery 100%")]
        [InlineData(DiagnosticSite.PANEL, "buttonFailureInfo", "Camera module not responding")]
        public void TheDeviceAnswersTheButton(string mac, string button, string answer)
        {
            Assert.Contains(T.getText(answer), click(mac, button).Single());
        }

        [Fact]
        public void ARebootRestartsTheDeviceUptime()
        {
            System.Threading.Thread.Sleep(2000);
            long before = DiagnosticSite.Uptime(mDiag, DiagnosticSite.PANEL);
            Assert.Equal(new[] { T.getText("STR_REBOOT_COMMAND_SENT") }, click(DiagnosticSite.PANEL, "buttonReboot"));
            Assert.True(DiagnosticSite.Uptime(mDiag, DiagnosticSite.PANEL) < before);
        }

        /// <summary>A factory reset or an erase, confirmed: the row says the device is not configured.</summary>
        [Theory]
        [InlineData(DiagnosticSite.DECODER, "buttonFactoryReset", "STR_FACTORY_RESET_COMMAND_SENT")]
        [InlineData(POWER_SUPPLY, "buttonEraseConfig", "STR_ERASE_CONFIG_COMMAND_SENT")]
        public void TheDeviceLosesItsConfiguration(string mac, string button, string sent)
        {
            Assert.Equal(new[] { T.getText(sent) }, click(mac, button));
            Assert.True(MainWindowFixture.PumpUntil(() => mGrid.Rows.Count > 0 && mGrid.Rows[0].Cells[DiagnosticModel.COL_DEVICE_CONFIGURED].Value.Equals(T.getText("STR_NO")), 10));
        }
    }
}
