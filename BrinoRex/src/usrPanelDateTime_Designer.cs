/*
 * Designer half of the panel: it builds a "set" group and a "receive" group, each with a
 * collapsible title bar above a content panel. Controls added last are docked first, so the stack
 * runs set title (y 0), set panel (28), receive title (93), and then the receive panel, which
 * fills the rest (from 121).
 */
namespace BrinoRex
{
    partial class usrPanelDateTime
    {

        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private ZalneTro.StyledButton1 btnDateTimeSet;
        private System.Windows.Forms.Label lblDateTimeSystem;
        private System.Windows.Forms.Label lblDateTimeSystemLabel;
        private ZalneTro.StyledButton1 btnDateTimeReceive;
        /// <summary>
        /// Only its designer Location.Y holds; the Resize handler recomputes its X from
        /// lblTimeLeft.
        /// </summary>
        private ZalneTro.StyledProgressBar1 prgDistributionStatus;
        private System.Windows.Forms.Label lblTimeLeftLabel;
        private System.Windows.Forms.Label lblTimeLeft;
        private System.Windows.Forms.Panel pnlGroupRxDate;
        private ZalneTro.StyledCollapseTitleBar clpsGroupRxDate;
        private System.Windows.Forms.Panel pnlGroupSetDate;
        private ZalneTro.StyledCollapseTitleBar clpsGroupSetDate;
        private System.Windows.Forms.Label lblDateTimeSystemDiffLabel;
        private System.Windows.Forms.Label lblDateTimeSystemDiff;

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

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblDateTimeSystem = new System.Windows.Forms.Label();
            this.lblDateTimeSystemLabel = new System.Windows.Forms.Label();
            this.lblTimeLeftLabel = new System.Windows.Forms.Label();
            this.lblTimeLeft = new System.Windows.Forms.Label();
            this.pnlGroupRxDate = new System.Windows.Forms.Panel();
            this.lblDateTimeSystemDiffLabel = new System.Windows.Forms.Label();
            this.lblDateTimeSystemDiff = new System.Windows.Forms.Label();
            this.btnDateTimeReceive = new ZalneTro.StyledButton1();
            this.prgDistributionStatus = new ZalneTro.StyledProgressBar1();
            this.pnlGroupSetDate = new System.Windows.Forms.Panel();
            this.btnDateTimeSet = new ZalneTro.StyledButton1();
            this.clpsGroupRxDate = new ZalneTro.StyledCollapseTitleBar();
            this.clpsGroupSetDate = new ZalneTro.StyledCollapseTitleBar();
            this.pnlGroupRxDate.SuspendLayout();
            this.pnlGroupSetDate.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblDateTimeSystem
            // 
            this.lblDateTimeSystem.AutoSize = true;
            this.lblDateTimeSystem.Font = new System.Drawing.Font("Dosis", 9.749999F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblDateTimeSystem.Location = new System.Drawing.Point(471, 22);
            this.lblDateTimeSystem.Name = "lblDateTimeSystem";
            this.lblDateTimeSystem.Size = new System.Drawing.Size(37, 23);
            this.lblDateTimeSystem.TabIndex = 108;
            this.lblDateTimeSystem.Text = "- - -";
            // 
            // lblDateTimeSystemLabel
            // 
            this.lblDateTimeSystemLabel.AutoSize = true;
            this.lblDateTimeSystemLabel.Font = new System.Drawing.Font("Dosis", 9.749999F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblDateTimeSystemLabel.Location = new System.Drawing.Point(263, 22);
            this.lblDateTimeSystemLabel.Name = "lblDateTimeSystemLabel";
            this.lblDateTimeSystemLabel.Size = new System.Drawing.Size(136, 23);
            this.lblDateTimeSystemLabel.TabIndex = 107;
            this.lblDateTimeSystemLabel.Text = "SYSTEM DATE TIME";
            // 
            // lblTimeLeftLabel
            // 
            this.lblTimeLeftLabel.AutoSize = true;
            this.lblTimeLeftLabel.Font = new System.Drawing.Font("Dosis", 9.749999F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblTimeLeftLabel.Location = new System.Drawing.Point(13, 84);
            this.lblTimeLeftLabel.Name = "lblTimeLeftLabel";
            this.lblTimeLeftLabel.Size = new System.Drawing.Size(165, 23);
            this.lblTimeLeftLabel.TabIndex = 111;
            this.lblTimeLeftLabel.Text = "Estimated max time left:";
            // 
            // lblTimeLeft
            // 
            this.lblTimeLeft.Font = new System.Drawing.Font("Dosis", 9.749999F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblTimeLeft.Location = new System.Drawing.Point(263, 84);
            this.lblTimeLeft.Name = "lblTimeLeft";
            this.lblTimeLeft.Size = new System.Drawing.Size(83, 22);
            this.lblTimeLeft.TabIndex = 112;
            this.lblTimeLeft.Text = "- - -";
            this.lblTimeLeft.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lblTimeLeft.Visible = false;
            // 
            // pnlGroupRxDate
            // 
            this.pnlGroupRxDate.BackColor = System.Drawing.Color.White;
            this.pnlGroupRxDate.Controls.Add(this.lblDateTimeSystemDiffLabel);
            this.pnlGroupRxDate.Controls.Add(this.lblDateTimeSystemDiff);
            this.pnlGroupRxDate.Controls.Add(this.btnDateTimeReceive);
            this.pnlGroupRxDate.Controls.Add(this.lblDateTimeSystemLabel);
            this.pnlGroupRxDate.Controls.Add(this.lblDateTimeSystem);
            this.pnlGroupRxDate.Controls.Add(this.lblTimeLeft);
            this.pnlGroupRxDate.Controls.Add(this.prgDistributionStatus);
            this.pnlGroupRxDate.Controls.Add(this.lblTimeLeftLabel);
            this.pnlGroupRxDate.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlGroupRxDate.Location = new System.Drawing.Point(0, 121);
            this.pnlGroupRxDate.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.pnlGroupRxDate.Name = "pnlGroupRxDate";
            this.pnlGroupRxDate.Size = new System.Drawing.Size(1392, 373);
            this.pnlGroupRxDate.TabIndex = 114;
            // 
            // lblDateTimeSystemDiffLabel
            // 
            this.lblDateTimeSystemDiffLabel.AutoSize = true;
            this.lblDateTimeSystemDiffLabel.Font = new System.Drawing.Font("Dosis", 9.749999F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblDateTimeSystemDiffLabel.Location = new System.Drawing.Point(263, 48);
            this.lblDateTimeSystemDiffLabel.Name = "lblDateTimeSystemDiffLabel";
            this.lblDateTimeSystemDiffLabel.Size = new System.Drawing.Size(189, 23);
            this.lblDateTimeSystemDiffLabel.TabIndex = 113;
            this.lblDateTimeSystemDiffLabel.Text = "DIFFERENCE WITH PC TIME";
            // 
            // lblDateTimeSystemDiff
            // 
            this.lblDateTimeSystemDiff.AutoSize = true;
            this.lblDateTimeSystemDiff.Font = new System.Drawing.Font("Dosis", 9.749999F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblDateTimeSystemDiff.Location = new System.Drawing.Point(471, 48);
            this.lblDateTimeSystemDiff.Name = "lblDateTimeSystemDiff";
            this.lblDateTimeSystemDiff.Size = new System.Drawing.Size(37, 23);
            this.lblDateTimeSystemDiff.TabIndex = 114;
            this.lblDateTimeSystemDiff.Text = "- - -";
            // 
            // btnDateTimeReceive
            // 
            this.btnDateTimeReceive.BackColor = System.Drawing.Color.White;
            this.btnDateTimeReceive.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnDateTimeReceive.Font = new System.Drawing.Font("Dosis", 9.749999F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnDateTimeReceive.ForeColor = System.Drawing.Color.Black;
            this.btnDateTimeReceive.Location = new System.Drawing.Point(13, 11);
            this.btnDateTimeReceive.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.btnDateTimeReceive.Name = "btnDateTimeReceive";
            this.btnDateTimeReceive.Size = new System.Drawing.Size(173, 59);
            this.btnDateTimeReceive.TabIndex = 109;
            this.btnDateTimeReceive.Text = "Get time from system";
            this.btnDateTimeReceive.UseVisualStyleBackColor = false;
            this.btnDateTimeReceive.Click += new System.EventHandler(this.btnDateTimeReceive_Click);
            // 
            // prgDistributionStatus
            // 
            this.prgDistributionStatus.Error = false;
            this.prgDistributionStatus.Location = new System.Drawing.Point(351, 84);
            this.prgDistributionStatus.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.prgDistributionStatus.Name = "prgDistributionStatus";
            this.prgDistributionStatus.Size = new System.Drawing.Size(636, 37);
            this.prgDistributionStatus.TabIndex = 110;
            // 
            // pnlGroupSetDate
            // 
            this.pnlGroupSetDate.BackColor = System.Drawing.Color.White;
            this.pnlGroupSetDate.Controls.Add(this.btnDateTimeSet);
            this.pnlGroupSetDate.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlGroupSetDate.Location = new System.Drawing.Point(0, 28);
            this.pnlGroupSetDate.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.pnlGroupSetDate.Name = "pnlGroupSetDate";
            this.pnlGroupSetDate.Size = new System.Drawing.Size(1392, 65);
            this.pnlGroupSetDate.TabIndex = 113;
            // 
            // btnDateTimeSet
            // 
            this.btnDateTimeSet.BackColor = System.Drawing.Color.White;
            this.btnDateTimeSet.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnDateTimeSet.Font = new System.Drawing.Font("Dosis", 9.749999F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnDateTimeSet.ForeColor = System.Drawing.Color.Black;
            this.btnDateTimeSet.Location = new System.Drawing.Point(13, 12);
            this.btnDateTimeSet.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.btnDateTimeSet.Name = "btnDateTimeSet";
            this.btnDateTimeSet.Size = new System.Drawing.Size(173, 38);
            this.btnDateTimeSet.TabIndex = 106;
            this.btnDateTimeSet.Text = "Set time";
            this.btnDateTimeSet.UseVisualStyleBackColor = false;
            this.btnDateTimeSet.Click += new System.EventHandler(this.btnDateTimeSet_Click);
            // 
            // clpsGroupRxDate
            // 
            this.clpsGroupRxDate.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.clpsGroupRxDate.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(210)))), ((int)(((byte)(245)))), ((int)(((byte)(253)))));
            this.clpsGroupRxDate.Collapsed = false;
            this.clpsGroupRxDate.Dock = System.Windows.Forms.DockStyle.Top;
            this.clpsGroupRxDate.Font = new System.Drawing.Font("Dosis", 9.749999F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.clpsGroupRxDate.Location = new System.Drawing.Point(0, 93);
            this.clpsGroupRxDate.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.clpsGroupRxDate.Name = "clpsGroupRxDate";
            this.clpsGroupRxDate.Size = new System.Drawing.Size(1392, 28);
            this.clpsGroupRxDate.TabIndex = 116;
            this.clpsGroupRxDate.Title = "Receive date";
            this.clpsGroupRxDate.CollapsedChanged += new System.EventHandler(this.clpsGroupRxDate_CollapsedChanged);
            // 
            // clpsGroupSetDate
            // 
            this.clpsGroupSetDate.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.clpsGroupSetDate.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(210)))), ((int)(((byte)(245)))), ((int)(((byte)(253)))));
            this.clpsGroupSetDate.Collapsed = false;
            this.clpsGroupSetDate.Dock = System.Windows.Forms.DockStyle.Top;
            this.clpsGroupSetDate.Font = new System.Drawing.Font("Dosis", 9.749999F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.clpsGroupSetDate.Location = new System.Drawing.Point(0, 0);
            this.clpsGroupSetDate.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.clpsGroupSetDate.Name = "clpsGroupSetDate";
            this.clpsGroupSetDate.Size = new System.Drawing.Size(1392, 28);
            this.clpsGroupSetDate.TabIndex = 115;
            this.clpsGroupSetDate.Title = "Set date";
            this.clpsGroupSetDate.CollapsedChanged += new System.EventHandler(this.clpsGroupSetDate_CollapsedChanged);
            // 
            // usrPanelDateTime
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.pnlGroupRxDate);
            this.Controls.Add(this.clpsGroupRxDate);
            this.Controls.Add(this.pnlGroupSetDate);
            this.Controls.Add(this.clpsGroupSetDate);
            this.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.Name = "usrPanelDateTime";
            this.Size = new System.Drawing.Size(1392, 494);
            this.Load += new System.EventHandler(this.usrPanelDateTime_Load);
            this.VisibleChanged += new System.EventHandler(this.usrPanelDateTime_VisibleChanged);
            this.Resize += new System.EventHandler(this.usrPanelDateTime_Resize);
            this.pnlGroupRxDate.ResumeLayout(false);
            this.pnlGroupRxDate.PerformLayout();
            this.pnlGroupSetDate.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
