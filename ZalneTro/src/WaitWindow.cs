/*
 * Runs a worker delegate on a background thread while a small modal window with a label and a
 * progress bar blocks the calling thread. When the worker ends, Show returns the worker's Result
 * or throws the worker's exception again. Show builds the window and publishes it as the static
 * Instance. It starts the thread only from the form's Shown event, so the handle exists before the
 * worker can call setText or setProgress. When the worker ends, Close is posted to the UI thread,
 * ShowDialog returns, and the form is disposed. The update methods run on the form's thread and
 * drop any update once the form is gone.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;

namespace ZalneTro
{
    public class WaitWindowEventArgs : EventArgs
    {
        public WaitWindowEventArgs(WaitWindow window, List<object> arguments)
        {
            Window = window;
            Arguments = arguments;
        }

        public WaitWindow Window { get; }
        public List<object> Arguments { get; }
        public object Result { get; set; }
    }

    /// <summary>
    /// Shows a modal "please wait" window while the worker runs on another thread, then returns the
    /// worker's e.Result; an exception of the worker is thrown again to the caller. The worker
    /// reports through WaitWindow.Instance.setText/setProgress. With marquee the bar runs
    /// undetermined until the first setProgress.
    /// </summary>
    public class WaitWindow
    {
        public static WaitWindow Instance { get; private set; }

        private Form mForm;
        private Label mLabel;
        private ProgressBar mProgress;

        public static object Show(EventHandler<WaitWindowEventArgs> worker, string message, bool marquee, params object[] args)
        {
            WaitWindow window = new WaitWindow(message, marquee);
            // A null params array becomes an empty list, so the worker always gets a non-null
            // Arguments.
            WaitWindowEventArgs e = new WaitWindowEventArgs(window, new List<object>(args ?? new object[0]));
            Exception error = null;
            // Instance still points at this window after Show returns; a later setText then meets
            // a disposed form and does nothing.
            Instance = window;

            using (window.mForm)
            {
                window.mForm.Shown += (s, a) =>
                {
                    Thread thread = new Thread(() =>
                    {
                        try
                        {
                            worker(window, e);
                        }
                        catch (Exception ex)
                        {
                            error = ex;
                        }
                        // This runs after the catch, so the window also closes when the worker
                        // fails. BeginInvoke queues the close on the UI thread that owns the form,
                        // and the worker thread does not wait for it.
                        window.mForm.BeginInvoke((MethodInvoker)window.mForm.Close);
                    });
                    // A background thread does not keep the process alive if the application exits
                    // while the worker is running.
                    thread.IsBackground = true;
                    thread.Start();
                };
                window.mForm.ShowDialog();
            }

            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
            return e.Result;
        }

        private WaitWindow(string message, bool marquee)
        {
            mForm = new Form();
            mLabel = new Label();
            mProgress = new ProgressBar();
            mLabel.Text = message;
            mLabel.TextAlign = ContentAlignment.MiddleCenter;
            mLabel.Dock = DockStyle.Fill;
            mProgress.Dock = DockStyle.Bottom;
            mProgress.Style = marquee ? ProgressBarStyle.Marquee : ProgressBarStyle.Blocks;
            mForm.Controls.Add(mLabel);
            mForm.Controls.Add(mProgress);
            mForm.ClientSize = new Size(360, 90);
            mForm.FormBorderStyle = FormBorderStyle.FixedDialog;
            mForm.ControlBox = false;
            mForm.ShowInTaskbar = false;
            mForm.StartPosition = FormStartPosition.CenterScreen;
            mForm.BackColor = Color.White;
        }

        public void setText(string text)
        {
            onForm(() => mLabel.Text = text);
        }

        public void setProgress(int percent)
        {
            onForm(() =>
            {
                mProgress.Style = ProgressBarStyle.Blocks;
                // Clamped to 0..100, the bar's default Minimum and Maximum, so 130 shows as 100
                // and -5 as 0 instead of Value throwing.
                mProgress.Value = Math.Max(0, Math.Min(100, percent));
            });
        }

        private void onForm(MethodInvoker action)
        {
            // Updates that come before the handle exists or after disposal are dropped without
            // error, because Invoke on such a form would throw.
            if (mForm.IsDisposed || !mForm.IsHandleCreated)
                return;
            // Invoke waits for the UI thread, so the worker goes on only after the label or bar
            // has changed.
            if (mForm.InvokeRequired)
                mForm.Invoke(action);
            else
                action();
        }
    }
}
