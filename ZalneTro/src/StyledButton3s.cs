/*
 * Draws a flat button whose face depends on two flags set from outside through setSelected and
 * setChecked, each of which stores its flag and calls Invalidate so the new face is drawn. When
 * enabled, checked wins: a checked button is filled with #0DCBF5, the same color as its border,
 * whatever the selected flag holds, and an unchecked one uses #D2F5FD if selected and #f3f3f3 if
 * not. A disabled button ignores both flags and draws a white face with gray border and text.
 */
using System.Drawing;
using System.Windows.Forms;

namespace ZalneTro
{
    public class StyledButton3s : Button
    {
        /// <summary>
        /// Both flags start false, and no mouse handler in this class changes them; only the two
        /// setters do.
        /// </summary>
        private bool _isSelected;
        private bool _isChecked;

        public StyledButton3s()
        {
            FlatStyle = FlatStyle.Flat;
            ForeColor = Color.Black;
            BackColor = Color.LightGray;
            FlatAppearance.BorderSize = 1;
            FlatAppearance.BorderColor = ColorTranslator.FromHtml("#0DCBF5");
        }

        protected override void OnPaint(PaintEventArgs pe)
        {
            if (Enabled)
            {
                if (!_isChecked)
                {
                    base.OnPaint(pe);
                    StringFormat stringFormat = new StringFormat(StringFormatFlags.NoClip);
                    stringFormat.LineAlignment = StringAlignment.Center;
                    stringFormat.Alignment = StringAlignment.Center;

                    // Being selected alters only the fill; border and text match the plain
                    // unchecked face.
                    if(_isSelected) { 
                        pe.Graphics.FillRectangle(new SolidBrush(ColorTranslator.FromHtml("#D2F5FD")), pe.ClipRectangle);
                    } else { 
                        pe.Graphics.FillRectangle(new SolidBrush(ColorTranslator.FromHtml("#f3f3f3")), pe.ClipRectangle);
                    } 
                    pe.Graphics.DrawRectangle(new Pen(ColorTranslator.FromHtml("#0DCBF5"), 1), 0, 0, Width - 1, Height - 1);
                    pe.Graphics.DrawString(Text, Font, new SolidBrush(Color.Black), new RectangleF(0, 0, Width, Height), stringFormat);
                }
                else
                {
                    base.OnPaint(pe);
                    StringFormat stringFormat = new StringFormat(StringFormatFlags.NoClip);
                    stringFormat.LineAlignment = StringAlignment.Center;
                    stringFormat.Alignment = StringAlignment.Center;

                    // Fill and border share one color here, so the border does not stand out on a
                    // checked face.
                    pe.Graphics.FillRectangle(new SolidBrush(ColorTranslator.FromHtml("#0DCBF5")), pe.ClipRectangle);
                    pe.Graphics.DrawRectangle(new Pen(ColorTranslator.FromHtml("#0DCBF5"), 1), 0, 0, Width - 1, Height - 1);
                    pe.Graphics.DrawString(Text, Font, new SolidBrush(Color.Black), new RectangleF(0, 0, Width, Height), stringFormat);
                }
            }
            else
            {
                base.OnPaint(pe);
                StringFormat stringFormat = new StringFormat(StringFormatFlags.NoClip);
                stringFormat.LineAlignment = StringAlignment.Center;
                stringFormat.Alignment = StringAlignment.Center;

                pe.Graphics.FillRectangle(new SolidBrush(Color.White), pe.ClipRectangle);
                pe.Graphics.DrawRectangle(new Pen(Color.Gray, 1), 0, 0, Width - 1, Height - 1);
                pe.Graphics.DrawString(Text, Font, new SolidBrush(Color.Gray), new RectangleF(0, 0, Width, Height), stringFormat);
            }
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // StyledButton3s
            // 
            this.Font = new System.Drawing.Font("Dosis", 9.749999F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Invalidate after storing the flag shows the change on the next paint without the caller
        /// asking for a redraw.
        /// </summary>
        public void setSelected(bool select)
        {
            _isSelected = select;
            this.Invalidate();
        }

        public void setChecked(bool c)
        {
            _isChecked = c;
            this.Invalidate();
        }
    }
}
