namespace QuataVik
{
    partial class SettingForm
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

        #region Windows 窗体设计器生成的代码

        private void InitializeComponent()
        {
            this.labelAccount = new System.Windows.Forms.Label();
            this.textBoxAccount = new System.Windows.Forms.TextBox();
            this.labelPassword = new System.Windows.Forms.Label();
            this.textBoxPassword = new System.Windows.Forms.TextBox();
            this.labelCaptcha = new System.Windows.Forms.Label();
            this.pictureBoxCaptcha = new System.Windows.Forms.PictureBox();
            this.textBoxCaptcha = new System.Windows.Forms.TextBox();
            this.buttonLogin = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.buttonCheckUpdate = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxCaptcha)).BeginInit();
            this.SuspendLayout();

            this.labelAccount.AutoSize = true;
            this.labelAccount.Location = new System.Drawing.Point(20, 24);
            this.labelAccount.Name = "labelAccount";
            this.labelAccount.TabIndex = 0;
            this.labelAccount.Text = "Setting_Label_Account";

            this.textBoxAccount.Location = new System.Drawing.Point(20, 42);
            this.textBoxAccount.Name = "textBoxAccount";
            this.textBoxAccount.Size = new System.Drawing.Size(265, 20);
            this.textBoxAccount.TabIndex = 1;

            this.labelPassword.AutoSize = true;
            this.labelPassword.Location = new System.Drawing.Point(20, 76);
            this.labelPassword.Name = "labelPassword";
            this.labelPassword.TabIndex = 2;
            this.labelPassword.Text = "Setting_Label_Password";

            this.textBoxPassword.Location = new System.Drawing.Point(20, 94);
            this.textBoxPassword.Name = "textBoxPassword";
            this.textBoxPassword.PasswordChar = '*';
            this.textBoxPassword.Size = new System.Drawing.Size(265, 20);
            this.textBoxPassword.TabIndex = 3;

            this.labelCaptcha.AutoSize = true;
            this.labelCaptcha.Location = new System.Drawing.Point(20, 128);
            this.labelCaptcha.Name = "labelCaptcha";
            this.labelCaptcha.TabIndex = 4;
            this.labelCaptcha.Text = "Setting_Label_Captcha";
            this.labelCaptcha.Visible = false;

            this.pictureBoxCaptcha.Cursor = System.Windows.Forms.Cursors.Hand;
            this.pictureBoxCaptcha.Location = new System.Drawing.Point(20, 146);
            this.pictureBoxCaptcha.Name = "pictureBoxCaptcha";
            this.pictureBoxCaptcha.Size = new System.Drawing.Size(120, 40);
            this.pictureBoxCaptcha.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pictureBoxCaptcha.TabIndex = 5;
            this.pictureBoxCaptcha.TabStop = false;
            this.pictureBoxCaptcha.Visible = false;
            this.pictureBoxCaptcha.Click += new System.EventHandler(this.pictureBoxCaptcha_Click);

            this.textBoxCaptcha.Location = new System.Drawing.Point(150, 156);
            this.textBoxCaptcha.Name = "textBoxCaptcha";
            this.textBoxCaptcha.Size = new System.Drawing.Size(135, 20);
            this.textBoxCaptcha.TabIndex = 6;
            this.textBoxCaptcha.Visible = false;

            this.buttonLogin.Location = new System.Drawing.Point(20, 204);
            this.buttonLogin.Name = "buttonLogin";
            this.buttonLogin.Size = new System.Drawing.Size(128, 28);
            this.buttonLogin.TabIndex = 7;
            this.buttonLogin.Text = "Setting_Button_Login";
            this.buttonLogin.Click += new System.EventHandler(this.buttonLogin_Click);

            this.buttonCancel.Location = new System.Drawing.Point(157, 204);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(128, 28);
            this.buttonCancel.TabIndex = 8;
            this.buttonCancel.Text = "Setting_Button_Cancel";
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);

            this.buttonCheckUpdate.Location = new System.Drawing.Point(20, 296);
            this.buttonCheckUpdate.Name = "buttonCheckUpdate";
            this.buttonCheckUpdate.Size = new System.Drawing.Size(265, 28);
            this.buttonCheckUpdate.TabIndex = 9;
            this.buttonCheckUpdate.Text = "Setting_Button_CheckUpdate";
            this.buttonCheckUpdate.Click += new System.EventHandler(this.buttonCheckUpdate_Click);

            this.AcceptButton = this.buttonLogin;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(307, 347);
            this.Controls.Add(this.buttonCheckUpdate);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonLogin);
            this.Controls.Add(this.textBoxCaptcha);
            this.Controls.Add(this.pictureBoxCaptcha);
            this.Controls.Add(this.labelCaptcha);
            this.Controls.Add(this.textBoxPassword);
            this.Controls.Add(this.labelPassword);
            this.Controls.Add(this.textBoxAccount);
            this.Controls.Add(this.labelAccount);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "SettingForm";
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxCaptcha)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label labelAccount;
        private System.Windows.Forms.TextBox textBoxAccount;
        private System.Windows.Forms.Label labelPassword;
        private System.Windows.Forms.TextBox textBoxPassword;
        private System.Windows.Forms.Label labelCaptcha;
        private System.Windows.Forms.PictureBox pictureBoxCaptcha;
        private System.Windows.Forms.TextBox textBoxCaptcha;
        private System.Windows.Forms.Button buttonLogin;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.Button buttonCheckUpdate;
    }
}
