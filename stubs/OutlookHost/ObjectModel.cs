// Part of the Outlook stand-in host (stubs/OutlookHost): it replaces Outlook itself for the add-in on
// this machine; it is not a re-creation of Outlook. This file: application, session, account, store,
// folders, explorers and inspectors of the in-memory object model (items: Items.cs, ICS: Ics.cs).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using Ol = Microsoft.Office.Interop.Outlook;

namespace OutlookHost
{
    public static class Safe
    {
        /// <summary>Runs an add-in callback; an exception goes to stderr (Outlook swallows them too).</summary>
        public static void Run(string what, Action action)
        {
            try { action(); }
            catch (System.Exception ex) { Log(what, ex); }
        }

        public static void Log(string what, System.Exception ex) { Console.Error.WriteLine("[OutlookHost] {0} failed: {1}", what, ex); }

        /// <summary>Raises an event, each handler on its own; true when a handler set the trailing ref Cancel.</summary>
        public static bool Fire(Delegate d, string what, params object[] args)
        {
            if (d != null)
                foreach (Delegate h in d.GetInvocationList())
                    try { h.DynamicInvoke(args); }
                    catch (TargetInvocationException e) { Log(what, e.InnerException); }
                    catch (System.Exception e) { Log(what, e); }
            return args.Length > 0 && args[args.Length - 1] is bool && (bool)args[args.Length - 1];
        }

        internal static string NewId() { return "00000000" + Guid.NewGuid().ToString("N").ToUpperInvariant(); }
        internal static COMException Error(string text) { return new COMException(text, unchecked((int)0x8004010F)); }
        internal static COMException Gone() { return Error("The item has been moved or deleted."); }
    }

    /// <summary>The collections: a locked list, enumerated as a snapshot.</summary>
    public class HostList<T> : IEnumerable
    {
        internal readonly List<T> List = new List<T>();
        public int Count { get { lock (List) return List.Count; } }
        public IEnumerator GetEnumerator() { return Snapshot().GetEnumerator(); }
        public T[] Snapshot() { lock (List) return List.ToArray(); }
    }

    public class OutlookApplication : Ol.Application
    {
        private readonly List<OutlookInspector> _activeOrder = new List<OutlookInspector>();

        public OutlookApplication(string account, int lcid)
        {
            LanguageSettings = new OutlookLanguageSettings(lcid);
            Explorers = new OutlookExplorers();
            Inspectors = new OutlookInspectors();
            Session = new OutlookNameSpace(this, account);
        }

        public OutlookNameSpace Session { get; private set; }
        public OutlookExplorers Explorers { get; private set; }
        public OutlookInspectors Inspectors { get; private set; }
        public LanguageSettings LanguageSettings { get; private set; }
        /// <summary>
        /// A fixed value in this stub, unlike Outlook, whose Version reports the build that is
        /// installed.
        /// </summary>
        public string Version { get { return "16.0.0.0"; } }
        NameSpace _Application.Session { get { return Session; } }
        Ol.Explorers _Application.Explorers { get { return Explorers; } }
        Ol.Inspectors _Application.Inspectors { get { return Inspectors; } }

        /// <summary>Host: folders or items changed (any thread); the main window refreshes on it.</summary>
        public event Action<object> ModelChanged;
        internal void OnModelChanged(object source) { var h = ModelChanged; if (h != null) h(source); }
        /// <summary>Host: shows an inspector's window (set by the main window; null: no windows).</summary>
        public Action<OutlookInspector> ShowInspectorWindow { get; set; }

        /// <summary>
        /// This stub returns the first explorer still in Explorers, whether or not its window has
        /// focus; Outlook returns the topmost explorer.
        /// </summary>
        public Explorer ActiveExplorer() { return Explorers.Snapshot().FirstOrDefault(); }
        /// <summary>The most recently activated inspector still open, or null.</summary>
        public Inspector ActiveInspector() { lock (_activeOrder) return _activeOrder.LastOrDefault(i => i.IsOpen); }
        public NameSpace GetNamespace(string type) { if (type != "MAPI") throw Safe.Error("Only MAPI."); return Session; }
        public object CreateItem(OlItemType type) { return Session.NewItem(type, null); }

        /// <summary>Host: opens an explorer (the main window's), raising NewExplorer.</summary>
        public OutlookExplorer OpenExplorer()
        {
            var e = new OutlookExplorer(this);
            lock (Explorers.List) Explorers.List.Add(e);
            Safe.Fire(Explorers.NewExplorerHandlers, "NewExplorer", e);
            return e;
        }

        /// <summary>Host: shows an item: registers its inspector, raises NewInspector, then shows the window.</summary>
        public OutlookInspector Display(OutlookItem item)
        {
            var ins = item.Inspector;
            if (ins.IsOpen) { ins.Activate(); return ins; }
            lock (Inspectors.List) Inspectors.List.Add(ins);
            Safe.Fire(Inspectors.NewInspectorHandlers, "NewInspector", ins);
            MarkActive(ins);
            if (ShowInspectorWindow != null) ShowInspectorWindow(ins);
            return ins;
        }

        internal void MarkActive(OutlookInspector ins) { lock (_activeOrder) { _activeOrder.Remove(ins); _activeOrder.Add(ins); } }
        internal void Closed(OutlookInspector ins) { lock (_activeOrder) _activeOrder.Remove(ins); lock (Inspectors.List) Inspectors.List.Remove(ins); }
    }

    public class OutlookLanguageSettings : LanguageSettings
    {
        private readonly int _lcid;
        public OutlookLanguageSettings(int lcid) { _lcid = lcid; }
        /// <summary>
        /// The id argument is ignored, so every language setting gives the same lcid passed to the
        /// constructor. Office returns a separate value for each setting, such as the install, user
        /// interface and help languages.
        /// </summary>
        [IndexerName("LanguageID")]
        public int this[MsoAppLanguageID id] { get { return _lcid; } }
    }

    public class OutlookNameSpace : NameSpace
    {
        private readonly OutlookApplication _app;
        private readonly Dictionary<OlDefaultFolders, OutlookFolder> _defaults = new Dictionary<OlDefaultFolders, OutlookFolder>();

        internal OutlookNameSpace(OutlookApplication app, string account)
        {
            _app = app;
            Folders = new OutlookFolders(app, null);
            OutlookFolder root = Folders.Create(account, OlItemType.olMailItem);
            root.Store = new OutlookStore(root);
            Account = new OutlookAccount(account, root.Store);
            string[] names = { "Deleted Items", "Inbox", "Outbox", "Sent Items", "Drafts", "Junk E-mail", "Calendar", "Contacts" };
            OlDefaultFolders[] kinds = { OlDefaultFolders.olFolderDeletedItems, OlDefaultFolders.olFolderInbox, OlDefaultFolders.olFolderOutbox,
                OlDefaultFolders.olFolderSentMail, OlDefaultFolders.olFolderDrafts, OlDefaultFolders.olFolderJunk, OlDefaultFolders.olFolderCalendar, OlDefaultFolders.olFolderContacts };
            for (int i = 0; i < names.Length; i++) _defaults[kinds[i]] = root.Folders.Create(names[i], OutlookFolders.ItemTypeOf(kinds[i], OlItemType.olMailItem));
        }

        public OutlookAccount Account { get; private set; }
        public OutlookFolders Folders { get; private set; }
        public Accounts Accounts { get { var a = new OutlookAccounts(); a.List.Add(Account); return a; } }
        Ol.Folders _NameSpace.Folders { get { return Folders; } }

        public OutlookFolder DefaultFolder(OlDefaultFolders type)
        {
            OutlookFolder f;
            // Only the eight kinds created in the constructor exist, so tasks, notes, journal and
            // any other kind throw here. Outlook's default store provides those folders.
            if (!_defaults.TryGetValue(type, out f)) throw Safe.Error("The attempted operation failed. An object could not be found.");
            return f;
        }

        public MAPIFolder GetDefaultFolder(OlDefaultFolders type) { return DefaultFolder(type); }
        /// <summary>
        /// This stub compares only the two strings, ignoring case, and gives false when the first
        /// is null or empty. Outlook can also match two different entry IDs that refer to one
        /// object.
        /// </summary>
        public bool CompareEntryIDs(string a, string b) { return !string.IsNullOrEmpty(a) && string.Equals(a, b, StringComparison.OrdinalIgnoreCase); }
        /// <summary>A plain ICS file as a new unsaved appointment (METHOD:REQUEST: a meeting request holding it).</summary>
        public object OpenSharedItem(string path) { return Ics.Open(_app, path); }
        public Recipient CreateRecipient(string name) { return new OutlookRecipient(name, null); }

        /// <summary>A new unsaved item that Save puts into folder (null: the default folder of its kind).</summary>
        internal OutlookItem NewItem(OlItemType type, OutlookFolder folder)
        {
            switch (type)
            {
                case OlItemType.olMailItem: return new OutlookMailItem(_app, folder ?? DefaultFolder(OlDefaultFolders.olFolderDrafts));
                case OlItemType.olAppointmentItem: return new OutlookAppointmentItem(_app, folder ?? DefaultFolder(OlDefaultFolders.olFolderCalendar));
                case OlItemType.olContactItem: return new OutlookContactItem(_app, folder ?? DefaultFolder(OlDefaultFolders.olFolderContacts));
                case OlItemType.olDistributionListItem: return new OutlookDistListItem(_app, folder ?? DefaultFolder(OlDefaultFolders.olFolderContacts));
                // Task, note, journal and other item kinds throw here, so CreateItem fails for
                // them. Outlook's CreateItem creates those items.
                default: throw Safe.Error("Items of type " + type + " are not supported here.");
            }
        }
    }

    public class OutlookAccounts : HostList<OutlookAccount>, Accounts { }

    /// <summary>The one account: SMTP/POP, not Exchange.</summary>
    public class OutlookAccount : Account
    {
        internal OutlookAccount(string smtp, OutlookStore store) { SmtpAddress = smtp; Store = store; }
        public string SmtpAddress { get; private set; }
        public OlAccountType AccountType { get { return OlAccountType.olPop3; } }
        public Recipient CurrentUser { get { var r = new OutlookRecipient(SmtpAddress, null); r.Resolve(); return r; } }
        public OutlookStore Store { get; private set; }
        public Store DeliveryStore { get { return Store; } }
    }

    public class OutlookStore : Store
    {
        private readonly OutlookFolder _root;
        internal OutlookStore(OutlookFolder root) { _root = root; StoreID = Safe.NewId(); }
        public string StoreID { get; private set; }
        public MAPIFolder GetRootFolder() { return _root; }
    }

    public class OutlookPropertyAccessor : PropertyAccessor
    {
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();
        internal Action Changed = () => { };

        public object GetProperty(string name)
        {
            object v;
            lock (Values) if (Values.TryGetValue(name, out v)) return v;
            // Only names set through SetProperty, or set when a folder is created, are known here;
            // any other name throws. Outlook reads any MAPI property the store holds for the
            // object.
            throw Safe.Error("The property \"" + name + "\" is unknown or cannot be found.");
        }

        public void SetProperty(string name, object value) { lock (Values) Values[name] = value; Changed(); }

        public void DeleteProperty(string name)
        {
            lock (Values) if (!Values.Remove(name)) throw Safe.Error("The property \"" + name + "\" cannot be deleted.");
            Changed();
        }
    }

    public class OutlookFolders : HostList<OutlookFolder>, Folders
    {
        private readonly OutlookApplication _app;
        private readonly OutlookFolder _parent;
        internal OutlookFolders(OutlookApplication app, OutlookFolder parent) { _app = app; _parent = parent; }
        public event FoldersEvents_FolderAddEventHandler FolderAdd;

        /// <summary>Type: an OlDefaultFolders value choosing the kind of items, or missing (the parent's kind).</summary>
        public MAPIFolder Add(string name, object type)
        {
            OlItemType kind = _parent == null ? OlItemType.olMailItem : _parent.DefaultItemType;
            if (type is OlDefaultFolders || type is int) kind = ItemTypeOf((OlDefaultFolders)Convert.ToInt32(type), kind);
            OutlookFolder f = Create(name, kind);
            Safe.Fire(FolderAdd, "FolderAdd", f);
            return f;
        }

        internal OutlookFolder Create(string name, OlItemType kind)
        {
            if (string.IsNullOrEmpty(name)) throw Safe.Error("Cannot create the folder without a name.");
            var folder = new OutlookFolder(_app, _parent, name, kind);
            lock (List)
            {
                if (List.Any(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase))) throw Safe.Error("Cannot create the folder: the name is taken.");
                List.Add(folder);
            }
            _app.OnModelChanged(folder);
            return folder;
        }

        internal void Remove(OutlookFolder f) { lock (List) List.Remove(f); _app.OnModelChanged(f); }

        internal static OlItemType ItemTypeOf(OlDefaultFolders kind, OlItemType otherwise)
        {
            switch (kind)
            {
                case OlDefaultFolders.olFolderCalendar: return OlItemType.olAppointmentItem;
                case OlDefaultFolders.olFolderContacts: case OlDefaultFolders.olFolderSuggestedContacts: return OlItemType.olContactItem;
                case OlDefaultFolders.olFolderTasks: case OlDefaultFolders.olFolderToDo: return OlItemType.olTaskItem;
                case OlDefaultFolders.olFolderNotes: return OlItemType.olNoteItem;
                case OlDefaultFolders.olFolderJournal: return OlItemType.olJournalItem;
                case OlDefaultFolders.olFolderInbox: case OlDefaultFolders.olFolderOutbox: case OlDefaultFolders.olFolderSentMail:
                case OlDefaultFolders.olFolderDeletedItems: case OlDefaultFolders.olFolderDrafts: case OlDefaultFolders.olFolderJunk: return OlItemType.olMailItem;
                default: return otherwise;
            }
        }
    }

    public class OutlookFolder : Ol.Folder
    {
        private readonly OutlookApplication _app;
        private readonly string _entryId = Safe.NewId();
        private readonly OutlookFolders _folders;
        private readonly OutlookItems _items;
        private readonly OutlookPropertyAccessor _props = new OutlookPropertyAccessor();
        private string _name;
        private OutlookStore _store;

        internal OutlookFolder(OutlookApplication app, OutlookFolder parent, string name, OlItemType kind)
        {
            _app = app;
            Parent = parent;
            _name = name;
            DefaultItemType = kind;
            _folders = new OutlookFolders(app, this);
            _items = new OutlookItems(app, this);
            _props.Values["http://schemas.microsoft.com/mapi/proptag/0x10F4000B"] = false; // PR_ATTR_HIDDEN
        }

        private void Check() { if (Deleted) throw Safe.Gone(); }

        public bool Deleted { get; private set; }
        public OutlookFolder Parent { get; private set; }
        public string Name { get { Check(); return _name; } set { Check(); _name = value; _app.OnModelChanged(this); } }
        public string EntryID { get { Check(); return _entryId; } }
        public string FolderPath { get { Check(); return (Parent == null ? "\\" : Parent.FolderPath) + "\\" + _name; } }
        public OlItemType DefaultItemType { get; private set; }
        public OutlookItems Items { get { Check(); return _items; } }
        public OutlookFolders Folders { get { Check(); return _folders; } }
        public OutlookStore Store { get { Check(); return _store ?? Parent.Store; } internal set { _store = value; } }
        public PropertyAccessor PropertyAccessor { get { Check(); return _props; } }
        Ol.Items MAPIFolder.Items { get { return Items; } }
        Ol.Folders MAPIFolder.Folders { get { return Folders; } }
        Store MAPIFolder.Store { get { return Store; } }
        public event MAPIFolderEvents_12_BeforeItemMoveEventHandler BeforeItemMove;

        /// <summary>Deletes the folder with its items and subfolders, for good.</summary>
        public void Delete()
        {
            Check();
            if (Parent == null) throw Safe.Error("Cannot delete this folder.");
            Parent._folders.Remove(this);
            MarkDeleted();
        }

        private void MarkDeleted()
        {
            Deleted = true;
            foreach (OutlookItem i in _items.Snapshot()) i.MarkDeleted();
            foreach (OutlookFolder f in _folders.Snapshot()) f.MarkDeleted();
        }

        /// <summary>Raises BeforeItemMove; true when a handler cancelled.</summary>
        internal bool RaiseBeforeItemMove(OutlookItem item, MAPIFolder moveTo) { return Safe.Fire(BeforeItemMove, "BeforeItemMove", item, moveTo, false); }
        public override string ToString() { return _name; }
    }

    public class OutlookExplorer : Explorer
    {
        private readonly OutlookApplication _app;
        private ExplorerEvents_10_ActivateEventHandler _activate;
        private ExplorerEvents_10_CloseEventHandler _close;
        internal OutlookExplorer(OutlookApplication app) { _app = app; }

        /// <summary>Host: the folder the main window shows.</summary>
        public OutlookFolder CurrentFolder { get; private set; }
        /// <summary>
        /// This stub always returns null because it has no reading pane. Outlook returns the inline
        /// reply or forward being composed in the explorer, when one is open.
        /// </summary>
        public object ActiveInlineResponse { get { return null; } }
        /// <summary>Host: the window comes to the front / closes on these.</summary>
        public event Action ActivateRequested, CloseRequested;
        public void Activate() { if (ActivateRequested != null) ActivateRequested(); else RaiseActivate(); }
        public void Close() { if (CloseRequested != null) CloseRequested(); else RaiseClose(); }

        public event ExplorerEvents_10_FolderSwitchEventHandler FolderSwitch;
        public event ExplorerEvents_10_BeforeFolderSwitchEventHandler BeforeFolderSwitch;
        public event ExplorerEvents_10_DeactivateEventHandler Deactivate;
        public event ExplorerEvents_10_SelectionChangeEventHandler SelectionChange;
#pragma warning disable 67 // window actions this host has no counterpart for
        /// <summary>
        /// This host never raises the events from here through BeforeItemPaste. Outlook raises them
        /// on view switches, on minimizing, maximizing, moving and sizing the window, and on copy,
        /// cut and paste.
        /// </summary>
        public event ExplorerEvents_10_ViewSwitchEventHandler ViewSwitch;
        public event ExplorerEvents_10_BeforeViewSwitchEventHandler BeforeViewSwitch;
        public event ExplorerEvents_10_BeforeMaximizeEventHandler BeforeMaximize;
        public event ExplorerEvents_10_BeforeMinimizeEventHandler BeforeMinimize;
        public event ExplorerEvents_10_BeforeMoveEventHandler BeforeMove;
        public event ExplorerEvents_10_BeforeSizeEventHandler BeforeSize;
        public event ExplorerEvents_10_BeforeItemCopyEventHandler BeforeItemCopy;
        public event ExplorerEvents_10_BeforeItemCutEventHandler BeforeItemCut;
        public event ExplorerEvents_10_BeforeItemPasteEventHandler BeforeItemPaste;
#pragma warning restore 67
        event ExplorerEvents_10_ActivateEventHandler ExplorerEvents_10_Event.Activate { add { _activate += value; } remove { _activate -= value; } }
        event ExplorerEvents_10_CloseEventHandler ExplorerEvents_10_Event.Close { add { _close += value; } remove { _close -= value; } }

        /// <summary>Host: switches to a folder unless BeforeFolderSwitch cancels (then false).</summary>
        public bool SwitchFolder(OutlookFolder folder)
        {
            if (Safe.Fire(BeforeFolderSwitch, "BeforeFolderSwitch", folder, false)) return false;
            CurrentFolder = folder;
            Safe.Fire(FolderSwitch, "FolderSwitch");
            return true;
        }

        public void RaiseSelectionChange() { Safe.Fire(SelectionChange, "SelectionChange"); }
        public void RaiseActivate() { Safe.Fire(_activate, "Explorer.Activate"); }
        public void RaiseDeactivate() { Safe.Fire(Deactivate, "Explorer.Deactivate"); }

        /// <summary>Host: the window closed: raises Close and leaves Explorers.</summary>
        public void RaiseClose()
        {
            if (!_app.Explorers.Snapshot().Contains(this)) return;
            Safe.Fire(_close, "Explorer.Close");
            lock (_app.Explorers.List) _app.Explorers.List.Remove(this);
        }
    }

    public class OutlookExplorers : HostList<OutlookExplorer>, Ol.Explorers
    {
        internal ExplorersEvents_NewExplorerEventHandler NewExplorerHandlers;
        public event ExplorersEvents_NewExplorerEventHandler NewExplorer { add { NewExplorerHandlers += value; } remove { NewExplorerHandlers -= value; } }
    }

    public class OutlookInspector : Inspector
    {
        private readonly OutlookApplication _app;
        private InspectorEvents_10_ActivateEventHandler _activate;
        private InspectorEvents_10_CloseEventHandler _close;
        internal OutlookInspector(OutlookApplication app, OutlookItem item) { _app = app; Item = item; }

        public OutlookItem Item { get; private set; }
        public object CurrentItem { get { return Item; } }
        /// <summary>No Word here: null.</summary>
        public object WordEditor { get { return null; } }
        /// <summary>Host: the compose ribbon of this inspector's window, if any.</summary>
        public object Ribbon { get; set; }
        /// <summary>Host: the window comes to the front / closes on these.</summary>
        public event Action ActivateRequested, CloseRequested;
        public bool IsOpen { get { return _app.Inspectors.Snapshot().Contains(this); } }

        public void Activate() { if (ActivateRequested != null) ActivateRequested(); else RaiseActivate(); }

        public void Close(OlInspectorClose saveMode)
        {
            // Only olSave does anything extra here: olPromptForSave closes without asking and
            // without saving. Outlook asks the user whether to save the changes.
            if (saveMode == OlInspectorClose.olSave) Item.Save();
            if (CloseRequested != null) CloseRequested(); else RaiseClose();
        }

        public event InspectorEvents_10_DeactivateEventHandler Deactivate;
        event InspectorEvents_10_ActivateEventHandler InspectorEvents_10_Event.Activate { add { _activate += value; } remove { _activate -= value; } }
        event InspectorEvents_10_CloseEventHandler InspectorEvents_10_Event.Close { add { _close += value; } remove { _close -= value; } }

        /// <summary>Host: the window was activated: this becomes the ActiveInspector.</summary>
        public void RaiseActivate() { _app.MarkActive(this); Safe.Fire(_activate, "Inspector.Activate"); }
        public void RaiseDeactivate() { Safe.Fire(Deactivate, "Inspector.Deactivate"); }

        /// <summary>Host: the window closed: raises Close and leaves Inspectors.</summary>
        public void RaiseClose()
        {
            if (!IsOpen) return;
            Safe.Fire(_close, "Inspector.Close");
            _app.Closed(this);
            Item.ForgetInspector(this);
        }
    }

    public class OutlookInspectors : HostList<OutlookInspector>, Ol.Inspectors
    {
        internal InspectorsEvents_NewInspectorEventHandler NewInspectorHandlers;
        public event InspectorsEvents_NewInspectorEventHandler NewInspector { add { NewInspectorHandlers += value; } remove { NewInspectorHandlers -= value; } }
    }
}
