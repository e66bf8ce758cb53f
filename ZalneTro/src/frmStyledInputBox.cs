/*
 * A fixed-size dialog that asks for one line of text. OK and Cancel are wired to Enter and Escape,
 * and a static field holds the most recently built box. The constructor places the controls at
 * fixed pixel positions and sets instance. OnFormClosed clears instance only if no newer box has
 * replaced it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using USharpShared;

namespace ZalneTro
{
    /// <summary>
    /// Asks for one text (a password when isPwd): OK gives DialogResult.OK and getText the text.
    /// instance is the box open now, so a window that comes up over it can hide it (HideMe).
    /// </summary>
    public class frmStyledInputBox : Form
    {
        public static frmStyledInputBox instance;

        private TextBox txtInput;

        public frmStyledInputBox(string title, string description, string defaultText, bool isPwd)
        {
            Label lblDescription = new Label();
            txtInput = new TextBox();
            StyledButton1 btnOk = new StyledButton1();
            StyledButton1 btnCancel = new StyledButton1();

            lblDescription.Text = description;
            lblDescription.Location = new Point(12, 12);
            lblDescription.Size = new Size(356, 40);
            txtInput.Text = defaultText;
            txtInput.Location = new Point(12, 58);
            txtInput.Width = 356;
            // The password character only masks the text on screen; getText still returns the text
            // as typed.
            if (isPwd)
                txtInput.UseSystemPasswordChar = true;
            btnOk.Text = T.getText("STR_OK");
            // Because the buttons carry DialogResult values, a click closes the modal box with
            // that result, with no Click handler needed.
            btnOk.DialogResult = DialogResult.OK;
            btnOk.Location = new Point(188, 96);
            btnOk.Size = new Size(85, 28);
            btnCancel.Text = T.getText("STR_CANCEL");
            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.Location = new Point(283, 96);
            btnCancel.Size = new Size(85, 28);

            Controls.Add(lblDescription);
            Controls.Add(txtInput);
            Controls.Add(btnOk);
            Controls.Add(btnCancel);
            // Enter presses OK and Escape presses Cancel, so both keys close the box with the
            // matching result.
            AcceptButton = btnOk;
            CancelButton = btnCancel;
            Text = title;
            ClientSize = new Size(380, 136);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            BackColor = Color.White;
            StartPosition = FormStartPosition.CenterScreen;
            // Set when the box is built, not when it is shown, so a box that is built and never
            // shown still replaces the previous one in instance.
            instance = this;
        }

        public string getText()
        {
            return txtInput.Text;
        }

        public void HideMe()
        {
            Hide();
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // Only the box that is still current clears the field, so closing an older box leaves
            // a newer box in place.
            if (instance == this)
                instance = null;
            base.OnFormClosed(e);
        }
    }
}
