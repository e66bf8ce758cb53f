/*
 * Drives the login dialog: it collects credentials, runs the cloud login through a wait window on
 * a worker method, and maps the numeric result to a dialog result or an error message. A
 * successful login then passes through credential persistence, a GDPR consent loop that may end
 * the process and, for installer accounts, a profile-validation loop, before the form closes with
 * DialogResult.OK and exposes the signed-in profile through getUserData. The form also hosts a
 * password-recovery panel that overlays the login panel, a language selector that re-translates
 * every caption, a cloud-region toggle kept in settings, and a Ctrl+Alt click sequence that raises
 * CheatModeActivated. Login stays gated until the SharedGlobal.MillisecondsElapsed clock passes
 * 5000 ms.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using USharpShared;
using ZalneTro;
using FendaTia.Properties;
using FendaTia.BelbedexHttp;
using FendaTia.JSONElements;

namespace FendaTia
{
    public partial class FormLogin : LocalizableForm
    {
        /// <summary>
        /// Signature for listeners of CheatModeActivated; the sender passed is this form.
        /// </summary>
        public delegate void CheatModeActivatedHandler(object sender);
        public event CheatModeActivatedHandler CheatModeActivated;

        /// <summary>
        /// Username captured at the start of the most recent login click, kept in a static field so
        /// it outlives the form and reads the same from any instance; it is set even when that
        /// login fails.
        /// </summary>
        public static string LastUsedUserName 
        {
            get { return mUsername; }
        }

        /// <summary>
        /// Password captured with LastUsedUserName at the start of each login click, whatever the
        /// outcome of that attempt.
        /// </summary>
        public static string LastUsedPassword
        {
            get { return mPassword; }
        }

        /// <summary>
        /// Raises CheatModeActivated with this form as sender; with no subscribers nothing happens.
        /// It is called only from pictureBox3_Click after the third Ctrl+Alt click.
        /// </summary>
        protected virtual void OnCheatModeActivated()
        {
            if (CheatModeActivated != null)
            {
                CheatModeActivated(this);
            }
        }

        /// <summary>
        /// When false, the language label and combo stay hidden, Load skips restoring and binding
        /// languages, and applyLocalization may use the forced title.
        /// </summary>
        bool mLanguageSelectionAllowed = true;
        /// <summary>
        /// Guard for cbLanguage_SelectedIndexChanged: while true, selection changes caused by
        /// binding or rebinding the DataSource are ignored instead of switching the language again.
        /// </summary>
        bool mStartup;
        bool mCheatCodeAllowed;
        /// <summary>
        /// Counts clicks on pictureBox3 made with Ctrl and Alt held; it goes back to 0 on reaching
        /// 3.
        /// </summary>
        int mClicks=0;
        string mRegistrationTitle;
        private static string mUsername = "";
        private static string mPassword = "";
        /// <summary>
        /// Current cloud region; -1 means no region is stored yet, which makes Load auto-detect
        /// one.
        /// </summary>
        int mCloudRegion;
        ToolTip mTT;
        /// <summary>
        /// Reading of SharedGlobal.MillisecondsElapsed() taken in the constructor; Load uses it to
        /// keep the login button disabled until the 5000 ms mark.
        /// </summary>
        long mElapsedTimeSinceProgramStartup;
        string mStrCloudRegionInfo = "";
        /// <summary>
        /// Set by showGPDRForm when the user gives up on required consents; btnLogin_Click then
        /// ends the process with exit code -1.
        /// </summary>
        bool mGDPRFailed = false;

        /////////////////////////////////////////////////////////////////////
        /// GDPR related flags
        JSONAdministrator mUser;
        ///
        /////////////////////////////////////////////////////////////////////
        public FormLogin(bool showLanguageSelection = true, bool showIconOnTitleBar=true, Icon customIcon=null, bool allowCheatCode=false, string title=null, string registrationTitle=null, int userType=0) : base(showIconOnTitleBar, customIcon, true, title)
        {
            InitializeComponent();

            mRegistrationTitle = registrationTitle;
            mLanguageSelectionAllowed = showLanguageSelection;
            mCheatCodeAllowed         = allowCheatCode;
            mCloudRegion              = SharedGlobal.SettingsManager.GetAppSetting<int>("cloudRegion", -1);
            mElapsedTimeSinceProgramStartup = SharedGlobal.MillisecondsElapsed();

            // userType is pushed to BelbedexCloudAuth immediately; btnLogin_Click reads it back to
            // decide whether the login is an installer operation, and may later raise it to
            // USER_TYPE_INSTALLER.
            BelbedexCloudAuth.SetUserType(userType);

            loginPanel_textBoxPassword.PasswordChar = '*';

            // Starts as Abort so a form closed before any successful login reports Abort rather
            // than OK; btnLogin_Click switches it to OK or Cancel.
            this.DialogResult = System.Windows.Forms.DialogResult.Abort;

            // These blank values are overwritten in Load, which refills login and password from
            // the stored settings.
            panelForgotPasswd_textBoxEmail.Text = "";
            loginPanel_textBoxLogin.Text     = "";
            loginPanel_textBoxPassword.Text  = "";
 
            panelForgotPasswd.Visible = false;
            panelLogin.Visible        = true;
            
            cbLanguage.Visible = mLanguageSelectionAllowed;
            labelLanguage.Visible = mLanguageSelectionAllowed;

        }

        /// <summary>
        ///  Click on Login button
        /// </summary>
        /// <param name="sender"></param>
		private async void btnLogin_Click(object sender, EventArgs e)
        {
            // The chained assignment also updates the static LastUsedUserName and LastUsedPassword
            // before the attempt, so they hold these values even if the login fails.
            string username = mUsername = loginPanel_textBoxLogin.Text;
            string passwd   = mPassword = loginPanel_textBoxPassword.Text;

            int retval = 0;

            List<Dictionary<string, string>> ListOfStm = null;


            string client = BelbedexHttpClient.getBelbedexHttpClientOrigin();
            try
            {
                // The flag travels to LoginUserWorker as the third argument and makes it also
                // check the installer role and the verified status.
                bool installerOperation = BelbedexCloudAuth.GetUserType() == BelbedexCloudAuth.USER_TYPE_INSTALLER;
                object[] args = { username, passwd, installerOperation };

                using (CenterWinDialog cwd = new CenterWinDialog(this))
                {
                    // WaitWindow.Show runs LoginUserWorker and returns what the worker put in
                    // e.Result; the worker reads the values back by index from e.Arguments as a
                    // List<object>, so the order username, password, flag must match.
                    retval = (Int32)WaitWindow.Show(LoginUserWorker, T.getText("STR_CONNECTING"), true, args);
                }

                // Maps the worker's code to an outcome: for example
                // LOGIN_ERROR_INVALID_USERNAME_PASSWORD only shows a message and leaves
                // DialogResult at Abort, so every later block keyed on OK is skipped; -1, returned
                // when no profile came back, lands in the default branch.
                switch (retval)
                {
                    case BelbedexCloudAuth.LOGIN_OK: { DialogResult = DialogResult.OK; } break;

                    case BelbedexCloudAuth.UWR_ACCESS_DENIED_TO_INSTALLER_OFFICE_USERS:
                        {
                            // should never get here... libraries should checked in advance
                            DialogResult = DialogResult.OK;
                        } break;

                    // The worker returns this code when login or password is empty, so an empty
                    // field is reported as an unauthorized user.
                    case BelbedexCloudAuth.LOGIN_ERROR_GENERAL_HTTP_ERROR:
                        {
                            FFMessageBox.Show(this,
                               T.getText("STR_USER_UNAUTHORIZED", new string[] { username }),
                               T.getText("STR_ERROR"),
                               MessageBoxButtons.OK,
                               MessageBoxIcon.Error);
                            
                        } break;

                    case BelbedexCloudAuth.LOGIN_ERROR_CONNECTING_TO_SERVER:
                        {
                            FFMessageBox.Show(this,
                               T.getText("STR_SERVER_UNREACHABLE"),
                               T.getText("STR_ERROR"),
                               MessageBoxButtons.OK,
                               MessageBoxIcon.Error);
                          
                        } break;

                    // For an inactive account the user can ask for the activation link to be sent
                    // again; the call is awaited inside this handler, and only its true or false
                    // result decides which message follows.
                    case BelbedexCloudAuth.LOGIN_ERROR_NOT_ACTIVE:
                        {
                            string[] buttons1 = new string[]
                            {
                                T.getText("STR_RESEND_ACTIVATION_LINK"),
                                T.getText("STR_CANCEL")
                            };

                            if (FFMessageBox.Show(this,
                                                  T.getText("STR_ACCOUNT_NOT_YET_ACTIVE"),
                                                  T.getText("STR_ERROR"),
                                                  MessageBoxButtons.OKCancel,
                                                  MessageBoxIcon.Error,
                                                  buttons1) == System.Windows.Forms.DialogResult.OK)
                            {
                                //// RESEND MAIL

                                if (await BelbedexCloudAuth.ResendActivationLink(username))
                                {
                                    FFMessageBox.Show(this,
                                                      T.getText("STR_ACTIVATION_LINK_RESENT"),
                                                      T.getText("STR_OPERATION_COMPLETED"),
                                                      MessageBoxButtons.OK,
                                                      MessageBoxIcon.Information);
                                }
                                else
                                {
                                    FFMessageBox.Show(this,
                                                      T.getText("STR_COULD_NOT_RESEND_LINK"),
                                                      T.getText("STR_ERROR"),
                                                      MessageBoxButtons.OK,
                                                      MessageBoxIcon.Error);
                                }
                            }
                        } break;

                    case BelbedexCloudAuth.LOGIN_ERROR_USER_FOR_DELETION:
                        {
                            FFMessageBox.Show(this,
                              T.getText("STR_ACCOUNT_IS_BEING_DELETED"),
                              T.getText("STR_ERROR"),
                              MessageBoxButtons.OK,
                              MessageBoxIcon.Error);
                        } break;

                    case BelbedexCloudAuth.LOGIN_ERROR_INVALID_USERNAME_PASSWORD:
                        {
                            FFMessageBox.Show(this,
                              T.getText("STR_INVALID_USERNAME_PWD"),
                              T.getText("STR_ERROR"),
                              MessageBoxButtons.OK,
                              MessageBoxIcon.Error);
                        } break;

                    default:
                        {
                            FFMessageBox.Show(this,
                               T.getText("STR_USER_NOT_FOUND"),
                               T.getText("STR_ERROR"),
                               MessageBoxButtons.OK,
                               MessageBoxIcon.Error);
                          
                        } break;
                }

                // Credentials are written only after success: with Remember me checked they are
                // stored encrypted together with the chosen culture name, with it unchecked both
                // stored values are blanked.
                if (System.Windows.Forms.DialogResult.OK == DialogResult)
                {
                    if (cbRememberMe.Checked)
                    {
                        SharedGlobal.SettingsManager.SetEncryptedAppSetting("userName", username);
                        SharedGlobal.SettingsManager.SetEncryptedAppSetting("password", passwd);

                        if (mLanguageSelectionAllowed)
                        {
                            // The cast relies on the combo holding languageInfo items, which Load
                            // binds from SharedGlobal.GetLanguages whenever language selection is
                            // allowed.
                            SharedGlobal.SettingsManager.SetAppSetting("language", ((languageInfo)cbLanguage.SelectedItem).cultureInfo.ToString());
                        }
                    }
                    else
                    {
                        SharedGlobal.SettingsManager.SetEncryptedAppSetting("userName", "");
                        SharedGlobal.SettingsManager.SetEncryptedAppSetting("password", "");
                    }
                }

                // When checkForGpdrUpdates returns true it has filled ListOfStm with the
                // statements needing consent; the form hides and showGPDRForm is repeated until it
                // returns true, meaning the consents were sent or the user chose to stop.
                if (System.Windows.Forms.DialogResult.OK == DialogResult && FormGpdr.checkForGpdrUpdates(out ListOfStm, this))
                {
                    FFMessageBox.Show(this,
                     T.getText("STR_UPDATE_GPDR"),
                     T.getText("STR_WARNING"), System.Windows.Forms.MessageBoxButtons.OK, MessageBoxIcon.Warning);

                    this.Hide(); // hides the ffroot base form

                    bool retry = false;
                    while (!retry)
                    {
                        retry = showGPDRForm(ListOfStm);
                    }
                }

                // if no update required check if installer should update his profile

                if (mGDPRFailed == true)
                {
                    //program will exit and won't wait for the close of the gpdr form
                    Environment.Exit(-1);
                }


                // Reaching OK here implies LoginUserWorker stored a non-null mUser, because the
                // codes mapped to OK are only produced after a profile was read.
                if (System.Windows.Forms.DialogResult.OK == DialogResult)
                {
                    // whatever satuation may be.. the installers must be validated by their distributor
                    // so they are always considered office users
                    if (mUser.isInstaller())
                    {
                        BelbedexCloudAuth.SetUserType(BelbedexCloudAuth.USER_TYPE_INSTALLER);
                    }

                    if (BelbedexCloudAuth.GetUserType() == BelbedexCloudAuth.USER_TYPE_INSTALLER)
                    {
                        // Repeats until the profile passes the local check: each round forces the
                        // category to installer and opens the profile editor; Cancel clears mUser,
                        // turns DialogResult into Cancel and leaves the loop, so the Close call
                        // below is skipped.
                        while (!BelbedexCloudAuth.ValidateInstallerProfileLocally(mUser))
                        {
                            FFMessageBox.Show(this,
                             T.getText("STR_UPDATE_PROFILE"),
                             T.getText("STR_WARNING"), System.Windows.Forms.MessageBoxButtons.OK, MessageBoxIcon.Warning);

                            this.Hide(); // hides the ffroot base form


                            mUser.prof_category = "installer";

                            using (FormUserProfile profile = new FormUserProfile(mUser, mForcedTitle, mCustomIcon, true))
                            {
                                DialogResult res = profile.ShowDialog(this);
                                if (res == DialogResult.Cancel)
                                {
                                    mUser = null;
                                    DialogResult = DialogResult.Cancel;
        
                                    break;
                                }
                                else
                                {
                                    // The edited profile replaces mUser and is checked again on
                                    // the next round of the loop.
                                    mUser = profile.getUserData();
                                }

                                profile.Dispose();
                            }
                        }
                    }
                }

                if (System.Windows.Forms.DialogResult.OK == DialogResult)
                {
                    // Reached only while DialogResult is still OK, that is after login, consent
                    // and any installer profile step all went through.
                    Close();
                }
            }
            catch (Exception ex)
            {
                // Any exception escaping the steps above, including from the awaited call or the
                // dialogs, shows the generic no-internet message; DialogResult keeps whatever
                // value it had.
                manageHttpException(ex);
            }
        }


        private void linkLabelResetPasswd_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            panelLogin.Visible = false;
            panelForgotPasswd.Visible = true;
        }

        private void panelForgotPasswd_buttonSubmit_Click(object sender, EventArgs e)
        {
        }

        private void FormLogin_Load(object sender, EventArgs e)
        {
            // Keeps cbLanguage_SelectedIndexChanged inert while the DataSource is bound below.
            mStartup = true;

            // A fixed outer size and one shared panel rectangle at (10,10) of 512x527 override the
            // designer layout, so the recovery panel exactly covers the login panel and only
            // Visible decides which one shows.
            Width = 550;
            Height = 618;

            Point pos = new Point(10, 10);

            panelLogin.Location       = pos;
            panelForgotPasswd.Location = pos;

            panelLogin.Width       = panelForgotPasswd.Width=512;
            panelLogin.Height       = panelForgotPasswd.Height=527;

   
            cbLanguage.DisplayMember = "DisplayName";

            languageInfo currentLanguage = SharedGlobal.getApplicationLanguage();

            // Prefills the credentials stored by SetEncryptedAppSetting on an earlier successful
            // login with Remember me checked.
            loginPanel_textBoxLogin.Text = SharedGlobal.SettingsManager.GetEncryptedAppSetting("userName");
            loginPanel_textBoxPassword.Text = SharedGlobal.SettingsManager.GetEncryptedAppSetting("password");

            // Remember me defaults to checked when the setting has never been written.
            cbRememberMe.Checked = SharedGlobal.SettingsManager.GetAppSetting<bool>("rememberMe", true);


            if (mLanguageSelectionAllowed)
            {
                string savedLanguage = SharedGlobal.SettingsManager.GetAppSetting<string>("language");

                // A saved language is applied only when Remember me is on; currentLanguage is then
                // read again so the selection below matches what SharedGlobal actually set.
                if (cbRememberMe.Checked == true && !string.IsNullOrEmpty(savedLanguage))
                {
                    currentLanguage = SharedGlobal.stringToLanguageInfo(savedLanguage);

                    SharedGlobal.setLanguage(currentLanguage.cultureInfo);
                    currentLanguage = SharedGlobal.getApplicationLanguage();
                }

                cbLanguage.DataSource = SharedGlobal.GetLanguages();

                // Cleared before selecting the index, so the SelectedIndex change below does run
                // the handler, which applies the same language again and rebinds the list with
                // mStartup raised.
                mStartup = false;

                // Selects the entry whose culture name equals the current one, for example
                // "de-DE"; if none matches, the combo keeps the selection it got from binding.
                for (Int32 index = 0; index < cbLanguage.Items.Count; index++)
                {
                    if (((languageInfo)cbLanguage.Items[index]).cultureInfo.ToString().Equals(currentLanguage.cultureInfo.ToString()))
                    {
                        cbLanguage.SelectedIndex = index;
                        break;
                    }
                }
            }

            using (CenterWinDialog cwd = new CenterWinDialog(this))
            {

                // -1 means no region was saved, so the best region is detected once behind a wait
                // window, announced to the user and stored, which lets later starts skip this
                // step.
                if (mCloudRegion == -1)
                {
                    object[] args = new object[1]; // dummy

                    mCloudRegion = (Int32)WaitWindow.Show(autoDetectCloudRegionWorker,
                                  T.getText("STR_AUTO_DETECT_BEST_CLOUD_SERVER_LOCATION"),
                                  true,
                                  args);

                    // Any detected value other than WORLD_EUROPE_CLOUD is reported as the Chinese
                    // cloud.
                    string[] args2 = { (mCloudRegion == BelbedexHttpClient.WORLD_EUROPE_CLOUD) ? T.getText("STR_TOOLTIP_USING_INTL_CLOUD") : T.getText("STR_TOOLTIP_USING_CHINESE_CLOUD") };

                    MessageBox.Show(T.getText("STR_AUTO_DETECT_RESULT", args2), T.getText("STR_INFO"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                    

                    SharedGlobal.SettingsManager.SetAppSetting<int>("cloudRegion", mCloudRegion);
                    // A window opened meanwhile (a warning) stays above this form: it comes to the front once shown (not yet mapped here).
                    Shown += (s, e) => BringToFront();
                }

                // Sets the region icon and the tooltip text later shown by
                // pbCloudSource_MouseHover; here too every value other than WORLD_EUROPE_CLOUD
                // counts as Chinese.
                if (BelbedexHttpClient.WORLD_EUROPE_CLOUD == mCloudRegion)
                {
                    pbCloudSource.BackgroundImage = Resources.eu;
                    mStrCloudRegionInfo = T.getText("STR_TOOLTIP_USING_INTL_CLOUD");
                }
                else
                {
                    pbCloudSource.BackgroundImage = Resources.china;
                    mStrCloudRegionInfo = T.getText("STR_TOOLTIP_USING_CHINESE_CLOUD");
                }

            }
            // Runs after the language restore above so every caption uses the final language.
            applyLocalization();

            // If the form loads before the 5000 ms mark, login stays disabled for the remainder: a
            // stamp of 1200 ms gives a 3800 ms delay, after which the continuation calls
            // enableLoginButton.
            if (mElapsedTimeSinceProgramStartup < 5000)
            {
                Int32 delay = (Int32)(5000 - mElapsedTimeSinceProgramStartup);

                btnLogin.Enabled = false;

                Task.Delay(delay).ContinueWith(t => enableLoginButton());
            }
        }

        /// <summary>
        /// Called from the Task.Delay continuation, so Invoke moves the Enabled change onto the
        /// thread that owns the form; the IsDisposed check returns early when the form is already
        /// gone.
        /// </summary>
        private void enableLoginButton()
        {
            if (this == null || this.IsDisposed)
            {
                return;
            }
            Invoke((MethodInvoker)delegate {
                btnLogin.Enabled = true;
            });
        }

        /// <summary>
        /// Pauses 1000 ms and then asks BelbedexHttpClient for the region; the value put in
        /// e.Result is what WaitWindow.Show returns to Load.
        /// </summary>
        private void autoDetectCloudRegionWorker(Object sender, WaitWindowEventArgs e)
        {
            System.Threading.Thread.Sleep(1000);

            e.Result = (BelbedexHttpClient.autodetectCloudRegion());
        }

        /// <summary>
        /// Reads every caption from T for the current language; called from Load and after each
        /// language switch.
        /// </summary>
        private void applyLocalization()
        {
            // Russian uses the Arial font in the language combo, every other culture the Dosis
            // font.
            if (SharedGlobal.getApplicationLanguage().cultureInfo.Name.Equals("ru-RU", StringComparison.InvariantCultureIgnoreCase))
            {
                cbLanguage.Font = FONT_ARIAL_12;
            }
            else
            {
                cbLanguage.Font = FONT_DOSIS_12;
            }

            labelLogin.Text               = T.getText("STR_USER");
            labelPassword.Text            = T.getText("STR_PASSWORD");
            labelLanguage.Text            = T.getText("STR_LANGUAGE");

            // A custom title key is honoured only when language selection is hidden; otherwise the
            // standard administrator title is shown, uppercased.
            if (mTitle == null || mLanguageSelectionAllowed)
            {
                // leave default
                lblTitle.Text = T.getText("STR_ADMINISTRATOR_LOGIN").ToUpper();
            }
            else
            {
                // forced title
                lblTitle.Text = T.getText(mTitle).ToUpper();
            }

            lblIntro.Text = T.getText("STR_LOGIN_INFO");
            btnLogin.Text = T.getText("STR_LOGIN").ToUpper();
            cbRememberMe.Text             = T.getText("STR_REMEMBER_ME");
            lblForgotPasswd.Text          = T.getText("STR_FORGOT_PASSWORD");
            btnCreateAccount.Text         = T.getText("STR_CREATE_ACCOUNT").ToUpper();
            lblPasswordRecoveryTitle.Text = T.getText("STR_PASSWORD_RECOVERY").ToUpper();
            panelForgotPasswd_forgotPasswd.Text       = T.getText("STR_ENTER_EMAIL");
            panelForgotPasswd_buttonRecoverUsername.Text = T.getText("STR_RECOVER_USERNAME").ToUpper();
            panelForgotPasswd_buttonGetNewPassword.Text    = T.getText("STR_GET_NEW_PASSWORD").ToUpper();
            panelForgotPasswd_buttonCancel.Text   = T.getText("STR_CANCEL").ToUpper();

            HideTitlebarIcon(this, true);
        }
            
        private void FormLogin_FormClosing(object sender, FormClosingEventArgs e)
        {
        }

        /// <summary>
        /// Shows the recovery panel in place of the login panel, placed at (11,11).
        /// </summary>
        private void forgotPassword_Clicked(object sender, EventArgs e)
        {
            panelLogin.Hide();
            panelForgotPasswd.Show();
            panelForgotPasswd.Location = new Point(11, 11);
        }

        /// <summary>
        /// Hides this form while the registration dialog runs modally and shows it again
        /// afterwards; the optional registration title is a text key translated through T.
        /// </summary>
        private void loginPanel_CreateNewUserButton_Click(object sender, EventArgs e)
        {
            string title = mRegistrationTitle;
            if (title != null)
            {
                title = T.getText(title);
            }

            using (FormRegister reg = new FormRegister(mShowIcon,mCustomIcon,
                                                        title
                ))
            {
                Hide();
                DialogResult dr = reg.ShowDialog();
                reg.Dispose();
                Show();
                if (dr == System.Windows.Forms.DialogResult.OK)
                {
                    // After a successful registration the stored credentials and remember-me flag
                    // are read back, so whatever the settings now hold is prefilled.
                    loginPanel_textBoxLogin.Text = SharedGlobal.SettingsManager.GetEncryptedAppSetting("userName");
                    loginPanel_textBoxPassword.Text = SharedGlobal.SettingsManager.GetEncryptedAppSetting("password");

                    cbRememberMe.Checked = SharedGlobal.SettingsManager.GetAppSetting<bool>("rememberMe", true);
                }
            }
        }

        /// <summary>
        /// Returns to the login panel; the typed email stays in its box.
        /// </summary>
        private void panelForgotPasswd_buttonCancel_Click(object sender, EventArgs e)
        {
            panelForgotPasswd.Hide();
            panelLogin.Show();
        }

        /// <summary>
        /// Sends the typed email to the recovery worker: an OK status shows the sent-to-email
        /// notice, any other status the user-not-found error, and in both cases the login panel
        /// returns; an exception leaves the recovery panel open and shows the no-internet message.
        /// </summary>
        private void panelForgotPasswd_buttonGetNewPassword_Click(object sender, EventArgs e)
        {
            string info  = T.getText("STR_PASSWORD_SENT_TO_EMAIL");
            string error = T.getText("STR_PASSWORD_RESET");

            
            // Passed through WaitWindow and read back as e.Arguments[0] by ForgotPasswordWorker.
            object[] args = { panelForgotPasswd_textBoxEmail.Text };
            try
            {
                using (CenterWinDialog cwd = new CenterWinDialog(this))
                {
                    HttpStatusCode status = (HttpStatusCode)WaitWindow.Show(ForgotPasswordWorker, T.getText("STR_CONNECTING"), true, args);
                    if (HttpStatusCode.OK == status)
                    {
                        FFMessageBox.Show(this, info, error, MessageBoxButtons.OK, MessageBoxIcon.Question);
                    }
                    else
                    {
                        FFMessageBox.Show(this,
                            T.getText("STR_USER_NOT_FOUND"),
                            error,
                            MessageBoxButtons.OK, MessageBoxIcon.Error);

                    }
                }


                panelForgotPasswd.Visible = false;
                panelLogin.Visible        = true;
            }
            catch (Exception ex)
            {
                manageHttpException(ex);
            }
        }

        /// <summary>
        /// Blocks on RecoverPassword with GetAwaiter().GetResult(), so the wait window stays up
        /// until the server answers; the HttpStatusCode becomes the value cast in the click
        /// handler.
        /// </summary>
        private void ForgotPasswordWorker(Object sender, WaitWindowEventArgs e)
        {
            string email  = (string)((List<object>)e.Arguments)[0];
            e.Result = (BelbedexCloudAuth.RecoverPassword(email).GetAwaiter().GetResult());
        }

        /// <summary>
        /// Produces the integer outcome read by btnLogin_Click and, on success, stores the profile
        /// in mUser and hands it to BelbedexCloudShare.
        /// </summary>
        private void LoginUserWorker(Object sender, WaitWindowEventArgs e)
        {
            string login = (string)((List<object>)e.Arguments)[0];
            string passw = (string)((List<object>)e.Arguments)[1];
            bool installerOperation = (bool)((List<object>)e.Arguments)[2];

            // A default only; each branch below overwrites it with its own code.
            e.Result = BelbedexCloudAuth.LOGIN_OK;
            // Empty login or password skips the server entirely and returns
            // LOGIN_ERROR_GENERAL_HTTP_ERROR.
            if ((string.Empty != login) && (string.Empty != passw))
            {
                try
                {
                    HttpStatusCode res = BelbedexCloudAuth.UserLogin(login, passw).GetAwaiter().GetResult();

                    if (HttpStatusCode.OK == res)
                    {
                        mUser = BelbedexCloudAuth.GetUserProfile().GetAwaiter().GetResult();

                        // A login that succeeds but returns no profile yields -1, which
                        // btnLogin_Click reports through its default branch.
                        e.Result = ((mUser != null) ? BelbedexCloudAuth.LOGIN_OK : -1);

                        if (mUser != null && installerOperation)
                        {
                            // user needs to be an installer to use the software

                            res = BelbedexCloudAuth.IsInstaller(mUser).GetAwaiter().GetResult();
                            // A non-OK answer to the installer check returns
                            // UWR_ACCESS_DENIED_TO_INSTALLER_OFFICE_USERS, which btnLogin_Click
                            // still treats as OK.
                            if (HttpStatusCode.OK != res)
                            {
                                e.Result = BelbedexCloudAuth.UWR_ACCESS_DENIED_TO_INSTALLER_OFFICE_USERS;
                            }
                            else
                            {
                                // let's check if the private profile is validated
                                JSONHttpResponse response = BelbedexCloudLicense.RequestVerifiedStatus("0").GetAwaiter().GetResult(); // 0 means user


                                if (response.StatusCode == HttpStatusCode.OK)
                                {
                                    // if there is some problem for the server response... leave the defualt one
                                    // this means that the client is allowed to compile their profile though
                                    mUser.prof_category_validated = "1"; // means that this is an office user
                                }

                                // Whatever the verified-status reply, the result is LOGIN_OK; only
                                // the validated flag depends on that reply.
                                e.Result = BelbedexCloudAuth.LOGIN_OK;
                            }
                        }

                        // The first successful login creates the shared instance with this
                        // profile; later logins only replace its user.
                        if (BelbedexCloudShare.getInstance() == null)
                        {
                            BelbedexCloudShare.Create(mUser, "", "");
                        }
                        else
                        {
                            BelbedexCloudShare.getInstance().setUser(mUser);
                        }
                    }
                    else
                    {
                        // A rejected login asks the server for the reason code and then sleeps
                        // 5000 ms, so each failed attempt keeps the wait window up for at least
                        // five seconds.
                        e.Result = BelbedexCloudAuth.CheckReasonOfLoginFailure(login, passw).GetAwaiter().GetResult();
                        System.Threading.Thread.Sleep(5000);
                    }
                }
                catch
                {
                    // possbile internet / maintenance issue
                    e.Result = BelbedexCloudAuth.LOGIN_ERROR_CONNECTING_TO_SERVER;
                }
            }
            else
            {
                e.Result = BelbedexCloudAuth.LOGIN_ERROR_GENERAL_HTTP_ERROR;
            }
        }

        /// <summary>
        /// Profile of the signed-in user: null before login and after a cancelled installer profile
        /// edit, and replaced by the edited profile when the installer loop ran.
        /// </summary>
        public JSONAdministrator getUserData()
        {
            return mUser;
        }

        #region event handlers

        /// <summary>
        /// Enter in the password box starts the login click only after 5000 ms on the SharedGlobal
        /// clock, matching the delay on btnLogin; the handler is called directly, so this path does
        /// not depend on the button's Enabled state.
        /// </summary>
        private void loginPanel_textBoxPassword_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == '\r' && SharedGlobal.MillisecondsElapsed() > 5000)
            {
                btnLogin_Click(null, null);
            }
        }
        #endregion

        /// <summary>
        /// Ignores the exception object and shows the same no-internet message for every failure.
        /// </summary>
        private void manageHttpException(Exception ex)
        {
            FFMessageBox.Show(this,
                       T.getText("STR_NO_INTERNET_TEXT"),
                       T.getText("STR_USER_LOGIN"),
                       MessageBoxButtons.OK,
                       MessageBoxIcon.Error);
        }

        /// <summary>
        /// Check if the username or password is empty
        /// </summary>
        /// <param name="sender"></param>
        private void btnLogin_TextChanged(object sender, EventArgs e)
        {
            // Both text boxes share this handler: login is enabled only when both hold text and
            // 5000 ms have passed on the SharedGlobal clock, so filling both fields at 3000 ms
            // leaves it disabled here.
            if (loginPanel_textBoxLogin.Text == System.String.Empty || loginPanel_textBoxPassword.Text == System.String.Empty)
            {
                btnLogin.Enabled = false;
            }
            else
            {
                btnLogin.Enabled = SharedGlobal.MillisecondsElapsed() > 5000;
            }
        }

        /// <summary>
        /// Check if the email is valid
        /// </summary>
        /// <param name="sender"></param>
        private void panelForgotPasswd_textBoxEmail_TextChanged(object sender, EventArgs e)
        {
            // The recovery button follows SharedGlobal.isValideMail on every text change, starting
            // from the disabled state set in the designer.
            panelForgotPasswd_buttonGetNewPassword.Enabled  = SharedGlobal.isValideMail(panelForgotPasswd_textBoxEmail.Text);
        }


        /// <summary>
        /// Applies the picked language, then rebinds the list so its display names are produced
        /// again, selects the current culture and re-translates the captions.
        /// </summary>
        private void cbLanguage_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (mStartup == false)
            {
                if (cbLanguage.SelectedItem != null)
                {
                    SharedGlobal.setLanguage(((languageInfo)cbLanguage.SelectedItem).cultureInfo);
                }

                // Raised while rebinding: setting DataSource to null and back and changing
                // SelectedIndex fire this handler again, and those nested calls must do nothing.
                mStartup = true;

                languageInfo currentLanguage = SharedGlobal.getApplicationLanguage();

                cbLanguage.DataSource = null;
                cbLanguage.DisplayMember = "DisplayName";
                cbLanguage.DataSource = SharedGlobal.GetLanguages();
                cbLanguage.Refresh();

                for (Int32 index = 0; index < cbLanguage.Items.Count; index++)
                {
                    if (((languageInfo)cbLanguage.Items[index]).cultureInfo.ToString().Equals(currentLanguage.cultureInfo.ToString()))
                    {
                        cbLanguage.SelectedIndex = index;
                        break;
                    }
                }

                mStartup = false;

                applyLocalization();
            }
        }

        /// <summary>
        /// Persists the checkbox state; unchecking also blanks the stored userName and password
        /// values at once, before any login happens.
        /// </summary>
        private void cbRememberMe_CheckedChanged(object sender, EventArgs e)
        {
            if (cbRememberMe.Checked == false)
            {
                SharedGlobal.SettingsManager.SetAppSetting("userName",  "");
                SharedGlobal.SettingsManager.SetAppSetting("password", "");
            }

            SharedGlobal.SettingsManager.SetAppSetting("rememberMe", cbRememberMe.Checked);

        }

        #region GPDR - Handlers
        /// <summary>
        /// show GPDR Form
        /// </summary>
        /// <param name="ListOfStm">List of stms to ask for confirmation</param>
        /// <returns>false if trigger a retry, true otherwise</returns>
        private Boolean showGPDRForm(List<Dictionary<string, string>> ListOfStm)
        {
            // Each round of the loop shows FormGpdr and reads back the per-statement choices;
            // returning true ends the caller's retry loop, returning false makes the caller call
            // this method again.
            Boolean retval = false;

            using (CenterWinDialog cwd = new CenterWinDialog(this))
            {
                //show GPDR windows
                DialogResult dr = DialogResult.OK;
                while (true)
                {
                    using (FormGpdr f = new FormGpdr(ListOfStm, mUser.language, false))
                    {
                        dr = f.ShowDialog(this); //showDialog disables the current window

                        List<StmApplied> ListOfApplied = f.StmAppliedList;
                        f.Dispose();

                        // OK and Cancel both lead to evaluation: Cancel, or any mandatory
                        // statement left at "-1", asks whether to give up; answering OK there sets
                        // mGDPRFailed and returns true, while reviewing again falls through and
                        // shows the form once more.
                        if (DialogResult.OK == dr || DialogResult.Cancel == dr)
                        {

                            object[] args = { new JSONGPDR_Update() { origin = BelbedexHttpClient.getBelbedexHttpClientOrigin(), stm_list = ListOfApplied } };

                            //check for if some mandatory field was not approved
                            int cont = 0;
                            // Counts mandatory statements whose is_applyed is "-1"; two declined
                            // mandatory items give cont = 2, which blocks the update and leads to
                            // the give-up prompt.
                            for (int i = 0; i < ListOfApplied.Count; i++)
                            {
                                StmApplied applied = ListOfApplied[i];
                                if (applied.is_applyed == "-1" && applied.Mandatory == "1")
                                {
                                    cont++;
                                }
                            }

                            //check gpdr update
                            if (cont != 0 || System.Windows.Forms.DialogResult.Cancel == dr)
                            {
                                string[] buttons1 = new string[]
                                {
                                    T.getText("STR_OK"),
                                    T.getText("STR_GDPR_REVIEW_AGAIN")
                                };

                                if (FFMessageBox.Show(this,
                                                      T.getText("STR_GPRD_CANNOT_CONTINUE"),
                                                      T.getText("STR_ERROR"),
                                                      MessageBoxButtons.OKCancel,
                                                      MessageBoxIcon.Warning,
                                                      buttons1) == System.Windows.Forms.DialogResult.OK)
                                {
                                    mGDPRFailed = true;
                                    retval = true;
                                    //must exit
                                    return retval;
                                }
                            }
                            else
                            {

                                try
                                {
                                    // Sends the choices through updateGpdrStatusWorker; a non-OK
                                    // status shows an API error and returns false so the caller
                                    // reopens this dialog, while an OK status clears mGDPRFailed
                                    // and returns true.
                                    JSONHttpResponse response = (JSONHttpResponse)WaitWindow.Show(updateGpdrStatusWorker, T.getText("STR_CONNECTING"), true, args);

                                    if (HttpStatusCode.OK != response.StatusCode)
                                    {
                                        FFMessageBox.Show(this,
                                           T.getText("STR_ERROR_API_CLOUD"),
                                           T.getText("STR_ERROR"),
                                           MessageBoxButtons.OK,
                                           MessageBoxIcon.Error);

                                        retval = false;
                                        return retval;
                                    }
                                    else
                                    {
                                        //close program if some gpdr has denied
                                        if (cont > 0)
                                        {
                                            Environment.Exit(0);
                                        }
                                        else
                                        {
                                            mGDPRFailed = false;
                                            retval = true;
                                            return retval;
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // After an exception the message is shown and the loop opens
                                    // the consent form again.
                                    manageHttpException(ex);
                                }
                            }
                        }

                        if (DialogResult.Abort == dr) // FormGpdr dialog result is set to Abort if user has clicked on "Change language and restart" link
                        {
                            string[] buttons1 = new string[]
                            {
                                T.getText("STR_OK"),
                                T.getText("STR_GDPR_REVIEW_AGAIN")
                            };

                            if (FFMessageBox.Show(this,
                                                  T.getText("STR_GPRD_CANNOT_CONTINUE"),
                                                  T.getText("STR_ERROR"),
                                                  MessageBoxButtons.OKCancel,
                                                  MessageBoxIcon.Warning,
                                                  buttons1) == System.Windows.Forms.DialogResult.OK)
                            {
                                mGDPRFailed = true;
                                retval = true;
                                return retval;
                            }
                            else
                            {
                                retval = false;
                                return retval;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Blocks on UpdateGpdrStatus for the request passed as the single argument; the
        /// JSONHttpResponse becomes the WaitWindow.Show value cast in showGPDRForm.
        /// </summary>
        public void updateGpdrStatusWorker(Object sender, WaitWindowEventArgs e)
        {
            JSONGPDR_Update request = (JSONGPDR_Update)((List<object>)e.Arguments)[0];
            e.Result = BelbedexCloudGpdr.UpdateGpdrStatus(request).GetAwaiter().GetResult();
        }
        #endregion

        /// <summary>
        /// Counts only clicks made while both Ctrl and Alt are held, and only when allowCheatCode
        /// was set; the third such click resets the count, plays the asterisk sound and raises
        /// CheatModeActivated, and plain clicks in between leave the count unchanged.
        /// </summary>
        private void pictureBox3_Click(object sender, EventArgs e)
        {
            if (mCheatCodeAllowed)
            {
                if ((ModifierKeys & Keys.Control) != 0 && (ModifierKeys & Keys.Alt) != 0) mClicks++;

                if(mClicks == 3)
                {
                    mClicks = 0;

                    System.Media.SystemSounds.Asterisk.Play();
                    OnCheatModeActivated();
                }
            }
        }

        private void lblTitle_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Toggles between the two clouds: the icon, the active region in BelbedexHttpClient, the
        /// stored cloudRegion setting, the field and the tooltip text switch together; any value
        /// other than WORLD_EUROPE_CLOUD switches to Europe.
        /// </summary>
        private void pbCloudSource_Click(object sender, EventArgs e)
        {
            if (BelbedexHttpClient.WORLD_EUROPE_CLOUD == mCloudRegion)
            {
                pbCloudSource.BackgroundImage = Resources.china;
                BelbedexHttpClient.setCloudRegion(BelbedexHttpClient.WORLD_CHINESE_CLOUD);

                SharedGlobal.SettingsManager.SetAppSetting<int>("cloudRegion", BelbedexHttpClient.WORLD_CHINESE_CLOUD);
                mCloudRegion = BelbedexHttpClient.WORLD_CHINESE_CLOUD;
                mStrCloudRegionInfo = T.getText("STR_TOOLTIP_USING_CHINESE_CLOUD");
            }
            else
            {
                pbCloudSource.BackgroundImage = Resources.eu;

                BelbedexHttpClient.setCloudRegion(BelbedexHttpClient.WORLD_EUROPE_CLOUD);

                SharedGlobal.SettingsManager.SetAppSetting<int>("cloudRegion", BelbedexHttpClient.WORLD_EUROPE_CLOUD);
                mCloudRegion = BelbedexHttpClient.WORLD_EUROPE_CLOUD;
                mStrCloudRegionInfo = T.getText("STR_TOOLTIP_USING_INTL_CLOUD");
            }
        }

        /// <summary>
        /// On each hover a ToolTip bound to pbCloudSource shows the region text set in Load or by
        /// the last toggle.
        /// </summary>
        private void pbCloudSource_MouseHover(object sender, EventArgs e)
        {
            mTT = new ToolTip();
            mTT.SetToolTip(pbCloudSource, mStrCloudRegionInfo);
        }
    }
}
