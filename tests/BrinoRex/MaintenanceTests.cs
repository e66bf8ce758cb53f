/*
 * Drives the maintenance panel against the shared Uptk site and checks the panel's effect on the
 * diagnostic model. Each test gets a freshly started diagnostic model and panel through its field
 * initializers.
 */
using System.Data;
using System.Linq;
using BrinoRex;
using USharpShared;
using Xunit;

namespace Tests.BrinoRex
{
    [Collection("Uptk")]
    public class MaintenanceTests
    {
        private readonly DiagnosticModel mDiag = DiagnosticSite.Start();
        private readonly usrPanelMaintenance mPanel = DiagnosticSite.Open<usrPanelMaintenance>("pnlMaintenance");

        [Fact]
        public void ServerModeDeviceGoesServerless()
        {
            // The variable is set only around StubResetSite, so only the rebuilt site sees it. The
            // wait below expects exactly one device in server mode, polled with a limit of 10.
            System.Environment.SetEnvironmentVariable("UPTK_STUB_SERVER_MODE", "1");
            FensaRa.UptkSession.StubResetSite();
            System.Environment.SetEnvironmentVariable("UPTK_STUB_SERVER_MODE", null);
            Assert.True(MainWindowFixture.PumpUntil(() => mDiag.NumDevicesInServerMode == 1, 10));
            // The panel asks the site to go serverless for a minute and a half.
            Assert.Equal(new[] { T.getText("STR_ALL_DEVICES_ARE_NOW_IN_SERVERLESS_MODE") },
                DiagnosticSite.Click(mPanel, "btnSetServerlessMode", 150));
            Assert.Equal(0, mDiag.NumDevicesInServerMode);
        }

        [Fact]
        public void AMulticastRebootRestartsEveryDevice()
        {
            // The pause gives the devices uptime to lose: after the reboot, each must report a
            // lower uptime than before.
            System.Threading.Thread.Sleep(2000);
            string[] devices = DiagnosticSite.AllRows(mDiag).Cast<DataRow>().Select(r => (string)r[DiagnosticModel.COL_DEVICE_MAC]).ToArray();
            // The site is expected to hold exactly three devices, each identified by its MAC
            // column.
            Assert.Equal(3, devices.Length);
            long[] before = devices.Select(mac => DiagnosticSite.Uptime(mDiag, mac)).ToArray();
            Assert.Equal(new[] { T.getText("STR_SYSTEM_REBOOT_OK") }, DiagnosticSite.Click(mPanel, "btnMulticastReboot"));
            for (int i = 0; i < devices.Length; i++)
                Assert.True(DiagnosticSite.Uptime(mDiag, devices[i]) < before[i], devices[i]);
        }
    }
}
