using System;
using System.IO;
using System.Windows.Forms;

namespace QuataVik
{
    /// <summary>
    /// Feedback dialog: a text and an optional file go to the service. It also works while
    /// signed out, with an empty account.
    /// </summary>
    public partial class SuggestForm : Form
    {
        public SuggestForm()
        {
            InitializeComponent();
            RefreshLanguage();
        }

        private void RefreshLanguage()
        {
            this.Text = Globals.ThisAddIn.GetResourceString(this.Text);
            foreach (Control control in this.Controls)
            {
                if (control is Label || control is Button)
                {
                    control.Text = Globals.ThisAddIn.GetResourceString(control.Text);
                }
            }
        }

        private void buttonBrowse_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.Title = Globals.ThisAddIn.GetResourceString("Suggest_Label_File");
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    textBoxFile.Text = dialog.FileName;
                }
            }
        }

        private void buttonSend_Click(object sender, EventArgs e)
        {
            string content = textBoxContent.Text.Trim();
            string filePath = textBoxFile.Text.Trim();
            if (content.Length == 0)
            {
                MessageBox.Show(Globals.ThisAddIn.GetResourceString("Suggest_Message_Empty"), Globals.ThisAddIn.GetResourceString("Message_Note"));
                textBoxContent.Focus();
                return;
            }
            if (filePath.Length > 0 && !File.Exists(filePath))
            {
                MessageBox.Show(Globals.ThisAddIn.GetResourceString("Suggest_Message_FileNotFound"), Globals.ThisAddIn.GetResourceString("Message_Note"));
                return;
            }
            buttonSend.Enabled = false;
            WeakReference weakThis = new WeakReference(this);
            bool sent = Globals.ThisAddIn.SDKAdapter.UploadFeedback(Globals.ThisAddIn.GlobalData.UserName ?? "", filePath, content, (FeedbackAnswer answer) =>
            {
                SuggestForm strongThis = weakThis.Target as SuggestForm;
                if (strongThis.FormInvokeRequired())
                {
                    strongThis.BeginInvoke(new System.Action(() =>
                    {
                        SuggestForm strongThis2 = weakThis.Target as SuggestForm;
                        if (strongThis2.FormDisposed())
                        {
                            return;
                        }
                        strongThis2.buttonSend.Enabled = true;
                        if (answer.error != null)
                        {
                            MessageBox.Show(answer.error.errorMsg, "Error");
                            return;
                        }
                        MessageBox.Show(Globals.ThisAddIn.GetResourceString("Suggest_Message_Thanks"), Globals.ThisAddIn.GetResourceString("Message_Note"));
                        strongThis2.DialogResult = DialogResult.OK;
                        strongThis2.Close();
                    }));
                }
            });
            if (!sent)
            {
                buttonSend.Enabled = true;
            }
        }
    }
}
