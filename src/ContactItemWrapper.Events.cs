/*
 * Adds and removes the wrapper's two handlers on the wrapped contact's AfterWrite and BeforeDelete
 * events, so DisconnectEvents undoes exactly what ConnectEvents adds.
 */
using Microsoft.Office.Interop.Outlook;

namespace QuataVik
{
    internal partial class ContactItemWrapper
    {
        private void ConnectEvents()
        {
            Contact.AfterWrite += ContactItemWrapper_AfterWrite;
            Contact.BeforeDelete += ContactItemWrapper_BeforeDelete;
        }

        private void DisconnectEvents()
        {
            Contact.AfterWrite -= ContactItemWrapper_AfterWrite;
            Contact.BeforeDelete -= ContactItemWrapper_BeforeDelete;
        }
    }
}
