using BrinoRex;
using FensaRa.Uptk;
using Xunit;

namespace Tests.BrinoRex
{
    [Collection("Uptk")]
    public class MaintenanceTests
    {
        private readonly DiagnosticModel mDiag = DiagnosticSite.Start();

        [Fact]
        public void ServerModeDeviceGoesServerless()
        {
            System.Environment.SetEnvironmentVariable("UPTK_STUB_SERVER_MODE", "1");
            FensaRa.UptkSession.StubResetSite();
            System.Environment.SetEnvironmentVariable("UPTK_STUB_SERVER_MODE", null);
            Assert.True(MainWindowFixture.PumpUntil(() => mDiag.NumDevicesInServerMode == 1, 10));
            Assert.True(Models.Instance.ModelMaintenance.MakeNetworkServerless());
            Assert.True(MainWindowFixture.PumpUntil(() => mDiag.NumDevicesInServerMode == 0, 10));
        }

        [Fact]
        public void AMulticastRebootRestartsEveryDevice()
        {
            System.Threading.Thread.Sleep(2000);
            long before = DiagnosticSite.Uptime(mDiag, DiagnosticSite.DECODER);
            Assert.True(mDiag.StdIntRebootAllDevices(UPTKManager.Instance.SelectedInterface.MacAddr));
            Assert.True(DiagnosticSite.Uptime(mDiag, DiagnosticSite.DECODER) < before);
        }
    }
}
