/*
 * Removes the current add-in version tag, which is the version in square brackets, and everything
 * after its last occurrence from a message.
 */
using System;
using Newtonsoft.Json;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace QuataVik
{
    public class PluginUtil
    {
        public static string GetUpdateInfo(string message)
        {
            string versionMarkStr = string.Format("[{0}]", ThisAddIn.GetAddInVersion());
            // With version 1.2, "Notes[1.2]x" yields "Notes".
            int iVersionStart = message.LastIndexOf(versionMarkStr);
            if (iVersionStart != -1)
            {
                return message.Substring(0, iVersionStart);
            }
            else
            {
                return message;
            }
        }
    }
}
