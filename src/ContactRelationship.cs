/*
 * Supplies a fixed data-file path under the ClickOnce directory and a dictionary type whose keys
 * are local IDs.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace QuataVik
{
    public class ContactRelationshipInfo
    {
        public static String Path;

        static ContactRelationshipInfo()
        {
            // Runs once before Path is first read, joining the directory and file name with a
            // backslash.
            Path = ThisAddIn.GetClickOnceDirectory() + "\\" + "contactRelationship.dat";
        }
    }

    /// <summary>
    /// 联系人关系
    /// Local -> Server
    /// </summary>
    public class ContactRelationship
    {
        public Dictionary<String, String> LocalIDToServer { get; set; }
    }
}
