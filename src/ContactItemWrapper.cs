/*
 * Wraps an Outlook ContactItem, connecting its events on construction and disconnecting them on
 * close, and forwards after-write and before-delete notifications to optional delegates along with
 * the wrapped contact.
 */
using Microsoft.Office.Interop.Outlook;

namespace QuataVik
{
    internal partial class ContactItemWrapper : WrapperClass
    {
        public ContactItem Contact { get; private set; }

        public ContactItemWrapperAfterWriteDelegate AfterWrite { get; set; }

        public ContactItemWrapperBeforeDeleteDelegate BeforeDelete { get; set; }

        public ContactItemWrapper(ContactItem contact)
        {
            Contact = contact;

            ConnectEvents();
        }

        public void CloseContactItemWrapper()
        {
            DisconnectEvents();
            Contact = null;
        }

        private void ContactItemWrapper_AfterWrite()
        {
            if (AfterWrite != null)
                AfterWrite(Contact);
        }
        
        /// <summary>
        /// Leaves Cancel untouched, so this handler never stops the deletion; it only notifies.
        /// </summary>
        private void ContactItemWrapper_BeforeDelete(object Item, ref bool Cancel)
        {
            if (BeforeDelete != null)
                BeforeDelete(Contact);
        }


    }
}
