using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using DorroVan;
using SelroVia;
using Tests.FendaTia;
using USharpShared;
using Xunit;

namespace Tests.DorroVan
{
    /// <summary>
    /// DorroVan is a WPF program and does not run under Mono; these tests drive the parts of its
    /// start and discovery that load without WPF.
    /// </summary>
    public class StartGateTests
    {
        private static UpdaterParams Unpacked(long expiresIn)
        {
            UpdaterParams p = new UpdaterParams
            {
                MacInterface = "02:00:00:00:00:01",
                MupVersion = "3.3.0",
                IupgVersion = "1.0.0",
                CloudEnvironment = "release",
                HtpDateServer = "https://" + new CloudStandIn().Host + "/tool/",
                ExpirationTime = DateTimeOffset.UtcNow.ToUnixTimeSeconds() + expiresIn,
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

        /// <summary>
        /// The check, started on a new thread, which holds no WinForms context (as DorroVan's; see EngineTests.WaitFor).
        /// </summary>
        private static Tuple<bool, long> CheckExpirationTime(UpdaterParams p)
        {
            return Tests.BrinoRex.MainWindowFixture.Pump(Task.Factory.StartNew(p.CheckExpirationTime, TaskCreationOptions.LongRunning).Unwrap());
        }

        [Fact]
        public void ExpiredParametersAreRefused()
        {
            Assert.True(CheckExpirationTime(Unpacked(600)).Item1);

            Tuple<bool, long> expiry = CheckExpirationTime(Unpacked(-60));

            Assert.False(expiry.Item1);
            Assert.True(expiry.Item2 > 0);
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
