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
        public void ServerlessModeIsAccepted()
        {
            Assert.True(Models.Instance.ModelMaintenance.MakeNetworkServerless());
            Assert.Equal(0, mDiag.NumDevicesInServerMode);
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
