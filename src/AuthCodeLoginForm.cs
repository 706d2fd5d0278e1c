/*
 * Signs in with an authorization code. The account box is filled from GlobalData.UserName when the
 * panel is built and again each time it is shown. "Get code" asks the SDK for the code page and
 * opens it. Login sends the account and the code; on success it stores the account, marks the user
 * as logged in and raises "close". SDK answers are handled on the form's thread only while the
 * form is still alive, reached through a weak reference.
 */
using System;
using System.Windows.Forms;

namespace QuataVik
{
    /// <summary>
    /// Authorization-code sign-in panel, hosted by SettingContainerForm: "get code" opens the
    /// service's page with the code, Login signs in with it, Back returns to the password panel.
    /// </summary>
    public partial class AuthCodeLoginForm : Form
    {
        /// <summary>
        /// The host subscribes; each event carries an action ("close" or "retry") and the trimmed
        /// account.
        /// </summary>
        public event EventHandler<LoginEventArgs> loginEvent;

        public AuthCodeLoginForm()
        {
            InitializeComponent();
            RefreshLanguage();
            textBoxAccount.Text = Globals.ThisAddIn.GlobalData.UserName;
        }

        private void RefreshLanguage()
        {
            this.RefreshLabelAndButtonTexts();
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            // The container reuses this panel, so each showing takes the account that the password
            // panel has just put into GlobalData.
            if (this.Visible && !string.IsNullOrEmpty(Globals.ThisAddIn.GlobalData.UserName))
            {
                textBoxAccount.Text = Globals.ThisAddIn.GlobalData.UserName;
            }
        }

        private void RaiseLoginEvent(string action)
        {
            if (loginEvent != null)
            {
                loginEvent(this, new LoginEventArgs(action, textBoxAccount.Text.Trim()));
            }
        }

        private void buttonGetCode_Click(object sender, EventArgs e)
        {
            // A weak reference, so a pending SDK callback does not keep a closed panel alive.
            WeakReference weakThis = new WeakReference(this);
            Globals.ThisAddIn.SDKAdapter.GetOAuthInfo(textBoxAccount.Text.Trim(), answer =>
                weakThis.BeginInvokeOnForm<AuthCodeLoginForm>(form =>
                {
                    // The answer has no error field; an empty address is the failure.
                    if (string.IsNullOrEmpty(answer.targetUrl))
                    {
                        MessageBox.Show(Globals.ThisAddIn.GetResourceString("AuthCode_Message_NoCodePage"), "Error");
                        return;
                    }
                    try
                    {
                        OutlookUtil.OpenUrl(answer.targetUrl);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message, "Error");
                    }
                    // Focus moves to the code box so the user can type the code shown on the
                    // opened page.
                    form.textBoxCode.Focus();
                }));
        }

        private void buttonLogin_Click(object sender, EventArgs e)
        {
            string account = textBoxAccount.Text.Trim();
            string code = textBoxCode.Text.Trim();
            // No request is sent while either field is blank; the first empty field takes the
            // focus.
            if (account.Length == 0 || code.Length == 0)
            {
                (account.Length == 0 ? textBoxAccount : textBoxCode).Focus();
                return;
            }
            WeakReference weakThis = new WeakReference(this);
            // A true return means the request went out, so the button stays disabled until the
            // answer arrives; false leaves it enabled.
            buttonLogin.Enabled = !Globals.ThisAddIn.SDKAdapter.LoginByAuthCode(account, code, answer =>
                weakThis.BeginInvokeOnForm<AuthCodeLoginForm>(form =>
                {
                    // Re-enabled before the error check, so the user can try again after a
                    // failure.
                    form.buttonLogin.Enabled = true;
                    if (answer.error != null)
                    {
                        MessageBox.Show(answer.error.errorMsg, "Error");
                        return;
                    }
                    // The service's account name wins; if answer.account is empty, the typed
                    // account is stored instead.
                    Globals.ThisAddIn.GlobalData.UserName = string.IsNullOrEmpty(answer.account) ? account : answer.account;
                    Globals.ThisAddIn.GlobalData.Logined = true;
                    // The container closes and disposes itself on "close".
                    form.RaiseLoginEvent("close");
                }));
        }

        private void buttonBack_Click(object sender, EventArgs e)
        {
            // "retry" has the container show the password panel again.
            RaiseLoginEvent("retry");
        }
    }
}
