/*
 * Unsubscribe message for contacts under FunctionId_UnsubContact. Besides its own packetId, it
 * carries packetIdSubscribe, a second packet number.
 */
namespace QuataVik
{
    public class ContactUnsubscribeRequest
    {
        public ContactUnsubscribeRequest()
        {
            function = FunctionId.FunctionId_UnsubContact;
        }

        public FunctionId function { get; set; }

        public int packetId { get; set; }

        public int packetIdSubscribe { get; set; }

    }
}
