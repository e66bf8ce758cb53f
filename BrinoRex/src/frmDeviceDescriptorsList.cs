/*
 * Shows one of the diagnostic model's device lists in an ObjectListView, picking the list by an
 * eDisplayDevicesFilters value passed to the constructor. The constructor subscribes to the
 * model's DiagnosticStatsReady event. Load sets the translated title and column headers and does
 * the first fill. Each later statistics event calls refresh, which moves onto the UI thread,
 * re-reads the selected model list, copies it and hands the copy to the control. Closing the form
 * runs kill, which stops queued refreshes, unsubscribes and raises WindowClosed for the owner.
 */
using BrightIdeasSoftware;
using static BrinoRex.DiagnosticModel;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace BrinoRex
{
    /// <summary>
    /// Lists the devices in one diagnostic category, chosen by the filter given at construction,
    /// and reloads them whenever new statistics arrive.
    /// </summary>
    public class frmDeviceDescriptorsList : Form
    {
        /// <summary>
        /// Raised by kill during FormClosing, so subscribers hear of it before the form is
        /// disposed.
        /// </summary>
        public event EventHandler WindowClosed;

        /// <summary>
        /// Null until the first refresh; after that it holds the new list built from the model list
        /// that _Filter selects, which is the list given to the control.
        /// </summary>
        List<DeviceDescriptorExtended> _Devices;
        /// <summary>
        /// Fixed at construction; it picks both the model list in refresh and the window title in
        /// Load.
        /// </summary>
        eDisplayDevicesFilters _Filter;
        /// <summary>
        /// Set only by kill and read only by refresh; Dispose(bool) does not touch it.
        /// </summary>
        bool mDisposed = false;

        /// <summary>
        /// The null check avoids raising the event when nobody has subscribed.
        /// </summary>
        protected virtual void OnWindowClosed()
        {
            if (WindowClosed != null)
            {
                // The sender is this form and the arguments are empty, so a handler learns only
                // which window closed.
                WindowClosed(this, new EventArgs());
            }
        }

        /// <summary>
        /// InitializeComponent must run first because it creates olvDescriptors, which the next
        /// line styles.
        /// </summary>
        public frmDeviceDescriptorsList(eDisplayDevicesFilters filter)
        {
            InitializeComponent();

            _Filter = filter;

            // This colour shows because the designer sets UseAlternatingBackColors to true.
            olvDescriptors.AlternateRowBackColor = ColorTranslator.FromHtml("#d2f5fd");

            // While subscribed, the diagnostic model holds a reference to this form. kill()
            // removes it when the form closes.
            Models.Instance.ModelDiagnostic.DiagnosticStatsReady += DiagnosticStatsReady;
        }

        /// <summary>
        /// The parameters only match the event's signature; none of the fourteen counts is used,
        /// because refresh reads the device lists from the model itself.
        /// </summary>
        void DiagnosticStatsReady(object sender, int aliveDevices, int aliveDevicesAndConfigurable, int aliveDevicesAndSecurable, int aliveDevicesAndLockable, int devicesInConfiguration, int devicesNotInConfiguration, int devicesOlderConfiguration, int devicesNewerConfiguration, int devicesWithSamePassword, int devicesWithOlderPassword, int devicesWithNewerPassword, int devicesLocked, int devicesUnlocked, int devicesUPTKMismatch)
        {
            // Statistics may be raised off the UI thread. BeginInvoke queues the refresh without
            // blocking the thread that raised the event.
            if (this.InvokeRequired)
            {
                BeginInvoke((MethodInvoker)(() =>
                {
                    refresh();
                }));
                return;
            }

            refresh();
        }


        /// <summary>
        /// With the default oneshot of false the column widths are left alone; passing true also
        /// auto-resizes every column, first to its content and then to its header.
        /// </summary>
        void refresh(bool oneshot = false)
        {
            // The same guard is repeated because refresh can be reached by paths other than the
            // statistics handler. The marshalled call always uses oneshot = false.
            if (this.InvokeRequired)
            {
                BeginInvoke((MethodInvoker)(() =>
                {
                    refresh();
                }));
                return;
            }

            // kill() sets this flag before unsubscribing, so a refresh already queued by
            // BeginInvoke when the window closes returns here without touching the list.
            if (mDisposed)
            {
                return;
            }

            // The source list is chosen again on every refresh, so the view follows the model's
            // latest lists. A filter value with no case keeps whatever _Devices already held.
            switch (_Filter)
            {
                case eDisplayDevicesFilters.DISP_DEVICES_LOCKED:
                    _Devices = Models.Instance.ModelDiagnostic.ListDevicesLocked;
                    break;

                case eDisplayDevicesFilters.DISP_DEVICES_UNLOCKED:
                    _Devices = Models.Instance.ModelDiagnostic.ListDevicesUnlocked;
                    break;

                case eDisplayDevicesFilters.DISP_DEVICES_PWD_SAME:
                    _Devices = Models.Instance.ModelDiagnostic.ListDevicesWithSamePassword;
                    break;

                case eDisplayDevicesFilters.DISP_DEVICES_PWD_OLDER:
                    _Devices = Models.Instance.ModelDiagnostic.ListDevicesWithOlderPassword;
                    break;

                case eDisplayDevicesFilters.DISP_DEVICES_PWD_NEWER:
                    _Devices = Models.Instance.ModelDiagnostic.ListDevicesWithNewerPassword;
                    break;

                case eDisplayDevicesFilters.DISP_DEVICES_CONFIGURED:
                    _Devices = Models.Instance.ModelDiagnostic.ListDevicesInConfiguration;
                    break;

                case eDisplayDevicesFilters.DISP_DEVICES_NOT_IN_CONFIGURATION:
                    _Devices = Models.Instance.ModelDiagnostic.ListDevicesNotInConfiguration;
                    break;

                case eDisplayDevicesFilters.DISP_DEVICES_NEW_CONFIGURATION:
                    _Devices = Models.Instance.ModelDiagnostic.ListDevicesNewerConfiguration;
                    break;

                // The waiting filter reads the model's older-configuration list, which matches the
                // waiting-for-configuration title that Load sets.
                case eDisplayDevicesFilters.DISP_DEVICES_WAITING:
                    _Devices = Models.Instance.ModelDiagnostic.ListDevicesOlderConfiguration;
                    break;
            }

            // the list is copied so that sorting in the control does not reorder the original list
            DeviceDescriptorExtended[] array = new DeviceDescriptorExtended[_Devices.Count];
            // The array is sized to Count, which is exactly what CopyTo needs. An empty model list
            // gives an empty array and an empty view.
            _Devices.CopyTo(array);

            _Devices = new List<DeviceDescriptorExtended>(array);

            // The copy holds the same element objects as the model's list, so the rewrite below is
            // also seen through the model's list.
            foreach (DeviceDescriptorExtended dev in _Devices)
            {
                // This runs on every refresh. A rewritten model no longer equals the tested
                // string, so it is never rewritten twice.
                if (dev.model == "1139.3")
                {
                    dev.model = "1160.3-1139.3";
                }
            }

            // SetObjects replaces all rows with the copy, so sorting or filtering in the control
            // works on the copy.
            olvDescriptors.SetObjects(_Devices);

            if (oneshot == true)
            {
                foreach (ColumnHeader ch in olvDescriptors.Columns)
                {
                    ch.AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);
                    ch.AutoResize(ColumnHeaderAutoResizeStyle.HeaderSize);
                }
            }
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            // Close raises FormClosing, which runs kill. The designer also makes this button the
            // AcceptButton, so pressing Enter closes the form the same way.
            Close();
        }

        private void olvDescriptors_FormatRow(object sender, FormatRowEventArgs e)
        {
        }

        /// <summary>
        /// Stops updates and tells the owner the window has closed. It is called from FormClosing.
        /// </summary>
        public void kill()
        {
            // Set first so queued callbacks stop before the handler is removed.
            mDisposed = true;

            // Failures while unsubscribing are ignored so that WindowClosed is still raised.
            try
            {
                // After this the model no longer holds a reference to this form or calls into it.
                Models.Instance.ModelDiagnostic.DiagnosticStatsReady -= DiagnosticStatsReady;
            }
            catch
            {
            }

            OnWindowClosed();
        }

        private void frmDeviceDescriptorsList_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Putting kill here means closing by the OK button and closing from the title bar both
            // stop updates and notify the owner.
            kill();
        }

        private void frmDeviceDescriptorsList_Load(object sender, EventArgs e)
        {
            // This generic title stays when the filter has no title case below.
            Text = USharpShared.T.getText("STR_DEVICES");

            // These cases mirror the switch in refresh. A filter added to one switch needs a
            // matching case in the other.
            switch (_Filter)
            {
                case eDisplayDevicesFilters.DISP_DEVICES_CONFIGURED:
                    Text = USharpShared.T.getText("STR_CONFIGURED_DEVICES");
                    break;

                case eDisplayDevicesFilters.DISP_DEVICES_NEW_CONFIGURATION:
                    Text = USharpShared.T.getText("STR_DEVICES_WITH_NEWER_CONFIG");
                    break;

                case eDisplayDevicesFilters.DISP_DEVICES_NOT_IN_CONFIGURATION:
                    Text = USharpShared.T.getText("STR_DEVICES_NOT_IN_CONFIG");
                    break;

                case eDisplayDevicesFilters.DISP_DEVICES_WAITING:
                    Text = USharpShared.T.getText("STR_DEVICES_WAITING_FOR_CONFIG");
                    break;

                case eDisplayDevicesFilters.DISP_DEVICES_LOCKED:
                    Text = USharpShared.T.getText("STR_LOCKED_DEVICES");
                    break;

                case eDisplayDevicesFilters.DISP_DEVICES_UNLOCKED:
                    Text = USharpShared.T.getText("STR_UNLOCKED_DEVICES");
                    break;

                case eDisplayDevicesFilters.DISP_DEVICES_PWD_SAME:
                    Text = USharpShared.T.getText("STR_DEVICES_WITH_SAME_PASSWORD");
                    break;

                case eDisplayDevicesFilters.DISP_DEVICES_PWD_OLDER:
                    Text = USharpShared.T.getText("STR_DEVICES_WITH_OLDER_PASSWORD");
                    break;

                case eDisplayDevicesFilters.DISP_DEVICES_PWD_NEWER:
                    Text = USharpShared.T.getText("STR_DEVICES_WITH_NEWER_PASSWORD");
                    break;
            }

            // Headers are set by position and rely on the designer order: model, IP, MAC,
            // configuration.
            olvDescriptors.Columns[0].Text = USharpShared.T.getText("STR_MODEL");
            olvDescriptors.Columns[1].Text = USharpShared.T.getText("STR_IP");
            olvDescriptors.Columns[2].Text = USharpShared.T.getText("STR_MAC");
            olvDescriptors.Columns[3].Text = USharpShared.T.getText("STR_CONFIGURATION");

            // This runs after the translated headers are set and before the first fill.
            olvDescriptors.AutoSizeColumns();

            // The first fill happens here, after titles and headers are set. Later fills come from
            // statistics events.
            refresh();
        }

        /// <summary>
        /// Releases only the designer's component container. The diagnostic subscription is removed
        /// by kill, not here.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmDeviceDescriptorsList));
            this.olvDescriptors = new BrightIdeasSoftware.ObjectListView();
            this.olvColModel = new BrightIdeasSoftware.OLVColumn();
            this.olvColIpAddr = new BrightIdeasSoftware.OLVColumn();
            this.olvColumnMacAddress = new BrightIdeasSoftware.OLVColumn();
            this.olvColConfig = new BrightIdeasSoftware.OLVColumn();
            this.btnOk = new ZalneTro.StyledButton1();
            ((System.ComponentModel.ISupportInitialize)(this.olvDescriptors)).BeginInit();
            this.SuspendLayout();
            // 
            // olvDescriptors
            // 
            this.olvDescriptors.AllColumns.Add(this.olvColModel);
            this.olvDescriptors.AllColumns.Add(this.olvColIpAddr);
            this.olvDescriptors.AllColumns.Add(this.olvColumnMacAddress);
            this.olvDescriptors.AllColumns.Add(this.olvColConfig);
            this.olvDescriptors.AllowColumnReorder = true;
            this.olvDescriptors.AllowDrop = true;
            this.olvDescriptors.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.olvDescriptors.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.olvDescriptors.CellEditUseWholeCell = false;
            this.olvDescriptors.CheckedAspectName = "";
            this.olvDescriptors.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.olvColModel,
            this.olvColIpAddr,
            this.olvColumnMacAddress,
            this.olvColConfig});
            this.olvDescriptors.Cursor = System.Windows.Forms.Cursors.Default;
            this.olvDescriptors.FullRowSelect = true;
            this.olvDescriptors.HeaderWordWrap = true;
            this.olvDescriptors.HideSelection = false;
            this.olvDescriptors.IncludeColumnHeadersInCopy = true;
            this.olvDescriptors.Location = new System.Drawing.Point(14, 19);
            this.olvDescriptors.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.olvDescriptors.Name = "olvDescriptors";
            this.olvDescriptors.OverlayText.Alignment = System.Drawing.ContentAlignment.BottomLeft;
            this.olvDescriptors.OverlayText.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(192)))), ((int)(((byte)(192)))), ((int)(((byte)(0)))));
            this.olvDescriptors.OverlayText.BorderWidth = 2F;
            this.olvDescriptors.OverlayText.Rotation = -20;
            this.olvDescriptors.OverlayText.Text = "";
            this.olvDescriptors.RowHeight = 40;
            this.olvDescriptors.SelectColumnsOnRightClickBehaviour = BrightIdeasSoftware.ObjectListView.ColumnSelectBehaviour.Submenu;
            this.olvDescriptors.ShowCommandMenuOnRightClick = true;
            this.olvDescriptors.ShowGroups = false;
            this.olvDescriptors.ShowHeaderInAllViews = false;
            this.olvDescriptors.ShowItemToolTips = true;
            this.olvDescriptors.Size = new System.Drawing.Size(812, 588);
            this.olvDescriptors.SortGroupItemsByPrimaryColumn = false;
            this.olvDescriptors.TabIndex = 1;
            this.olvDescriptors.UseAlternatingBackColors = true;
            this.olvDescriptors.UseCellFormatEvents = true;
            this.olvDescriptors.UseCompatibleStateImageBehavior = false;
            this.olvDescriptors.UseFilterIndicator = true;
            this.olvDescriptors.UseFiltering = true;
            this.olvDescriptors.UseHotItem = true;
            this.olvDescriptors.View = System.Windows.Forms.View.Details;
            this.olvDescriptors.FormatRow += new System.EventHandler<BrightIdeasSoftware.FormatRowEventArgs>(this.olvDescriptors_FormatRow);
            // 
            // olvColModel
            // 
            this.olvColModel.AspectName = "model";
            this.olvColModel.Text = "Model";
            this.olvColModel.Width = 108;
            // 
            // olvColIpAddr
            // 
            this.olvColIpAddr.AspectName = "ip_addr";
            this.olvColIpAddr.Text = "Ip";
            this.olvColIpAddr.Width = 132;
            // 
            // olvColumnMacAddress
            // 
            this.olvColumnMacAddress.AspectName = "mac_addr";
            this.olvColumnMacAddress.HeaderCheckBoxUpdatesRowCheckBoxes = false;
            this.olvColumnMacAddress.MinimumWidth = 40;
            this.olvColumnMacAddress.Text = "Mac";
            this.olvColumnMacAddress.ToolTipText = "";
            this.olvColumnMacAddress.Width = 150;
            // 
            // olvColConfig
            // 
            this.olvColConfig.AspectName = "configTimestampAsString";
            this.olvColConfig.Text = "Configuration";
            this.olvColConfig.Width = 320;
            // 
            // btnOk
            // 
            this.btnOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOk.BackColor = System.Drawing.Color.White;
            this.btnOk.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnOk.Font = new System.Drawing.Font("Dosis", 9.749999F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnOk.ForeColor = System.Drawing.Color.Black;
            this.btnOk.Location = new System.Drawing.Point(743, 614);
            this.btnOk.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(83, 36);
            this.btnOk.TabIndex = 2;
            this.btnOk.Text = "Ok";
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // frmDeviceDescriptorsList
            // 
            this.AcceptButton = this.btnOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 18F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(830, 662);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.olvDescriptors);
            this.Font = new System.Drawing.Font("Dosis", 9.749999F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.Name = "frmDeviceDescriptorsList";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Devices";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmDeviceDescriptorsList_FormClosing);
            this.Load += new System.EventHandler(this.frmDeviceDescriptorsList_Load);
            ((System.ComponentModel.ISupportInitialize)(this.olvDescriptors)).EndInit();
            this.ResumeLayout(false);
        }
        #endregion

        /// <summary>
        /// Stays null unless the designer adds components, which is why Dispose checks it.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Its columns read the model, ip_addr, mac_addr and configTimestampAsString members of
        /// DeviceDescriptorExtended through their AspectName values.
        /// </summary>
        private BrightIdeasSoftware.ObjectListView olvDescriptors;
        private BrightIdeasSoftware.OLVColumn olvColumnMacAddress;
        /// <summary>
        /// This button is the form's AcceptButton, and its click handler closes the form.
        /// </summary>
        private ZalneTro.StyledButton1 btnOk;
        private BrightIdeasSoftware.OLVColumn olvColIpAddr;
        private BrightIdeasSoftware.OLVColumn olvColModel;
        private BrightIdeasSoftware.OLVColumn olvColConfig;
    }
}
