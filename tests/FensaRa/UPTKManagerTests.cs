using System;
using System.Net;
using System.Net.Sockets;
using FensaRa.Uptk;
using UPTK_Extension;
using Xunit;

namespace Tests.FensaRa
{
    /// <summary>The device stand-in (libUPTK_Extension.so) and its site of three devices on 127.0.0.11-13.</summary>
    public class UptkSession
    {
        /// <summary>The stand-in's site as it starts: other classes distribute new keys and configurations.</summary>
        [System.Runtime.InteropServices.DllImport(UPTK_Extension_Wrapper.libRSPlay)]
        internal static extern void StubResetSite();
    }

    [Collection("Uptk")]
    public class UPTKManagerTests
    {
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
