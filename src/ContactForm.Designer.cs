namespace QuataVik
{
    partial class ContactForm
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
            this.textBoxSearch = new QuataVik.WaterMarkTextBox();
            this.orgControl = new QuataVik.OrganizationControl();
            this.listViewMember = new QuataVik.ListViewNF();
            this.columnName = new System.Windows.Forms.ColumnHeader();
            this.columnEmail = new System.Windows.Forms.ColumnHeader();
            this.buttonMore = new System.Windows.Forms.Button();
            this.buttonAdd = new System.Windows.Forms.Button();
            this.buttonRemove = new System.Windows.Forms.Button();
            this.labelSelected = new System.Windows.Forms.Label();
            this.listViewSelected = new QuataVik.ListViewNF();
            this.columnSelectedName = new System.Windows.Forms.ColumnHeader();
            this.columnSelectedEmail = new System.Windows.Forms.ColumnHeader();
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();

            this.textBoxSearch.Location = new System.Drawing.Point(12, 12);
            this.textBoxSearch.Name = "textBoxSearch";
            this.textBoxSearch.Size = new System.Drawing.Size(460, 20);
            this.textBoxSearch.TabIndex = 0;
            this.textBoxSearch.WaterMarkText = "Contact_Search_WaterMark";
            this.textBoxSearch.TextChanged += new System.EventHandler(this.textBoxSearch_TextChanged);
            this.textBoxSearch.KeyDown += new System.Windows.Forms.KeyEventHandler(this.textBoxSearch_KeyDown);

            this.orgControl.Location = new System.Drawing.Point(12, 38);
            this.orgControl.Name = "orgControl";
            this.orgControl.Size = new System.Drawing.Size(460, 46);
            this.orgControl.TabIndex = 1;

            this.listViewMember.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnName,
            this.columnEmail});

            this.listViewMember.FullRowSelect = true;
            this.listViewMember.HideSelection = false;
            this.listViewMember.Location = new System.Drawing.Point(12, 90);
            this.listViewMember.Name = "listViewMember";
            this.listViewMember.ScrollPosition = 0;
            this.listViewMember.Size = new System.Drawing.Size(460, 372);
            this.listViewMember.TabIndex = 2;
            this.listViewMember.UseCompatibleStateImageBehavior = false;
            this.listViewMember.View = System.Windows.Forms.View.Details;
            this.listViewMember.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.listViewMember_MouseDoubleClick);

            this.columnName.Text = "Contact_ListView_Head_Name_Text";
            this.columnName.Width = 180;

            this.columnEmail.Text = "Contact_ListView_Head_Email_Text";
            this.columnEmail.Width = 255;

            this.buttonMore.Enabled = false;
            this.buttonMore.Location = new System.Drawing.Point(12, 470);
            this.buttonMore.Name = "buttonMore";
            this.buttonMore.Size = new System.Drawing.Size(100, 28);
            this.buttonMore.TabIndex = 3;
            this.buttonMore.Text = "Contact_Button_More";
            this.buttonMore.Click += new System.EventHandler(this.buttonMore_Click);

            this.buttonAdd.Location = new System.Drawing.Point(482, 220);
            this.buttonAdd.Name = "buttonAdd";
            this.buttonAdd.Size = new System.Drawing.Size(70, 28);
            this.buttonAdd.TabIndex = 4;
            this.buttonAdd.Text = "Contact_Button_Add";
            this.buttonAdd.Click += new System.EventHandler(this.buttonAdd_Click);

            this.buttonRemove.Location = new System.Drawing.Point(482, 256);
            this.buttonRemove.Name = "buttonRemove";
            this.buttonRemove.Size = new System.Drawing.Size(70, 28);
            this.buttonRemove.TabIndex = 5;
            this.buttonRemove.Text = "Contact_Button_Remove";
            this.buttonRemove.Click += new System.EventHandler(this.buttonRemove_Click);

            this.labelSelected.AutoSize = true;
            this.labelSelected.Location = new System.Drawing.Point(562, 16);
            this.labelSelected.Name = "labelSelected";
            this.labelSelected.TabIndex = 6;
            this.labelSelected.Text = "Contact_Label_Selected";

            this.listViewSelected.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnSelectedName,
            this.columnSelectedEmail});

            this.listViewSelected.FullRowSelect = true;
            this.listViewSelected.HideSelection = false;
            this.listViewSelected.Location = new System.Drawing.Point(562, 38);
            this.listViewSelected.Name = "listViewSelected";
            this.listViewSelected.ScrollPosition = 0;
            this.listViewSelected.Size = new System.Drawing.Size(206, 424);
            this.listViewSelected.TabIndex = 7;
            this.listViewSelected.UseCompatibleStateImageBehavior = false;
            this.listViewSelected.View = System.Windows.Forms.View.Details;
            this.listViewSelected.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.buttonRemove_Click);

            this.columnSelectedName.Text = "Contact_ListView_Head_Name_Text";
            this.columnSelectedName.Width = 90;

            this.columnSelectedEmail.Text = "Contact_ListView_Head_Email_Text";
            this.columnSelectedEmail.Width = 110;

            this.buttonOK.Location = new System.Drawing.Point(592, 470);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(85, 28);
            this.buttonOK.TabIndex = 8;
            this.buttonOK.Text = "Contact_Button_OK";
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);

            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(683, 470);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(85, 28);
            this.buttonCancel.TabIndex = 9;
            this.buttonCancel.Text = "Contact_Button_Cancel";

            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(780, 510);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.listViewSelected);
            this.Controls.Add(this.labelSelected);
            this.Controls.Add(this.buttonRemove);
            this.Controls.Add(this.buttonAdd);
            this.Controls.Add(this.buttonMore);
            this.Controls.Add(this.listViewMember);
            this.Controls.Add(this.orgControl);
            this.Controls.Add(this.textBoxSearch);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ContactForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Contact_Windows_Title";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private QuataVik.WaterMarkTextBox textBoxSearch;
        private QuataVik.OrganizationControl orgControl;
        private QuataVik.ListViewNF listViewMember;
        private System.Windows.Forms.ColumnHeader columnName;
        private System.Windows.Forms.ColumnHeader columnEmail;
        private System.Windows.Forms.Button buttonMore;
        private System.Windows.Forms.Button buttonAdd;
        private System.Windows.Forms.Button buttonRemove;
        private System.Windows.Forms.Label labelSelected;
        private QuataVik.ListViewNF listViewSelected;
        private System.Windows.Forms.ColumnHeader columnSelectedName;
        private System.Windows.Forms.ColumnHeader columnSelectedEmail;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.Button buttonCancel;
    }
}
