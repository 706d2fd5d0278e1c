/*
 * Update message pair under FunctionId_Update. The request carries old and new version strings.
 * The answer returns an UpdateStatus value and has no error field.
 */
namespace QuataVik
{
    public class UpdateRequest
    {
        public UpdateRequest()
        {
            this.function = FunctionId.FunctionId_Update;
        }

        public FunctionId function { get; set; }

        public int packetId { get; set; }

        public string oldVersion { get; set; }
        public string newVersion { get; set; }
    }

    public class UpdateAnswer
    {
        public UpdateAnswer()
        {
            this.function = FunctionId.FunctionId_Update;
        }

        public FunctionId function { get; set; }

        public int packetId { get; set; }

        public UpdateStatus updateStatus { get; set; }
    }
}
