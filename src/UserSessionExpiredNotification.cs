/*
 * Messages for session-expiry notifications. The subscribe request and answer share
 * FunctionId_SubUserSessionExpired, and the answer names an account in logoutAccount. The
 * unsubscribe request uses FunctionId_UnsubUserSessionExpired and pairs its own packetId with
 * packetIdSubscribe. No message here has an error field.
 */
namespace QuataVik
{
    public class UserSessionExpiredNotificationSubRequest
    {
        public UserSessionExpiredNotificationSubRequest()
        {
            function = FunctionId.FunctionId_SubUserSessionExpired;
        }

        public FunctionId function { get; set; }

        public int packetId { get; set; }
        
        public string account { get; set; }
        
    }

    public class UserSessionExpiredNotificationSubAnswer
    {
        public UserSessionExpiredNotificationSubAnswer()
        {
            function = FunctionId.FunctionId_SubUserSessionExpired;
        }

        public FunctionId function { get; set; }

        public int packetId { get; set; }

        public string logoutAccount { get; set; }
    }


    public class UserSessionExpiredNotificationUnsubRequest
    {
        public UserSessionExpiredNotificationUnsubRequest()
        {
            function = FunctionId.FunctionId_UnsubUserSessionExpired;
        }

        public FunctionId function { get; set; }
        
        public int packetId { get; set; }

        public int packetIdSubscribe { get; set; }
    }
}
