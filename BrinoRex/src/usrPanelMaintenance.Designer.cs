namespace BrinoRex
{
    partial class usrPanelMaintenance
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

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(usrPanelMaintenance));
            this.panelServerSelection = new System.Windows.Forms.Panel();
            this.lblFUPDescr = new System.Windows.Forms.Label();
            this.btnPerformFUP = new ZalneTro.StyledButton1();
            this.lblFUP = new ZalneTro.StyledLabel1();
            this.btnMulticastReboot = new ZalneTro.StyledButton1();
            this.lblNumberOfConfiguredDevices = new System.Windows.Forms.Label();
            this.buttonEraseConfigOnAllDevices = new ZalneTro.StyledButton1();
            this.lblSiteConfigurationDescription = new System.Windows.Forms.Label();
            this.lblSiteConfiguration = new ZalneTro.StyledLabel1();
            this.lblSiteConfigurationInfo = new System.Windows.Forms.Label();
            this.lblWarning = new System.Windows.Forms.Label();
            this.btnSetServerlessMode = new ZalneTro.StyledButton1();
            this.lblSystemDescription = new System.Windows.Forms.Label();
            this.lblSystem = new ZalneTro.StyledLabel1();
            this.lblSystemMode = new System.Windows.Forms.Label();
            this.clpsGroupSystem = new ZalneTro.StyledCollapseTitleBar();
            this.panelServerSelection.SuspendLayout();
            this.SuspendLayout();
            // 
            // panelServerSelection
            // 
            this.panelServerSelection.Controls.Add(this.lblFUPDescr);
            this.panelServerSelection.Controls.Add(this.btnPerformFUP);
            this.panelServerSelection.Controls.Add(this.lblFUP);
            this.panelServerSelection.Controls.Add(this.btnMulticastReboot);
            this.panelServerSelection.Controls.Add(this.lblNumberOfConfiguredDevices);
            this.panelServerSelection.Controls.Add(this.buttonEraseConfigOnAllDevices);
            this.panelServerSelection.Controls.Add(this.lblSiteConfigurationDescription);
            this.panelServerSelection.Controls.Add(this.lblSiteConfiguration);
            this.panelServerSelection.Controls.Add(this.lblSiteConfigurationInfo);
            this.panelServerSelection.Controls.Add(this.lblWarning);
            this.panelServerSelection.Controls.Add(this.btnSetServerlessMode);
            this.panelServerSelection.Controls.Add(this.lblSystemDescription);
            this.panelServerSelection.Controls.Add(this.lblSystem);
            this.panelServerSelection.Controls.Add(this.lblSystemMode);
            this.panelServerSelection.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelServerSelection.Location = new System.Drawing.Point(0, 23);
            this.panelServerSelection.Name = "panelServerSelection";
            this.panelServerSelection.Size = new System.Drawing.Size(903, 510);
            this.panelServerSelection.TabIndex = 137;
            // 
            // lblFUPDescr
            // 
            this.lblFUPDescr.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.lblFUPDescr.Location = new System.Drawing.Point(16, 391);
            this.lblFUPDescr.Name = "lblFUPDescr";
            this.lblFUPDescr.Size = new System.Drawing.Size(635, 66);
            this.lblFUPDescr.TabIndex = 156;
            this.lblFUPDescr.Text = "Devices on system are updated to the latest available firmware version.";
            // 
            // btnPerformFUP
            // 
            this.btnPerformFUP.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnPerformFUP.BackColor = System.Drawing.Color.LightGray;
            this.btnPerformFUP.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(13)))), ((int)(((byte)(203)))), ((int)(((byte)(245)))));
            this.btnPerformFUP.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnPerformFUP.Font = new System.Drawing.Font("Dosis", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnPerformFUP.ForeColor = System.Drawing.Color.Black;
            this.btnPerformFUP.Location = new System.Drawing.Point(657, 391);
            this.btnPerformFUP.Name = "btnPerformFUP";
            this.btnPerformFUP.Size = new System.Drawing.Size(218, 49);
            this.btnPerformFUP.TabIndex = 155;
            this.btnPerformFUP.Text = "Perform firmware upgrade";
            this.btnPerformFUP.UseVisualStyleBackColor = false;
            this.btnPerformFUP.Click += new System.EventHandler(this.btnPerformFUP_Click);
            // 
            // lblFUP
            // 
            this.lblFUP.AutoSize = true;
            this.lblFUP.Font = new System.Drawing.Font("Dosis", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblFUP.Location = new System.Drawing.Point(16, 361);
            this.lblFUP.Name = "lblFUP";
            this.lblFUP.Size = new System.Drawing.Size(135, 21);
            this.lblFUP.TabIndex = 152;
            this.lblFUP.Text = "Firmware upgrade:";
            // 
            // btnMulticastReboot
            // 
            this.btnMulticastReboot.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnMulticastReboot.BackColor = System.Drawing.Color.LightGray;
            this.btnMulticastReboot.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(13)))), ((int)(((byte)(203)))), ((int)(((byte)(245)))));
            this.btnMulticastReboot.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnMulticastReboot.Font = new System.Drawing.Font("Dosis", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnMulticastReboot.ForeColor = System.Drawing.Color.Black;
            this.btnMulticastReboot.Location = new System.Drawing.Point(657, 302);
            this.btnMulticastReboot.Name = "btnMulticastReboot";
            this.btnMulticastReboot.Size = new System.Drawing.Size(218, 49);
            this.btnMulticastReboot.TabIndex = 151;
            this.btnMulticastReboot.Text = "Reboot all devices on site";
            this.btnMulticastReboot.UseVisualStyleBackColor = false;
            this.btnMulticastReboot.Click += new System.EventHandler(this.btnMulticastReboot_Click);
            // 
            // lblNumberOfConfiguredDevices
            // 
            this.lblNumberOfConfiguredDevices.AutoSize = true;
            this.lblNumberOfConfiguredDevices.Font = new System.Drawing.Font("Dosis", 12F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblNumberOfConfiguredDevices.Location = new System.Drawing.Point(16, 259);
            this.lblNumberOfConfiguredDevices.Name = "lblNumberOfConfiguredDevices";
            this.lblNumberOfConfiguredDevices.Size = new System.Drawing.Size(193, 21);
            this.lblNumberOfConfiguredDevices.TabIndex = 150;
            this.lblNumberOfConfiguredDevices.Text = "Number of configured devices:";
            // 
            // buttonEraseConfigOnAllDevices
            // 
            this.buttonEraseConfigOnAllDevices.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonEraseConfigOnAllDevices.BackColor = System.Drawing.Color.LightGray;
            this.buttonEraseConfigOnAllDevices.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(13)))), ((int)(((byte)(203)))), ((int)(((byte)(245)))));
            this.buttonEraseConfigOnAllDevices.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.buttonEraseConfigOnAllDevices.Font = new System.Drawing.Font("Dosis", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonEraseConfigOnAllDevices.ForeColor = System.Drawing.Color.Black;
            this.buttonEraseConfigOnAllDevices.Location = new System.Drawing.Point(657, 247);
            this.buttonEraseConfigOnAllDevices.Name = "buttonEraseConfigOnAllDevices";
            this.buttonEraseConfigOnAllDevices.Size = new System.Drawing.Size(218, 49);
            this.buttonEraseConfigOnAllDevices.TabIndex = 149;
            this.buttonEraseConfigOnAllDevices.Text = "Erase Configuration on all devices";
            this.buttonEraseConfigOnAllDevices.UseVisualStyleBackColor = false;
            this.buttonEraseConfigOnAllDevices.Click += new System.EventHandler(this.buttonEraseConfigOnAllDevices_Click);
            // 
            // lblSiteConfigurationDescription
            // 
            this.lblSiteConfigurationDescription.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.lblSiteConfigurationDescription.Location = new System.Drawing.Point(16, 216);
            this.lblSiteConfigurationDescription.Name = "lblSiteConfigurationDescription";
            this.lblSiteConfigurationDescription.Size = new System.Drawing.Size(859, 38);
            this.lblSiteConfigurationDescription.TabIndex = 148;
            this.lblSiteConfigurationDescription.Text = "To import a totally different configuration on this site, first you have to erase current configuration on all devicess.";
            // 
            // lblSiteConfiguration
            // 
            this.lblSiteConfiguration.AutoSize = true;
            this.lblSiteConfiguration.Font = new System.Drawing.Font("Dosis", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblSiteConfiguration.Location = new System.Drawing.Point(16, 183);
            this.lblSiteConfiguration.Name = "lblSiteConfiguration";
            this.lblSiteConfiguration.Size = new System.Drawing.Size(133, 21);
            this.lblSiteConfiguration.TabIndex = 147;
            this.lblSiteConfiguration.Text = "Site Configuration:";
            // 
            // lblSiteConfigurationInfo
            // 
            this.lblSiteConfigurationInfo.AutoSize = true;
            this.lblSiteConfigurationInfo.Location = new System.Drawing.Point(299, 183);
            this.lblSiteConfigurationInfo.Name = "lblSiteConfigurationInfo";
            this.lblSiteConfigurationInfo.Size = new System.Drawing.Size(195, 21);
            this.lblSiteConfigurationInfo.TabIndex = 146;
            this.lblSiteConfigurationInfo.Text = "Created on... Last modified on...";
            // 
            // lblWarning
            // 
            this.lblWarning.AutoSize = true;
            this.lblWarning.Font = new System.Drawing.Font("Dosis", 12F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblWarning.Location = new System.Drawing.Point(16, 135);
            this.lblWarning.Name = "lblWarning";
            this.lblWarning.Size = new System.Drawing.Size(345, 21);
            this.lblWarning.TabIndex = 145;
            this.lblWarning.Text = "Warning: some devices are using server-managed mode!";
            // 
            // btnSetServerlessMode
            // 
            this.btnSetServerlessMode.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnSetServerlessMode.BackColor = System.Drawing.Color.LightGray;
            this.btnSetServerlessMode.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(13)))), ((int)(((byte)(203)))), ((int)(((byte)(245)))));
            this.btnSetServerlessMode.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnSetServerlessMode.Font = new System.Drawing.Font("Dosis", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnSetServerlessMode.ForeColor = System.Drawing.Color.Black;
            this.btnSetServerlessMode.Location = new System.Drawing.Point(657, 107);
            this.btnSetServerlessMode.Name = "btnSetServerlessMode";
            this.btnSetServerlessMode.Size = new System.Drawing.Size(218, 49);
            this.btnSetServerlessMode.TabIndex = 144;
            this.btnSetServerlessMode.Text = "Set Serverless Mode";
            this.btnSetServerlessMode.UseVisualStyleBackColor = false;
            this.btnSetServerlessMode.Click += new System.EventHandler(this.btnSetServerlessMode_Click);
            // 
            // lblSystemDescription
            // 
            this.lblSystemDescription.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.lblSystemDescription.Location = new System.Drawing.Point(16, 49);
            this.lblSystemDescription.Name = "lblSystemDescription";
            this.lblSystemDescription.Size = new System.Drawing.Size(859, 70);
            this.lblSystemDescription.TabIndex = 143;
            this.lblSystemDescription.Text = resources.GetString("lblSystemDescription.Text");
            // 
            // lblSystem
            // 
            this.lblSystem.AutoSize = true;
            this.lblSystem.Font = new System.Drawing.Font("Dosis", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblSystem.Location = new System.Drawing.Point(16, 16);
            this.lblSystem.Name = "lblSystem";
            this.lblSystem.Size = new System.Drawing.Size(150, 21);
            this.lblSystem.TabIndex = 142;
            this.lblSystem.Text = "System Architecture:";
            // 
            // lblSystemMode
            // 
            this.lblSystemMode.AutoSize = true;
            this.lblSystemMode.Location = new System.Drawing.Point(299, 16);
            this.lblSystemMode.Name = "lblSystemMode";
            this.lblSystemMode.Size = new System.Drawing.Size(71, 21);
            this.lblSystemMode.TabIndex = 141;
            this.lblSystemMode.Text = "Serverless";
            // 
            // clpsGroupSystem
            // 
            this.clpsGroupSystem.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.clpsGroupSystem.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(210)))), ((int)(((byte)(245)))), ((int)(((byte)(253)))));
            this.clpsGroupSystem.Collapsed = false;
            this.clpsGroupSystem.Dock = System.Windows.Forms.DockStyle.Top;
            this.clpsGroupSystem.Font = new System.Drawing.Font("Dosis", 9.749999F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.clpsGroupSystem.Location = new System.Drawing.Point(0, 0);
            this.clpsGroupSystem.Margin = new System.Windows.Forms.Padding(2);
            this.clpsGroupSystem.Name = "clpsGroupSystem";
            this.clpsGroupSystem.Size = new System.Drawing.Size(903, 23);
            this.clpsGroupSystem.TabIndex = 135;
            this.clpsGroupSystem.Title = "System";
            // 
            // usrPanelMaintenance
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 21F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScroll = true;
            this.Controls.Add(this.panelServerSelection);
            this.Controls.Add(this.clpsGroupSystem);
            this.Font = new System.Drawing.Font("Dosis", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "usrPanelMaintenance";
            this.Size = new System.Drawing.Size(903, 601);
            this.Load += new System.EventHandler(this.usrPanelMaintenance_Load);
            this.VisibleChanged += new System.EventHandler(this.usrPanelMaintenance_VisibleChanged);
            this.panelServerSelection.ResumeLayout(false);
            this.panelServerSelection.PerformLayout();
            this.ResumeLayout(false);
        }

        private ZalneTro.StyledCollapseTitleBar clpsGroupSystem;
        private System.Windows.Forms.Panel panelServerSelection;
        private System.Windows.Forms.Label lblSystemMode;
        private ZalneTro.StyledButton1 btnSetServerlessMode;
        private System.Windows.Forms.Label lblSystemDescription;
        private ZalneTro.StyledLabel1 lblSystem;
        private System.Windows.Forms.Label lblWarning;
        private System.Windows.Forms.Label lblNumberOfConfiguredDevices;
        private ZalneTro.StyledButton1 buttonEraseConfigOnAllDevices;
        private System.Windows.Forms.Label lblSiteConfigurationDescription;
        private ZalneTro.StyledLabel1 lblSiteConfiguration;
        private System.Windows.Forms.Label lblSiteConfigurationInfo;
        private ZalneTro.StyledButton1 btnMulticastReboot;
        private ZalneTro.StyledLabel1 lblFUP;
        private System.Windows.Forms.Label lblFUPDescr;
        private ZalneTro.StyledButton1 btnPerformFUP;
    }
}
