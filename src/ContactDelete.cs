/*
 * Request and answer for deleting one contact. Both constructors preset function to
 * FunctionId_DeleteContact. The request carries the account and the contact, and the answer
 * reports only an optional error.
 */
namespace QuataVik
{
    public class DeleteContactRequest
    {
        public DeleteContactRequest()
        {
            this.function = FunctionId.FunctionId_DeleteContact;
        }

        public FunctionId function { get; set; }
        public int packetId { get; set; }
        public string account { get; set; }
        public Contact contact { get; set; }
    }

    public class DeleteContactAnswer
    {
        public DeleteContactAnswer()
        {
            this.function = FunctionId.FunctionId_DeleteContact;
        }

        public FunctionId function { get; set; }
        public int packetId { get; set; }
        public ErrorAnswer error { get; set; }
    }
    
}
