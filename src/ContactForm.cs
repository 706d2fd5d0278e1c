using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace QuataVik
{
    /// <summary>
    /// The address book: browses the organization through the breadcrumb, searches contacts and
    /// puts the chosen ones into the mail's or appointment's recipients. Without either item it
    /// only browses.
    /// </summary>
    public partial class ContactForm : Form
    {
        private const int PAGE_SIZE = 20;
        private const int MAX_SEARCH_CONTACT_COUNT = 50;

        // Null when the dialog only browses.
        private Outlook.Recipients _recipients;
        // Prefilled entries with their 1-based index in _recipients: OK adds only the new entries
        // and removes the prefilled ones taken off the list.
        private Dictionary<ContactMemberItem, int> _originalRecipients = new Dictionary<ContactMemberItem, int>();
        // Null is the top level.
        private Department _currentDepartment;
        private bool _searching;
        private int _totalCount;
        // Answers to an organization request older than the latest are dropped.
        private int _organizationRequest;
        private int _searchPacketId = -1;
        private ContactSearchForm _searchForm;

        public ContactForm(Outlook.MailItem mailItem, Outlook.AppointmentItem appointmentItem)
        {
            InitializeComponent();
            RefreshLanguage();
            orgControl.DepartmentClick = OnDepartmentClick;
            // Focus starts in the list, so the search box shows its watermark.
            this.ActiveControl = listViewMember;
            _recipients = mailItem != null ? mailItem.Recipients : (appointmentItem != null ? appointmentItem.Recipients : null);
            listViewSelected.Enabled = buttonAdd.Enabled = buttonRemove.Enabled = _recipients != null;
            if (_recipients != null)
            {
                int index = 0;
                foreach (Outlook.Recipient recipient in _recipients)
                {
                    ContactMemberItem item = new ContactMemberItem(recipient.Name ?? recipient.Address ?? "", recipient.Address ?? "");
                    index++;
                    if (AddChosen(item))
                    {
                        _originalRecipients[item] = index;
                    }
                }
            }
        }

        private void RefreshLanguage()
        {
            this.Text = Globals.ThisAddIn.GetResourceString(this.Text);
            this.RefreshLabelAndButtonTexts();
            foreach (ColumnHeader columnHeader in listViewMember.Columns.Cast<ColumnHeader>().Concat(listViewSelected.Columns.Cast<ColumnHeader>()))
            {
                columnHeader.Text = Globals.ThisAddIn.GetResourceString(columnHeader.Text);
            }
            textBoxSearch.WaterMarkText = Globals.ThisAddIn.GetResourceString(textBoxSearch.WaterMarkText);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Sent once the handle exists, so that the answer can be marshalled back.
            OpenDepartment(null);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            _organizationRequest++;
            _searchPacketId = -1;
            if (_searchForm != null)
            {
                _searchForm.Close();
                _searchForm.Dispose();
                _searchForm = null;
            }
            base.OnFormClosed(e);
        }

        /// <summary>While the pop-up shows, Escape is its own (its release hides it): the address book stays.</summary>
        protected override bool ProcessDialogKey(Keys keyData)
        {
            return (keyData == Keys.Escape && SearchPopupShown()) || base.ProcessDialogKey(keyData);
        }

        private bool SearchPopupShown() { return _searchForm != null && _searchForm.Visible; }

        private void OpenDepartment(Department department)
        {
            _currentDepartment = department;
            _searching = false;
            _searchPacketId = -1;
            listViewMember.Items.Clear();
            RequestOrganizationPage();
        }

        /// <summary>
        /// Asks for the rows after those shown; offset counts departments and members together.
        /// </summary>
        private void RequestOrganizationPage()
        {
            int request = ++_organizationRequest;
            buttonMore.Enabled = false;
            WeakReference weakThis = new WeakReference(this);
            Globals.ThisAddIn.SDKAdapter.RequestOrganization(Globals.ThisAddIn.GlobalData.UserName, _currentDepartment == null ? "" : _currentDepartment.id,
                listViewMember.Items.Count, PAGE_SIZE, answer => weakThis.BeginInvokeOnForm<ContactForm>(form =>
                {
                    if (request == form._organizationRequest)
                    {
                        form.ShowOrganization(answer);
                    }
                }));
        }

        private void ShowOrganization(OrganizationAnswer answer)
        {
            if (answer.error != null)
            {
                MessageBox.Show(answer.error.errorMsg, "Error");
                return;
            }
            Organization organization = answer.organization ?? new Organization();
            int first = listViewMember.Items.Count;
            if (first == 0)
            {
                RefreshBreadcrumb(organization.parents);
            }
            listViewMember.BeginUpdate();
            foreach (Department department in organization.departments ?? new List<Department>())
            {
                AddRow(listViewMember, new ContactMemberItem(department), null);
            }
            foreach (Member member in organization.members ?? new List<Member>())
            {
                // A null address would break the display-name lookup.
                member.email = member.email ?? "";
                AddRow(listViewMember, new ContactMemberItem(member), null);
            }
            listViewMember.EndUpdate();
            _totalCount = organization.total;
            buttonMore.Enabled = listViewMember.Items.Count < _totalCount && listViewMember.Items.Count > first;
            listViewMember.ScrollPosition = first;
        }

        /// <summary>
        /// The breadcrumb: the top level, the ancestors of the queried department (root first),
        /// then the department itself.
        /// </summary>
        private void RefreshBreadcrumb(List<Department> parents)
        {
            List<Department> path = new List<Department>();
            path.Add(new Department { id = "", name = Globals.ThisAddIn.GetResourceString("Contact_Organization_Root") });
            path.AddRange((parents ?? path).Where(d => d != null && !string.IsNullOrEmpty(d.id)).ToList());
            if (_currentDepartment != null && !path.Exists(d => d.id == _currentDepartment.id))
            {
                path.Add(_currentDepartment);
            }
            orgControl.Departments = path;
        }

        private void OnDepartmentClick(object sender, EventArgs e)
        {
            Department department = ((Control)sender).Tag as Department;
            OpenDepartment(department == null || string.IsNullOrEmpty(department.id) ? null : department);
        }

        private void buttonMore_Click(object sender, EventArgs e)
        {
            RequestOrganizationPage();
        }

        private void textBoxSearch_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Enter)
            {
                return;
            }
            e.SuppressKeyPress = true;
            if (SearchPopupShown())
            {
                // Left to the pop-up: its release adds the selected match.
                return;
            }
            HideSearchPopup();
            string searchTerm = textBoxSearch.Text == textBoxSearch.WaterMarkText ? "" : textBoxSearch.Text.Trim();
            if (searchTerm.Length == 0)
            {
                // An empty search goes back to the department being browsed.
                OpenDepartment(_currentDepartment);
                return;
            }
            _searching = true;
            _organizationRequest++;
            buttonMore.Enabled = false;
            listViewMember.Items.Clear();
            WeakReference weakThis = new WeakReference(this);
            Globals.ThisAddIn.SDKAdapter.SearchContact(Globals.ThisAddIn.GlobalData.UserName, searchTerm, BLContactSearchScope.BLContactSearchScopeAll,
                null, null, 0, MAX_SEARCH_CONTACT_COUNT, true, answer => weakThis.BeginInvokeOnForm<ContactForm>(form =>
                {
                    // Answers can come late or twice; only those of the latest request are shown.
                    if (form._searching && answer.packetId == form._searchPacketId)
                    {
                        form.ShowSearchResult(answer);
                    }
                }), ref _searchPacketId);
        }

        private void ShowSearchResult(SearchContactAnswer answer)
        {
            if (answer.error != null)
            {
                MessageBox.Show(answer.error.errorMsg, "Error");
                return;
            }
            listViewMember.BeginUpdate();
            listViewMember.Items.Clear();
            foreach (Contact contact in answer.contacts ?? new List<Contact>())
            {
                contact.email = contact.email ?? "";
                AddRow(listViewMember, new ContactMemberItem(contact), null);
            }
            listViewMember.EndUpdate();
        }

        /// <summary>
        /// While the user types, the pop-up offers matches below the box; a picked one is chosen.
        /// </summary>
        private void textBoxSearch_TextChanged(object sender, EventArgs e)
        {
            string text = textBoxSearch.Text;
            // Setting the watermark raises TextChanged too, and browsing alone has nothing to pick for.
            if (_recipients == null || !textBoxSearch.Focused || text == textBoxSearch.WaterMarkText
                || (_searchForm == null && text.Trim().Length == 0))
            {
                return;
            }
            if (_searchForm == null)
            {
                _searchForm = new ContactSearchForm();
                // The pop-up marshals its search answers to its own handle; without one they are dropped.
                IntPtr popupHandle = _searchForm.Handle;
                _searchForm.SearchCompleted = (searchContent, editHwnd, showName, email) => AddChosen(new ContactMemberItem(showName ?? "", email ?? ""));
                // The search box keeps the keys while the pop-up shows and once it hides (Mono moves the focus
                // into a form shown without activation); the pop-up takes its keys through its hook.
                _searchForm.VisibleChanged += (popup, args) => BeginInvoke(new Action(() => textBoxSearch.Focus()));
            }
            _searchForm.SearchContact(text, textBoxSearch.PointToScreen(new Point(0, textBoxSearch.Height)), textBoxSearch.Handle);
            if (text.Trim().Length == 0)
            {
                _searchForm.Hide();
            }
        }

        private void HideSearchPopup()
        {
            if (_searchForm != null)
            {
                // An empty search cancels a pending one.
                _searchForm.SearchContact("", _searchForm.Location, IntPtr.Zero);
                _searchForm.Hide();
            }
        }

        private static void AddRow(ListView listView, ContactMemberItem item, string email)
        {
            ListViewItem row = new ListViewItem(item.ShowName);
            row.SubItems.Add(email ?? item.Email);
            row.Tag = item;
            listView.Items.Add(row);
        }

        /// <summary>
        /// Adds a contact with an address, or a department with a mail group, unless the list
        /// already holds an equal entry.
        /// </summary>
        private bool AddChosen(ContactMemberItem item)
        {
            if (_recipients == null || item == null || !(item.CanBeAddContactToRecipient() || item.CanBeAddMailGroupToRecipient())
                || listViewSelected.Items.Cast<ListViewItem>().Any(row => item.Compare(row.Tag as ContactMemberItem)))
            {
                return false;
            }
            AddRow(listViewSelected, item, item.CanBeAddMailGroupToRecipient() ? item.EmailGroup : item.Email);
            return true;
        }

        private void listViewMember_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            ListViewItem row = listViewMember.GetItemAt(e.X, e.Y);
            ContactMemberItem item = row == null ? null : row.Tag as ContactMemberItem;
            if (item != null && item.Type == ContactMemberItemType.Item_Department)
            {
                OpenDepartment(new Department { id = item.Id, name = item.ShowName });
            }
            else
            {
                AddChosen(item);
            }
        }

        private void buttonAdd_Click(object sender, EventArgs e)
        {
            foreach (ListViewItem row in listViewMember.SelectedItems)
            {
                AddChosen(row.Tag as ContactMemberItem);
            }
        }

        private void buttonRemove_Click(object sender, EventArgs e)
        {
            foreach (ListViewItem row in listViewSelected.SelectedItems.Cast<ListViewItem>().ToList())
            {
                listViewSelected.Items.Remove(row);
            }
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            if (_recipients != null)
            {
                try
                {
                    List<ContactMemberItem> chosen = listViewSelected.Items.Cast<ListViewItem>().Select(row => row.Tag as ContactMemberItem).ToList();
                    // Removed from the back, so the indexes still to come stay valid.
                    foreach (int index in _originalRecipients.Where(p => !chosen.Contains(p.Key)).Select(p => p.Value).OrderByDescending(i => i))
                    {
                        _recipients.Remove(index);
                    }
                    foreach (ContactMemberItem item in chosen.Where(i => !_originalRecipients.ContainsKey(i)))
                    {
                        _recipients.Add(item.CanBeAddMailGroupToRecipient() ? item.EmailGroup : item.Email);
                    }
                    _recipients.ResolveAll();
                }
                catch (System.Exception ex)
                {
                    MessageBox.Show(ex.Message, "Error");
                    return;
                }
            }
            this.DialogResult = DialogResult.OK;
            this.Close();
        }
    }
}
