/*
 * Shows the user's email, eleven text fields and three consent check boxes, loaded by reflection
 * from a JSONAdministrator through the property names in FIELDS. Save makes a copy of the profile
 * through a JSON round trip and writes the trimmed texts and "1"/"0" flags into it. It then sends
 * the copy from a WaitWindow worker, and the copy replaces mUser only on success. Password change
 * and account deletion call the cloud the same way, each through its own worker.
 * InitializeComponent fills mFields and mLabels in FIELDS order, and Load depends on that order
 * when it pairs them by index.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Net;
using System.Windows.Forms;
using FendaTia.BelbedexHttp;
using FendaTia.JSONElements;
using Newtonsoft.Json;
using USharpShared;
using ZalneTro;

namespace FendaTia
{
    /// <summary>
    /// Edits the cloud profile of the logged-in user. Save sends the edited copy and, once the cloud
    /// took it, getUserData returns it (OK); otherwise getUserData returns the profile as it came.
    /// Also changes the password and deletes the account (result Abort). With installerProfile the
    /// profile is saved as an installer's.
    /// </summary>
    public class FormUserProfile : LocalizableForm
    {
        private JSONAdministrator mUser;
        private bool mInstallerProfile;
        /// <summary>
        /// Keyed by the names in FIELDS and filled once in InitializeComponent.
        /// </summary>
        private Dictionary<string, StyledTextBox1> mFields = new Dictionary<string, StyledTextBox1>();
        /// <summary>
        /// Kept in the same order as FIELDS, so mLabels[i] is the caption of field FIELDS[i].
        /// </summary>
        private List<Label> mLabels = new List<Label>();

        /// <summary>
        /// Each name must be a string property of JSONAdministrator. For an unknown name
        /// GetProperty returns null, and the reflection calls in Load and Save would then throw.
        /// </summary>
        private static readonly string[] FIELDS = { "name", "surname", "business_name", "fiscalCode", "phoneNumber", "cellphone", "address", "city", "province", "zip_code", "country" };
        /// <summary>
        /// Runs parallel to FIELDS: entry i is the text key for field i, so both arrays must keep
        /// the same length and order.
        /// </summary>
        private static readonly string[] FIELD_KEYS = { "STR_NAME", "STR_SURNAME", "STR_BUSINESS_NAME", "STR_FISCAL_CODE", "STR_PHONE_NUMBER", "STR_CELLPHONE", "STR_ADDRESS", "STR_CITY", "STR_PROVINCE", "STR_ZIP_CODE", "STR_COUNTRY" };

        private Label lblTitle;
        private Label lblEmail;
        private TableLayoutPanel panelFields;
        private CheckBox cbAuthEmail;
        private CheckBox cbAuthSms;
        private CheckBox cbAuthPers;
        private StyledButton1 btnSave;
        private StyledButton1 btnCancel;
        private StyledButton1 btnChangePassword;
        private StyledButton1 btnDeleteAccount;

        public FormUserProfile(JSONAdministrator user, bool showIconOnTitleBar = true, Icon customIcon = null, bool installerProfile = false) : base(showIconOnTitleBar, customIcon, true, null)
        {
            mUser = user;
            mInstallerProfile = installerProfile;
            InitializeComponent();
            // Stays Cancel unless Save succeeds (OK) or the account is deleted (Abort).
            DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// Returns the edited copy only after a successful save; until then it returns the object
        /// passed to the constructor.
        /// </summary>
        public JSONAdministrator getUserData()
        {
            return mUser;
        }

        private void FormUserProfile_Load(object sender, EventArgs e)
        {
            lblTitle.Text = T.getText("STR_USER_PROFILE").ToUpper();
            lblEmail.Text = mUser.email;
            for (int i = 0; i < FIELDS.Length; i++)
            {
                mLabels[i].Text = T.getText(FIELD_KEYS[i]);
                // A null property shows as an empty box. The cast assumes the property is a
                // string.
                mFields[FIELDS[i]].Text = (string)typeof(JSONAdministrator).GetProperty(FIELDS[i]).GetValue(mUser) ?? "";
            }
            cbAuthEmail.Text = T.getText("STR_AUTH_EMAIL");
            cbAuthSms.Text = T.getText("STR_AUTH_SMS");
            cbAuthPers.Text = T.getText("STR_AUTH_PERS");
            // Only the exact string "1" checks a box; null, "0" or any other value leaves it
            // clear.
            cbAuthEmail.Checked = mUser.auth_email == "1";
            cbAuthSms.Checked = mUser.auth_sms == "1";
            cbAuthPers.Checked = mUser.auth_pers == "1";
            btnSave.Text = T.getText("STR_SAVE").ToUpper();
            btnCancel.Text = T.getText("STR_CANCEL").ToUpper();
            btnChangePassword.Text = T.getText("STR_CHANGE_PASSWORD").ToUpper();
            btnDeleteAccount.Text = T.getText("STR_DELETE_ACCOUNT").ToUpper();
            HideTitlebarIcon(this, true);
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            // The edits go to a copy, so a refused save leaves the caller's profile untouched.
            JSONAdministrator edited = JsonConvert.DeserializeObject<JSONAdministrator>(JsonConvert.SerializeObject(mUser));
            // Every field is written, even an unchanged one, so an empty box becomes "" in the
            // copy rather than null.
            foreach (string field in FIELDS)
            {
                typeof(JSONAdministrator).GetProperty(field).SetValue(edited, mFields[field].Text.Trim());
            }
            edited.auth_email = cbAuthEmail.Checked ? "1" : "0";
            edited.auth_sms = cbAuthSms.Checked ? "1" : "0";
            edited.auth_pers = cbAuthPers.Checked ? "1" : "0";
            // Without the installer flag, prof_category keeps the value the copy took over from
            // mUser.
            if (mInstallerProfile)
            {
                edited.prof_category = "installer";
            }

            try
            {
                JSONHttpResponse response;
                using (new CenterWinDialog(this))
                {
                    response = (JSONHttpResponse)WaitWindow.Show(UpdateProfileWorker, T.getText("STR_CONNECTING"), true, edited);
                }
                if (response.isSuccess())
                {
                    // The copy is adopted only after the cloud accepted it, so getUserData then
                    // returns the saved version.
                    mUser = edited;
                    DialogResult = DialogResult.OK;
                    Close();
                }
                else
                {
                    // The form stays open with the edits still in the boxes, so Save can be tried
                    // again.
                    FFMessageBox.Show(this, T.getText("STR_ERROR_API_CLOUD"), T.getText("STR_ERROR"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            catch (Exception ex)
            {
                FFMessageBox.Show(this, T.getText("STR_NO_INTERNET_TEXT"), T.getText("STR_ERROR"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void UpdateProfileWorker(object sender, WaitWindowEventArgs e)
        {
            e.Result = BelbedexCloudAuth.UpdateUserProfile((JSONAdministrator)e.Arguments[0]).GetAwaiter().GetResult();
        }

        private string askPassword(string key)
        {
            using (frmStyledInputBox box = new frmStyledInputBox(T.getText("STR_CHANGE_PASSWORD"), T.getText(key), "", true))
            {
                // null means the user cancelled the box; an empty string means OK was pressed with
                // nothing typed.
                return box.ShowDialog(this) == DialogResult.OK ? box.getText() : null;
            }
        }

        private void btnChangePassword_Click(object sender, EventArgs e)
        {
            string oldPwd = askPassword("STR_OLD_PASSWORD");
            // Cancelling the first prompt skips the second one.
            string newPwd = oldPwd == null ? null : askPassword("STR_NEW_PASSWORD");
            // A cancel on either prompt, or an empty new password, stops here before any cloud
            // call.
            if (string.IsNullOrEmpty(newPwd))
            {
                return;
            }
            // A cancelled confirmation returns null, which never equals the non-empty new
            // password, so it is reported as a mismatch.
            if (askPassword("STR_REPEAT_PASSWORD") != newPwd)
            {
                FFMessageBox.Show(this, T.getText("STR_PASSWORDS_DO_NOT_MATCH"), T.getText("STR_ERROR"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            try
            {
                HttpStatusCode status;
                using (new CenterWinDialog(this))
                {
                    // Old and new passwords go as arguments 0 and 1, the order in which
                    // ChangePasswordWorker reads them.
                    status = (HttpStatusCode)WaitWindow.Show(ChangePasswordWorker, T.getText("STR_CONNECTING"), true, oldPwd, newPwd);
                }
                // Only status 200 counts as success; any other code shows the failure message. The
                // form stays open in both cases.
                if (status == HttpStatusCode.OK)
                {
                    FFMessageBox.Show(this, T.getText("STR_PASSWORD_CHANGED"), T.getText("STR_OPERATION_COMPLETED"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                else
                {
                    FFMessageBox.Show(this, T.getText("STR_PASSWORD_NOT_CHANGED"), T.getText("STR_ERROR"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            catch (Exception ex)
            {
                FFMessageBox.Show(this, T.getText("STR_NO_INTERNET_TEXT"), T.getText("STR_ERROR"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void ChangePasswordWorker(object sender, WaitWindowEventArgs e)
        {
            e.Result = BelbedexCloudAuth.ChangeUserPassword((string)e.Arguments[0], (string)e.Arguments[1]).GetAwaiter().GetResult();
        }

        private void btnDeleteAccount_Click(object sender, EventArgs e)
        {
            // Any answer but Yes, including closing the box, leaves the account alone.
            if (FFMessageBox.Show(this, T.getText("STR_DELETE_ACCOUNT_CONFIRM"), T.getText("STR_WARNING"), MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
            {
                return;
            }

            try
            {
                bool deleted;
                using (new CenterWinDialog(this))
                {
                    deleted = (bool)WaitWindow.Show(DeleteAccountWorker, T.getText("STR_CONNECTING"), true);
                }
                if (deleted)
                {
                    // Abort tells the caller that the account is gone, which is distinct from OK
                    // after a save.
                    DialogResult = DialogResult.Abort;
                    Close();
                }
                else
                {
                    FFMessageBox.Show(this, T.getText("STR_ERROR_API_CLOUD"), T.getText("STR_ERROR"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            catch (Exception ex)
            {
                FFMessageBox.Show(this, T.getText("STR_NO_INTERNET_TEXT"), T.getText("STR_ERROR"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void DeleteAccountWorker(object sender, WaitWindowEventArgs e)
        {
            // The result must be a bool, because btnDeleteAccount_Click unboxes it with a direct
            // cast.
            e.Result = BelbedexCloudAuth.DeleteUserAccount().GetAwaiter().GetResult();
        }

        private void InitializeComponent()
        {
            this.lblTitle = new Label();
            this.lblEmail = new Label();
            this.panelFields = new TableLayoutPanel();
            this.cbAuthEmail = new CheckBox();
            this.cbAuthSms = new CheckBox();
            this.cbAuthPers = new CheckBox();
            this.btnSave = new StyledButton1();
            this.btnCancel = new StyledButton1();
            this.btnChangePassword = new StyledButton1();
            this.btnDeleteAccount = new StyledButton1();
            this.SuspendLayout();
            // lblTitle
            this.lblTitle.Font = new Font("Dosis", 15.75F, FontStyle.Bold);
            this.lblTitle.Location = new Point(12, 9);
            this.lblTitle.Size = new Size(500, 36);
            this.lblTitle.TextAlign = ContentAlignment.MiddleCenter;
            // lblEmail
            this.lblEmail.Font = new Font("Dosis", 12F, FontStyle.Bold);
            this.lblEmail.Location = new Point(12, 48);
            this.lblEmail.Size = new Size(500, 24);
            this.lblEmail.TextAlign = ContentAlignment.MiddleCenter;
            // panelFields
            this.panelFields.ColumnCount = 2;
            this.panelFields.Location = new Point(12, 78);
            this.panelFields.Size = new Size(500, 400);
            foreach (string field in FIELDS)
            {
                Label label = new Label() { AutoSize = true, Anchor = AnchorStyles.Left, Font = new Font("Dosis", 11F) };
                StyledTextBox1 text = new StyledTextBox1() { Width = 300, Font = new Font("Dosis", 11F) };
                mLabels.Add(label);
                mFields[field] = text;
                this.panelFields.Controls.Add(label);
                this.panelFields.Controls.Add(text);
            }
            // auth check boxes
            this.cbAuthEmail.Location = new Point(12, 485);
            this.cbAuthEmail.Size = new Size(160, 24);
            this.cbAuthSms.Location = new Point(182, 485);
            this.cbAuthSms.Size = new Size(160, 24);
            this.cbAuthPers.Location = new Point(352, 485);
            this.cbAuthPers.Size = new Size(160, 24);
            // buttons
            this.btnChangePassword.Location = new Point(12, 520);
            this.btnChangePassword.Size = new Size(245, 45);
            this.btnChangePassword.Click += new EventHandler(this.btnChangePassword_Click);
            this.btnDeleteAccount.Location = new Point(267, 520);
            this.btnDeleteAccount.Size = new Size(245, 45);
            this.btnDeleteAccount.Click += new EventHandler(this.btnDeleteAccount_Click);
            this.btnSave.Location = new Point(12, 575);
            this.btnSave.Size = new Size(245, 55);
            this.btnSave.Click += new EventHandler(this.btnSave_Click);
            this.btnCancel.Location = new Point(267, 575);
            this.btnCancel.Size = new Size(245, 55);
            this.btnCancel.DialogResult = DialogResult.Cancel;
            // FormUserProfile
            this.CancelButton = this.btnCancel;
            this.BackColor = SystemColors.ControlLightLight;
            this.ClientSize = new Size(524, 645);
            this.Controls.AddRange(new Control[] { this.lblTitle, this.lblEmail, this.panelFields, this.cbAuthEmail, this.cbAuthSms, this.cbAuthPers,
                                                   this.btnChangePassword, this.btnDeleteAccount, this.btnSave, this.btnCancel });
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormUserProfile";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Load += new EventHandler(this.FormUserProfile_Load);
            this.ResumeLayout(false);
        }
    }
}
