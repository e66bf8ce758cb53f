using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Windows.Forms;
using BrinoRex;
using BrinoRex.Projects;
using FendaTia;
using FendaTia.BelbedexHttp;
using FendaTia.Sharing;
using FensaRa.Uptk;
using Tests.FendaTia;
using USharpShared;
using Xunit;

namespace Tests.BrinoRex
{
    /// <summary>
    /// The Cloud panel of the main window on the cloud stand-in, with the device stand-in's site: login, the
    /// site and its owner, the site transfer and its cancel, the avatar channels and the sharing QR code.
    /// </summary>
    [Collection("Cloud")]
    public class CloudPanelTests : IClassFixture<SiteRestore>
    {
        private readonly frmMain mMain;
        private readonly usrPanelCloud mPanel;

        public CloudPanelTests(CloudStandIn cloud)
        {
            global::FendaTia.ResourceStringLoader.LoadTranslations();
            global::BrinoRex.ResourceStringLoader.LoadTranslations();
            mMain = frmMain.instance ?? new MainWindowFixture().Main;
            mPanel = get<usrPanelCloud>(mMain, "pnlCloud");
        }

        private static T get<T>(object o, string name)
        {
            return MainWindowFixture.Field<T>(o, name);
        }

        /// <summary>The control's own Visible flag (the main window itself is not shown in the tests).</summary>
        private bool shown(string control)
        {
            return (bool)typeof(Control).GetField("is_visible", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(get<Control>(mPanel, control));
        }

        private void click(string handler)
        {
            MainWindowFixture.Click(mPanel, handler);
        }

        /// <summary>Runs action while the user plays (MainWindowFixture.AsUser); each form of type T gets onForm once.</summary>
        private static List<string> withUser<T>(Action action, Action<T> onForm) where T : Form
        {
            return MainWindowFixture.AsUser(action, onForm: f =>
            {
                if (!(f is T))
                    return false;
                // Out of the tick: a box onForm opens is closed by a later tick (Mono fires no tick during one).
                f.BeginInvoke((MethodInvoker)(() => onForm((T)f)));
                return true;
            });
        }

        /// <summary>Connected to the site (MainWindowFixture.Site), which the start linked on the cloud, locked by the start.</summary>
        private void site()
        {
            MainWindowFixture.Site();
            MainWindowFixture.PumpUntil(() => Project.Instance.getProjectSettigs().isLocked && Models.Instance.ModelConfiguration.IsConfigurationAlignedToSystem(), 30);
        }

        /// <summary>The installer on another PC: a session of its own on the cloud stand-in.</summary>
        private static HttpClient otherPC()
        {
            HttpClient pc = new HttpClient { BaseAddress = new Uri("https://" + new CloudStandIn().Host + "/tool/") };
            MainWindowFixture.Pump(pc.PostAsync("index.php", new FormUrlEncodedContent(new Dictionary<string, string> { { "httpd_username", MainWindowFixture.INSTALLER }, { "httpd_password", CloudStandIn.PASSWORD } })));
            return pc;
        }

        /// <summary>
        /// A new start (a process of its own: not started, not logged in) until it has locked the site: the start dialog's
        /// login, then the project Seaside and Connect. Seaside is a cloud project.
        /// </summary>
        private void start()
        {
            MainWindowFixture.NewStart();
            typeof(frmMain).GetField("mStarted", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(mMain, false);
            List<string> messages = withUser<frmStart>(() =>
            {
                typeof(frmMain).GetMethod("frmMain_Shown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(mMain, new object[] { null, null });
                MainWindowFixture.PumpUntil(() => Models.Instance.ModelDiagnostic.isSystemLocked() == eSystemLockedStatus.LOCKED && Models.Instance.ModelConfiguration.IsConfigurationAlignedToSystem(), 90);
            }, start =>
            {
                Button login = start.Controls.OfType<Button>().First(b => b.Text == T.getText("STR_INSTALLER_LOGIN"));
                get<ComboBox>(start, "cbProject").Text = "Seaside";
                (login.Visible ? login : (Button)start.AcceptButton).PerformClick();
            });
            Assert.Contains(messages, m => m.Contains(T.getText("STR_URMET_CLOUD_CONNECTED")));
            Assert.True(Project.Instance.getProjectSettigs().projectName == "Seaside" && Project.Instance.getProjectSettigs().isCloud);
        }

        [Fact]
        public void ANewProjectMadeAfterTheStartDialogsLoginIsListedOnTheCloudUploadedAtApplyAndOpensOnAnotherPC()
        {
            // Made new on this PC: its first commits upload it and put it on the list another PC's start dialog reads.
            start();
            HttpClient pc = otherPC();
            Func<string, string> cloud = file => new StreamReader(new ZipArchive(new MemoryStream(MainWindowFixture.Pump(pc.GetByteArrayAsync("multiapi/private/userdata/BrinoRex-Site-Seaside")))).GetEntry(file).Open()).ReadToEnd();
            Assert.Contains("\"Seaside\"", MainWindowFixture.Pump(pc.GetStringAsync("multiapi/private/userdata/BrinoRex-Sites")));
            Assert.Equal(File.ReadAllText(Project.Instance.getUserConfigurationPath()), cloud("smartconfig.ccf"));

            // Changed, then applied: once the Apply has saved the project, the cloud copy holds the applied configuration.
            MainWindowFixture.Edit("PASSWORD", "admin");
            string before = cloud("smartconfig.ccf");
            MainWindowFixture.AsUser(() =>
            {
                MainWindowFixture.Click(get<usrPanelConfiguration>(mMain, "pnlConfiguration"), "btnCfgDistApply_Click");
                Assert.True(MainWindowFixture.PumpUntil(() => Models.Instance.ModelConfiguration.State == ConfigurationModel._States.STATE_DISTRIBUTED && !Project.Instance.hasPendingChanges, 60));
            }, "");
            Assert.NotEqual(before, cloud("smartconfig.ccf"));
            Assert.Equal(File.ReadAllText(Project.Instance.getUserConfigurationPath()), cloud("smartconfig.ccf"));

            // On another PC (no folder of it there) it is listed at the login and opens from the cloud; the start draws the
            // panel: the installer, and the site owned by the installer (its configuration is on the cloud since the Apply).
            Directory.Delete(Path.GetDirectoryName(Project.Instance.getUserConfigurationPath()), true);
            start();
            MainWindowFixture.PumpUntil(() => get<Label>(mPanel, "labelSiteTransferStatus").Text.Contains("(" + MainWindowFixture.INSTALLER + ")"), 30);
            Assert.Contains(MainWindowFixture.INSTALLER, get<Label>(mPanel, "lblCloudStatusValue").Text);
            Assert.True(shown("btnPreActivate"));
            Assert.Contains("(" + MainWindowFixture.INSTALLER + ")", get<Label>(mPanel, "labelSiteTransferStatus").Text);
            Assert.True(shown("btnTransferSite") && get<Control>(mPanel, "btnTransferSite").Enabled);
        }

        [Fact]
        public void TheSiteIsTransferredToAnotherUserFromThePanelAndTheTransferCancelled()
        {
            site();

            withUser<FormShareSite>(() => click("btnTransferSite_Click"), form =>
            {
                get<TextBox>(form, "txtEmail").Text = "fresh@localhost";
                get<Button>(form, "btnOk").PerformClick();
            });
            string inTransfer = get<Label>(mPanel, "labelSiteTransferStatus").Text;
            bool cancelShown = shown("btnCancelSiteTransfer");

            withUser<FormCancelShareSite>(() => click("btnCancelSiteTransfer_Click"), form => get<Button>(form, "btnOk").PerformClick());

            Assert.Contains(T.getText("STR_SITE_IS_IN_TRANSFER", new string[] { "" }), inTransfer);
            Assert.Contains("(fresh@localhost)", inTransfer);
            Assert.True(cancelShown);
            // Back with its owner.
            Assert.DoesNotContain("(fresh@localhost)", get<Label>(mPanel, "labelSiteTransferStatus").Text);
            Assert.True(shown("btnTransferSite"));
            Assert.False(shown("btnCancelSiteTransfer"));
        }

        [Fact]
        public void AnAvatarNodeInTestModeIsRegisteredOnTheCloudByTheDistributionAndOffersTheSitesQRCode()
        {
            site();
            List<string> dialogs = new List<string>();
            // The user adds an avatar node in test mode in the configurator, then applies.
            MainWindowFixture.Edit("PASSWORD", "admin", "AVATAR_NODES", "00:11:22:33:44:01", "AVATAR_TEST_MODE", "1");
            MainWindowFixture.AsUser(() =>
            {
                MainWindowFixture.Click(get<usrPanelConfiguration>(mMain, "pnlConfiguration"), "btnCfgDistApply_Click");
                // Until the box that tells it is closed (it is shown from the distribution's thread).
                MainWindowFixture.PumpUntil(() => dialogs.Contains(T.getText("STR_REGISTERING_IPERCLOUD_CHANNELS_DONE")) && !Application.OpenForms.Cast<Form>().Any(f => f.GetType().Name == "MessageBoxForm"), 60);
            }, "", seen: dialogs);

            Assert.Contains(T.getText("STR_REGISTERING_IPERCLOUD_CHANNELS_DONE"), dialogs);
            Assert.True(MainWindowFixture.PumpUntil(() => shown("btnAvatarTestModeQRCode"), 10));
            // With the KXML on the cloud, the site may be transferred.
            BelbedexCloudShare share = BelbedexCloudShare.getInstance();
            Assert.Equal(BelbedexCloudShare.TransferStatus.eTransferStatus.eCanBeTransferred, share.CanSiteBetransferred().status);
            Assert.Contains("00:11:22:33:44:01", SharedUtils.StringCipher.ForkDecrypt(MainWindowFixture.Pump(share.GetSiteKXMLData(MainWindowFixture.SITE_ID.ToString(), true)), "KXML_CIPHER_KEY_PLACEHOLDER"));

            string title = null, code = null;
            withUser<ZalneTro.QRCodeViewer>(() => click("btnAvatarTestModeQRCode_Click"), form =>
            {
                title = form.Text;
                code = new ZXing.BarcodeReader().Decode((System.Drawing.Bitmap)get<PictureBox>(form, "pictureBoxQRCode").Image)?.Text;
                form.Close();
            });
            Assert.Equal(Project.Instance.getProjectSettigs().projectName, title);
            // The code holds the sharing token the cloud keeps for the site's avatar channel.
            string channel = MainWindowFixture.Pump(otherPC().GetStringAsync("callmeapi/private/get_sharing_token/" + share.GetSiteID() + "_1"));
            Assert.Equal((string)Newtonsoft.Json.Linq.JObject.Parse(channel)["data"]["sharing_token"], code);
        }
    }
}
