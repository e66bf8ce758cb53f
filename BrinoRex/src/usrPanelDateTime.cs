/*
 * A WinForms panel that shows a remote system's date and time next to the PC clock, starts a read
 * of that time and sends a set-date command. Assigning Model subscribes the panel to the model's
 * date, status and progress events. Each handler forwards to an update method, which re-posts
 * itself with BeginInvoke when called off the UI thread, so the controls are only touched on that
 * thread. A silent reading that is more than 60 seconds off the PC clock opens a single warning
 * and asks the model for the initial date again. Whether the panel is enabled follows the
 * configuration's ready flag, which is checked when the panel becomes visible and when the
 * configuration data changes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using USharpShared;

namespace BrinoRex
{
    public partial class usrPanelDateTime : UserPanel, PanelBase
    {
        Form _father;
        DateTimeModel _model;
        /// <summary>
        /// True from the moment the date warning is opened until its close callback runs or a later
        /// reading comes within range, so that repeated out-of-range readings do not stack up
        /// warnings.
        /// </summary>
        bool _showingWarning = false;

        /// <summary>
        /// The click handlers and update methods read _model, so this must be set before the panel
        /// is used. Each assignment adds its handlers again.
        /// </summary>
        public DateTimeModel Model
        {
            set
            {
                _model = value;
                _model.DateReceived += _model_DateReceived;
                _model.ChangedStatus += _model_ChangedStatus;
                _model.OperationProgress += _model_OperationProgress;
                // A panel shown before the configuration is ready (the date warning shows it) is
                // enabled when it gets ready.
                Models.Instance.ModelConfiguration.ChangedConfigurationData += (s, e) =>
                {
                    // BeginInvoke needs a window handle, so changes that arrive before the handle
                    // exists are dropped. The VisibleChanged handler applies the ready flag later,
                    // when the panel is shown.
                    if (IsHandleCreated)
                        BeginInvoke((MethodInvoker)delegate () { usrPanelDateTime_VisibleChanged(this, e); });
                };
            }
        }

        /// <summary>
        /// While a read is running, the time labels return to placeholders, the receive button is
        /// disabled and the progress widgets are shown. When the read ends, the labels keep the
        /// last values they showed.
        /// </summary>
        void updateUi()
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke((MethodInvoker)delegate () { updateUi(); });
                return;
            }

            if (_model.RxDateTime)
            {
                this.lblDateTimeSystem.Text = ("- - -");
                this.lblDateTimeSystemDiff.Text = "- - -";
            }

            this.btnDateTimeReceive.Enabled = !_model.RxDateTime;

            lblTimeLeft.Visible = prgDistributionStatus.Visible = lblTimeLeftLabel.Visible = _model.RxDateTime;
        }

        void updateDateTimeReceived(DateTime utcdate, DateTime localdate, long epoch, bool silentMode)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke((MethodInvoker)delegate () { updateDateTimeReceived(utcdate, localdate, epoch, silentMode); });
                return;
            }


            // Get PC Time difference
            int difference = (int)(DateTime.Now.ToUniversalTime().Subtract(_model.SystemTime.Utc).TotalSeconds * -1);


            this.lblDateTimeSystem.Text = (_model.SystemTime.Local.ToString());

            this.lblDateTimeSystemDiff.Text = difference.ToString() + " (s)";
            // The limit is strict, so a difference of exactly 60 s raises nothing. Non-silent
            // readings never warn; they only update the labels. Every out-of-range silent reading
            // asks for the initial date again, even when a warning is already open.
            if (Math.Abs(difference) > 60  && silentMode)
            {
                if(!_showingWarning && !frmWarning.isVisible())
                {
                    _showingWarning = true;
                    // The warning waits for no one (the login, the password, the Set go on): this runs when it closes.
                    ZalneTro.CloseableErrorMessageBox.ShowWarning(frmMain.instance, T.getText("STR_ERROR"), T.getText("STR_DATETIME_NOT_ALIGNED"), () =>
                    {
                        frmMain.instance.showDateAndTimePanel();
                        _showingWarning = false;
                    });
                }
                _model.requestInitialDateTime();
            }
            else
            {
                // An in-range reading, or any non-silent one, closes a warning that this panel
                // opened.
                if (_showingWarning)
                {
                    _showingWarning = false;
                    ZalneTro.CloseableErrorMessageBox.CloseWarning();
                }

            }
        }

        private void _model_ChangedStatus(object sender, EventArgs e)
        {
            updateUi();
        }

        /// <summary>
        /// The time left is ProgressMaxValue minus Progress. For example, with a maximum of 30 and
        /// progress at 12, the label shows "18 s". A progress of 0, or any value above the maximum,
        /// shows the placeholder instead.
        /// </summary>
        void updateOperationProgress()
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke((MethodInvoker)delegate () { updateOperationProgress(); });
                return;
            }

            string elapsed = "";
            if (_model.Progress > 0 && _model.Progress <= _model.ProgressMaxValue)
            {
                elapsed = (_model.ProgressMaxValue - _model.Progress).ToString() + " s";
            }
            else
            {
                elapsed = "- - -";
            }
            lblTimeLeft.Text = elapsed;

            prgDistributionStatus.Maximum = _model.ProgressMaxValue;
            // A Progress above the maximum leaves the bar at its previous value.
            if (_model.Progress <= _model.ProgressMaxValue)
            {
                prgDistributionStatus.Value = _model.Progress;
            }

            prgDistributionStatus.Error = _model.OperationCompletedWithError;

            // When the bar reaches its maximum, it shows either the timeout text together with an
            // error box or the completed text. At any other value, the text is cleared.
            if (prgDistributionStatus.Value == prgDistributionStatus.Maximum)
            {
                if (_model.OperationCompletedWithError)
                {
                    prgDistributionStatus.Text = T.getText("STR_OPERATION_TIMED_OUT").ToUpper();
                    MessageBox.Show(T.getText("STR_DATETIME_GET_ERROR"), T.getText("STR_ERROR"), MessageBoxButtons.OK, MessageBoxIcon.Error);

                }
                else
                {
                    prgDistributionStatus.Text = T.getText("STR_OPERATION_COMPLETED").ToUpper();
                }

            }
            else
            {
                prgDistributionStatus.Text = "";
            }
        }

        private void _model_OperationProgress(object sender, EventArgs e)
        {
            updateOperationProgress();
        }

        private void _model_DateReceived(object sender, DateTime utcdate, DateTime localdate, long epoch, bool silentMode)
        {
            updateDateTimeReceived(utcdate, localdate, epoch, silentMode);
        }

        public usrPanelDateTime(Form father)
        {
            InitializeComponent();

            _father = father;

        }

        private void btnDateTimeReceive_Click(object sender, EventArgs e)
        {
            // If the cable check fails, the click does nothing more.
            if (!ConfigurationManager.checkCableConnection())
            {
                return;
            }
            _model.startRxDateTime(false);      // Manual mode
        }

        private void btnDateTimeSet_Click(object sender, EventArgs e)
        {
            if (!ConfigurationManager.checkCableConnection())
            {
                return;
            }
            // The confirmation shows the PC's current date and time, not a value read back from
            // the system.
            if (MessageBox.Show(T.getText("STR_DATETIME_CONFIRM"), T.getText("STR_SET_DATE_TIME"), MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
            {
                if (_model.sendSetDateCommand())
                {
                    MessageBox.Show(T.getText("STR_DATETIME_SET_OK", new string[] { DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString() }), T.getText("STR_SET_DATE_TIME"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                else
                {
                    MessageBox.Show(T.getText("STR_DATETIME_SET_ERROR"), T.getText("STR_ERROR"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        private void clpsGroupSetDate_CollapsedChanged(object sender, EventArgs e)
        {
            pnlGroupSetDate.Visible = !clpsGroupSetDate.Collapsed;
        }

        private void clpsGroupRxDate_CollapsedChanged(object sender, EventArgs e)
        {
            pnlGroupRxDate.Visible = !clpsGroupRxDate.Collapsed;
        }

        public void DisposeObjects()
        {

        }

        /// <summary>
        /// The progress widgets stay hidden until a read starts and updateUi shows them.
        /// </summary>
        private void usrPanelDateTime_Load(object sender, EventArgs e)
        {
            clpsGroupSetDate.Title = T.getText("STR_SET_DATE_TIME");
            this.btnDateTimeSet.Text = T.getText("STR_SET_DATE_TIME");

            clpsGroupRxDate.Title = T.getText("STR_GET_DATE_TIME");
            this.btnDateTimeReceive.Text = T.getText("STR_GET_TIME_FROM_SYSTEM");
            this.lblDateTimeSystemLabel.Text = T.getText("STR_SYSTEM_DATE_TIME");
            this.lblDateTimeSystemDiffLabel.Text = T.getText("STR_DIFFERENCE_WITH_PC_TIME");
            this.lblTimeLeftLabel.Text = T.getText("STR_ETA") + ":";

            disableTabStop(this);

            lblTimeLeft.Visible = prgDistributionStatus.Visible = lblTimeLeftLabel.Visible = false;
        }

        private void usrPanelDateTime_Resize(object sender, EventArgs e)
        {
            // Allineo la barra di progresso
            this.SuspendLayout();
            Point pt = prgDistributionStatus.Location;
            // Keeps the bar 10 px to the right of lblTimeLeft's right edge. With the designer
            // values, that is 263 + 83 + 10 = 356.
            pt.X = lblTimeLeft.Location.X + lblTimeLeft.Width + 10;
            prgDistributionStatus.Location = pt;

            this.ResumeLayout();
        }

        private void usrPanelDateTime_VisibleChanged(object sender, EventArgs e)
        {
            // The enabled state is evaluated again each time the panel is shown; hiding it changes
            // nothing.
            if (this.Visible)
            {
                bool enabled = Models.Instance.ModelConfiguration.isReady;
                setEnabled(enabled);
            }
        }
    }
}
