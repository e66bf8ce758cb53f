using System.Data;
using System.Linq;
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
            string[] devices = DiagnosticSite.AllRows(mDiag).Cast<DataRow>().Select(r => (string)r[DiagnosticModel.COL_DEVICE_MAC]).ToArray();
            Assert.Equal(3, devices.Length);
            long[] before = devices.Select(mac => DiagnosticSite.Uptime(mDiag, mac)).ToArray();
            Assert.True(mDiag.StdIntRebootAllDevices(UPTKManager.Instance.SelectedInterface.MacAddr));
            for (int i = 0; i < devices.Length; i++)
                Assert.True(DiagnosticSite.Uptime(mDiag, devices[i]) < before[i], devices[i]);
        }
    }
}
