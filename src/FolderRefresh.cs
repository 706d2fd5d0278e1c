/*
 * Request and answer under FunctionId_RefreshAllFolder. The request names only an account. The
 * answer returns contact folders and calendar folders as two separate Folder lists, or an error.
 */
using System.Collections.Generic;

namespace QuataVik
{
    public class FolderRefreshAllRequest
    {
        public FolderRefreshAllRequest()
        {
            function = FunctionId.FunctionId_RefreshAllFolder;
        }

        public FunctionId function { get; set; }

        public int packetId { get; set; }
        
        public string account { get; set; }
        
    }

    public class FolderRefreshAllAnswer
    {
        public FolderRefreshAllAnswer()
        {
            function = FunctionId.FunctionId_RefreshAllFolder;
        }

        public FunctionId function { get; set; }

        public int packetId { get; set; }

        public List<Folder> contactFolders { get; set; }

        public List<Folder> calendarFolders { get; set; }

        public ErrorAnswer error { get; set; }
    }
}
