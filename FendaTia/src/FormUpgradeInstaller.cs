/*
 * Loads the list of technical contacts from the cloud when the dialog opens and fills the
 * drop-down with them. When the user clicks the request button, it sends the verified-status
 * request for the chosen contact's ct_id. Both cloud calls run as WaitWindow workers that block on
 * the async call and pass the response back through e.Result. The request button is enabled only
 * while a contact is selected. The dialog result stays Cancel unless the cloud accepts the
 * request, which sets OK and closes the form.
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
    /// Asks the cloud for the verified-installer status: the installer picks one of the technical
    /// contacts (distributors) the cloud lists, and the request goes to that contact.
    /// </summary>
    public class FormUpgradeInstaller : LocalizableForm
    {
        private Label lblTitle;
        private Label lblIntro;
        private ComboBox cbContacts;
        private StyledButton1 btnRequest;
        private StyledButton1 btnCancel;

        public FormUpgradeInstaller(bool showIconOnTitleBar = true, Icon customIcon = null) : base(showIconOnTitleBar, customIcon, true, null)
        {
            InitializeComponent();
            // Cancel is the default so that closing by the title bar or the Cancel button reports
            // that no request was sent.
            DialogResult = DialogResult.Cancel;
        }

        private void FormUpgradeInstaller_Load(object sender, EventArgs e)
        {
            lblTitle.Text = T.getText("STR_REQUEST_VERIFIED_STATUS").ToUpper();
            lblIntro.Text = T.getText("STR_CHOOSE_TECHNICAL_CONTACT");
            btnRequest.Text = T.getText("STR_SEND_REQUEST").ToUpper();
            btnCancel.Text = T.getText("STR_CANCEL").ToUpper();
            HideTitlebarIcon(this, true);

            try
            {
                List<JSONTechnicalContact> contacts;
                using (new CenterWinDialog(this))
                {
                    // WaitWindow.Show returns the worker's e.Result, and ContactsWorker always
                    // sets a list there, so the cast and the loop never see null.
                    contacts = (List<JSONTechnicalContact>)WaitWindow.Show(ContactsWorker, T.getText("STR_CONNECTING"), true);
                }
                foreach (JSONTechnicalContact ct in contacts)
                {
                    cbContacts.Items.Add(ct);
                }
            }
            catch (Exception ex)
            {
                // On a failure the drop-down stays empty and the request button stays disabled, so
                // the user can only cancel.
                FFMessageBox.Show(this, T.getText("STR_SERVER_ERROR"), T.getText("STR_ERROR"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            // The SelectedIndexChanged handler set in InitializeComponent enables the button again
            // once a contact is picked.
            btnRequest.Enabled = false;
        }

        private void ContactsWorker(object sender, WaitWindowEventArgs e)
        {
            JSONHttpResponse response = BelbedexCloudLicense.GetTechnicalContacts().GetAwaiter().GetResult();
            // A failed response and a null payload both become an empty list, so Load gets a
            // usable list either way.
            e.Result = (response.isSuccess() ? response.getDataAsObject<List<JSONTechnicalContact>>() : null) ?? new List<JSONTechnicalContact>();
        }

        private void cbContacts_Format(object sender, ListControlConvertEventArgs e)
        {
            JSONTechnicalContact ct = (JSONTechnicalContact)e.ListItem;
            // Displayed as "business_name - name surname (city, province)", built from the
            // contact's fields in that order.
            e.Value = ct.business_name + " - " + ct.name + " " + ct.surname + " (" + ct.city + ", " + ct.province + ")";
        }

        private void btnRequest_Click(object sender, EventArgs e)
        {
            // SelectedItem is not null here, because the button is enabled only while an item is
            // selected.
            JSONTechnicalContact ct = (JSONTechnicalContact)cbContacts.SelectedItem;
            try
            {
                JSONHttpResponse response;
                using (new CenterWinDialog(this))
                {
                    // ct_id travels as the worker's first argument and is read back as a string in
                    // RequestWorker.
                    response = (JSONHttpResponse)WaitWindow.Show(RequestWorker, T.getText("STR_CONNECTING"), true, ct.ct_id);
                }
                if (response.isSuccess())
                {
                    FFMessageBox.Show(this, T.getText("STR_VERIFIED_STATUS_REQUESTED"), T.getText("STR_OPERATION_COMPLETED"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                    DialogResult = DialogResult.OK;
                    Close();
                }
                else
                {
                    // A refused request keeps the dialog open, so another contact can be tried.
                    FFMessageBox.Show(this, T.getText("STR_VERIFIED_STATUS_REQUEST_FAILED"), T.getText("STR_ERROR"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            catch (Exception ex)
            {
                FFMessageBox.Show(this, T.getText("STR_SERVER_ERROR"), T.getText("STR_ERROR"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void RequestWorker(object sender, WaitWindowEventArgs e)
        {
            // Blocks until the cloud call finishes and hands the response object unchanged to
            // btnRequest_Click.
            e.Result = BelbedexCloudLicense.RequestVerifiedStatus((string)e.Arguments[0]).GetAwaiter().GetResult();
        }

        private void InitializeComponent()
        {
            this.lblTitle = new Label();
            this.lblIntro = new Label();
            this.cbContacts = new ComboBox();
            this.btnRequest = new StyledButton1();
            this.btnCancel = new StyledButton1();
            this.SuspendLayout();
            // lblTitle
            this.lblTitle.Font = new Font("Dosis", 15.75F, FontStyle.Bold);
            this.lblTitle.Location = new Point(12, 9);
            this.lblTitle.Size = new Size(500, 40);
            this.lblTitle.TextAlign = ContentAlignment.MiddleCenter;
            // lblIntro
            this.lblIntro.Font = new Font("Dosis", 12F);
            this.lblIntro.Location = new Point(12, 56);
            this.lblIntro.Size = new Size(500, 60);
            // cbContacts
            this.cbContacts.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cbContacts.FormattingEnabled = true;
            this.cbContacts.Location = new Point(12, 122);
            this.cbContacts.Size = new Size(500, 28);
            this.cbContacts.Format += new ListControlConvertEventHandler(this.cbContacts_Format);
            this.cbContacts.SelectedIndexChanged += (s, a) => btnRequest.Enabled = cbContacts.SelectedItem != null;
            // btnRequest
            this.btnRequest.Location = new Point(12, 170);
            this.btnRequest.Size = new Size(245, 55);
            this.btnRequest.Click += new EventHandler(this.btnRequest_Click);
            // btnCancel
            this.btnCancel.Location = new Point(267, 170);
            this.btnCancel.Size = new Size(245, 55);
            this.btnCancel.DialogResult = DialogResult.Cancel;
            // FormUpgradeInstaller
            this.CancelButton = this.btnCancel;
            this.BackColor = SystemColors.ControlLightLight;
            this.ClientSize = new Size(524, 240);
            this.Controls.AddRange(new Control[] { this.lblTitle, this.lblIntro, this.cbContacts, this.btnRequest, this.btnCancel });
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormUpgradeInstaller";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Load += new EventHandler(this.FormUpgradeInstaller_Load);
            this.ResumeLayout(false);
        }
    }
}
