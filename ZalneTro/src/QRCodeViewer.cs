/*
 * Displays a string as a QR code in a fixed tool window: the constructor first builds the picture
 * box, then encodes the data at error-correction level Q and places the rendered bitmap in that
 * box.
 */
using QRCoder;
using System.Drawing;
using System.Windows.Forms;

namespace ZalneTro
{
    public class QRCodeViewer : LocalizableForm
    {
        private QRCodeGenerator qrGenerator;
        private System.ComponentModel.IContainer components;
        private PictureBox pictureBoxQRCode;

        public QRCodeViewer(string data, string title)
        {
            InitializeComponent();

            var qc = new QRCoder.QRCode(new QRCodeGenerator().CreateQrCode(data, QRCodeGenerator.ECCLevel.Q, false));
            // Each module is drawn 20 pixels wide; the picture box's Zoom mode then scales the
            // bitmap to fit its area.
            var img = qc.GetGraphic(20);
            pictureBoxQRCode.Image = img;
            this.Text = title;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.pictureBoxQRCode = new PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxQRCode)).BeginInit();
            this.SuspendLayout();
            // 
            // pictureBoxQRCode
            // 
            this.pictureBoxQRCode.BackColor = SystemColors.ControlLightLight;
            this.pictureBoxQRCode.Location = new Point(51, 44);
            this.pictureBoxQRCode.Name = "pictureBoxQRCode";
            this.pictureBoxQRCode.Size = new Size(353, 350);
            this.pictureBoxQRCode.SizeMode = PictureBoxSizeMode.Zoom;
            this.pictureBoxQRCode.TabIndex = 0;
            this.pictureBoxQRCode.TabStop = false;
            // 
            // QRCodeViewer
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = SystemColors.ControlLightLight;
            this.ClientSize = new Size(464, 450);
            this.Controls.Add(this.pictureBoxQRCode);
            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "QRCodeViewer";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "QRCodeViewer";
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxQRCode)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
