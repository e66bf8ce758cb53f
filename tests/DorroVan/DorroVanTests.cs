using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DorroVan;
using SelroVia;
using USharpShared;
using Xunit;
using static UPTK_Extension.UPTK_Extension_Wrapper;

namespace Tests.DorroVan
{
    /// <summary>
    /// DorroVan is a WPF program and does not run under Mono; these tests drive the parts of its
    /// start and discovery that load without WPF.
    /// </summary>
    public class StartGateTests
    {
        /// <summary>
        /// A loopback HTTP server whose HEAD answers carry the Date header the expiry check reads.
        /// </summary>
        private static string StartDateServer(int answers)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            Task.Run(() =>
            {
                for (int i = 0; i < answers; i++)
                {
                    using (TcpClient client = listener.AcceptTcpClient())
                    using (NetworkStream s = client.GetStream())
                    {
                        byte[] buf = new byte[4096];
                        s.Read(buf, 0, buf.Length);
                        byte[] reply = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nDate: " + DateTime.UtcNow.ToString("R") + "\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
                        s.Write(reply, 0, reply.Length);
                    }
                }
                listener.Stop();
            });
            return "http://127.0.0.1:" + port + "/";
        }

        private static UpdaterParams Unpacked(long expirationTime)
        {
            UpdaterParams p = new UpdaterParams
            {
                MacInterface = "02:00:00:00:00:01",
                MupVersion = "3.3.0",
                IupgVersion = "1.0.0",
                CloudEnvironment = "release",
                HtpDateServer = StartDateServer(1),
                ExpirationTime = expirationTime,
                Language = "en-GB"
            };
            string file = UpdaterInterchange.PackToFile(p);
            try
            {
                return UpdaterInterchange.UnPackFromFile(file);
            }
            finally
            {
                File.Delete(file);
            }
        }

        private static long Now()
        {
            return (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
        }

        /// <summary>
        /// The check, waited for off any synchronization context. Not an async test: after an await
        /// xunit goes on with the rest of the run on another thread, and Mono's WinForms context
        /// posts every continuation to the first thread that made a control (then never pumped).
        /// </summary>
        private static Tuple<bool, long> CheckExpirationTime(UpdaterParams p)
        {
            SynchronizationContext context = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(null);
            try
            {
                return p.CheckExpirationTime().GetAwaiter().GetResult();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(context);
            }
        }

        [Fact]
        public void ParametersFromTheCallerPassTheGate()
        {
            UpdaterParams p = Unpacked(Now() + 600);

            Tuple<bool, long> expiry = CheckExpirationTime(p);

            Assert.True(expiry.Item1);
            Assert.True(UpdaterParams.CheckFormatMacInterface(p.MacInterface));
            Assert.True(UpdaterParams.CheckFormatLanguage(p.Language));
            Assert.Equal(eRuntimeDataLevel.RELEASE, p.CloudEnvironment.ToRuntimeDataLevel());
        }

        [Fact]
        public void ExpiredParametersAreRefused()
        {
            UpdaterParams p = Unpacked(Now() - 60);

            Tuple<bool, long> expiry = CheckExpirationTime(p);

            Assert.False(expiry.Item1);
            Assert.True(expiry.Item2 > 0);
        }

        /// <summary>
        /// App compares IupgVersion with the exe's ProductVersion, which must be a plain x.y.z.
        /// </summary>
        [Fact]
        public void ToolVersionHasTheFormTheGateAccepts()
        {
            string productVersion = FileVersionInfo.GetVersionInfo(typeof(ProvisioningService).Assembly.Location).ProductVersion;

            Assert.True(UpdaterParams.CheckFormatIupgVersion(productVersion), productVersion);
        }
    }

    public class LogTests
    {
        /// <summary>
        /// "Clear log" empties the current file; "Export log" zips the log folder.
        /// </summary>
        [Fact]
        public void ClearedLogExportsOnlyLaterLines()
        {
            string folder = Path.Combine(Path.GetTempPath(), "DorroVanLog" + Guid.NewGuid().ToString("N"));
            string zip = folder + ".zip";
            Log log = new Log();
            try
            {
                log.Start(folder);
                log.Write("before clear", Log.eVerbosity.V_INFO);
                log.Clear();
                log.Write("after clear", Log.eVerbosity.VERBOSED);
                log.Export(zip);
                log.Stop();

                using (System.IO.Compression.ZipArchive archive = System.IO.Compression.ZipFile.OpenRead(zip))
                {
                    Assert.Single(archive.Entries);
                    string text = new StreamReader(archive.Entries[0].Open()).ReadToEnd();
                    Assert.Contains("after clear", text);
                    Assert.DoesNotContain("before clear", text);
                }
            }
            finally
            {
                log.Stop();
                File.Delete(zip);
                Directory.Delete(folder, true);
            }
        }
    }

    [Collection("Uptk")]
    public class DiscoveryTests
    {
        [Fact]
        public void ToolAndUpdaterDescriptorsAreFilteredOut()
        {
            ProvisioningService provisioning = ProvisioningService.Instance;

            DeviceDescriptor tool = provisioning.GetFilteredDescriptor(new descriptor { dev_type = McastDevType.CONFIGURATOR, mac_addr = "02:00:00:00:00:21" }, out bool toolForbidden);
            DeviceDescriptor updater = provisioning.GetFilteredDescriptor(new descriptor { dev_type = McastDevType.UPGRADER_TCP_TRANSFER, mac_addr = "02:00:00:00:00:22" }, out bool updaterForbidden);
            DeviceDescriptor server = provisioning.GetFilteredDescriptor(new descriptor { dev_type = McastDevType.SERVER, mac_addr = "02:00:00:00:00:23", model = "1060.1" }, out bool serverForbidden);

            Assert.Null(tool);
            Assert.True(toolForbidden);
            Assert.Null(updater);
            Assert.True(updaterForbidden);
            Assert.False(serverForbidden);
            Assert.Equal(DeviceDescriptor.eGroupSelection.IPC_SERVER, server.GroupSelection);
        }

        /// <summary>
        /// The stand-in answers each request through the callback with the request's component,
        /// command and sub-command; only the enabled, matching subscription gets it.
        /// </summary>
        [Fact]
        public void AnswersReachOnlyEnabledMatchingSubscriptions()
        {
            StandardInterface si = StandardInterface.getInstance();
            List<string> received = new List<string>();
            ManualResetEventSlim answered = new ManualResetEventSlim();
            string any = si.Subscribe(m => { lock (received) received.Add("any:" + m.subCommand); if (m.subCommand == "GET_MUP_INFO") answered.Set(); }, true, StandardInterface.FUP_COMPONENT, StandardInterface.FUP_COMMAND, "");
            string off = si.Subscribe(m => { lock (received) received.Add("off"); }, false, StandardInterface.FUP_COMPONENT, StandardInterface.FUP_COMMAND, "GET_MUP_INFO");
            string other = si.Subscribe(m => { lock (received) received.Add("other"); }, true, StandardInterface.FUP_COMPONENT, StandardInterface.FUP_COMMAND, "GET_DIRECTOR_INFO");
            try
            {
                Assert.True(StandardInterface.Send_CMD_UPGRADE_GET_MUP_INFO());

                Assert.True(answered.Wait(5000));
                Thread.Sleep(200);
                lock (received)
                {
                    // Other tests' update commands share the component and command, so "any" may
                    // see them too.
                    Assert.Contains("any:GET_MUP_INFO", received);
                    Assert.DoesNotContain("off", received);
                    Assert.DoesNotContain("other", received);
                }
            }
            finally
            {
                si.SetEnableNotification(any, false);
                si.SetEnableNotification(other, false);
            }
        }
    }
}
