/*
 * Declares the Office language-settings COM interface as an embedded interop type, matched to the
 * Office type by GUID.
 */
namespace Microsoft.Office.Core
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [Guid("000C0353-0000-0000-C000-000000000046"), ComImport, TypeIdentifier]
    public interface LanguageSettings : _IMsoDispObj
    {
        /// <summary>
        /// This becomes a C# indexer named LanguageID, and the runtime sends each read to the COM
        /// object as dispatch id 1.
        /// </summary>
        [DispId(1), IndexerName("LanguageID")]
        int this[[In] MsoAppLanguageID Id]
        {
            [MethodImpl (MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(1)]
            get;
        }
    }
}
