/*
 * Collects e-mail, password twice, name and surname, sends a cloud registration request and stores
 * the credentials on success. InitializeComponent builds the rows through addRow, filling mLabels
 * in the same order as the keys array in Load. fields_TextChanged runs on every edit and gates the
 * Register button. The Register click builds a JSONAdministrator and runs RegisterWorker inside a
 * wait window. It then reports the outcome, closing with OK only when the request succeeds.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using FendaTia.BelbedexHttp;
using FendaTia.JSONElements;
using USharpShared;
using ZalneTro;

namespace FendaTia
{
    /// <summary>
    /// Creates a cloud account (the e-mail is the user name). On success the credentials are stored
    /// in the settings, so the login form can fill them in, and the result is OK; the account
    /// still has to be activated through the link the cloud mails.
    /// </summary>
    public class FormRegister : LocalizableForm
    {
        private Label lblTitle;
        private TableLayoutPanel panelFields;
        private StyledTextBox1 txtEmail;
        private StyledTextBox1 txtPassword;
        private StyledTextBox1 txtPassword2;
        private StyledTextBox1 txtName;
        private StyledTextBox1 txtSurname;
        private StyledButton1 btnRegister;
        private StyledButton1 btnCancel;
        /// <summary>
        /// Filled by addRow in row order; index i receives keys[i] in Load, so both orders must
        /// match.
        /// </summary>
        private List<Label> mLabels = new List<Label>();

        public FormRegister(bool showIconOnTitleBar = true, Icon customIcon = null, string title = null) : base(showIconOnTitleBar, customIcon, true, title)
        {
            InitializeComponent();
            // Cancel stays the result unless a registration succeeds.
            DialogResult = DialogResult.Cancel;
        }

        private void FormRegister_Load(object sender, EventArgs e)
        {
            // A title given through the constructor wins over the localized default; either is
            // upper-cased.
            lblTitle.Text = (mTitle ?? T.getText("STR_CREATE_ACCOUNT")).ToUpper();
            string[] keys = { "STR_EMAIL", "STR_PASSWORD", "STR_REPEAT_PASSWORD", "STR_NAME", "STR_SURNAME" };
            for (int i = 0; i < keys.Length; i++)
            {
                mLabels[i].Text = T.getText(keys[i]);
            }
            btnRegister.Text = T.getText("STR_CREATE_ACCOUNT").ToUpper();
            btnCancel.Text = T.getText("STR_CANCEL").ToUpper();
            // One call with null arguments sets the initial state, so Register starts disabled
            // while the fields are empty.
            fields_TextChanged(null, null);
            HideTitlebarIcon(this, true);
        }

        private void fields_TextChanged(object sender, EventArgs e)
        {
            // Needs a valid mail, a non-empty password equal to its repeat and non-blank name and
            // surname. Only name and surname are trimmed: "abc" and "abc " count as different
            // passwords.
            btnRegister.Enabled = SharedGlobal.isValideMail(txtEmail.Text) &&
                                  txtPassword.Text != string.Empty && txtPassword.Text == txtPassword2.Text &&
                                  txtName.Text.Trim() != string.Empty && txtSurname.Text.Trim() != string.Empty;
        }

        private void btnRegister_Click(object sender, EventArgs e)
        {
            // The e-mail doubles as user name; name and surname are sent trimmed, as they were
            // validated.
            JSONAdministrator admin = new JSONAdministrator()
            {
                username = txtEmail.Text,
                email = txtEmail.Text,
                userpass = txtPassword.Text,
                name = txtName.Text.Trim(),
                surname = txtSurname.Text.Trim(),
                language = SharedGlobal.getApplicationLanguage().cultureInfo.Name,
                country = System.Globalization.RegionInfo.CurrentRegion.TwoLetterISORegionName,
                prof_category = BelbedexCloudAuth.GetUserType() == BelbedexCloudAuth.USER_TYPE_INSTALLER ? "installer" : "private",
                origin = BelbedexHttpClient.getBelbedexHttpClientOrigin(),
                src_app = BelbedexHttpClient.getBelbedexHttpClientOrigin()
            };

            try
            {
                JSONHttpResponse response;
                using (new CenterWinDialog(this))
                {
                    // admin is the wait window's only argument and reaches RegisterWorker as
                    // e.Arguments[0]; the worker's result is cast back to the response.
                    response = (JSONHttpResponse)WaitWindow.Show(RegisterWorker, T.getText("STR_CONNECTING"), true, admin);
                }

                if (response.isSuccess())
                {
                    // User name, password and rememberMe are written so the login form can fill
                    // them in.
                    SharedGlobal.SettingsManager.SetEncryptedAppSetting("userName", admin.username);
                    SharedGlobal.SettingsManager.SetEncryptedAppSetting("password", admin.userpass);
                    SharedGlobal.SettingsManager.SetAppSetting("rememberMe", true);

                    FFMessageBox.Show(this, T.getText("STR_REGISTRATION_DONE", new string[] { admin.email }), T.getText("STR_OPERATION_COMPLETED"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                    DialogResult = DialogResult.OK;
                    Close();
                }
                else
                {
                    // A failed response keeps the form open, so the user can edit the fields and
                    // retry.
                    FFMessageBox.Show(this, T.getText("STR_REGISTRATION_FAILED"), T.getText("STR_ERROR"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            catch (Exception ex)
            {
                // Any exception during the request or its handling shows the no-internet message
                // and keeps the form open.
                FFMessageBox.Show(this, T.getText("STR_NO_INTERNET_TEXT"), T.getText("STR_ERROR"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void RegisterWorker(object sender, WaitWindowEventArgs e)
        {
            // Blocks the wait window's worker until the registration call completes.
            e.Result = BelbedexCloudAuth.RegisterAdmin((JSONAdministrator)e.Arguments[0]).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Adds a label then a text box to the two-column table, so each row has the label on the
        /// left and the box on the right; every box re-checks the Register button on each edit.
        /// </summary>
        private StyledTextBox1 addRow(bool isPwd)
        {
            Label label = new Label() { AutoSize = true, Anchor = AnchorStyles.Left, Font = new Font("Dosis", 12F) };
            StyledTextBox1 text = new StyledTextBox1() { Width = 300, Font = new Font("Dosis", 12F) };
            if (isPwd)
            {
                text.PasswordChar = '*';
            }
            text.TextChanged += new EventHandler(this.fields_TextChanged);
            mLabels.Add(label);
            panelFields.Controls.Add(label);
            panelFields.Controls.Add(text);
            return text;
        }

        private void InitializeComponent()
        {
            this.lblTitle = new Label();
            this.panelFields = new TableLayoutPanel();
            this.btnRegister = new StyledButton1();
            this.btnCancel = new StyledButton1();
            this.SuspendLayout();
            // lblTitle
            this.lblTitle.Font = new Font("Dosis", 15.75F, FontStyle.Bold);
            this.lblTitle.Location = new Point(12, 9);
            this.lblTitle.Size = new Size(500, 40);
            this.lblTitle.TextAlign = ContentAlignment.MiddleCenter;
            // panelFields
            this.panelFields.ColumnCount = 2;
            this.panelFields.Location = new Point(12, 60);
            this.panelFields.Size = new Size(500, 220);
            this.txtEmail = addRow(false);
            this.txtPassword = addRow(true);
            this.txtPassword2 = addRow(true);
            this.txtName = addRow(false);
            this.txtSurname = addRow(false);
            // btnRegister
            this.btnRegister.Location = new Point(12, 300);
            this.btnRegister.Size = new Size(245, 55);
            this.btnRegister.Click += new EventHandler(this.btnRegister_Click);
            // btnCancel
            this.btnCancel.Location = new Point(267, 300);
            this.btnCancel.Size = new Size(245, 55);
            this.btnCancel.DialogResult = DialogResult.Cancel;
            // FormRegister
            this.CancelButton = this.btnCancel;
            this.BackColor = SystemColors.ControlLightLight;
            this.ClientSize = new Size(524, 370);
            this.Controls.Add(this.lblTitle);
            this.Controls.Add(this.panelFields);
            this.Controls.Add(this.btnRegister);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormRegister";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Load += new EventHandler(this.FormRegister_Load);
            this.ResumeLayout(false);
        }
    }
}
