namespace QuataVik
{
    partial class AuthCodeLoginForm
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
            this.labelTip = new System.Windows.Forms.Label();
            this.labelAccount = new System.Windows.Forms.Label();
            this.textBoxAccount = new System.Windows.Forms.TextBox();
            this.buttonGetCode = new System.Windows.Forms.Button();
            this.labelCode = new System.Windows.Forms.Label();
            this.textBoxCode = new System.Windows.Forms.TextBox();
            this.buttonLogin = new System.Windows.Forms.Button();
            this.buttonBack = new System.Windows.Forms.Button();
            this.SuspendLayout();

            this.labelTip.Location = new System.Drawing.Point(20, 16);
            this.labelTip.Name = "labelTip";
            this.labelTip.Size = new System.Drawing.Size(265, 44);
            this.labelTip.TabIndex = 0;
            this.labelTip.Text = "AuthCode_Label_Tip";

            this.labelAccount.AutoSize = true;
            this.labelAccount.Location = new System.Drawing.Point(20, 68);
            this.labelAccount.Name = "labelAccount";
            this.labelAccount.TabIndex = 1;
            this.labelAccount.Text = "AuthCode_Label_Account";

            this.textBoxAccount.Location = new System.Drawing.Point(20, 86);
            this.textBoxAccount.Name = "textBoxAccount";
            this.textBoxAccount.Size = new System.Drawing.Size(265, 20);
            this.textBoxAccount.TabIndex = 2;

            this.buttonGetCode.Location = new System.Drawing.Point(20, 116);
            this.buttonGetCode.Name = "buttonGetCode";
            this.buttonGetCode.Size = new System.Drawing.Size(265, 28);
            this.buttonGetCode.TabIndex = 3;
            this.buttonGetCode.Text = "AuthCode_Button_GetCode";
            this.buttonGetCode.Click += new System.EventHandler(this.buttonGetCode_Click);

            this.labelCode.AutoSize = true;
            this.labelCode.Location = new System.Drawing.Point(20, 156);
            this.labelCode.Name = "labelCode";
            this.labelCode.TabIndex = 4;
            this.labelCode.Text = "AuthCode_Label_Code";

            this.textBoxCode.Location = new System.Drawing.Point(20, 174);
            this.textBoxCode.Name = "textBoxCode";
            this.textBoxCode.Size = new System.Drawing.Size(265, 20);
            this.textBoxCode.TabIndex = 5;

            this.buttonLogin.Location = new System.Drawing.Point(20, 210);
            this.buttonLogin.Name = "buttonLogin";
            this.buttonLogin.Size = new System.Drawing.Size(128, 28);
            this.buttonLogin.TabIndex = 6;
            this.buttonLogin.Text = "AuthCode_Button_Login";
            this.buttonLogin.Click += new System.EventHandler(this.buttonLogin_Click);

            this.buttonBack.Location = new System.Drawing.Point(157, 210);
            this.buttonBack.Name = "buttonBack";
            this.buttonBack.Size = new System.Drawing.Size(128, 28);
            this.buttonBack.TabIndex = 7;
            this.buttonBack.Text = "AuthCode_Button_Back";
            this.buttonBack.Click += new System.EventHandler(this.buttonBack_Click);

            this.AcceptButton = this.buttonLogin;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(307, 347);
            this.Controls.Add(this.buttonBack);
            this.Controls.Add(this.buttonLogin);
            this.Controls.Add(this.textBoxCode);
            this.Controls.Add(this.labelCode);
            this.Controls.Add(this.buttonGetCode);
            this.Controls.Add(this.textBoxAccount);
            this.Controls.Add(this.labelAccount);
            this.Controls.Add(this.labelTip);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "AuthCodeLoginForm";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label labelTip;
        private System.Windows.Forms.Label labelAccount;
        private System.Windows.Forms.TextBox textBoxAccount;
        private System.Windows.Forms.Button buttonGetCode;
        private System.Windows.Forms.Label labelCode;
        private System.Windows.Forms.TextBox textBoxCode;
        private System.Windows.Forms.Button buttonLogin;
        private System.Windows.Forms.Button buttonBack;
    }
}
