/*
 * Shows the rows of a DiagnosticModel in a paged grid that the user can filter by state or text
 * and sort, and sends commands to the device in the selected row. The Model setter subscribes to
 * the model's events, and those handlers move model callbacks onto the UI thread. A data refresh
 * runs in two steps: DiagnosticDataReady unbinds the grid and DiagnosticDataDone binds it again.
 * Ping, internet check, UPS status and date/time set a status field to waiting, send the request
 * through the model, and run a WaitWindow worker that polls that field until a model handler
 * changes it or a step limit runs out. Most grid changes end in updatePaginationStatus, which
 * selects the first row and sets the command buttons through toggleDeviceSpecificButtons.
 */
using System;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using FensaRa.Uptk;
using UPTK_Extension;
using ZalneTro;
using USharpShared;
using UtilityClass;
using static FensaRa.Uptk.UPTKException;
using BrinoRex.Projects;

namespace BrinoRex
{
    public partial class usrPanelDiagnostic : UserPanel, PanelBase
    {
        /// <summary>
        /// Row index the keyboard handler moves from. -1 means no row is tracked. Clicks and
        /// updatePaginationStatus set it, and Escape clears it.
        /// </summary>
        private int mSelectedRow=-1;
        /// <summary>
        /// The grid is bound through this source in Load and after a data refresh ends. Filter,
        /// sort and page changes bind the grid straight to the model's source and only suspend and
        /// resume this one around that.
        /// </summary>
        private BindingSource mBindingSource = new BindingSource();
        /// <summary>
        /// Shared cell styles: red for values that are not the localized yes, green for yes. Load
        /// gives them bold fonts built from the grid font, so they have no font before Load runs.
        /// </summary>
        DataGridViewCellStyle styleErr = new DataGridViewCellStyle();
        DataGridViewCellStyle styleOk = new DataGridViewCellStyle(); 

        public usrPanelDiagnostic(Form father)
        {
            InitializeComponent();
            // The localized hint replaces the designer placeholder. mReady is raised only after
            // this, so the TextChanged event from this assignment returns early. Without that, it
            // would filter through mModel, which stays unset until the Model setter runs.
            textBoxSearch.Text = T.getText("STR_DIAG_SEARCH_TOOLTIP");
            mReady = true;

        }

        /// <summary>
        /// Disposes the binding source, then unbinds the grid.
        /// </summary>
        public void DisposeObjects()
        {
            mBindingSource.Dispose();
            dataGridViewDevices.DataSource = null;
        }

        private DiagnosticModel mModel;
        /// <summary>
        /// There is one reply field per request/reply command. A click sets it to
        /// WAITING_FOR_RESPONSE, the model's result handler overwrites it, and the matching worker
        /// polls it. Each field starts at its enum's first member, WAITING_FOR_RESPONSE.
        /// </summary>
        private ePingStatus mPingMessageAnswerReceived;
        private eCheckInternetConnectionStatus mCheckInternetConnectionAnswerReceived;
        private eUPSInfoStatus mUPSInfoMessageAnswerReceived;
        private eDateTimeStatus mDateTimeMessageAnswerReceived;
        /// <summary>
        /// Last device count reported by DiagnosticDataDone. The devices label shows it.
        /// </summary>
        private int mNumDevicesFound;
        /// <summary>
        /// Stays false during construction, so TextChanged does nothing until the constructor has
        /// set the hint text.
        /// </summary>
        private bool mReady;
        /// <summary>
        /// Cleared on the first DiagnosticDataDone that reports at least one device; that call also
        /// runs one forceRefresh. Later reports with devices don't force another refresh.
        /// </summary>
        private bool mIsFirstTime = true;

        /// <summary>
        /// Must be set before the panel loads, because Load, the filter handler and
        /// updatePaginationStatus all call mModel. Each set subscribes this panel's handlers to the
        /// given model, then passes the panel to it through setGUI.
        /// </summary>
        public DiagnosticModel Model
        {
            set
            {
                mModel = value;

                mModel.DiagnosticStarted += new DiagnosticModel.DiagnosticFailedHandler(_model_DiagnosticStarted);
                mModel.DiagnosticDataReady += new DiagnosticModel.DiagnosticDataReadyHandler(_model_DiagnosticDataReady);
                mModel.DiagnosticDataDone += new DiagnosticModel.DiagnosticDataDoneHandler(_model_DiagnosticDataDone);
                mModel.PingResultReady += new DiagnosticModel.PingResultHandler(_model_PingResultReady);
                mModel.CheckInternetConnectionResultReady += new DiagnosticModel.CheckInternetConnectionResultHandler(_model_CheckInternetConnectionResultReady);
                mModel.GetUPSStatusResultReady += new DiagnosticModel.GetUPSStatusResultHandler(_model_GetUPSStatusResultReady);
                mModel.DateTimeReceived += new DiagnosticModel.DateTimeReceivedHandler(_model_DateTimeReceived);

                mModel.setGUI(this);
            }
        }

        /// <summary>
        /// The grid font is set before the styles below build their bold fonts from it. The styles
        /// copy whatever font the grid has at that moment.
        /// </summary>
        private void usrPanelDiagnostic_Load(object sender, EventArgs e)
        {
            Global.improveGridView(dataGridViewDevices);
            dataGridViewDevices.Font = new Font("Dosis", 10);
            // The model's data source is bound through mBindingSource, not set on the grid
            // directly.
            mBindingSource.DataSource = mModel.getDiagnosticDataSource();
            // A table refresh before the first show bound the grid to the still empty source: bind again
            // so the grid makes its columns.
            dataGridViewDevices.DataSource = null;
            dataGridViewDevices.DataSource = mBindingSource;

            // Every column except the last sizes to its displayed cells, and the last fills the
            // remaining width. For example, with 13 columns, indices 0–11 get DisplayedCells and
            // 12 gets Fill. This reads Columns[Count-1], so it relies on the rebind above having
            // produced columns.
            for(int i=0;i<dataGridViewDevices.Columns.Count-1;i++)
            {
                dataGridViewDevices.Columns[i].AutoSizeMode = DataGridViewAutoSizeColumnMode.DisplayedCells;

            }
            dataGridViewDevices.Columns[dataGridViewDevices.Columns.Count - 1].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;

            // Full-row selection lets SelectedRows hold the clicked row. The command handlers read
            // the MAC and IP from it.
            dataGridViewDevices.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            // Under Mono the font scaling moves the table up but not the top panel's minimum height: the panel
            // reaches over the table's column headers, so the table goes in front of it.
            dataGridViewDevices.BringToFront();

            styleOk.ForeColor = Color.Green;
            styleErr.ForeColor = Color.Red;
            
            styleOk.Font = new Font(dataGridViewDevices.Font, FontStyle.Bold);
            styleErr.Font = new Font(dataGridViewDevices.Font, FontStyle.Bold);

            // With enable false, the device type is empty and isSmartDevice is false, so the
            // command buttons start disabled with their off icons.
            toggleDeviceSpecificButtons(false);

            labelDevicesNo.Text = T.getText("STR_DEVICES_FOUND") + ": " + mNumDevicesFound.ToString();
            labelShow.Text = T.getText("STR_SHOW");

            // The order of the items sets the index passed to filterData(int): 0 is all, 1 broken,
            // 2 working. Moving SelectedIndex from -1 to 0 raises the combo handler, which
            // filters, rebinds and shows the grid.
            cbFilter.Items.Clear();

            cbFilter.Items.Add(T.getText("STR_ALL"));
            cbFilter.Items.Add(T.getText("STR_BROKEN"));
            cbFilter.Items.Add(T.getText("STR_WORKING"));

            cbFilter.SelectedIndex = 0;
            disableTabStop(this);
            // Sets the page label and arrow buttons from the model's first-page state.
            updatePaginationStatus();

            // Nine tooltips, one per icon button, with localized text. ShowAlways keeps them
            // working when the control's form is not active.
            ToolTip tt1 = new ToolTip();
            tt1.ShowAlways = true;
            tt1.SetToolTip(this.buttonCheckInternetConnection, T.getText("STR_CHECK_INTERNET_CONNECTION"));

            ToolTip tt2 = new ToolTip();
            tt2.ShowAlways = true;
            tt2.SetToolTip(this.buttonReboot, T.getText("STR_REBOOT"));

            ToolTip tt3 = new ToolTip();
            tt3.ShowAlways = true;
            tt3.SetToolTip(this.buttonPing, T.getText("STR_PING"));

            ToolTip tt4 = new ToolTip();
            tt4.ShowAlways = true;
            tt4.SetToolTip(this.buttonFactoryReset, T.getText("STR_FACTORY_RESET"));

            ToolTip tt5 = new ToolTip();
            tt5.ShowAlways = true;
            tt5.SetToolTip(this.buttonEraseConfig, T.getText("STR_ERASE_CONFIG"));

            ToolTip tt6 = new ToolTip();
            tt6.ShowAlways = true;
            tt6.SetToolTip(this.buttonUPSInfo, T.getText("STR_GET_UPS_INFO"));

            ToolTip tt7 = new ToolTip();
            tt7.ShowAlways = true;
            tt7.SetToolTip(this.buttonFailureInfo, T.getText("STR_GET_FAILURE_INFO"));

            ToolTip tt8 = new ToolTip();
            tt8.ShowAlways = true;
            tt8.SetToolTip(this.buttonCSV, T.getText("STR_EXPORT_ALL_TO_CSV"));

            ToolTip tt9 = new ToolTip();
            tt9.ShowAlways = true;
            tt9.SetToolTip(this.buttonTime, T.getText("STR_GET_DATE_TIME"));


            // The combo handler above has just shown the grid, so it is hidden again here. It
            // stays hidden until DiagnosticStarted, a filter, search, sort or page change shows
            // it, or updateUI sets it from mEnabled.
            dataGridViewDevices.Visible=false;

            

        }

        #region event handlers device manager events

        /// <summary>
        /// The model may raise its events off the UI thread. This handler then queues itself with
        /// BeginInvoke and returns without waiting, so the grid is changed only on the UI thread.
        /// The data handlers below follow the same pattern.
        /// </summary>
        private void _model_DiagnosticStarted(
            object sender)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new MethodInvoker(delegate () { _model_DiagnosticStarted(sender); }));
                return;
            }
            dataGridViewDevices.Visible = true;
        }
        /// <summary>
        /// First half of a refresh. The grid is unbound, binding is suspended, and the grid is
        /// disabled so it takes no input while the model rewrites its rows. DiagnosticDataDone
        /// undoes all three.
        /// </summary>
        private void _model_DiagnosticDataReady(   object sender )
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new MethodInvoker(delegate () { _model_DiagnosticDataReady(sender); }));
                return;
            }
                dataGridViewDevices.DataSource = null;
                mBindingSource.SuspendBinding();
                dataGridViewDevices.Enabled = false;
        }
        private void _model_DiagnosticDataDone(
            object sender,
            int numDevices)
        {
            // The count is stored before the thread check, so when called off the UI thread it is
            // written there and again by the queued call, with the same value.
            mNumDevicesFound = numDevices;
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new MethodInvoker(delegate () { _model_DiagnosticDataDone(sender,numDevices); }));
                return;
            }

            // The shown page is a copy of the model's table: fill it again from the refreshed rows.
            mModel.getDiagnosticDataSource();
            // Undoes the suspend and unbind from DiagnosticDataReady, binding through
            // mBindingSource again.
            mBindingSource.ResumeBinding();
            dataGridViewDevices.DataSource = mBindingSource;
            dataGridViewDevices.Enabled= true;
            dataGridViewDevices.Refresh();
            labelDevicesNo.Text = T.getText("STR_DEVICES_FOUND") + ": " + mNumDevicesFound.ToString();

            // Only the first report with devices triggers forceRefresh. A report with 0 devices
            // leaves mIsFirstTime set, so the refresh waits for a later, non-empty report.
            if (mIsFirstTime && numDevices>0)
            {
                mIsFirstTime = false;
                forceRefresh();
            }
        }

        /// <summary>
        /// Runs on whatever thread raises the event and touches no controls, so it does not
        /// marshal. It sleeps one second on that thread before setting the field, so
        /// WorkerMethodPing sees the answer at least a second after it arrives.
        /// </summary>
        private void _model_PingResultReady(
            object sender,
            bool timedOut,
            string MACAddress)
        {  
            Thread.Sleep(1000);
            if (timedOut)
            {
                mPingMessageAnswerReceived = ePingStatus.RESPONSE_TIMED_OUT;
            }
            else
            {
                mPingMessageAnswerReceived = ePingStatus.RESPONSE_OK;
            }
        }
        private void _model_CheckInternetConnectionResultReady(
            object sender,
            bool connected,
            string MACAddress)
        {
            // Either outcome ends the worker's wait. Only RESPONSE_OK makes the worker report
            // "OK".
            if(connected)
            {
                mCheckInternetConnectionAnswerReceived = eCheckInternetConnectionStatus.RESPONSE_OK;
            }
            else
            {
                mCheckInternetConnectionAnswerReceived = eCheckInternetConnectionStatus.RESPONSE_KO;
            }

        }

        /// <summary>
        /// Text shown in the UPS dialog. It is set by the UPS result handler before that handler's
        /// status change ends the worker's wait.
        /// </summary>
        private string mUPSInfoText = "";
        
        private void _model_GetUPSStatusResultReady(
            object sender,
            bool success,
            string UPSStatus)
        {      
            // The field is set to RESPONSE_OK even when success is false. The worker then reports
            // "OK" and the click handler shows mUPSInfoText, which holds the localized not-found
            // text. The "KO" message appears only when no answer comes before the worker's step
            // limit.
            mUPSInfoMessageAnswerReceived = eUPSInfoStatus.RESPONSE_OK; 
            if(!success)
            {
                mUPSInfoText = T.getText("STR_UPS_NOT_FOUND");
            }
            else
            {
                mUPSInfoText = UPSStatus;
            }
        }

        /// <summary>
        /// Text shown in the date/time dialog. On failure it holds the UPS not-found string, shown
        /// under the success title, because the status is still set to RESPONSE_OK.
        /// </summary>
        private string mDateTimeInfoText = "";

        private void _model_DateTimeReceived(
            object sender,
            bool success,
            DiagnosticDateTimeInfo statusInfo)
        {
            mDateTimeMessageAnswerReceived = eDateTimeStatus.RESPONSE_OK;
            if (!success)
            {
                mDateTimeInfoText = T.getText("STR_UPS_NOT_FOUND");
            }
            else
            {
                // The device's time-zone offset is added to its timestamp before conversion. For
                // example, a stamp of 1000 with an offset of 3600 converts 4600.
                DateTime date = Utils.ConvertEpochToLocalTime((long)statusInfo.localTimeStampInSeconds + statusInfo.tzOffsetInSeconds);
                // DateTime.ToString with no format uses the current culture's general date and
                // time pattern.
                string datestr = date.ToString();

                // Template arguments in order: MAC address, formatted date, uptime in seconds.
                mDateTimeInfoText = T.getText("STR_DATE_TIME_ON_DEVICE", new string[]
                {
                    statusInfo.MACAddress,
                    datestr,
                    statusInfo.uptimeInInSeconds.ToString()
                });
            }
        }
        #endregion

        /// <summary>
        /// Colors cells 8, 9 and 10 of each row green when the value equals the localized yes, red
        /// otherwise. It then refits row heights and applies the combo filter and then the text
        /// filter again.
        /// </summary>
        private void ApplyStyles()
        {
            foreach (DataGridViewRow row in dataGridViewDevices.Rows)
            {
                if (row.Cells[8].Value.Equals(T.getText("STR_YES")))
                    row.Cells[8].Style = styleOk;
                else
                    row.Cells[8].Style = styleErr;

                if (row.Cells[9].Value.Equals(T.getText("STR_YES")))
                    row.Cells[9].Style = styleOk;
                else
                    row.Cells[9].Style = styleErr;

                if (row.Cells[10].Value.Equals(T.getText("STR_YES")))
                    row.Cells[10].Style = styleOk;
                else
                    row.Cells[10].Style = styleErr;
            }

            // AutoResizeRow refits each row's height to its content after the bold styles are
            // applied.
            for(int i= 0;i<dataGridViewDevices.Rows.Count;i++)
            {
                dataGridViewDevices.AutoResizeRow(i);
            }

            // Runs the combo filter again, which rebinds the grid. The text filter is then applied
            // only when the box holds user text; black marks user text and dark gray the
            // placeholder.
            cbFilter_SelectedIndexChanged(null, null);

            if (textBoxSearch.ForeColor == Color.Black && textBoxSearch.Text.Length > 0)
            {
                mModel.filterData(textBoxSearch.Text);
            }
            else
            {
                mModel.filterDataOff();
            }

            updatePaginationStatus();
        }

        private void updatePaginationStatus()
        {
            // The page number is shown 1-based. For example, a current page of 0 with 3 pages
            // passes "1" and "3" to the STR_PAGE template.
            labelPageInfo.Text = T.getText("STR_PAGE", new string[]
                {(mModel.getCurrentpage()+1).ToString(),
                 mModel.getTotalPages().ToString()});
           

            // With 3 pages, page 0 enables only buttonPageUp and page 2 only buttonPageDown. With
            // 1 page both arrows are disabled.
            buttonPageDown.Enabled = mModel.getCurrentpage() > 0;
            buttonPageUp.Enabled=mModel.getCurrentpage() < mModel.getTotalPages() - 1;

            if (buttonPageDown.Enabled)
                buttonPageDown.BackColor = Color.White;
            else
                buttonPageDown.BackColor = Color.FromArgb(0xAFAFAF);
            if (buttonPageUp.Enabled)
                buttonPageUp.BackColor = Color.White;
            else
                buttonPageUp.BackColor = Color.FromArgb(0xAFAFAF);

            // Each rebind that ends here selects the first row. The button states below follow
            // that row, so the selection jumps to the top after a filter, search or page change.
            if(dataGridViewDevices.Rows.Count>0)
            {               
                dataGridViewDevices.Rows[0].Selected = true;
            }


            if (dataGridViewDevices.SelectedRows.Count>0 )
            {
                mSelectedRow = dataGridViewDevices.SelectedRows[0].Index;
                dataGridViewDevices.Rows[mSelectedRow].Selected = true;
                // Failure info counts as available when cell 11 reads the localized no. Cell 10
                // gives configured, cell 8 alive, and cell 1 the device type passed to
                // toggleDeviceSpecificButtons.
                bool failureInfoAvailable = ((string)(dataGridViewDevices.Rows[mSelectedRow].Cells[11].Value)) == T.getText("STR_NO");
                bool configured = ((string)(dataGridViewDevices.Rows[mSelectedRow].Cells[10].Value)) == T.getText("STR_YES");
                bool isAlive = ((string)(dataGridViewDevices.Rows[mSelectedRow].Cells[8].Value)) == T.getText("STR_YES");

                toggleDeviceSpecificButtons(true, (string)(dataGridViewDevices.Rows[mSelectedRow].Cells[1].Value), failureInfoAvailable, configured, isAlive);

            }
            else
            {
                // With no rows, all command buttons are disabled.
                toggleDeviceSpecificButtons(false);
            }
        }

        private void buttonReboot_Click(
            object sender,
            EventArgs e)
        {
            string macAddress;

            // The MAC comes from cell 4 of the first selected row. The message reports only
            // whether the model accepted the reboot command.
            macAddress = (string)(dataGridViewDevices.SelectedRows[0].Cells[4].Value);
            if (mModel.StdIntRebootDevice(macAddress))
            {
                System.Windows.Forms.MessageBox.Show(T.getText("STR_REBOOT_COMMAND_SENT"));
            }
            else
            {
                System.Windows.Forms.MessageBox.Show(T.getText("STR_ERROR_SENDING_COMMAND"));
            }
        }

        private void textBoxSearch_TextChanged(object sender, EventArgs e)
        {
            // Returns during construction, before mReady is set.
            if (!mReady)
                return;
            dataGridViewDevices.Hide();
            // Empty text means placeholder state: dark gray and no text filter. Any text turns
            // black and filters by that text.
            if (textBoxSearch.Text.Length == 0)
            {
                textBoxSearch.ForeColor = Color.DarkGray;
                mModel.filterDataOff();
            }
            else
            {
                textBoxSearch.ForeColor = Color.Black;
                mModel.filterData(textBoxSearch.Text);
            }

  
            // Binds the grid straight to the model's filtered source, then updates paging and
            // selection for the new row set.
            mBindingSource.SuspendBinding();
            dataGridViewDevices.DataSource=mModel.getDiagnosticDataSource();
            mBindingSource.ResumeBinding();
            dataGridViewDevices.Refresh();
            dataGridViewDevices.Show();
            updatePaginationStatus();
        }

        private void textBoxSearch_Click(
            object sender,
            EventArgs e)
        {
            // The first click on the placeholder turns the text black and clears it. Clearing
            // raises TextChanged, which sees empty text, turns the color back to dark gray and
            // turns the filter off. The box stays empty and gray until typing starts.
            if ((textBoxSearch.ForeColor == Color.DarkGray))
            {
                textBoxSearch.ForeColor = Color.Black;
                textBoxSearch.Text = "";
            }
        }

        private void dataGridViewDevices_CellClick(
            object sender,
            DataGridViewCellEventArgs e)
        {

            // Header clicks have a RowIndex of -1 and are skipped here; ColumnHeaderMouseClick
            // handles them.
            if (-1 != e.RowIndex)
            {
                mSelectedRow = e.RowIndex;
                dataGridViewDevices.Rows[mSelectedRow].Selected = true;
                // Same cell reading as updatePaginationStatus: cell 11 read as no means failure
                // info is available, cell 10 configured, cell 8 alive, cell 1 device type.
                bool failureInfoAvailable = ((string)(dataGridViewDevices.Rows[mSelectedRow].Cells[11].Value)) == T.getText("STR_NO") ;
                bool configured = ((string)(dataGridViewDevices.Rows[mSelectedRow].Cells[10].Value)) == T.getText("STR_YES") ;
                bool isAlive = ((string)(dataGridViewDevices.Rows[mSelectedRow].Cells[8].Value)) == T.getText("STR_YES");
                toggleDeviceSpecificButtons(true, (string)(dataGridViewDevices.Rows[mSelectedRow].Cells[1].Value), failureInfoAvailable, configured, isAlive);
            }
        }

        /// <summary>
        /// The defaults give the disabled state. With enable false, isSmartDevice and the
        /// erase-config condition are false, and failureInfoAvailable defaults to false, so every
        /// button is off.
        /// </summary>
        private void toggleDeviceSpecificButtons(
            bool enable,
            string deviceType="",
            bool failureInfoAvailable=false,
            bool configured=true,
            bool isAlive=true)
        {

            // This combined type string is replaced by its second part before the smart-device
            // lookup and the type checks below.
            if(deviceType== "1160.3-1139.3")
            {
                deviceType = "1139.3";
            }
            // A device counts as smart only when enable is true and ConfigurationManager accepts
            // its type.
            bool isSmartDevice = enable && ConfigurationManager.isSmartDevice(deviceType);

            // Remote mode is false when no project is open.
            bool isRemoteMode = Project.Instance != null
                && Project.Instance.getProjectSettigs().isRemote;


            // For a live device, each button gets its own rule. Factory reset and erase config are
            // also blocked in remote mode.
            if (isAlive)
            {
                buttonCheckInternetConnection.Enabled = (isSmartDevice);
                buttonReboot.Enabled = (isSmartDevice) && (deviceType != "1060.41");
                buttonPing.Enabled = isSmartDevice;

                buttonFactoryReset.Enabled = isSmartDevice && !isRemoteMode;

                // The non-short-circuit & gives the same result as && for these two bools.
                buttonEraseConfig.Enabled = (enable & configured) && !isRemoteMode;

                // UPS info is enabled only for type "1060.1". Failure info follows its flag alone,
                // without the enable check.
                buttonUPSInfo.Enabled = (enable && deviceType == "1060.1");
                buttonFailureInfo.Enabled = failureInfoAvailable;

                buttonTime.Enabled = isSmartDevice;

            }
            else
            {
                // A device that is not alive disables every command button, whatever its type.
                buttonCheckInternetConnection.Enabled = 
                    buttonReboot.Enabled = 
                    buttonPing.Enabled = 
                    buttonFactoryReset.Enabled = 
                    buttonEraseConfig.Enabled =
                    buttonUPSInfo.Enabled = 
                    buttonFailureInfo.Enabled =
                    buttonTime.Enabled=false;

            }


            // Each button shows its normal icon when enabled and its "_off" icon when disabled.
            if(buttonPing.Enabled)
                buttonPing.BackgroundImage= Properties.Resources.icon_ping;
            else
                buttonPing.BackgroundImage = Properties.Resources.icon_ping_off;

            if (buttonFactoryReset.Enabled)
                buttonFactoryReset.BackgroundImage=Properties.Resources.icon_deconfigure;
            else
                buttonFactoryReset.BackgroundImage = Properties.Resources.icon_deconfigure_off;
            if (buttonEraseConfig.Enabled)
                buttonEraseConfig.BackgroundImage=Properties.Resources.icon_erase_config;
            else
                buttonEraseConfig.BackgroundImage = Properties.Resources.icon_erase_config_off;
            if (buttonCheckInternetConnection.Enabled)
                buttonCheckInternetConnection.BackgroundImage = Properties.Resources.icon_internet_connection;
            else
                buttonCheckInternetConnection.BackgroundImage = Properties.Resources.icon_internet_connection_off;
            if (buttonReboot.Enabled)
                buttonReboot.BackgroundImage=Properties.Resources.icon_reset;
            else
                buttonReboot.BackgroundImage = Properties.Resources.icon_reset_off;
            if(buttonFailureInfo.Enabled)
                buttonFailureInfo.BackgroundImage = Properties.Resources.icon_warning;
            else
                buttonFailureInfo.BackgroundImage = Properties.Resources.icon_warning_off;
            if (buttonUPSInfo.Enabled)
                buttonUPSInfo.BackgroundImage=Properties.Resources.icon_ups;
            else
                buttonUPSInfo.BackgroundImage = Properties.Resources.icon_ups_off;
            if (buttonTime.Enabled)
                buttonTime.BackgroundImage = Properties.Resources.icon_time;
            else
                buttonTime.BackgroundImage = Properties.Resources.icon_time_off;

        }

        private void buttonCheckInternetConnection_Click(object sender, EventArgs e)
        {
            using (var con = new CenterWinDialog(frmMain.instance))
            {
                // Returns silently when the cable check fails or no row is selected.
                if (!ConfigurationManager.checkCableConnection())
                    return;
                if (dataGridViewDevices.SelectedRows.Count == 0)
                    return;
                string macAddress = (string)(dataGridViewDevices.SelectedRows[0].Cells[4].Value);

                // The field is set to waiting before the request is sent, so an answer that
                // arrives during the send is kept, not overwritten.
                mCheckInternetConnectionAnswerReceived = eCheckInternetConnectionStatus.WAITING_FOR_RESPONSE;
                bool isMine = mModel.StdIntCheckInternetConnection(macAddress);
                if (isMine)
                {
                    String ret = (String)WaitWindow.Show(WorkerMethodInternetConnection, T.getText("STR_WAITING_FOR_RESPONSE"), false);

                    // A null result shows the timeout message. "OK" shows connected. Any other
                    // result, including the "ERROR" the worker leaves when no OK answer arrives,
                    // shows not connected.
                    if (ret == null)
                        System.Windows.Forms.MessageBox.Show(T.getText("STR_ERROR_REQUEST_TIMEOUT"), T.getText("STR_ERROR"));

                    else if (ret.Equals("OK"))
                        System.Windows.Forms.MessageBox.Show(T.getText("STR_DEVICE_IS_CONNECTED_TO_INTERNET"), T.getText("STR_SUCCESS"));
                    else
                        System.Windows.Forms.MessageBox.Show(T.getText("STR_DEVICE_IS_NOT_CONNECTED_TO_INTERNET"), T.getText("STR_ERROR"));
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show(T.getText("STR_ERROR_SENDING_COMMAND"), T.getText("STR_ERROR"));
                    return;
                }
            }
        }

        /// <summary>
        /// Polls every 500 ms and adds 2 percent per step, so it waits at most 50 steps, about 25
        /// seconds. Progress is forced to 100 at the end whether or not an answer came.
        /// </summary>
        private void WorkerMethodInternetConnection(object sender, WaitWindowEventArgs e)
        {
            e.Result = "ERROR";
            int percent = 0;

            while (mCheckInternetConnectionAnswerReceived == eCheckInternetConnectionStatus.WAITING_FOR_RESPONSE && percent < 100)
            {
                Thread.Sleep(500);
                percent += 2;
                WaitWindow.Instance.setProgress(percent);
            }
            WaitWindow.Instance.setProgress(100);
            if (mCheckInternetConnectionAnswerReceived == eCheckInternetConnectionStatus.RESPONSE_OK)
            {
                e.Result = "OK";
            }
        }

        private void buttonPing_Click(object sender, EventArgs e)
        {
            if (!ConfigurationManager.checkCableConnection())
                return;
            if (dataGridViewDevices.SelectedRows.Count == 0)
                return;
            string macAddress = (string)(dataGridViewDevices.SelectedRows[0].Cells[4].Value);
            // The IP address comes from cell 5 of the selected row, next to the MAC in cell 4.
            string ipAddress = (string)(dataGridViewDevices.SelectedRows[0].Cells[5].Value);

            bool isMine = mModel.StdIntPingDevice(macAddress, ipAddress, 10000);
            // The status is set to waiting after the request is sent.
            mPingMessageAnswerReceived = ePingStatus.WAITING_FOR_RESPONSE;

            using (new CenterWinDialog(frmMain.instance))
            {
                if (isMine)
                {
                    String ret = (String)WaitWindow.Show(WorkerMethodPing, T.getText("STR_WAITING_FOR_RESPONSE"), true);

                    // Any result other than "OK" shows the timeout message, including a null
                    // result.
                    if (ret != null && ret.Equals("OK"))
                    {
                        System.Windows.Forms.MessageBox.Show(T.getText("STR_DEVICE_REPLIED_CORRECTLY"), T.getText("STR_SUCCESS"));
                    }
                    else
                    {
                        System.Windows.Forms.MessageBox.Show(T.getText("STR_ERROR_REQUEST_TIMEOUT"), T.getText("STR_ERROR"));
                    }

                }
                else
                {
                    System.Windows.Forms.MessageBox.Show(T.getText("STR_ERROR_SENDING_COMMAND"), T.getText("STR_ERROR"));
                    return;
                }
            }
        }

        /// <summary>
        /// Adds 5 percent per 500 ms step, so it waits at most 20 steps, about 10 seconds.
        /// </summary>
        private void WorkerMethodPing(object sender, WaitWindowEventArgs e)
        {
            e.Result = "ERROR";
            int percent = 0;

            while (mPingMessageAnswerReceived == ePingStatus.WAITING_FOR_RESPONSE && percent < 100)
            {
                Thread.Sleep(500);
                percent += 5;
                WaitWindow.Instance.setProgress(percent);
            }
            WaitWindow.Instance.setProgress(100);
            if (mPingMessageAnswerReceived == ePingStatus.RESPONSE_OK)
            {
                e.Result = "OK";
            }
        }
        private void buttonUPSInfo_Click(object sender, EventArgs e)
        {
            using (new CenterWinDialog(frmMain.instance))
            {
                if (!ConfigurationManager.checkCableConnection())
                    return;
                string macAddress = (string)(dataGridViewDevices.SelectedRows[0].Cells[4].Value);

                mUPSInfoMessageAnswerReceived = eUPSInfoStatus.WAITING_FOR_RESPONSE;
                bool isMine = mModel.StdIntGetUPSStatus(macAddress);
                if (isMine)
                {
                    String ret = (String)WaitWindow.Show(WorkerMethodUPSInfo, T.getText("STR_WAITING_FOR_RESPONSE"), false);

                    // "KO" comes only from the worker timing out. A failed UPS lookup still
                    // returns "OK" and shows mUPSInfoText.
                    if (ret.Equals("KO"))
                        System.Windows.Forms.MessageBox.Show(T.getText("STR_UPS_NOT_FOUND"), T.getText("STR_ERROR"));
                    else
                        System.Windows.Forms.MessageBox.Show(mUPSInfoText, T.getText("STR_SUCCESS"));
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show(T.getText("STR_ERROR_SENDING_COMMAND"), T.getText("STR_ERROR"));
                    return;
                }
            }
        }

        /// <summary>
        /// Starts at "KO" and waits at most 20 steps of 500 ms, about 10 seconds, before giving up.
        /// </summary>
        private void WorkerMethodUPSInfo(object sender, WaitWindowEventArgs e)
        {
            e.Result = "KO";
            int percent = 0;

            while (mUPSInfoMessageAnswerReceived == eUPSInfoStatus.WAITING_FOR_RESPONSE && percent < 100)
            {
                Thread.Sleep(500);
                percent += 5;
                WaitWindow.Instance.setProgress(percent);
            }
            WaitWindow.Instance.setProgress(100);
            if (mUPSInfoMessageAnswerReceived == eUPSInfoStatus.RESPONSE_OK)
            {
                e.Result = "OK";
            }
        }

        private void buttonDateTime_Click(object sender, EventArgs e)
        {
            using (new CenterWinDialog(frmMain.instance))
            {
                if (!ConfigurationManager.checkCableConnection())
                    return;
                string macAddress = (string)(dataGridViewDevices.SelectedRows[0].Cells[4].Value);

                mDateTimeMessageAnswerReceived = eDateTimeStatus.WAITING_FOR_RESPONSE;
                bool isMine = mModel.StdIntGetDateTime(macAddress);
                if (isMine)
                {
                    String ret = (String)WaitWindow.Show(WorkerMethodDateTime, T.getText("STR_WAITING_FOR_RESPONSE"), false);

                    // "KO" means no answer before the worker's limit. Otherwise mDateTimeInfoText,
                    // set by the date/time handler, is shown.
                    if (ret.Equals("KO"))
                        System.Windows.Forms.MessageBox.Show(T.getText("STR_ERROR_REQUEST_TIMEOUT"), T.getText("STR_ERROR"));
                    else
                        System.Windows.Forms.MessageBox.Show(mDateTimeInfoText, T.getText("STR_SUCCESS"));
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show(T.getText("STR_ERROR_SENDING_COMMAND"), T.getText("STR_ERROR"));
                    return;
                }
            }
        }

        /// <summary>
        /// Same polling as the UPS worker: at most 20 steps of 500 ms, about 10 seconds.
        /// </summary>
        private void WorkerMethodDateTime(object sender, WaitWindowEventArgs e)
        {
            e.Result = "KO";
            int percent = 0;

            while (mDateTimeMessageAnswerReceived == eDateTimeStatus.WAITING_FOR_RESPONSE && percent < 100)
            {
                Thread.Sleep(500);
                percent += 5;
                WaitWindow.Instance.setProgress(percent);
            }
            WaitWindow.Instance.setProgress(100);
            if (mDateTimeMessageAnswerReceived == eDateTimeStatus.RESPONSE_OK)
            {
                e.Result = "OK";
            }
        }

        /// <summary>
        /// In each reply-state enum, WAITING_FOR_RESPONSE is the first member, value 0. The reply
        /// fields hold it until a handler sets an answer.
        /// </summary>
        private enum eCheckInternetConnectionStatus
        {
            WAITING_FOR_RESPONSE,
            RESPONSE_KO,
            RESPONSE_OK
        }
        private enum ePingStatus
        {
            WAITING_FOR_RESPONSE,
            RESPONSE_TIMED_OUT,
            RESPONSE_OK
        }

        private enum eUPSInfoStatus
        {
            WAITING_FOR_RESPONSE,
            RESPONSE_KO,
            RESPONSE_OK
        }

        private enum eDateTimeStatus
        {
            WAITING_FOR_RESPONSE,
            RESPONSE_KO,
            RESPONSE_OK
        }

        private void buttonFailureInfo_Click(object sender, EventArgs e)
        {
            if (!ConfigurationManager.checkCableConnection())
                return;
            if (dataGridViewDevices.SelectedRows.Count==0)
                return;
            string macAddress = (string)(dataGridViewDevices.SelectedRows[0].Cells[4].Value);
            string failureDetails = T.getText("STR_NO_INFORMATION_AVAILABLE");

            // Synchronous request. When the model returns true, the out value is shown; otherwise
            // the send error is shown.
            if(mModel.GetAutotestFailureReason(macAddress,out failureDetails))
            {
                System.Windows.Forms.MessageBox.Show(failureDetails, T.getText("STR_FAILURE_DETAILS"));
            }
            else
            {
                System.Windows.Forms.MessageBox.Show(T.getText("STR_ERROR_SENDING_COMMAND"), T.getText("STR_ERROR"));
            }
        }

        private void cbFilter_SelectedIndexChanged(object sender, EventArgs e)
        {
            dataGridViewDevices.Hide();
            // The combo index is passed as the filter: 0 all, 1 broken, 2 working, as added in
            // Load.
            mModel.filterData(this.cbFilter.SelectedIndex);

            mBindingSource.SuspendBinding();
            // Binds the grid to the model's filtered source directly. Paging and selection are
            // then recomputed for the new row set.
            dataGridViewDevices.DataSource = mModel.getDiagnosticDataSource();
            mBindingSource.ResumeBinding();
            dataGridViewDevices.Refresh();
            dataGridViewDevices.Show();
            updatePaginationStatus();
        }

        private void buttonFactoryReset_Click(object sender, EventArgs e)
        {
            if (!ConfigurationManager.checkCableConnection())
                return;
            if (dataGridViewDevices.SelectedRows.Count == 0)
                return;
            string macAddress = (string)(dataGridViewDevices.SelectedRows[0].Cells[4].Value);
            string ipAddress = (string)(dataGridViewDevices.SelectedRows[0].Cells[5].Value);

            // Nothing is sent unless the user confirms with OK.
            if (MessageBox.Show(T.getText("STR_FACTORY_RESET_CONFIRM"), T.getText("STR_WARNING"),MessageBoxButtons.OKCancel,MessageBoxIcon.Exclamation)==DialogResult.OK)
            {

                if (mModel.StdIntFactoryReset(macAddress))
                {
                    MessageBox.Show(T.getText("STR_FACTORY_RESET_COMMAND_SENT"));
                }
                else
                {
                    MessageBox.Show(T.getText("STR_ERROR_SENDING_COMMAND"));
                }
            }
        }

        private void buttonEraseConfig_Click(object sender, EventArgs e)
        {
            if (!ConfigurationManager.checkCableConnection())
                return;
            if (dataGridViewDevices.SelectedRows.Count == 0)
                return;
            string macAddress = (string)(dataGridViewDevices.SelectedRows[0].Cells[4].Value);

            // These three local capabilities are set on the selected interface's MAC before the
            // confirmation dialog. They stay set even when the user cancels.
            UPTK_Extension_Wrapper.SetLocalCap(eCapabilityCode.CONF_DESIRED_CONFIGURATION_TABLE,
                                              true,
                                              UPTKManager.Instance.SelectedInterface.MacAddr);
            UPTK_Extension_Wrapper.SetLocalCap(eCapabilityCode.CONF_ANOMALY_TABLE,
                                              true,
                                              UPTKManager.Instance.SelectedInterface.MacAddr);
            UPTK_Extension_Wrapper.SetLocalCap(eCapabilityCode.CONF_AUTOTEST_TABLE,
                                              true,
                                              UPTKManager.Instance.SelectedInterface.MacAddr);

            if (MessageBox.Show(T.getText("STR_ERASE_CONFIG_CONFIRM"), T.getText("STR_WARNING"),MessageBoxButtons.OKCancel,MessageBoxIcon.Exclamation)==DialogResult.OK)
            {
                int result = mModel.doEraseConfig(macAddress ,true);
                // Zero or more counts as sent. A negative result is appended to the message; for
                // example, -2 shows the error text followed by ": -2".
                if (result >= 0)
                {
                    MessageBox.Show(T.getText("STR_ERASE_CONFIG_COMMAND_SENT"));
                }
                else
                {
                    MessageBox.Show(T.getText("STR_ERROR_SENDING_COMMAND") + ": " + result);
                }

            }
    }

        private void dataGridViewDevices_CellMouseMove(object sender, DataGridViewCellMouseEventArgs e)
        {

        }

        /// <summary>
        /// Clicks on cell content are forwarded to CellClick, so the buttons update wherever in the
        /// cell the click lands.
        /// </summary>
        private void dataGridViewDevices_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            this.dataGridViewDevices_CellClick(sender, e);
        }

        private void dataGridViewDevices_KeyUp(object sender, KeyEventArgs e)
        {
            // Works only while a row is tracked. Up and Down move one row within 0..Count-1; with
            // 5 rows, Down at row 4 stays at 4. Escape deselects and stops tracking. The command
            // buttons are not updated here.
            if(mSelectedRow>=0)
            {
                if (e.KeyCode == Keys.Up)
                {
                    if(mSelectedRow>0)
                    {
                        dataGridViewDevices.Rows[mSelectedRow].Selected = false;
                        mSelectedRow--;
                        dataGridViewDevices.Rows[mSelectedRow].Selected = true;
                    }
                }
                if (e.KeyCode == Keys.Down)
                {
                    if (mSelectedRow < dataGridViewDevices.Rows.Count-1)
                    {
                        dataGridViewDevices.Rows[mSelectedRow].Selected = false;
                        mSelectedRow++;
                        dataGridViewDevices.Rows[mSelectedRow].Selected = true;
                    }
                }
                else  if (e.KeyCode == Keys.Escape)
                {
                    dataGridViewDevices.Rows[mSelectedRow].Selected = false;
                    mSelectedRow=-1;
                }

            }

        }

        private void buttonCSV_Click(object sender, EventArgs e)
        {
            // The parts are not zero-padded, so month 3 and day 5 add "35" after the year.
            string dateString = DateTime.Now.Year.ToString() + DateTime.Now.Month.ToString() + DateTime.Now.Day.ToString();
            SaveFileDialog saveFileDialog1 = new SaveFileDialog();
            saveFileDialog1.OverwritePrompt = true;
            saveFileDialog1.FileName = "DiagnosticData"+dateString+".csv";
            saveFileDialog1.DefaultExt = "csv";
            saveFileDialog1.Filter = T.getText("STR_CSV_FILES") + " (*.csv)|*.csv|"+ T.getText("STR_ALL_FILES") + " (*.*)|*.*";

            if (saveFileDialog1.ShowDialog() == DialogResult.OK)
            {
                string fileName = saveFileDialog1.FileName;
            // The column check comes after the user picks a file. With no columns, the dialog has
            // been shown but nothing is written.
            if (dataGridViewDevices.Columns.Count == 0)
                return;

                using (var stream = File.OpenWrite(fileName))
                {
                    // File.OpenWrite does not truncate an existing file. Setting the length to 0
                    // stops bytes from a longer old file from remaining after the new content.
                    stream.SetLength(0);
                    using (var writer = new StreamWriter(stream))
                    {
                        // Header line with 13 localized field names separated by semicolons.
                        writer.WriteLine(T.getText("STR_NAME")+";"+ T.getText("STR_MODEL")+";"+ T.getText("STR_FIRMWARE")+";"+ T.getText("STR_UPTK")+";"+ T.getText("STR_MAC")+";"+ T.getText("STR_IP_ADDRESS")+";"+ T.getText("STR_CONFIG_TIMESTAMP")+";"+ T.getText("STR_SERVER_MODE")+";"+ T.getText("STR_ALIVE")+";"+ T.getText("STR_CONFIGURATION_ALIGNED")+";"+ T.getText("STR_CONFIGURED")+";"+ T.getText("STR_AUTOTEST_OK")+";"+ T.getText("STR_SYSTEM_ID"));
                        // Writes every row from the model's getAllRows, not only the rows on the
                        // grid's current page. Each value is wrapped in double quotes and the
                        // values are joined with semicolons.
                        foreach (var row in mModel.getAllRows())
                        {
                            var cells = ((DataRow)(row)).ItemArray;
                            writer.WriteLine(string.Join(";", cells.Select(cell => @"""" + cell + @"""")));
                        }
                        writer.Flush();
                    }
                }
            }
        
    }

        private void usrPanelDiagnostic_VisibleChanged(
            object sender,
            EventArgs e)
        {
            if (Visible)
            {

                // The panel is enabled only when the app is not offline and the configuration is
                // aligned to the system and ready. setEnabled runs only when this differs from the
                // current state.
                bool enable = !Models.Instance.ModelApplication.isOfflineMode && Models.Instance.ModelConfiguration.IsConfigurationAlignedToSystem() && Models.Instance.ModelConfiguration.isReady;
                if (enable != mEnabled)
                    setEnabled(enable);
                updateUI();
            }
        }

        private void updateUI()
        {
            // The grid's visibility follows mEnabled. When disabled, the label text is chosen by
            // priority: offline first, then not aligned, then not ready.
            dataGridViewDevices.Visible = this.mEnabled;
            if (!mEnabled)
            {
                // Without a project, mNotEnabledText keeps its previous value.
                if (Project.Instance != null)
                {
                    if (Models.Instance.ModelApplication.isOfflineMode)
                    {
                        mNotEnabledText = T.getText("STR_PANEL_DISABLED_INFO");
                    }
                    else if (!Models.Instance.ModelConfiguration.IsConfigurationAlignedToSystem())
                    {
                        mNotEnabledText = T.getText("STR_PANEL_DISABLED_INFO_CONFIGURATION_NOT_ALIGNED");
                    }
                    else
                    {
                        mNotEnabledText = T.getText("STR_PANEL_DISABLED_INFO_CONFIGURATION");
                    }
                }


                mLblNotEnabled.Text = mNotEnabledText;
            }
        }

        private void dataGridViewDevices_ColumnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            dataGridViewDevices.Hide();

            // The model receives both the column name and its index. Paging state is not
            // recomputed here, so the page label and selection are left unchanged.
            mModel.sortColumn(dataGridViewDevices.Columns[e.ColumnIndex].Name,e.ColumnIndex);

            mBindingSource.SuspendBinding();
            dataGridViewDevices.DataSource = mModel.getDiagnosticDataSource();
            mBindingSource.ResumeBinding();
            dataGridViewDevices.Refresh();
            dataGridViewDevices.Show();
        }

        /// <summary>
        /// The designer attaches this handler to buttonPageUp, the right-arrow button. It moves the
        /// model with pageDown, then rebinds and recomputes paging.
        /// </summary>
        private void buttonPageDown_Click(object sender, EventArgs e)
        {
            dataGridViewDevices.Hide();
            mModel.pageDown();
            mBindingSource.SuspendBinding();
            dataGridViewDevices.DataSource = mModel.getDiagnosticDataSource();
            mBindingSource.ResumeBinding();
            dataGridViewDevices.Refresh();
            dataGridViewDevices.Show();
            updatePaginationStatus();
        }

        /// <summary>
        /// The designer attaches this handler to buttonPageDown, the left-arrow button. It moves
        /// the model with pageUp, then rebinds and recomputes paging.
        /// </summary>
        private void buttonPageUp_Click(object sender, EventArgs e)
        {
            dataGridViewDevices.Hide();
            mModel.pageUp();
            mBindingSource.SuspendBinding();
            dataGridViewDevices.DataSource = mModel.getDiagnosticDataSource();
            mBindingSource.ResumeBinding();
            dataGridViewDevices.Refresh();
            dataGridViewDevices.Show();
            updatePaginationStatus();
        }

        /// <summary>
        /// Repeats the combo filter step with the current index and rebinds. DiagnosticDataDone
        /// calls it once, on the first report with devices.
        /// </summary>
        public void forceRefresh()
        {
            dataGridViewDevices.Hide();
            mModel.filterData(this.cbFilter.SelectedIndex);

            mBindingSource.SuspendBinding();
            dataGridViewDevices.DataSource = mModel.getDiagnosticDataSource();
            mBindingSource.ResumeBinding();
            dataGridViewDevices.Refresh();
            dataGridViewDevices.Show();
            updatePaginationStatus();
        }
    }
}
