using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace USharpShared
{
    /// <summary>
    /// Warning window with a text and an OK button (ZalneTro.CloseableErrorMessageBox opens it).
    /// isVisible tells whether one is open now.
    /// </summary>
    public class frmWarning : Form
    {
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
            return Application.OpenForms.OfType<frmWarning>().Any();
        }
    }
}
