using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace QuataVik
{
    /// <summary>
    /// Password sign-in panel, hosted by SettingContainerForm. It only raises loginEvent from
    /// button clicks and SDK answers, never while loading, and never closes itself: the container
    /// shows the same instance again after "retry".
    /// </summary>
    public partial class SettingForm : Form
    {
        private const int LOGIN_TYPE_AUTHCODE = 1;

        // Set when the service asked for a picture code; the next login verifies the code first.
        private string _sessionId = "";

        public event EventHandler<LoginEventArgs> loginEvent;

        public SettingForm(string userName, string password)
        {
            InitializeComponent();
            RefreshLanguage();
            textBoxAccount.Text = userName;
            textBoxPassword.Text = password;
        }

        private void RefreshLanguage()
        {
            foreach (Control control in this.Controls)
            {
                if (control is Label || control is Button)
                {
                    control.Text = Globals.ThisAddIn.GetResourceString(control.Text);
                }
            }
        }

        private void RaiseLoginEvent(string action, string account)
        {
            if (loginEvent != null)
            {
                loginEvent(this, new LoginEventArgs(action, account));
            }
        }

        private void buttonLogin_Click(object sender, EventArgs e)
        {
            string account = textBoxAccount.Text.Trim();
            if (account.Length == 0)
            {
                textBoxAccount.Focus();
                return;
            }
            buttonLogin.Enabled = false;
            WeakReference weakThis = new WeakReference(this);
            bool sent = Globals.ThisAddIn.SDKAdapter.GetLoginType(account, (GetLoginTypeAnswer answer) =>
            {
                SettingForm strongThis = weakThis.Target as SettingForm;
                if (strongThis.FormInvokeRequired())
                {
                    strongThis.BeginInvoke(new System.Action(() =>
                    {
                        SettingForm strongThis2 = weakThis.Target as SettingForm;
                        if (strongThis2.FormDisposed())
                        {
                            return;
                        }
                        strongThis2.buttonLogin.Enabled = true;
                        strongThis2.Login(account, answer.loginType);
                    }));
                }
            });
            if (!sent)
            {
                buttonLogin.Enabled = true;
            }
        }

        private void Login(string account, int loginType)
        {
            if (loginType == LOGIN_TYPE_AUTHCODE)
            {
                // The code panel takes its account from GlobalData.
                Globals.ThisAddIn.GlobalData.UserName = account;
                RaiseLoginEvent("authcode", account);
                return;
            }
            string code = textBoxCaptcha.Visible ? textBoxCaptcha.Text.Trim() : "";
            DialogResult result;
            using (LoginProcessForm processForm = new LoginProcessForm(account, textBoxPassword.Text, _sessionId, code))
            {
                result = processForm.ShowDialog(this.ParentForm);
                _sessionId = processForm.SessionId ?? "";
            }
            if (result == DialogResult.OK)
            {
                _sessionId = "";
                ShowCaptcha(false);
                // The container closes and disposes itself on "close", so nothing follows this.
                RaiseLoginEvent("close", account);
            }
            else if (_sessionId.Length > 0)
            {
                RequestCaptcha();
            }
        }

        private void RequestCaptcha()
        {
            WeakReference weakThis = new WeakReference(this);
            Globals.ThisAddIn.SDKAdapter.GetCaptcha(_sessionId, pictureBoxCaptcha.Width, pictureBoxCaptcha.Height, (CaptchaAnswer answer) =>
            {
                SettingForm strongThis = weakThis.Target as SettingForm;
                if (strongThis.FormInvokeRequired())
                {
                    strongThis.BeginInvoke(new System.Action(() =>
                    {
                        SettingForm strongThis2 = weakThis.Target as SettingForm;
                        if (strongThis2.FormDisposed())
                        {
                            return;
                        }
                        if (answer.error != null)
                        {
                            MessageBox.Show(answer.error.errorMsg, "Error");
                            return;
                        }
                        strongThis2.SetCaptchaImage(answer.imgBase64);
                    }));
                }
            });
        }

        private void SetCaptchaImage(string imgBase64)
        {
            if (string.IsNullOrEmpty(imgBase64))
            {
                return;
            }
            // Tolerates a "data:image/png;base64," prefix.
            int comma = imgBase64.IndexOf(',');
            byte[] data = Convert.FromBase64String(comma >= 0 ? imgBase64.Substring(comma + 1) : imgBase64);
            Image old = pictureBoxCaptcha.Image;
            using (MemoryStream stream = new MemoryStream(data))
            using (Image image = Image.FromStream(stream))
            {
                // A copy, because an image read from a stream needs the stream kept open.
                pictureBoxCaptcha.Image = new Bitmap(image);
            }
            if (old != null)
            {
                old.Dispose();
            }
            textBoxCaptcha.Text = "";
            ShowCaptcha(true);
            textBoxCaptcha.Focus();
        }

        private void ShowCaptcha(bool show)
        {
            labelCaptcha.Visible = show;
            pictureBoxCaptcha.Visible = show;
            textBoxCaptcha.Visible = show;
        }

        private void pictureBoxCaptcha_Click(object sender, EventArgs e)
        {
            // A click on the picture asks for a fresh code.
            if (_sessionId.Length > 0)
            {
                RequestCaptcha();
            }
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            RaiseLoginEvent("close", textBoxAccount.Text.Trim());
        }

        private void buttonCheckUpdate_Click(object sender, EventArgs e)
        {
            buttonCheckUpdate.Enabled = false;
            WeakReference weakThis = new WeakReference(this);
            bool sent = Globals.ThisAddIn.SDKAdapter.CheckUpdate(Globals.ThisAddIn.GlobalData.UserName ?? "", (CheckUpdateAnswer answer) =>
            {
                SettingForm strongThis = weakThis.Target as SettingForm;
                if (strongThis.FormInvokeRequired())
                {
                    strongThis.BeginInvoke(new System.Action(() =>
                    {
                        SettingForm strongThis2 = weakThis.Target as SettingForm;
                        if (strongThis2.FormDisposed())
                        {
                            return;
                        }
                        strongThis2.buttonCheckUpdate.Enabled = true;
                        if (answer.error != null)
                        {
                            MessageBox.Show(answer.error.errorMsg, "Error");
                            return;
                        }
                        // A manual check, so "already the latest" is shown too.
                        Globals.ThisAddIn.GlobalData.HandleUpdateAnswer(answer.updateStatus, answer.appVersion, answer.updateInfo, true, strongThis2);
                    }));
                }
            });
            if (!sent)
            {
                buttonCheckUpdate.Enabled = true;
            }
        }
    }
}
