// Stand-in for the Office Core primary interop types (Microsoft.Office.Core), embedded into QuataVik.dll
// as "Embed Interop Types" would embed them; only what src/ needs beyond src/Microsoft/Office/Core.
namespace Microsoft.Office.Core
{
    using System.Runtime.InteropServices;

    /// <summary>Base of the Office objects (LanguageSettings); no member of it is used.</summary>
    [ComImport, Guid("000C0300-0000-0000-C000-000000000046"), TypeIdentifier]
    public interface _IMsoDispObj { }
}
