/*
 * Shows a borderless, topmost popup of contact search results beside a text edit window and
 * reports the picked contact back to its caller. A caller passes in the typed text, a screen
 * position and the edit's window handle through SearchContact. A short debounce timer then sends
 * one search request through the add-in's SDK adapter. The asynchronous answer is marshalled back
 * to the UI thread, checked against the latest request number, and loaded into the list view. A
 * keyboard hook on the UI thread lets Return, Escape and the arrow keys drive the popup while
 * focus stays in the edit, and a hide timer closes the popup once the mouse is not over it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;
using System.Drawing;
namespace QuataVik
{
    public class ContactSearchForm : Form
    {

        #region 方法

        /// <summary>
        /// Arguments are the cleaned search text, the edit window handle saved for this search, and
        /// the chosen row's shown name and email.
        /// </summary>
        public delegate void SearchCompletedDelegate(string searchContent, IntPtr editHwnd, string contactShowName, string contactEmail);
        /// <summary>
        /// Read only by RequestContactDisplayName and as a null check in RefreshContactListView;
        /// nothing here adds to it.
        /// </summary>
        private List<Contact> _contacts = new List<Contact>();

        /// <summary>
        /// Holds the rows from the last accepted search answer; RefreshContactListView builds the
        /// list view from it.
        /// </summary>
        private List<SearchContactExUnit> _searchItems = new List<SearchContactExUnit>();
        /// <summary>
        /// Debounce timer: each new search restarts it, so a request goes out only 100 ms after the
        /// last keystroke.
        /// </summary>
        private Timer _timerSearchDelay;
        /// <summary>
        /// Auto-hide timer, started when results are shown and restarted on arrow keys or while the
        /// cursor is over the popup.
        /// </summary>
        private Timer _timerHideDelay;
        private string _searchContent;
        private IntPtr _editHwnd;

        
        /// <summary>
        /// Request number of the search in flight, filled in by the SDK adapter through ref; -1
        /// after StopSearch, so older answers stop matching.
        /// </summary>
        private int _searchPacketId = -1;

        private System.ComponentModel.IContainer components;
        private ListViewNF listViewContact;

        public SearchCompletedDelegate SearchCompleted { get; set; }
        public ContactSearchForm()
        {
            InitializeComponent();

            // The hook lambda captures only a weak reference, so the hook does not keep the form
            // alive; once the form is gone the lambda returns zero without calling the next hook.
            WeakReference weakThis = new WeakReference(this);
            _keyboardDelegater = (nCode, wParam, lParam) =>
            {
                ContactSearchForm selfForm = weakThis.Target as ContactSearchForm;
                if (selfForm == null)
                {
                    return IntPtr.Zero;
                }
                return selfForm.HookCallback(nCode, wParam, lParam);
            };
            // Installed before the list is built; it is removed in both OnFormClosed and Dispose.
            _hookId = SetHook(_keyboardDelegater);
            listViewContact.View = View.Details;
            // Create columns for the items and subitems.
            listViewContact.Columns.Add(new ColumnHeader
            {
                Text = "Contact_ListView_Head_Name_Text",
                Width = 100,
            });
            listViewContact.Columns.Add(new ColumnHeader
            {
                Text = "Contact_ListView_Head_Type_Text",
                Width = 190,
            });
            listViewContact.Columns.Add(new ColumnHeader
            {
                Text = "Contact_ListView_Head_Email_Text",
                Width = 310,
            });

            // Enabled followed by Stop leaves the timer stopped; it first runs when ResetTimer
            // starts it.
            _timerSearchDelay = new Timer();
            _timerSearchDelay.Interval = 100;
            _timerSearchDelay.Tick += TimerEvent;
            _timerSearchDelay.Enabled = true;
            _timerSearchDelay.Stop();

            _timerHideDelay = new Timer();
            _timerHideDelay.Interval = HIDE_DELAY_MS;
            _timerHideDelay.Tick += TimerEvent;
            _timerHideDelay.Enabled = true;
            _timerHideDelay.Stop();

            // The title and column texts above are resource keys; RefreshLanguage swaps each for
            // its localized string.
            RefreshLanguage();
        }

        private void RefreshLanguage()
        {
            Text = Globals.ThisAddIn.GetResourceString(Text);
            foreach (ColumnHeader columnHeader in listViewContact.Columns)
            {
                columnHeader.Text = Globals.ThisAddIn.GetResourceString(columnHeader.Text);
            }
        }
        #endregion

        #region 方法

        /// <summary>
        /// Can be called from any thread; off the UI thread the work is queued with BeginInvoke,
        /// and the queued call is dropped if the form has been collected by then.
        /// </summary>
        public void SearchContact(string searchContent, Point location, IntPtr editHwnd)
        {
            if (this.InvokeRequired)
            {
                WeakReference weakThis = new WeakReference(this);
                this.BeginInvoke(new Action(delegate
                {
                    ContactSearchForm selfForm = weakThis.Target as ContactSearchForm;
                    if (selfForm == null)
                    {
                        return;
                    }
                    selfForm.DoSearch(searchContent, location, editHwnd);
                }));

            }
            else
            {
                DoSearch(searchContent, location, editHwnd);
            }
        }

        /// <summary>
        /// Any pending search is cancelled first, so an answer still in flight for the previous
        /// text is ignored. A null text becomes empty, and empty text starts no timer, so nothing
        /// is searched.
        /// </summary>
        private void DoSearch(string searchContent, Point location, IntPtr editHwnd)
        {
            Trace.WriteLine(string.Format("触发搜索 关键字:{0}", searchContent));
            StopSearch();
            _searchContent = searchContent;
            this.Location = location;
            _editHwnd = editHwnd;
            if (_searchContent == null)
            {
                _searchContent = "";
            }
            if (_searchContent.Length > 0)
            {
                ResetTimer(_timerSearchDelay);
            }
        }

        /// <summary>
        /// Stop then Start restarts the full interval, so repeated calls push the tick further out.
        /// </summary>
        private void ResetTimer(Timer timer)
        {
            if (timer != null)
            {
                timer.Stop();
                timer.Start();
            }
        }

        /// <summary>
        /// Shared Tick handler for both timers. Each timer is stopped on entry, so it acts as a
        /// one-shot.
        /// </summary>
        private void TimerEvent(object sender, EventArgs e)
        {
            Timer timer = sender as Timer;
            if (timer == null)
            {
                return;
            }
            timer.Stop();
            if (sender.Equals(_timerSearchDelay))
            {
                WeakReference weakThis = new WeakReference(this);
                // Text such as ";;" cleans to empty, so no request is sent for it.
                string searchContent = GetSearchContent();
                if (Globals.ThisAddIn.GlobalData.Logined && !string.IsNullOrEmpty(searchContent))
                {
                    // The adapter writes the new request number into _searchPacketId by ref. The
                    // callback later matches answers against that field.
                    Globals.ThisAddIn.SDKAdapter.SearchContactEx(Globals.ThisAddIn.GlobalData.UserName, searchContent, MAX_SEARCH_CONTACT_COUNT, false, delegate(SearchContactExAnswer answer)
                    {
                        ContactSearchForm selfForm = weakThis.Target as ContactSearchForm;
                        // If OutlookUtil.FormInvokeRequired reports false for the form, the answer
                        // is dropped.
                        if (!OutlookUtil.FormInvokeRequired(selfForm))
                        {
                            return;
                        }
                        //非UI线程返回，界面可能已关闭
                        selfForm.BeginInvoke(new Action(delegate
                        {
                            if (OutlookUtil.FormDisposed(weakThis.Target as ContactSearchForm))
                            {
                                return;
                            }
                            //搜索服务器可能乱序返回搜索结果，需要检查搜索请求号
                            if (answer.error == null)
                            {

                                // Search text and request number are read from the fields at the
                                // time the answer arrives, not from when it was sent.
                                Trace.WriteLine(string.Format("搜索完毕 关键字:{0} 请求号:{1} 应答号:{2}", GetSearchContent(), _searchPacketId, answer.packetId));
                                // Only the answer to the latest request is shown; answers from
                                // older or cancelled requests are discarded.
                                if (answer.packetId == _searchPacketId)
                                {
                                    _searchItems = answer.searchItems;
                                    RefreshContactListView();
                                }
                            }
                            else
                            {
                                Globals.ThisAddIn.GlobalData.HandleServerError(answer.error);
                                // A server error is passed to the shared handler and the popup is
                                // hidden.
                                selfForm.Hide();
                            }
                            
                        }));
                    }, ref _searchPacketId);
                }
            }
            else if (sender.Equals(_timerHideDelay))
            {
                Point cursorLocation = System.Windows.Forms.Cursor.Position;
                // While the cursor stays over the popup it keeps being extended by another 4
                // seconds; otherwise it hides.
                if (Bounds.Contains(cursorLocation))
                {
                    ResetTimer(_timerHideDelay);
                }
                else
                {
                    this.Hide();
                }
            }
        }

        /// <summary>
        /// Timers are stopped and the hook removed before the base close handling, so no tick or
        /// key callback reaches a closed form.
        /// </summary>
        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            StopSearch();
            _timerSearchDelay.Stop();
            _timerHideDelay.Stop();
            UninstallHook();
            base.OnFormClosed(e);
        }

        private void StopSearch()
        {
            // Resetting the request number makes any answer still in flight fail the packet-id
            // check in TimerEvent.
            _searchPacketId = -1;
            _timerSearchDelay.Stop();
            if (_searchContent != null)
            {
                _searchContent = "";
            }
        }

        /// <summary>
        /// Rebuilds the rows from _searchItems between BeginUpdate and EndUpdate, so the list
        /// redraws once.
        /// </summary>
        private void RefreshContactListView()
        {
            //刷新联系信息
            RequestContactDisplayName();
            listViewContact.BeginUpdate();
            listViewContact.Items.Clear();
            if (_contacts != null)
            {
                foreach (SearchContactExUnit contact in _searchItems)
                {
                    ListViewItem item = new ListViewItem();
                    // The cached display name for the email takes precedence; the server's
                    // displayName is used only when the cache has none.
                    string contactFriendName = Globals.ThisAddIn.GlobalData.GetDisplayNameFromEmail(contact.email);
                    //尝试从缓存取联系人扩展信息
                    if (string.IsNullOrEmpty(contactFriendName))
                    {
                        item.Text = contact.displayName;
                    }
                    else
                    {
                        item.Text = contactFriendName;
                    }
                    // The search unit is kept in Tag, and the columns hold name, type and email,
                    // which ContactListViewSelected reads by index.
                    item.Tag = contact;
                    ListViewItem.ListViewSubItem typeSubItem = new ListViewItem.ListViewSubItem();
                    switch (contact.type)
                    {
                        case SearchContactExUnitType.MAILGROUP: typeSubItem.Text = Globals.ThisAddIn.GetResourceString("Item_Name_SearchItem_Type_MailGroup"); break;
                        // Organization rows show the department, with the job title in brackets
                        // when present, e.g. "Sales" and "Manager" give "Sales【Manager】".
                        case SearchContactExUnitType.ORGANIZATION: typeSubItem.Text = string.IsNullOrEmpty(contact.jobTitle) ? contact.departmentName : string.Format("{0}【{1}】", contact.departmentName, contact.jobTitle); break;
                        case SearchContactExUnitType.PERSONAL: typeSubItem.Text = Globals.ThisAddIn.GetResourceString("Item_Name_SearchItem_Type_Personal"); break;
                        default: typeSubItem.Text = Globals.ThisAddIn.GetResourceString("Item_Name_SearchItem_Type_Outter"); break;
                    }
                    item.SubItems.Add(typeSubItem);
                    ListViewItem.ListViewSubItem emailSubItem = new ListViewItem.ListViewSubItem();
                    emailSubItem.Text = contact.email;
                    item.SubItems.Add(emailSubItem);
                    listViewContact.Items.Add(item);
                }
            }
            listViewContact.EndUpdate();
            // With results, the first row is preselected so Return can pick it at once, and the
            // popup is shown with the hide timer running. With no results, the popup's visibility
            // is left as it is.
            if (listViewContact.Items.Count > 0)
            {
                listViewContact.Items[0].Selected = true;
                ResetTimer(_timerHideDelay);
                Show();
            }
        }

        /// <summary>
        /// Collects the emails in _contacts and, if there are any, asks the server for their
        /// display names. On the UI thread it stores them in the shared cache and relabels the
        /// rows.
        /// </summary>
        private void RequestContactDisplayName()
        {
            List<string> contactEmailList = new List<string>();
            if (_contacts != null && _contacts.Count > 0)
            {
                foreach (Contact contact in _contacts)
                {
                    contactEmailList.Add(contact.email);
                }
            }
            if (contactEmailList.Count > 0)
            {
                WeakReference weakThis = new WeakReference(this);
                Globals.ThisAddIn.SDKAdapter.GetContactDisplayName(Globals.ThisAddIn.GlobalData.UserName, contactEmailList, delegate(MatchDisplayNameAnswer answer)
                {
                    ContactSearchForm selfForm = weakThis.Target as ContactSearchForm;
                    if (!OutlookUtil.FormInvokeRequired(selfForm))
                    {
                        return;
                    }
                    //非UI线程返回，界面可能已关闭
                    Globals.ThisAddIn.GlobalData.SetEmailAndDisplayName(answer.matchDisplayName);
                    selfForm.BeginInvoke(new Action(delegate
                    {
                        if (OutlookUtil.FormDisposed(weakThis.Target as ContactSearchForm))
                        {
                            return;
                        }
                        Globals.ThisAddIn.GlobalData.SetEmailAndDisplayName(answer.matchDisplayName);
                        RefreshDisplayNameFromContactListView();
                    }));
                });
            }
        }

        /// <summary>
        /// Only rows whose Tag is a Contact are touched, and only when the cache has a non-empty
        /// name for the email.
        /// </summary>
        private void RefreshDisplayNameFromContactListView()
        {
            //刷新显示名称
            listViewContact.BeginUpdate();
            foreach (ListViewItem item in listViewContact.Items)
            {
                Contact contact = item.Tag as Contact;
                if (contact != null)
                {
                    string contactFriendName = Globals.ThisAddIn.GlobalData.GetDisplayNameFromEmail(contact.email);
                    if (!string.IsNullOrEmpty(contactFriendName))
                    {
                        item.Text = contactFriendName;
                    }
                }
            }
            listViewContact.EndUpdate();
        }

        /// <summary>
        /// Reports at most the first selected row, because the loop breaks after one call, and then
        /// hides the popup. Nothing is reported when no row is selected or nobody subscribed.
        /// </summary>
        private void ContactListViewSelected()
        {
            ListView.SelectedListViewItemCollection items = listViewContact.SelectedItems;
            if (items != null)
            {
                if (SearchCompleted != null)
                {
                    foreach (ListViewItem item in items)
                    {
                        // Index 0 is the item text (shown name) and index 2 is the email column
                        // added in RefreshContactListView.
                        string contactShowName = item.SubItems[0].Text;
                        string contactEmail = item.SubItems[2].Text;
                        SearchCompleted(GetSearchContent(), _editHwnd, contactShowName, contactEmail);
                        this.Hide();
                        break;
                    }
                }
            }
        }
        #endregion




        #region Handles

        private void listViewContact_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            ContactListViewSelected();
        }

        #endregion

        private void ContactSearchForm_Deactivate(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Showing without activation leaves keyboard focus in the edit being typed in; the
        /// keyboard hook is what routes keys to the popup.
        /// </summary>
        protected override bool ShowWithoutActivation
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Adds the topmost extended style so the popup stays above the window it is attached to.
        /// </summary>
        protected override CreateParams CreateParams
        {
            get
            {
                int WS_EX_TOPMOST = 0x8;
                CreateParams cp = base.CreateParams;
                cp.ExStyle |= WS_EX_TOPMOST;
                return cp;
            }
        }

        #region 键盘钩子

        /// <summary>
        /// Thread keyboard hook type. It is installed for the current thread only, so it sees keys
        /// bound for this UI thread's message queue.
        /// </summary>
        private const int WH_KEYBOARD = 2;
        /// <summary>
        /// Bit 31 of the hook's lParam is the key transition state: clear while pressed, set while
        /// released.
        /// </summary>
        private const long KEY_TRANSITION_FLAG = 0x80000000L;
        private const int HIDE_DELAY_MS = 4000;
        private const int MAX_SEARCH_CONTACT_COUNT = 20;

        private IntPtr _hookId = IntPtr.Zero;


        /// <summary>
        /// Hooks the current thread with no module handle, as a thread-local hook allows.
        /// </summary>
        private IntPtr SetHook(WinApiProvider.LowLevelKeyboardProc proc)
        {
            return WinApiProvider.SetWindowsHookEx(WH_KEYBOARD, proc, IntPtr.Zero, WinApiProvider.GetCurrentThreadId());
        }

        private void UninstallHook()
        {
            if (_hookId != IntPtr.Zero)
            {
                WinApiProvider.UnhookWindowsHookEx(_hookId);
            }
        }

        /// <summary>
        /// Acts only when the popup is visible, nCode is 0 and the key is being released. Handled
        /// keys return zero without calling the next hook, so later hooks in the chain do not see
        /// them.
        /// </summary>
        private IntPtr HookCallback(int nCode, IntPtr wParam, IntPtr lParam)
        {
            try
            {
                // On a 32-bit process a set bit 31 makes the int negative, and its sign extension
                // to long still leaves the flag bit set after the mask.
                bool isKeyDown = Environment.Is64BitProcess
                                      ? (lParam.ToInt64() & KEY_TRANSITION_FLAG) == 0
                                      : (lParam.ToInt32() & KEY_TRANSITION_FLAG) == 0;
                if (this.Visible && (nCode == 0) && !isKeyDown)
                {
                    Keys keyData = (Keys)wParam.ToInt32();
                    if (keyData == Keys.Return)
                    {
                        // The form is activated before the selection is reported.
                        this.Activate();
                        ContactListViewSelected();
                        return IntPtr.Zero;
                    }
                    else if (keyData == Keys.Escape)
                    {
                        this.Hide();
                        return IntPtr.Zero;
                    }
                    else if (keyData == Keys.Up || keyData == Keys.Down)
                    {
                        // The selection is moved here only when neither the form nor the list has
                        // focus, since a focused list handles arrow keys itself.
                        if (!this.Focused && !listViewContact.Focused && listViewContact.Items.Count > 0)
                        {
                            ListView.SelectedIndexCollection selectedIndexs = listViewContact.SelectedIndices;
                            if (selectedIndexs.Count > 0)
                            {
                                int index = selectedIndexs[0] + (keyData == Keys.Up ? -1 : 1);
                                // The new index is clamped to the list, e.g. with 5 rows, Down on
                                // row 4 stays at 4 and Up on row 0 stays at 0.
                                index = index < 0 ? 0 : ((index < listViewContact.Items.Count) ? index : listViewContact.Items.Count - 1);
                                listViewContact.Items[index].Selected = true;
                                listViewContact.Items[index].EnsureVisible();
                            }
                            else
                            {
                                listViewContact.Items[0].Selected = true;
                            }
                        }
                        // Any arrow key, even one that moved nothing, restarts the 4-second
                        // auto-hide.
                        ResetTimer(_timerHideDelay);
                        return IntPtr.Zero;
                    }
                }

                return WinApiProvider.CallNextHookEx(_hookId, nCode, wParam, lParam);
            }
            catch (Exception ex)
            {
                // A hook failure is shown to the user and the key is still passed on, so typing in
                // the edit keeps working.
                MessageBox.Show(string.Format("keyboard hook has error. \r\n{0}", ex.Message));
                return WinApiProvider.CallNextHookEx(_hookId, nCode, wParam, lParam);
            }
        }



        #endregion

        /// <summary>
        /// 获取需要搜索的字符关键字
        /// </summary>
        /// <returns></returns>
        private string GetSearchContent()
        {
            //过滤输入的";"分号会返回“无符合搜索条件的结果”
            return _searchContent.Replace(';', ' ').Trim();
        }

        /// <summary> 
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            // Components are released only on explicit disposal, but the hook is removed on both
            // paths.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            UninstallHook();
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.listViewContact = new ListViewNF();
            this.SuspendLayout();
            // 
            // listViewContact
            //
            this.listViewContact.FullRowSelect = true;
            this.listViewContact.GridLines = true;
            this.listViewContact.HideSelection = false;
            this.listViewContact.Location = new System.Drawing.Point(-1, -1);
            this.listViewContact.MultiSelect = false;
            this.listViewContact.Name = "listViewContact";
            this.listViewContact.RightToLeftLayout = true;
            this.listViewContact.ScrollPosition = 0;
            this.listViewContact.Size = new System.Drawing.Size(600, 211);
            this.listViewContact.TabIndex = 0;
            this.listViewContact.UseCompatibleStateImageBehavior = false;
            this.listViewContact.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.listViewContact_MouseDoubleClick);
            // 
            // ContactSearchForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(600, 211);
            this.ControlBox = false;
            this.Controls.Add(this.listViewContact);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ContactSearchForm";
            this.ShowInTaskbar = false;
            this.Text = "ContactSearch_Windows_Title";
            this.Deactivate += new System.EventHandler(this.ContactSearchForm_Deactivate);
            this.ResumeLayout(false);
        }

        #endregion

        //必须用成员变量保存委托实例，防止被CLR垃圾回收,否则内存访问异常导致进程崩溃
        private WinApiProvider.LowLevelKeyboardProc _keyboardDelegater;        
    }
}
