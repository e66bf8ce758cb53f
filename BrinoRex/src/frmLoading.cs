using System;
using System.Drawing;
using System.Windows.Forms;
using USharpShared;

namespace BrinoRex
{
    /// <summary>
    /// Shown while BrinoRex connects to the site: a text and a countdown of LOADING_WAIT_TIME
    /// seconds, the longest the devices get to answer. RestartTimer starts the countdown again
    /// (devices rebooting); at zero, or when frmMain calls complete(), Completed is raised once.
    /// getInstance is the loading window shown now, null when there is none.
    /// </summary>
    public class frmLoading : Form
    {
        public const int LOADING_WAIT_TIME = 60;

        private static frmLoading mInstance;

        public event EventHandler Completed;

        private readonly Label mLblText;
        private readonly Label mLblCountdown;
        private readonly ProgressBar mProgress;
        private readonly Timer mTimer;
        private int mSecondsLeft = LOADING_WAIT_TIME;
        private bool mDone;

        public static frmLoading getInstance()
        {
            return mInstance;
        }

        public frmLoading()
        {
            mLblText = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter, Font = Global.FONT_DOSIS_12 };
            mLblCountdown = new Label { Dock = DockStyle.Bottom, Height = 24, TextAlign = ContentAlignment.MiddleCenter };
            mProgress = new ProgressBar { Dock = DockStyle.Bottom, Maximum = LOADING_WAIT_TIME };
            Controls.Add(mLblText);
            Controls.Add(mLblCountdown);
            Controls.Add(mProgress);
            ClientSize = new Size(420, 130);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ControlBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            BackColor = Color.White;
            Text = T.getText("STR_LOADING");
            mLblText.Text = T.getText("STR_SEARCHING_DEVICES");

            mTimer = new Timer { Interval = 1000 };
            mTimer.Tick += (s, e) =>
            {
                mSecondsLeft--;
                showCountdown();
                if (mSecondsLeft <= 0)
                    complete();
            };
            mInstance = this;
            showCountdown();
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            mTimer.Start();
        }

        public void setText(string t)
        {
            if (InvokeRequired)
            {
                BeginInvoke((MethodInvoker)(() => setText(t)));
                return;
            }
            mLblText.Text = t;
        }

        public void RestartTimer()
        {
            if (InvokeRequired)
            {
                BeginInvoke((MethodInvoker)RestartTimer);
                return;
            }
            mSecondsLeft = LOADING_WAIT_TIME;
            showCountdown();
        }

        /// <summary>
        /// Ends the loading now (the wait is over).
        /// </summary>
        public void complete()
        {
            if (InvokeRequired)
            {
                BeginInvoke((MethodInvoker)complete);
                return;
            }
            if (mDone)
                return;
            mDone = true;
            mTimer.Stop();
            close();
            Completed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Closes without completing (an error follows).
        /// </summary>
        public void cancel()
        {
            if (InvokeRequired)
            {
                BeginInvoke((MethodInvoker)cancel);
                return;
            }
            mDone = true;
            mTimer.Stop();
            close();
        }

        private void close()
        {
            if (mInstance == this)
                mInstance = null;
            Close();
            // Mono keeps a hidden form's window on Close (the login or a password box may have hidden it).
            Dispose();
        }

        private void showCountdown()
        {
            mProgress.Value = Math.Max(0, Math.Min(LOADING_WAIT_TIME, LOADING_WAIT_TIME - mSecondsLeft));
            mLblCountdown.Text = mSecondsLeft + " s";
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                mTimer.Dispose();
            base.Dispose(disposing);
        }
    }
}
