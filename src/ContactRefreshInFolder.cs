/*
 * Request and answer tied to FunctionId_RefreshAllContactInFolder. The request names an account, a
 * folder and a refreshFolder flag. The answer returns a list of Contact objects or an error.
 */
using System.Collections.Generic;

namespace QuataVik
{
    public class ContactRefreshInFolderRequest
    {
        public ContactRefreshInFolderRequest()
        {
            function = FunctionId.FunctionId_RefreshAllContactInFolder;
        }

        public FunctionId function { get; set; }
        public int packetId { get; set; }
        public string account { get; set; }
        public string folderName { get; set; }
        public bool refreshFolder { get; set; }
    }

    public class ContactRefreshInFolderAnswer
    {
        public ContactRefreshInFolderAnswer()
        {
            function = FunctionId.FunctionId_RefreshAllContactInFolder;
        }

        public FunctionId function { get; set; }
        public int packetId { get; set; }

        public List<Contact> contacts { get; set; }
        public ErrorAnswer error { get; set; }
    }
}
