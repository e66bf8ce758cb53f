namespace BrinoRex
{
    partial class usrPanelDiagnostic
    {
        /// <summary> 
        /// Variabile di progettazione necessaria.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Pulire le risorse in uso.
        /// </summary>
        /// <param name="disposing">ha valore true se le risorse gestite devono essere eliminate, false in caso contrario.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Codice generato da Progettazione componenti

        /// <summary> 
        /// Metodo necessario per il supporto della finestra di progettazione. Non modificare 
        /// il contenuto del metodo con l'editor di codice.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(usrPanelDiagnostic));
            this.dataGridViewDevices = new System.Windows.Forms.DataGridView();
            this.textBoxSearch = new System.Windows.Forms.TextBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.labelPageInfo = new ZalneTro.StyledLabel1();
            this.buttonPageDown = new System.Windows.Forms.Button();
            this.buttonPageUp = new System.Windows.Forms.Button();
            this.buttonTime = new System.Windows.Forms.Button();
            this.buttonCSV = new System.Windows.Forms.Button();
            this.buttonEraseConfig = new System.Windows.Forms.Button();
            this.buttonFactoryReset = new System.Windows.Forms.Button();
            this.cbFilter = new System.Windows.Forms.ComboBox();
            this.labelShow = new ZalneTro.StyledLabel1();
            this.buttonFailureInfo = new System.Windows.Forms.Button();
            this.buttonUPSInfo = new System.Windows.Forms.Button();
            this.buttonPing = new System.Windows.Forms.Button();
            this.buttonCheckInternetConnection = new System.Windows.Forms.Button();
            this.labelDevicesNo = new ZalneTro.StyledLabel1();
            this.buttonReboot = new System.Windows.Forms.Button();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewDevices)).BeginInit();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // dataGridViewDevices
            // 
            this.dataGridViewDevices.AllowUserToAddRows = false;
            this.dataGridViewDevices.AllowUserToDeleteRows = false;
            this.dataGridViewDevices.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.dataGridViewDevices.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.dataGridViewDevices.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCells;
            this.dataGridViewDevices.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridViewDevices.Location = new System.Drawing.Point(0, 80);
            this.dataGridViewDevices.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.dataGridViewDevices.MultiSelect = false;
            this.dataGridViewDevices.Name = "dataGridViewDevices";
            this.dataGridViewDevices.ReadOnly = true;
            this.dataGridViewDevices.RowHeadersVisible = false;
            this.dataGridViewDevices.RowHeadersWidth = 51;
            this.dataGridViewDevices.Size = new System.Drawing.Size(1005, 483);
            this.dataGridViewDevices.TabIndex = 117;
            this.dataGridViewDevices.CellClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridViewDevices_CellClick);
            this.dataGridViewDevices.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridViewDevices_CellContentClick);
            this.dataGridViewDevices.CellMouseMove += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.dataGridViewDevices_CellMouseMove);
            this.dataGridViewDevices.ColumnHeaderMouseClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.dataGridViewDevices_ColumnHeaderMouseClick);
            this.dataGridViewDevices.KeyUp += new System.Windows.Forms.KeyEventHandler(this.dataGridViewDevices_KeyUp);
            // 
            // textBoxSearch
            // 
            this.textBoxSearch.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxSearch.Font = new System.Drawing.Font("Dosis", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.textBoxSearch.ForeColor = System.Drawing.Color.DarkGray;
            this.textBoxSearch.Location = new System.Drawing.Point(3, 42);
            this.textBoxSearch.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.textBoxSearch.Name = "textBoxSearch";
            this.textBoxSearch.Size = new System.Drawing.Size(885, 38);
            this.textBoxSearch.TabIndex = 118;
            this.textBoxSearch.Text = "Filter by MAC Address or Device Name";
            this.textBoxSearch.Click += new System.EventHandler(this.textBoxSearch_Click);
            this.textBoxSearch.TextChanged += new System.EventHandler(this.textBoxSearch_TextChanged);
            // 
            // panel1
            // 
            this.panel1.AutoSize = true;
            this.panel1.MinimumSize = new System.Drawing.Size(0, 77);
            this.panel1.Controls.Add(this.labelPageInfo);
            this.panel1.Controls.Add(this.buttonPageDown);
            this.panel1.Controls.Add(this.buttonPageUp);
            this.panel1.Controls.Add(this.buttonTime);
            this.panel1.Controls.Add(this.buttonCSV);
            this.panel1.Controls.Add(this.buttonEraseConfig);
            this.panel1.Controls.Add(this.buttonFactoryReset);
            this.panel1.Controls.Add(this.cbFilter);
            this.panel1.Controls.Add(this.labelShow);
            this.panel1.Controls.Add(this.buttonFailureInfo);
            this.panel1.Controls.Add(this.buttonUPSInfo);
            this.panel1.Controls.Add(this.buttonPing);
            this.panel1.Controls.Add(this.buttonCheckInternetConnection);
            this.panel1.Controls.Add(this.labelDevicesNo);
            this.panel1.Controls.Add(this.buttonReboot);
            this.panel1.Controls.Add(this.pictureBox1);
            this.panel1.Controls.Add(this.textBoxSearch);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(1005, 77);
            this.panel1.TabIndex = 121;
            // 
            // labelPageInfo
            // 
            this.labelPageInfo.AutoSize = true;
            this.labelPageInfo.Font = new System.Drawing.Font("Dosis", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelPageInfo.Location = new System.Drawing.Point(480, 8);
            this.labelPageInfo.Name = "labelPageInfo";
            this.labelPageInfo.Size = new System.Drawing.Size(95, 26);
            this.labelPageInfo.TabIndex = 154;
            this.labelPageInfo.Text = "Page 1/100";
            // 
            // buttonPageDown
            // 
            this.buttonPageDown.BackgroundImage = global::BrinoRex.Properties.Resources.single_arrow_left;
            this.buttonPageDown.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.buttonPageDown.Location = new System.Drawing.Point(571, 5);
            this.buttonPageDown.Name = "buttonPageDown";
            this.buttonPageDown.Size = new System.Drawing.Size(32, 32);
            this.buttonPageDown.TabIndex = 153;
            this.buttonPageDown.UseVisualStyleBackColor = true;
            this.buttonPageDown.Click += new System.EventHandler(this.buttonPageUp_Click);
            // 
            // buttonPageUp
            // 
            this.buttonPageUp.BackgroundImage = global::BrinoRex.Properties.Resources.single_arrow_right;
            this.buttonPageUp.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.buttonPageUp.Location = new System.Drawing.Point(609, 5);
            this.buttonPageUp.Name = "buttonPageUp";
            this.buttonPageUp.Size = new System.Drawing.Size(32, 32);
            this.buttonPageUp.TabIndex = 152;
            this.buttonPageUp.UseVisualStyleBackColor = true;
            this.buttonPageUp.Click += new System.EventHandler(this.buttonPageDown_Click);
            // 
            // buttonTime
            // 
            this.buttonTime.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonTime.BackgroundImage = global::BrinoRex.Properties.Resources.icon_time;
            this.buttonTime.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.buttonTime.Location = new System.Drawing.Point(894, 4);
            this.buttonTime.Name = "buttonTime";
            this.buttonTime.Size = new System.Drawing.Size(32, 32);
            this.buttonTime.TabIndex = 151;
            this.buttonTime.UseVisualStyleBackColor = true;
            this.buttonTime.Click += new System.EventHandler(this.buttonDateTime_Click);
            // 
            // buttonCSV
            // 
            this.buttonCSV.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonCSV.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("buttonCSV.BackgroundImage")));
            this.buttonCSV.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.buttonCSV.Location = new System.Drawing.Point(970, 42);
            this.buttonCSV.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.buttonCSV.Name = "buttonCSV";
            this.buttonCSV.Size = new System.Drawing.Size(32, 32);
            this.buttonCSV.TabIndex = 150;
            this.buttonCSV.UseVisualStyleBackColor = true;
            this.buttonCSV.Click += new System.EventHandler(this.buttonCSV_Click);
            // 
            // buttonEraseConfig
            // 
            this.buttonEraseConfig.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonEraseConfig.BackgroundImage = global::BrinoRex.Properties.Resources.icon_erase_config;
            this.buttonEraseConfig.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.buttonEraseConfig.Location = new System.Drawing.Point(780, 5);
            this.buttonEraseConfig.Name = "buttonEraseConfig";
            this.buttonEraseConfig.Size = new System.Drawing.Size(32, 32);
            this.buttonEraseConfig.TabIndex = 131;
            this.buttonEraseConfig.UseVisualStyleBackColor = true;
            this.buttonEraseConfig.Click += new System.EventHandler(this.buttonEraseConfig_Click);
            // 
            // buttonFactoryReset
            // 
            this.buttonFactoryReset.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonFactoryReset.BackgroundImage = global::BrinoRex.Properties.Resources.icon_deconfigure;
            this.buttonFactoryReset.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.buttonFactoryReset.Location = new System.Drawing.Point(818, 4);
            this.buttonFactoryReset.Name = "buttonFactoryReset";
            this.buttonFactoryReset.Size = new System.Drawing.Size(32, 32);
            this.buttonFactoryReset.TabIndex = 130;
            this.buttonFactoryReset.UseVisualStyleBackColor = true;
            this.buttonFactoryReset.Click += new System.EventHandler(this.buttonFactoryReset_Click);
            // 
            // cbFilter
            // 
            this.cbFilter.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbFilter.Font = new System.Drawing.Font("Dosis", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cbFilter.FormattingEnabled = true;
            this.cbFilter.Location = new System.Drawing.Point(307, 5);
            this.cbFilter.Name = "cbFilter";
            this.cbFilter.Size = new System.Drawing.Size(121, 34);
            this.cbFilter.TabIndex = 129;
            this.cbFilter.SelectedIndexChanged += new System.EventHandler(this.cbFilter_SelectedIndexChanged);
            // 
            // labelShow
            // 
            this.labelShow.AutoSize = true;
            this.labelShow.Font = new System.Drawing.Font("Dosis", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelShow.Location = new System.Drawing.Point(246, 8);
            this.labelShow.Name = "labelShow";
            this.labelShow.Size = new System.Drawing.Size(54, 26);
            this.labelShow.TabIndex = 128;
            this.labelShow.Text = "Show";
            // 
            // buttonFailureInfo
            // 
            this.buttonFailureInfo.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonFailureInfo.BackgroundImage = global::BrinoRex.Properties.Resources.icon_warning;
            this.buttonFailureInfo.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.buttonFailureInfo.Location = new System.Drawing.Point(742, 5);
            this.buttonFailureInfo.Name = "buttonFailureInfo";
            this.buttonFailureInfo.Size = new System.Drawing.Size(32, 32);
            this.buttonFailureInfo.TabIndex = 127;
            this.buttonFailureInfo.UseVisualStyleBackColor = true;
            this.buttonFailureInfo.Click += new System.EventHandler(this.buttonFailureInfo_Click);
            // 
            // buttonUPSInfo
            // 
            this.buttonUPSInfo.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonUPSInfo.BackgroundImage = global::BrinoRex.Properties.Resources.icon_ups;
            this.buttonUPSInfo.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.buttonUPSInfo.Location = new System.Drawing.Point(704, 5);
            this.buttonUPSInfo.Name = "buttonUPSInfo";
            this.buttonUPSInfo.Size = new System.Drawing.Size(32, 32);
            this.buttonUPSInfo.TabIndex = 126;
            this.buttonUPSInfo.UseVisualStyleBackColor = true;
            this.buttonUPSInfo.Click += new System.EventHandler(this.buttonUPSInfo_Click);
            // 
            // buttonPing
            // 
            this.buttonPing.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonPing.BackgroundImage = global::BrinoRex.Properties.Resources.icon_ping;
            this.buttonPing.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.buttonPing.Location = new System.Drawing.Point(856, 4);
            this.buttonPing.Name = "buttonPing";
            this.buttonPing.Size = new System.Drawing.Size(32, 32);
            this.buttonPing.TabIndex = 125;
            this.buttonPing.UseVisualStyleBackColor = true;
            this.buttonPing.Click += new System.EventHandler(this.buttonPing_Click);
            // 
            // buttonCheckInternetConnection
            // 
            this.buttonCheckInternetConnection.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonCheckInternetConnection.BackgroundImage = global::BrinoRex.Properties.Resources.icon_internet_connection;
            this.buttonCheckInternetConnection.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.buttonCheckInternetConnection.Location = new System.Drawing.Point(932, 4);
            this.buttonCheckInternetConnection.Name = "buttonCheckInternetConnection";
            this.buttonCheckInternetConnection.Size = new System.Drawing.Size(32, 32);
            this.buttonCheckInternetConnection.TabIndex = 124;
            this.buttonCheckInternetConnection.UseVisualStyleBackColor = true;
            this.buttonCheckInternetConnection.Click += new System.EventHandler(this.buttonCheckInternetConnection_Click);
            // 
            // labelDevicesNo
            // 
            this.labelDevicesNo.AutoSize = true;
            this.labelDevicesNo.Font = new System.Drawing.Font("Dosis", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelDevicesNo.Location = new System.Drawing.Point(3, 8);
            this.labelDevicesNo.Name = "labelDevicesNo";
            this.labelDevicesNo.Size = new System.Drawing.Size(137, 26);
            this.labelDevicesNo.TabIndex = 123;
            this.labelDevicesNo.Text = "Devices found: 0";
            // 
            // buttonReboot
            // 
            this.buttonReboot.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonReboot.BackgroundImage = global::BrinoRex.Properties.Resources.icon_reset;
            this.buttonReboot.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.buttonReboot.Location = new System.Drawing.Point(970, 4);
            this.buttonReboot.Name = "buttonReboot";
            this.buttonReboot.Size = new System.Drawing.Size(32, 32);
            this.buttonReboot.TabIndex = 122;
            this.buttonReboot.UseVisualStyleBackColor = true;
            this.buttonReboot.Click += new System.EventHandler(this.buttonReboot_Click);
            // 
            // pictureBox1
            // 
            this.pictureBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.pictureBox1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pictureBox1.Image = global::BrinoRex.Properties.Resources.search;
            this.pictureBox1.Location = new System.Drawing.Point(894, 42);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(70, 32);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pictureBox1.TabIndex = 121;
            this.pictureBox1.TabStop = false;
            // 
            // usrPanelDiagnostic
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 19F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.dataGridViewDevices);
            this.Font = new System.Drawing.Font("Dosis", 8.249999F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.Name = "usrPanelDiagnostic";
            this.Size = new System.Drawing.Size(1005, 563);
            this.Load += new System.EventHandler(this.usrPanelDiagnostic_Load);
            this.VisibleChanged += new System.EventHandler(this.usrPanelDiagnostic_VisibleChanged);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewDevices)).EndInit();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.DataGridView dataGridViewDevices;
        private System.Windows.Forms.TextBox textBoxSearch;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Button buttonReboot;
        private System.Windows.Forms.PictureBox pictureBox1;
        private ZalneTro.StyledLabel1 labelDevicesNo;
        private System.Windows.Forms.Button buttonCheckInternetConnection;
        private System.Windows.Forms.Button buttonPing;
        private System.Windows.Forms.Button buttonUPSInfo;
        private System.Windows.Forms.Button buttonFailureInfo;
        private System.Windows.Forms.ComboBox cbFilter;
        private ZalneTro.StyledLabel1 labelShow;
        private System.Windows.Forms.Button buttonFactoryReset;
        private System.Windows.Forms.Button buttonEraseConfig;
        private System.Windows.Forms.Button buttonCSV;
        private System.Windows.Forms.Button buttonTime;
        private System.Windows.Forms.Button buttonPageDown;
        private System.Windows.Forms.Button buttonPageUp;
        private ZalneTro.StyledLabel1 labelPageInfo;
    }
}
