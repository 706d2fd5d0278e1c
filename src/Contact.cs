/*
 * Maps contact records between the program's own model and Outlook ContactItem objects.
 * UpdateFromOutlook reads the Outlook item's fixed fields into the named properties and packs
 * every other non-empty field into the externs list as flagged key/value entries. CopyToOutlook
 * walks that list the other way and writes each entry to the Outlook property that its flag and
 * key select. SameToOutlook builds a temporary contact with UpdateFromOutlook and then calls
 * Compare, so the two mappings and the comparison must agree on keys and on the order of entries.
 * RecoverFromOutlook runs the same read, but only for items that carry a server rid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Interop.Outlook;

namespace QuataVik
{
    /// <summary>
    /// Contact model carried in requests and answers. Names, email and mobile are plain properties,
    /// while every other detail travels as a BLKeyValue in externs.
    /// </summary>
    public class Contact
    {
        public string avatarId { get; set; }

        public string displayName { get; set; }
        
        /// <summary>
        /// String id that RecoverFromOutlook fills from the rid stored on the Outlook item.
        /// </summary>
        public string itemId { get; set; }

        /// <summary>
        /// Filled by UpdateFromOutlook from the client id that SyncUtil reads off the Outlook item.
        /// </summary>
        public string outerId { get; set; }

        public string name { get; set; }

        public string firstName { get; set; }
        public string middleName { get; set; }
        public string lastName { get; set; }

        public string email { get; set; }

        public string mobile { get; set; }

        public string remark { get; set; }

        /// <summary>
        /// Numeric id. UpdateFromOutlook stamps its current value onto every BLKeyValue it creates,
        /// and ContactSubscribeAnswer matches contacts by this field.
        /// </summary>
        public ulong rid { get; set; }

        /// <summary>
        /// Flagged key/value entries for every field beyond the named ones. UpdateFromOutlook
        /// replaces this list wholesale. CopyToOutlook and Compare read it in list order, so
        /// position matters, above all for the repeated "mobile" key.
        /// </summary>
        public List<BLKeyValue> externs { get; set; }

        /// <summary>
        /// Empty contact. SameToOutlook starts from one and fills it with UpdateFromOutlook.
        /// </summary>
        public Contact() { }

        /// <summary>
        /// Copies only displayName, name and email from a search result. externs stays null and
        /// every other field keeps its default.
        /// </summary>
        public Contact(SearchContactExUnit contactEx)
        {
            this.displayName = contactEx.displayName;
            this.name = contactEx.name;
            this.email = contactEx.email;
        }

        /// <summary>
        /// Writes this contact into an existing Outlook item and does nothing when item is null.
        /// Fields are set in place, and no save call is made here.
        /// </summary>
        public void CopyToOutlook(ContactItem item)
        {
            if (item != null)
            {
                // FullName is always overwritten, even with null or empty. The first, middle and
                // last names below are written only when non-empty, so an empty part keeps the
                // item's existing value.
                item.FullName = this.name;
                if(!string.IsNullOrEmpty(this.firstName))
                {
                    item.FirstName = this.firstName;
                }
                if (!string.IsNullOrEmpty(this.middleName))
                {
                    item.MiddleName = this.middleName;
                }
                if (!string.IsNullOrEmpty(this.lastName))
                {
                    item.LastName = this.lastName;
                }
                
                // Email1 and the mobile number are overwritten unconditionally with whatever this
                // contact holds.
                item.Email1Address = this.email;
                item.MobileTelephoneNumber = this.mobile;

                // Counts the "mobile" entries seen so far. The n-th one, counting from zero, picks
                // one of eight Outlook phone slots in the same order that UpdateFromOutlook reads
                // them.
                int phonecountor = 0;

                // Entries are applied in list order, so when two entries target the same Outlook
                // property the later one wins.
                foreach (BLKeyValue kv in this.externs)
                {
                    switch (kv.flag)
                    {
                        case BLKeyValueFlag.BLKeyValueFlagEmail:
                            {
                                // Email keys map workEmail to Email2 and backupEmail to Email3.
                                // homeEmail and any other key write nothing.
                                if (0 == StringUtil.StringCompare(kv.key, "workEmail"))
                                {
                                    item.Email2Address = kv.value;
                                }
                                else if (0 == StringUtil.StringCompare(kv.key, "homeEmail"))
                                {

                                }
                                else if (0 == StringUtil.StringCompare(kv.key, "backupEmail"))
                                {
                                    item.Email3Address = kv.value;
                                }
                            }
                            break;
                        case BLKeyValueFlag.BLKeyValueFlagPhone:
                            {
                                // The repeated "mobile" key fills the extra phone slots by
                                // position: the first goes to Business2, the second to Home2, and
                                // so on, with Pager as the eighth.
                                if (0 == StringUtil.StringCompare(kv.key, "mobile"))
                                {
                                    // Example: three mobile entries A, B and C land in Business2,
                                    // Home2 and HomeFax. From the ninth entry on, no case matches
                                    // and the value is not written, though the counter still
                                    // advances.
                                    switch (phonecountor)
                                    {
                                        case 0:
                                            {
                                                item.Business2TelephoneNumber = kv.value;
                                            }
                                            break;
                                        case 1:
                                            {
                                                item.Home2TelephoneNumber = kv.value;   
                                            }
                                            break;
                                        case 2:
                                            {
                                                item.HomeFaxNumber = kv.value;
                                            }
                                            break;
                                        case 3:
                                            {
                                                item.AssistantTelephoneNumber = kv.value;
                                            }
                                            break;
                                        case 4:
                                            {
                                                item.CarTelephoneNumber = kv.value;  
                                            }
                                            break;
                                        case 5:
                                            {
                                                item.CompanyMainTelephoneNumber = kv.value;
                                            }
                                            break;
                                        case 6:
                                            {
                                                item.RadioTelephoneNumber = kv.value;
                                            }
                                            break;
                                        case 7:
                                            {
                                                item.PagerNumber = kv.value;
                                            }
                                            break;
                                    }
                                    phonecountor ++;
                                }
                                else if (0 == StringUtil.StringCompare(kv.key, "homePhone"))
                                {
                                    item.HomeTelephoneNumber = kv.value;
                                }
                                else if (0 == StringUtil.StringCompare(kv.key, "workPhone"))
                                {
                                    item.BusinessTelephoneNumber = kv.value;
                                }
                                else if (0 == StringUtil.StringCompare(kv.key, "bussinessFax"))
                                {
                                    item.BusinessFaxNumber = kv.value;
                                }
                            }
                            break;
                        
                        // Addresses are written as single strings. The key spelling
                        // bussinessAddress must match the key that UpdateFromOutlook emits.
                        case BLKeyValueFlag.BLKeyValueFlagAddress:
                            {
                                if (0 == StringUtil.StringCompare(kv.key, "homeAddress"))
                                {
                                    item.HomeAddress = kv.value;
                                }
                                else if (0 == StringUtil.StringCompare(kv.key, "bussinessAddress"))
                                {
                                    item.BusinessAddress = kv.value;
                                }
                            }
                            break;

                        case BLKeyValueFlag.BLKeyValueFlagDate:
                            {
                                // Dates travel as text, and TryParse turns them back into a
                                // DateTime. A value that fails to parse leaves the item's date as
                                // it was.
                                if (0 == StringUtil.StringCompare(kv.key, "birthday"))
                                {
                                    DateTime dt;
                                    if (System.DateTime.TryParse(kv.value, out dt))
                                    {
                                        item.Birthday = dt;
                                    }
                                }
                                else if (0 == StringUtil.StringCompare(kv.key, "anniversary"))
                                {
                                    DateTime dt;
                                    if (System.DateTime.TryParse(kv.value, out dt))
                                    {
                                        item.Anniversary = dt;
                                    }
                                }
                            }
                            break;

                        case BLKeyValueFlag.BLKeyValueFlagWork:
                            {
                                if (0 == StringUtil.StringCompare(kv.key, "companyName"))
                                {
                                    item.CompanyName = kv.value;
                                }
                                else if (0 == StringUtil.StringCompare(kv.key, "department"))
                                {
                                    item.Department = kv.value;
                                }
                                else if (0 == StringUtil.StringCompare(kv.key, "title"))
                                {
                                    item.JobTitle = kv.value;
                                }
                            }
                            break;

                        // The IM and home-page flags ignore the key, so any entry with these flags
                        // overwrites IMAddress or PersonalHomePage, whatever key it carries.
                        case BLKeyValueFlag.BLKeyValueFlagIM:
                            {
                                item.IMAddress = kv.value;
                            }
                            break;

                        case BLKeyValueFlag.BLKeyValueFlagHome:
                            {
                                item.PersonalHomePage = kv.value;
                            }
                            break;

                        // Phone-extension entries, and any flag not listed above, write nothing.
                        case BLKeyValueFlag.BLKeyValueFlagPhoneExt:
                            {
                            }
                            break;

                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Reads the item into a fresh Contact and compares it with this one. A null item yields
        /// false. The fresh contact's rid is zero, so the externs it builds carry rid zero.
        /// </summary>
        public bool SameToOutlook(ContactItem item)
        {
            if (item != null)
            {
                Contact itemContact = new Contact();
                itemContact.UpdateFromOutlook(item);

                return Compare(itemContact);
            }
            return false;
        }

        /// <summary>
        /// Compares the six named strings through StringUtil.StringCompare, then compares externs
        /// element by element. itemId, outerId, rid, displayName, remark and avatarId take no part
        /// in the result.
        /// </summary>
        public bool Compare(Contact otherContact)
        {
            if (otherContact == this)
                return true;

            if (otherContact != null &&
                0 == StringUtil.StringCompare(otherContact.name, this.name) &&
                0 == StringUtil.StringCompare(otherContact.firstName, this.firstName) &&
                0 == StringUtil.StringCompare(otherContact.middleName, this.middleName) &&
                0 == StringUtil.StringCompare(otherContact.lastName, this.lastName) &&
                0 == StringUtil.StringCompare(otherContact.email, this.email) &&
                0 == StringUtil.StringCompare(otherContact.mobile, this.mobile))
            {
                // The reference test also covers both lists being null. Otherwise both lists must
                // be non-null with equal counts, and entries are compared by position, so the same
                // entries in a different order count as different. One null list makes the result
                // false.
                if (otherContact.externs == this.externs)
                {
                    return true;
                }
                if (otherContact.externs != null && this.externs != null &&
                    otherContact.externs.Count == this.externs.Count)
                {
                    for (int i = 0; i != otherContact.externs.Count; i++)
                    {
                        if (!otherContact.externs[i].Compare(this.externs[i]))
                        {
                            return false;
                        }
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Overwrites the named fields and outerId from the Outlook item and rebuilds externs from
        /// scratch. A null item leaves everything unchanged. Entries are created only for non-empty
        /// Outlook fields, so clearing a field in Outlook drops its entry. displayName, remark,
        /// avatarId, itemId and rid are not touched.
        /// </summary>
        public void UpdateFromOutlook(ContactItem item)
        {
            if (item != null)
            {
                this.name = item.FullName;
                this.firstName = item.FirstName;
                this.middleName = item.MiddleName;
                this.lastName = item.LastName;

                this.email = item.Email1Address;
                this.mobile = item.MobileTelephoneNumber;

                this.outerId = SyncUtil.GetOutlookNativeItemClientId(item);

                // The order of the entries below is fixed, and Compare depends on it because it
                // compares externs by position.
                List<BLKeyValue> kvList = new List<BLKeyValue>();
                if (!string.IsNullOrEmpty(item.Email2Address))
                {
                    kvList.Add(new BLKeyValue(BLKeyValueFlag.BLKeyValueFlagEmail, "workEmail", item.Email2Address, this.rid));
                }
                if (!string.IsNullOrEmpty(item.Email3Address))
                {
                    kvList.Add(new BLKeyValue(BLKeyValueFlag.BLKeyValueFlagEmail, "backupEmail", item.Email3Address, this.rid));
                }

                // All eight extra phone slots are emitted under the key "mobile", in the order
                // CopyToOutlook assigns them. Empty slots are skipped, so the positions close up.
                // If only Home2 and Car are set, they become the first and second mobile entries,
                // and CopyToOutlook would then write them to Business2 and Home2.
                if (!string.IsNullOrEmpty(item.Business2TelephoneNumber))
                {
                    kvList.Add(new BLKeyValue(BLKeyValueFlag.BLKeyValueFlagPhone, "mobile", item.Business2TelephoneNumber, this.rid));
                }
                if (!string.IsNullOrEmpty(item.Home2TelephoneNumber))
                {
                    kvList.Add(new BLKeyValue(BLKeyValueFlag.BLKeyValueFlagPhone, "mobile", item.Home2TelephoneNumber, this.rid));
                }
                if (!string.IsNullOrEmpty(item.HomeFaxNumber))
                {
                    kvList.Add(new BLKeyValue(BLKeyValueFlag.BLKeyValueFlagPhone, "mobile", item.HomeFaxNumber, this.rid));
                }
                if (!string.IsNullOrEmpty(item.AssistantTelephoneNumber))
                {
                    kvList.Add(new BLKeyValue(BLKeyValueFlag.BLKeyValueFlagPhone, "mobile", item.AssistantTelephoneNumber, this.rid));
                }
                if (!string.IsNullOrEmpty(item.CarTelephoneNumber))
                {
                    kvList.Add(new BLKeyValue(BLKeyValueFlag.BLKeyValueFlagPhone, "mobile", item.CarTelephoneNumber, this.rid));
                }
                if (!string.IsNullOrEmpty(item.CompanyMainTelephoneNumber))
                {
                    kvList.Add(new BLKeyValue(BLKeyValueFlag.BLKeyValueFlagPhone, "mobile", item.CompanyMainTelephoneNumber, this.rid));
                }
                if (!string.IsNullOrEmpty(item.RadioTelephoneNumber))
                {
                    kvList.Add(new BLKeyValue(BLKeyValueFlag.BLKeyValueFlagPhone, "mobile", item.RadioTelephoneNumber, this.rid));
                }
                if (!string.IsNullOrEmpty(item.PagerNumber))
                {
                    kvList.Add(new BLKeyValue(BLKeyValueFlag.BLKeyValueFlagPhone, "mobile", item.PagerNumber, this.rid));
                }
                if (!string.IsNullOrEmpty(item.HomeTelephoneNumber))
                {
                    kvList.Add(new BLKeyValue(BLKeyValueFlag.BLKeyValueFlagPhone, "homePhone", item.HomeTelephoneNumber, this.rid));
                }
                if (!string.IsNullOrEmpty(item.BusinessTelephoneNumber))
                {
                    kvList.Add(new BLKeyValue(BLKeyValueFlag.BLKeyValueFlagPhone, "workPhone", item.BusinessTelephoneNumber, this.rid));
                }
                if (!string.IsNullOrEmpty(item.BusinessFaxNumber))
                {
                    kvList.Add(new BLKeyValue(BLKeyValueFlag.BLKeyValueFlagPhone, "bussinessFax", item.BusinessFaxNumber, this.rid));
                }

                if (!string.IsNullOrEmpty(item.HomeAddress))
                {
                    kvList.Add(new BLKeyValue(BLKeyValueFlag.BLKeyValueFlagAddress, "homeAddress", item.HomeAddress, this.rid));
                }
                if (!string.IsNullOrEmpty(item.BusinessAddress))
                {
                    kvList.Add(new BLKeyValue(BLKeyValueFlag.BLKeyValueFlagAddress, "bussinessAddress", item.BusinessAddress, this.rid));
                }

                // Dates equal to DateTime.MinValue, DateTime.MaxValue or 4501-01-01 are left out.
                // Any other date becomes zero-padded year-month-day text with the time dropped:
                // year 1990, month 3, day 7 gives "1990-03-07".
                if (item.Birthday != DateTime.MinValue && item.Birthday != DateTime.MaxValue && item.Birthday != new DateTime(4501,1,1))
                {
                    kvList.Add(new BLKeyValue(BLKeyValueFlag.BLKeyValueFlagDate, "birthday",string.Format("{0:0000}-{1:00}-{2:00}", item.Birthday.Year, item.Birthday.Month, item.Birthday.Day), this.rid));
                }
                if (item.Anniversary != DateTime.MinValue && item.Anniversary != DateTime.MaxValue && item.Anniversary != new DateTime(4501, 1, 1))
                {
                    kvList.Add(new BLKeyValue(BLKeyValueFlag.BLKeyValueFlagDate, "anniversary", string.Format("{0:0000}-{1:00}-{2:00}", item.Anniversary.Year, item.Anniversary.Month, item.Anniversary.Day), this.rid));
                }

                if (!string.IsNullOrEmpty(item.CompanyName))
                {
                    kvList.Add(new BLKeyValue(BLKeyValueFlag.BLKeyValueFlagWork, "companyName", item.CompanyName, this.rid));
                }
                if (!string.IsNullOrEmpty(item.Department))
                {
                    kvList.Add(new BLKeyValue(BLKeyValueFlag.BLKeyValueFlagWork, "department", item.Department, this.rid));
                }
                if (!string.IsNullOrEmpty(item.JobTitle))
                {
                    kvList.Add(new BLKeyValue(BLKeyValueFlag.BLKeyValueFlagWork, "title", item.JobTitle, this.rid));
                }
                // The IM address is stored under the key imQQ and the home page under homepage.
                // CopyToOutlook reads these two flags without checking the key.
                if (!string.IsNullOrEmpty(item.IMAddress))
                {
                    kvList.Add(new BLKeyValue(BLKeyValueFlag.BLKeyValueFlagIM, "imQQ", item.IMAddress, this.rid));
                }
                if (!string.IsNullOrEmpty(item.PersonalHomePage))
                {
                    kvList.Add(new BLKeyValue(BLKeyValueFlag.BLKeyValueFlagHome, "homepage", item.PersonalHomePage, this.rid));
                }

                // Assigned only after the list is complete, replacing any previous list.
                this.externs = kvList;
                
            }
        }

        /// <summary>
        /// Fills this contact from an Outlook item only when the item carries a non-empty server
        /// rid from SyncUtil. That string becomes itemId, and then UpdateFromOutlook runs. With no
        /// rid, or with a null item, nothing changes.
        /// </summary>
        public void RecoverFromOutlook(ContactItem item)
        {
            if (item != null)
            {
                string tempRid = SyncUtil.GetOutlookNativeItemServerRid(item);
                if (!string.IsNullOrEmpty(tempRid))
                {
                    this.itemId = tempRid;
                    UpdateFromOutlook(item);
                }
            }
        }
    }
}
