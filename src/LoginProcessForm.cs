/*
 * Shows a progress dialog while a login runs through the add-in's SDK adapter, with an optional
 * captcha check first. The constructor saves the credentials in global data and starts a timer
 * that advances the progress bar. It then sends either a captcha verification (when a session id
 * is given) or a plain login. Each SDK callback is posted back to the form's thread with
 * BeginInvoke, where it sets Logined, SessionId and DialogResult and closes the form. A successful
 * captcha verification chains into DoLogin, so one dialog covers both steps.
 */
using System;
using System.Linq;
using System.Windows.Forms;

namespace QuataVik
{
    public partial class LoginProcessForm : Form
    {
        /// <summary>
        /// Advances the progress bar on each tick and is stopped when the form closes.
        /// </summary>
        private Timer _timerProcess;

        public string SessionId { get; set; }

        public LoginProcessForm(string userName, string password, string sessionId, string captchaCode)
        {
            InitializeComponent();

            // Must follow InitializeComponent, because it treats the designer's texts as resource
            // keys and replaces them with localized strings.
            RefreshLanguage();

            _timerProcess = new Timer();
            _timerProcess.Interval = 1;
            _timerProcess.Enabled = true;
            _timerProcess.Tick += new EventHandler(this.TimerEvent);
            _timerProcess.Start();

            Globals.ThisAddIn.GlobalData.UserName = userName;
            Globals.ThisAddIn.GlobalData.Password = password;
            SessionId = sessionId;
            // The handle must exist before the request goes out, or an answer arriving before
            // ShowDialog finds InvokeRequired false and is dropped.
            CreateHandle();
            // A non-empty session id means a captcha step is pending; verification runs first and
            // only leads to DoLogin if it succeeds.
            if (!string.IsNullOrEmpty(sessionId))
            {
                DoVerifyCaptcha(sessionId, captchaCode, userName, password);
            }
            else
            {
                DoLogin(userName, password);
            }

        }

        private void RefreshLanguage()
        {
            // Running this twice would look up the already translated text as a key.
            this.label1.Text = Globals.ThisAddIn.GetResourceString(this.label1.Text);
            this.Text = Globals.ThisAddIn.GetResourceString(this.Text);
        }
        private void TimerEvent(object sender, EventArgs e)
        {
            // Clamped so Value never passes Maximum, which a ProgressBar rejects; with Value 99,
            // Step 1 and Maximum 100 it becomes 100, and later ticks leave it at 100.
            progressBarLogin.Value = Math.Min(progressBarLogin.Value + progressBarLogin.Step, progressBarLogin.Maximum);
        }

        private void LoginProcessForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            _timerProcess.Stop();
            this.Close();
        }

        private void DoVerifyCaptcha(string sessionId, string code, string userName, string password)
        {
            // The SDK callback holds only a weak reference, so the pending request does not keep
            // the form alive.
            WeakReference weakThis = new WeakReference(this);
            Globals.ThisAddIn.SDKAdapter.VerifyCaptcha(sessionId, code, (VerifyCaptchaAnswer answer) =>
            {
                LoginProcessForm strongThis = weakThis.Target as LoginProcessForm;
                if (strongThis.FormInvokeRequired())
                {
                    // Posts the handling to the form's thread, since it changes the form and shows
                    // message boxes.
                    strongThis.BeginInvoke(new System.Action(() =>
                    {
                        LoginProcessForm strongThis2 = weakThis.Target as LoginProcessForm;
                        // The form may already be closed by the time the posted action runs.
                        if (strongThis2.FormDisposed())
                        {
                            return;
                        }
                        if (answer.error == null)
                        {
                            // The dialog stays open while this second request is pending.
                            this.DoLogin(userName, password);
                        }
                        else
                        {
                            Globals.ThisAddIn.GlobalData.Logined = false;
                            // Keeps the earlier SessionId when the server sends no next id.
                            if(!string.IsNullOrEmpty(answer.nextSessionId))
                            {
                                this.SessionId = answer.nextSessionId;
                            }
                            MessageBox.Show(answer.error.errorMsg, "Error");
                            strongThis.DialogResult = System.Windows.Forms.DialogResult.Cancel;
                            strongThis2.Close();
                        }
                    }));
                    return;
                }
            });
        }

        private void DoLogin(string userName, string password)
        {
            WeakReference weakThis = new WeakReference(this);
            Globals.ThisAddIn.SDKAdapter.Login(userName, password, (LoginAnswer answer) =>
            {
                LoginProcessForm strongThis = weakThis.Target as LoginProcessForm;
                if (strongThis.FormInvokeRequired())
                {
                    strongThis.BeginInvoke(new System.Action(() =>
                    {
                        LoginProcessForm strongThis2 = weakThis.Target as LoginProcessForm;
                        if (strongThis2.FormDisposed())
                        {
                            return;
                        }
                        if (answer.error == null)
                        {
                            // Cleared so no captcha session id is left over after a successful
                            // login.
                            this.SessionId = "";
                            Globals.ThisAddIn.GlobalData.Logined = true;
                            strongThis.DialogResult = System.Windows.Forms.DialogResult.OK;
                        }
                        else
                        {
                            Globals.ThisAddIn.GlobalData.Logined = false;
                            // Only a captcha-required error stores a new session id; other errors
                            // leave SessionId unchanged.
                            if (answer.error.errorId == ErrorType.CAPTCHA_REQUIRED)
                            {
                                this.SessionId = answer.sessionId;
                            }
                            MessageBox.Show(answer.error.errorMsg, "Error");
                            strongThis.DialogResult = System.Windows.Forms.DialogResult.Cancel;
                        }
                        // Runs on both paths, after DialogResult has been set.
                        strongThis2.Close();
                    }));
                    return;
                }
            });
        }
    }

}
