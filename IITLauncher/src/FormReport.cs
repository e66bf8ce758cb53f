/*
 * Reports the result of a firmware version check for a site. setup reads one summary version
 * string from NorviDorFirmwareUtils.Instance and picks one of five outcomes: no device, mixed,
 * unknown, unofficial or matching. The outcome sets the heading, the description, the icon and
 * whether the upgrade button shows. It then lists each device from DeviceVersions in a DataTable
 * bound to the grid. FormReport_Load sets the captions and then calls setup, which builds the grid
 * first. The OK button shows the intro form again, the upgrade button closes with Abort and opens
 * FWUP01, and the copy button puts every cell and its header on the clipboard.
 */
using IITLauncher.LauncherWizard;
using IITShared;
using ZalneTro;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using FensaRa.Uptk;
using USharpShared;

namespace IITLauncher
{
    public class FormReport : Form
    {
        /// <summary>
        /// Shown again by buttonOk_Click. This form never hides it itself.
        /// </summary>
        private FormIntro mParent;
        /// <summary>
        /// Null until SetupDataGrid creates it. setup adds rows to it afterwards.
        /// </summary>
        private System.Data.DataTable Devices;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label labelVersion;
        private System.Windows.Forms.Label labelDescription;
        private System.Windows.Forms.DataGridView dataGridViewReport;
        private System.Windows.Forms.Button buttonOk;
        private System.Windows.Forms.Button buttonCopyToClipboard;
        private System.Windows.Forms.PictureBox pictureBoxStatus;
        private System.Windows.Forms.Button buttonFUP;

        
        /// <summary>
        /// parent must be non-null, because buttonOk_Click calls Show on it.
        /// </summary>
        public  FormReport(FormIntro parent)
        {
            InitializeComponent();
            mParent = parent;
            // Defaults to OK. Only the upgrade button changes it, to Abort, so the caller can tell
            // whether a site upgrade was started.
            DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Load Version
        /// </summary>
        private void setup()
        {
            // Must run before the row loop, since rows come from Devices.NewRow and are filled
            // through the column names created there.
            SetupDataGrid();

            // An empty string, not null, marks "no device", since Equals is called on the result
            // directly.
            string clusterVersion = NorviDorFirmwareUtils.Instance.getNorviDorVersion();

            // The branch order matters. An empty version means no device was found, then the MIXED
            // and UNKNOWN prefixes are checked, and only after those the trailing "?" for an
            // unofficial build.
            if (clusterVersion.Equals(""))
            {
                labelVersion.Text = T.getText("STR_OUTCOME_NO_DEVICE_FOUND_TITLE");
                labelDescription.Text = T.getText("STR_OUTCOME_NO_DEVICE_FOUND_EXTRA");
                pictureBoxStatus.Image = SystemIcons.Error.ToBitmap();
                buttonFUP.Hide();
            }
            else if (clusterVersion.StartsWith(T.getText("STR_MIXED")))
            {
                labelVersion.Text = T.getText("STR_OUTCOME_MIXED_SYSTEM_TITLE");
                // Replace removes every literal "MIXED" in the string, whatever text STR_MIXED
                // holds. For example "MIXED 1.1.0" gives " 1.1.0".
                labelDescription.Text = T.getText("STR_OUTCOME_MIXED_SYSTEM_EXTRA", new string[] { clusterVersion.Replace("MIXED", "") });
                pictureBoxStatus.Image = SystemIcons.Error.ToBitmap();

                // A single call feeds both the button caption and the Tag, so the two always
                // agree.
                string latestClusterVersion = NorviDorFirmwareUtils.Instance.getLatestNorviDorVersionName();

                buttonFUP.Text = T.getText("STR_FW_UPGRADE_SITE_TO", new string[] { latestClusterVersion });
                // The Tag carries the target version to buttonDownload_Click. It is set only in
                // the branches that show the button.
                buttonFUP.Tag = latestClusterVersion;
                buttonFUP.Show();
            }
            else if (clusterVersion.StartsWith(T.getText("STR_UNKNOWN")))
            {
                labelVersion.Text = T.getText("STR_OUTCOME_UNKNOWN_SYSTEM_TITLE");
                labelDescription.Text = T.getText("STR_OUTCOME_UNKNOWN_SYSTEM_EXTRA");
                pictureBoxStatus.Image = SystemIcons.Warning.ToBitmap();

                string latestClusterVersion = NorviDorFirmwareUtils.Instance.getLatestNorviDorVersionName();

                buttonFUP.Text = T.getText("STR_FW_UPGRADE_SITE_TO", new string[] { latestClusterVersion });
                buttonFUP.Tag = latestClusterVersion;
                buttonFUP.Show();
            }
            else if (clusterVersion.EndsWith("?"))
            {
                // Replace removes every "?" in the string, not only the trailing one checked
                // above.
                labelVersion.Text = T.getText("STR_OUTCOME_UNOFFICIAL_SYSTEM_TITLE", new string[] { clusterVersion.Replace("?", "") });
                labelDescription.Text = T.getText("STR_OUTCOME_UNOFFICIAL_SYSTEM_EXTRA", new string[] { clusterVersion.Replace("?", "") });
                pictureBoxStatus.Image = SystemIcons.Warning.ToBitmap();

                // The site is offered an upgrade to its own detected version without the marker,
                // e.g. "1.1.0?" gives "1.1.0".
                string latestClusterVersion = clusterVersion.Replace("?", "");

                buttonFUP.Text = T.getText("STR_FW_UPGRADE_SITE_TO", new string[] { latestClusterVersion });
                buttonFUP.Tag = latestClusterVersion;
                buttonFUP.Show();
            }
            else
            {
                // Any other non-empty string is taken as the matching case and shown unchanged.
                labelVersion.Text = T.getText("STR_OUTCOME_OK_TITLE", new string[] { clusterVersion });
                labelDescription.Text = T.getText("STR_OUTCOME_OK_EXTRA");
                pictureBoxStatus.Image = SystemIcons.Shield.ToBitmap();
                buttonFUP.Hide();
            }

            // The key gives the model, MAC, IP and descriptor firmware. The value fills the
            // Version column.
            foreach (KeyValuePair<DeviceDescriptorForList, string> entry in NorviDorFirmwareUtils.Instance.DeviceVersions)
            {
                DataRow row = Devices.NewRow();
                string modelName = entry.Key.getDeviceDescriptor().model.ToString();

                // Only this one model name is rewritten. Every other model is listed as reported.
                if (modelName == "1139.3") modelName = "1160.3-1139.3";
                
                // Cells are addressed by the same translated captions used to name the columns in
                // SetupDataGrid, so both must use the same keys.
                row[T.getText("STR_MODEL")] = modelName;
                row[T.getText("STR_VERSION")] = entry.Value;
                row[T.getText("STR_MAC")] = entry.Key.Mac;
                row[T.getText("STR_IP")] = entry.Key.Ip;
                row[T.getText("STR_FIRMWARE")] = entry.Key.getDeviceDescriptor().version;
                
                Devices.Rows.Add(row);
                // This runs on every pass, so each row is resized again for each later device.
                // With 4 devices, AutoResizeRow runs 1+2+3+4 = 10 times.
                dataGridViewReport.Refresh();
                for (int i = 0; i < dataGridViewReport.Rows.Count; i++)
                {
                    dataGridViewReport.AutoResizeRow(i);
                }

                //Fix the issue: The first row of datagridview being selected after refresh
                if (Devices.Rows.Count > 0 && !dataGridViewReport.Rows[0].Selected)
                {
                    // Runs only when row 0 is not selected as a whole. It then clears the
                    // selection on its first cell, which can stay selected on its own.
                    dataGridViewReport.Rows[0].Cells[0].Selected = false;
                }
            }
            // Sized once the rows exist.
            dataGridViewReport.AutoResizeColumns();
        }

        /// <summary>
        /// The captions are set before setup, so the branch-specific upgrade caption set in setup
        /// overwrites the placeholder.
        /// </summary>
        private void FormReport_Load(object sender, EventArgs e)
        {
            //Load language
            Text        = T.getText("STR_FORM_REPORT_TITLE");
            buttonCopyToClipboard.Text  = T.getText("STR_COPY_TO_CLIPBOARD");
            // Placeholder with an empty version. setup() replaces it with the real target or hides
            // the button.
            buttonFUP.Text              = T.getText("STR_FW_UPGRADE_SITE_TO", new string[] {""});
            buttonOk.Text               = T.getText("STR_OK");

            setup();
        }

        /// <summary>
        /// The order the columns are added sets the display order: model, MAC, IP, firmware,
        /// version. setup fills the cells by name, so its order does not matter.
        /// </summary>
        private void SetupDataGrid()
        {
            // Rebuilt on each load. Column captions come from the current language.
            Devices = new System.Data.DataTable(T.getText("STR_DEVICES"));

            DataColumn model = new DataColumn(T.getText("STR_MODEL"));
            DataColumn mac = new DataColumn(T.getText("STR_MAC"));
            DataColumn ip = new DataColumn(T.getText("STR_IP"));
            DataColumn firmware = new DataColumn(T.getText("STR_FIRMWARE"));
            DataColumn version = new DataColumn(T.getText("STR_VERSION"));
            
            Devices.Columns.Add(model);
            Devices.Columns.Add(mac);
            Devices.Columns.Add(ip);
            Devices.Columns.Add(firmware);
            Devices.Columns.Add(version);
            
            // Binding creates the grid columns from the table. Indexing ColumnCount - 1 below
            // therefore needs this line first, and with five columns it reaches index 4.
            dataGridViewReport.DataSource   = Devices;
            dataGridViewReport.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells;
            // The last column, the version, takes the remaining width.
            dataGridViewReport.Columns[dataGridViewReport.ColumnCount - 1].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            // Ordinary grid copies leave out the header row. The copy button switches this, and
            // the switch stays in effect afterwards.
            dataGridViewReport.ClipboardCopyMode = DataGridViewClipboardCopyMode.EnableWithoutHeaderText;
            dataGridViewReport.ReadOnly = true;
            // Called last, after the data source and grid modes are in place.
            NorviDorUtils.improveGridView(dataGridViewReport);
        }

        /// <summary>
        /// DialogResult is still OK from the constructor.
        /// </summary>
        private void buttonOk_Click(object sender, EventArgs e)
        {
            // Returns to the intro form before this one closes.
            mParent.Show();
            Close();
        }

        private void buttonDownload_Click(object sender, EventArgs e)
        {
            using (new CenterWinDialog(this)) {
                // The Tag is set in every branch that shows buttonFUP, and a hidden button cannot
                // be clicked. So the cast always sees a version string here.
                FWUP01 upg = new FWUP01((string) buttonFUP.Tag);
                // Set before Close so the caller sees Abort, not the OK default.
                DialogResult = DialogResult.Abort;
                Close();
                // The upgrade window is shown after this form has closed.
                upg.Show();
            }
        }

        /// <summary>
        /// SelectAll leaves every cell selected after the copy.
        /// </summary>
        private void buttonCopyToClipboard_Click(object sender, EventArgs e)
        {
            dataGridViewReport.SelectAll();
            dataGridViewReport.ClipboardCopyMode = DataGridViewClipboardCopyMode.EnableAlwaysIncludeHeaderText;
            DataObject content = dataGridViewReport.GetClipboardContent();
            // GetClipboardContent returns null when no cells are selected, for example when the
            // grid has no rows. In that case nothing is copied and no message appears.
            if (content == null) return;
            // true keeps the copied text on the clipboard after the application exits.
            Clipboard.SetDataObject(content, true);


            // Reached only after the clipboard has been set.
            MessageBox.Show(T.getText("STR_CONTENT_COPIED_TO_CLIPBOARD"), T.getText("STR_SUCCESS"));
        }

        #region Dispose

        /// <summary>
        /// Owned components are released only on an explicit dispose, not from the finalizer path.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Visual Code

        /// <summary>
        /// The texts and fonts set here are defaults. setup replaces the version and description
        /// labels in every branch. buttonFUP starts visible until setup hides it. The
        /// BeginInit/EndInit pairs batch the grid and picture box setup, and the Load handler is
        /// attached here.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormReport));
            this.labelVersion = new System.Windows.Forms.Label();
            this.labelDescription = new System.Windows.Forms.Label();
            this.dataGridViewReport = new System.Windows.Forms.DataGridView();
            this.buttonOk = new System.Windows.Forms.Button();
            this.buttonCopyToClipboard = new System.Windows.Forms.Button();
            this.pictureBoxStatus = new System.Windows.Forms.PictureBox();
            this.buttonFUP = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewReport)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxStatus)).BeginInit();
            this.SuspendLayout();
            // 
            // labelVersion
            // 
            this.labelVersion.AutoSize = true;
            this.labelVersion.Font = new System.Drawing.Font("Dosis", 20.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            this.labelVersion.Location = new System.Drawing.Point(101, 9);
            this.labelVersion.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labelVersion.Name = "labelVersion";
            this.labelVersion.Size = new System.Drawing.Size(195, 44);
            this.labelVersion.TabIndex = 1;
            this.labelVersion.Text = "NorviDor 1.1.0";
            // 
            // labelDescription
            // 
            this.labelDescription.Location = new System.Drawing.Point(103, 44);
            this.labelDescription.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labelDescription.Name = "labelDescription";
            this.labelDescription.Size = new System.Drawing.Size(696, 63);
            this.labelDescription.TabIndex = 2;
            this.labelDescription.Text = "All devices found in the system have the correct firmware version.";
            // 
            // dataGridViewReport
            // 
            this.dataGridViewReport.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridViewReport.Location = new System.Drawing.Point(12, 123);
            this.dataGridViewReport.Name = "dataGridViewReport";
            this.dataGridViewReport.RowHeadersWidth = 51;
            this.dataGridViewReport.Size = new System.Drawing.Size(788, 384);
            this.dataGridViewReport.TabIndex = 3;
            // 
            // buttonOk
            // 
            this.buttonOk.Font = new System.Drawing.Font("Dosis", 15.75F);
            this.buttonOk.Location = new System.Drawing.Point(706, 517);
            this.buttonOk.Name = "buttonOk";
            this.buttonOk.Size = new System.Drawing.Size(93, 46);
            this.buttonOk.TabIndex = 4;
            this.buttonOk.Text = "Ok";
            this.buttonOk.UseVisualStyleBackColor = true;
            this.buttonOk.Click += new System.EventHandler(this.buttonOk_Click);
            // 
            // buttonCopyToClipboard
            // 
            this.buttonCopyToClipboard.Font = new System.Drawing.Font("Dosis", 15.75F);
            this.buttonCopyToClipboard.Location = new System.Drawing.Point(11, 517);
            this.buttonCopyToClipboard.Name = "buttonCopyToClipboard";
            this.buttonCopyToClipboard.Size = new System.Drawing.Size(186, 46);
            this.buttonCopyToClipboard.TabIndex = 5;
            this.buttonCopyToClipboard.Text = "Copy to Clipboard";
            this.buttonCopyToClipboard.UseVisualStyleBackColor = true;
            this.buttonCopyToClipboard.Click += new System.EventHandler(this.buttonCopyToClipboard_Click);
            // 
            // pictureBoxStatus
            // 
            this.pictureBoxStatus.Location = new System.Drawing.Point(22, 9);
            this.pictureBoxStatus.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.pictureBoxStatus.Name = "pictureBoxStatus";
            this.pictureBoxStatus.Size = new System.Drawing.Size(71, 73);
            this.pictureBoxStatus.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pictureBoxStatus.TabIndex = 0;
            this.pictureBoxStatus.TabStop = false;
            // 
            // buttonFUP
            // 
            this.buttonFUP.Font = new System.Drawing.Font("Dosis", 15.75F);
            this.buttonFUP.Location = new System.Drawing.Point(225, 517);
            this.buttonFUP.Name = "buttonFUP";
            this.buttonFUP.Size = new System.Drawing.Size(443, 46);
            this.buttonFUP.TabIndex = 6;
            this.buttonFUP.Text = "Firmware Upgrade";
            this.buttonFUP.UseVisualStyleBackColor = true;
            this.buttonFUP.Click += new System.EventHandler(this.buttonDownload_Click);
            // 
            // FormReport
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(10F, 26F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.ClientSize = new System.Drawing.Size(812, 571);
            this.ControlBox = false;
            this.Controls.Add(this.buttonFUP);
            this.Controls.Add(this.buttonCopyToClipboard);
            this.Controls.Add(this.buttonOk);
            this.Controls.Add(this.dataGridViewReport);
            this.Controls.Add(this.labelDescription);
            this.Controls.Add(this.labelVersion);
            this.Controls.Add(this.pictureBoxStatus);
            this.Font = new System.Drawing.Font("Dosis", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.Name = "FormReport";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "NorviDor version Detection Result";
            this.Load += new System.EventHandler(this.FormReport_Load);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewReport)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxStatus)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

    }
}
