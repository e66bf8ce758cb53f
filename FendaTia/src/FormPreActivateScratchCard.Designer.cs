namespace FendaTia
{
    partial class FormPreActivateScratchCard
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormPreActivateScratchCard));
            this.panelLogin = new System.Windows.Forms.Panel();
            this.lblSerialNo = new System.Windows.Forms.Label();
            this.txtSerialNumber = new ZalneTro.StyledMaskedTextBox();
            this.lblTitle = new System.Windows.Forms.Label();
            this.lblIntro = new System.Windows.Forms.Label();
            this.btnPreActivate = new ZalneTro.StyledButton1();
            this.pictureBox3 = new System.Windows.Forms.PictureBox();
            this.panelLogin.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox3)).BeginInit();
            this.SuspendLayout();
            // 
            // panelLogin
            // 
            this.panelLogin.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panelLogin.Controls.Add(this.lblSerialNo);
            this.panelLogin.Controls.Add(this.txtSerialNumber);
            this.panelLogin.Controls.Add(this.lblTitle);
            this.panelLogin.Controls.Add(this.lblIntro);
            this.panelLogin.Controls.Add(this.btnPreActivate);
            this.panelLogin.Controls.Add(this.pictureBox3);
            this.panelLogin.Location = new System.Drawing.Point(11, 11);
            this.panelLogin.Margin = new System.Windows.Forms.Padding(2);
            this.panelLogin.Name = "panelLogin";
            this.panelLogin.Size = new System.Drawing.Size(539, 365);
            this.panelLogin.TabIndex = 3;
            // 
            // lblSerialNo
            // 
            this.lblSerialNo.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.lblSerialNo.AutoSize = true;
            this.lblSerialNo.Font = new System.Drawing.Font("Dosis", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblSerialNo.Location = new System.Drawing.Point(22, 180);
            this.lblSerialNo.Name = "lblSerialNo";
            this.lblSerialNo.Size = new System.Drawing.Size(211, 31);
            this.lblSerialNo.TabIndex = 26;
            this.lblSerialNo.Text = "Card Serial Number*:";
            // 
            // txtSerialNumber
            // 
            this.txtSerialNumber.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.txtSerialNumber.AsciiOnly = true;
            this.txtSerialNumber.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.txtSerialNumber.Font = new System.Drawing.Font("Dosis", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtSerialNumber.Location = new System.Drawing.Point(365, 180);
            this.txtSerialNumber.Mask = "aaaa-aaaa-aaaa";
            this.txtSerialNumber.Name = "txtSerialNumber";
            this.txtSerialNumber.Size = new System.Drawing.Size(150, 31);
            this.txtSerialNumber.TabIndex = 25;
            this.txtSerialNumber.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.txtSerialNumber.TextChanged += new System.EventHandler(this.txtSerialNumber_TextChanged);
            // 
            // lblTitle
            // 
            this.lblTitle.Font = new System.Drawing.Font("Dosis", 15.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblTitle.Location = new System.Drawing.Point(18, 9);
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.Size = new System.Drawing.Size(470, 39);
            this.lblTitle.TabIndex = 23;
            this.lblTitle.Text = "SCRATCH CARD PRE-ACTIVATION";
            this.lblTitle.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // lblIntro
            // 
            this.lblIntro.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.lblIntro.Font = new System.Drawing.Font("Dosis", 13.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblIntro.Location = new System.Drawing.Point(22, 56);
            this.lblIntro.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblIntro.Name = "lblIntro";
            this.lblIntro.Size = new System.Drawing.Size(502, 105);
            this.lblIntro.TabIndex = 24;
            this.lblIntro.Text = "Pre-activate your newly purchased scratch cards before distributing them to buildi" +
    "ng managers. Anyone owning a pre-activate scratch card can then use its code to" +
    " unlock its licenses.";
            // 
            // btnPreActivate
            // 
            this.btnPreActivate.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.btnPreActivate.BackColor = System.Drawing.Color.LightGray;
            this.btnPreActivate.Enabled = false;
            this.btnPreActivate.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnPreActivate.Font = new System.Drawing.Font("Dosis", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnPreActivate.ForeColor = System.Drawing.Color.Black;
            this.btnPreActivate.Location = new System.Drawing.Point(22, 233);
            this.btnPreActivate.Margin = new System.Windows.Forms.Padding(2);
            this.btnPreActivate.Name = "btnPreActivate";
            this.btnPreActivate.Size = new System.Drawing.Size(493, 63);
            this.btnPreActivate.TabIndex = 22;
            this.btnPreActivate.Text = "PRE ACTIVATE NOW";
            this.btnPreActivate.UseVisualStyleBackColor = false;
            this.btnPreActivate.Click += new System.EventHandler(this.btnPreActivate_Click_1);
            // 
            // pictureBox3
            // 
            this.pictureBox3.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.pictureBox3.BackgroundImage = global::FendaTia.Properties.Resources.belbedex_logo;
            this.pictureBox3.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.pictureBox3.Location = new System.Drawing.Point(445, 318);
            this.pictureBox3.Name = "pictureBox3";
            this.pictureBox3.Size = new System.Drawing.Size(70, 33);
            this.pictureBox3.TabIndex = 9;
            this.pictureBox3.TabStop = false;
            // 
            // FormPreActivateScratchCard
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.ClientSize = new System.Drawing.Size(561, 387);
            this.Controls.Add(this.panelLogin);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(2);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(550, 360);
            this.Name = "FormPreActivateScratchCard";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Load += new System.EventHandler(this.FormPreActivateScratchCard_Load);
            this.panelLogin.ResumeLayout(false);
            this.panelLogin.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox3)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion
        private System.Windows.Forms.Panel panelLogin;
        private System.Windows.Forms.PictureBox pictureBox3;
        private System.Windows.Forms.Label lblSerialNo;
        private ZalneTro.StyledMaskedTextBox txtSerialNumber;
        private System.Windows.Forms.Label lblTitle;
        private System.Windows.Forms.Label lblIntro;
        private ZalneTro.StyledButton1 btnPreActivate;
    }
}
