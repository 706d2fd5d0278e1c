/*
 * Wraps a contact, member, department or free-text entry into one list item with an id, display
 * name, email and kind. Three of the constructors then call RefreshShowName, which replaces a
 * contact-type item's name with the global email-to-name lookup when that lookup returns text.
 * Department items carry an email group and its display name, and the two Can... checks decide
 * whether an item can become a recipient.
 */
namespace QuataVik
{
    using System;

    internal class ContactMemberItem
    {
        public ContactMemberItem(string showName, string email)
        {
            this.ShowName = showName.Replace("\n", "");
            // The id hashes the raw name before newlines are stripped, so two names differing only
            // by newlines get different ids.
            this.Id = showName.GetHashCode().ToString();
            this.Email = email;
            this.Type = ContactMemberItemType.Item_Contact;
            this.RefreshShowName();
        }

        /// <summary>
        /// Email stays null here and the name is not refreshed, so a contact-type item built this
        /// way never passes CanBeAddContactToRecipient.
        /// </summary>
        public ContactMemberItem(string showName, ContactMemberItemType type)
        {
            this.ShowName = showName.Replace("\n", "");
            this.Id = showName.GetHashCode().ToString();
            this.Type = type;
        }

        public ContactMemberItem(Contact contact)
        {
            this.Id = contact.itemId;
            this.ShowName = contact.displayName;
            this.Email = contact.email;
            this.Type = ContactMemberItemType.Item_Contact;
            this.RefreshShowName();
        }

        public ContactMemberItem(Member member)
        {
            this.Id = member.GetHashCode().ToString();
            // For example, name "Li" with nickName "Lee" gives "Li(Lee)".
            this.ShowName = string.IsNullOrEmpty(member.nickName) ? member.name : string.Format("{0}({1})", member.name, member.nickName);
            this.Email = member.email;
            this.Type = ContactMemberItemType.Item_Contact;
            this.RefreshShowName();
        }

        public ContactMemberItem(Department department)
        {
            this.Id = department.id;
            this.ShowName = department.name;
            // For departments, Email holds a localized label for display rather than an address.
            this.Email = Globals.ThisAddIn.GetResourceString("Contact_ListView_Department_Text");
            this.Type = ContactMemberItemType.Item_Department;
            this.EmailGroup = department.emailGroup;
            this.EmailGroupDisplayName = department.emailGroupDisplayName;
        }

        public bool Compare(ContactMemberItem item)
        {
            if (this == item)
            {
                return true;
            }
            // Items match on ShowName and Email only; Id is ignored.
            return item != null && StringUtil.StringCompare(this.ShowName, item.ShowName) == 0 && StringUtil.StringCompare(this.Email, item.Email) == 0;
        }

        public bool CanBeAddContactToRecipient()
        {
            //is a contact or a member
            if (this.Type == ContactMemberItemType.Item_Contact && !string.IsNullOrEmpty(this.Email))
            {
                return true;
            }
            return false;
        }

        public bool CanBeAddMailGroupToRecipient()
        {
            return this.Type == ContactMemberItemType.Item_Department && !string.IsNullOrEmpty(this.EmailGroup) && !string.IsNullOrEmpty(this.EmailGroupDisplayName);
        }

        /// <summary>
        /// Returns true only when a non-empty looked-up name replaced ShowName.
        /// </summary>
        public bool RefreshShowName()
        {
            if (this.Type == ContactMemberItemType.Item_Contact)
            {
                string showName = Globals.ThisAddIn.GlobalData.GetDisplayNameFromEmail(Email);
                if (!string.IsNullOrEmpty(showName))
                {
                    this.ShowName = showName;
                    return true;
                }
            }
            return false;
        }

        public string Id { get; private set; }

        // item of list show name, Name(NickName)
        public string ShowName { get; set; }

        public string Email { get; private set; }

        //param for email recipient
        public string EmailGroup { get; private set; }

        //param for email recipient
        public string EmailGroupDisplayName { get; private set; }

        public ContactMemberItemType Type { get; private set; }
    }
}
