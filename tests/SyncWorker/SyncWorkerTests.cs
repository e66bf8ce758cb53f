using System;
using System.Diagnostics;
using System.IO;
using FendaTia.BelbedexHttp;
using FendaTia.JSONElements;
using SyncWorker;
using Tests.FendaTia;
using USharpShared;
using Xunit;

namespace Tests.SyncWorker
{
    [Collection("Cloud")]
    public class SyncWorkerTests
    {
        /// <summary>
        /// The same key encrypts the seeded site data and decrypts what the worker left, so the
        /// final comparison is on plain text.
        /// </summary>
        private const string KXML_KEY = "KXML_CIPHER_KEY_PLACEHOLDER";
        private const string SYNCED_UID = "1762255839802";
        private readonly CloudStandIn mCloud;

        public SyncWorkerTests(CloudStandIn cloud)
        {
            mCloud = cloud;
        }

        [Fact]
        public void SyncWorkerStampsTheVersionsIntoTheSiteConfigurationAndStartsTheFollowUp()
        {
            // Logged in as the installer, with the share object on the site.
            mCloud.Connect("installer@test.localhost");
            // With the window loop running: the main window of this collection's other tests may be on this thread.
            BelbedexCloudShare share = Tests.BrinoRex.MainWindowFixture.Pump(System.Threading.Tasks.Task.Run(async () =>
            {
                JSONAdministrator user = await BelbedexCloudAuth.GetUserProfile();
                await BelbedexCloudShare.Create(user, "");
                BelbedexCloudShare created = BelbedexCloudShare.getInstance();
                // This UID is used both to write the seeded data and to read the result back.
                await created.SetNorviDorUID(SYNCED_UID, "Site", user);
                Assert.True((await created.SetSiteKXMLData(SharedUtils.StringCipher.ForkEncrypt("<sites><site name=\"Home\" /></sites>", KXML_KEY), SYNCED_UID, true)).IsSuccess());
                return created;
            }));

            // The cloud host comes from the settings of the user that runs SyncWorker.
            string dir = Path.Combine(Path.GetTempPath(), "syncworker-" + Guid.NewGuid().ToString("N"));
            IITLauncher.IITLauncherTests.StartOnline(mCloud.Host, dir);
            string launched = Path.Combine(dir, "launched"), second = Path.Combine(dir, "second");
            string packed = SyncWorkerInterchange.Pack(new SyncWorkerParams()
            {
                Family = "VillaKit", Username = "installer@test.localhost", Password = CloudStandIn.PASSWORD,
                Environment = "release", CloudRegion = 0, Language = "en-US", LaunchCommand = "/usr/bin/touch " + launched + " " + second
            });

            // The assembly path is quoted so a path with spaces stays one argument.
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + typeof(SyncWorkerInterchange).Assembly.Location + "\" " + packed) { UseShellExecute = false };
            start.EnvironmentVariables["XDG_DATA_HOME"] = dir;
            using (Process process = Process.Start(start))
            {
                try
                {
                    // WaitForExit returns false after 60 seconds, which fails the test, and the
                    // finally block then kills the process so no worker is left running.
                    Assert.True(process.WaitForExit(60000));
                    Assert.Equal(0, process.ExitCode);
                }
                finally
                {
                    if (!process.HasExited)
                        process.Kill();
                }
            }

            // Every argument of the follow-up command reaches it.
            Assert.True(File.Exists(launched) && File.Exists(second));
            // The directory is removed only when the earlier assertions passed.
            Directory.Delete(dir, true);
            string kxml = SharedUtils.StringCipher.ForkDecrypt(Tests.BrinoRex.MainWindowFixture.Pump(System.Threading.Tasks.Task.Run(() => share.GetSiteKXMLData(SYNCED_UID, true))), KXML_KEY);
            // The original site element is kept and gains three attributes, the family taken from
            // the packed parameters.
            Assert.Equal("<sites><site name=\"Home\" norvidor_family=\"VillaKit\" uptk_version=\"11.03\" scl_version=\"3.5.2\" /></sites>", kxml);
        }
    }
}
