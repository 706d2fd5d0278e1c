/*
 * Folder update messages under FunctionId_UpdateFolder. The request passes its payload as a single
 * string in updateFolderMessage, and the answer carries only an optional error.
 */
using Newtonsoft.Json;

namespace QuataVik
{
    public class UpdateFolderRequest
    {
        public UpdateFolderRequest()
        {
            this.function = FunctionId.FunctionId_UpdateFolder;
        }

        public FunctionId function { get; set; }

        public int packetId { get; set; }

        public string account { get; set; }


        public string updateFolderMessage { get; set; }
    }

    public class UpdateFolderAnswer
    {
        public UpdateFolderAnswer()
        {
            this.function = FunctionId.FunctionId_UpdateFolder;
        }

        public FunctionId function { get; set; }
        public int packetId { get; set; }
        public ErrorAnswer error { get; set; }
    }

    /// <summary>
    /// Folder description held in public fields, with type kept as a plain string rather than a
    /// BLFolderType.
    /// </summary>
    public class UpdateFolderUnit
    {
        public string name;
        public string folderpath;
        public string type;
    }
}
