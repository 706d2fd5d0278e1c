// Stand-in for the Outlook primary interop types (Microsoft.Office.Interop.Outlook), embedded into
// QuataVik.dll as "Embed Interop Types" would embed them. Members are limited to what src/ uses (plus
// the events the add-in's start code hooks); a VARIANT is `dynamic`. Types already held by
// src/Microsoft (AddressEntry, Exceptions, Exception and most *EventHandler delegates) are not repeated.
namespace Microsoft.Office.Interop.Outlook
{
    using System;
    using System.Collections;
    using System.Runtime.InteropServices;
    using Microsoft.Office.Core;

    [ComImport, Guid("00063001-0000-0000-C000-000000000046"), TypeIdentifier]
    public interface _Application
    {
        Explorers Explorers { get; }
        Inspectors Inspectors { get; }
        NameSpace Session { get; }
        string Version { get; }
        LanguageSettings LanguageSettings { get; }
        Explorer ActiveExplorer();
        Inspector ActiveInspector();
        NameSpace GetNamespace(string Type);
        dynamic CreateItem(OlItemType ItemType);
    }

    /// <summary>
    /// Outlook's Application also derives from ApplicationEvents_11_Event, with events such as
    /// ItemSend, NewMail and Quit. This stub declares none of those events.
    /// </summary>
    [ComImport, Guid("00063001-0000-0000-C000-000000000046"), TypeIdentifier]
    public interface Application : _Application { }

    [ComImport, Guid("00063002-0000-0000-C000-000000000046"), TypeIdentifier]
    public interface _NameSpace
    {
        Folders Folders { get; }
        Accounts Accounts { get; }
        MAPIFolder GetDefaultFolder(OlDefaultFolders FolderType);
        bool CompareEntryIDs(string FirstEntryID, string SecondEntryID);
        dynamic OpenSharedItem(string Path);
        Recipient CreateRecipient(string RecipientName);
    }

    /// <summary>
    /// Outlook's NameSpace also derives from NameSpaceEvents_Event. This stub leaves those events
    /// out.
    /// </summary>
    [ComImport, Guid("00063002-0000-0000-C000-000000000046"), TypeIdentifier]
    public interface NameSpace : _NameSpace { }

    [ComImport, Guid("000630C5-0000-0000-C000-000000000046"), TypeIdentifier]
    public interface _Accounts : IEnumerable
    {
        int Count { get; }
    }

    [ComImport, Guid("000630C5-0000-0000-C000-000000000046"), TypeIdentifier]
    public interface Accounts : _Accounts { }

    [ComImport, Guid("000630C4-0000-0000-C000-000000000046"), TypeIdentifier]
    public interface _Account
    {
        string SmtpAddress { get; }
        OlAccountType AccountType { get; }
        Recipient CurrentUser { get; }
        Store DeliveryStore { get; }
    }

    [ComImport, Guid("000630C4-0000-0000-C000-000000000046"), TypeIdentifier]
    public interface Account : _Account { }

    [ComImport, Guid("000630D6-0000-0000-C000-000000000046"), TypeIdentifier]
    public interface _Store
    {
        string StoreID { get; }
        MAPIFolder GetRootFolder();
    }

    [ComImport, Guid("000630D6-0000-0000-C000-000000000046"), TypeIdentifier]
    public interface Store : _Store { }

    [ComImport, Guid("0006302D-0000-0000-C000-000000000046"), TypeIdentifier]
    public interface _PropertyAccessor
    {
        dynamic GetProperty(string SchemaName);
        void SetProperty(string SchemaName, object Value);
        void DeleteProperty(string SchemaName);
    }

    [ComImport, Guid("0006302D-0000-0000-C000-000000000046"), TypeIdentifier]
    public interface PropertyAccessor : _PropertyAccessor { }

    [ComImport, Guid("00063006-0000-0000-C000-000000000046"), TypeIdentifier]
    public interface MAPIFolder
    {
        string Name { get; set; }
        string EntryID { get; }
        string FolderPath { get; }
        OlItemType DefaultItemType { get; }
        Items Items { get; }
        Folders Folders { get; }
        Store Store { get; }
        PropertyAccessor PropertyAccessor { get; }
        void Delete();
    }

    [TypeIdentifier("00062fff-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Outlook.MAPIFolderEvents_12_Event")]
    public interface MAPIFolderEvents_12_Event
    {
        /// <summary>
        /// Outlook's MAPIFolderEvents_12_Event also has BeforeFolderMove. Only BeforeItemMove is
        /// declared here.
        /// </summary>
        event MAPIFolderEvents_12_BeforeItemMoveEventHandler BeforeItemMove;
    }

    [ComImport, Guid("00063006-0000-0000-C000-000000000046"), TypeIdentifier]
    public interface Folder : MAPIFolder, MAPIFolderEvents_12_Event { }

    [ComImport, Guid("00063040-0000-0000-C000-000000000046"), TypeIdentifier]
    public interface _Folders : IEnumerable
    {
        int Count { get; }
        MAPIFolder Add(string Name, [Optional] object Type);
    }

    [TypeIdentifier("00062fff-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Outlook.FoldersEvents_Event")]
    public interface FoldersEvents_Event
    {
        /// <summary>
        /// Outlook's FoldersEvents_Event also has FolderChange and FolderRemove. Only FolderAdd is
        /// declared here.
        /// </summary>
        event FoldersEvents_FolderAddEventHandler FolderAdd;
    }

    [ComImport, Guid("00063040-0000-0000-C000-000000000046"), TypeIdentifier]
    public interface Folders : _Folders, FoldersEvents_Event { }

    [ComImport, Guid("00063041-0000-0000-C000-000000000046"), TypeIdentifier]
    public interface _Items : IEnumerable
    {
        int Count { get; }
        dynamic Add([Optional] object Type);
        void Remove(int Index);
    }

    [TypeIdentifier("00062fff-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Outlook.ItemsEvents_Event")]
    public interface ItemsEvents_Event
    {
        /// <summary>
        /// Outlook's ItemsEvents_Event also has ItemChange and ItemRemove. Only ItemAdd is declared
        /// here.
        /// </summary>
        event ItemsEvents_ItemAddEventHandler ItemAdd;
    }

    [ComImport, Guid("00063041-0000-0000-C000-000000000046"), TypeIdentifier]
    public interface Items : _Items, ItemsEvents_Event { }

    [ComImport, Guid("00063003-0000-0000-C000-000000000046"), TypeIdentifier]
    public interface _Explorer
    {
        dynamic ActiveInlineResponse { get; }
        void Activate();
        void Close();
    }

    [TypeIdentifier("00062fff-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Outlook.ExplorerEvents_10_Event")]
    public interface ExplorerEvents_10_Event
    {
        event ExplorerEvents_10_ActivateEventHandler Activate;
        event ExplorerEvents_10_FolderSwitchEventHandler FolderSwitch;
        event ExplorerEvents_10_BeforeFolderSwitchEventHandler BeforeFolderSwitch;
        event ExplorerEvents_10_ViewSwitchEventHandler ViewSwitch;
        event ExplorerEvents_10_BeforeViewSwitchEventHandler BeforeViewSwitch;
        event ExplorerEvents_10_DeactivateEventHandler Deactivate;
        event ExplorerEvents_10_SelectionChangeEventHandler SelectionChange;
        event ExplorerEvents_10_CloseEventHandler Close;
        event ExplorerEvents_10_BeforeMaximizeEventHandler BeforeMaximize;
        event ExplorerEvents_10_BeforeMinimizeEventHandler BeforeMinimize;
        event ExplorerEvents_10_BeforeMoveEventHandler BeforeMove;
        event ExplorerEvents_10_BeforeSizeEventHandler BeforeSize;
        event ExplorerEvents_10_BeforeItemCopyEventHandler BeforeItemCopy;
        event ExplorerEvents_10_BeforeItemCutEventHandler BeforeItemCut;
        event ExplorerEvents_10_BeforeItemPasteEventHandler BeforeItemPaste;
    }

    [ComImport, Guid("00063003-0000-0000-C000-000000000046"), TypeIdentifier]
    public interface Explorer : _Explorer, ExplorerEvents_10_Event { }

    [ComImport, Guid("0006300A-0000-0000-C000-000000000046"), TypeIdentifier]
    public interface _Explorers : IEnumerable
    {
        /// <summary>
        /// Outlook's Explorers also has Item and Add. Here only Count and enumeration exist.
        /// </summary>
        int Count { get; }
    }

    [TypeIdentifier("00062fff-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Outlook.ExplorersEvents_Event")]
    public interface ExplorersEvents_Event
    {
        event ExplorersEvents_NewExplorerEventHandler NewExplorer;
    }

    [ComImport, Guid("0006300A-0000-0000-C000-000000000046"), TypeIdentifier]
    public interface Explorers : _Explorers, ExplorersEvents_Event { }

    [ComImport, Guid("00063005-0000-0000-C000-000000000046"), TypeIdentifier]
    public interface _Inspector
    {
        dynamic CurrentItem { get; }
        dynamic WordEditor { get; }
        void Activate();
        void Close(OlInspectorClose SaveMode);
    }

    [TypeIdentifier("00062fff-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Outlook.InspectorEvents_10_Event")]
    public interface InspectorEvents_10_Event
    {
        /// <summary>
        /// Outlook also raises BeforeMaximize, BeforeMinimize, BeforeMove and BeforeSize on an
        /// inspector. This stub declares only these three events.
        /// </summary>
        event InspectorEvents_10_ActivateEventHandler Activate;
        event InspectorEvents_10_DeactivateEventHandler Deactivate;
        event InspectorEvents_10_CloseEventHandler Close;
    }

    [ComImport, Guid("00063005-0000-0000-C000-000000000046"), TypeIdentifier]
    public interface Inspector : _Inspector, InspectorEvents_10_Event { }

    [ComImport, Guid("00063008-0000-0000-C000-000000000046"), TypeIdentifier]
    public interface _Inspectors : IEnumerable
    {
        int Count { get; }
    }

    [TypeIdentifier("00062fff-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Outlook.InspectorsEvents_Event")]
    public interface InspectorsEvents_Event
    {
        event InspectorsEvents_NewInspectorEventHandler NewInspector;
    }

    [ComImport, Guid("00063008-0000-0000-C000-000000000046"), TypeIdentifier]
    public interface Inspectors : _Inspectors, InspectorsEvents_Event { }

    /// <summary>Item events shared by ContactItem, AppointmentItem, MailItem, MeetingItem and DistListItem.</summary>
    [TypeIdentifier("00062fff-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Outlook.ItemEvents_10_Event")]
    public interface ItemEvents_10_Event
    {
        /// <summary>
        /// Outlook's ItemEvents_10_Event also has Open, Close, Read, Reply, Forward, PropertyChange
        /// and other events. This stub declares only these four.
        /// </summary>
        event ItemEvents_10_SendEventHandler Send;
        event ItemEvents_10_WriteEventHandler Write;
        event ItemEvents_10_BeforeDeleteEventHandler BeforeDelete;
        event ItemEvents_10_AfterWriteEventHandler AfterWrite;
    }

    [ComImport, Guid("00063021-0000-0000-C000-000000000046"), TypeIdentifier]
    public interface _ContactItem
    {
        string EntryID { get; }
        DateTime CreationTime { get; }
        DateTime LastModificationTime { get; }
        dynamic Parent { get; }
        UserProperties UserProperties { get; }
        string FullName { get; set; }
        string FirstName { get; set; }
        string MiddleName { get; set; }
        string LastName { get; set; }
        string Email1Address { get; set; }
        string Email2Address { get; set; }
        string Email3Address { get; set; }
        string MobileTelephoneNumber { get; set; }
        string Business2TelephoneNumber { get; set; }
        string Home2TelephoneNumber { get; set; }
        string HomeFaxNumber { get; set; }
        string AssistantTelephoneNumber { get; set; }
        string CarTelephoneNumber { get; set; }
        string CompanyMainTelephoneNumber { get; set; }
        string RadioTelephoneNumber { get; set; }
        string PagerNumber { get; set; }
        string HomeTelephoneNumber { get; set; }
        string BusinessTelephoneNumber { get; set; }
        string BusinessFaxNumber { get; set; }
        string HomeAddress { get; set; }
        string BusinessAddress { get; set; }
        string CompanyName { get; set; }
        string Department { get; set; }
        string JobTitle { get; set; }
        string IMAddress { get; set; }
        string PersonalHomePage { get; set; }
        DateTime Birthday { get; set; }
        DateTime Anniversary { get; set; }
        void Save();
        void Delete();
        void Display([Optional] object Modal);
    }

    [ComImport, Guid("00063021-0000-0000-C000-000000000046"), TypeIdentifier]
    public interface ContactItem : _ContactItem, ItemEvents_10_Event { }

    [ComImport, Guid("00063081-0000-0000-C000-000000000046"), TypeIdentifier]
    public interface _DistListItem
    {
        string DLName { get; set; }
        void Move(MAPIFolder DestFldr);
    }

    [ComImport, Guid("00063081-0000-0000-C000-000000000046"), TypeIdentifier]
    public interface DistListItem : _DistListItem, ItemEvents_10_Event { }

    [ComImport, Guid("00063033-0000-0000-C000-000000000046"), TypeIdentifier]
    public interface _AppointmentItem
    {
        string EntryID { get; }
        string Subject { get; set; }
        string Body { get; set; }
        DateTime Start { get; set; }
        DateTime End { get; set; }
        DateTime CreationTime { get; }
        bool IsRecurring { get; }
        OlRecurrenceState RecurrenceState { get; }
        OlMeetingStatus MeetingStatus { get; set; }
        string GlobalAppointmentID { get; }
        dynamic Parent { get; }
        Recipients Recipients { get; }
        UserProperties UserProperties { get; }
        Inspector GetInspector { get; }
        bool ReminderSet { get; set; }
        bool ResponseRequested { get; set; }
        void Save();
        void Delete();
        void Send();
        void SaveAs(string Path, [Optional] object Type);
        RecurrencePattern GetRecurrencePattern();
        AddressEntry GetOrganizer();
        MeetingItem Respond(OlMeetingResponse Response, [Optional] object fNoUI, [Optional] object fAdditionalTextDialog);
        dynamic Move(MAPIFolder DestFldr);
    }

    [ComImport, Guid("00063033-0000-0000-C000-000000000046"), TypeIdentifier]
    public interface AppointmentItem : _AppointmentItem, ItemEvents_10_Event { }

    [ComImport, Guid("00063034-0000-0000-C000-000000000046"), TypeIdentifier]
    public interface _MailItem
    {
        Inspector GetInspector { get; }
        dynamic MAPIOBJECT { get; }
        PropertyAccessor PropertyAccessor { get; }
        Recipients Recipients { get; }
        string HTMLBody { get; set; }
        AddressEntry Sender { get; set; }
        string SentOnBehalfOfName { get; set; }
        void Save();
        void Delete();
        void Send();
    }

    [ComImport, Guid("00063034-0000-0000-C000-000000000046"), TypeIdentifier]
    public interface MailItem : _MailItem, ItemEvents_10_Event { }

    [ComImport, Guid("00063062-0000-0000-C000-000000000046"), TypeIdentifier]
    public interface _MeetingItem
    {
        AppointmentItem GetAssociatedAppointment(bool AddToCalendar);
    }

    [ComImport, Guid("00063062-0000-0000-C000-000000000046"), TypeIdentifier]
    public interface MeetingItem : _MeetingItem, ItemEvents_10_Event { }

    [ComImport, Guid("0006303D-0000-0000-C000-000000000046"), TypeIdentifier]
    public interface UserProperties : IEnumerable
    {
        UserProperty Find(string Name, [Optional] object Custom);
        UserProperty Add(string Name, OlUserPropertyType Type, [Optional] object AddToFolderFields, [Optional] object DisplayFormat);
    }

    [ComImport, Guid("00063042-0000-0000-C000-000000000046"), TypeIdentifier]
    public interface UserProperty
    {
        dynamic Value { get; set; }
    }

    [ComImport, Guid("0006303B-0000-0000-C000-000000000046"), TypeIdentifier]
    public interface Recipients : IEnumerable
    {
        int Count { get; }
        Recipient Add(string Name);
        void Remove(int Index);
        bool ResolveAll();
    }

    [ComImport, Guid("00063045-0000-0000-C000-000000000046"), TypeIdentifier]
    public interface Recipient
    {
        string Address { get; }
        string Name { get; }
        AddressEntry AddressEntry { get; set; }
        int Type { get; set; }
    }

    [ComImport, Guid("00063044-0000-0000-C000-000000000046"), TypeIdentifier]
    public interface RecurrencePattern
    {
        Exceptions Exceptions { get; }
    }

    [TypeIdentifier("00062fff-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Outlook.ItemsEvents_ItemAddEventHandler")]
    public delegate void ItemsEvents_ItemAddEventHandler([In, MarshalAs(UnmanagedType.IDispatch)] object Item);

    [TypeIdentifier("00062fff-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Outlook.MAPIFolderEvents_12_BeforeItemMoveEventHandler")]
    public delegate void MAPIFolderEvents_12_BeforeItemMoveEventHandler([In, MarshalAs(UnmanagedType.IDispatch)] object Item, [In, MarshalAs(UnmanagedType.Interface)] MAPIFolder MoveTo, [In, Out] ref bool Cancel);
}
