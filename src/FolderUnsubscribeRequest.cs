/*
 * Unsubscribe message under FunctionId_UnsubFolder, carrying its own packetId plus
 * packetIdSubscribe.
 */
namespace QuataVik
{
    public class FolderUnsubscribeRequest
    {
        public FolderUnsubscribeRequest()
        {
            function = FunctionId.FunctionId_UnsubFolder;
        }

        public FunctionId function { get; set; }

        public int packetId { get; set; }

        public int packetIdSubscribe { get; set; }
    }
}
