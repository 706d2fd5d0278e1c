/*
 * Embedded delegate types for the Outlook inspector's activate, close and deactivate events, bound
 * to the same Outlook type library scope as the explorer delegates.
 */
namespace Microsoft.Office.Interop.Outlook
{
    using System.Runtime.InteropServices;

    [TypeIdentifier("00062fff-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Outlook.InspectorEvents_10_ActivateEventHandler")]
    public delegate void InspectorEvents_10_ActivateEventHandler();

    /// <summary>
    /// None of these delegates carries arguments, so a handler gets no reference to the inspector
    /// that raised the event.
    /// </summary>
    [TypeIdentifier("00062fff-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Outlook.InspectorEvents_10_CloseEventHandler")]
    public delegate void InspectorEvents_10_CloseEventHandler();

    [TypeIdentifier("00062fff-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Outlook.InspectorEvents_10_DeactivateEventHandler")]
    public delegate void InspectorEvents_10_DeactivateEventHandler();
}
