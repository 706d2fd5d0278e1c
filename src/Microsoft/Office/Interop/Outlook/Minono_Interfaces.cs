/*
 * Embedded COM interface views of an Outlook recurrence-exception collection, a single exception
 * and an address entry, each declaring only a few members. Every accessor is an extern stub that
 * the runtime carries out by calling the COM object with the dispatch id on that accessor. The
 * GUIDs tie each interface to Outlook's own.
 */
namespace Microsoft.Office.Interop.Outlook
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Reflection;

    /// <summary>
    /// Count is the only member declared, so the individual elements are reached through the
    /// inherited IEnumerable.
    /// </summary>
    [ComImport, DefaultMember("Item"), Guid("0006304C-0000-0000-C000-000000000046"), TypeIdentifier]
    public interface Exceptions : System.Collections.IEnumerable
    {
        [DispId(80)]
        int Count
        {
            [MethodImpl (MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(80)]
            get;
        }
    }

    /// <summary>
    /// A single exception to a recurring appointment. OriginalDate is the start of the occurrence
    /// it replaces. Deleted is true for an occurrence that was deleted, whose AppointmentItem
    /// cannot be read.
    /// </summary>
    [ComImport, TypeIdentifier, Guid("0006304D-0000-0000-C000-000000000046")]
    public interface Exception
    {
        [DispId(8193)]
        AppointmentItem AppointmentItem
        {
            [return: MarshalAs(UnmanagedType.Interface)]
            [MethodImpl (MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(8193)]
            get;
        }

        [DispId(8194)]
        bool Deleted
        {
            [MethodImpl (MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(8194)]
            get;
        }

        /// <summary>
        /// The COM date value is marshalled as a DateTime; its dispatch id, 8192, is lower than
        /// that of the two properties declared above it.
        /// </summary>
        [DispId(8192)]
        DateTime OriginalDate
        {
            [MethodImpl (MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(8192)]
            get;
        }
    }

    [ComImport, Guid("0006304B-0000-0000-C000-000000000046"), TypeIdentifier]
    public interface AddressEntry
    {
        /// <summary>
        /// Address can be read and written; both accessors use dispatch id 12291 and pass the
        /// string as a BSTR.
        /// </summary>
        [DispId(12291)]
        string Address
        {
            [return: MarshalAs(UnmanagedType.BStr)]
            [MethodImpl (MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(12291)]
            get;
            [param: In, MarshalAs(UnmanagedType.BStr)]
            [MethodImpl (MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(12291)]
            set;
        }
    }
}
