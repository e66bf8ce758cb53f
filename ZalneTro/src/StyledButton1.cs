/*
 * Draws a flat button face over the base Button painting and picks one of three looks: a #f3f3f3
 * face when normal, a #d8d8d8 face while pushed, and a white face with gray border and text when
 * disabled. A private state field is set to Pushed on mouse down and back to Normal on mouse up,
 * and OnPaint reads it to choose the face.
 */
using System.Drawing;
using System.Windows.Forms;

namespace ZalneTro
{
    public class StyledButton1 : Button
    {
        /// <summary>
        /// Starts as ButtonState.Normal, since that enum member is zero; only Normal and Pushed are
        /// ever stored, so the enabled branch always draws one of its two faces.
        /// </summary>
        private ButtonState _state;

        public StyledButton1()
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
                if (_state == ButtonState.Normal)
                {
                    // Base painting runs first and the fill below covers the area being repainted,
                    // so the custom face ends on top.
                    base.OnPaint(pe);
                    StringFormat stringFormat = new StringFormat(StringFormatFlags.NoClip);
                    stringFormat.LineAlignment = StringAlignment.Center;
                    stringFormat.Alignment = StringAlignment.Center;

                    pe.Graphics.FillRectangle(new SolidBrush(ColorTranslator.FromHtml("#f3f3f3")), pe.ClipRectangle);
                    // Width - 1 and Height - 1 keep the 1-pixel border inside the control, since
                    // DrawRectangle spans one pixel past its size: a 75x23 button gets a border
                    // from 0,0 to 74,22.
                    pe.Graphics.DrawRectangle(new Pen(ColorTranslator.FromHtml("#0DCBF5"), 1), 0, 0, Width - 1, Height - 1);
                    pe.Graphics.DrawString(Text, Font, new SolidBrush(Color.Black), new RectangleF(0, 0, Width, Height), stringFormat);
                }
                else if (_state == ButtonState.Pushed)
                {
                    base.OnPaint(pe);
                    StringFormat stringFormat = new StringFormat(StringFormatFlags.NoClip);
                    stringFormat.LineAlignment = StringAlignment.Center;
                    stringFormat.Alignment = StringAlignment.Center;

                    pe.Graphics.FillRectangle(new SolidBrush(ColorTranslator.FromHtml("#d8d8d8")), pe.ClipRectangle);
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

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            _state = ButtonState.Pushed;
            // Invalidate makes the pushed face show at once.
            this.Invalidate();
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            // No Invalidate call here, so the normal face appears on the next repaint of the
            // control.
            _state = ButtonState.Normal;
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // StyledButton1
            // 
            this.Font = new System.Drawing.Font("Dosis", 9.749999F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ResumeLayout(false);

        }
    }
}
