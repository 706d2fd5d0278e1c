/*
 * Feedback message pair under FunctionId_Feedback. The request carries an account, a file path and
 * text content. The answer reports an upload flag and an optional error.
 */
using Newtonsoft.Json;

namespace QuataVik
{
    public class FeedbackRequest
    {
        public FeedbackRequest()
        {
            this.function = FunctionId.FunctionId_Feedback;
        }

        public FunctionId function { get; set; }
        public int packetId { get; set; }
        public string account { get; set; }
        public string filePath { get; set; }
        public string content { get; set; }
    }
    public class FeedbackAnswer
    {
        public FeedbackAnswer()
        {
            function = FunctionId.FunctionId_Feedback;
        }

        public FunctionId function { get; set; }
        public int packetId { get; set; }
        public bool upload { get; set; }
        public ErrorAnswer error { get; set; }
    }
}
