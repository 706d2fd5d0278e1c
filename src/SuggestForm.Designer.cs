namespace QuataVik
{
    partial class SuggestForm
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
            this.labelContent = new System.Windows.Forms.Label();
            this.textBoxContent = new System.Windows.Forms.TextBox();
            this.labelFile = new System.Windows.Forms.Label();
            this.textBoxFile = new System.Windows.Forms.TextBox();
            this.buttonBrowse = new System.Windows.Forms.Button();
            this.buttonSend = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();

            this.labelContent.AutoSize = true;
            this.labelContent.Location = new System.Drawing.Point(12, 12);
            this.labelContent.Name = "labelContent";
            this.labelContent.TabIndex = 0;
            this.labelContent.Text = "Suggest_Label_Content";

            this.textBoxContent.AcceptsReturn = true;
            this.textBoxContent.Location = new System.Drawing.Point(12, 30);
            this.textBoxContent.Multiline = true;
            this.textBoxContent.Name = "textBoxContent";
            this.textBoxContent.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.textBoxContent.Size = new System.Drawing.Size(416, 200);
            this.textBoxContent.TabIndex = 1;

            this.labelFile.AutoSize = true;
            this.labelFile.Location = new System.Drawing.Point(12, 242);
            this.labelFile.Name = "labelFile";
            this.labelFile.TabIndex = 2;
            this.labelFile.Text = "Suggest_Label_File";

            this.textBoxFile.Location = new System.Drawing.Point(12, 260);
            this.textBoxFile.Name = "textBoxFile";
            this.textBoxFile.Size = new System.Drawing.Size(326, 20);
            this.textBoxFile.TabIndex = 3;

            this.buttonBrowse.Location = new System.Drawing.Point(344, 258);
            this.buttonBrowse.Name = "buttonBrowse";
            this.buttonBrowse.Size = new System.Drawing.Size(84, 24);
            this.buttonBrowse.TabIndex = 4;
            this.buttonBrowse.Text = "Suggest_Button_Browse";
            this.buttonBrowse.Click += new System.EventHandler(this.buttonBrowse_Click);

            this.buttonSend.Location = new System.Drawing.Point(254, 298);
            this.buttonSend.Name = "buttonSend";
            this.buttonSend.Size = new System.Drawing.Size(84, 28);
            this.buttonSend.TabIndex = 5;
            this.buttonSend.Text = "Suggest_Button_Send";
            this.buttonSend.Click += new System.EventHandler(this.buttonSend_Click);

            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(344, 298);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(84, 28);
            this.buttonCancel.TabIndex = 6;
            this.buttonCancel.Text = "Suggest_Button_Cancel";

            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(440, 338);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonSend);
            this.Controls.Add(this.buttonBrowse);
            this.Controls.Add(this.textBoxFile);
            this.Controls.Add(this.labelFile);
            this.Controls.Add(this.textBoxContent);
            this.Controls.Add(this.labelContent);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SuggestForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Suggest_Windows_Title";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label labelContent;
        private System.Windows.Forms.TextBox textBoxContent;
        private System.Windows.Forms.Label labelFile;
        private System.Windows.Forms.TextBox textBoxFile;
        private System.Windows.Forms.Button buttonBrowse;
        private System.Windows.Forms.Button buttonSend;
        private System.Windows.Forms.Button buttonCancel;
    }
}
