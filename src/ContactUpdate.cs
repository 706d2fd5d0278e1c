/*
 * Request and answer for updating one contact, both preset to FunctionId_UpdateContact. The
 * request carries the account and the full Contact, and the answer returns only an optional error.
 */
namespace QuataVik
{
    public class UpdateContactRequest
    {
        public UpdateContactRequest()
        {
            this.function = FunctionId.FunctionId_UpdateContact;
        }

        public FunctionId function { get; set; }
        public int packetId { get; set; }
        public string account { get; set; }
        public Contact contact { get; set; }
    }

    public class UpdateContactAnswer
    {
        public UpdateContactAnswer()
        {
            this.function = FunctionId.FunctionId_UpdateContact;
        }

        public FunctionId function { get; set; }
        public int packetId { get; set; }
        public ErrorAnswer error { get; set; }
    }
    
}
