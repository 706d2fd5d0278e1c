/*
 * Collects a feedback text and an optional file path and sends both through the SDK adapter's
 * UploadFeedback. The answer comes back through a callback that is run on the form. It shows the
 * service's error, or shows thanks and closes the dialog with OK. The designer sets each text to a
 * resource key, and RefreshLanguage swaps each key for its translation.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace QuataVik
{
    /// <summary>
    /// Feedback dialog: a text and an optional file go to the service. It also opens while signed
    /// out, and then sends an empty account.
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
            // The designer put a resource key in Text. It is replaced by its translation, or kept
            // as is when there is none.
            this.Text = Globals.ThisAddIn.GetResourceString(this.Text);
            this.RefreshLabelAndButtonTexts();
        }

        private void buttonBrowse_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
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
            // An empty text takes precedence, so the empty-text note shows even when the path is
            // also bad. An empty path skips the file check, so the file is optional.
            string message = content.Length == 0 ? "Suggest_Message_Empty"
                : (filePath.Length > 0 && !File.Exists(filePath) ? "Suggest_Message_FileNotFound" : null);
            if (message != null)
            {
                MessageBox.Show(Globals.ThisAddIn.GetResourceString(message), Globals.ThisAddIn.GetResourceString("Message_Note"));
                return;
            }
            WeakReference weakThis = new WeakReference(this);
            // The button stays disabled only while UploadFeedback returns true, and the callback
            // enables it again. Holding the form through a WeakReference keeps the pending request
            // from keeping the form alive.
            buttonSend.Enabled = !Globals.ThisAddIn.SDKAdapter.UploadFeedback(Globals.ThisAddIn.GlobalData.UserName ?? "", filePath, content, answer =>
                weakThis.BeginInvokeOnForm<SuggestForm>(form =>
                {
                    form.buttonSend.Enabled = true;
                    if (answer.error != null)
                    {
                        MessageBox.Show(answer.error.errorMsg, "Error");
                        return;
                    }
                    MessageBox.Show(Globals.ThisAddIn.GetResourceString("Suggest_Message_Thanks"), Globals.ThisAddIn.GetResourceString("Message_Note"));
                    form.DialogResult = DialogResult.OK;
                    form.Close();
                }));
        }
    }
}
