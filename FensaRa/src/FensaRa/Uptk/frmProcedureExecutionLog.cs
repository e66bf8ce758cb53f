/*
 * Shows lines of text in a list that fills the window, scrolled to the newest entry. Calls from
 * other threads are posted to the UI thread with BeginInvoke, so they return at once and run later
 * in the order they were posted. The close box stays hidden until operationCompleted turns it back
 * on.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace FensaRa.Uptk
{
    /// <summary>
    /// Progress window of a key/configuration import: one line per step (addRow, callable from
    /// any thread). The window can be closed only after operationCompleted.
    /// </summary>
    public class frmProcedureExecutionLog : Form
    {
        private readonly ListBox lstRows;

        public frmProcedureExecutionLog(string title)
        {
            Text = title;
            Size = new Size(560, 320);
            StartPosition = FormStartPosition.CenterScreen;
            ControlBox = false;
            ShowInTaskbar = false;
            lstRows = new ListBox();
            lstRows.Dock = DockStyle.Fill;
            lstRows.HorizontalScrollbar = true;
            Controls.Add(lstRows);
        }

        public void addRow(string row)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action<string>(addRow), row);
                return;
            }
            // For example, "a\r\nb\n" becomes "a\nb\n", the trailing newline is trimmed, and two
            // rows "a" and "b" are added. Blank lines in the middle stay as empty rows.
            foreach (string line in row.Replace("\r\n", "\n").TrimEnd('\n').Split('\n'))
                lstRows.Items.Add(line);
            // Scrolls so that the last row is in view.
            lstRows.TopIndex = lstRows.Items.Count - 1;
            // Repaints at once, so new rows appear even if the UI thread does not return to its
            // message loop soon.
            lstRows.Update();
        }

        public void operationCompleted()
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action(operationCompleted));
                return;
            }
            ControlBox = true;
        }
    }
}
