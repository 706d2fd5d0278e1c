/*
 * Message shapes for adding contacts, either one at a time or as a batch. Each constructor presets
 * function to the matching FunctionId, so the single and batch pairs differ by
 * FunctionId_AddContact versus FunctionId_AddContacts. The single answer returns rid and itemId,
 * and the batch answer returns a list of contactAddUnit carrying the same two values.
 */
using System.Collections.Generic;

using Newtonsoft.Json;

namespace QuataVik
{
    public class AddContactRequest
    {
        public AddContactRequest()
        {
            this.function = FunctionId.FunctionId_AddContact;
        }

        public FunctionId function { get; set; }
        public int packetId { get; set; }
        public string account { get; set; }
        public Contact contact { get; set; }
    }
    public class AddContactAnswer
    {
        public AddContactAnswer()
        {
            this.function = FunctionId.FunctionId_AddContact;
        }

        public FunctionId function { get; set; }

        public int packetId { get; set; }

        public ulong rid { get; set; }

        public string itemId { get; set; }

        public ErrorAnswer error { get; set; }
    }


    public class AddContactsRequest
    {
        public AddContactsRequest()
        {
            this.function = FunctionId.FunctionId_AddContacts;
        }

        public FunctionId function { get; set; }
        public int packetId { get; set; }
        public string account { get; set; }
        public List<Contact> contacts { get; set; }
    }

    /// <summary>
    /// rid of -1 and an empty itemId remain until the values are assigned. rid here is a signed
    /// long, while Contact.rid is a ulong.
    /// </summary>
    public class contactAddUnit
    {
        public contactAddUnit()
        {
            this.rid = -1;
            this.itemId = "";
        }
        public long rid { get; set; }
        public string itemId { get; set; }

    }

    public class AddContactsAnswer
    {
        public AddContactsAnswer()
        {
            this.function = FunctionId.FunctionId_AddContacts;
        }

        public FunctionId function { get; set; }
        public int packetId { get; set; }
        public List<contactAddUnit> contacts { get; set; }
        public ErrorAnswer error { get; set; }
    }

}
