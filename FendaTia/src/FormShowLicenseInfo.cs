/*
 * Shows one license's details in a fixed-size dialog. The constructor stores the license before
 * building the controls. When the form loads, it fills the caption labels with localized text
 * looked up by key and fills the value labels from the license. Closing reports OK to the caller.
 * The device and channel rows exist in the layout but are hidden.
 */
using System;
using USharpShared;
using System.Windows.Forms;
using FendaTia.JSONElements;
using ZalneTro;

namespace FendaTia
{
    public class FormShowLicenseInfo : Form
    {
        /// <summary>
        /// Set in the constructor and read only by the Load handler, so it must be non-null by the
        /// time the form is shown.
        /// </summary>
        private JSONLicense mLicense;

        private System.ComponentModel.IContainer components = null;
        private StyledLabel1 lLicenseType;
        private Label iLicenseType;
        private Label iOrigin;
        private StyledLabel1 lDevice;
        private Label iChannel;
        private StyledLabel1 lChannel;
        private StyledLabel1 lStatus;
        private StyledLabel1 lAssign;
        private StyledLabel1 lExpiry;
        private StyledLabel1 lActivate;
        private StyledLabel1 lOrigin;
        private Label iDevice;
        private Label iAssign;
        private Label iActivate;
        private Label iExpire;
        private Label iStatus;

        public FormShowLicenseInfo( JSONLicense lic )
        {
            this.mLicense = lic;

            InitializeComponent();
        }

        void IpvFormShowLicenseInfo_Load( object sender, EventArgs e )
        {
            lLicenseType.Text = T.getText("STR_LICENSE_TYPE") + ": ";
            lActivate.Text = T.getText("STR_LICENSE_ACTIVATION_DATE") + ": ";
            lAssign.Text = T.getText("STR_LICENSE_ASSIGNMENT_DATE") + ": ";
            lExpiry.Text = T.getText("STR_LICENSE_EXPIRY_DATE") + ": ";
            lDevice.Text = T.getText("STR_LICENSE_DEVICE_UID") + ": ";
            lChannel.Text = T.getText("STR_LICENSE_CHANNEL_ID") + ": ";
            lOrigin.Text = T.getText("STR_LICENSE_ORIGIN") + ": ";
            lStatus.Text = T.getText("STR_LICENSE_STATUS") + ": ";

            iLicenseType.Text = mLicense.LIC_TYPE_NAME;

            // Date strings must be non-null; an empty one shows as "---" instead of a blank value.
            this.iActivate.Text = this.mLicense.LIC_ACTIVATION_DATE.Length > 0 ? this.mLicense.LIC_ACTIVATION_DATE : "---";
            this.iAssign.Text = this.mLicense.LIC_ASSIGNMENT_DATE.Length > 0 ? this.mLicense.LIC_ASSIGNMENT_DATE : "---";
            this.iExpire.Text = this.mLicense.LIC_EXPIRATION_DATE.Length > 0 ? this.mLicense.LIC_EXPIRATION_DATE : "---";

            iDevice.Text = mLicense.DEVICE_UID;
            iChannel.Text = mLicense.CHANNEL_ID;

            iOrigin.Text = mLicense.ORIGIN;
            // The raw status is shown first. Exact, case-sensitive matches of FREE, ASSIGNED or
            // EXPIRED are then replaced by localized text, and any other value stays as given.
            iStatus.Text = mLicense.LIC_STATUS;

            if( mLicense.LIC_STATUS.Equals("FREE") )
            {
                iStatus.Text = T.getText("STR_LICENSE_FREE");
            }
            else if( mLicense.LIC_STATUS.Equals("ASSIGNED") )
            {
                iStatus.Text = T.getText("STR_LICENSE_IN_USE");
            }
            else if( mLicense.LIC_STATUS.Equals("EXPIRED") )
            {
                iStatus.Text = T.getText("STR_LICENSE_EXPIRED");
            }

            // Replaces the designer title with the localized caption plus the license UID.
            this.Text = T.getText("STR_LICENSE_INFO") + " " + mLicense.LIC_UID;
        }

        private void FormShowLicenseInfo_FormClosing( object sender, FormClosingEventArgs e )
        {
            // Set on every close, including the title-bar button, so ShowDialog returns OK rather
            // than Cancel.
            this.DialogResult = DialogResult.OK;
        }

        protected override void Dispose( bool disposing )
        {
            if( disposing && ( components != null ) )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        private void InitializeComponent()
        {
            this.iLicenseType = new System.Windows.Forms.Label();
            this.iOrigin = new System.Windows.Forms.Label();
            this.iChannel = new System.Windows.Forms.Label();
            this.iDevice = new System.Windows.Forms.Label();
            this.iAssign = new System.Windows.Forms.Label();
            this.iActivate = new System.Windows.Forms.Label();
            this.iExpire = new System.Windows.Forms.Label();
            this.iStatus = new System.Windows.Forms.Label();
            this.lOrigin = new ZalneTro.StyledLabel1();
            this.lActivate = new ZalneTro.StyledLabel1();
            this.lExpiry = new ZalneTro.StyledLabel1();
            this.lAssign = new ZalneTro.StyledLabel1();
            this.lStatus = new ZalneTro.StyledLabel1();
            this.lChannel = new ZalneTro.StyledLabel1();
            this.lDevice = new ZalneTro.StyledLabel1();
            this.lLicenseType = new ZalneTro.StyledLabel1();
            this.SuspendLayout();
            // 
            // iLicenseType
            // 
            this.iLicenseType.AutoSize = true;
            this.iLicenseType.Location = new System.Drawing.Point(177, 21);
            this.iLicenseType.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.iLicenseType.Name = "iLicenseType";
            this.iLicenseType.Size = new System.Drawing.Size(53, 26);
            this.iLicenseType.TabIndex = 1;
            this.iLicenseType.Text = "label1";
            // 
            // iOrigin
            // 
            this.iOrigin.AutoSize = true;
            this.iOrigin.Location = new System.Drawing.Point(601, 21);
            this.iOrigin.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.iOrigin.Name = "iOrigin";
            this.iOrigin.Size = new System.Drawing.Size(53, 26);
            this.iOrigin.TabIndex = 3;
            this.iOrigin.Text = "label1";
            // 
            // iChannel
            // 
            this.iChannel.AutoSize = true;
            this.iChannel.Location = new System.Drawing.Point(601, 120);
            this.iChannel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.iChannel.Name = "iChannel";
            this.iChannel.Size = new System.Drawing.Size(53, 26);
            this.iChannel.TabIndex = 5;
            this.iChannel.Text = "label1";
            this.iChannel.Visible = false;
            // 
            // iDevice
            // 
            this.iDevice.AutoSize = true;
            this.iDevice.Location = new System.Drawing.Point(601, 69);
            this.iDevice.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.iDevice.Name = "iDevice";
            this.iDevice.Size = new System.Drawing.Size(53, 26);
            this.iDevice.TabIndex = 11;
            this.iDevice.Text = "label1";
            this.iDevice.Visible = false;
            // 
            // iAssign
            // 
            this.iAssign.AutoSize = true;
            this.iAssign.Location = new System.Drawing.Point(177, 69);
            this.iAssign.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.iAssign.Name = "iAssign";
            this.iAssign.Size = new System.Drawing.Size(53, 26);
            this.iAssign.TabIndex = 12;
            this.iAssign.Text = "label1";
            // 
            // iActivate
            // 
            this.iActivate.AutoSize = true;
            this.iActivate.Location = new System.Drawing.Point(177, 120);
            this.iActivate.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.iActivate.Name = "iActivate";
            this.iActivate.Size = new System.Drawing.Size(53, 26);
            this.iActivate.TabIndex = 13;
            this.iActivate.Text = "label1";
            // 
            // iExpire
            // 
            this.iExpire.AutoSize = true;
            this.iExpire.Location = new System.Drawing.Point(177, 170);
            this.iExpire.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.iExpire.Name = "iExpire";
            this.iExpire.Size = new System.Drawing.Size(53, 26);
            this.iExpire.TabIndex = 14;
            this.iExpire.Text = "label1";
            // 
            // iStatus
            // 
            this.iStatus.AutoSize = true;
            this.iStatus.Font = new System.Drawing.Font("Dosis", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.iStatus.Location = new System.Drawing.Point(596, 170);
            this.iStatus.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.iStatus.Name = "iStatus";
            this.iStatus.Size = new System.Drawing.Size(57, 26);
            this.iStatus.TabIndex = 15;
            this.iStatus.Text = "label1";
            // 
            // lOrigin
            // 
            this.lOrigin.AutoSize = true;
            this.lOrigin.Location = new System.Drawing.Point(486, 21);
            this.lOrigin.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lOrigin.Name = "lOrigin";
            this.lOrigin.Size = new System.Drawing.Size(57, 26);
            this.lOrigin.TabIndex = 10;
            this.lOrigin.Text = "Origin";
            // 
            // lActivate
            // 
            this.lActivate.AutoSize = true;
            this.lActivate.Location = new System.Drawing.Point(23, 120);
            this.lActivate.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lActivate.Name = "lActivate";
            this.lActivate.Size = new System.Drawing.Size(126, 26);
            this.lActivate.TabIndex = 9;
            this.lActivate.Text = "Activation Date";
            // 
            // lExpiry
            // 
            this.lExpiry.AutoSize = true;
            this.lExpiry.Location = new System.Drawing.Point(23, 170);
            this.lExpiry.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lExpiry.Name = "lExpiry";
            this.lExpiry.Size = new System.Drawing.Size(98, 26);
            this.lExpiry.TabIndex = 8;
            this.lExpiry.Text = "Expiry Date";
            // 
            // lAssign
            // 
            this.lAssign.AutoSize = true;
            this.lAssign.Location = new System.Drawing.Point(23, 69);
            this.lAssign.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lAssign.Name = "lAssign";
            this.lAssign.Size = new System.Drawing.Size(142, 26);
            this.lAssign.TabIndex = 7;
            this.lAssign.Text = "Assignment Date";
            // 
            // lStatus
            // 
            this.lStatus.AutoSize = true;
            this.lStatus.Location = new System.Drawing.Point(486, 170);
            this.lStatus.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lStatus.Name = "lStatus";
            this.lStatus.Size = new System.Drawing.Size(61, 26);
            this.lStatus.TabIndex = 6;
            this.lStatus.Text = "Status";
            // 
            // lChannel
            // 
            this.lChannel.AutoSize = true;
            this.lChannel.Location = new System.Drawing.Point(486, 120);
            this.lChannel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lChannel.Name = "lChannel";
            this.lChannel.Size = new System.Drawing.Size(93, 26);
            this.lChannel.TabIndex = 4;
            this.lChannel.Text = "Channel ID";
            this.lChannel.Visible = false;
            // 
            // lDevice
            // 
            this.lDevice.AutoSize = true;
            this.lDevice.Location = new System.Drawing.Point(486, 69);
            this.lDevice.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lDevice.Name = "lDevice";
            this.lDevice.Size = new System.Drawing.Size(91, 26);
            this.lDevice.TabIndex = 2;
            this.lDevice.Text = "Device UID";
            this.lDevice.Visible = false;
            // 
            // lLicenseType
            // 
            this.lLicenseType.AutoSize = true;
            this.lLicenseType.Location = new System.Drawing.Point(23, 21);
            this.lLicenseType.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lLicenseType.Name = "lLicenseType";
            this.lLicenseType.Size = new System.Drawing.Size(108, 26);
            this.lLicenseType.TabIndex = 0;
            this.lLicenseType.Text = "License Type";
            // 
            // FormShowLicenseInfo
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(10F, 26F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(756, 212);
            this.Controls.Add(this.iStatus);
            this.Controls.Add(this.iExpire);
            this.Controls.Add(this.iActivate);
            this.Controls.Add(this.iAssign);
            this.Controls.Add(this.iDevice);
            this.Controls.Add(this.lOrigin);
            this.Controls.Add(this.lActivate);
            this.Controls.Add(this.lExpiry);
            this.Controls.Add(this.lAssign);
            this.Controls.Add(this.lStatus);
            this.Controls.Add(this.iChannel);
            this.Controls.Add(this.lChannel);
            this.Controls.Add(this.iOrigin);
            this.Controls.Add(this.lDevice);
            this.Controls.Add(this.iLicenseType);
            this.Controls.Add(this.lLicenseType);
            this.Font = new System.Drawing.Font("Dosis", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.Name = "FormShowLicenseInfo";
            this.Text = "IpvFormShowLicenseInfo";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormShowLicenseInfo_FormClosing);
            this.Load += new System.EventHandler(this.IpvFormShowLicenseInfo_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
