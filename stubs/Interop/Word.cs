// Stand-in for the Word primary interop types (Microsoft.Office.Interop.Word), embedded into QuataVik.dll
// as "Embed Interop Types" would embed them; members limited to what src/ uses.
namespace Microsoft.Office.Interop.Word
{
    using System.Runtime.InteropServices;

    [ComImport, Guid("0002096B-0000-0000-C000-000000000046"), TypeIdentifier]
    public interface _Document
    {
        Range Content { get; }
    }

    [ComImport, Guid("0002096B-0000-0000-C000-000000000046"), TypeIdentifier]
    public interface Document : _Document { }

    [ComImport, Guid("0002095E-0000-0000-C000-000000000046"), TypeIdentifier]
    public interface Range
    {
        void Select();
        void Copy();
        void Paste();
    }
}
