/*
 * Three messages for full-sync notifications. The subscribe request and its answer share
 * FunctionId_SubFullSyncNotify, and the answer reports an account in syncAccount. The unsubscribe
 * request uses FunctionId_UnsubFullSyncNotify and carries packetIdSubscribe beside its own
 * packetId. None of the three has an error field.
 */
namespace QuataVik
{
    public class FullSyncNotificationSubRequest
    {
        public FullSyncNotificationSubRequest()
        {
            function = FunctionId.FunctionId_SubFullSyncNotify;
        }

        public FunctionId function { get; set; }

        public int packetId { get; set; }
        
        public string account { get; set; }
        
    }

    public class FullSyncNotificationSubAnswer
    {
        public FullSyncNotificationSubAnswer()
        {
            function = FunctionId.FunctionId_SubFullSyncNotify;
        }

        public FunctionId function { get; set; }

        public int packetId { get; set; }

        public string syncAccount { get; set; }
    }


    public class FullSyncNotificationUnsubRequest
    {
        public FullSyncNotificationUnsubRequest()
        {
            function = FunctionId.FunctionId_UnsubFullSyncNotify;
        }

        public FunctionId function { get; set; }
        
        public int packetId { get; set; }

        public int packetIdSubscribe { get; set; }
    }
}
