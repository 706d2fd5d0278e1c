using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace QuataVik
{
    public partial class RibbonGlobal : Microsoft.Office.Tools.Ribbon.RibbonBase
    {
        public RibbonGlobal()
            : base(Globals.Factory.GetRibbonFactory())
        {
            InitializeComponent();
        }

        private void RibbonGlobal_Load(object sender, Microsoft.Office.Tools.Ribbon.RibbonUIEventArgs e)
        {
            RefreshLanguage();
            RefreshControl();
            Globals.ThisAddIn.GlobalData.LoginStatusChanged += this.OnLoginStatusChanged;
        }

        private void buttonContact_Click(object sender, Microsoft.Office.Tools.Ribbon.RibbonControlEventArgs e)
        {
            ContactForm contactForm = new ContactForm(OutlookUtil.GetEditingMailItem(), 
                OutlookUtil.GetEditingAppointmentItem());
            contactForm.ShowDialog();
            contactForm.Dispose();
        }
        
        

        private void buttonSyncFolders_Click(object sender, Microsoft.Office.Tools.Ribbon.RibbonControlEventArgs e)
        {
            DialogResult result = MessageBox.Show(Globals.ThisAddIn.GetResourceString("Message_Fix_Data_Run"), 
                Globals.ThisAddIn.GetResourceString("Message_Note"),
                MessageBoxButtons.YesNo);
            if (result == DialogResult.Yes)
            {
                var folderlist = OutlookUtil.AllCurrentMailFolders();
                var alterunitlist = new List<UpdateFolderUnit>();
                foreach (var folder in folderlist)
                {
                    var unit = new UpdateFolderUnit();
                    unit.name = folder.Name;
                    unit.folderpath = folder.FolderPath;
                    unit.type = OutlookUtil.GetFolderType(folder);
                    alterunitlist.Add(unit);
                }

                string jsonstring = ValtalioSDKAdapter.ObjToJson(alterunitlist);

                Globals.ThisAddIn.SDKAdapter.UpdateFolder(Globals.ThisAddIn.GlobalData.UserName, jsonstring,
                    delegate(UpdateFolderAnswer answer)
                    {
                        if (answer.error == null)
                        {
                            Globals.ThisAddIn.GlobalData.ShowNotify(Globals.ThisAddIn.GetResourceString("Message_Fix_Data_Finish"));
                        }
                        else
                        {
                            Globals.ThisAddIn.GlobalData.HandleServerError(answer.error);
                        }
                    });
            }
        }

        private void buttonSetting_Click(object sender, Microsoft.Office.Tools.Ribbon.RibbonControlEventArgs e)
        {
            SettingContainerForm form = new SettingContainerForm(Globals.ThisAddIn.GlobalData.UserName, Globals.ThisAddIn.GlobalData.Password);
            if (form.ShowDialog() == DialogResult.OK)
            {
                Globals.ThisAddIn.GlobalData.UserName = form.UserName;
                Globals.ThisAddIn.GlobalData.Password = form.Password;
                Globals.ThisAddIn.GlobalData.Logined = form.Logined;
            }
            form.Dispose();
        }

        private void buttonSuggestion_Click(object sender, Microsoft.Office.Tools.Ribbon.RibbonControlEventArgs e)
        {
            SuggestForm form = new SuggestForm();
            form.ShowDialog();
            form.Dispose();
        }


        private void buttonHelp_Click(object sender, Microsoft.Office.Tools.Ribbon.RibbonControlEventArgs e)
        {
            var url =
                "http://mailhelp.example/smartmail/detail.vm?knoId=20298293";
            OutlookUtil.OpenUrl(url);
        }

        private void OnLoginStatusChanged(object sender, EventArgs e)
        {
            RefreshControl();
        }

        private void RefreshControl()
        {
            buttonContact.Enabled = Globals.ThisAddIn.GlobalData.Logined;
            buttonSyncFolders.Enabled = Globals.ThisAddIn.GlobalData.Logined;
        }

        private void RefreshLanguage()
        {
            this.buttonContact.Label = Globals.ThisAddIn.GetResourceString(this.buttonContact.Label);
            this.buttonContact.ScreenTip = Globals.ThisAddIn.GetResourceString(this.buttonContact.ScreenTip);

            this.buttonSetting.Label = Globals.ThisAddIn.GetResourceString(this.buttonSetting.Label);
            this.buttonSetting.ScreenTip = Globals.ThisAddIn.GetResourceString(this.buttonSetting.ScreenTip);

            this.buttonSuggestion.Label = Globals.ThisAddIn.GetResourceString(this.buttonSuggestion.Label);
            this.buttonSuggestion.ScreenTip = Globals.ThisAddIn.GetResourceString(this.buttonSuggestion.ScreenTip);

            this.buttonHelp.Label = Globals.ThisAddIn.GetResourceString(this.buttonHelp.Label);
            this.buttonHelp.ScreenTip = Globals.ThisAddIn.GetResourceString(this.buttonHelp.ScreenTip);

            this.buttonSyncFolders.Label = Globals.ThisAddIn.GetResourceString(this.buttonSyncFolders.Label);
            this.buttonSyncFolders.ScreenTip = Globals.ThisAddIn.GetResourceString(this.buttonSyncFolders.ScreenTip);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            if (disposing)
            {
                Globals.ThisAddIn.GlobalData.LoginStatusChanged -= this.OnLoginStatusChanged;
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.GlobalTab = this.Factory.CreateRibbonTab();
            this.group1 = this.Factory.CreateRibbonGroup();
            this.separator1 = this.Factory.CreateRibbonSeparator();
            this.buttonContact = this.Factory.CreateRibbonButton();
            this.buttonSyncFolders = this.Factory.CreateRibbonButton();
            this.buttonSetting = this.Factory.CreateRibbonButton();
            this.buttonSuggestion = this.Factory.CreateRibbonButton();
            this.buttonHelp = this.Factory.CreateRibbonButton();
            this.GlobalTab.SuspendLayout();
            this.group1.SuspendLayout();

            this.GlobalTab.Groups.Add(this.group1);
            this.GlobalTab.Label = "Minono";
            this.GlobalTab.Name = "GlobalTab";

            this.group1.Items.Add(this.buttonContact);
            this.group1.Items.Add(this.buttonSyncFolders);
            this.group1.Items.Add(this.buttonSetting);
            this.group1.Items.Add(this.separator1);
            this.group1.Items.Add(this.buttonSuggestion);
            this.group1.Items.Add(this.buttonHelp);
            this.group1.Name = "group1";

            this.separator1.Name = "separator1";

            this.buttonContact.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.buttonContact.Image = Properties.Resources.contactlist;
            this.buttonContact.Label = "Ribbon_Action_AddressBook";
            this.buttonContact.Name = "buttonContact";
            this.buttonContact.ScreenTip = "Ribbon_Action_Tip_AddressBook";
            this.buttonContact.ShowImage = true;
            this.buttonContact.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.buttonContact_Click);

            this.buttonSyncFolders.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.buttonSyncFolders.Image = Properties.Resources.refreshfolder;
            this.buttonSyncFolders.Label = "Ribbon_Action_Refresh_Folder";
            this.buttonSyncFolders.Name = "buttonSyncFolders";
            this.buttonSyncFolders.ScreenTip = "Ribbon_Action_Tip_Refresh_Folder";
            this.buttonSyncFolders.ShowImage = true;
            this.buttonSyncFolders.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.buttonSyncFolders_Click);

            this.buttonSetting.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.buttonSetting.Image = Properties.Resources.setting;
            this.buttonSetting.Label = "Ribbon_Action_Setting";
            this.buttonSetting.Name = "buttonSetting";
            this.buttonSetting.ScreenTip = "Ribbon_Action_Tip_Setting";
            this.buttonSetting.ShowImage = true;
            this.buttonSetting.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.buttonSetting_Click);

            this.buttonSuggestion.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.buttonSuggestion.Image = Properties.Resources.suggestion;
            this.buttonSuggestion.Label = "Ribbon_Action_Suggestion";
            this.buttonSuggestion.Name = "buttonSuggestion";
            this.buttonSuggestion.ScreenTip = "Ribbon_Action_Tip_Suggestion";
            this.buttonSuggestion.ShowImage = true;
            this.buttonSuggestion.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.buttonSuggestion_Click);

            this.buttonHelp.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.buttonHelp.Image = Properties.Resources.help;
            this.buttonHelp.Label = "Ribbon_Action_Help";
            this.buttonHelp.Name = "buttonHelp";
            this.buttonHelp.ScreenTip = "Ribbon_Action_Tip_Help";
            this.buttonHelp.ShowImage = true;
            this.buttonHelp.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.buttonHelp_Click);

            this.Name = "RibbonGlobal";
            this.RibbonType = "Microsoft.Outlook.Explorer";
            this.Tabs.Add(this.GlobalTab);
            this.Load += new Microsoft.Office.Tools.Ribbon.RibbonUIEventHandler(this.RibbonGlobal_Load);

            this.GlobalTab.ResumeLayout(false);
            this.GlobalTab.PerformLayout();
            this.group1.ResumeLayout(false);
            this.group1.PerformLayout();
        }

        private System.ComponentModel.IContainer components = null;
        internal Microsoft.Office.Tools.Ribbon.RibbonTab GlobalTab;
        internal Microsoft.Office.Tools.Ribbon.RibbonGroup group1;
        internal Microsoft.Office.Tools.Ribbon.RibbonSeparator separator1;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton buttonContact;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton buttonSyncFolders;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton buttonSetting;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton buttonSuggestion;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton buttonHelp;
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "12.0.0.0")]
    internal sealed class ThisRibbonCollection : Microsoft.Office.Tools.Ribbon.RibbonCollectionBase
    {
        internal ThisRibbonCollection(Microsoft.Office.Tools.Ribbon.RibbonFactory factory)
            : base(factory)
        {
        }

        internal ThisRibbonCollection this[Microsoft.Office.Interop.Outlook.Inspector inspector]
        {
            get { return this.GetRibbonContextCollection<ThisRibbonCollection>(inspector); }
        }

        internal ThisRibbonCollection this[Microsoft.Office.Interop.Outlook.Explorer explorer]
        {
            get { return this.GetRibbonContextCollection<ThisRibbonCollection>(explorer); }
        }

        internal RibbonGlobal RibbonGlobal
        {
            get { return this.GetRibbon<RibbonGlobal>(); }
        }

        internal RibbonWriter RibbonWriter
        {
            get { return this.GetRibbon<RibbonWriter>(); }
        }
    }

    public partial class RibbonWriter : Microsoft.Office.Tools.Ribbon.RibbonBase
    {
        private List<string> _alterMailList = new List<string>();

        public RibbonWriter()
            : base(Globals.Factory.GetRibbonFactory())
        {
            InitializeComponent();
        }

        private void RibbonWriter_Load(object sender, Microsoft.Office.Tools.Ribbon.RibbonUIEventArgs e)
        {
            RefreshLanguage();
            RefreshControl();
            Globals.ThisAddIn.GlobalData.LoginStatusChanged += this.DoLoginStatusChanged;
        }

        private void buttonContact_Click(object sender, Microsoft.Office.Tools.Ribbon.RibbonControlEventArgs e)
        {
            ContactForm contactForm = new ContactForm(OutlookUtil.GetEditingMailItem(), 
                OutlookUtil.GetEditingAppointmentItem());
            contactForm.ShowDialog();
            contactForm.Dispose();
        }

        private void DoLoginStatusChanged(object sender, EventArgs e)
        {
            RefreshControl();
        }

        private void RefreshControl()
        {
            buttonContact.Enabled = Globals.ThisAddIn.GlobalData.Logined;
            alterMailListlabel.Visible = false;
            alterMailListDropDown.Visible = false;
            if (Globals.ThisAddIn.GlobalData.Logined)
            {
                var weakThis = new WeakReference(this);
                Globals.ThisAddIn.GlobalData.GetAlterMailList(delegate (AlterMailListAnswer answer)
                {
                    if (weakThis.Target is RibbonWriter)
                    {
                        if (answer.error == null)
                        {
                            _alterMailList.Clear();
                            if (answer.mailList != null)
                            {
                                foreach (var mailData in answer.mailList)
                                {
                                    _alterMailList.Add(mailData.alterMail);
                                }
                            }
                            alterMailListlabel.Visible = _alterMailList.Count != 0;
                            if (alterMailListlabel.Visible)
                            {
                                alterMailListDropDown.Visible = true;
                                alterMailListDropDown.Items.Clear();

                                var item = Globals.Factory.GetRibbonFactory().CreateRibbonDropDownItem();
                                item.Label = Globals.ThisAddIn.GlobalData.UserName;
                                item.Tag = Globals.ThisAddIn.GlobalData.UserName;
                                alterMailListDropDown.Items.Add(item);
                                foreach (var mail in _alterMailList)
                                {
                                    var itemnew = Globals.Factory.GetRibbonFactory().CreateRibbonDropDownItem();
                                    itemnew.Label = mail;
                                    itemnew.Tag = mail;
                                    alterMailListDropDown.Items.Add(itemnew);
                                }
                            }
                        }
                    }
                });
            }
        }

        private void RefreshLanguage()
        {
            this.buttonContact.Label = Globals.ThisAddIn.GetResourceString(this.buttonContact.Label);
            this.buttonContact.ScreenTip = Globals.ThisAddIn.GetResourceString(this.buttonContact.ScreenTip);

            this.alterMailListlabel.Label = Globals.ThisAddIn.GetResourceString(this.alterMailListlabel.Label);
            this.alterMailListDropDown.ScreenTip = Globals.ThisAddIn.GetResourceString(this.alterMailListDropDown.ScreenTip);
        }

        private void alterMailListDropDown_SelectionChanged(object sender, Microsoft.Office.Tools.Ribbon.RibbonControlEventArgs e)
        {
            Microsoft.Office.Tools.Ribbon.RibbonDropDown ribbonDropDown = sender as Microsoft.Office.Tools.Ribbon.RibbonDropDown;
            if (ribbonDropDown != null && ribbonDropDown.SelectedItem != null)
            {
                var alterMail = ribbonDropDown.SelectedItem.Tag as String;
                var mail = OutlookUtil.GetEditingMailItem();
                if (mail != null)
                {
                    var recipient = Globals.ThisAddIn.Application.Session.CreateRecipient(alterMail);
                    mail.Sender = recipient.AddressEntry;
                    mail.SentOnBehalfOfName = alterMail;
                    if (ribbonDropDown.SelectedItemIndex == 0)
                    {
                        mail.PropertyAccessor.DeleteProperty(OutlookUtil.PS_INTERNET_HEADERS);
                    }
                    else
                    {
                        mail.PropertyAccessor.SetProperty(OutlookUtil.PS_INTERNET_HEADERS, alterMail);
                    }
                    mail.Recipients.ResolveAll();
                    mail.Save();
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            if (disposing)
            {
                Globals.ThisAddIn.GlobalData.LoginStatusChanged -= this.DoLoginStatusChanged;
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.WriterTab = this.Factory.CreateRibbonTab();
            this.group1 = this.Factory.CreateRibbonGroup();
            this.buttonContact = this.Factory.CreateRibbonButton();
            this.alterMailListlabel = this.Factory.CreateRibbonLabel();
            this.alterMailListDropDown = this.Factory.CreateRibbonDropDown();
            this.WriterTab.SuspendLayout();
            this.group1.SuspendLayout();

            this.WriterTab.Groups.Add(this.group1);
            this.WriterTab.Label = "Minono";
            this.WriterTab.Name = "WriterTab";

            this.group1.Items.Add(this.buttonContact);
            this.group1.Items.Add(this.alterMailListlabel);
            this.group1.Items.Add(this.alterMailListDropDown);
            this.group1.Name = "group1";

            this.buttonContact.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.buttonContact.Image = Properties.Resources.contactlist;
            this.buttonContact.Label = "Ribbon_Action_AddressBook";
            this.buttonContact.Name = "buttonContact";
            this.buttonContact.ScreenTip = "Ribbon_Action_Tip_AddressBook";
            this.buttonContact.ShowImage = true;
            this.buttonContact.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.buttonContact_Click);

            this.alterMailListlabel.Label = "Ribbon_Label_SelectSender";
            this.alterMailListlabel.Name = "alterMailListlabel";

            this.alterMailListDropDown.Label = " ";
            this.alterMailListDropDown.Name = "alterMailListDropDown";
            this.alterMailListDropDown.ScreenTip = "Ribbon_Action_Tip_SelectSender";
            this.alterMailListDropDown.ShowLabel = false;
            this.alterMailListDropDown.SizeString = "xxxxxxxxxxxxxxxx";
            this.alterMailListDropDown.SelectionChanged += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.alterMailListDropDown_SelectionChanged);

            this.Name = "RibbonWriter";
            this.RibbonType = "Microsoft.Outlook.Appointment, Microsoft.Outlook.Mail.Compose";
            this.Tabs.Add(this.WriterTab);
            this.Load += new Microsoft.Office.Tools.Ribbon.RibbonUIEventHandler(this.RibbonWriter_Load);

            this.WriterTab.ResumeLayout(false);
            this.WriterTab.PerformLayout();
            this.group1.ResumeLayout(false);
            this.group1.PerformLayout();
        }

        private System.ComponentModel.IContainer components = null;
        internal Microsoft.Office.Tools.Ribbon.RibbonTab WriterTab;
        internal Microsoft.Office.Tools.Ribbon.RibbonGroup group1;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton buttonContact;
        internal Microsoft.Office.Tools.Ribbon.RibbonLabel alterMailListlabel;
        internal Microsoft.Office.Tools.Ribbon.RibbonDropDown alterMailListDropDown;
    }
}
