namespace BrinoRex
{
    partial class usrPanelConfiguration
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.label17 = new System.Windows.Forms.Label();
            this.label19 = new System.Windows.Forms.Label();
            this.label20 = new System.Windows.Forms.Label();
            this.label21 = new System.Windows.Forms.Label();
            this.lblTimeLeftLabel = new System.Windows.Forms.Label();
            this.lblTimeLeft = new System.Windows.Forms.Label();
            this.pnlGroupConfiguration = new System.Windows.Forms.Panel();
            this.buttonCMMExport = new ZalneTro.StyledButton1();
            this.buttonAbort = new ZalneTro.StyledButton1();
            this.lblCreationTimestamp = new System.Windows.Forms.Label();
            this.lblCreated = new System.Windows.Forms.Label();
            this.btnCfgDistShowDevicesWithNewConfiguration = new ZalneTro.StyledButton1();
            this.prgDistributionStatus = new ZalneTro.StyledProgressBar1();
            this.btnCfgDistShowDevicesWaitingForConfiguration = new ZalneTro.StyledButton1();
            this.lblDvcConfigOlder = new ZalneTro.StyledLabel1();
            this.lblFilePath = new System.Windows.Forms.Label();
            this.btnCfgDistShowDevicesNotInConfiguration = new ZalneTro.StyledButton1();
            this.lblTimestamp = new System.Windows.Forms.Label();
            this.btnCfgDistShowDevicesConfigured = new ZalneTro.StyledButton1();
            this.lblNLM = new System.Windows.Forms.Label();
            this.btnEdit = new ZalneTro.StyledButton1();
            this.lblDvcConfigNew = new ZalneTro.StyledLabel1();
            this.btnApply = new ZalneTro.StyledButton1();
            this.lblDvcConfigSame = new ZalneTro.StyledLabel1();
            this.lblDvcConfigNot = new ZalneTro.StyledLabel1();
            this.label18 = new System.Windows.Forms.Label();
            this.lblDvcConfigTot = new ZalneTro.StyledLabel1();
            this.pnlPad1 = new System.Windows.Forms.Panel();
            this.pnlGroupImport = new System.Windows.Forms.Panel();
            this.label1 = new System.Windows.Forms.Label();
            this.btnCreateNewConfiguration = new ZalneTro.StyledButton1();
            this.btnImportFromSystem = new ZalneTro.StyledButton1();
            this.lblConfigurationAligned = new System.Windows.Forms.Label();
            this.label13 = new System.Windows.Forms.Label();
            this.lblConfiguration = new System.Windows.Forms.Label();
            this.btnImportFromFile = new ZalneTro.StyledButton1();
            this.clpsGroupConfiguration = new ZalneTro.StyledCollapseTitleBar();
            this.clpsGroupImport = new ZalneTro.StyledCollapseTitleBar();
            this.pnlGroupConfiguration.SuspendLayout();
            this.pnlGroupImport.SuspendLayout();
            this.SuspendLayout();
            // 
            // label17
            // 
            this.label17.AutoSize = true;
            this.label17.Font = new System.Drawing.Font("Dosis", 9.749999F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label17.Location = new System.Drawing.Point(13, 146);
            this.label17.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label17.Name = "label17";
            this.label17.Size = new System.Drawing.Size(115, 23);
            this.label17.TabIndex = 79;
            this.label17.Text = "Involved devices";
            // 
            // label19
            // 
            this.label19.AutoSize = true;
            this.label19.Font = new System.Drawing.Font("Dosis", 9.749999F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label19.Location = new System.Drawing.Point(13, 214);
            this.label19.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label19.Name = "label19";
            this.label19.Size = new System.Drawing.Size(186, 23);
            this.label19.TabIndex = 72;
            this.label19.Text = "Devices not in configuration";
            // 
            // label20
            // 
            this.label20.AutoSize = true;
            this.label20.Font = new System.Drawing.Font("Dosis", 9.749999F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label20.Location = new System.Drawing.Point(13, 250);
            this.label20.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label20.Name = "label20";
            this.label20.Size = new System.Drawing.Size(218, 23);
            this.label20.TabIndex = 73;
            this.label20.Text = "Devices waiting for configuration";
            // 
            // label21
            // 
            this.label21.AutoSize = true;
            this.label21.Font = new System.Drawing.Font("Dosis", 9.749999F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label21.Location = new System.Drawing.Point(13, 285);
            this.label21.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label21.Name = "label21";
            this.label21.Size = new System.Drawing.Size(232, 23);
            this.label21.TabIndex = 74;
            this.label21.Text = "Devices with a newer configuration";
            // 
            // lblTimeLeftLabel
            // 
            this.lblTimeLeftLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lblTimeLeftLabel.AutoSize = true;
            this.lblTimeLeftLabel.Font = new System.Drawing.Font("Dosis", 9.749999F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblTimeLeftLabel.Location = new System.Drawing.Point(13, 101);
            this.lblTimeLeftLabel.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblTimeLeftLabel.Name = "lblTimeLeftLabel";
            this.lblTimeLeftLabel.Size = new System.Drawing.Size(165, 23);
            this.lblTimeLeftLabel.TabIndex = 87;
            this.lblTimeLeftLabel.Text = "Estimated max time left:";
            // 
            // lblTimeLeft
            // 
            this.lblTimeLeft.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lblTimeLeft.Font = new System.Drawing.Font("Dosis", 9.749999F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblTimeLeft.Location = new System.Drawing.Point(147, 96);
            this.lblTimeLeft.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblTimeLeft.Name = "lblTimeLeft";
            this.lblTimeLeft.Size = new System.Drawing.Size(75, 30);
            this.lblTimeLeft.TabIndex = 88;
            this.lblTimeLeft.Text = "- - -";
            this.lblTimeLeft.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.lblTimeLeft.Visible = false;
            // 
            // pnlGroupConfiguration
            // 
            this.pnlGroupConfiguration.Controls.Add(this.buttonCMMExport);
            this.pnlGroupConfiguration.Controls.Add(this.buttonAbort);
            this.pnlGroupConfiguration.Controls.Add(this.lblCreationTimestamp);
            this.pnlGroupConfiguration.Controls.Add(this.lblCreated);
            this.pnlGroupConfiguration.Controls.Add(this.btnCfgDistShowDevicesWithNewConfiguration);
            this.pnlGroupConfiguration.Controls.Add(this.prgDistributionStatus);
            this.pnlGroupConfiguration.Controls.Add(this.label17);
            this.pnlGroupConfiguration.Controls.Add(this.btnCfgDistShowDevicesWaitingForConfiguration);
            this.pnlGroupConfiguration.Controls.Add(this.lblTimeLeftLabel);
            this.pnlGroupConfiguration.Controls.Add(this.lblDvcConfigOlder);
            this.pnlGroupConfiguration.Controls.Add(this.lblFilePath);
            this.pnlGroupConfiguration.Controls.Add(this.btnCfgDistShowDevicesNotInConfiguration);
            this.pnlGroupConfiguration.Controls.Add(this.lblTimeLeft);
            this.pnlGroupConfiguration.Controls.Add(this.label19);
            this.pnlGroupConfiguration.Controls.Add(this.lblTimestamp);
            this.pnlGroupConfiguration.Controls.Add(this.btnCfgDistShowDevicesConfigured);
            this.pnlGroupConfiguration.Controls.Add(this.lblNLM);
            this.pnlGroupConfiguration.Controls.Add(this.label20);
            this.pnlGroupConfiguration.Controls.Add(this.btnEdit);
            this.pnlGroupConfiguration.Controls.Add(this.lblDvcConfigNew);
            this.pnlGroupConfiguration.Controls.Add(this.btnApply);
            this.pnlGroupConfiguration.Controls.Add(this.label21);
            this.pnlGroupConfiguration.Controls.Add(this.lblDvcConfigSame);
            this.pnlGroupConfiguration.Controls.Add(this.lblDvcConfigNot);
            this.pnlGroupConfiguration.Controls.Add(this.label18);
            this.pnlGroupConfiguration.Controls.Add(this.lblDvcConfigTot);
            this.pnlGroupConfiguration.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlGroupConfiguration.Location = new System.Drawing.Point(0, 104);
            this.pnlGroupConfiguration.Margin = new System.Windows.Forms.Padding(2);
            this.pnlGroupConfiguration.Name = "pnlGroupConfiguration";
            this.pnlGroupConfiguration.Size = new System.Drawing.Size(825, 367);
            this.pnlGroupConfiguration.TabIndex = 97;
            // 
            // buttonCMMExport
            // 
            this.buttonCMMExport.BackColor = System.Drawing.Color.White;
            this.buttonCMMExport.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.buttonCMMExport.Font = new System.Drawing.Font("Dosis", 9.749999F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonCMMExport.ForeColor = System.Drawing.Color.Black;
            this.buttonCMMExport.Location = new System.Drawing.Point(607, 272);
            this.buttonCMMExport.Margin = new System.Windows.Forms.Padding(2);
            this.buttonCMMExport.Name = "buttonCMMExport";
            this.buttonCMMExport.Size = new System.Drawing.Size(210, 31);
            this.buttonCMMExport.TabIndex = 92;
            this.buttonCMMExport.Text = "Export site data for CallMe Manager";
            this.buttonCMMExport.UseVisualStyleBackColor = true;
            this.buttonCMMExport.Click += new System.EventHandler(this.buttonCMMExport_Click);
            // 
            // buttonAbort
            // 
            this.buttonAbort.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.buttonAbort.BackColor = System.Drawing.Color.White;
            this.buttonAbort.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.buttonAbort.Font = new System.Drawing.Font("Dosis", 9.749999F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonAbort.ForeColor = System.Drawing.Color.Black;
            this.buttonAbort.Location = new System.Drawing.Point(718, 95);
            this.buttonAbort.Margin = new System.Windows.Forms.Padding(2);
            this.buttonAbort.Name = "buttonAbort";
            this.buttonAbort.Size = new System.Drawing.Size(99, 31);
            this.buttonAbort.TabIndex = 91;
            this.buttonAbort.Text = "Cancel";
            this.buttonAbort.UseVisualStyleBackColor = true;
            this.buttonAbort.Click += new System.EventHandler(this.buttonAbort_Click);
            // 
            // lblCreationTimestamp
            // 
            this.lblCreationTimestamp.Font = new System.Drawing.Font("Dosis", 9.749999F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblCreationTimestamp.Location = new System.Drawing.Point(469, 6);
            this.lblCreationTimestamp.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblCreationTimestamp.Name = "lblCreationTimestamp";
            this.lblCreationTimestamp.Size = new System.Drawing.Size(124, 18);
            this.lblCreationTimestamp.TabIndex = 90;
            this.lblCreationTimestamp.Text = "- - -";
            this.lblCreationTimestamp.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // lblCreated
            // 
            this.lblCreated.AutoSize = true;
            this.lblCreated.Font = new System.Drawing.Font("Dosis", 9.749999F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblCreated.Location = new System.Drawing.Point(403, 6);
            this.lblCreated.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblCreated.Name = "lblCreated";
            this.lblCreated.Size = new System.Drawing.Size(80, 23);
            this.lblCreated.TabIndex = 89;
            this.lblCreated.Text = "Created on";
            // 
            // btnCfgDistShowDevicesWithNewConfiguration
            // 
            this.btnCfgDistShowDevicesWithNewConfiguration.BackColor = System.Drawing.Color.White;
            this.btnCfgDistShowDevicesWithNewConfiguration.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnCfgDistShowDevicesWithNewConfiguration.Font = new System.Drawing.Font("Dosis", 9.749999F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnCfgDistShowDevicesWithNewConfiguration.ForeColor = System.Drawing.Color.Black;
            this.btnCfgDistShowDevicesWithNewConfiguration.Location = new System.Drawing.Point(394, 272);
            this.btnCfgDistShowDevicesWithNewConfiguration.Margin = new System.Windows.Forms.Padding(2);
            this.btnCfgDistShowDevicesWithNewConfiguration.Name = "btnCfgDistShowDevicesWithNewConfiguration";
            this.btnCfgDistShowDevicesWithNewConfiguration.Size = new System.Drawing.Size(77, 31);
            this.btnCfgDistShowDevicesWithNewConfiguration.TabIndex = 84;
            this.btnCfgDistShowDevicesWithNewConfiguration.Text = "show";
            this.btnCfgDistShowDevicesWithNewConfiguration.UseVisualStyleBackColor = true;
            this.btnCfgDistShowDevicesWithNewConfiguration.Click += new System.EventHandler(this.btnCfgDistShowDevicesWithNewConfiguration_Click);
            // 
            // prgDistributionStatus
            // 
            this.prgDistributionStatus.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.prgDistributionStatus.Error = false;
            this.prgDistributionStatus.Location = new System.Drawing.Point(229, 96);
            this.prgDistributionStatus.Margin = new System.Windows.Forms.Padding(2);
            this.prgDistributionStatus.Name = "prgDistributionStatus";
            this.prgDistributionStatus.Size = new System.Drawing.Size(477, 30);
            this.prgDistributionStatus.TabIndex = 83;
            // 
            // btnCfgDistShowDevicesWaitingForConfiguration
            // 
            this.btnCfgDistShowDevicesWaitingForConfiguration.BackColor = System.Drawing.Color.White;
            this.btnCfgDistShowDevicesWaitingForConfiguration.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnCfgDistShowDevicesWaitingForConfiguration.Font = new System.Drawing.Font("Dosis", 9.749999F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnCfgDistShowDevicesWaitingForConfiguration.ForeColor = System.Drawing.Color.Black;
            this.btnCfgDistShowDevicesWaitingForConfiguration.Location = new System.Drawing.Point(394, 237);
            this.btnCfgDistShowDevicesWaitingForConfiguration.Margin = new System.Windows.Forms.Padding(2);
            this.btnCfgDistShowDevicesWaitingForConfiguration.Name = "btnCfgDistShowDevicesWaitingForConfiguration";
            this.btnCfgDistShowDevicesWaitingForConfiguration.Size = new System.Drawing.Size(77, 31);
            this.btnCfgDistShowDevicesWaitingForConfiguration.TabIndex = 83;
            this.btnCfgDistShowDevicesWaitingForConfiguration.Text = "show";
            this.btnCfgDistShowDevicesWaitingForConfiguration.UseVisualStyleBackColor = true;
            this.btnCfgDistShowDevicesWaitingForConfiguration.Click += new System.EventHandler(this.btnCfgDistShowDevicesWaitingForConfiguration_Click);
            // 
            // lblDvcConfigOlder
            // 
            this.lblDvcConfigOlder.Font = new System.Drawing.Font("Dosis", 9.749999F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblDvcConfigOlder.Location = new System.Drawing.Point(303, 246);
            this.lblDvcConfigOlder.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblDvcConfigOlder.Name = "lblDvcConfigOlder";
            this.lblDvcConfigOlder.Size = new System.Drawing.Size(77, 22);
            this.lblDvcConfigOlder.TabIndex = 77;
            this.lblDvcConfigOlder.Text = "0";
            this.lblDvcConfigOlder.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // lblFilePath
            // 
            this.lblFilePath.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lblFilePath.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lblFilePath.Font = new System.Drawing.Font("Dosis", 9.749999F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblFilePath.Location = new System.Drawing.Point(10, 26);
            this.lblFilePath.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblFilePath.Name = "lblFilePath";
            this.lblFilePath.Size = new System.Drawing.Size(583, 53);
            this.lblFilePath.TabIndex = 84;
            this.lblFilePath.Text = "- - -";
            this.lblFilePath.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // btnCfgDistShowDevicesNotInConfiguration
            // 
            this.btnCfgDistShowDevicesNotInConfiguration.BackColor = System.Drawing.Color.White;
            this.btnCfgDistShowDevicesNotInConfiguration.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnCfgDistShowDevicesNotInConfiguration.Font = new System.Drawing.Font("Dosis", 9.749999F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnCfgDistShowDevicesNotInConfiguration.ForeColor = System.Drawing.Color.Black;
            this.btnCfgDistShowDevicesNotInConfiguration.Location = new System.Drawing.Point(394, 201);
            this.btnCfgDistShowDevicesNotInConfiguration.Margin = new System.Windows.Forms.Padding(2);
            this.btnCfgDistShowDevicesNotInConfiguration.Name = "btnCfgDistShowDevicesNotInConfiguration";
            this.btnCfgDistShowDevicesNotInConfiguration.Size = new System.Drawing.Size(77, 31);
            this.btnCfgDistShowDevicesNotInConfiguration.TabIndex = 82;
            this.btnCfgDistShowDevicesNotInConfiguration.Text = "show";
            this.btnCfgDistShowDevicesNotInConfiguration.UseVisualStyleBackColor = true;
            this.btnCfgDistShowDevicesNotInConfiguration.Click += new System.EventHandler(this.btnCfgDistShowDevicesNotInConfiguration_Click);
            // 
            // lblTimestamp
            // 
            this.lblTimestamp.Font = new System.Drawing.Font("Dosis", 9.749999F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblTimestamp.Location = new System.Drawing.Point(117, 6);
            this.lblTimestamp.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblTimestamp.Name = "lblTimestamp";
            this.lblTimestamp.Size = new System.Drawing.Size(116, 18);
            this.lblTimestamp.TabIndex = 6;
            this.lblTimestamp.Text = "- - -";
            // 
            // btnCfgDistShowDevicesConfigured
            // 
            this.btnCfgDistShowDevicesConfigured.BackColor = System.Drawing.Color.White;
            this.btnCfgDistShowDevicesConfigured.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnCfgDistShowDevicesConfigured.Font = new System.Drawing.Font("Dosis", 9.749999F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnCfgDistShowDevicesConfigured.ForeColor = System.Drawing.Color.Black;
            this.btnCfgDistShowDevicesConfigured.Location = new System.Drawing.Point(394, 166);
            this.btnCfgDistShowDevicesConfigured.Margin = new System.Windows.Forms.Padding(2);
            this.btnCfgDistShowDevicesConfigured.Name = "btnCfgDistShowDevicesConfigured";
            this.btnCfgDistShowDevicesConfigured.Size = new System.Drawing.Size(77, 31);
            this.btnCfgDistShowDevicesConfigured.TabIndex = 81;
            this.btnCfgDistShowDevicesConfigured.Text = "show";
            this.btnCfgDistShowDevicesConfigured.UseVisualStyleBackColor = true;
            this.btnCfgDistShowDevicesConfigured.Click += new System.EventHandler(this.btnCfgDistShowDevicesConfigured_Click);
            // 
            // lblNLM
            // 
            this.lblNLM.AutoSize = true;
            this.lblNLM.Font = new System.Drawing.Font("Dosis", 9.749999F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblNLM.Location = new System.Drawing.Point(8, 6);
            this.lblNLM.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblNLM.Name = "lblNLM";
            this.lblNLM.Size = new System.Drawing.Size(113, 23);
            this.lblNLM.TabIndex = 5;
            this.lblNLM.Text = "Last changed on";
            // 
            // btnEdit
            // 
            this.btnEdit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnEdit.BackColor = System.Drawing.Color.White;
            this.btnEdit.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnEdit.Font = new System.Drawing.Font("Dosis", 9.749999F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnEdit.ForeColor = System.Drawing.Color.Black;
            this.btnEdit.Location = new System.Drawing.Point(607, 26);
            this.btnEdit.Margin = new System.Windows.Forms.Padding(2);
            this.btnEdit.Name = "btnEdit";
            this.btnEdit.Size = new System.Drawing.Size(99, 31);
            this.btnEdit.TabIndex = 85;
            this.btnEdit.Text = "Edit";
            this.btnEdit.UseVisualStyleBackColor = true;
            this.btnEdit.Click += new System.EventHandler(this.btnCfgDistEdit_Click);
            // 
            // lblDvcConfigNew
            // 
            this.lblDvcConfigNew.Font = new System.Drawing.Font("Dosis", 9.749999F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblDvcConfigNew.Location = new System.Drawing.Point(303, 281);
            this.lblDvcConfigNew.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblDvcConfigNew.Name = "lblDvcConfigNew";
            this.lblDvcConfigNew.Size = new System.Drawing.Size(77, 22);
            this.lblDvcConfigNew.TabIndex = 78;
            this.lblDvcConfigNew.Text = "0";
            this.lblDvcConfigNew.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // btnApply
            // 
            this.btnApply.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnApply.BackColor = System.Drawing.Color.White;
            this.btnApply.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnApply.Font = new System.Drawing.Font("Dosis", 9.749999F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnApply.ForeColor = System.Drawing.Color.Black;
            this.btnApply.Location = new System.Drawing.Point(718, 26);
            this.btnApply.Margin = new System.Windows.Forms.Padding(2);
            this.btnApply.Name = "btnApply";
            this.btnApply.Size = new System.Drawing.Size(99, 31);
            this.btnApply.TabIndex = 86;
            this.btnApply.Text = "Apply changes";
            this.btnApply.UseVisualStyleBackColor = true;
            this.btnApply.Click += new System.EventHandler(this.btnCfgDistApply_Click);
            // 
            // lblDvcConfigSame
            // 
            this.lblDvcConfigSame.Font = new System.Drawing.Font("Dosis", 9.749999F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblDvcConfigSame.Location = new System.Drawing.Point(303, 175);
            this.lblDvcConfigSame.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblDvcConfigSame.Name = "lblDvcConfigSame";
            this.lblDvcConfigSame.Size = new System.Drawing.Size(77, 22);
            this.lblDvcConfigSame.TabIndex = 75;
            this.lblDvcConfigSame.Text = "0";
            this.lblDvcConfigSame.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // lblDvcConfigNot
            // 
            this.lblDvcConfigNot.Font = new System.Drawing.Font("Dosis", 9.749999F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblDvcConfigNot.Location = new System.Drawing.Point(303, 210);
            this.lblDvcConfigNot.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblDvcConfigNot.Name = "lblDvcConfigNot";
            this.lblDvcConfigNot.Size = new System.Drawing.Size(77, 22);
            this.lblDvcConfigNot.TabIndex = 76;
            this.lblDvcConfigNot.Text = "0";
            this.lblDvcConfigNot.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // label18
            // 
            this.label18.AutoSize = true;
            this.label18.Font = new System.Drawing.Font("Dosis", 9.749999F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label18.Location = new System.Drawing.Point(13, 179);
            this.label18.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label18.Name = "label18";
            this.label18.Size = new System.Drawing.Size(133, 23);
            this.label18.TabIndex = 71;
            this.label18.Text = "Configured devices";
            // 
            // lblDvcConfigTot
            // 
            this.lblDvcConfigTot.Font = new System.Drawing.Font("Dosis", 9.749999F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblDvcConfigTot.Location = new System.Drawing.Point(303, 142);
            this.lblDvcConfigTot.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblDvcConfigTot.Name = "lblDvcConfigTot";
            this.lblDvcConfigTot.Size = new System.Drawing.Size(77, 22);
            this.lblDvcConfigTot.TabIndex = 80;
            this.lblDvcConfigTot.Text = "0";
            this.lblDvcConfigTot.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // pnlPad1
            // 
            this.pnlPad1.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlPad1.Location = new System.Drawing.Point(0, 76);
            this.pnlPad1.Margin = new System.Windows.Forms.Padding(2);
            this.pnlPad1.Name = "pnlPad1";
            this.pnlPad1.Size = new System.Drawing.Size(825, 5);
            this.pnlPad1.TabIndex = 106;
            // 
            // pnlGroupImport
            // 
            this.pnlGroupImport.Controls.Add(this.label1);
            this.pnlGroupImport.Controls.Add(this.btnCreateNewConfiguration);
            this.pnlGroupImport.Controls.Add(this.btnImportFromSystem);
            this.pnlGroupImport.Controls.Add(this.lblConfigurationAligned);
            this.pnlGroupImport.Controls.Add(this.label13);
            this.pnlGroupImport.Controls.Add(this.lblConfiguration);
            this.pnlGroupImport.Controls.Add(this.btnImportFromFile);
            this.pnlGroupImport.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlGroupImport.Location = new System.Drawing.Point(0, 23);
            this.pnlGroupImport.Margin = new System.Windows.Forms.Padding(2);
            this.pnlGroupImport.Name = "pnlGroupImport";
            this.pnlGroupImport.Size = new System.Drawing.Size(825, 53);
            this.pnlGroupImport.TabIndex = 94;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Dosis", 9.749999F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(114, 18);
            this.label1.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(70, 23);
            this.label1.TabIndex = 97;
            this.label1.Text = "or import";
            // 
            // btnCreateNewConfiguration
            // 
            this.btnCreateNewConfiguration.BackColor = System.Drawing.Color.White;
            this.btnCreateNewConfiguration.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnCreateNewConfiguration.Font = new System.Drawing.Font("Dosis", 9.749999F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnCreateNewConfiguration.ForeColor = System.Drawing.Color.Black;
            this.btnCreateNewConfiguration.Location = new System.Drawing.Point(11, 10);
            this.btnCreateNewConfiguration.Margin = new System.Windows.Forms.Padding(2);
            this.btnCreateNewConfiguration.Name = "btnCreateNewConfiguration";
            this.btnCreateNewConfiguration.Size = new System.Drawing.Size(99, 31);
            this.btnCreateNewConfiguration.TabIndex = 96;
            this.btnCreateNewConfiguration.Text = "Create";
            this.btnCreateNewConfiguration.UseVisualStyleBackColor = true;
            this.btnCreateNewConfiguration.Click += new System.EventHandler(this.btnCreateNewConfiguration_Click);
            // 
            // btnImportFromSystem
            // 
            this.btnImportFromSystem.BackColor = System.Drawing.Color.White;
            this.btnImportFromSystem.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnImportFromSystem.Font = new System.Drawing.Font("Dosis", 9.749999F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnImportFromSystem.ForeColor = System.Drawing.Color.Black;
            this.btnImportFromSystem.Location = new System.Drawing.Point(186, 10);
            this.btnImportFromSystem.Margin = new System.Windows.Forms.Padding(2);
            this.btnImportFromSystem.Name = "btnImportFromSystem";
            this.btnImportFromSystem.Size = new System.Drawing.Size(99, 31);
            this.btnImportFromSystem.TabIndex = 0;
            this.btnImportFromSystem.Text = "From system";
            this.btnImportFromSystem.UseVisualStyleBackColor = true;
            this.btnImportFromSystem.Click += new System.EventHandler(this.btnCfgDistImportFromSystem_Click);
            // 
            // lblConfigurationAligned
            // 
            this.lblConfigurationAligned.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lblConfigurationAligned.Font = new System.Drawing.Font("Dosis", 9.749999F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblConfigurationAligned.ForeColor = System.Drawing.SystemColors.ControlText;
            this.lblConfigurationAligned.Location = new System.Drawing.Point(730, 16);
            this.lblConfigurationAligned.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblConfigurationAligned.Name = "lblConfigurationAligned";
            this.lblConfigurationAligned.Size = new System.Drawing.Size(87, 19);
            this.lblConfigurationAligned.TabIndex = 93;
            this.lblConfigurationAligned.Text = "- - -";
            this.lblConfigurationAligned.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label13
            // 
            this.label13.AutoSize = true;
            this.label13.Font = new System.Drawing.Font("Dosis", 9.749999F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label13.Location = new System.Drawing.Point(289, 18);
            this.label13.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(18, 23);
            this.label13.TabIndex = 3;
            this.label13.Text = "/";
            // 
            // lblConfiguration
            // 
            this.lblConfiguration.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lblConfiguration.AutoSize = true;
            this.lblConfiguration.Font = new System.Drawing.Font("Dosis", 9.749999F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblConfiguration.Location = new System.Drawing.Point(616, 16);
            this.lblConfiguration.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblConfiguration.Name = "lblConfiguration";
            this.lblConfiguration.Size = new System.Drawing.Size(142, 23);
            this.lblConfiguration.TabIndex = 92;
            this.lblConfiguration.Text = "Configuration status:";
            // 
            // btnImportFromFile
            // 
            this.btnImportFromFile.BackColor = System.Drawing.Color.White;
            this.btnImportFromFile.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnImportFromFile.Font = new System.Drawing.Font("Dosis", 9.749999F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnImportFromFile.ForeColor = System.Drawing.Color.Black;
            this.btnImportFromFile.Location = new System.Drawing.Point(307, 10);
            this.btnImportFromFile.Margin = new System.Windows.Forms.Padding(2);
            this.btnImportFromFile.Name = "btnImportFromFile";
            this.btnImportFromFile.Size = new System.Drawing.Size(99, 31);
            this.btnImportFromFile.TabIndex = 1;
            this.btnImportFromFile.Text = "From file";
            this.btnImportFromFile.UseVisualStyleBackColor = true;
            this.btnImportFromFile.Click += new System.EventHandler(this.btnCfgDistImportFromFile_Click);
            // 
            // clpsGroupConfiguration
            // 
            this.clpsGroupConfiguration.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.clpsGroupConfiguration.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(210)))), ((int)(((byte)(245)))), ((int)(((byte)(253)))));
            this.clpsGroupConfiguration.Collapsed = false;
            this.clpsGroupConfiguration.Dock = System.Windows.Forms.DockStyle.Top;
            this.clpsGroupConfiguration.Font = new System.Drawing.Font("Dosis", 9.749999F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.clpsGroupConfiguration.Location = new System.Drawing.Point(0, 81);
            this.clpsGroupConfiguration.Margin = new System.Windows.Forms.Padding(2);
            this.clpsGroupConfiguration.Name = "clpsGroupConfiguration";
            this.clpsGroupConfiguration.Size = new System.Drawing.Size(825, 23);
            this.clpsGroupConfiguration.TabIndex = 103;
            this.clpsGroupConfiguration.Title = "Norvidor configuration";
            this.clpsGroupConfiguration.CollapsedChanged += new System.EventHandler(this.clpsGroupConfiguration_CollapsedChanged);
            // 
            // clpsGroupImport
            // 
            this.clpsGroupImport.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.clpsGroupImport.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(210)))), ((int)(((byte)(245)))), ((int)(((byte)(253)))));
            this.clpsGroupImport.Collapsed = false;
            this.clpsGroupImport.Dock = System.Windows.Forms.DockStyle.Top;
            this.clpsGroupImport.Font = new System.Drawing.Font("Dosis", 9.749999F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.clpsGroupImport.Location = new System.Drawing.Point(0, 0);
            this.clpsGroupImport.Margin = new System.Windows.Forms.Padding(2);
            this.clpsGroupImport.Name = "clpsGroupImport";
            this.clpsGroupImport.Size = new System.Drawing.Size(825, 23);
            this.clpsGroupImport.TabIndex = 102;
            this.clpsGroupImport.Title = "Import";
            this.clpsGroupImport.CollapsedChanged += new System.EventHandler(this.clpsGroupImport_CollapsedChanged);
            // 
            // usrPanelConfiguration
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.pnlGroupConfiguration);
            this.Controls.Add(this.clpsGroupConfiguration);
            this.Controls.Add(this.pnlPad1);
            this.Controls.Add(this.pnlGroupImport);
            this.Controls.Add(this.clpsGroupImport);
            this.Margin = new System.Windows.Forms.Padding(2);
            this.Name = "usrPanelConfiguration";
            this.Size = new System.Drawing.Size(825, 473);
            this.Load += new System.EventHandler(this.usrPanelConfiguration_Load);
            this.VisibleChanged += new System.EventHandler(this.usrPanelConfiguration_VisibleChanged);
            this.Resize += new System.EventHandler(this.usrPanelConfiguration_Resize);
            this.pnlGroupConfiguration.ResumeLayout(false);
            this.pnlGroupConfiguration.PerformLayout();
            this.pnlGroupImport.ResumeLayout(false);
            this.pnlGroupImport.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private ZalneTro.StyledButton1 btnCfgDistShowDevicesWithNewConfiguration;
        private System.Windows.Forms.Label label17;
        private ZalneTro.StyledButton1 btnCfgDistShowDevicesWaitingForConfiguration;
        private ZalneTro.StyledLabel1 lblDvcConfigOlder;
        private ZalneTro.StyledButton1 btnCfgDistShowDevicesNotInConfiguration;
        private System.Windows.Forms.Label label19;
        private System.Windows.Forms.Label label20;
        private ZalneTro.StyledLabel1 lblDvcConfigNew;
        private System.Windows.Forms.Label label21;
        private ZalneTro.StyledLabel1 lblDvcConfigNot;
        private ZalneTro.StyledLabel1 lblDvcConfigTot;
        private ZalneTro.StyledProgressBar1 prgDistributionStatus;
        private System.Windows.Forms.Label lblTimeLeftLabel;
        private System.Windows.Forms.Label lblTimeLeft;
        private System.Windows.Forms.Panel pnlGroupConfiguration;
        private System.Windows.Forms.Label lblFilePath;
        private System.Windows.Forms.Label lblTimestamp;
        private System.Windows.Forms.Label lblNLM;
        private ZalneTro.StyledButton1 btnEdit;
        private ZalneTro.StyledButton1 btnApply;
        private ZalneTro.StyledCollapseTitleBar clpsGroupConfiguration;
        private System.Windows.Forms.Panel pnlPad1;
        private System.Windows.Forms.Panel pnlGroupImport;
        private ZalneTro.StyledButton1 btnImportFromSystem;
        private System.Windows.Forms.Label lblConfigurationAligned;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.Label lblConfiguration;
        private ZalneTro.StyledButton1 btnImportFromFile;
        private ZalneTro.StyledCollapseTitleBar clpsGroupImport;
        private System.Windows.Forms.Label label1;
        private ZalneTro.StyledButton1 btnCreateNewConfiguration;
        private System.Windows.Forms.Label lblCreationTimestamp;
        private System.Windows.Forms.Label lblCreated;
        private ZalneTro.StyledButton1 buttonAbort;
        private ZalneTro.StyledButton1 btnCfgDistShowDevicesConfigured;
        private ZalneTro.StyledLabel1 lblDvcConfigSame;
        private System.Windows.Forms.Label label18;
        private ZalneTro.StyledButton1 buttonCMMExport;
    }
}
