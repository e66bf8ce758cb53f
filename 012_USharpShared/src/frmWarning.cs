using System;
using System.Drawing;
using System.Windows.Forms;

namespace USharpShared
{
    /// <summary>
    /// Warning window with a text and an OK button (ZalneTro.CloseableErrorMessageBox opens it).
    /// isVisible tells whether one is open now.
    /// </summary>
    public class frmWarning : Form
    {
        private static int mOpen;

        public frmWarning(string caption, string text)
        {
            Label label = new Label();
            Button ok = new Button();
            label.Text = text;
            label.Dock = DockStyle.Fill;
            label.TextAlign = ContentAlignment.MiddleCenter;
            ok.Text = T.getText("STR_OK");
            ok.DialogResult = DialogResult.OK;
            ok.Click += (s, e) => Close();
            ok.Dock = DockStyle.Bottom;
            Controls.Add(label);
            Controls.Add(ok);
            AcceptButton = ok;
            Text = caption;
            ClientSize = new Size(380, 140);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
        }

        public static bool isVisible()
        {
            return mOpen > 0;
        }

        protected override void OnLoad(EventArgs e)
        {
            mOpen++;
            base.OnLoad(e);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            mOpen--;
            base.OnFormClosed(e);
        }
    }
}
