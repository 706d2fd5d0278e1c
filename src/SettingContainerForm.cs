/*
 * Shows a fixed-size dialog whose single panel holds one login form at a time, either a password
 * form or an auth-code form. The constructor builds the password form, embeds it and subscribes to
 * its loginEvent. The auth-code form is created only the first time it is requested and uses the
 * same handler. Each event from a child form stores its account name, and its Action string picks
 * closing, switching to auth-code or switching back to password. The title joins a resource string
 * with a logged-in or logged-out marker read from the add-in's global data.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace QuataVik
{
    public class SettingContainerForm : Form
    {
        #region 字段
        private string _userName;
        private string _password;
        private bool _logined;
        private string _sessionId;
        private SettingForm loginForm;
        private AuthCodeLoginForm authCodeLoginForm;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Panel settingPanel;
        #endregion
        #region 属性
        public string UserName
        {
            get {
                return _userName;
            }
        }
        public string Password
        {
            get
            {
                return _password;
            }
        }
        public bool Logined 
        {
            get {
                return _logined;
            }
        }
        #endregion 属性

        #region 构造器
        /// <summary>
        /// 带参数的构造器
        /// </summary>
        /// <param name="userName">邮箱帐号</param>
        /// <param name="password">登录密码</param>
        public SettingContainerForm(string userName, string password)
        {
            InitializeComponent();
            // InitializeComponent leaves Text set to the key "Setting_Windows_Title", which
            // RefreshLanguage resolves through the add-in's resource lookup.
            RefreshLanguage();

            _userName = userName;
            _password = password;
            _logined = false;
            //初始化面板
            this.Text = Globals.ThisAddIn.GetResourceString("Setting_Windows_Title");
            if (Globals.ThisAddIn.GlobalData.Logined)
            {
                this.Text += "【" + Globals.ThisAddIn.GetResourceString("Message_Logined") + "】";
            }
            else {
                this.Text += "【" + Globals.ThisAddIn.GetResourceString("Message_Unlogined") + "】";
            }

            // loginForm must be assigned before SwitchToPasswordLoginForm runs, because that
            // method uses it without a null check.
            loginForm = new SettingForm(userName,password);
            SwitchToPasswordLoginForm();
            loginForm.loginEvent += OnLoginFormEvent;
        }
        #endregion 构造器

        #region 私有方法
        private void RefreshLanguage() {
            this.Text = Globals.ThisAddIn.GetResourceString(this.Text);
        }

        private void SwitchToPasswordLoginForm() {

            if (authCodeLoginForm != null) {
                authCodeLoginForm.Hide();
            }
            // Clearing the panel before Add keeps only one child form embedded, while the hidden
            // form stays in its field so it can be shown again.
            loginForm.TopLevel = false;
            //将登录面板设置为非顶级窗口对象，以确保它能嵌套到设置面板中
            loginForm.FormBorderStyle = FormBorderStyle.None;
            //设置登录面板为无边框模式
            loginForm.Dock = DockStyle.Fill;
            //使forme填充整个容器
            settingPanel.Controls.Clear();
            //清除容器的子控件
            settingPanel.Controls.Add(loginForm);
            //将登录窗体添加到容器中
            loginForm.Show();
        }

        private void SwitchToAuthCodeLoginForm() {

            loginForm.Hide();

            // A new instance is created only when none exists or the old one was disposed, so the
            // handler is attached once per instance.
            if (authCodeLoginForm == null || authCodeLoginForm.IsDisposed)
            {
                authCodeLoginForm = new AuthCodeLoginForm();
                authCodeLoginForm.loginEvent += OnLoginFormEvent;
            }
            //将登录面板设置为非顶级窗口对象，以确保它能嵌套到设置面板中
            authCodeLoginForm.TopLevel = false;
            //设置登录面板为无边框模式
            authCodeLoginForm.FormBorderStyle = FormBorderStyle.None;
            //使forme填充整个容器
            authCodeLoginForm.Dock = DockStyle.Fill;
            //清除设置面板的子控件
            settingPanel.Controls.Clear();
            //将登录窗体添加到设置面板中
            settingPanel.Controls.Add(authCodeLoginForm);
            //显示登录窗体
            authCodeLoginForm.Show();
        }

        private void OnLoginFormEvent(object sender, LoginEventArgs e)
        {
            // The account is copied from every event before the action is checked, so an
            // unrecognised action still updates _userName but changes nothing else.
            _userName = e.Account;

            if (e.Action == "close")
            {
                // Dispose runs the override below, which also disposes both child forms.
                this.Close();
                this.Dispose();
            }
            else if (e.Action == "authcode")
            {
                SwitchToAuthCodeLoginForm();
            }
            else if (e.Action == "retry")
            {
                SwitchToPasswordLoginForm();
            }
        }


        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            if (disposing)
            {
                // loginForm is always created in the constructor, while authCodeLoginForm exists
                // only after the first switch to auth-code, hence only the second is checked for
                // null.
                loginForm.Dispose();
                if (authCodeLoginForm != null)
                {
                    authCodeLoginForm.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SettingContainerForm));
            this.settingPanel = new System.Windows.Forms.Panel();
            this.SuspendLayout();
            // 
            // settingPanel
            // 
            this.settingPanel.Location = new System.Drawing.Point(0, 0);
            this.settingPanel.Name = "settingPanel";
            this.settingPanel.Size = new System.Drawing.Size(307, 347);
            this.settingPanel.TabIndex = 0;
            // 
            // SettingContainerForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(305, 347);
            this.Controls.Add(this.settingPanel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SettingContainerForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Setting_Windows_Title";
            this.ResumeLayout(false);
        }
    }
}
