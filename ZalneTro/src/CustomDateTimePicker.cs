using System.Drawing;
using System.Drawing.Text;
using System.Windows.Forms;

namespace ZalneTro
{
    public class CustomDateTimePicker : DateTimePicker
    {
        /// <summary>
        /// Custom format makes the picker always show day/month/year, whatever the culture setting.
        /// </summary>
        public CustomDateTimePicker() : base()
        {
            this.SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            Format = DateTimePickerFormat.Custom;
            CustomFormat = "dd/MM/yyyy";
        }

        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);

            // 0xF is WM_PAINT. The native control paints first in base.WndProc, then our text is
            // drawn over it.
            if (m.Msg == 0xF)
            {
                using (var graphics = Graphics.FromHwnd(this.Handle))
                {
                    DrawCustomText(graphics);
                }
            }
        }

        /// <summary>
        /// Covers a fixed 90-pixel strip from the left edge with the back colour, then draws the
        /// text there in the fixed font.
        /// </summary>
        private void DrawCustomText(Graphics g)
        {
            // Ambil teks dari control
            var text = this.Text;

            // Atur warna dan font teks
            var textBrush = Brushes.Black;

            // Atur font
            Font textFont = this.Font = new Font("Dosis", 12, FontStyle.Regular, GraphicsUnit.Point, 0);

            // Gambar background di belakang teks
            Rectangle background = new Rectangle(1, 1, 90, this.Height - 2);

            // Atur posisi teks
            var textArea = new Rectangle(4, 4, 90, this.Height - 4);

            // Fill before drawing so the natively painted text does not show through.
            g.FillRectangle(new SolidBrush(BackColor), background);

            // Gambar teks dengan posisi dan font yang sudah diatur
            g.DrawString(text, textFont, textBrush, textArea);
        }
    }

}
