/*
 * These are embedded copies of two Office enums, matched to the Office type library by the scope
 * and name in each TypeIdentifier, so their values must stay equal to the library's.
 */
namespace Microsoft.Office.Core
{
    using System.Runtime.InteropServices;

    [TypeIdentifier("2df8d04c-5bfa-101b-bde5-00aa0044de52", "Microsoft.Office.Core.MsoAppLanguageID")]
    public enum MsoAppLanguageID
    {
        /// <summary>
        /// The members are not listed in numeric order, and only the explicit value reaches COM.
        /// </summary>
        msoLanguageIDHelp = 3,
        msoLanguageIDInstall = 1,
        msoLanguageIDUI = 2,
        msoLanguageIDExeMode = 4,
        msoLanguageIDUIPrevious = 5
    }

    [TypeIdentifier("2df8d04c-5bfa-101b-bde5-00aa0044de52", "Microsoft.Office.Core.RibbonControlSize")]
    public enum RibbonControlSize
    {
        RibbonControlSizeLarge = 1,
        RibbonControlSizeRegular = 0
    }
}
