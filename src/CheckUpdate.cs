/*
 * Request and answer for checking an app update for an account: both constructors set
 * FunctionId_CheckUpdate, and the answer carries an AppUpdateStatus, the version string and update
 * text, or an error.
 */
namespace QuataVik
{
    public class CheckUpdateRequest
    {
        public CheckUpdateRequest()
        {
            this.function = FunctionId.FunctionId_CheckUpdate;
        }

        public FunctionId function { get; set; }
        public int packetId { get; set; }
        public string account { get; set; }
    }

    public class CheckUpdateAnswer
    {
        public CheckUpdateAnswer()
        {
            this.function = FunctionId.FunctionId_CheckUpdate;
        }

        public FunctionId function { get; set; }
        public int packetId { get; set; }
        public AppUpdateStatus updateStatus { get; set; }
        public string appVersion { get; set; }
        public string updateInfo { get; set; }
        public ErrorAnswer error { get; set; }
    }
}
