using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using FendaTia.BelbedexHttp;
using FendaTia.JSONElements;
using FendaTia.Sharing;
using SyncWorker;
using Tests.FendaTia;
using USharpShared;
using Xunit;
using static FendaTia.BelbedexHttp.BelbedexCloudShare;

namespace Tests.SyncWorker
{
    [Collection("Cloud")]
    public class SyncWorkerTests
    {
        private const string KXML_KEY = "KXML_CIPHER_KEY_PLACEHOLDER";
        private const string SYNCED_UID = "1762255839802";
        private readonly CloudStandIn mCloud;

        public SyncWorkerTests(CloudStandIn cloud)
        {
            mCloud = cloud;
            global::FendaTia.ResourceStringLoader.LoadTranslations();
        }

        /// <summary>Logged in as the installer, with the share object on the site of this UID (created if new).</summary>
        private BelbedexCloudShare OpenSite(string uid)
        {
            mCloud.Connect("installer@localhost");
            JSONAdministrator user = BelbedexCloudAuth.GetUserProfile().GetAwaiter().GetResult();
            BelbedexCloudShare.Create(user, "").GetAwaiter().GetResult();
            BelbedexCloudShare.getInstance().SetNorviDorUID(uid, "Site " + uid, user).GetAwaiter().GetResult();
            return BelbedexCloudShare.getInstance();
        }

        [Fact]
        public void SyncWorkerStampsTheVersionsIntoTheSiteConfigurationAndStartsTheFollowUp()
        {
            BelbedexCloudShare share = OpenSite(SYNCED_UID);
            Assert.True(share.SetSiteKXMLData(SharedUtils.StringCipher.ForkEncrypt("<sites><site name=\"Home\" /></sites>", KXML_KEY), SYNCED_UID, true).GetAwaiter().GetResult().IsSuccess());

            // The cloud host comes from the settings of the user that runs SyncWorker.
            string dir = Path.Combine(Path.GetTempPath(), "syncworker-" + Guid.NewGuid().ToString("N"));
            new global::USharpShared.SettingsManager.AppSettingsManager(Path.Combine(dir, "USharpShared", "settings.xml")).SetAppSetting("urmetCloud", mCloud.Host);
            string launched = Path.Combine(dir, "launched");
            string packed = SyncWorkerInterchange.Pack(new SyncWorkerParams()
            {
                Family = "VillaKit", Username = "installer@localhost", Password = CloudStandIn.PASSWORD,
                Environment = "release", CloudRegion = 0, Language = "en-US", LaunchCommand = "/usr/bin/touch " + launched
            });

            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + typeof(SyncWorkerInterchange).Assembly.Location + "\" " + packed) { UseShellExecute = false };
            start.EnvironmentVariables["XDG_DATA_HOME"] = dir;
            using (Process process = Process.Start(start))
            {
                try
                {
                    Assert.True(process.WaitForExit(60000));
                    Assert.Equal(0, process.ExitCode);
                }
                finally
                {
                    if (!process.HasExited)
                        process.Kill();
                }
            }

            Assert.True(File.Exists(launched));
            Directory.Delete(dir, true);
            string kxml = SharedUtils.StringCipher.ForkDecrypt(share.GetSiteKXMLData(SYNCED_UID, true).GetAwaiter().GetResult(), KXML_KEY);
            Assert.Equal("<sites><site name=\"Home\" norvidor_family=\"VillaKit\" uptk_version=\"11.03\" scl_version=\"3.5.2\" /></sites>", kxml);
        }

        /// <summary>
        /// Shows a transfer dialog as the Cloud panel does, fills in the e-mail and presses OK; the message
        /// box it opens is closed, and its caption is returned with the dialog's result. A dialog still
        /// open after a minute is closed (no hang).
        /// </summary>
        private static Tuple<DialogResult, string> Run(Form form, string email = null)
        {
            string caption = null;
            DateTime end = DateTime.Now.AddMinutes(1);
            using (Timer timer = new Timer() { Interval = 100 })
            using (form)
            {
                timer.Tick += (s, e) =>
                {
                    foreach (Form open in Application.OpenForms.Cast<Form>().Where(f => f.Owner == form).ToList())
                    {
                        caption = open.Text;
                        open.Close();
                    }
                    if (DateTime.Now > end)
                        form.Close();
                };
                form.Shown += (s, e) =>
                {
                    if (email != null)
                        ((TextBox)field(form, "txtEmail")).Text = email;
                    timer.Start();
                    ((Button)field(form, "btnOk")).PerformClick();
                    if (form.DialogResult != DialogResult.OK)
                        form.Close();
                };
                return Tuple.Create(form.ShowDialog(), caption);
            }
        }

        private static object field(object o, string name)
        {
            return typeof(FormTransferBase).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }

        [Fact]
        public void ASiteTransferWaitsForTheNewOwnerAndItsCancelKeepsTheSite()
        {
            BelbedexCloudShare share = OpenSite("transfer-1");
            share.SetSiteKXMLData(SharedUtils.StringCipher.ForkEncrypt("<sites><site name=\"T\" /></sites>", KXML_KEY), "transfer-1", true).GetAwaiter().GetResult();
            share.ReloadTransferStatus().GetAwaiter().GetResult();
            Assert.Equal(TransferStatus.eTransferStatus.eCanBeTransferred, share.CanSiteBetransferred().status);

            Assert.Equal(Tuple.Create(DialogResult.OK, T.getText("STR_SUCCESS")), Run(share.ShowSharingForm(), "fresh@localhost"));
            TransferStatus status = share.CanSiteBetransferred();
            Assert.Equal(TransferStatus.eTransferStatus.eInTransfer, status.status);
            Assert.Equal("installer@localhost", status.currentOwner);
            Assert.Equal("fresh@localhost", status.proposedOwner);

            Assert.Equal(Tuple.Create(DialogResult.OK, T.getText("STR_SUCCESS")), Run(share.ShowCancelSharingForm()));
            status = share.CanSiteBetransferred();
            Assert.Equal(TransferStatus.eTransferStatus.eCanBeTransferred, status.status);
            Assert.Equal("installer@localhost", status.currentOwner);
        }
    }
}
