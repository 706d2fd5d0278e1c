/*
 * Embedded delegate types for Outlook COM events: collection events that hand over a new explorer,
 * folder or inspector; item events around writing, sending and deleting; and explorer events
 * around selection, clipboard, view, folder and window changes. Each delegate is matched to the
 * Outlook type library by the scope GUID and full name in its TypeIdentifier, so its name and
 * signature must stay equal to the library's for the runtime to treat it as the same type. Where
 * the last parameter is ref bool Cancel, it is marshalled in both directions, so a value the
 * handler assigns goes back to the COM source that raised the event.
 */
namespace Microsoft.Office.Interop.Outlook
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// The new Explorer arrives as a COM interface pointer, not through IDispatch, so the handler
    /// gets it already typed.
    /// </summary>
    [TypeIdentifier("00062fff-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Outlook.ExplorersEvents_NewExplorerEventHandler")]
    public delegate void ExplorersEvents_NewExplorerEventHandler([In, MarshalAs(UnmanagedType.Interface)] Explorer Explorer);

    [TypeIdentifier("00062fff-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Outlook.FoldersEvents_FolderAddEventHandler")]
    public delegate void FoldersEvents_FolderAddEventHandler([In, MarshalAs(UnmanagedType.Interface)] MAPIFolder Folder);

    [TypeIdentifier("00062fff-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Outlook.InspectorsEvents_NewInspectorEventHandler")]
    public delegate void InspectorsEvents_NewInspectorEventHandler([In, MarshalAs(UnmanagedType.Interface)] Inspector Inspector);

    /// <summary>
    /// Write and Send have the same signature but are distinct delegate types, so a handler of one
    /// cannot be assigned directly where the other is expected.
    /// </summary>
    [TypeIdentifier("00062fff-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Outlook.ItemEvents_10_WriteEventHandler")]
    public delegate void ItemEvents_10_WriteEventHandler([In, Out] ref bool Cancel);

    [TypeIdentifier("00062fff-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Outlook.ItemEvents_10_SendEventHandler")]
    public delegate void ItemEvents_10_SendEventHandler([In, Out] ref bool Cancel);

    /// <summary>
    /// Item is marshalled as an IDispatch pointer and arrives typed as object, so the handler has
    /// to cast it to a specific item interface before using that interface's members.
    /// </summary>
    [TypeIdentifier("00062fff-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Outlook.ItemEvents_10_BeforeDeleteEventHandler")]
    public delegate void ItemEvents_10_BeforeDeleteEventHandler([In, MarshalAs(UnmanagedType.IDispatch)] object Item, [In, Out] ref bool Cancel);

    /// <summary>
    /// AfterWrite carries no arguments and no Cancel flag, so its handler can only react to the
    /// write.
    /// </summary>
    [TypeIdentifier("00062fff-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Outlook.ItemEvents_10_AfterWriteEventHandler")]
    public delegate void ItemEvents_10_AfterWriteEventHandler();

    [TypeIdentifier("00062fff-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Outlook.ExplorerEvents_10_SelectionChangeEventHandler")]
    public delegate void ExplorerEvents_10_SelectionChangeEventHandler();

    [TypeIdentifier("00062fff-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Outlook.ExplorerEvents_10_BeforeItemCutEventHandler")]
    public delegate void ExplorerEvents_10_BeforeItemCutEventHandler([In, Out] ref bool Cancel);

    [TypeIdentifier("00062fff-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Outlook.ExplorerEvents_10_BeforeItemCopyEventHandler")]
    public delegate void ExplorerEvents_10_BeforeItemCopyEventHandler([In, Out] ref bool Cancel);

    /// <summary>
    /// ClipboardContent is a VARIANT passed by reference, while Target is an interface pointer
    /// passed by value; Cancel stays last, as in the other cancellable delegates.
    /// </summary>
    [TypeIdentifier("00062fff-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Outlook.ExplorerEvents_10_BeforeItemPasteEventHandler")]
    public delegate void ExplorerEvents_10_BeforeItemPasteEventHandler([In, MarshalAs(UnmanagedType.Struct)] ref object ClipboardContent, [In, MarshalAs(UnmanagedType.Interface)] MAPIFolder Target, [In, Out] ref bool Cancel);

    /// <summary>
    /// NewView is a VARIANT passed by value, so any change the handler makes to it is not returned,
    /// and only Cancel flows back.
    /// </summary>
    [TypeIdentifier("00062fff-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Outlook.ExplorerEvents_10_BeforeViewSwitchEventHandler")]
    public delegate void ExplorerEvents_10_BeforeViewSwitchEventHandler([In, MarshalAs(UnmanagedType.Struct)] object NewView, [In, Out] ref bool Cancel);

    [TypeIdentifier("00062fff-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Outlook.ExplorerEvents_10_ViewSwitchEventHandler")]
    public delegate void ExplorerEvents_10_ViewSwitchEventHandler();

    /// <summary>
    /// NewFolder travels as IDispatch, so the handler receives it as object rather than as a
    /// MAPIFolder and must cast it.
    /// </summary>
    [TypeIdentifier("00062fff-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Outlook.ExplorerEvents_10_BeforeFolderSwitchEventHandler")]
    public delegate void ExplorerEvents_10_BeforeFolderSwitchEventHandler([In, MarshalAs(UnmanagedType.IDispatch)] object NewFolder, [In, Out] ref bool Cancel);

    [TypeIdentifier("00062fff-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Outlook.ExplorerEvents_10_FolderSwitchEventHandler")]
    public delegate void ExplorerEvents_10_FolderSwitchEventHandler();

    /// <summary>
    /// The Minimize, Maximize, Move and Size delegates share one signature and differ only in name;
    /// each answers through Cancel alone.
    /// </summary>
    [TypeIdentifier("00062fff-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Outlook.ExplorerEvents_10_BeforeMinimizeEventHandler")]
    public delegate void ExplorerEvents_10_BeforeMinimizeEventHandler([In, Out] ref bool Cancel);

    [TypeIdentifier("00062fff-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Outlook.ExplorerEvents_10_BeforeMaximizeEventHandler")]
    public delegate void ExplorerEvents_10_BeforeMaximizeEventHandler([In, Out] ref bool Cancel);

    [TypeIdentifier("00062fff-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Outlook.ExplorerEvents_10_BeforeMoveEventHandler")]
    public delegate void ExplorerEvents_10_BeforeMoveEventHandler([In, Out] ref bool Cancel);

    [TypeIdentifier("00062fff-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Outlook.ExplorerEvents_10_BeforeSizeEventHandler")]
    public delegate void ExplorerEvents_10_BeforeSizeEventHandler([In, Out] ref bool Cancel);

    /// <summary>
    /// Close, Activate and Deactivate pass no data, so a handler that needs the explorer has to
    /// keep its own reference to it.
    /// </summary>
    [TypeIdentifier("00062fff-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Outlook.ExplorerEvents_10_CloseEventHandler")]
    public delegate void ExplorerEvents_10_CloseEventHandler();

    [TypeIdentifier("00062fff-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Outlook.ExplorerEvents_10_ActivateEventHandler")]
    public delegate void ExplorerEvents_10_ActivateEventHandler();

    [TypeIdentifier("00062fff-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Outlook.ExplorerEvents_10_DeactivateEventHandler")]
    public delegate void ExplorerEvents_10_DeactivateEventHandler();
}
