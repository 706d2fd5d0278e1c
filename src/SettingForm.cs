using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace QuataVik
{
    /// <summary>
    /// Password sign-in panel, hosted by SettingContainerForm. It raises loginEvent only from
    /// clicks and SDK answers, never while loading, and never closes itself: the container shows
    /// the same instance again after "retry".
    /// </summary>
    public partial class SettingForm : Form
    {
        private const int LOGIN_TYPE_AUTHCODE = 1;

        // Set when the service asks for a picture code; the next login verifies the code first.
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
            this.RefreshLabelAndButtonTexts();
        }

        protected override void OnParentChanged(EventArgs e)
        {
            base.OnParentChanged(e);
            // Mono's modal loop disables every open form when a dialog starts, this embedded panel
            // too; the panel takes its input back once its container shows.
            if (ParentForm != null)
            {
                ParentForm.Shown += (sender, args) => Enabled = true;
            }
        }

        private void RaiseLoginEvent(string action)
        {
            if (loginEvent != null)
            {
                loginEvent(this, new LoginEventArgs(action, textBoxAccount.Text.Trim()));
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
            WeakReference weakThis = new WeakReference(this);
            buttonLogin.Enabled = !Globals.ThisAddIn.SDKAdapter.GetLoginType(account, answer =>
                weakThis.BeginInvokeOnForm<SettingForm>(form => form.Login(account, answer.loginType)));
        }

        private void Login(string account, int loginType)
        {
            buttonLogin.Enabled = true;
            if (loginType == LOGIN_TYPE_AUTHCODE)
            {
                // The code panel takes its account from GlobalData.
                Globals.ThisAddIn.GlobalData.UserName = account;
                RaiseLoginEvent("authcode");
                return;
            }
            DialogResult result;
            using (LoginProcessForm processForm = new LoginProcessForm(account, textBoxPassword.Text, _sessionId,
                textBoxCaptcha.Visible ? textBoxCaptcha.Text.Trim() : ""))
            {
                result = processForm.ShowDialog(this.ParentForm);
                _sessionId = processForm.SessionId ?? "";
            }
            if (result == DialogResult.OK)
            {
                // The container closes and disposes itself on "close".
                RaiseLoginEvent("close");
            }
            else if (_sessionId.Length > 0)
            {
                RequestCaptcha();
            }
        }

        private void RequestCaptcha()
        {
            WeakReference weakThis = new WeakReference(this);
            Globals.ThisAddIn.SDKAdapter.GetCaptcha(_sessionId, pictureBoxCaptcha.Width, pictureBoxCaptcha.Height, answer =>
                weakThis.BeginInvokeOnForm<SettingForm>(form =>
                {
                    if (answer.error != null)
                    {
                        MessageBox.Show(answer.error.errorMsg, "Error");
                    }
                    else if (!string.IsNullOrEmpty(answer.imgBase64))
                    {
                        form.SetCaptchaImage(answer.imgBase64);
                    }
                }));
        }

        private void SetCaptchaImage(string imgBase64)
        {
            // Tolerates a "data:image/png;base64," prefix.
            byte[] data = Convert.FromBase64String(imgBase64.Substring(imgBase64.IndexOf(',') + 1));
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
            labelCaptcha.Visible = pictureBoxCaptcha.Visible = textBoxCaptcha.Visible = true;
            textBoxCaptcha.Text = "";
            textBoxCaptcha.Focus();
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
            RaiseLoginEvent("close");
        }

        private void buttonCheckUpdate_Click(object sender, EventArgs e)
        {
            WeakReference weakThis = new WeakReference(this);
            buttonCheckUpdate.Enabled = !Globals.ThisAddIn.SDKAdapter.CheckUpdate(Globals.ThisAddIn.GlobalData.UserName ?? "", answer =>
                weakThis.BeginInvokeOnForm<SettingForm>(form =>
                {
                    form.buttonCheckUpdate.Enabled = true;
                    if (answer.error != null)
                    {
                        MessageBox.Show(answer.error.errorMsg, "Error");
                        return;
                    }
                    // A manual check, so "already the latest" is shown too.
                    Globals.ThisAddIn.GlobalData.HandleUpdateAnswer(answer.updateStatus, answer.appVersion, answer.updateInfo, true, form);
                }));
        }
    }
}
