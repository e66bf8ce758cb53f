using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using BrinoRex;
using BrinoRex.Projects;
using FendaTia;
using FendaTia.BelbedexHttp;
using FendaTia.JSONElements;
using FendaTia.Sharing;
using Tests.FendaTia;
using USharpShared;
using Xunit;

namespace Tests.BrinoRex
{
    /// <summary>
    /// The Cloud panel of the main window on the cloud stand-in: login, the site and its owner, the site
    /// transfer and its cancel, the sharing QR code, and the installer rule the start applies.
    /// </summary>
    [Collection("Cloud")]
    public class CloudPanelTests
    {
        private readonly CloudStandIn mCloud;
        private readonly frmMain mMain;
        private readonly usrPanelCloud mPanel;

        public CloudPanelTests(CloudStandIn cloud)
        {
            mCloud = cloud;
            global::FendaTia.ResourceStringLoader.LoadTranslations();
            global::BrinoRex.ResourceStringLoader.LoadTranslations();
            mMain = frmMain.instance ?? new MainWindowFixture().Main;
            mPanel = get<usrPanelCloud>(mMain, "pnlCloud");
        }

        /// <summary>
        /// Waits for a cloud call as the window does: the UI loop runs meanwhile, so that the call's
        /// continuations posted to it run (blocking this thread would hold them forever).
        /// </summary>
        private static T pump<T>(System.Threading.Tasks.Task<T> call)
        {
            Assert.True(MainWindowFixture.PumpUntil(() => call.IsCompleted, 60), "the cloud call did not end");
            return call.GetAwaiter().GetResult();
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
            typeof(usrPanelCloud).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(mPanel, new object[] { null, EventArgs.Empty });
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

        /// <summary>A project whose configuration has this system id (the site's id on the cloud).</summary>
        private void openSite(long systemId)
        {
            Assert.True(mMain.openProject(MainWindowFixture.NewProjectPath(), false, true));
            Project.Instance.onNewConfigurationCreated("inst", systemId + 1000, systemId);
            ConfigurationManager.create(true);
        }

        /// <summary>Logged in from the panel's login form (on a new project: openSite follows).</summary>
        private JSONAdministrator logIn(string email)
        {
            MainWindowFixture.LogIn(email);
            return Models.Instance.ModelApplication.BelbedexCloudUser;
        }

        private void linkSite()
        {
            string uid = Project.Instance.getProjectSettigs().getNorviDorUID();
            pump(BelbedexCloudShare.getInstance().SetNorviDorUID(uid, "Home", Models.Instance.ModelApplication.BelbedexCloudUser));
            mPanel.refreshUI();
        }

        [Fact]
        public void TheLoginFormLogsInReadsTheProjectListAndThePanelShowsTheSiteOwnedByTheUser()
        {
            mCloud.Connect("complete@test.localhost");
            pump(BelbedexCloudBlob.sendBlobAsync(BelbedexCloudBlob.IIT_PROJECT_LIST_KEY, "[\"Seaside\"]"));
            mCloud.Connect();
            openSite(1700000101);

            bool loggedIn = false;
            List<string> messages = withUser<FormLogin>(() => loggedIn = mPanel.showUrmetCloudLoginForm(), form =>
            {
                get<TextBox>(form, "loginPanel_textBoxLogin").Text = "complete@test.localhost";
                get<TextBox>(form, "loginPanel_textBoxPassword").Text = CloudStandIn.PASSWORD;
                form.GetType().GetMethod("btnLogin_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { null, null });
            });
            // The site is linked in the background after the login; the panel shows it when drawn again.
            Assert.True(MainWindowFixture.PumpUntil(() => BelbedexCloudShare.getInstance().GetSiteTransferInfo().status == BelbedexCloudShare.TransferStatus.eTransferStatus.eCanBeTransferred, 30));
            mPanel.refreshUI();

            Assert.True(loggedIn);
            Assert.Contains(T.getText("STR_URMET_CLOUD_CONNECTED"), Assert.Single(messages));
            Assert.Equal(new List<string> { "Seaside" }, UrmetCloudProjectManager.CloudProjects);
            Assert.Contains("complete@test.localhost", get<Label>(mPanel, "lblCloudStatusValue").Text);
            // Not a verified installer: no pre-activation.
            Assert.False(shown("btnPreActivate"));
            Assert.StartsWith(T.getText("STR_SITE_OWNED_BY", new string[] { "Co Mplete (complete@test.localhost)" }), get<Label>(mPanel, "labelSiteTransferStatus").Text);
            Assert.True(shown("btnTransferSite") && get<Control>(mPanel, "btnTransferSite").Enabled);
        }

        [Fact]
        public void TheSiteIsTransferredToAnotherUserFromThePanelAndTheTransferCancelled()
        {
            logIn("installer@test.localhost");
            openSite(1700000202);
            linkSite();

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
            // Back with its owner; with no site configuration on the cloud yet, "not ready" (FendaTia's rule).
            Assert.Equal(T.getText("STR_SITE_MUST_BE_CONFIGURED_YET"), get<Label>(mPanel, "labelSiteTransferStatus").Text);
            Assert.True(shown("btnTransferSite"));
            Assert.False(shown("btnCancelSiteTransfer"));
        }

        [Fact]
        public void AnAvatarNodeInTestModeOffersTheSitesQRCodeAndIsRegisteredOnTheCloud()
        {
            logIn("verified@test.localhost");
            openSite(1700000303);
            linkSite();
            // Aligned with the site, and the configurator put an avatar node in test mode into the configuration.
            long[] ids;
            Project.Instance.onNewConfigurationCreated("inst", Models.Instance.ModelConfiguration.getConnectedSystemConfigurationTimestamp(out ids), 1700000303);
            File.WriteAllText(Project.Instance.getUserConfigurationPath(), "NORVIDOR_CONFIGURATION\nversion=3.1.0\navatarnodes=00:11:22:33:44:01\navatartestmode=1\n");
            mPanel.refreshUI();
            Assert.True(shown("btnAvatarTestModeQRCode"));

            BelbedexCloudShare share = BelbedexCloudShare.getInstance();
            pump(share.ReloadTransferStatus());
            Assert.Equal(BelbedexCloudShare.TransferStatus.eTransferStatus.eNotReady, share.CanSiteBetransferred().status);
            Assert.Equal("", ConfigurationManager.instance().GetSharingToken());

            // With the KXML on the cloud, the site may be transferred at once.
            Assert.True(pump(System.Threading.Tasks.Task.Run(() => ConfigurationManager.instance().registerAvatarChannels())));
            Assert.Equal(BelbedexCloudShare.TransferStatus.eTransferStatus.eCanBeTransferred, share.CanSiteBetransferred().status);
            Assert.Contains("00:11:22:33:44:01", SharedUtils.StringCipher.ForkDecrypt(pump(share.GetSiteKXMLData("1700000303", true)), "KXML_CIPHER_KEY_PLACEHOLDER"));

            string title = null;
            bool hasImage = false;
            withUser<ZalneTro.QRCodeViewer>(() => click("btnAvatarTestModeQRCode_Click"), form =>
            {
                title = form.Text;
                hasImage = get<PictureBox>(form, "pictureBoxQRCode").Image != null;
                form.Close();
            });
            Assert.Equal(Project.Instance.getProjectSettigs().projectName, title);
            Assert.True(hasImage);
            string token = ConfigurationManager.instance().GetSharingToken();
            Assert.NotEqual("", token);
            Assert.Equal(token, ConfigurationManager.instance().GetSharingToken());
        }

        [Fact]
        public void AnInstallerWhoIsNotTheSitesInstallerMayNotMakeChanges()
        {
            // Another installer made the site first: that one is its installer.
            logIn("installer@test.localhost");
            openSite(1700000404);
            linkSite();
            Assert.Equal(Global.INSTALLER_CHANGES_ALLOWED, Global.canInstallerMakeChanges());

            logIn("complete@test.localhost");
            openSite(1700000404);
            linkSite();
            Assert.Equal(Global.INSTALLER_CHANGES_DENIED_INSTALLER_NOT_AUTHORIZED, Global.canInstallerMakeChanges());
            Assert.Contains(T.getText("STR_SITE_INSTALLER_STATUS_YOU_ARE_NOT_INSTALLER"), get<Label>(mPanel, "labelSiteInstallerTransferStatus").Text);
        }
    }
}
