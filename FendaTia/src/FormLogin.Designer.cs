namespace FendaTia
{
    partial class FormLogin
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormLogin));
            this.panelLogin = new System.Windows.Forms.Panel();
            this.labelLanguage = new System.Windows.Forms.Label();
            this.cbLanguage = new System.Windows.Forms.ComboBox();
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.lblForgotPasswd = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.cbRememberMe = new System.Windows.Forms.CheckBox();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.labelLogin = new System.Windows.Forms.Label();
            this.labelPassword = new System.Windows.Forms.Label();
            this.lblIntro = new System.Windows.Forms.Label();
            this.lblTitle = new System.Windows.Forms.Label();
            this.panelForgotPasswd = new System.Windows.Forms.Panel();
            this.lblPasswordRecoveryTitle = new System.Windows.Forms.Label();
            this.panelForgotPasswd_forgotPasswd = new System.Windows.Forms.Label();
            this.pictureBox3 = new System.Windows.Forms.PictureBox();
            this.pbCloudSource = new System.Windows.Forms.PictureBox();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.pictureBox2 = new System.Windows.Forms.PictureBox();
            this.panelForgotPasswd_buttonGetNewPassword = new ZalneTro.StyledButton1();
            this.panelForgotPasswd_buttonCancel = new ZalneTro.StyledButton1();
            this.panelForgotPasswd_buttonRecoverUsername = new ZalneTro.StyledButton1();
            this.panelForgotPasswd_textBoxEmail = new ZalneTro.StyledTextBox1();
            this.loginPanel_textBoxPassword = new ZalneTro.StyledTextBox1();
            this.loginPanel_textBoxLogin = new ZalneTro.StyledTextBox1();
            this.btnCreateAccount = new ZalneTro.StyledButton1();
            this.btnLogin = new ZalneTro.StyledButton1();
            this.panelLogin.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            this.panel1.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.panelForgotPasswd.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox3)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbCloudSource)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
            this.SuspendLayout();
            // 
            // panelLogin
            // 
            this.panelLogin.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panelLogin.Controls.Add(this.pbCloudSource);
            this.panelLogin.Controls.Add(this.labelLanguage);
            this.panelLogin.Controls.Add(this.cbLanguage);
            this.panelLogin.Controls.Add(this.tableLayoutPanel2);
            this.panelLogin.Controls.Add(this.tableLayoutPanel1);
            this.panelLogin.Controls.Add(this.lblIntro);
            this.panelLogin.Controls.Add(this.lblTitle);
            this.panelLogin.Controls.Add(this.btnCreateAccount);
            this.panelLogin.Controls.Add(this.btnLogin);
            this.panelLogin.Location = new System.Drawing.Point(11, 11);
            this.panelLogin.Margin = new System.Windows.Forms.Padding(2);
            this.panelLogin.Name = "panelLogin";
            this.panelLogin.Size = new System.Drawing.Size(510, 527);
            this.panelLogin.TabIndex = 3;
            // 
            // labelLanguage
            // 
            this.labelLanguage.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labelLanguage.Font = new System.Drawing.Font("Dosis", 13.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelLanguage.Location = new System.Drawing.Point(94, 481);
            this.labelLanguage.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.labelLanguage.Name = "labelLanguage";
            this.labelLanguage.Size = new System.Drawing.Size(118, 29);
            this.labelLanguage.TabIndex = 14;
            this.labelLanguage.Text = "Language";
            // 
            // cbLanguage
            // 
            this.cbLanguage.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.cbLanguage.BackColor = System.Drawing.Color.White;
            this.cbLanguage.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbLanguage.Font = new System.Drawing.Font("Dosis", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cbLanguage.FormattingEnabled = true;
            this.cbLanguage.Location = new System.Drawing.Point(233, 481);
            this.cbLanguage.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.cbLanguage.Name = "cbLanguage";
            this.cbLanguage.Size = new System.Drawing.Size(241, 34);
            this.cbLanguage.TabIndex = 13;
            this.cbLanguage.SelectedIndexChanged += new System.EventHandler(this.cbLanguage_SelectedIndexChanged);
            // 
            // tableLayoutPanel2
            // 
            this.tableLayoutPanel2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.tableLayoutPanel2.ColumnCount = 2;
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 43.84787F));
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 56.15213F));
            this.tableLayoutPanel2.Controls.Add(this.lblForgotPasswd, 1, 0);
            this.tableLayoutPanel2.Controls.Add(this.panel1, 0, 0);
            this.tableLayoutPanel2.Location = new System.Drawing.Point(30, 264);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            this.tableLayoutPanel2.RowCount = 1;
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanel2.Size = new System.Drawing.Size(447, 43);
            this.tableLayoutPanel2.TabIndex = 12;
            // 
            // lblForgotPasswd
            // 
            this.lblForgotPasswd.AutoSize = true;
            this.lblForgotPasswd.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblForgotPasswd.Font = new System.Drawing.Font("Dosis", 12F, ((System.Drawing.FontStyle)((System.Drawing.FontStyle.Italic | System.Drawing.FontStyle.Underline))), System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblForgotPasswd.Location = new System.Drawing.Point(198, 0);
            this.lblForgotPasswd.Name = "lblForgotPasswd";
            this.lblForgotPasswd.Size = new System.Drawing.Size(246, 43);
            this.lblForgotPasswd.TabIndex = 11;
            this.lblForgotPasswd.Text = "Forgot username or password ?";
            this.lblForgotPasswd.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.lblForgotPasswd.Click += new System.EventHandler(this.forgotPassword_Clicked);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.cbRememberMe);
            this.panel1.Location = new System.Drawing.Point(3, 3);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(189, 37);
            this.panel1.TabIndex = 12;
            // 
            // cbRememberMe
            // 
            this.cbRememberMe.AutoSize = true;
            this.cbRememberMe.Dock = System.Windows.Forms.DockStyle.Fill;
            this.cbRememberMe.Font = new System.Drawing.Font("Dosis", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cbRememberMe.Location = new System.Drawing.Point(0, 0);
            this.cbRememberMe.Name = "cbRememberMe";
            this.cbRememberMe.Size = new System.Drawing.Size(189, 37);
            this.cbRememberMe.TabIndex = 0;
            this.cbRememberMe.Text = "Remember me";
            this.cbRememberMe.UseVisualStyleBackColor = true;
            this.cbRememberMe.CheckedChanged += new System.EventHandler(this.cbRememberMe_CheckedChanged);
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.tableLayoutPanel1.ColumnCount = 3;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 15.38461F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 84.61539F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 50F));
            this.tableLayoutPanel1.Controls.Add(this.labelLogin, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.pictureBox1, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.loginPanel_textBoxPassword, 1, 3);
            this.tableLayoutPanel1.Controls.Add(this.labelPassword, 1, 2);
            this.tableLayoutPanel1.Controls.Add(this.pictureBox2, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.loginPanel_textBoxLogin, 1, 1);
            this.tableLayoutPanel1.Location = new System.Drawing.Point(32, 136);
            this.tableLayoutPanel1.Margin = new System.Windows.Forms.Padding(2);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 4;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 15F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 35F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 15F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 35F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(445, 125);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // labelLogin
            // 
            this.labelLogin.AutoSize = true;
            this.labelLogin.Font = new System.Drawing.Font("Dosis", 8.999999F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelLogin.ForeColor = System.Drawing.Color.Black;
            this.labelLogin.Location = new System.Drawing.Point(63, 0);
            this.labelLogin.Name = "labelLogin";
            this.labelLogin.Size = new System.Drawing.Size(40, 18);
            this.labelLogin.TabIndex = 10;
            this.labelLogin.Text = "Login";
            this.labelLogin.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            // 
            // labelPassword
            // 
            this.labelPassword.AutoSize = true;
            this.labelPassword.Font = new System.Drawing.Font("Dosis", 8.999999F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelPassword.ForeColor = System.Drawing.Color.Black;
            this.labelPassword.Location = new System.Drawing.Point(63, 61);
            this.labelPassword.Name = "labelPassword";
            this.labelPassword.Size = new System.Drawing.Size(65, 18);
            this.labelPassword.TabIndex = 8;
            this.labelPassword.Text = "Password";
            this.labelPassword.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            // 
            // lblIntro
            // 
            this.lblIntro.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.lblIntro.Font = new System.Drawing.Font("Dosis", 13.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblIntro.Location = new System.Drawing.Point(27, 70);
            this.lblIntro.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblIntro.Name = "lblIntro";
            this.lblIntro.Size = new System.Drawing.Size(456, 64);
            this.lblIntro.TabIndex = 10;
            this.lblIntro.Text = "To use this application, you need to login. If you don't have an account, you can create one in a few clicks.";
            // 
            // lblTitle
            // 
            this.lblTitle.Font = new System.Drawing.Font("Dosis", 15.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblTitle.Location = new System.Drawing.Point(27, 5);
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.Size = new System.Drawing.Size(456, 39);
            this.lblTitle.TabIndex = 7;
            this.lblTitle.Text = "ADMINISTRATOR LOGIN";
            this.lblTitle.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.lblTitle.Click += new System.EventHandler(this.lblTitle_Click);
            // 
            // panelForgotPasswd
            // 
            this.panelForgotPasswd.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panelForgotPasswd.Controls.Add(this.panelForgotPasswd_buttonGetNewPassword);
            this.panelForgotPasswd.Controls.Add(this.lblPasswordRecoveryTitle);
            this.panelForgotPasswd.Controls.Add(this.panelForgotPasswd_buttonCancel);
            this.panelForgotPasswd.Controls.Add(this.panelForgotPasswd_buttonRecoverUsername);
            this.panelForgotPasswd.Controls.Add(this.panelForgotPasswd_textBoxEmail);
            this.panelForgotPasswd.Controls.Add(this.panelForgotPasswd_forgotPasswd);
            this.panelForgotPasswd.Location = new System.Drawing.Point(351, 557);
            this.panelForgotPasswd.Name = "panelForgotPasswd";
            this.panelForgotPasswd.Size = new System.Drawing.Size(510, 528);
            this.panelForgotPasswd.TabIndex = 4;
            // 
            // lblPasswordRecoveryTitle
            // 
            this.lblPasswordRecoveryTitle.Font = new System.Drawing.Font("Dosis", 15.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblPasswordRecoveryTitle.Location = new System.Drawing.Point(25, 5);
            this.lblPasswordRecoveryTitle.Name = "lblPasswordRecoveryTitle";
            this.lblPasswordRecoveryTitle.Size = new System.Drawing.Size(456, 39);
            this.lblPasswordRecoveryTitle.TabIndex = 8;
            this.lblPasswordRecoveryTitle.Text = "PASSWORD RECOVERY";
            this.lblPasswordRecoveryTitle.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // panelForgotPasswd_forgotPasswd
            // 
            this.panelForgotPasswd_forgotPasswd.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.panelForgotPasswd_forgotPasswd.Font = new System.Drawing.Font("Dosis", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.panelForgotPasswd_forgotPasswd.Location = new System.Drawing.Point(3, 70);
            this.panelForgotPasswd_forgotPasswd.Name = "panelForgotPasswd_forgotPasswd";
            this.panelForgotPasswd_forgotPasswd.Size = new System.Drawing.Size(504, 31);
            this.panelForgotPasswd_forgotPasswd.TabIndex = 0;
            this.panelForgotPasswd_forgotPasswd.Text = "Please enter the email used for registration";
            this.panelForgotPasswd_forgotPasswd.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // pictureBox3
            // 
            this.pictureBox3.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.pictureBox3.BackgroundImage = global::FendaTia.Properties.Resources.belbedex_logo;
            this.pictureBox3.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.pictureBox3.Location = new System.Drawing.Point(451, 543);
            this.pictureBox3.Name = "pictureBox3";
            this.pictureBox3.Size = new System.Drawing.Size(70, 33);
            this.pictureBox3.TabIndex = 9;
            this.pictureBox3.TabStop = false;
            this.pictureBox3.Click += new System.EventHandler(this.pictureBox3_Click);
            // 
            // pbCloudSource
            // 
            this.pbCloudSource.BackgroundImage = global::FendaTia.Properties.Resources.eu;
            this.pbCloudSource.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.pbCloudSource.Location = new System.Drawing.Point(27, 475);
            this.pbCloudSource.Name = "pbCloudSource";
            this.pbCloudSource.Size = new System.Drawing.Size(62, 40);
            this.pbCloudSource.TabIndex = 15;
            this.pbCloudSource.TabStop = false;
            this.pbCloudSource.Click += new System.EventHandler(this.pbCloudSource_Click);
            this.pbCloudSource.MouseHover += new System.EventHandler(this.pbCloudSource_MouseHover);
            // 
            // pictureBox1
            // 
            this.pictureBox1.Dock = System.Windows.Forms.DockStyle.Right;
            this.pictureBox1.Image = global::FendaTia.Properties.Resources.user;
            this.pictureBox1.Location = new System.Drawing.Point(5, 5);
            this.pictureBox1.Margin = new System.Windows.Forms.Padding(5);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Padding = new System.Windows.Forms.Padding(5);
            this.tableLayoutPanel1.SetRowSpan(this.pictureBox1, 2);
            this.pictureBox1.Size = new System.Drawing.Size(50, 51);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pictureBox1.TabIndex = 6;
            this.pictureBox1.TabStop = false;
            // 
            // pictureBox2
            // 
            this.pictureBox2.Image = global::FendaTia.Properties.Resources._lock;
            this.pictureBox2.Location = new System.Drawing.Point(3, 64);
            this.pictureBox2.Name = "pictureBox2";
            this.tableLayoutPanel1.SetRowSpan(this.pictureBox2, 2);
            this.pictureBox2.Size = new System.Drawing.Size(54, 50);
            this.pictureBox2.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pictureBox2.TabIndex = 9;
            this.pictureBox2.TabStop = false;
            // 
            // panelForgotPasswd_buttonGetNewPassword
            // 
            this.panelForgotPasswd_buttonGetNewPassword.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.panelForgotPasswd_buttonGetNewPassword.BackColor = System.Drawing.Color.LightGray;
            this.panelForgotPasswd_buttonGetNewPassword.Enabled = false;
            this.panelForgotPasswd_buttonGetNewPassword.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.panelForgotPasswd_buttonGetNewPassword.Font = new System.Drawing.Font("Dosis", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.panelForgotPasswd_buttonGetNewPassword.ForeColor = System.Drawing.Color.Black;
            this.panelForgotPasswd_buttonGetNewPassword.Location = new System.Drawing.Point(8, 319);
            this.panelForgotPasswd_buttonGetNewPassword.Margin = new System.Windows.Forms.Padding(2);
            this.panelForgotPasswd_buttonGetNewPassword.Name = "panelForgotPasswd_buttonGetNewPassword";
            this.panelForgotPasswd_buttonGetNewPassword.Size = new System.Drawing.Size(499, 63);
            this.panelForgotPasswd_buttonGetNewPassword.TabIndex = 9;
            this.panelForgotPasswd_buttonGetNewPassword.Text = "GET A NEW PASSWORD";
            this.panelForgotPasswd_buttonGetNewPassword.UseVisualStyleBackColor = false;
            this.panelForgotPasswd_buttonGetNewPassword.Click += new System.EventHandler(this.panelForgotPasswd_buttonGetNewPassword_Click);
            // 
            // panelForgotPasswd_buttonCancel
            // 
            this.panelForgotPasswd_buttonCancel.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.panelForgotPasswd_buttonCancel.BackColor = System.Drawing.Color.LightGray;
            this.panelForgotPasswd_buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.panelForgotPasswd_buttonCancel.Font = new System.Drawing.Font("Dosis", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.panelForgotPasswd_buttonCancel.ForeColor = System.Drawing.Color.Black;
            this.panelForgotPasswd_buttonCancel.Location = new System.Drawing.Point(8, 467);
            this.panelForgotPasswd_buttonCancel.Margin = new System.Windows.Forms.Padding(2);
            this.panelForgotPasswd_buttonCancel.Name = "panelForgotPasswd_buttonCancel";
            this.panelForgotPasswd_buttonCancel.Size = new System.Drawing.Size(135, 45);
            this.panelForgotPasswd_buttonCancel.TabIndex = 4;
            this.panelForgotPasswd_buttonCancel.Text = "Cancel";
            this.panelForgotPasswd_buttonCancel.UseVisualStyleBackColor = false;
            this.panelForgotPasswd_buttonCancel.Click += new System.EventHandler(this.panelForgotPasswd_buttonCancel_Click);
            // 
            // panelForgotPasswd_buttonRecoverUsername
            // 
            this.panelForgotPasswd_buttonRecoverUsername.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.panelForgotPasswd_buttonRecoverUsername.BackColor = System.Drawing.Color.LightGray;
            this.panelForgotPasswd_buttonRecoverUsername.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.panelForgotPasswd_buttonRecoverUsername.Font = new System.Drawing.Font("Dosis", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.panelForgotPasswd_buttonRecoverUsername.ForeColor = System.Drawing.Color.Black;
            this.panelForgotPasswd_buttonRecoverUsername.Location = new System.Drawing.Point(8, 231);
            this.panelForgotPasswd_buttonRecoverUsername.Margin = new System.Windows.Forms.Padding(2);
            this.panelForgotPasswd_buttonRecoverUsername.Name = "panelForgotPasswd_buttonRecoverUsername";
            this.panelForgotPasswd_buttonRecoverUsername.Size = new System.Drawing.Size(499, 63);
            this.panelForgotPasswd_buttonRecoverUsername.TabIndex = 3;
            this.panelForgotPasswd_buttonRecoverUsername.Text = "RECOVER USERNAME";
            this.panelForgotPasswd_buttonRecoverUsername.UseVisualStyleBackColor = false;
            this.panelForgotPasswd_buttonRecoverUsername.Visible = false;
            this.panelForgotPasswd_buttonRecoverUsername.Click += new System.EventHandler(this.panelForgotPasswd_buttonSubmit_Click);
            // 
            // panelForgotPasswd_textBoxEmail
            // 
            this.panelForgotPasswd_textBoxEmail.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.panelForgotPasswd_textBoxEmail.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.panelForgotPasswd_textBoxEmail.Font = new System.Drawing.Font("Dosis", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.panelForgotPasswd_textBoxEmail.Location = new System.Drawing.Point(45, 156);
            this.panelForgotPasswd_textBoxEmail.MaxLength = 200;
            this.panelForgotPasswd_textBoxEmail.Name = "panelForgotPasswd_textBoxEmail";
            this.panelForgotPasswd_textBoxEmail.Size = new System.Drawing.Size(417, 31);
            this.panelForgotPasswd_textBoxEmail.TabIndex = 1;
            this.panelForgotPasswd_textBoxEmail.TextChanged += new System.EventHandler(this.panelForgotPasswd_textBoxEmail_TextChanged);
            // 
            // loginPanel_textBoxPassword
            // 
            this.loginPanel_textBoxPassword.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.loginPanel_textBoxPassword.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.loginPanel_textBoxPassword.Font = new System.Drawing.Font("Dosis", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.loginPanel_textBoxPassword.Location = new System.Drawing.Point(63, 87);
            this.loginPanel_textBoxPassword.MaxLength = 200;
            this.loginPanel_textBoxPassword.Name = "loginPanel_textBoxPassword";
            this.loginPanel_textBoxPassword.Size = new System.Drawing.Size(328, 29);
            this.loginPanel_textBoxPassword.TabIndex = 5;
            this.loginPanel_textBoxPassword.TextChanged += new System.EventHandler(this.btnLogin_TextChanged);
            this.loginPanel_textBoxPassword.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.loginPanel_textBoxPassword_KeyPress);
            // 
            // loginPanel_textBoxLogin
            // 
            this.loginPanel_textBoxLogin.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.loginPanel_textBoxLogin.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.loginPanel_textBoxLogin.Font = new System.Drawing.Font("Dosis", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.loginPanel_textBoxLogin.Location = new System.Drawing.Point(63, 24);
            this.loginPanel_textBoxLogin.MaxLength = 200;
            this.loginPanel_textBoxLogin.Name = "loginPanel_textBoxLogin";
            this.loginPanel_textBoxLogin.Size = new System.Drawing.Size(328, 31);
            this.loginPanel_textBoxLogin.TabIndex = 4;
            this.loginPanel_textBoxLogin.TextChanged += new System.EventHandler(this.btnLogin_TextChanged);
            // 
            // btnCreateAccount
            // 
            this.btnCreateAccount.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCreateAccount.BackColor = System.Drawing.Color.LightGray;
            this.btnCreateAccount.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnCreateAccount.Font = new System.Drawing.Font("Dosis", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnCreateAccount.ForeColor = System.Drawing.Color.Black;
            this.btnCreateAccount.Location = new System.Drawing.Point(27, 390);
            this.btnCreateAccount.Margin = new System.Windows.Forms.Padding(2);
            this.btnCreateAccount.Name = "btnCreateAccount";
            this.btnCreateAccount.Size = new System.Drawing.Size(447, 62);
            this.btnCreateAccount.TabIndex = 6;
            this.btnCreateAccount.Text = "CREATE AN ACCOUNT";
            this.btnCreateAccount.UseVisualStyleBackColor = false;
            this.btnCreateAccount.Click += new System.EventHandler(this.loginPanel_CreateNewUserButton_Click);
            // 
            // btnLogin
            // 
            this.btnLogin.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.btnLogin.BackColor = System.Drawing.Color.LightGray;
            this.btnLogin.Enabled = false;
            this.btnLogin.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnLogin.Font = new System.Drawing.Font("Dosis", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnLogin.ForeColor = System.Drawing.Color.Black;
            this.btnLogin.Location = new System.Drawing.Point(29, 312);
            this.btnLogin.Margin = new System.Windows.Forms.Padding(2);
            this.btnLogin.Name = "btnLogin";
            this.btnLogin.Size = new System.Drawing.Size(445, 63);
            this.btnLogin.TabIndex = 2;
            this.btnLogin.Text = "LOGIN";
            this.btnLogin.UseVisualStyleBackColor = false;
            this.btnLogin.Click += new System.EventHandler(this.btnLogin_Click);
            // 
            // FormLogin
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.ClientSize = new System.Drawing.Size(534, 578);
            this.Controls.Add(this.pictureBox3);
            this.Controls.Add(this.panelForgotPasswd);
            this.Controls.Add(this.panelLogin);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(2);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(550, 360);
            this.Name = "FormLogin";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormLogin_FormClosing);
            this.Load += new System.EventHandler(this.FormLogin_Load);
            this.panelLogin.ResumeLayout(false);
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel2.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.panelForgotPasswd.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox3)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbCloudSource)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private ZalneTro.StyledButton1 btnLogin;
        private System.Windows.Forms.Panel panelLogin;
        private System.Windows.Forms.Panel panelForgotPasswd;
        private ZalneTro.StyledButton1 panelForgotPasswd_buttonRecoverUsername;
        private ZalneTro.StyledTextBox1 panelForgotPasswd_textBoxEmail;
        private System.Windows.Forms.Label panelForgotPasswd_forgotPasswd;
        private System.Windows.Forms.Label lblTitle;
        private ZalneTro.StyledButton1 btnCreateAccount;
        private System.Windows.Forms.Label lblIntro;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private ZalneTro.StyledTextBox1 loginPanel_textBoxPassword;
        private System.Windows.Forms.PictureBox pictureBox1;
        private ZalneTro.StyledTextBox1 loginPanel_textBoxLogin;
        private System.Windows.Forms.Label lblForgotPasswd;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
        private System.Windows.Forms.Label lblPasswordRecoveryTitle;
        private ZalneTro.StyledButton1 panelForgotPasswd_buttonCancel;
        private ZalneTro.StyledButton1 panelForgotPasswd_buttonGetNewPassword;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.CheckBox cbRememberMe;
        private System.Windows.Forms.Label labelPassword;
        private System.Windows.Forms.Label labelLogin;
        private System.Windows.Forms.PictureBox pictureBox2;
        private System.Windows.Forms.Label labelLanguage;
        private System.Windows.Forms.ComboBox cbLanguage;
        private System.Windows.Forms.PictureBox pictureBox3;
        private System.Windows.Forms.PictureBox pbCloudSource;
    }
}
