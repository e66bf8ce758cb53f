using Microsoft.VisualBasic;
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using USharpShared;

namespace BrinoRex
{
    public class frmNetworkSettings : Form
    {
        private IITShared.systemSettingsInfo mInfo;

        //Form overrides dispose to clean up the component list.
        [System.Diagnostics.DebuggerNonUserCode()]
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        public frmNetworkSettings(IITShared.systemSettingsInfo info)
        {
            mInfo = info;
            //This call is required by the designer.
            InitializeComponent();
        }

        //NOTE: The following procedure is required by the Windows Form Designer
        //It can be modified using the Windows Form Designer.
        //Do not modify it using the code editor.

        private ZalneTro.StyledLabel1 lbl01;
        private ZalneTro.StyledLabel1 lblTitleAdapter;
        private ZalneTro.StyledLabel1 lblTitleConfiguration;
        internal System.Windows.Forms.Label lblCfgIPAddressing;
        internal System.Windows.Forms.Label lblCfgIPAddress;
        internal System.Windows.Forms.Label lblCfgNetmask;
        internal System.Windows.Forms.Label lblCfgDNS;
        internal System.Windows.Forms.Label lblCfgGateway;
        private ZalneTro.StyledLabel1 lbl05;
        private ZalneTro.StyledLabel1 lbl04;
        private ZalneTro.StyledLabel1 lbl02;
        private ZalneTro.StyledLabel1 lbl03;
        internal System.Windows.Forms.Label lblEthIPAddressing;
        internal System.Windows.Forms.Label lblEthIPAddress;
        internal System.Windows.Forms.Label lblEthNetmask;
        internal System.Windows.Forms.Label lblEthGateway;
        internal System.Windows.Forms.Label lblEthDNS;
        internal System.Windows.Forms.PictureBox pb01;
        internal System.Windows.Forms.PictureBox pb02;
        internal System.Windows.Forms.PictureBox pb03;
        internal System.Windows.Forms.PictureBox pb04;
        internal System.Windows.Forms.PictureBox pb05;
        internal System.Windows.Forms.Label lblDescription;
        private ZalneTro.StyledButton1 btnCheckAgain;
        private ZalneTro.StyledButton1 btnContinue;
        private PictureBox pictureBox6;
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough()]
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmNetworkSettings));
            this.lblTitleConfiguration = new ZalneTro.StyledLabel1();
            this.lblTitleAdapter = new ZalneTro.StyledLabel1();
            this.lbl01 = new ZalneTro.StyledLabel1();
            this.lbl05 = new ZalneTro.StyledLabel1();
            this.lbl04 = new ZalneTro.StyledLabel1();
            this.lbl02 = new ZalneTro.StyledLabel1();
            this.lbl03 = new ZalneTro.StyledLabel1();
            this.lblCfgIPAddressing = new System.Windows.Forms.Label();
            this.lblCfgIPAddress = new System.Windows.Forms.Label();
            this.lblCfgNetmask = new System.Windows.Forms.Label();
            this.lblCfgDNS = new System.Windows.Forms.Label();
            this.lblCfgGateway = new System.Windows.Forms.Label();
            this.lblEthIPAddressing = new System.Windows.Forms.Label();
            this.lblEthIPAddress = new System.Windows.Forms.Label();
            this.lblEthNetmask = new System.Windows.Forms.Label();
            this.lblEthGateway = new System.Windows.Forms.Label();
            this.lblEthDNS = new System.Windows.Forms.Label();
            this.pb01 = new System.Windows.Forms.PictureBox();
            this.pb02 = new System.Windows.Forms.PictureBox();
            this.pb03 = new System.Windows.Forms.PictureBox();
            this.pb04 = new System.Windows.Forms.PictureBox();
            this.pb05 = new System.Windows.Forms.PictureBox();
            this.lblDescription = new System.Windows.Forms.Label();
            this.btnCheckAgain = new ZalneTro.StyledButton1();
            this.btnContinue = new ZalneTro.StyledButton1();
            this.pictureBox6 = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.pb01)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pb02)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pb03)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pb04)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pb05)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox6)).BeginInit();
            this.SuspendLayout();
            // 
            // lblTitleConfiguration
            // 
            this.lblTitleConfiguration.AutoSize = true;
            this.lblTitleConfiguration.Font = new System.Drawing.Font("Dosis", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblTitleConfiguration.Location = new System.Drawing.Point(178, 81);
            this.lblTitleConfiguration.Name = "lblTitleConfiguration";
            this.lblTitleConfiguration.Size = new System.Drawing.Size(100, 21);
            this.lblTitleConfiguration.TabIndex = 160;
            this.lblTitleConfiguration.Text = "Configuration";
            // 
            // lblTitleAdapter
            // 
            this.lblTitleAdapter.AutoSize = true;
            this.lblTitleAdapter.Font = new System.Drawing.Font("Dosis", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblTitleAdapter.Location = new System.Drawing.Point(360, 81);
            this.lblTitleAdapter.Name = "lblTitleAdapter";
            this.lblTitleAdapter.Size = new System.Drawing.Size(123, 21);
            this.lblTitleAdapter.TabIndex = 157;
            this.lblTitleAdapter.Text = "Network Adapter";
            // 
            // lbl01
            // 
            this.lbl01.AutoSize = true;
            this.lbl01.Location = new System.Drawing.Point(13, 122);
            this.lbl01.Name = "lbl01";
            this.lbl01.Size = new System.Drawing.Size(74, 18);
            this.lbl01.TabIndex = 154;
            this.lbl01.Text = "IP Addressing";
            // 
            // lbl05
            // 
            this.lbl05.AutoSize = true;
            this.lbl05.Location = new System.Drawing.Point(13, 282);
            this.lbl05.Name = "lbl05";
            this.lbl05.Size = new System.Drawing.Size(62, 18);
            this.lbl05.TabIndex = 170;
            this.lbl05.Text = "DNS Server";
            // 
            // lbl04
            // 
            this.lbl04.AutoSize = true;
            this.lbl04.Location = new System.Drawing.Point(13, 242);
            this.lbl04.Name = "lbl04";
            this.lbl04.Size = new System.Drawing.Size(90, 18);
            this.lbl04.TabIndex = 171;
            this.lbl04.Text = "Default Gateway";
            // 
            // lbl02
            // 
            this.lbl02.AutoSize = true;
            this.lbl02.Location = new System.Drawing.Point(15, 162);
            this.lbl02.Name = "lbl02";
            this.lbl02.Size = new System.Drawing.Size(60, 18);
            this.lbl02.TabIndex = 172;
            this.lbl02.Text = "IP Address";
            // 
            // lbl03
            // 
            this.lbl03.AutoSize = true;
            this.lbl03.Location = new System.Drawing.Point(15, 202);
            this.lbl03.Name = "lbl03";
            this.lbl03.Size = new System.Drawing.Size(52, 18);
            this.lbl03.TabIndex = 173;
            this.lbl03.Text = "Netmask";
            // 
            // lblCfgIPAddressing
            // 
            this.lblCfgIPAddressing.Location = new System.Drawing.Point(154, 122);
            this.lblCfgIPAddressing.Name = "lblCfgIPAddressing";
            this.lblCfgIPAddressing.Size = new System.Drawing.Size(150, 18);
            this.lblCfgIPAddressing.TabIndex = 174;
            this.lblCfgIPAddressing.Text = "- - -";
            this.lblCfgIPAddressing.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // lblCfgIPAddress
            // 
            this.lblCfgIPAddress.Location = new System.Drawing.Point(154, 162);
            this.lblCfgIPAddress.Name = "lblCfgIPAddress";
            this.lblCfgIPAddress.Size = new System.Drawing.Size(150, 18);
            this.lblCfgIPAddress.TabIndex = 175;
            this.lblCfgIPAddress.Text = "- - -";
            this.lblCfgIPAddress.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // lblCfgNetmask
            // 
            this.lblCfgNetmask.Location = new System.Drawing.Point(154, 202);
            this.lblCfgNetmask.Name = "lblCfgNetmask";
            this.lblCfgNetmask.Size = new System.Drawing.Size(150, 18);
            this.lblCfgNetmask.TabIndex = 176;
            this.lblCfgNetmask.Text = "- - -";
            this.lblCfgNetmask.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // lblCfgDNS
            // 
            this.lblCfgDNS.Location = new System.Drawing.Point(154, 282);
            this.lblCfgDNS.Name = "lblCfgDNS";
            this.lblCfgDNS.Size = new System.Drawing.Size(150, 18);
            this.lblCfgDNS.TabIndex = 177;
            this.lblCfgDNS.Text = "- - -";
            this.lblCfgDNS.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // lblCfgGateway
            // 
            this.lblCfgGateway.Location = new System.Drawing.Point(154, 242);
            this.lblCfgGateway.Name = "lblCfgGateway";
            this.lblCfgGateway.Size = new System.Drawing.Size(150, 18);
            this.lblCfgGateway.TabIndex = 178;
            this.lblCfgGateway.Text = "- - -";
            this.lblCfgGateway.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // lblEthIPAddressing
            // 
            this.lblEthIPAddressing.Location = new System.Drawing.Point(336, 122);
            this.lblEthIPAddressing.Name = "lblEthIPAddressing";
            this.lblEthIPAddressing.Size = new System.Drawing.Size(147, 18);
            this.lblEthIPAddressing.TabIndex = 179;
            this.lblEthIPAddressing.Text = "- - -";
            this.lblEthIPAddressing.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // lblEthIPAddress
            // 
            this.lblEthIPAddress.Location = new System.Drawing.Point(333, 162);
            this.lblEthIPAddress.Name = "lblEthIPAddress";
            this.lblEthIPAddress.Size = new System.Drawing.Size(150, 18);
            this.lblEthIPAddress.TabIndex = 180;
            this.lblEthIPAddress.Text = "- - -";
            this.lblEthIPAddress.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // lblEthNetmask
            // 
            this.lblEthNetmask.Location = new System.Drawing.Point(333, 202);
            this.lblEthNetmask.Name = "lblEthNetmask";
            this.lblEthNetmask.Size = new System.Drawing.Size(150, 18);
            this.lblEthNetmask.TabIndex = 181;
            this.lblEthNetmask.Text = "- - -";
            this.lblEthNetmask.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // lblEthGateway
            // 
            this.lblEthGateway.Location = new System.Drawing.Point(333, 242);
            this.lblEthGateway.Name = "lblEthGateway";
            this.lblEthGateway.Size = new System.Drawing.Size(150, 18);
            this.lblEthGateway.TabIndex = 182;
            this.lblEthGateway.Text = "- - -";
            this.lblEthGateway.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // lblEthDNS
            // 
            this.lblEthDNS.Location = new System.Drawing.Point(333, 282);
            this.lblEthDNS.Name = "lblEthDNS";
            this.lblEthDNS.Size = new System.Drawing.Size(150, 18);
            this.lblEthDNS.TabIndex = 183;
            this.lblEthDNS.Text = "- - -";
            this.lblEthDNS.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // pb01
            // 
            this.pb01.BackgroundImage = global::BrinoRex.Properties.Resources.green_orbs_32;
            this.pb01.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.pb01.Location = new System.Drawing.Point(529, 118);
            this.pb01.Name = "pb01";
            this.pb01.Size = new System.Drawing.Size(26, 26);
            this.pb01.TabIndex = 184;
            this.pb01.TabStop = false;
            // 
            // pb02
            // 
            this.pb02.BackgroundImage = global::BrinoRex.Properties.Resources.green_orbs_32;
            this.pb02.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.pb02.Location = new System.Drawing.Point(529, 158);
            this.pb02.Name = "pb02";
            this.pb02.Size = new System.Drawing.Size(26, 26);
            this.pb02.TabIndex = 185;
            this.pb02.TabStop = false;
            // 
            // pb03
            // 
            this.pb03.BackgroundImage = global::BrinoRex.Properties.Resources.green_orbs_32;
            this.pb03.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.pb03.Location = new System.Drawing.Point(529, 198);
            this.pb03.Name = "pb03";
            this.pb03.Size = new System.Drawing.Size(26, 26);
            this.pb03.TabIndex = 186;
            this.pb03.TabStop = false;
            // 
            // pb04
            // 
            this.pb04.BackgroundImage = global::BrinoRex.Properties.Resources.green_orbs_32;
            this.pb04.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.pb04.Location = new System.Drawing.Point(529, 238);
            this.pb04.Name = "pb04";
            this.pb04.Size = new System.Drawing.Size(26, 26);
            this.pb04.TabIndex = 187;
            this.pb04.TabStop = false;
            // 
            // pb05
            // 
            this.pb05.BackgroundImage = global::BrinoRex.Properties.Resources.green_orbs_32;
            this.pb05.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.pb05.Location = new System.Drawing.Point(529, 278);
            this.pb05.Name = "pb05";
            this.pb05.Size = new System.Drawing.Size(26, 26);
            this.pb05.TabIndex = 188;
            this.pb05.TabStop = false;
            // 
            // lblDescription
            // 
            this.lblDescription.Location = new System.Drawing.Point(95, 9);
            this.lblDescription.Name = "lblDescription";
            this.lblDescription.Size = new System.Drawing.Size(460, 62);
            this.lblDescription.TabIndex = 189;
            this.lblDescription.Text = resources.GetString("lblDescription.Text");
            this.lblDescription.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // btnCheckAgain
            // 
            this.btnCheckAgain.BackColor = System.Drawing.Color.LightGray;
            this.btnCheckAgain.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(13)))), ((int)(((byte)(203)))), ((int)(((byte)(245)))));
            this.btnCheckAgain.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnCheckAgain.Font = new System.Drawing.Font("Dosis", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnCheckAgain.ForeColor = System.Drawing.Color.Black;
            this.btnCheckAgain.Location = new System.Drawing.Point(11, 355);
            this.btnCheckAgain.Margin = new System.Windows.Forms.Padding(2, 5, 2, 5);
            this.btnCheckAgain.Name = "btnCheckAgain";
            this.btnCheckAgain.Size = new System.Drawing.Size(190, 37);
            this.btnCheckAgain.TabIndex = 191;
            this.btnCheckAgain.Text = "Run checks again";
            this.btnCheckAgain.UseVisualStyleBackColor = false;
            this.btnCheckAgain.Click += new System.EventHandler(this.btnCheckAgain_Click);
            // 
            // btnContinue
            // 
            this.btnContinue.BackColor = System.Drawing.Color.LightGray;
            this.btnContinue.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(13)))), ((int)(((byte)(203)))), ((int)(((byte)(245)))));
            this.btnContinue.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnContinue.Font = new System.Drawing.Font("Dosis", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnContinue.ForeColor = System.Drawing.Color.Black;
            this.btnContinue.Location = new System.Drawing.Point(365, 355);
            this.btnContinue.Margin = new System.Windows.Forms.Padding(2, 5, 2, 5);
            this.btnContinue.Name = "btnContinue";
            this.btnContinue.Size = new System.Drawing.Size(190, 37);
            this.btnContinue.TabIndex = 190;
            this.btnContinue.Text = "Continue";
            this.btnContinue.UseVisualStyleBackColor = false;
            this.btnContinue.Click += new System.EventHandler(this.btnContinue_Click);
            // 
            // pictureBox6
            // 
            this.pictureBox6.BackgroundImage = global::BrinoRex.Properties.Resources.sign_warning;
            this.pictureBox6.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.pictureBox6.Location = new System.Drawing.Point(16, 12);
            this.pictureBox6.Name = "pictureBox6";
            this.pictureBox6.Size = new System.Drawing.Size(60, 60);
            this.pictureBox6.TabIndex = 192;
            this.pictureBox6.TabStop = false;
            // 
            // frmNetworkSettings
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.ClientSize = new System.Drawing.Size(577, 406);
            this.Controls.Add(this.pictureBox6);
            this.Controls.Add(this.btnCheckAgain);
            this.Controls.Add(this.btnContinue);
            this.Controls.Add(this.lblDescription);
            this.Controls.Add(this.pb05);
            this.Controls.Add(this.pb04);
            this.Controls.Add(this.pb03);
            this.Controls.Add(this.pb02);
            this.Controls.Add(this.pb01);
            this.Controls.Add(this.lblEthDNS);
            this.Controls.Add(this.lblEthGateway);
            this.Controls.Add(this.lblEthNetmask);
            this.Controls.Add(this.lblEthIPAddress);
            this.Controls.Add(this.lblEthIPAddressing);
            this.Controls.Add(this.lblCfgGateway);
            this.Controls.Add(this.lblCfgDNS);
            this.Controls.Add(this.lblCfgNetmask);
            this.Controls.Add(this.lblCfgIPAddress);
            this.Controls.Add(this.lblCfgIPAddressing);
            this.Controls.Add(this.lbl03);
            this.Controls.Add(this.lbl02);
            this.Controls.Add(this.lbl04);
            this.Controls.Add(this.lbl05);
            this.Controls.Add(this.lblTitleConfiguration);
            this.Controls.Add(this.lblTitleAdapter);
            this.Controls.Add(this.lbl01);
            this.Font = new System.Drawing.Font("Dosis", 9.749999F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmNetworkSettings";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "Network Settings Mismatch";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmNetworkSettings_FormClosing);
            this.Load += new System.EventHandler(this.frmNetworkSettings_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pb01)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pb02)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pb03)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pb04)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pb05)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox6)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #region mie

        private void frmNetworkSettings_Load(object sender, EventArgs e)
        {
            this.Text = T.getText("STR_NETWORK_SETTINGS_MISMATCH", new string[] { mInfo.AdapterMAC });
            lbl01.Text = T.getText("STR_IP_ADDRESSING");
            lbl02.Text = T.getText("STR_IP_ADDRESS");
            lbl03.Text = T.getText("STR_NETMASK");
            lbl04.Text = T.getText("STR_DEFAULT_GATEWAY");
            lbl05.Text = T.getText("STR_DNS");
            lblDescription.Text = T.getText("STR_NETWORK_SETTINGS_INFO");
            lblTitleConfiguration.Text = T.getText("STR_CONFIGURATION");
            lblTitleAdapter.Text = T.getText("STR_NETWORK_ADAPTER");
            btnCheckAgain.Text = T.getText("STR_RUN_CHECKS_AGAIN");
            btnContinue.Text = T.getText("STR_CONTINUE");
            if (ZalneTro.frmStyledInputBox.instance != null)
                ZalneTro.frmStyledInputBox.instance.HideMe();
            this.refreshUI();
        }
        
        private void refreshUI()
        {
            //config
            this.lblCfgIPAddressing.Text = mInfo.cfgSettings[0];
            this.lblCfgIPAddress.Text = mInfo.cfgSettings[1];
            this.lblCfgNetmask.Text = mInfo.cfgSettings[2];
            this.lblCfgGateway.Text = mInfo.cfgSettings[3];
            this.lblCfgDNS.Text = mInfo.cfgSettings[4];
            //ethernet
            this.lblEthIPAddressing.Text = mInfo.nwkSettings[0];
            this.lblEthIPAddress.Text = mInfo.nwkSettings[1];
            this.lblEthNetmask.Text = mInfo.nwkSettings[2];
            this.lblEthGateway.Text = mInfo.nwkSettings[3];
            this.lblEthDNS.Text = mInfo.nwkSettings[4];
            //set status images for all
            this.pb01.BackgroundImage = Properties.Resources.ok;
            this.pb02.BackgroundImage = Properties.Resources.ok;
            this.pb03.BackgroundImage = Properties.Resources.ok;
            this.pb04.BackgroundImage = Properties.Resources.ok;
            this.pb05.BackgroundImage = Properties.Resources.ok;
            if (mInfo.isOk[0] == false)
            {
                this.pb01.BackgroundImage = Properties.Resources.ko;
            }
            if (mInfo.isOk[1] == false)
            {
                this.pb02.BackgroundImage = Properties.Resources.ko;
            }
            if (mInfo.isOk[2] == false)
            {
                this.pb03.BackgroundImage = Properties.Resources.ko;
            }
            if (mInfo.isOk[3] == false)
            {
                this.pb04.BackgroundImage = Properties.Resources.ko;
            }
            if (mInfo.isOk[4] == false)
            {
                this.pb05.BackgroundImage = Properties.Resources.ko;
            }
        }

        private void setResultValue()
        {
            if (mInfo.isValid())
            {//everything is like in configuration
                DialogResult = DialogResult.OK;
                return;
            }
            DialogResult = DialogResult.Cancel;
        }

        private void btnCheckAgain_Click(object sender, EventArgs e)
        {
            ConfigurationManager.instance().getSystemSettingsFromConfiguration().checkConsistency(out mInfo);
            this.refreshUI();
        }

        private void btnContinue_Click(object sender, EventArgs e)
        {
            ConfigurationManager.instance().getSystemSettingsFromConfiguration().checkConsistency(out mInfo);
            this.refreshUI();
            this.setResultValue();
            this.Close();
        }


        private void frmNetworkSettings_FormClosing(object sender, FormClosingEventArgs e)
        {
            this.setResultValue();
            if (DialogResult != DialogResult.OK)
                Models.Instance.ModelConfiguration.abortStartup();
        }

        #endregion
    }
}
