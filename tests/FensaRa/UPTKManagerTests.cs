using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using FensaRa.Uptk;
using UPTK_Extension;
using Xunit;

namespace Tests.FensaRa
{
    /// <summary>
    /// The session the installer tools open: adapter, server detection, provisioning, over the
    /// device stand-in (libUPTK_Extension.so) that plays three devices on 127.0.0.11-13.
    /// UPTKManager is one per process: the classes that use it share the collection "Uptk", so
    /// they run one after another; this session first ends whatever session an earlier class left.
    /// </summary>
    public class UptkSession
    {
        public UPTKManager.ServerDiscoveryEventArgs Discovery;

        /// <summary>The stand-in's site as it starts: other classes distribute new keys and configurations.</summary>
        [System.Runtime.InteropServices.DllImport(UPTK_Extension_Wrapper.libRSPlay)]
        internal static extern void StubResetSite();

        public UptkSession()
        {
            StubResetSite();
            UPTKManager uptk = UPTKManager.Instance;
            uptk.SelectedInterface = new InterfaceDefinition { MacAddr = "02:00:00:00:00:01", IpAddr = "127.0.0.1", SubNet = "255.0.0.0", Name = "lo" };
            uptk.ModeProvFromNotify = true;
            uptk.UPTKShutDown();
            ManualResetEvent done = new ManualResetEvent(false);
            uptk.ServerDiscoveryDone += (s, e) => { Discovery = e; done.Set(); };
            string work = Path.Combine(Path.GetTempPath(), "uptk-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(work);
            uptk.startServerDetection(work);
            done.WaitOne(5000);
            uptk.startProvisioning(work, UPTK_Extension_Wrapper.McastDevType.NORVIDOR_INSTALLER_TOOL);
        }
    }

    [Collection("Uptk")]
    public class UPTKManagerTests : IClassFixture<UptkSession>
    {
        private readonly UptkSession session;

        public UPTKManagerTests(UptkSession session)
        {
            this.session = session;
        }

        [Fact]
        public void DiscoveryAndEnumerationFillTheDeviceList()
        {
            Assert.NotNull(session.Discovery);
            Assert.Equal(UPTKManager.UPTKServerStatus.SERVERLESS, session.Discovery.Data);
            Assert.Equal("127.0.0.11", session.Discovery.serverIP);

            UPTKManager.Instance.enumerateDevices();

            DevicesObject devices = UPTKManager.Instance.ObjDevices;
            Assert.Equal(new[] { "127.0.0.11", "127.0.0.12", "127.0.0.13" }, devices.devicesList.Select(d => d.Ip).ToArray());
            Assert.Equal(1, devices.DeviceTypes[(int)UPTK_Extension_Wrapper.McastDevType.SPECIAL_DECODER]);
            Assert.Equal(1695000000L, devices.m_LatestKeyTs);
            UPTK_Extension_Wrapper.descriptor panel = devices.devicesList[0].getDeviceDescriptor();
            Assert.Equal(1690000000L, panel.systemId);
            Assert.True(panel.bitCapabilities[(int)UPTK_Extension_Wrapper._DeviceCapabilities.CONFIGURATION_DISTRIBUTION]);
        }

        [Fact]
        public void ImportingKeysTakesTheDeviceKeysAndSwitchesTheReceiverBackOff()
        {
            UPTKManager uptk = UPTKManager.Instance;
            string mac = uptk.SelectedInterface.MacAddr;
            uptk.enableDisableConfigurationReceiverCapability(false, mac);

            Assert.True(uptk.importRemoteKeys(mac, "Admin123456", "02:00:00:00:00:12", "127.0.0.12"));

            Assert.Equal(1695000000L, uptk.GetLocalKeyTimestamp());
            Assert.False(uptk.IsConfigReceiverCapabilityOn());
        }

        [Fact]
        public void BusyUptkPortIsReported()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            Environment.SetEnvironmentVariable("UPTK_STUB_PORTS", port.ToString());
            try
            {
                Assert.True(UPTKManager.AreUPTKPortsInUseNoGUI());
                listener.Stop();
                Assert.False(UPTKManager.AreUPTKPortsInUseNoGUI());
            }
            finally
            {
                listener.Stop();
                Environment.SetEnvironmentVariable("UPTK_STUB_PORTS", null);
            }
        }
    }
}
