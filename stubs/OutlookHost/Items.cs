// Part of the Outlook stand-in host (stubs/OutlookHost): it replaces Outlook itself for the add-in on
// this machine; it is not a re-creation of Outlook. This file: the items of the in-memory object model
// (mail, appointment, contact, distribution list, meeting request) and their collections.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Microsoft.Office.Interop.Outlook;
using Ol = Microsoft.Office.Interop.Outlook;

namespace OutlookHost
{
    public class OutlookItems : HostList<OutlookItem>, Ol.Items
    {
        private readonly OutlookApplication _app;
        private readonly OutlookFolder _folder;
        internal OutlookItems(OutlookApplication app, OutlookFolder folder) { _app = app; _folder = folder; }
        public event ItemsEvents_ItemAddEventHandler ItemAdd;

        /// <summary>A new unsaved item of the type (missing: the folder's kind) that Save puts here.</summary>
        public object Add(object type)
        {
            return _app.Session.NewItem(type is OlItemType || type is int ? (OlItemType)Convert.ToInt32(type) : _folder.DefaultItemType, _folder);
        }

        /// <summary>Deletes the item at a 1-based index, for good.</summary>
        public void Remove(int index)
        {
            OutlookItem item;
            lock (List)
            {
                if (index < 1 || index > List.Count) throw Safe.Error("Array index out of bounds.");
                item = List[index - 1];
                List.RemoveAt(index - 1);
            }
            item.MarkDeleted();
            _app.OnModelChanged(_folder);
        }

        internal void Insert(OutlookItem item)
        {
            lock (List) List.Add(item);
            _app.OnModelChanged(_folder);
            Safe.Fire(ItemAdd, "ItemAdd", item);
        }

        internal void Take(OutlookItem item) { lock (List) List.Remove(item); _app.OnModelChanged(_folder); }
    }

    /// <summary>What all items share: a property bag, the item events, save/delete/move, an inspector.</summary>
    public abstract class OutlookItem : ItemEvents_10_Event
    {
        protected readonly OutlookApplication App;
        private Dictionary<string, object> _props = new Dictionary<string, object>();
        private OutlookInspector _inspector;
        private ItemEvents_10_SendEventHandler _send;

        protected OutlookItem(OutlookApplication app, OutlookFolder target)
        {
            App = app;
            Target = target;
            NewParts(null);
        }

        /// <summary>The folder holding the saved item (null while new, or once gone).</summary>
        public OutlookFolder Folder { get; private set; }
        /// <summary>Where Save puts a new item.</summary>
        public OutlookFolder Target { get; internal set; }
        public bool IsDeleted { get; private set; }
        public string EntryID { get; private set; }
        public DateTime CreationTime { get { return Get("CreationTime", DateTime.Now); } }
        public DateTime LastModificationTime { get { return Get("LastModificationTime", DateTime.Now); } }
        public object Parent { get { Check(); return Folder ?? Target; } }
        public OutlookUserProperties UserProperties { get; private set; }
        public OutlookPropertyAccessor PropertyAccessor { get; private set; }
        public OutlookRecipients Recipients { get; private set; }
        public string Subject { get { return S(); } set { P(value); } }
        public string Body { get { return S(); } set { P(value); } }
        public virtual string Caption { get { return Subject; } }

        /// <summary>Host: a property changed (its name; "Deleted" when gone); raised on the caller's thread.</summary>
        public event Action<OutlookItem, string> Changed;
        public event ItemEvents_10_WriteEventHandler Write;
        public event ItemEvents_10_AfterWriteEventHandler AfterWrite;
        public event ItemEvents_10_BeforeDeleteEventHandler BeforeDelete;
        event ItemEvents_10_SendEventHandler ItemEvents_10_Event.Send { add { _send += value; } remove { _send -= value; } }

        protected void Check() { if (IsDeleted) throw Safe.Gone(); }

        protected T Get<T>(string name, T otherwise)
        {
            Check();
            object v;
            lock (_props) return _props.TryGetValue(name, out v) ? (T)v : otherwise;
        }

        protected void Set(string name, object value) { Check(); lock (_props) _props[name] = value; Touch(name); }
        /// <summary>A string property named after the caller.</summary>
        protected string S([CallerMemberName] string name = null) { return Get(name, ""); }
        protected void P(object value, [CallerMemberName] string name = null) { Set(name, value); }

        protected void Touch(string name)
        {
            var h = Changed;
            if (h != null) Safe.Run("Changed", () => h(this, name));
        }

        public OutlookInspector Inspector { get { Check(); lock (_props) return _inspector ?? (_inspector = new OutlookInspector(App, this)); } }
        public Inspector GetInspector { get { return Inspector; } }
        internal void ForgetInspector(OutlookInspector ins) { lock (_props) if (_inspector == ins) _inspector = null; }
        public void Display(object modal) { Check(); App.Display(this); }

        /// <summary>Write (may cancel), store (a new item joins its folder), AfterWrite, then ItemAdd for a new item.</summary>
        public void Save()
        {
            Check();
            if (Safe.Fire(Write, "Write", false)) return;
            bool isNew = Folder == null;
            lock (_props)
            {
                if (!_props.ContainsKey("CreationTime")) _props["CreationTime"] = DateTime.Now;
                _props["LastModificationTime"] = DateTime.Now;
            }
            if (isNew) { EntryID = Safe.NewId(); Folder = Target; }
            Safe.Fire(AfterWrite, "AfterWrite");
            if (isNew) Folder.Items.Insert(this); else App.OnModelChanged(Folder);
            Touch("Saved");
        }

        /// <summary>BeforeDelete, then the folder's BeforeItemMove (to Deleted Items; null when already there) may cancel.</summary>
        public void Delete()
        {
            Check();
            if (Safe.Fire(BeforeDelete, "BeforeDelete", this, false)) return;
            OutlookFolder from = Folder, bin = App.Session.DefaultFolder(OlDefaultFolders.olFolderDeletedItems);
            if (from != null)
            {
                if (from.RaiseBeforeItemMove(this, from == bin ? null : bin)) return;
                from.Items.Take(this);
                if (from != bin) CopyInto(bin);
            }
            MarkDeleted();
        }

        /// <summary>The result is the item in dest; a saved original is gone afterwards, a new one stays as it was.</summary>
        public object Move(MAPIFolder dest)
        {
            Check();
            OutlookFolder from = Folder;
            if (from != null)
            {
                if (from.RaiseBeforeItemMove(this, dest)) throw Safe.Error("The move was cancelled.");
                from.Items.Take(this);
            }
            OutlookItem copy = CopyInto((OutlookFolder)dest);
            if (from != null) MarkDeleted();
            return copy;
        }

        /// <summary>Raises Send; false when a handler cancelled.</summary>
        protected bool RaiseSend() { Check(); return !Safe.Fire(_send, "Send", false); }

        private OutlookItem CopyInto(OutlookFolder to)
        {
            var copy = (OutlookItem)MemberwiseClone();
            lock (_props) copy._props = new Dictionary<string, object>(_props);
            copy._props.Remove("CreationTime");
            copy.Folder = null; copy.Target = to; copy._inspector = null;
            copy.Write = null; copy.AfterWrite = null; copy.BeforeDelete = null; copy._send = null; copy.Changed = null;
            copy.NewParts(this);
            copy.Save();
            return copy;
        }

        private void NewParts(OutlookItem from)
        {
            EntryID = "";
            UserProperties = from == null ? new OutlookUserProperties(Touch) : from.UserProperties.Copy(Touch);
            PropertyAccessor = new OutlookPropertyAccessor { Changed = () => Touch("PropertyAccessor") };
            Recipients = new OutlookRecipients(() => Touch("Recipients"));
            if (from == null) return;
            lock (from.PropertyAccessor.Values) foreach (var p in from.PropertyAccessor.Values) PropertyAccessor.Values[p.Key] = p.Value;
            foreach (OutlookRecipient r in from.Recipients) Recipients.Add(r.Name).Type = r.Type;
        }

        internal void MarkDeleted()
        {
            if (IsDeleted) return;
            Folder = null;
            Touch("Deleted");
            IsDeleted = true;
        }
    }

    public class OutlookMailItem : OutlookItem, MailItem
    {
        internal OutlookMailItem(OutlookApplication app, OutlookFolder target) : base(app, target) { }

        /// <summary>Setting it sets Body to its text as well.</summary>
        public string HTMLBody
        {
            get { return Get<string>("HTMLBody", null) ?? "<html><body>" + System.Net.WebUtility.HtmlEncode(Body) + "</body></html>"; }
            set { P(value); Body = System.Net.WebUtility.HtmlDecode(Regex.Replace(value ?? "", "<[^>]*>", "")); }
        }
        public AddressEntry Sender { get { return Get<AddressEntry>("Sender", null); } set { P(value); } }
        public string SentOnBehalfOfName { get { return S(); } set { P(value); } }
        /// <summary>Host: the From line as the window shows it.</summary>
        public string SenderDisplay
        {
            get
            {
                string behalf = SentOnBehalfOfName, sender = Sender != null ? Sender.Address : App.Session.Account.SmtpAddress;
                return behalf == "" || behalf == sender ? sender : sender + " on behalf of " + behalf;
            }
        }
        public bool Sent { get { return Get("Sent", false); } }
        /// <summary>No MAPI here: there is no MAPI message behind an item.</summary>
        public object MAPIOBJECT { get { Check(); return null; } }
        PropertyAccessor _MailItem.PropertyAccessor { get { return PropertyAccessor; } }
        Ol.Recipients _MailItem.Recipients { get { return Recipients; } }

        /// <summary>Send (may cancel); the mail goes to Sent Items and its window closes.</summary>
        public void Send()
        {
            if (!RaiseSend()) return;
            if (Recipients.Count == 0) throw Safe.Error("There must be at least one name in the To, Cc, or Bcc box.");
            Recipients.ResolveAll();
            Set("Sent", true);
            OutlookInspector ins = Inspector;
            OutlookFolder sent = App.Session.DefaultFolder(OlDefaultFolders.olFolderSentMail);
            // Nothing is transmitted here: the mail is only stored in, or moved to, Sent Items,
            // unlike Outlook, which submits it for delivery through its mail transport.
            if (Folder == null) { Target = sent; Save(); } else if (Folder != sent) Move(sent);
            if (ins.IsOpen) ins.Close(OlInspectorClose.olDiscard);
        }
    }

    public class OutlookAppointmentItem : OutlookItem, AppointmentItem
    {
        internal OutlookAppointmentItem(OutlookApplication app, OutlookFolder target) : base(app, target)
        {
            Start = DateTime.Today.AddHours(DateTime.Now.Hour + 1);
            End = Start.AddMinutes(30);
            GlobalAppointmentID = "040000008200E00074C5B7101A82E008" + Guid.NewGuid().ToString("N").ToUpperInvariant();
        }

        public DateTime Start { get { return Get("Start", DateTime.Now); } set { P(value); } }
        public DateTime End { get { return Get("End", DateTime.Now); } set { P(value); } }
        public string Location { get { return S(); } set { P(value); } }
        /// <summary>
        /// Always false and olApptNotRecurring here, unlike Outlook, which reports a recurring
        /// series or its occurrences with true and the matching recurrence state.
        /// </summary>
        public bool IsRecurring { get { Check(); return false; } }
        public OlRecurrenceState RecurrenceState { get { Check(); return OlRecurrenceState.olApptNotRecurring; } }
        public OlMeetingStatus MeetingStatus { get { return Get("MeetingStatus", OlMeetingStatus.olNonMeeting); } set { P(value); } }
        /// <summary>The UID of the ICS it came from, or a new one.</summary>
        public string GlobalAppointmentID { get { return S(); } internal set { P(value); } }
        public bool ReminderSet { get { return Get("ReminderSet", true); } set { P(value); } }
        public bool ResponseRequested { get { return Get("ResponseRequested", true); } set { P(value); } }
        public OlMeetingResponse? Response { get { return Get<OlMeetingResponse?>("Response", null); } }
        /// <summary>The organizer from the ICS (null: the account).</summary>
        public OutlookAddressEntry Organizer { get { return Get<OutlookAddressEntry>("Organizer", null); } internal set { P(value); } }
        Ol.Recipients _AppointmentItem.Recipients { get { return Recipients; } }
        UserProperties _AppointmentItem.UserProperties { get { return UserProperties; } }
        public override string Caption { get { return Subject + "  (" + Start.ToString("yyyy-MM-dd HH:mm") + ")"; } }

        public AddressEntry GetOrganizer() { return Organizer ?? new OutlookAddressEntry(App.Session.Account.SmtpAddress, App.Session.Account.SmtpAddress); }
        /// <summary>
        /// A new pattern with no exceptions comes back on each call and the item stays
        /// non-recurring, unlike Outlook, where calling this on a non-recurring appointment makes
        /// it recurring and the item's own pattern is returned.
        /// </summary>
        public RecurrencePattern GetRecurrencePattern() { Check(); return new OutlookRecurrencePattern(); }

        public void SaveAs(string path, object type)
        {
            Check();
            // Any type but olICal is refused here, unlike Outlook, whose AppointmentItem.SaveAs
            // also writes other formats such as olMSG.
            if (!(type is OlSaveAsType) || (OlSaveAsType)type != OlSaveAsType.olICal) throw Safe.Error("Only olICal is supported here.");
            Ics.Save(this, path);
        }

        /// <summary>Send (may cancel): saved into its calendar as a meeting.</summary>
        public void Send()
        {
            if (!RaiseSend()) return;
            if (MeetingStatus == OlMeetingStatus.olNonMeeting) MeetingStatus = OlMeetingStatus.olMeeting;
            Recipients.ResolveAll();
            Save();
        }

        public MeetingItem Respond(OlMeetingResponse response, object noUI, object additionalTextDialog)
        {
            Set("Response", response);
            // A decline deletes the appointment at once and gives null, unlike Outlook, where
            // Respond also returns a response MeetingItem for a decline.
            if (response == OlMeetingResponse.olMeetingDeclined) { Delete(); return null; }
            return new OutlookMeetingItem(App, this) { Subject = (response == OlMeetingResponse.olMeetingAccepted ? "Accepted: " : "Tentative: ") + Subject };
        }
    }

    public class OutlookContactItem : OutlookItem, ContactItem
    {
        private static readonly DateTime None = new DateTime(4501, 1, 1);
        internal OutlookContactItem(OutlookApplication app, OutlookFolder target) : base(app, target) { }

        /// <summary>Setting it splits it into first/middle/last; setting those joins them again.</summary>
        public string FullName
        {
            get { return S(); }
            set
            {
                P(value ?? "");
                // The split is by spaces only: "Mary Ann Smith" gives First "Mary", Middle "Ann",
                // Last "Smith", and a single word gives only a first name, unlike Outlook, which
                // also recognizes titles and suffixes.
                string[] p = (value ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                Set("FirstName", p.Length > 0 ? p[0] : "");
                Set("LastName", p.Length > 1 ? p[p.Length - 1] : "");
                Set("MiddleName", p.Length > 2 ? string.Join(" ", p, 1, p.Length - 2) : "");
            }
        }
        public string FirstName { get { return S(); } set { P(value); Join(); } }
        public string MiddleName { get { return S(); } set { P(value); Join(); } }
        public string LastName { get { return S(); } set { P(value); Join(); } }
        private void Join() { Set("FullName", string.Join(" ", new[] { FirstName, MiddleName, LastName }.Where(s => !string.IsNullOrEmpty(s)))); }

        public string Email1Address { get { return S(); } set { P(value); } }
        public string Email2Address { get { return S(); } set { P(value); } }
        public string Email3Address { get { return S(); } set { P(value); } }
        public string MobileTelephoneNumber { get { return S(); } set { P(value); } }
        public string Business2TelephoneNumber { get { return S(); } set { P(value); } }
        public string Home2TelephoneNumber { get { return S(); } set { P(value); } }
        public string HomeFaxNumber { get { return S(); } set { P(value); } }
        public string AssistantTelephoneNumber { get { return S(); } set { P(value); } }
        public string CarTelephoneNumber { get { return S(); } set { P(value); } }
        public string CompanyMainTelephoneNumber { get { return S(); } set { P(value); } }
        public string RadioTelephoneNumber { get { return S(); } set { P(value); } }
        public string PagerNumber { get { return S(); } set { P(value); } }
        public string HomeTelephoneNumber { get { return S(); } set { P(value); } }
        public string BusinessTelephoneNumber { get { return S(); } set { P(value); } }
        public string BusinessFaxNumber { get { return S(); } set { P(value); } }
        public string HomeAddress { get { return S(); } set { P(value); } }
        public string BusinessAddress { get { return S(); } set { P(value); } }
        public string CompanyName { get { return S(); } set { P(value); } }
        public string Department { get { return S(); } set { P(value); } }
        public string JobTitle { get { return S(); } set { P(value); } }
        public string IMAddress { get { return S(); } set { P(value); } }
        public string PersonalHomePage { get { return S(); } set { P(value); } }
        public DateTime Birthday { get { return Get("Birthday", None); } set { P(value); } }
        public DateTime Anniversary { get { return Get("Anniversary", None); } set { P(value); } }
        UserProperties _ContactItem.UserProperties { get { return UserProperties; } }
        public override string Caption { get { return FullName + (Email1Address == "" ? "" : "  <" + Email1Address + ">"); } }
    }

    public class OutlookDistListItem : OutlookItem, DistListItem
    {
        internal OutlookDistListItem(OutlookApplication app, OutlookFolder target) : base(app, target) { }
        public string DLName { get { return S(); } set { P(value); } }
        public override string Caption { get { return DLName; } }
        void _DistListItem.Move(MAPIFolder dest) { Move(dest); }
    }

    /// <summary>A meeting request (or a response) about an appointment.</summary>
    public class OutlookMeetingItem : OutlookItem, MeetingItem
    {
        private readonly OutlookAppointmentItem _appointment;
        internal OutlookMeetingItem(OutlookApplication app, OutlookAppointmentItem appointment)
            : base(app, app.Session.DefaultFolder(OlDefaultFolders.olFolderInbox)) { _appointment = appointment; }

        /// <summary>The appointment; addToCalendar saves a new one into its calendar.</summary>
        public AppointmentItem GetAssociatedAppointment(bool addToCalendar)
        {
            Check();
            if (_appointment.IsDeleted) return null;
            if (addToCalendar && _appointment.Folder == null) _appointment.Save();
            return _appointment;
        }
    }

    public class OutlookUserProperties : HostList<OutlookUserProperty>, UserProperties
    {
        private readonly Action<string> _changed;
        internal OutlookUserProperties(Action<string> changed) { _changed = changed; }
        public UserProperty Find(string name, object custom) { lock (List) return List.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase)); }

        public UserProperty Add(string name, OlUserPropertyType type, object addToFolderFields, object displayFormat)
        {
            lock (List)
            {
                var p = (OutlookUserProperty)Find(name, null);
                if (p == null) List.Add(p = new OutlookUserProperty(name, type, _changed));
                return p;
            }
        }

        internal OutlookUserProperties Copy(Action<string> changed)
        {
            var c = new OutlookUserProperties(changed);
            lock (List) foreach (var p in List) c.List.Add(new OutlookUserProperty(p.Name, p.Type, changed) { Raw = p.Raw });
            return c;
        }
    }

    public class OutlookUserProperty : UserProperty
    {
        private readonly Action<string> _changed;
        internal object Raw;

        internal OutlookUserProperty(string name, OlUserPropertyType type, Action<string> changed)
        {
            Name = name; Type = type; _changed = changed;
            Raw = type == OlUserPropertyType.olText ? "" : type == OlUserPropertyType.olDateTime ? (object)new DateTime(4501, 1, 1)
                : type == OlUserPropertyType.olYesNo ? (object)false : 0;
        }

        public string Name { get; private set; }
        public OlUserPropertyType Type { get; private set; }

        /// <summary>The value, converted to the property's type as a VARIANT would be.</summary>
        public object Value
        {
            get { return Raw; }
            set
            {
                Raw = Type == OlUserPropertyType.olText ? Convert.ToString(value) : Type == OlUserPropertyType.olInteger ? Convert.ToInt32(value)
                    : Type == OlUserPropertyType.olDateTime ? Convert.ToDateTime(value) : Type == OlUserPropertyType.olYesNo ? Convert.ToBoolean(value) : value;
                _changed("UserProperties");
            }
        }
    }

    public class OutlookRecipients : HostList<OutlookRecipient>, Ol.Recipients
    {
        private readonly Action _changed;
        internal OutlookRecipients(Action changed) { _changed = changed; }

        public Recipient Add(string name)
        {
            var r = new OutlookRecipient(name, _changed);
            lock (List) List.Add(r);
            _changed();
            return r;
        }

        /// <summary>Removes the recipient at a 1-based index.</summary>
        public void Remove(int index)
        {
            lock (List)
            {
                if (index < 1 || index > List.Count) throw Safe.Error("Array index out of bounds.");
                List.RemoveAt(index - 1);
            }
            _changed();
        }

        public bool ResolveAll()
        {
            bool all = true;
            foreach (OutlookRecipient r in this) all &= r.Resolve();
            _changed();
            return all;
        }

        /// <summary>Host: the recipients of one Type as a "; "-separated line (To: 1, Cc: 2).</summary>
        public string Join(int type) { return string.Join("; ", this.Cast<OutlookRecipient>().Where(r => r.Type == type).Select(r => r.Display)); }

        /// <summary>Host: makes the recipients of one Type those of a "; "-separated line.</summary>
        public void SetLine(int type, string line)
        {
            var wanted = (line ?? "").Split(';').Select(s => s.Trim()).Where(s => s != "").ToList();
            lock (List)
            {
                List.RemoveAll(r => r.Type == type && !wanted.Contains(r.Display));
                foreach (string w in wanted.Where(w => !List.Any(r => r.Type == type && r.Display == w)))
                    List.Add(new OutlookRecipient(w, _changed) { Type = type });
            }
            _changed();
        }
    }

    /// <summary>"a@b" or "Name &lt;a@b&gt;"; resolved when the address has an @.</summary>
    public class OutlookRecipient : Recipient
    {
        private readonly Action _changed;
        private int _type = 1;

        internal OutlookRecipient(string name, Action changed)
        {
            _changed = changed ?? (() => { });
            Name = (name ?? "").Trim();
            Match m = Regex.Match(Name, @"^(.*?)[\s\u00A0]*<([^<>]+)>$");
            Address = m.Success ? m.Groups[2].Value.Trim() : Name;
            if (m.Success && m.Groups[1].Value.Trim('"', ' ') != "") Name = m.Groups[1].Value.Trim('"', ' ');
            AddressEntry = new OutlookAddressEntry(Name, Address);
        }

        public string Name { get; private set; }
        public string Address { get; private set; }
        public AddressEntry AddressEntry { get; set; }
        public int Type { get { return _type; } set { _type = value; _changed(); } }
        public bool Resolved { get; private set; }
        public string Display { get { return Name == Address ? Address : Name + " <" + Address + ">"; } }
        /// <summary>
        /// Resolving here only checks that the address contains an @, unlike Outlook, which looks
        /// the name up in its address books.
        /// </summary>
        public bool Resolve() { return Resolved = Address.Contains("@"); }
    }

    public class OutlookAddressEntry : AddressEntry
    {
        public OutlookAddressEntry(string name, string address) { Name = name; Address = address; }
        public string Name { get; set; }
        public string Address { get; set; }
    }

    /// <summary>Items here never recur: no exceptions.</summary>
    public class OutlookRecurrencePattern : RecurrencePattern, Exceptions
    {
        public Exceptions Exceptions { get { return this; } }
        public int Count { get { return 0; } }
        public IEnumerator GetEnumerator() { return new Ol.Exception[0].GetEnumerator(); }
    }
}
