/*
 * Shows the signed-in cloud account, the site's cloud-sharing state, and the site ownership and
 * installer transfer state. It offers buttons that open the matching modal dialogs. Outside the
 * designer, the constructor subscribes to model and ConfigurationManager events. Each handler
 * leads to refreshUI or checkSiteTransferStatus, so the panel redraws whenever login,
 * configuration or distribution state changes. refreshUI sets the visibility and text of the three
 * collapsible sections from Global.BelbedexCloudLoggedIn, the alignment check,
 * ConfigurationManager and the open Project, then calls checkSiteTransferStatus. That method asks
 * BelbedexCloudShare for the site and installer transfer status; every transfer button re-runs it
 * after its dialog closes.
 */
using IITShared;
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using FendaTia;
using FendaTia.BelbedexHttp;
using USharpShared;
using ZalneTro;
using BrinoRex.Properties;
using BrinoRex.Projects;
using System.Net;

namespace BrinoRex
{
    public partial class usrPanelCloud : UserPanel, PanelBase
    {
        /// <summary>
        /// True while showUrmetCloudLoginForm has its login dialog open; a second call made
        /// meanwhile returns false at once instead of opening another dialog.
        /// </summary>
        public bool askingLogin = false;

        public usrPanelCloud(Form father)
        {
            // Must run before anything else, because the event handlers and the collapse settings
            // below use the controls it creates.
            InitializeComponent();

            // At design time no model events are wired, so the designer never reaches the Models
            // or ConfigurationManager singletons.
            if (!Global.IsDesignerHosted(this))
            {
                Models.Instance.ModelDiagnostic.DiagnosticStarted += new DiagnosticModel.DiagnosticFailedHandler(Instance_OnDiagnosticStarted);
                Models.Instance.ModelConfiguration.ChangedStatus += ModelConfiguration_ChangedStatus;
                Models.Instance.ModelConfiguration.ChangedConfigurationData += ModelConfiguration_ChangedConfigurationData;
                ConfigurationManager.NorviDorUIDAvailable += ConfigurationManager_NorviDorUIDAvailable;
            }

            // Starting state: only the account section is expanded. usrPanelCloud_Load repeats
            // this, and refreshUI expands the other two once the user is logged in.
            clpsGroupUrmetCloud.Collapsed = false;
            clpsGroupIPerCloud.Collapsed = true;
            clpsGroupOwnership.Collapsed = true;
        }

        /// <summary>
        /// The event may be raised off the UI thread, so the status check is queued with
        /// BeginInvoke. BeginInvoke needs the control's window handle to exist; before it exists
        /// the call throws InvalidOperationException.
        /// </summary>
        private void ConfigurationManager_NorviDorUIDAvailable(object sender, EventArgs e)
        {
            BeginInvoke((MethodInvoker)delegate ()
            {
                checkSiteTransferStatus();
            });
        }

        /// <summary>
        /// Can be called from any thread; refreshUI marshals itself to the UI thread.
        /// </summary>
        private void ModelConfiguration_ChangedConfigurationData(object sender, EventArgs e)
        {
            refreshUI();
        }

        private void ModelConfiguration_ChangedStatus(object sender, EventArgs e)
        {
            // Only the move into STATE_DISTRIBUTED redraws the panel. Other states are ignored
            // here, and checkSiteTransferStatus skips its server queries while the state is
            // STATE_DISTRIBUTION.
            if (Models.Instance.ModelConfiguration.State == ConfigurationModel._States.STATE_DISTRIBUTED) //new configuration was distributed
            {
                refreshUI();
            }
        }

        /// <summary>
        /// A diagnostic run starting is treated as a reason to rebuild the whole panel.
        /// </summary>
        private void Instance_OnDiagnosticStarted(object sender)
        {
            refreshUI();
        }

        public void DisposeObjects()
        {
        }

        private void usrPanelCloud_Load(object sender, EventArgs e)
        {
            // Translated titles replace the designer texts; the resource keys are passed to
            // T.getText as they stand.
            clpsGroupIPerCloud.Title = T.getText("STR_URMET_CLOUD");
            clpsGroupUrmetCloud.Title =  T.getText("STR_URMET_CLOUD");
            clpsGroupIPerCloud.Title = T.getText("STR_IPERCLOUD_MANAGEMENT");
            clpsGroupOwnership.Title = T.getText("STR_SITE_OWNER_AND_INSTALLER");

            btnEditProfile.Text = T.getText("STR_EDIT_PROFILE_INFORMATION");
            // A colon is appended to the translated caption, so the translation itself must not
            // end with one.
            lblCloudStatus.Text = T.getText("STR_CLOUD_STATUS") + ":";
            lblSiteStatus.Text = T.getText("STR_SITE_STATUS") + ":";
            btnPreActivate.Text = T.getText("STR_PRE_ACTIVATE");
            btnLicenseUsageHistory.Text = T.getText("STR_LICENSE_PRE_ACTIVATION_HISTORY");
            btnAvatarTestModeQRCode.Text = T.getText("STR_AVATAR_TEST_MODE_QR_CODE");
            btnTransferSite.Text = T.getText("STR_TRANSFER_SITE_TO_ADMIN");
            btnTransferInstaller.Text = T.getText("STR_TRANSFER_SITE_TO_OTHER_INSTALLER");
            btnCancelSiteTransfer.Text = T.getText("STR_CANCEL_SITE_TRANSFER");
            btnRequestInstallerStatus.Text = T.getText("STR_REQUEST_SITE_INSTALLER_STATUS_TO_BM");
            btnCancelInstallerTransfer.Text = T.getText("STR_CANCEL_INSTALLER_TRANSFER");
            btnCancelInstallerRequest.Text = T.getText("STR_CANCEL_INSTALLER_REQUEST");

            groupBoxSiteOwnership.Text = T.getText("STR_GROUPBOX_SITE_OWNERSHIP");
            groupBoxSiteInstaller.Text = T.getText("STR_GROUPBOX_AUTHORIZED_INSTALLER");

            // Each Collapsed assignment goes through the title bar; the CollapsedChanged handlers
            // below keep the content panels' Visible in step with it.
            clpsGroupUrmetCloud.Collapsed = false;
            clpsGroupIPerCloud.Collapsed = true;
            clpsGroupOwnership.Collapsed = true;

            // Runs after the texts are set, so the status labels end up with computed values
            // instead of the designer defaults.
            refreshUI();

            disableTabStop(this);
        }

        private void clpsUrmetCloud_CollapsedChanged(object sender, EventArgs e)
        {
            // The title bar stays visible and only the content panel below it hides, e.g.
            // Collapsed = true gives panelUrmetCloud.Visible = false.
            panelUrmetCloud.Visible = !clpsGroupUrmetCloud.Collapsed;
        }

        private void clpsLicenses_CollapsedChanged(object sender, EventArgs e)
        {
            // Same pairing as above, for the licensing title bar and panelLicenses.
            panelLicenses.Visible = !clpsGroupIPerCloud.Collapsed;
        }

        /// <summary>
        /// Rebuilds the whole panel from global state; it is called on Load, on becoming visible,
        /// on every Resize, after login and from model events. When called from a worker thread, it
        /// queues itself on the UI thread with BeginInvoke and returns, so the body below always
        /// runs on the UI thread.
        /// </summary>
        public void refreshUI()
        {
            if (this.InvokeRequired)
            {
                BeginInvoke((MethodInvoker)delegate ()
                {
                    refreshUI();
                });
                return;
            }

            // Both titles start hidden. The logged-in branch shows the licensing one again, and
            // the ownership section is decided at the end of this method.
            clpsGroupIPerCloud.Visible = false;
            clpsGroupOwnership.Visible = false;

            if (Global.BelbedexCloudLoggedIn)
            {
                // Chained assignment: all three controls get true. clpsGroupOwnership is left
                // hidden here and set further down.
                clpsGroupIPerCloud.Visible = panelLicenses.Visible = panelOwnership.Visible = true;
                // Both sections are forced open on every refresh while logged in, including each
                // Resize, so any collapse made by the user is undone.
                clpsGroupIPerCloud.Collapsed = false;
                clpsGroupOwnership.Collapsed = false;
                // The cloudRegion setting defaults to 0 when absent. Value 0 picks the
                // international tooltip text and any other value, e.g. 1, picks the Chinese one.
                string regionLabel = (USharpShared.SharedGlobal.SettingsManager.GetAppSetting<int>("cloudRegion", 0) == 0) ? T.getText("STR_TOOLTIP_USING_INTL_CLOUD") : T.getText("STR_TOOLTIP_USING_CHINESE_CLOUD");
                // The translated string receives two arguments: the user's e-mail and the region
                // label chosen above.
                lblCloudStatusValue.Text = T.getText("STR_LOGGED_IN", Models.Instance.ModelApplication.BelbedexCloudUser.email, regionLabel);
                lblTxt1.Text = T.getText("STR_LOGGED_IN_INFO");
                btnEditProfile.Visible = true;
                // Pre-activation and history are offered only when the signed-in user passes
                // isVerifiedInstaller().
                if (Models.Instance.ModelApplication.BelbedexCloudUser.isVerifiedInstaller())
                {
                    btnPreActivate.Visible = true;
                    btnLicenseUsageHistory.Visible = true;
                }
                else
                {
                    btnPreActivate.Visible = false;
                    btnLicenseUsageHistory.Visible = false;
                }
            }
            else
            {
                // Logged out: the chained assignment hides both title bars and both content
                // panels, and the static texts switch to the logged-out wording.
                clpsGroupIPerCloud.Visible = panelLicenses.Visible = clpsGroupOwnership.Visible = panelOwnership.Visible = false;  
                lblCloudStatusValue.Text = T.getText("STR_NOT_LOGGED_IN");
                lblTxt1.Text = T.getText("STR_NOT_LOGGED_IN_INFO");
                btnEditProfile.Visible = false;
                btnPreActivate.Visible = false;
                lblIpercloudStatusValue.Text = T.getText("STR_NCI");
                lblTxt2.Text = T.getText("STR_NOT_CERTIFIED_INSTALLER_INFO");
            }

            //handle cases when user is ok license-wise
            //if the app is configured and connected to norvidor
            bool configurationIsAligned = Global.BelbedexCloudLoggedIn;

            // configurationIsAligned starts as the login flag. This local receives the alignment
            // result; when that call throws, configurationIsAligned is cleared, which forces the
            // offline texts below.
            bool isOfflineMode = false;
            try
            {
                isOfflineMode = Models.Instance.ModelConfiguration.IsConfigurationAlignedToSystem();
            }
            catch
            {
                configurationIsAligned = false;
            }

            // First match wins: logged out, failed alignment check or offline application; then
            // not aligned; then no avatar nodes; then test mode, the only branch that shows the QR
            // button. When ConfigurationManager.instance() is null, none of the node checks match
            // and the last branch applies.
            if (!configurationIsAligned || Models.Instance.ModelApplication.isOfflineMode)
            {
                lblIpercloudStatusValue.Text = T.getText("STR_OFFLINE_MODE");
                lblTxt2.Text = T.getText("STR_OFFLINE_MODE_INFO");
                btnAvatarTestModeQRCode.Visible = false;
            }
            else if (!Models.Instance.ModelConfiguration.IsConfigurationAlignedToSystem())
            {
                lblIpercloudStatusValue.Text = T.getText("STR_CONFIGURATION_NOT_ALIGNED");
                lblTxt2.Text = T.getText("STR_PANEL_DISABLED_INFO_CONFIGURATION_NOT_ALIGNED");
                btnAvatarTestModeQRCode.Visible = false;
            }
            else if (ConfigurationManager.instance() != null && !ConfigurationManager.instance().hasAvatarNodes())
            {
                lblIpercloudStatusValue.Text = T.getText("STR_NO_AVATAR_NODES");
                lblTxt2.Text = T.getText("STR_NO_AVATAR_NODES_INFO");
                btnAvatarTestModeQRCode.Visible = false;
            }
            else if (ConfigurationManager.instance() != null && ConfigurationManager.instance().isAvatarTestModeEnabled())
            {
                lblIpercloudStatusValue.Text = T.getText("STR_AVATAR_TEST_MODE_ENABLED");
                lblTxt2.Text = T.getText("STR_AVATAR_TEST_MODE_ENABLED_INFO");
                btnAvatarTestModeQRCode.Visible = true;
            }
            else if (ConfigurationManager.instance() != null && !ConfigurationManager.instance().hasAvatarNodes())
            {
                lblIpercloudStatusValue.Text = T.getText("STR_NO_AVATAR_NODES");
                lblTxt2.Text = T.getText("STR_NO_AVATAR_NODES_INFO");
                btnAvatarTestModeQRCode.Visible = false;
            }
            else
            {
                // This branch leaves btnAvatarTestModeQRCode as it was before this refresh.
                lblIpercloudStatusValue.Text = T.getText("STR_AVATAR_ENABLED");
                lblTxt2.Text = T.getText("STR_AVATAR_ENABLED_INFO");
            }

            // Applied after the chain: if the alignment call returned false or threw, the QR
            // button is hidden whatever branch ran.
            if(!isOfflineMode)
            {
                btnAvatarTestModeQRCode.Visible = false;
            }

            // Runs after the status chain and overrides its label text. With no open project, or a
            // project without settings, the explanation text is hidden.
            if (Project.Instance == null || Project.Instance.getProjectSettigs() == null)
            {
                lblIpercloudStatusValue.Text = T.getText("STR_NO_SITE_OPEN");
                lblTxt2.Visible = false;
            }
            else
            {
                lblTxt2.Visible = true;
            }

            //check transfer
            checkSiteTransferStatus();
            
            // Shown only when logged in, the alignment call did not throw, and a project instance
            // exists. This also overrides panelOwnership.Visible set in the logged-in branch.
            clpsGroupOwnership.Visible = panelOwnership.Visible = configurationIsAligned && Project.Instance != null;
            
            //re-layouting horizontally site ownership vs site installer
            int availableWidth = (this.Width - 30) / 2;
            // Each group box gets half the panel width minus a 30-pixel allowance. Example: Width
            // 1005 gives (1005 - 30) / 2 = 487 > 446, so both boxes become 487 wide and the
            // installer box moves to X = 11 + 487 + 10 = 508. Width 900 gives 435, so the designer
            // sizes and positions stay.
            if (availableWidth > 446)
            {
                groupBoxSiteOwnership.Width = availableWidth;
                groupBoxSiteInstaller.Width = availableWidth;
                var loc = groupBoxSiteInstaller.Location;
                loc.X = groupBoxSiteOwnership.Location.X + groupBoxSiteOwnership.Width + 10;
                groupBoxSiteInstaller.Location = loc;
            }
        }

        /// <summary>
        /// Always runs on the UI thread: its callers are BeginInvoke, refreshUI, the button
        /// handlers and the refresh handler. The transfer button starts disabled, and only the
        /// OWNED branch enables it again.
        /// </summary>
        private void checkSiteTransferStatus()
        {
           Logger.log($"usrPanelCloud::checkSiteTransferStatus");
            try
            {
                btnTransferSite.Enabled = false;

                // Transfer data is read only when all of these hold: online, a project is open,
                // systemId is positive, no distribution is running, CallMeManager support is on,
                // and the NorviDor UID is non-empty. A null from getProjectSettigs() throws here
                // and ends in the catch below.
                if (Models.Instance.ModelApplication.isOfflineMode == false && Project.Instance != null
                    && Project.Instance.getProjectSettigs().systemId > 0
                    && Models.Instance.ModelConfiguration.State != ConfigurationModel._States.STATE_DISTRIBUTION
                    && Global.IsCallMeManagerSupportEnabled()
                    && Project.Instance.getProjectSettigs().getNorviDorUID() != string.Empty)
                {
                    // With no share object, the else branch below hides the transfer labels and
                    // buttons and shows the logged-out text.
                    if (BelbedexCloudShare.getInstance() != null)
                    {

                        labelSiteTransferStatus.Visible = labelSiteInstallerTransferStatus.Visible = true;
                        // The second installer label stays hidden unless the installer
                        // TRANSFERRING branch turns it on.
                        labelSiteInstallerTransferStatus2.Visible = false;

                        // Both queries run synchronously on the UI thread. If either throws,
                        // control jumps to the catch block and keeps only what was set before: the
                        // transfer button disabled and both status labels visible.
                        BelbedexCloudShare.TransferStatus status = BelbedexCloudShare.getInstance().CanSiteBetransferred();
                        BelbedexCloudShare.InstallerTransferStatus installerStatus = BelbedexCloudShare.getInstance().CanInstallerMakeChangesEx();

                        // Owner shown as "name (id)"; e.g. name N and id O give "N (O)". It is
                        // used by every branch that names the owner.
                        string[] param = new string[1] { $"{status.currentOwnerName} ({status.currentOwner})" };

                        // The ownership match is an ordinal, case-sensitive string comparison with
                        // the signed-in user's e-mail, so only an exact match shows the transfer
                        // button.
                        if (status.status == BelbedexCloudShare.TransferStatus.eTransferStatus.eTransferStatus_OWNED)
                        {
                            // Site is owner bt a BM user
                            if (status.currentOwner == Models.Instance.ModelApplication.BelbedexCloudUser.email)
                            {
                                // I am the current user... I can transfer it
                                labelSiteTransferStatus.Text = T.getText("STR_SITE_OWNED_BY", param) + ". " + T.getText("STR_SITE_CAN_BE_TRANSFERRED");
                                btnTransferSite.Visible = true;
                            } else
                            {
                                // I am not the current user. I can NOT transfer it
                                labelSiteTransferStatus.Text = T.getText("STR_SITE_OWNED_BY", param);
                                btnTransferSite.Visible = false;
                            }
                            btnCancelSiteTransfer.Visible = false;
                            btnTransferSite.Enabled = true;
                        }
                        else if (status.status == BelbedexCloudShare.TransferStatus.eTransferStatus.eTransferStatus_TRANSFERRING)
                        {
                            // Site is already in tansfer process. Let show the status
                            string[] param1 = new string[1] { $"{status.proposedOwnerName} ({status.proposedOwner})" };
                            labelSiteTransferStatus.Text = T.getText("STR_SITE_OWNED_BY", param) + ". " + T.getText("STR_SITE_IS_IN_TRANSFER", param1);
                            // Only the current owner may cancel a pending transfer. The label
                            // names both the current owner and the proposed one.
                            btnCancelSiteTransfer.Visible = status.currentOwner == Models.Instance.ModelApplication.BelbedexCloudUser.email;

                            btnTransferSite.Visible = false;
                        }
                        else if (status.status == BelbedexCloudShare.TransferStatus.eTransferStatus.eTransferStatus_LIMITED)
                        {
                            // Site was transferred and, the site transfer is now completed from BM
                            labelSiteTransferStatus.Text = T.getText("STR_SITE_OWNED_BY", param) + ".";
                            // LIMITED offers neither transfer nor cancel; only the owner text is
                            // shown.
                            btnTransferSite.Visible = false;
                            btnCancelSiteTransfer.Visible = false;
                        }
                        else if (status.status == BelbedexCloudShare.TransferStatus.eTransferStatus.eTransferStatus_ERROR)
                        {
                            //An error happen
                            labelSiteTransferStatus.Text = T.getText("STR_ERROR");
                            // On ERROR the label shows only the generic error text and both
                            // buttons are hidden.
                            btnTransferSite.Visible = false;
                            btnCancelSiteTransfer.Visible = false;
                        }
                        else
                        {
                            // Site can be transferred from the local user
                            btnTransferSite.Visible = true;
                            // Any status not matched above, e.g. a site not yet owned, shows the
                            // transfer button with the configure-first text.
                            btnCancelSiteTransfer.Visible = false;
                            labelSiteTransferStatus.Text = T.getText("STR_SITE_MUST_BE_CONFIGURED_YET");
                        }

                        // Both installer cancel buttons reset to hidden before the installer
                        // branches run; only TRANSFERRING shows them again.
                        btnCancelInstallerTransfer.Visible = btnCancelInstallerRequest.Visible = false;

                        // Resets the colour, so red from an earlier call does not persist into a
                        // non-error state.
                        labelSiteInstallerTransferStatus.ForeColor = Color.Black;

                        if (installerStatus.status == BelbedexCloudShare.InstallerTransferStatus.eInstallerTransferStatus.eInstallerTransferStatus_LIMITED)
                        {
                            // The user is the installer. Red text marks the case where the server
                            // reports the installer as disabled.
                            if (installerStatus.installerEnabled == true)
                                labelSiteInstallerTransferStatus.Text = T.getText("STR_SITE_INSTALLER_STATUS_YOU_ARE_INSTALLER");
                            else
                            {
                                labelSiteInstallerTransferStatus.Text = T.getText("STR_SITE_INSTALLER_STATUS_YOU_ARE_INSTALLER_BUT_DISABLED");
                                labelSiteInstallerTransferStatus.ForeColor = Color.Red;
                            }
                            btnRequestInstallerStatus.Visible = false;
                            btnTransferInstaller.Visible = true;
                        }
                        else if (installerStatus.status == BelbedexCloudShare.InstallerTransferStatus.eInstallerTransferStatus.eInstallerTransferStatus_NO_INSTALLER)
                        {
                            // The user is not the installer: they can request installer status but
                            // cannot transfer it.
                            labelSiteInstallerTransferStatus.Text = T.getText("STR_SITE_INSTALLER_STATUS_YOU_ARE_NOT_INSTALLER");
                            labelSiteInstallerTransferStatus.ForeColor = Color.Red;
                            btnRequestInstallerStatus.Visible = true;
                            btnCancelInstallerRequest.Visible = false;
                            btnTransferInstaller.Visible = false;
                        }
                        else if (installerStatus.status == BelbedexCloudShare.InstallerTransferStatus.eInstallerTransferStatus.eInstallerTransferStatus_UNKNOWN)
                        {
                            labelSiteInstallerTransferStatus.Text = "BLANK. This should never happen.";
                            labelSiteInstallerTransferStatus.ForeColor = Color.Red;
                            // Same button layout as LIMITED, but with a fixed red text.
                            btnRequestInstallerStatus.Visible = false;
                            btnTransferInstaller.Visible = true;
                        }
                        else if (installerStatus.status == BelbedexCloudShare.InstallerTransferStatus.eInstallerTransferStatus.eInstallerTransferStatus_TRANSFERRING)
                        {
                            btnCancelInstallerTransfer.Visible = false;
                            // TRANSFERRING is split on whether the signed-in user is the current
                            // installer.
                            if (installerStatus.currentInstaller == Models.Instance.ModelApplication.BelbedexCloudUser.email)
                            {
                                //current installer is Me
                                btnTransferInstaller.Visible = false;
                                // Cancel is shown only to the user who started the handoff; that
                                // user also gets the verbose text naming the proposed installer.
                                btnCancelInstallerTransfer.Visible = installerStatus.installerTransferStarter == Models.Instance.ModelApplication.BelbedexCloudUser.email;
                                if(installerStatus.installerTransferStarter == Models.Instance.ModelApplication.BelbedexCloudUser.email)
                                {
                                    string[] parms = new string[1] { installerStatus.proposedInstaller};
                                    labelSiteInstallerTransferStatus2.Text = T.getText("STR_INSTALLER_HANDOFF_ONGOING_VERBOSE", parms);
                                }
                                else
                                {
                                    labelSiteInstallerTransferStatus2.Text = T.getText("STR_INSTALLER_HANDOFF_ONGOING");
                                }
                                labelSiteInstallerTransferStatus2.Visible = true;
                                if (installerStatus.installerEnabled == true)
                                    labelSiteInstallerTransferStatus.Text = T.getText("STR_SITE_INSTALLER_STATUS_YOU_ARE_INSTALLER");
                                else
                                {
                                    labelSiteInstallerTransferStatus.Text = T.getText("STR_SITE_INSTALLER_STATUS_YOU_ARE_INSTALLER_BUT_DISABLED");
                                    labelSiteInstallerTransferStatus.ForeColor = Color.Red;
                                }
                            }
                            else
                            {
                                labelSiteInstallerTransferStatus.Text = T.getText("STR_SITE_INSTALLER_STATUS_YOU_ARE_NOT_INSTALLER");
                                labelSiteInstallerTransferStatus.ForeColor = Color.Red;
                                btnRequestInstallerStatus.Visible = false;
                                // The user who started the request may cancel it, through both
                                // cancel buttons.
                                btnCancelInstallerRequest.Visible = btnCancelInstallerTransfer.Visible = installerStatus.installerTransferStarter == Models.Instance.ModelApplication.BelbedexCloudUser.email;
                                // Overrides the false set two lines above: the request button
                                // hides only when the user is already the proposed installer.
                                btnRequestInstallerStatus.Visible = installerStatus.proposedInstaller != Models.Instance.ModelApplication.BelbedexCloudUser.email;

                                labelSiteInstallerTransferStatus2.Text = T.getText("STR_INSTALLER_REQUEST_ONGOING");
                                // The ongoing-request note is visible only to the user who started
                                // it.
                                labelSiteInstallerTransferStatus2.Visible = installerStatus.installerTransferStarter == Models.Instance.ModelApplication.BelbedexCloudUser.email;
                            }
                        }
                        else if (installerStatus.status == BelbedexCloudShare.InstallerTransferStatus.eInstallerTransferStatus.eInstallerTransferStatus_ERROR)
                        {
                            labelSiteInstallerTransferStatus.Text = "ERROR. This should never happen.";
                            labelSiteInstallerTransferStatus.ForeColor = Color.Red;
                            btnRequestInstallerStatus.Visible = false;
                            // Same button layout as LIMITED, with fixed red text.
                            btnTransferInstaller.Visible = true;
                        }
                    } //share object was allocated
                    else
                    {
                        // Reached when BelbedexCloudShare.getInstance() is null: every transfer
                        // control is hidden and the label reads as logged out.
                        labelSiteInstallerTransferStatus.Visible = false;
                        btnRequestInstallerStatus.Visible = false;
                        labelSiteTransferStatus.Visible = false;
                        btnCancelSiteTransfer.Visible = false;
                        btnTransferInstaller.Visible = false;
                        btnCancelSiteTransfer.Visible = false;
                        btnCancelInstallerTransfer.Visible = false;
                        btnCancelInstallerRequest.Visible = false;
                        labelSiteTransferStatus.Text = T.getText("STR_NOT_LOGGED_IN");
                    }
                } else if (Models.Instance.ModelApplication.isOfflineMode)
                {
                    // Offline: both labels explain the mode and every action button hides.
                    labelSiteTransferStatus.Text = T.getText("STR_OFFLINE_MODE");
                    labelSiteInstallerTransferStatus.Text = T.getText("STR_OFFLINE_MODE");
                    labelSiteTransferStatus.Visible = true;
                    labelSiteInstallerTransferStatus.Visible = true;
                    btnRequestInstallerStatus.Visible = false;
                    btnTransferSite.Visible = false;
                    btnTransferInstaller.Visible = false;
                    btnCancelSiteTransfer.Visible = false;
                    btnCancelInstallerTransfer.Visible = false;
                    btnCancelInstallerRequest.Visible = false;
                } else if (!Models.Instance.ModelConfiguration.IsConfigurationAlignedToSystem())
                {
                    // This alignment call can throw; that lands in the catch block with the
                    // transfer button already disabled.
                    labelSiteTransferStatus.Text = T.getText("STR_CONFIGURATION_NOT_ALIGNED");
                    labelSiteTransferStatus.Visible = true;
                    labelSiteInstallerTransferStatus.Text = T.getText("STR_CONFIGURATION_NOT_ALIGNED");
                    labelSiteInstallerTransferStatus.Visible = true;
                    btnTransferSite.Visible = false;
                    btnTransferInstaller.Visible = false;
                    btnRequestInstallerStatus.Visible = false;
                    btnCancelSiteTransfer.Visible = false;
                    btnCancelInstallerTransfer.Visible = false;
                    btnCancelInstallerRequest.Visible = false;
                } else if (!Global.IsCallMeManagerSupportEnabled())
                {
                    // Transfer actions depend on CallMeManager support; without it both labels
                    // show that reason.
                    labelSiteTransferStatus.Text = T.getText("STR_NO_CALLMEMANAGER_SUPPORT");
                    labelSiteTransferStatus.Visible = true;
                    labelSiteInstallerTransferStatus.Text = T.getText("STR_NO_CALLMEMANAGER_SUPPORT");
                    labelSiteInstallerTransferStatus.Visible = true;
                    btnRequestInstallerStatus.Visible = false;
                    btnTransferSite.Visible = false;
                    btnTransferInstaller.Visible = false;
                    btnCancelSiteTransfer.Visible = false;
                    btnCancelInstallerTransfer.Visible = false;
                    btnCancelInstallerRequest.Visible = false;
                }
                else
                {
                    // Reached when the application is online, aligned and support is on, but the
                    // project, systemId, distribution state or UID check failed. The installer
                    // label and request button keep whatever the previous call left.
                    labelSiteTransferStatus.Visible = false;
                    btnTransferSite.Visible = false;
                    btnTransferInstaller.Visible = false;
                    btnCancelSiteTransfer.Visible = false;
                    btnCancelInstallerTransfer.Visible = false;
                    btnCancelInstallerRequest.Visible = false;
                }
            }
            catch
            {
                // No share object while logged out: the log line must not throw out of refreshUI.
                Logger.log("Trapped exception! Impossible to get site transfer information on systemID = " + BelbedexCloudShare.getInstance()?.getNorviDorUID() + "! Has site been added to UC already? Does it need to?");
            }
        }

        private void usrPanelCloud_VisibleChanged(object sender, EventArgs e)
        {
            // Refreshes only when the panel becomes visible; hiding it does nothing.
            if(this.Visible)
            {
                refreshUI();
            }
        }

        /// <summary>
        /// WaitWindow worker. It blocks on the logout task with GetResult and reports through
        /// e.Result: HttpStatusCode.OK on success, or the integer 666 on any exception. A reader of
        /// Result must handle both the enum and the int.
        /// </summary>
        private void LogoutUserWorker(object sender, WaitWindowEventArgs e)
        {
            e.Result = HttpStatusCode.OK;
            try
            {
                BelbedexCloudAuth.UserLogout().GetAwaiter().GetResult();
            }
            catch
            {
                e.Result = 666;
            }
        }

        private void showUrmetCloudUserProfileEditor()
        {
            using (var form = new FormUserProfile(Models.Instance.ModelApplication.BelbedexCloudUser, true, Resources.norvidorconnecticon_W1S_icon, true))
            {
                // Abort is the dialog's signal that the account was deleted. The application shows
                // a message and restarts, and returns before copying user data back.
                if (form.ShowDialog(this) == DialogResult.Abort)
                {
                    //the user just deleted his account
                    form.Dispose();
                    MessageBox.Show(T.getText("STR_USER_ACCOUNT_DELETED_RESTART"), T.getText("STR_WARNING"));
                    Program.Restart();
                    return;
                }
                // Reached for every other dialog result, so the form's user data replaces the
                // stored user even on cancel.
                Models.Instance.ModelApplication.BelbedexCloudUser = form.getUserData();
                form.Dispose();
            }
        }

        /// <summary>
        /// Returns true only when the login dialog ended with OK. The askingLogin guard prevents
        /// nested prompts while the dialog or the sync wait window is open.
        /// </summary>
        public bool showUrmetCloudLoginForm()
        {
            if (askingLogin)
                return false;

            bool newlyLoggedIn = false;

            askingLogin = true;
            using (var form = new FormLogin(false, true, Resources.norvidorconnecticon_W1S_icon, false, "STR_INSTALLER_LOGIN", "STR_INSTALLER_REGISTER", 1))
            {
                var dr = form.ShowDialog(this);
                if (DialogResult.OK == dr)
                {
                    // The user data is taken only on OK; other results keep the previous user
                    // object.
                    Models.Instance.ModelApplication.BelbedexCloudUser = form.getUserData();
                }
                form.Dispose();

                if (DialogResult.OK == dr)
                {
                    // The global flag is set before the sync, so the project-list worker and
                    // refreshUI see the user as logged in.
                    Global.BelbedexCloudLoggedIn = true;
                    newlyLoggedIn = true;
                    //invoke logged in on cloud
                    using (var wait = new CenterWinDialog(frmMain.instance))
                    {
                        Logger.log("CLOUD_SYNC_IN_PROGRESS A");
                        string ret = (string)WaitWindow.Show(new EventHandler<WaitWindowEventArgs>(UrmetCloudProjectManager.LoadUrmetCloudProjectListWorker),
                            T.getText("STR_CLOUD_SYNC_IN_PROGRESS"), false);

                        // The worker returns a string to show, or null when there is nothing to
                        // report.
                        if (ret != null)
                        {
                            MessageBox.Show(ret, T.getText("STR_INFO"), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        }
                }
                }
                // Every result except Abort and Cancel reaches the confirmation branch, which also
                // notifies frmMain and redraws this panel.
                if (DialogResult.Abort != dr)
                {
                    if (dr == DialogResult.Cancel)
                    {

                    } else
                    {
                        Logger.log("Logged in on Urmet Cloud");
                        using (var wait = new CenterWinDialog(frmMain.instance))
                        {
                            // A hidden TopMost owner form keeps the confirmation box above other
                            // windows.
                            using (var d = new Form() { TopMost = true })
                            {
                                MessageBox.Show(d, T.getText("STR_URMET_CLOUD_CONNECTED"), T.getText("STR_OPERATION_COMPLETED"),
                                    MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                                d.Dispose();
                            }
                        }

                        frmMain.instance.onUrmetCloudConnected();
                        refreshUI();
                    }
                }
            }
            askingLogin = false;
            // The guard is cleared before returning, so a later call can open the dialog again.
            return newlyLoggedIn;
        }

        private void btnEditProfile_Click(object sender, EventArgs e)
        {
            showUrmetCloudUserProfileEditor();
        }

        private void btnRequestVerifiedStatus_Click(object sender, EventArgs e)
        {
            FormUpgradeInstaller form = new FormUpgradeInstaller(true, null);
            form.ShowDialog(this);
        }

        private void btnPreActivate_Click(object sender, EventArgs e)
        {
            // Passes the signed-in user to the pre-activation dialog; the button is shown only for
            // verified installers.
            var form = new FormPreActivateScratchCard(Models.Instance.ModelApplication.BelbedexCloudUser, true, null);
            form.ShowDialog(this);
        }

        private void btnLicenseUsageHistory_Click(object sender, EventArgs e)
        {
            FormLicenseHistory form = new FormLicenseHistory(Models.Instance.ModelApplication.BelbedexCloudUser, T.getText("STR_LICENSE_PRE_ACTIVATION_HISTORY"), 12, true, null);
            form.ShowDialog(this);
        }

        private void btnAvatarTestModeQRCode_Click(object sender, EventArgs e)
        {
            // The button is visible only after refreshUI's test-mode branch, which requires
            // ConfigurationManager.instance() to be non-null. The QR code is built from its
            // sharing token and the open project's name.
            QRCodeViewer form = new QRCodeViewer(ConfigurationManager.instance().GetSharingToken(), Project.Instance.getProjectSettigs().projectName);
            form.ShowDialog();
        }

        private void clpsGroupOwnership_CollapsedChanged(object sender, EventArgs e)
        {
            // Same pairing as the other title bars: when collapsed, the ownership content panel is
            // hidden.
            panelOwnership.Visible =  !clpsGroupOwnership.Collapsed;
        }

        private void btnTransferSite_Click(object sender, EventArgs e)
        {
            // Every transfer action follows the same steps: check the share object, open its modal
            // dialog, then re-query so the labels and buttons match the server's new state.
            if (BelbedexCloudShare.getInstance() != null)
            {
                BelbedexCloudShare.getInstance().ShowSharingForm().ShowDialog();
                checkSiteTransferStatus();
            }
        }

        private void btnCancelSiteTransfer_Click(object sender, EventArgs e)
        {
            // Cancels the pending site ownership transfer through the share object's dialog, then
            // re-queries.
            if (BelbedexCloudShare.getInstance() != null)
            {
                BelbedexCloudShare.getInstance().ShowCancelSharingForm().ShowDialog();
                checkSiteTransferStatus();
            }
        }

        private void btnRequestInstallerStatus_Click(object sender, EventArgs e)
        {
            // Requests installer status through the share object's dialog, then re-queries.
            if (BelbedexCloudShare.getInstance() != null)
            {
                BelbedexCloudShare.getInstance().ShowRequestInstallerStatusForm().ShowDialog();
                checkSiteTransferStatus();
            }
        }

        private void btnCancelInstallerRequest_Click(object sender, EventArgs e)
        {
            // Withdraws the pending installer request, then re-queries.
            if (BelbedexCloudShare.getInstance() != null)
            {
                BelbedexCloudShare.getInstance().ShowCancelInstallerRequestForm().ShowDialog();
                checkSiteTransferStatus();
            }
        }

        private void btnTransferInstaller_Click(object sender, EventArgs e)
        {
            // Starts an installer handoff, then re-queries.
            if (BelbedexCloudShare.getInstance() != null)
            {
                BelbedexCloudShare.getInstance().ShowTransferInstallerForm(null).ShowDialog();
                checkSiteTransferStatus();
            }
        }

        private void btnCancelInstallerTransfer_Click(object sender, EventArgs e)
        {
            // Stops the handoff this user started, then re-queries.
            if (BelbedexCloudShare.getInstance() != null)
            {
                BelbedexCloudShare.getInstance().ShowCancelInstallerTransferForm().ShowDialog();
                checkSiteTransferStatus();
            }
        }

        private void buttonCloudRefresh_Click(object sender, EventArgs e)
        {
            using (new CenterWinDialog(frmMain.instance))
            {
                // The reload runs inside the wait window's worker and blocks until the task
                // completes. The status check runs after Show returns, back on the UI thread.
                ZalneTro.WaitWindow.Show(new EventHandler<WaitWindowEventArgs>((object wwSender, WaitWindowEventArgs eventArgs) =>
                {
                    Logger.log("RTS-REFRESH");
                    FendaTia.BelbedexHttp.BelbedexCloudShare.getInstance().ReloadTransferStatus().GetAwaiter().GetResult();
                }), T.getText("STR_CLOUD_SYNC_IN_PROGRESS"), true);

                checkSiteTransferStatus();
            }
        }

        private void usrPanelCloud_Resize(object sender, EventArgs e)
        {
            // Resizing triggers a full refreshUI, which recomputes the group-box widths and
            // repeats the status queries.
            refreshUI();
        }
    }
}
