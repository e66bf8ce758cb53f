using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DorroVan;
using DorroVan.FileTransfer;
using DorroVan.Fup;
using FensaRa.Uptk;
using SelroVia;
using Xunit;
using static UPTK_Extension.UPTK_Extension_Wrapper;

namespace Tests.DorroVan
{
    /// <summary>
    /// The update engine (FWUpdateManager, FWCheckManager) driven as the windows drive it, over the
    /// device stand-in's site. One class: both are singletons.
    /// </summary>
    public class EngineTests : IDisposable
    {
        public void Dispose()
        {
            FWUpdateManager.Instance.Dispose();
        }

        /// <summary>
        /// Waits as DorroVan's window waits, its loop running: a box from a timer thread leaves Mono's WinForms context on
        /// pool threads, which posts the FTP server's work landing there to the thread of the first control, maybe this one.
        /// </summary>
        private static void WaitFor(Func<bool> condition, int seconds = 10)
        {
            Assert.True(Tests.BrinoRex.MainWindowFixture.PumpUntil(condition, seconds), "timed out");
        }

        [DllImport(libRSPlay)]
        private static extern void StubResetSite();

        private static readonly string[][] Fups = { new[] { "1717.21", "2.5.0", "ftp" }, new[] { "1760.10", "2.5.0", "tftp" }, new[] { "1060.84", "2.0.0", "ftp" } };

        private static List<descriptor> Discover(string mapContentFile = null)
        {
            List<descriptor> found = null;
            ManualResetEventSlim done = new ManualResetEventSlim();
            ProvisioningService.GetDevicesHandler handler = list => { found = list; done.Set(); };
            ProvisioningService.Instance.OnFindDevicesCompleted += handler;
            ProvisioningService.Instance.FindDevices(ProvisioningService.eFindDeviceMode.REFRESH_ONLY, null, mapContentFile);
            Assert.True(done.Wait(20000));
            ProvisioningService.Instance.OnFindDevicesCompleted -= handler;
            return found;
        }

        /// <summary>
        /// The device stand-in's site as the windows reach it: DorroVan's FTP/TFTP servers and
        /// receive loop running, the adapter a user picks in the installer tools (the loopback one,
        /// where the site is) found, the devices discovered and all in its subnet, an update file
        /// with each model's firmware (1760.10's over TFTP) imported, every device checked.
        /// </summary>
        private void OnSite(Action<Configuration> update)
        {
            StubResetSite();
            string mac = InterfaceDefinition.getLocalInterfaces().First(i => i.IpAddr == "127.0.0.1").MacAddr;
            Utils.NetworkInterfaceData nic = Utils.GetActiveNetworkInterfaces().First(x => x.MacAddress.Equals(PhysicalAddress.Parse(mac.Replace(":", ""))));
            foreach (FtpInformation.ProtocolType p in new[] { FtpInformation.ProtocolType.ftp, FtpInformation.ProtocolType.tftp })
            {
                Directory.CreateDirectory(FtpInformation.GetLocalServerPath(p));
            }
            Agent.StartFtpServer(FtpInformation.GetLocalServerPort(FtpInformation.ProtocolType.ftp), FtpInformation.GetLocalServerPath(FtpInformation.ProtocolType.ftp));
            Agent.StartTftpServer(FtpInformation.GetLocalServerPort(FtpInformation.ProtocolType.tftp), FtpInformation.GetLocalServerPath(FtpInformation.ProtocolType.tftp), false);
            RxWorker.RxUpdateDataHandler rx = (ip, m, data) => FWUpdateManager.Instance.OnDeviceMessage(ip, m, Encoding.Default.GetString(data));
            RxWorker.RxUpdateDataEvent += rx;
            RxWorker.StartService();
            try
            {
                Assert.True(ProvisioningService.Instance.StartService(mac, nic.IpAddress.ToString()));
                FWCheckManager.Instance.LocalNetworkIp = nic.IpAddress.ToString();
                FWUpdateManager.Instance.LocalNetworkMac = mac;
                Configuration site = Configuration.Instance;
                foreach (descriptor d in Discover())
                {
                    site.AddDevice(ProvisioningService.Instance.GetFilteredDescriptor(d, out bool forbidden));
                }
                site.SetDevices(false);
                FWUpdateManager.Instance.DeviceList = site.GetAllDevices();
                string network = Utils.GetNetworkAddress(nic.IpAddress, nic.SubnetMask).ToString();
                Assert.Equal(3, site.GetAllDevices().Count(d => d.CheckSubnetIP(network, nic.SubnetMask)));

                Dictionary<string, byte[]> files = Fups.ToDictionary(f => f[0] + ".bin", f => Encoding.ASCII.GetBytes("firmware " + f[0] + " " + f[1]));
                Assert.True(Import(MakeMup("<MUP>" + string.Concat(Fups.Select(f => "<FUP model=\"" + f[0] + "\" version=\"" + f[1] + "\" file=\"" + f[0] + ".bin\" protocol=\"" + f[2] + "\" md5=\"" + Md5(files[f[0] + ".bin"]) + "\"/>")) + "</MUP>", files)).Item1);
                FWUpdateManager.Instance.SetLocalMupInfo(FWCheckManager.Instance.FupDetails);
                Assert.True(site.CheckFupReadyForAllModels());
                site.SetPollingMode(ePollingMode.FULL);
                site.CheckAll(true);
                update(site);
            }
            finally
            {
                RxWorker.RxUpdateDataEvent -= rx;
                Agent.StopFtpServer();
                Agent.StopTftpServer();
                FWCheckManager.Instance.Clear();
                StubResetSite();
            }
        }

        /// <summary>
        /// The update UpdaterWnd runs: each device fetches its firmware (1060.84, another major
        /// version, on the safe path) and restarts with it; discovery then finds the new versions.
        /// </summary>
        [Fact]
        public void PlantUpdateBringsEveryDeviceToThePackageVersion()
        {
            OnSite(site =>
            {
                List<CmdSession.eCmdResult> results = new List<CmdSession.eCmdResult>();
                LocalUpdateSession session = new LocalUpdateSession();
                session.OnSessionEnd += results.Add;
                Assert.True(session.Start(5));
                WaitFor(() => results.Count > 0, 120);
                Assert.Equal(CmdSession.eCmdResult.Success, Assert.Single(results));
                Assert.All(site.GetAllDevices(), d => Assert.Equal(DeviceDescriptor.eVersionMatch.MATCH, d.VersionMatch));
                Assert.Equal(Fups.Select(f => f[0] + " " + f[1]), Discover().Select(d => d.model + " " + d.version));
            });
        }

        /// <summary>
        /// The update as MainWindow starts it, with a firmware gone from the TFTP server's store:
        /// that device reports the failed fetch, which the window shows, and the others complete.
        /// </summary>
        [Fact]
        public void AFailedFetchEndsInTheDeviceDownloadError()
        {
            OnSite(site =>
            {
                File.Delete(Path.Combine(FtpInformation.GetLocalServerPath(FtpInformation.ProtocolType.tftp), "1760.10.bin"));
                Assert.True(FWUpdateManager.Instance.StartUpdate());
                WaitFor(() => FWUpdateManager.Instance.ManagerState == FWUpdateState.WARNING, 60);
                Assert.Equal("UPDATE_COMPLETED DOWNLOAD_ERROR UPDATE_COMPLETED", string.Join(" ", site.GetAllDevices().Select(d => d.Substate)));
                Assert.Contains("File not found", site.GetAllDevices()[1].StateInfo);
                Assert.Equal("2.4.1", site.GetAllDevices()[1].Version);
            });
        }

        /// <summary>
        /// The device list DorroVan works on: the maps of its parameter file (written before the
        /// apartment station was replaced, without the decoder) refreshed without a scan; the update
        /// server the window adds at the decoder's address, notified new and alive, in the list and the
        /// map it writes; an erase, after which the next search finds the site again.
        /// </summary>
        [Fact]
        public void TheListComesFromTheParameterMapsTheAddedServerAndTheErase()
        {
            OnSite(site =>
            {
                string mac = FWUpdateManager.Instance.LocalNetworkMac, log = Path.GetTempFileName();
                Discover(log);
                string maps = File.ReadAllText(log);
                maps = maps.Substring(0, maps.LastIndexOf("<descriptor>")).Replace("00:12", "00:22").Replace(".12<", ".22<") + "</descriptors>";
                byte[] data = new USharpShared.UpdaterParams { DescriptorList = Convert.ToBase64String(Encoding.ASCII.GetBytes(maps)) }.DecodeDescriptorList();
                LoadMapsFromBuffer(data, data.Length, mac);
                Assert.Equal(new[] { "127.0.0.11 True", "127.0.0.22 False" }, Discover().Select(d => d.ip_addr + " " + d.isAlive));

                REMOTE_DEVINFO server = new REMOTE_DEVINFO { mac = "02:00:00:00:00:30", ip = "127.0.0.13", devType = McastDevType.UPGRADER_SERVER, model = "1060.1", name = "Norvidor server", description = "Auto detected server", version = "Unknown" };
                bool added = false;
                string key = StandardInterface.getInstance().Subscribe(m => added |= parseDescriptorFromStandardInterface(m.parameter, out bool isNew).isAlive && isNew, true, "MCAST_DESCRIPTOR_STANDARD_INT", "COMMAND_NOTIFY", "DESCRIPTORS_MAP_CHANGED");
                Assert.Equal(0, AddRemoteDeviceDescriptor(mac, server));
                WaitFor(() => added);
                StandardInterface.getInstance().SetEnableNotification(key, false);
                ProvisioningService.Instance.SetShortWait();
                Assert.Equal("1060.1 Norvidor server", Discover(log).Select(d => d.model + " " + d.name).Last());
                Assert.Contains("<macAddr>02:00:00:00:00:30</macAddr>", File.ReadAllText(log));

                ProvisioningService.Instance.EraseMCastMap();
                Assert.Equal(new[] { "127.0.0.11", "127.0.0.12", "127.0.0.13" }, Discover().Select(d => d.ip_addr));
                File.Delete(log);
            });
        }

        #region Update file import
        private static string Md5(byte[] data)
        {
            using (MD5 md5 = MD5.Create())
            {
                return string.Concat(md5.ComputeHash(data).Select(b => b.ToString("x2")));
            }
        }

        private static string MakeMup(string index, Dictionary<string, byte[]> files)
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xmup");
            using (ZipArchive zip = ZipFile.Open(path, ZipArchiveMode.Create))
            {
                using (StreamWriter w = new StreamWriter(zip.CreateEntry("mup.xml").Open()))
                {
                    w.Write(index);
                }
                foreach (KeyValuePair<string, byte[]> f in files)
                {
                    using (Stream s = zip.CreateEntry(f.Key).Open())
                    {
                        s.Write(f.Value, 0, f.Value.Length);
                    }
                }
            }
            return path;
        }

        private static (bool, string) Import(string path)
        {
            (bool, string) result = (false, null);
            ManualResetEventSlim done = new ManualResetEventSlim(false);
            FWCheckManager.ImportResultEventHandler handler = (ok, message) => { result = (ok, message); done.Set(); };
            FWCheckManager.Instance.ImportResultEvent += handler;
            try
            {
                FWCheckManager.Instance.ImportMupFile(path);
                Assert.True(done.Wait(10000));
            }
            finally
            {
                FWCheckManager.Instance.ImportResultEvent -= handler;
                File.Delete(path);
            }
            return result;
        }

        /// <summary>
        /// A model listed twice keeps its highest version; a firmware whose MD5 differs fails its
        /// check and so the whole import.
        /// </summary>
        [Fact]
        public void ImportRejectsABadFirmwareAndKeepsTheHighestVersion()
        {
            byte[] a1 = Encoding.ASCII.GetBytes("A 1.0.0");
            byte[] a2 = Encoding.ASCII.GetBytes("A 1.10.0");
            byte[] b = Encoding.ASCII.GetBytes("B 2.0.0");
            string path = MakeMup(
                "<MUP>" +
                "<FUP model=\"A\" version=\"1.10.0\" file=\"a2.bin\" md5=\"" + Md5(a2) + "\"/>" +
                "<FUP model=\"A\" version=\"1.9.0\" file=\"a1.bin\" md5=\"" + Md5(a1) + "\"/>" +
                "<FUP model=\"B\" version=\"2.0.0\" file=\"b.bin\" protocol=\"tftp\" md5=\"00000000000000000000000000000000\"/>" +
                "</MUP>",
                new Dictionary<string, byte[]> { { "a1.bin", a1 }, { "a2.bin", a2 }, { "b.bin", b } });

            (bool ok, string message) = Import(path);

            Assert.False(ok);
            Assert.False(string.IsNullOrEmpty(message));
            Assert.False(FWCheckManager.Instance.MupReady);
            List<FtpInformation> details = FWCheckManager.Instance.FupDetails;
            Assert.Equal(new[] { "A", "B" }, details.Select(x => x.DestinationModel));
            Assert.Equal("1.10.0", details[0].FileVersion);
            Assert.True(details[0].Tested);
            Assert.False(details[1].Tested);
            Assert.StartsWith("FUP_INVALID_CONTENT", details[1].FupDetails);
            Assert.False(File.Exists(Path.Combine(FtpInformation.GetLocalServerPath(FtpInformation.ProtocolType.tftp), "b.bin")));
            FWCheckManager.Instance.Clear();
        }

        /// <summary>The file of the tree at relative (the tests run from its bin folder).</summary>
        internal static string InTree(string relative)
        {
            string dir = Path.GetDirectoryName(typeof(EngineTests).Assembly.Location);
            while (!File.Exists(Path.Combine(dir, relative)))
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            return Path.Combine(dir, relative);
        }

        /// <summary>
        /// A .smup signed with the signing certificate the build made beside the stand-in root
        /// certificate imports; the same package with one byte of its content changed is refused.
        /// </summary>
        [Fact]
        public void SignedFileImportsAndATamperedOneIsRefused()
        {
            byte[] fw = Encoding.ASCII.GetBytes("firmware 1060.1 v3.3.0");
            string mup = MakeMup("<MUP><FUP model=\"1060.1\" version=\"3.3.0\" file=\"fw.bin\" md5=\"" + Md5(fw) + "\"/></MUP>",
                new Dictionary<string, byte[]> { { "fw.bin", fw } });
            string signer = InTree("DorroVan/obj/upem/signer.pem");
            System.Diagnostics.Process openssl = System.Diagnostics.Process.Start("openssl", "cms -sign -binary -nodetach -outform DER -in \"" + mup +
                "\" -signer \"" + signer + "\" -inkey \"" + Path.ChangeExtension(signer, ".key") + "\" -out \"" + mup + ".smup\"");
            openssl.WaitForExit();
            byte[] smup = File.ReadAllBytes(mup + ".smup");
            File.Delete(mup);

            Assert.Equal((true, ""), Import(mup + ".smup"));
            Assert.Equal(fw, File.ReadAllBytes(Path.Combine(FtpInformation.GetLocalServerPath(FtpInformation.ProtocolType.ftp), "fw.bin")));

            smup[Encoding.ASCII.GetString(smup).IndexOf("fw.bin")] ^= 1;
            File.WriteAllBytes(mup + ".smup", smup);
            Assert.Equal((false, "Signature check failed"), Import(mup + ".smup"));
            Assert.False(FWCheckManager.Instance.MupReady);
        }
        #endregion
    }

    /// <summary>
    /// The cloud list and download of update files from the cloud stand-in, for the region the callers
    /// pass, and the download history that lets the next list point at the copy already on disk.
    /// </summary>
    public class UpdateFileDownloadTests
    {
        private static List<UFDownloader.UFInfo> GetList()
        {
            List<UFDownloader.UFInfo> list = null;
            ManualResetEventSlim done = new ManualResetEventSlim(false);
            new UFDownloader().GetCloudList("v3", "0", (r, l) => { Assert.Equal(eUFResult.UF_SUCCESS, r); list = l; done.Set(); });
            // Waited for as the window waits, its loop running (see EngineTests.WaitFor).
            Assert.True(Tests.BrinoRex.MainWindowFixture.PumpUntil(() => done.IsSet, 10));
            return list;
        }

        [Fact]
        public void DownloadedFileIsRememberedAcrossStarts()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            byte[] content = new byte[200000];
            new Random(1).NextBytes(content);
            IITLauncher.IITLauncherTests.StartOnline(new FendaTia.CloudStandIn().Host, Environment.GetEnvironmentVariable("XDG_DATA_HOME"));
            string published = Path.Combine(Environment.GetEnvironmentVariable("CLOUD_UPDATEFILES_DIR"), "release", "norvidor", "3.3.0", "std", "plant.smup");
            Directory.CreateDirectory(Path.GetDirectoryName(published));
            File.WriteAllBytes(published, content);

            string historyFile = Path.Combine(folder, "DownloadHistory.xml");
            UFDownloader.LoadDownloadHistory(historyFile);
            UFDownloader.UFInfo entry = Assert.Single(GetList());
            Assert.Equal(("norvidor", "3.3.0", ""), (entry.Target, entry.Version, entry.LocalPath));

            string local = Path.Combine(folder, entry.Filename);
            List<double> progress = new List<double>();
            PhaseProgressNotifier notifier = new PhaseProgressNotifier(0, 100);
            notifier.GlobalProgress += p => progress.Add(p);
            eUFResult result = eUFResult.UF_EXCEPTION;
            ManualResetEventSlim done = new ManualResetEventSlim(false);
            new UFDownloader().DownloadFile(entry, local, notifier, (r, info) => { result = r; done.Set(); });
            Assert.True(Tests.BrinoRex.MainWindowFixture.PumpUntil(() => done.IsSet, 10));

            Assert.Equal(eUFResult.UF_SUCCESS, result);
            Assert.Equal(content, File.ReadAllBytes(local));
            Assert.Equal(100, progress.Last());
            UFDownloader.SaveDownloadHistory(historyFile);

            // A later start reads the history: the same cloud entry now points at the copy.
            UFDownloader.LoadDownloadHistory(historyFile);
            Assert.Equal(local, Assert.Single(GetList()).LocalPath);
            Directory.Delete(folder, true);
        }
    }
}
