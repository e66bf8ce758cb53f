using System.Drawing;
using System.Windows.Forms;
using USharpShared;

namespace ZalneTro
{
    /// <summary>
    /// Message box in the suite's style whose buttons carry translated captions (STR_OK, STR_CANCEL,
    /// STR_YES, STR_NO, STR_ABORT, STR_RETRY, STR_IGNORE), or the given buttonTexts in order.
    /// </summary>
    public class FFMessageBox
    {
        public static DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, string[] buttonTexts = null)
        {
            DialogResult[] results = resultsOf(buttons);
            using (Form form = new Form())
            {
                FlowLayoutPanel panel = new FlowLayoutPanel();
                panel.Dock = DockStyle.Bottom;
                panel.FlowDirection = FlowDirection.RightToLeft;
                panel.Height = 40;
                for (int i = results.Length - 1; i >= 0; i--)
                {
                    StyledButton1 button = new StyledButton1();
                    button.AutoSize = true;
                    button.DialogResult = results[i];
                    button.Text = buttonTexts != null && i < buttonTexts.Length ? buttonTexts[i] : T.getText("STR_" + results[i].ToString().ToUpper());
                    panel.Controls.Add(button);
                    if (i == 0)
                        form.AcceptButton = button;
                }

                Label label = new Label();
                label.Text = text;
                label.Dock = DockStyle.Fill;
                label.Padding = new Padding(10);
                label.TextAlign = ContentAlignment.MiddleLeft;

                Icon image = iconOf(icon);
                if (image != null)
                {
                    PictureBox picture = new PictureBox();
                    picture.Image = image.ToBitmap();
                    picture.SizeMode = PictureBoxSizeMode.CenterImage;
                    picture.Dock = DockStyle.Left;
                    picture.Width = 60;
                    form.Controls.Add(picture);
                }
                form.Controls.Add(label);
                form.Controls.Add(panel);
                label.BringToFront();

                form.Text = caption;
                form.ClientSize = new Size(420, 160);
                form.FormBorderStyle = FormBorderStyle.FixedDialog;
                form.MaximizeBox = false;
                form.MinimizeBox = false;
                form.ShowInTaskbar = false;
                form.BackColor = Color.White;
                form.StartPosition = FormStartPosition.CenterParent;
                return form.ShowDialog(owner);
            }
        }

        private static DialogResult[] resultsOf(MessageBoxButtons buttons)
        {
            switch (buttons)
            {
                case MessageBoxButtons.OKCancel: return new[] { DialogResult.OK, DialogResult.Cancel };
                case MessageBoxButtons.AbortRetryIgnore: return new[] { DialogResult.Abort, DialogResult.Retry, DialogResult.Ignore };
                case MessageBoxButtons.YesNoCancel: return new[] { DialogResult.Yes, DialogResult.No, DialogResult.Cancel };
                case MessageBoxButtons.YesNo: return new[] { DialogResult.Yes, DialogResult.No };
                case MessageBoxButtons.RetryCancel: return new[] { DialogResult.Retry, DialogResult.Cancel };
                default: return new[] { DialogResult.OK };
            }
        }

        private static Icon iconOf(MessageBoxIcon icon)
        {
            switch (icon)
            {
                case MessageBoxIcon.Error: return SystemIcons.Error;
                case MessageBoxIcon.Warning: return SystemIcons.Warning;
                case MessageBoxIcon.Information: return SystemIcons.Information;
                case MessageBoxIcon.Question: return SystemIcons.Question;
                default: return null;
            }
        }
    }
}
