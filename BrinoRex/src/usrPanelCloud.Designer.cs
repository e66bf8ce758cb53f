namespace BrinoRex
{
    partial class usrPanelCloud
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.panelDummy3 = new System.Windows.Forms.Panel();
            this.panelLicenses = new System.Windows.Forms.Panel();
            this.btnAvatarTestModeQRCode = new ZalneTro.StyledButton1();
            this.btnLicenseUsageHistory = new ZalneTro.StyledButton1();
            this.lblTxt2 = new System.Windows.Forms.Label();
            this.lblIpercloudStatusValue = new System.Windows.Forms.Label();
            this.lblSiteStatus = new ZalneTro.StyledLabel1();
            this.btnPreActivate = new ZalneTro.StyledButton1();
            this.clpsGroupIPerCloud = new ZalneTro.StyledCollapseTitleBar();
            this.panelDummy2 = new System.Windows.Forms.Panel();
            this.panelUrmetCloud = new System.Windows.Forms.Panel();
            this.btnEditProfile = new ZalneTro.StyledButton1();
            this.lblTxt1 = new System.Windows.Forms.Label();
            this.lblCloudStatus = new ZalneTro.StyledLabel1();
            this.lblCloudStatusValue = new System.Windows.Forms.Label();
            this.clpsGroupUrmetCloud = new ZalneTro.StyledCollapseTitleBar();
            this.clpsGroupOwnership = new ZalneTro.StyledCollapseTitleBar();
            this.panelOwnership = new System.Windows.Forms.Panel();
            this.groupBoxSiteInstaller = new System.Windows.Forms.GroupBox();
            this.labelSiteInstallerTransferStatus2 = new System.Windows.Forms.Label();
            this.btnRequestInstallerStatus = new ZalneTro.StyledButton1();
            this.labelSiteInstallerTransferStatus = new System.Windows.Forms.Label();
            this.btnTransferInstaller = new ZalneTro.StyledButton1();
            this.btnCancelInstallerRequest = new ZalneTro.StyledButton1();
            this.btnCancelInstallerTransfer = new ZalneTro.StyledButton1();
            this.groupBoxSiteOwnership = new System.Windows.Forms.GroupBox();
            this.btnTransferSite = new ZalneTro.StyledButton1();
            this.btnCancelSiteTransfer = new ZalneTro.StyledButton1();
            this.labelSiteTransferStatus = new System.Windows.Forms.Label();
            this.panelLicenses.SuspendLayout();
            this.panelUrmetCloud.SuspendLayout();
            this.panelOwnership.SuspendLayout();
            this.groupBoxSiteInstaller.SuspendLayout();
            this.groupBoxSiteOwnership.SuspendLayout();
            this.SuspendLayout();
            // 
            // panelDummy3
            // 
            this.panelDummy3.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelDummy3.Location = new System.Drawing.Point(0, 358);
            this.panelDummy3.Name = "panelDummy3";
            this.panelDummy3.Size = new System.Drawing.Size(1005, 8);
            this.panelDummy3.TabIndex = 143;
            // 
            // panelLicenses
            // 
            this.panelLicenses.Controls.Add(this.btnAvatarTestModeQRCode);
            this.panelLicenses.Controls.Add(this.btnLicenseUsageHistory);
            this.panelLicenses.Controls.Add(this.lblTxt2);
            this.panelLicenses.Controls.Add(this.lblIpercloudStatusValue);
            this.panelLicenses.Controls.Add(this.lblSiteStatus);
            this.panelLicenses.Controls.Add(this.btnPreActivate);
            this.panelLicenses.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelLicenses.Location = new System.Drawing.Point(0, 181);
            this.panelLicenses.Name = "panelLicenses";
            this.panelLicenses.Size = new System.Drawing.Size(1005, 177);
            this.panelLicenses.TabIndex = 133;
            // 
            // btnAvatarTestModeQRCode
            // 
            this.btnAvatarTestModeQRCode.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnAvatarTestModeQRCode.BackColor = System.Drawing.Color.LightGray;
            this.btnAvatarTestModeQRCode.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(13, 203, 245);
            this.btnAvatarTestModeQRCode.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnAvatarTestModeQRCode.Font = new System.Drawing.Font("Dosis", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnAvatarTestModeQRCode.ForeColor = System.Drawing.Color.Black;
            this.btnAvatarTestModeQRCode.Location = new System.Drawing.Point(771, 118);
            this.btnAvatarTestModeQRCode.Name = "btnAvatarTestModeQRCode";
            this.btnAvatarTestModeQRCode.Size = new System.Drawing.Size(218, 49);
            this.btnAvatarTestModeQRCode.TabIndex = 156;
            this.btnAvatarTestModeQRCode.Text = "IPerCloud Test QR Code";
            this.btnAvatarTestModeQRCode.UseVisualStyleBackColor = false;
            this.btnAvatarTestModeQRCode.Click += new System.EventHandler(this.btnAvatarTestModeQRCode_Click);
            // 
            // btnLicenseUsageHistory
            // 
            this.btnLicenseUsageHistory.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnLicenseUsageHistory.BackColor = System.Drawing.Color.LightGray;
            this.btnLicenseUsageHistory.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(13, 203, 245);
            this.btnLicenseUsageHistory.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnLicenseUsageHistory.Font = new System.Drawing.Font("Dosis", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnLicenseUsageHistory.ForeColor = System.Drawing.Color.Black;
            this.btnLicenseUsageHistory.Location = new System.Drawing.Point(771, 63);
            this.btnLicenseUsageHistory.Name = "btnLicenseUsageHistory";
            this.btnLicenseUsageHistory.Size = new System.Drawing.Size(218, 49);
            this.btnLicenseUsageHistory.TabIndex = 155;
            this.btnLicenseUsageHistory.Text = "License Usage History";
            this.btnLicenseUsageHistory.UseVisualStyleBackColor = false;
            this.btnLicenseUsageHistory.Visible = false;
            this.btnLicenseUsageHistory.Click += new System.EventHandler(this.btnLicenseUsageHistory_Click);
            // 
            // lblTxt2
            // 
            this.lblTxt2.Location = new System.Drawing.Point(20, 61);
            this.lblTxt2.Name = "lblTxt2";
            this.lblTxt2.Size = new System.Drawing.Size(726, 106);
            this.lblTxt2.TabIndex = 153;
            this.lblTxt2.Text = "No IPerCloud nodes found in current configuration.";
            // 
            // lblIpercloudStatusValue
            // 
            this.lblIpercloudStatusValue.AutoSize = true;
            this.lblIpercloudStatusValue.Location = new System.Drawing.Point(176, 18);
            this.lblIpercloudStatusValue.Name = "lblIpercloudStatusValue";
            this.lblIpercloudStatusValue.Size = new System.Drawing.Size(193, 26);
            this.lblIpercloudStatusValue.TabIndex = 152;
            this.lblIpercloudStatusValue.Text = "Site not using IPerCloud";
            // 
            // lblSiteStatus
            // 
            this.lblSiteStatus.AutoSize = true;
            this.lblSiteStatus.Font = new System.Drawing.Font("Dosis", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblSiteStatus.Location = new System.Drawing.Point(15, 18);
            this.lblSiteStatus.Name = "lblSiteStatus";
            this.lblSiteStatus.Size = new System.Drawing.Size(103, 26);
            this.lblSiteStatus.TabIndex = 151;
            this.lblSiteStatus.Text = "Site status:";
            // 
            // btnPreActivate
            // 
            this.btnPreActivate.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnPreActivate.BackColor = System.Drawing.Color.LightGray;
            this.btnPreActivate.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(13, 203, 245);
            this.btnPreActivate.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnPreActivate.Font = new System.Drawing.Font("Dosis", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnPreActivate.ForeColor = System.Drawing.Color.Black;
            this.btnPreActivate.Location = new System.Drawing.Point(771, 8);
            this.btnPreActivate.Name = "btnPreActivate";
            this.btnPreActivate.Size = new System.Drawing.Size(218, 49);
            this.btnPreActivate.TabIndex = 150;
            this.btnPreActivate.Text = "Pre-Activate license card";
            this.btnPreActivate.UseVisualStyleBackColor = false;
            this.btnPreActivate.Click += new System.EventHandler(this.btnPreActivate_Click);
            // 
            // clpsGroupIPerCloud
            // 
            this.clpsGroupIPerCloud.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.clpsGroupIPerCloud.BackColor = System.Drawing.Color.FromArgb(210, 245, 253);
            this.clpsGroupIPerCloud.Collapsed = false;
            this.clpsGroupIPerCloud.Dock = System.Windows.Forms.DockStyle.Top;
            this.clpsGroupIPerCloud.Font = new System.Drawing.Font("Dosis", 9.749999F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.clpsGroupIPerCloud.Location = new System.Drawing.Point(0, 158);
            this.clpsGroupIPerCloud.Margin = new System.Windows.Forms.Padding(2);
            this.clpsGroupIPerCloud.Name = "clpsGroupIPerCloud";
            this.clpsGroupIPerCloud.Size = new System.Drawing.Size(1005, 23);
            this.clpsGroupIPerCloud.TabIndex = 105;
            this.clpsGroupIPerCloud.Title = "IPerCloud Management";
            this.clpsGroupIPerCloud.CollapsedChanged += new System.EventHandler(this.clpsLicenses_CollapsedChanged);
            // 
            // panelDummy2
            // 
            this.panelDummy2.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelDummy2.Location = new System.Drawing.Point(0, 150);
            this.panelDummy2.Name = "panelDummy2";
            this.panelDummy2.Size = new System.Drawing.Size(1005, 8);
            this.panelDummy2.TabIndex = 142;
            // 
            // panelUrmetCloud
            // 
            this.panelUrmetCloud.Controls.Add(this.btnEditProfile);
            this.panelUrmetCloud.Controls.Add(this.lblTxt1);
            this.panelUrmetCloud.Controls.Add(this.lblCloudStatus);
            this.panelUrmetCloud.Controls.Add(this.lblCloudStatusValue);
            this.panelUrmetCloud.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelUrmetCloud.Location = new System.Drawing.Point(0, 23);
            this.panelUrmetCloud.Margin = new System.Windows.Forms.Padding(2);
            this.panelUrmetCloud.Name = "panelUrmetCloud";
            this.panelUrmetCloud.Size = new System.Drawing.Size(1005, 127);
            this.panelUrmetCloud.TabIndex = 103;
            // 
            // btnEditProfile
            // 
            this.btnEditProfile.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnEditProfile.BackColor = System.Drawing.Color.LightGray;
            this.btnEditProfile.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(13, 203, 245);
            this.btnEditProfile.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnEditProfile.Font = new System.Drawing.Font("Dosis", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnEditProfile.ForeColor = System.Drawing.Color.Black;
            this.btnEditProfile.Location = new System.Drawing.Point(771, 11);
            this.btnEditProfile.Name = "btnEditProfile";
            this.btnEditProfile.Size = new System.Drawing.Size(218, 49);
            this.btnEditProfile.TabIndex = 149;
            this.btnEditProfile.Text = "Edit profile information";
            this.btnEditProfile.UseVisualStyleBackColor = false;
            this.btnEditProfile.Click += new System.EventHandler(this.btnEditProfile_Click);
            // 
            // lblTxt1
            // 
            this.lblTxt1.Location = new System.Drawing.Point(20, 46);
            this.lblTxt1.Name = "lblTxt1";
            this.lblTxt1.Size = new System.Drawing.Size(726, 69);
            this.lblTxt1.TabIndex = 147;
            this.lblTxt1.Text = "Log in to Urmet Cloud to be able to save and load your site projects on Urmet Cloud. Also, logging in is mandatory to pre-activate license cards.";
            // 
            // lblCloudStatus
            // 
            this.lblCloudStatus.AutoSize = true;
            this.lblCloudStatus.Font = new System.Drawing.Font("Dosis", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblCloudStatus.Location = new System.Drawing.Point(15, 11);
            this.lblCloudStatus.Name = "lblCloudStatus";
            this.lblCloudStatus.Size = new System.Drawing.Size(135, 26);
            this.lblCloudStatus.TabIndex = 146;
            this.lblCloudStatus.Text = "Current status:";
            // 
            // lblCloudStatusValue
            // 
            this.lblCloudStatusValue.AutoSize = true;
            this.lblCloudStatusValue.Location = new System.Drawing.Point(176, 11);
            this.lblCloudStatusValue.Name = "lblCloudStatusValue";
            this.lblCloudStatusValue.Size = new System.Drawing.Size(110, 26);
            this.lblCloudStatusValue.TabIndex = 145;
            this.lblCloudStatusValue.Text = "Not logged in";
            // 
            // clpsGroupUrmetCloud
            // 
            this.clpsGroupUrmetCloud.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.clpsGroupUrmetCloud.BackColor = System.Drawing.Color.FromArgb(210, 245, 253);
            this.clpsGroupUrmetCloud.Collapsed = false;
            this.clpsGroupUrmetCloud.Dock = System.Windows.Forms.DockStyle.Top;
            this.clpsGroupUrmetCloud.Font = new System.Drawing.Font("Dosis", 9.749999F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.clpsGroupUrmetCloud.Location = new System.Drawing.Point(0, 0);
            this.clpsGroupUrmetCloud.Margin = new System.Windows.Forms.Padding(2);
            this.clpsGroupUrmetCloud.Name = "clpsGroupUrmetCloud";
            this.clpsGroupUrmetCloud.Size = new System.Drawing.Size(1005, 23);
            this.clpsGroupUrmetCloud.TabIndex = 104;
            this.clpsGroupUrmetCloud.Title = "Urmet Cloud";
            this.clpsGroupUrmetCloud.CollapsedChanged += new System.EventHandler(this.clpsUrmetCloud_CollapsedChanged);
            // 
            // clpsGroupOwnership
            // 
            this.clpsGroupOwnership.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.clpsGroupOwnership.BackColor = System.Drawing.Color.FromArgb(210, 245, 253);
            this.clpsGroupOwnership.Collapsed = false;
            this.clpsGroupOwnership.Dock = System.Windows.Forms.DockStyle.Top;
            this.clpsGroupOwnership.Font = new System.Drawing.Font("Dosis", 9.749999F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.clpsGroupOwnership.Location = new System.Drawing.Point(0, 366);
            this.clpsGroupOwnership.Margin = new System.Windows.Forms.Padding(2);
            this.clpsGroupOwnership.Name = "clpsGroupOwnership";
            this.clpsGroupOwnership.Size = new System.Drawing.Size(1005, 23);
            this.clpsGroupOwnership.TabIndex = 144;
            this.clpsGroupOwnership.Title = "Site Ownership";
            this.clpsGroupOwnership.CollapsedChanged += new System.EventHandler(this.clpsGroupOwnership_CollapsedChanged);
            // 
            // panelOwnership
            // 
            this.panelOwnership.Controls.Add(this.groupBoxSiteInstaller);
            this.panelOwnership.Controls.Add(this.groupBoxSiteOwnership);
            this.panelOwnership.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelOwnership.Location = new System.Drawing.Point(0, 389);
            this.panelOwnership.Name = "panelOwnership";
            this.panelOwnership.Size = new System.Drawing.Size(1005, 218);
            this.panelOwnership.TabIndex = 158;
            // 
            // groupBoxSiteInstaller
            // 
            this.groupBoxSiteInstaller.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBoxSiteInstaller.Controls.Add(this.labelSiteInstallerTransferStatus2);
            this.groupBoxSiteInstaller.Controls.Add(this.btnRequestInstallerStatus);
            this.groupBoxSiteInstaller.Controls.Add(this.labelSiteInstallerTransferStatus);
            this.groupBoxSiteInstaller.Controls.Add(this.btnTransferInstaller);
            this.groupBoxSiteInstaller.Controls.Add(this.btnCancelInstallerRequest);
            this.groupBoxSiteInstaller.Controls.Add(this.btnCancelInstallerTransfer);
            this.groupBoxSiteInstaller.Location = new System.Drawing.Point(467, 5);
            this.groupBoxSiteInstaller.Name = "groupBoxSiteInstaller";
            this.groupBoxSiteInstaller.Size = new System.Drawing.Size(522, 210);
            this.groupBoxSiteInstaller.TabIndex = 159;
            this.groupBoxSiteInstaller.TabStop = false;
            this.groupBoxSiteInstaller.Text = "AUTHORIZED INSTALLER";
            // 
            // labelSiteInstallerTransferStatus2
            // 
            this.labelSiteInstallerTransferStatus2.Location = new System.Drawing.Point(10, 96);
            this.labelSiteInstallerTransferStatus2.Name = "labelSiteInstallerTransferStatus2";
            this.labelSiteInstallerTransferStatus2.Size = new System.Drawing.Size(442, 56);
            this.labelSiteInstallerTransferStatus2.TabIndex = 163;
            this.labelSiteInstallerTransferStatus2.Text = "---";
            this.labelSiteInstallerTransferStatus2.Visible = false;
            // 
            // btnRequestInstallerStatus
            // 
            this.btnRequestInstallerStatus.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.btnRequestInstallerStatus.BackColor = System.Drawing.Color.LightGray;
            this.btnRequestInstallerStatus.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(13, 203, 245);
            this.btnRequestInstallerStatus.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnRequestInstallerStatus.Font = new System.Drawing.Font("Dosis", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnRequestInstallerStatus.ForeColor = System.Drawing.Color.Black;
            this.btnRequestInstallerStatus.Location = new System.Drawing.Point(15, 86);
            this.btnRequestInstallerStatus.Name = "btnRequestInstallerStatus";
            this.btnRequestInstallerStatus.Size = new System.Drawing.Size(274, 49);
            this.btnRequestInstallerStatus.TabIndex = 159;
            this.btnRequestInstallerStatus.Text = "Request site installer status to Building Manager";
            this.btnRequestInstallerStatus.UseVisualStyleBackColor = false;
            this.btnRequestInstallerStatus.Click += new System.EventHandler(this.btnRequestInstallerStatus_Click);
            // 
            // labelSiteInstallerTransferStatus
            // 
            this.labelSiteInstallerTransferStatus.Location = new System.Drawing.Point(10, 40);
            this.labelSiteInstallerTransferStatus.Name = "labelSiteInstallerTransferStatus";
            this.labelSiteInstallerTransferStatus.Size = new System.Drawing.Size(493, 56);
            this.labelSiteInstallerTransferStatus.TabIndex = 158;
            this.labelSiteInstallerTransferStatus.Text = "You are the authorized site installer";
            // 
            // btnTransferInstaller
            // 
            this.btnTransferInstaller.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.btnTransferInstaller.BackColor = System.Drawing.Color.LightGray;
            this.btnTransferInstaller.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(13, 203, 245);
            this.btnTransferInstaller.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnTransferInstaller.Font = new System.Drawing.Font("Dosis", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnTransferInstaller.ForeColor = System.Drawing.Color.Black;
            this.btnTransferInstaller.Location = new System.Drawing.Point(15, 153);
            this.btnTransferInstaller.Name = "btnTransferInstaller";
            this.btnTransferInstaller.Size = new System.Drawing.Size(501, 51);
            this.btnTransferInstaller.TabIndex = 160;
            this.btnTransferInstaller.Text = "Transfer site to a new installer";
            this.btnTransferInstaller.UseVisualStyleBackColor = false;
            this.btnTransferInstaller.Click += new System.EventHandler(this.btnTransferInstaller_Click);
            // 
            // btnCancelInstallerRequest
            // 
            this.btnCancelInstallerRequest.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancelInstallerRequest.BackColor = System.Drawing.Color.LightGray;
            this.btnCancelInstallerRequest.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(13, 203, 245);
            this.btnCancelInstallerRequest.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnCancelInstallerRequest.Font = new System.Drawing.Font("Dosis", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnCancelInstallerRequest.ForeColor = System.Drawing.Color.Black;
            this.btnCancelInstallerRequest.Location = new System.Drawing.Point(421, 28);
            this.btnCancelInstallerRequest.Name = "btnCancelInstallerRequest";
            this.btnCancelInstallerRequest.Size = new System.Drawing.Size(95, 51);
            this.btnCancelInstallerRequest.TabIndex = 162;
            this.btnCancelInstallerRequest.Text = "Cancel installer request";
            this.btnCancelInstallerRequest.UseVisualStyleBackColor = false;
            this.btnCancelInstallerRequest.Click += new System.EventHandler(this.btnCancelInstallerRequest_Click);
            // 
            // btnCancelInstallerTransfer
            // 
            this.btnCancelInstallerTransfer.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancelInstallerTransfer.BackColor = System.Drawing.Color.LightGray;
            this.btnCancelInstallerTransfer.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(13, 203, 245);
            this.btnCancelInstallerTransfer.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnCancelInstallerTransfer.Font = new System.Drawing.Font("Dosis", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnCancelInstallerTransfer.ForeColor = System.Drawing.Color.Black;
            this.btnCancelInstallerTransfer.Location = new System.Drawing.Point(15, 153);
            this.btnCancelInstallerTransfer.Name = "btnCancelInstallerTransfer";
            this.btnCancelInstallerTransfer.Size = new System.Drawing.Size(501, 51);
            this.btnCancelInstallerTransfer.TabIndex = 161;
            this.btnCancelInstallerTransfer.Text = "Cancel installer transfer";
            this.btnCancelInstallerTransfer.UseVisualStyleBackColor = false;
            this.btnCancelInstallerTransfer.Click += new System.EventHandler(this.btnCancelInstallerTransfer_Click);
            // 
            // groupBoxSiteOwnership
            // 
            this.groupBoxSiteOwnership.Controls.Add(this.btnTransferSite);
            this.groupBoxSiteOwnership.Controls.Add(this.btnCancelSiteTransfer);
            this.groupBoxSiteOwnership.Controls.Add(this.labelSiteTransferStatus);
            this.groupBoxSiteOwnership.Location = new System.Drawing.Point(11, 5);
            this.groupBoxSiteOwnership.Name = "groupBoxSiteOwnership";
            this.groupBoxSiteOwnership.Size = new System.Drawing.Size(446, 210);
            this.groupBoxSiteOwnership.TabIndex = 158;
            this.groupBoxSiteOwnership.TabStop = false;
            this.groupBoxSiteOwnership.Text = "SITE OWNERSHIP";
            // 
            // btnTransferSite
            // 
            this.btnTransferSite.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.btnTransferSite.BackColor = System.Drawing.Color.LightGray;
            this.btnTransferSite.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(13, 203, 245);
            this.btnTransferSite.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnTransferSite.Font = new System.Drawing.Font("Dosis", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnTransferSite.ForeColor = System.Drawing.Color.Black;
            this.btnTransferSite.Location = new System.Drawing.Point(9, 155);
            this.btnTransferSite.Name = "btnTransferSite";
            this.btnTransferSite.Size = new System.Drawing.Size(426, 49);
            this.btnTransferSite.TabIndex = 153;
            this.btnTransferSite.Text = "Transfer site ownership to Building Manager";
            this.btnTransferSite.UseVisualStyleBackColor = false;
            this.btnTransferSite.Click += new System.EventHandler(this.btnTransferSite_Click);
            // 
            // btnCancelSiteTransfer
            // 
            this.btnCancelSiteTransfer.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancelSiteTransfer.BackColor = System.Drawing.Color.LightGray;
            this.btnCancelSiteTransfer.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(13, 203, 245);
            this.btnCancelSiteTransfer.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnCancelSiteTransfer.Font = new System.Drawing.Font("Dosis", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnCancelSiteTransfer.ForeColor = System.Drawing.Color.Black;
            this.btnCancelSiteTransfer.Location = new System.Drawing.Point(9, 155);
            this.btnCancelSiteTransfer.Name = "btnCancelSiteTransfer";
            this.btnCancelSiteTransfer.Size = new System.Drawing.Size(426, 49);
            this.btnCancelSiteTransfer.TabIndex = 156;
            this.btnCancelSiteTransfer.Text = "Cancel site transfer";
            this.btnCancelSiteTransfer.UseVisualStyleBackColor = false;
            this.btnCancelSiteTransfer.Visible = false;
            this.btnCancelSiteTransfer.Click += new System.EventHandler(this.btnCancelSiteTransfer_Click);
            // 
            // labelSiteTransferStatus
            // 
            this.labelSiteTransferStatus.Location = new System.Drawing.Point(9, 39);
            this.labelSiteTransferStatus.Name = "labelSiteTransferStatus";
            this.labelSiteTransferStatus.Size = new System.Drawing.Size(426, 74);
            this.labelSiteTransferStatus.TabIndex = 154;
            this.labelSiteTransferStatus.Text = "Configuration not yet distributed";
            // 
            // usrPanelCloud
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(10F, 26F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScroll = true;
            this.Controls.Add(this.panelOwnership);
            this.Controls.Add(this.clpsGroupOwnership);
            this.Controls.Add(this.panelDummy3);
            this.Controls.Add(this.panelLicenses);
            this.Controls.Add(this.clpsGroupIPerCloud);
            this.Controls.Add(this.panelDummy2);
            this.Controls.Add(this.panelUrmetCloud);
            this.Controls.Add(this.clpsGroupUrmetCloud);
            this.Font = new System.Drawing.Font("Dosis", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "usrPanelCloud";
            this.Size = new System.Drawing.Size(1005, 607);
            this.Load += new System.EventHandler(this.usrPanelCloud_Load);
            this.VisibleChanged += new System.EventHandler(this.usrPanelCloud_VisibleChanged);
            this.Resize += new System.EventHandler(this.usrPanelCloud_Resize);
            this.panelLicenses.ResumeLayout(false);
            this.panelLicenses.PerformLayout();
            this.panelUrmetCloud.ResumeLayout(false);
            this.panelUrmetCloud.PerformLayout();
            this.panelOwnership.ResumeLayout(false);
            this.groupBoxSiteInstaller.ResumeLayout(false);
            this.groupBoxSiteOwnership.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Panel panelUrmetCloud;
        private ZalneTro.StyledCollapseTitleBar clpsGroupUrmetCloud;
        private ZalneTro.StyledCollapseTitleBar clpsGroupIPerCloud;
        private System.Windows.Forms.Panel panelDummy2;
        private System.Windows.Forms.Panel panelDummy3;
        private System.Windows.Forms.Panel panelLicenses;
        private ZalneTro.StyledButton1 btnEditProfile;
        private System.Windows.Forms.Label lblTxt1;
        private ZalneTro.StyledLabel1 lblCloudStatus;
        private System.Windows.Forms.Label lblCloudStatusValue;
        private System.Windows.Forms.Label lblTxt2;
        private System.Windows.Forms.Label lblIpercloudStatusValue;
        private ZalneTro.StyledLabel1 lblSiteStatus;
        private ZalneTro.StyledButton1 btnPreActivate;
        private ZalneTro.StyledButton1 btnLicenseUsageHistory;
        private ZalneTro.StyledButton1 btnAvatarTestModeQRCode;
        private ZalneTro.StyledCollapseTitleBar clpsGroupOwnership;
        private System.Windows.Forms.Panel panelOwnership;
        private System.Windows.Forms.GroupBox groupBoxSiteInstaller;
        private ZalneTro.StyledButton1 btnRequestInstallerStatus;
        private System.Windows.Forms.Label labelSiteInstallerTransferStatus;
        private System.Windows.Forms.GroupBox groupBoxSiteOwnership;
        private ZalneTro.StyledButton1 btnTransferSite;
        private ZalneTro.StyledButton1 btnCancelSiteTransfer;
        private System.Windows.Forms.Label labelSiteTransferStatus;
        private ZalneTro.StyledButton1 btnTransferInstaller;
        private ZalneTro.StyledButton1 btnCancelInstallerTransfer;
        private ZalneTro.StyledButton1 btnCancelInstallerRequest;
        private System.Windows.Forms.Label labelSiteInstallerTransferStatus2;
    }
}
