/*
 * Holds one contact-folder subscription request; the constructor presets function to
 * FunctionId_SubContact, so callers fill in only the packet id, account and folder fields.
 */
namespace QuataVik
{
    public class ContactSubscribeRequest
    {
        public ContactSubscribeRequest()
        {
            this.function = FunctionId.FunctionId_SubContact;
        }

        public FunctionId function { get; set; }
        public int packetId { get; set; }
        public string account { get; set; }
        public string folderName { get; set; }
        public ulong folderRid { get; set; }
        public bool contactComplete { get; set; }
    }
}
