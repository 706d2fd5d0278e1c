/*
 * Carries contact subscription results and merges them into a caller's contact list. An answer
 * holds either a full reset list or separate update, delete and insert lists. MergeAnswer applies
 * them to the list passed by reference, and contacts are matched by rid throughout.
 */
using System.Collections.Generic;

namespace QuataVik
{
    //Contact Package
    public class ContactSubscribeAnswer
    {
        public ContactSubscribeAnswer()
        {
            this.function = FunctionId.FunctionId_SubContact;
        }

        public FunctionId function { get; set; }

        public int packetId { get; set; }

        public List<Contact> contactsWithReset { get; set; }

        public List<Contact> contactsWithUpdate { get; set; }

        public List<Contact> contactsWithDelete { get; set; }

        public List<Contact> contactsWithInsert { get; set; }

        public ErrorAnswer error { get; set; }

        /// <summary>
        /// Linear search by rid only. A null list gives false, and other fields are not compared.
        /// </summary>
        public static bool FindInList(List<Contact> contacts, Contact contact)
        {
            if (contacts != null)
            {
                foreach (Contact element in contacts)
                {
                    if (element.rid == contact.rid)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Does nothing when the answer has an error. Otherwise the list is first made non-null,
        /// and then a reset list replaces it outright; the caller now holds the same list object as
        /// the answer. An answer with no reset list and no delta lists empties the list.
        /// </summary>
        public static void MergeAnswer(ref List<Contact> contacts, ContactSubscribeAnswer answer)
        {
            if (answer.error == null)
            {
                if (contacts == null)
                {
                    contacts = new List<Contact>();
                }
                if (answer.contactsWithReset != null)
                {
                    contacts = answer.contactsWithReset;
                }
                else if (answer.contactsWithDelete == null && 
                        answer.contactsWithInsert == null &&
                        answer.contactsWithUpdate == null)
                {
                    contacts.Clear();
                }
                else
                {
                    // Deltas run in a fixed order. Updates replace the first entry with the same
                    // rid and are dropped when no entry matches. Deletes remove only the first
                    // entry with that rid. Inserts are appended without a duplicate check.
                    // Example: the list holds rid 1 and 2, and the answer updates rid 3, deletes
                    // rid 1 and inserts rid 2; the result is rid 2 twice.
                    if (answer.contactsWithUpdate != null)
                    {
                        foreach (Contact contactUpdate in answer.contactsWithUpdate)
                        {
                            int indexPos = contacts.FindIndex(delegate(Contact contact) {
                                if(contact.rid == contactUpdate.rid){
                                    return true;
                                }
                                return false;
                            });
                            if (indexPos != -1)
                            {
                                contacts[indexPos] = contactUpdate;
                            }
                        }
                    }
                    if (answer.contactsWithDelete != null)
                    {
                        foreach (Contact contactDelete in answer.contactsWithDelete)
                        {
                            int indexPos = contacts.FindIndex(delegate(Contact contact)
                            {
                                if (contact.rid == contactDelete.rid)
                                {
                                    return true;
                                }
                                return false;
                            });
                            if (indexPos != -1)
                            {
                                contacts.RemoveAt(indexPos);
                            }
                        }
                    }
                    if (answer.contactsWithInsert != null)
                    {
                        contacts.AddRange(answer.contactsWithInsert);
                    }
                }
            }
        }
    }
}
