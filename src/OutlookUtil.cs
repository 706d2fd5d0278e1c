/*
 * Helpers that an Outlook add-in uses to find the item being edited, list the user's mail folders,
 * test whether cached COM objects are still alive, import ICS files as appointments, convert a
 * mail to an EML stream and locate or create sync folders. Folder listing shares static state:
 * AllCurrentMailFolders fills an exclusion list and a path-to-type map once per process through
 * CheckNonUserDefineFolder, and EnumerateAllMailFolders and GetFolderType read them afterwards.
 * The user's account is matched by GetUserAccount, and AllCurrentMailFolders and RefreshFolder
 * both rely on that match. Failures from the Outlook object model are mostly logged through Trace
 * and turned into null, false or an empty result rather than rethrown.
 */
using QuataVik.SyncService;
using Microsoft.Office.Interop.Outlook;
using Outlook = Microsoft.Office.Interop.Outlook;
using Exception = System.Exception;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Security.Permissions;
using System.Text;
using System.Windows.Forms;

namespace QuataVik
{
    class OutlookUtil
    {
        /// <summary>
        /// Schema name in the form PropertyAccessor accepts for a string named property in an
        /// internet-header property set.
        /// </summary>
        public static string PS_INTERNET_HEADERS = "http://schemas.microsoft.com/mapi/string/{00020386-0000-0000-C000-000000000046}/x-aliyun-realfrom";

        // 似需隐藏的文件夹
        private static List<string> NON_SERVER_MAILFOLDERS = new List<string>();
        // 特殊目录
        private static Dictionary<string, string> SPECIAL_FOLDER_LIST = new Dictionary<string, string>();
        /// <summary>
        /// Set after AllCurrentMailFolders has run CheckNonUserDefineFolder for every
        /// OlDefaultFolders value, so the two collections above are built only once per process.
        /// </summary>
        private static bool NON_USER_DEFINE_FOLDER_CHECKED = false;


        /// <summary>
        /// 解决获取编辑email时，偶先COM报错问题。复现场景：打开email后，点击other item。
        /// https://support.microsoft.com/en-us/help/976832/you-receive-a-catastrophicfailure-error-message-when-an-add-in-requests-outlook-item-properties-during-an-outlook-session
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        public static MailItem GetEditingMailItem()
        {
            // Stays null when the active window is an inspector holding another item type, or when
            // no inline response can be read.
            MailItem editingItem = null;
            // An open inspector wins. When one is active, the explorer's inline reply is never
            // consulted.
            Inspector inspector = Globals.ThisAddIn.Application.ActiveInspector();
            if (inspector != null)
            {
                editingItem = inspector.CurrentItem as MailItem;
            }
            else
            {
                Explorer explorer = Globals.ThisAddIn.Application.ActiveExplorer();
                // HandleProcessCorruptedStateExceptions on the method is what lets this catch see
                // an AccessViolationException raised by the COM call on .NET Framework 4 and
                // later; without it the process would end.
                try { 
                    if (explorer.ActiveInlineResponse != null && explorer.ActiveInlineResponse is MailItem)
                    {
                        editingItem = explorer.ActiveInlineResponse as MailItem;
                    }
                }catch(AccessViolationException ex)
                {
                    editingItem = null;
                }
            }
            return editingItem;
        }
        /// <summary>
        /// 解决获取编辑email时，偶先COM报错问题。复现场景：打开email后，点击other item。
        /// https://support.microsoft.com/en-us/help/976832/you-receive-a-catastrophicfailure-error-message-when-an-add-in-requests-outlook-item-properties-during-an-outlook-session'
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        public static AppointmentItem GetEditingAppointmentItem()
        {
            // Same lookup as GetEditingMailItem, but for appointments: the inspector's current
            // item first, then the explorer's inline response, with access violations turned into
            // null.
            AppointmentItem editingItem = null;
            Inspector inspector = Globals.ThisAddIn.Application.ActiveInspector();
            if (inspector != null)
            {
                editingItem = inspector.CurrentItem as AppointmentItem;
            }
            else
            {
                Explorer explorer = Globals.ThisAddIn.Application.ActiveExplorer();
                try { 
                    if (explorer.ActiveInlineResponse != null && explorer.ActiveInlineResponse is AppointmentItem)
                    {
                        editingItem = explorer.ActiveInlineResponse as AppointmentItem;
                    }
                }catch(AccessViolationException ex)
                {
                    editingItem = null;
                }
            }
            return editingItem;
        }
        /// <summary>
        /// 解决获取编辑contact时，偶先COM报错问题。复现场景：打开email后，点击other item。
        /// https://support.microsoft.com/en-us/help/976832/you-receive-a-catastrophicfailure-error-message-when-an-add-in-requests-outlook-item-properties-during-an-outlook-session
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        public static ContactItem GetEditingContactItem()
        {
            // Uses the active inspector's item when it is a contact. Otherwise it falls back to
            // the explorer branch below, whose access violations also yield null.
            ContactItem editingItem = null;
            Inspector inspector = Globals.ThisAddIn.Application.ActiveInspector();
            if (inspector != null)
            {
                editingItem = inspector.CurrentItem as ContactItem;
            }
            else
            {
                Explorer explorer = Globals.ThisAddIn.Application.ActiveExplorer();
                try { 
                    if (explorer.ActiveInlineResponse != null && explorer.ActiveInlineResponse is AppointmentItem)
                    {
                        editingItem = explorer.ActiveInlineResponse as ContactItem;
                    }
                }catch(AccessViolationException ex)
                {
                    editingItem = null;
                }
            }
            return editingItem;
        }


        /// <summary>
        /// Returns the SMTP address of each account in the MAPI profile, in the order the Accounts
        /// collection enumerates them. Duplicates are kept, and the result is an empty list when
        /// the collection is null.
        /// </summary>
        public static List<string> GetOutlookCurrentEmails()
        {
            Accounts mailAccounts = Globals.ThisAddIn.Application.GetNamespace("MAPI").Accounts;
            if (mailAccounts != null)
            {
                List<string> list = new List<string>();
                foreach (Account account in mailAccounts)
                {
                    list.Add(account.SmtpAddress);
                }

                return list;
            }

            return new List<string>(0);
        }

        /// <summary>
        /// Only Exchange and Exchange ActiveSync accounts count. With no email given, the first
        /// such account makes the result true. With an email, that account's SMTP address must
        /// match through StringUtil.StringCompare.
        /// </summary>
        public static bool HasExchangeEmail(string email = null)
        {
            Accounts mailAccounts = Globals.ThisAddIn.Application.GetNamespace("MAPI").Accounts;
            if (mailAccounts != null)
            {
                foreach (Account account in mailAccounts)
                {
                    if (account.AccountType == OlAccountType.olEas || account.AccountType == OlAccountType.olExchange)
                    {
                        if (string.IsNullOrEmpty(email))
                        {
                            return true;
                        }

                        if (StringUtil.StringCompare(email, account.SmtpAddress) == 0)
                        {
                            return true;
                        }
                    }
                }

            }

            return false;
        }

        public static bool CheckFolderIsHidden(Outlook.Folder folder)
        {
            try
            {
                // Reads a boolean MAPI property by its proptag (type code 000B) and treats a true
                // value as hidden.
                if (folder.PropertyAccessor.GetProperty("http://schemas.microsoft.com/mapi/proptag/0x10F4000B"))
                {
                    return true;
                }

                return false;
            }
            catch (COMException ex)
            {
                // A folder whose property is missing or unreadable is treated as visible, so
                // enumeration still includes it.
                Trace.WriteLine(ex, "checkFolderHidden COMException");
                return false;
            }
            catch (Exception e)
            {
                Trace.WriteLine(e, "checkFolderHidden Exception");
                return false;
            }
        }

        /// <summary>
        /// Depends on SPECIAL_FOLDER_LIST, which is filled only by CheckNonUserDefineFolder. Before
        /// AllCurrentMailFolders has run, every folder reports "UserDefine".
        /// </summary>
        public static String GetFolderType(Outlook.Folder folder)
        {
            if (SPECIAL_FOLDER_LIST.ContainsKey(folder.FolderPath))
            {
                return SPECIAL_FOLDER_LIST[folder.FolderPath];
            }

            return "UserDefine";
        }

        /// <summary>
        /// Walks the tree depth-first and appends each folder before its children. It skips any
        /// folder whose display name is in NON_SERVER_MAILFOLDERS and any hidden folder, together
        /// with everything below it. The matching is by name only, so a user folder sharing a name
        /// with an excluded default folder is dropped as well.
        /// </summary>
        public static void EnumerateAllMailFolders(Outlook.Folder folder, string path, ref List<Outlook.Folder> mailFolderList)
        {
            if (NON_SERVER_MAILFOLDERS.Contains(folder.Name))
            {
                return;
            }

            if (CheckFolderIsHidden(folder))
            {
                return;
            }

            // The starting folder (the store root, whose FolderPath equals path) is walked but not
            // added to the list.
            if (folder.FolderPath.Equals(path) == false)
            {
                mailFolderList.Add(folder);
            }

            Folders childFolders = folder.Folders;
            if (childFolders.Count > 0)
            {
                foreach (Outlook.Folder childFolder in childFolders)
                {
                    // Only mail-type children are descended into, so calendar, contact and task
                    // subtrees and their contents never appear in the list.
                    if (childFolder.DefaultItemType == OlItemType.olMailItem && NON_SERVER_MAILFOLDERS.Contains(childFolder.Name) == false)
                    {
                        EnumerateAllMailFolders(childFolder, path, ref mailFolderList);
                    }
                }
            }
        }

        /// <summary>
        /// Sorts one default folder into one of two groups. The six mail defaults listed in the
        /// first switch get a type label keyed by folder path. Any other default folder that holds
        /// mail items has its display name added to the exclusion list used during enumeration.
        /// </summary>
        public static void CheckNonUserDefineFolder(OlDefaultFolders defaultFolder)
        {
            try
            {
                
                // GetDefaultFolder throws for enum values the store does not support. The outer
                // catch absorbs this, so the loop in AllCurrentMailFolders can pass every enum
                // value.
                MAPIFolder tmpFolder = Globals.ThisAddIn.Application.Session.GetDefaultFolder(defaultFolder);

                switch (defaultFolder)
                {
                    case OlDefaultFolders.olFolderOutbox:
                    case OlDefaultFolders.olFolderDeletedItems:
                    case OlDefaultFolders.olFolderSentMail:
                    case OlDefaultFolders.olFolderInbox:
                    case OlDefaultFolders.olFolderDrafts:
                    case OlDefaultFolders.olFolderJunk:
                        break;
                    // Reached for non-mail defaults such as the calendar too, but only folders
                    // whose DefaultItemType is mail are recorded, so those others are ignored.
                    default:
                        {
                            if (tmpFolder != null && tmpFolder.DefaultItemType == OlItemType.olMailItem)
                            {
                                if (!NON_SERVER_MAILFOLDERS.Contains(tmpFolder.Name))
                                {
                                    NON_SERVER_MAILFOLDERS.Add(tmpFolder.Name);
                                }
                            }

                            return;
                        }
                }

                // A path that already has a label keeps it, so the first default folder mapped to
                // a path decides its type.
                if (tmpFolder != null && tmpFolder.DefaultItemType == OlItemType.olMailItem &&
                    !SPECIAL_FOLDER_LIST.ContainsKey(tmpFolder.FolderPath))
                {
                    string folderType = "UserDefine";
                    switch (defaultFolder)
                    {
                        case OlDefaultFolders.olFolderDeletedItems:
                            folderType = "DELETED";
                            break;
                        // Outbox and Sent Items share the "SENT" label.
                        case OlDefaultFolders.olFolderOutbox:
                        case OlDefaultFolders.olFolderSentMail:
                            folderType = "SENT";
                            break;
                        case OlDefaultFolders.olFolderInbox:
                            folderType = "INBOX";
                            break;
                        case OlDefaultFolders.olFolderDrafts:
                            folderType = "DRAFTS";
                            break;
                        case OlDefaultFolders.olFolderJunk:
                            folderType = "JUNK";
                            break;
                        default:
                            break;
                    }

                    SPECIAL_FOLDER_LIST[tmpFolder.FolderPath] = folderType;
                }

            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex, "CheckNonUserDefineFolder Exception");
            }
        }

        /// <summary>
        /// Returns the mail folders under the root of the user's delivery store, excluding the root
        /// itself, excluded default folders and hidden folders.
        /// </summary>
        public static List<Outlook.Folder> AllCurrentMailFolders()
        {
            if (!NON_USER_DEFINE_FOLDER_CHECKED)
            {
                // CheckNonUserDefineFolder catches all of its own exceptions, so this loop always
                // completes and the flag is set even when some defaults are unavailable.
                foreach (OlDefaultFolders defaultFolder in System.Enum.GetValues(typeof(OlDefaultFolders)))
                {
                    CheckNonUserDefineFolder(defaultFolder);
                }

                NON_USER_DEFINE_FOLDER_CHECKED = true;
            }

            // When no account matches the user name, there are no mail folders to list.
            Account account = GetUserAccount(Globals.ThisAddIn.GlobalData.UserName);
            if (account == null)
            {
                return new List<Outlook.Folder>();
            }

            // DeliveryStore is the store where this account's incoming mail lands, so folders from
            // other stores in the profile are not listed.
            Outlook.Folder rootFolder = account.DeliveryStore.GetRootFolder() as Outlook.Folder;

            string path = rootFolder.FolderPath;
            List<Outlook.Folder> mailFolderList = new List<Outlook.Folder>();
            EnumerateAllMailFolders(rootFolder, path, ref mailFolderList);

            return mailFolderList;
        }

        /// <summary>
        /// Opens an address with the system's URL opener. Mono's shell execute does not hand URLs
        /// to one, so there xdg-open is asked directly.
        /// </summary>
        public static void OpenUrl(string url)
        {
            if (Environment.OSVersion.Platform == PlatformID.Unix)
            {
                Process.Start("xdg-open", url);
            }
            else
            {
                Process.Start(url);
            }
        }

        /// <summary>
        /// True only for a live form whose handle belongs to another thread. A null or disposed
        /// form returns false, so the caller calls it directly instead of marshalling to a dead
        /// form.
        /// </summary>
        public static bool FormInvokeRequired(Form form)
        {
            if (FormDisposed(form))
            {
                return false;
            }

            if (form.InvokeRequired == false)
            {
                return false;
            }

            return true;
        }

        public static bool FormDisposed(Form form)
        {
            if (form == null || form.IsDisposed)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Probes a cached folder by touching its Items property. Any exception marks the COM
        /// object as stale, and the ref is cleared so the caller cannot keep using it. A null
        /// folder also counts as removed.
        /// </summary>
        public static bool FolderItemIsRemoved(ref MAPIFolder folder)
        {
            try
            {
                if (folder == null)
                {
                    return true;
                }

                var items = folder.Items;
                return false;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex, "FolderItemIsRemoved Failed");

                folder = null;
                return true;
            }
        }

        /// <summary>
        /// Same probe as FolderItemIsRemoved, but reading FullName. A deleted or detached contact
        /// throws, is reported as removed and the reference is set to null.
        /// </summary>
        public static bool ContactItemIsRemoved(ref ContactItem item)
        {
            try
            {
                if (item == null)
                {
                    return true;
                }

                var fullName = item.FullName;
                return false;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex, "ContactItemIsRemoved Failed");

                item = null;
                return true;
            }
        }

        /// <summary>
        /// Reports whether any open inspector shows the same contact. CompareEntryIDs is used
        /// rather than string equality because one item can have entry ID strings that differ but
        /// still refer to it.
        /// </summary>
        public static bool ConactHasInspector(ContactItem contactItem)
        {
            bool hasInspector = false;
            try
            {
                // An unsaved contact has no EntryID and so can never match an open inspector.
                if (contactItem == null || string.IsNullOrEmpty(contactItem.EntryID))
                {
                    return hasInspector;
                }
                foreach (Inspector inspector in Globals.ThisAddIn.Application.Inspectors)
                {
                    var inspectorContactItem = inspector.CurrentItem as ContactItem;
                    if (inspectorContactItem != null && !string.IsNullOrEmpty(inspectorContactItem.EntryID))
                    {
                        hasInspector =
                            Globals.ThisAddIn.Application.Session.CompareEntryIDs(inspectorContactItem.EntryID,
                                contactItem.EntryID);
                        if (hasInspector)
                        {
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception part way through returns whatever hasInspector held at that point,
                // which is false unless a match was already found.
                Trace.WriteLine(ex, "ConactHasInspector Exception");
            }

            return hasInspector;
        }

        /// <summary>
        /// Probe by reading Body. Failure clears the reference and reports the appointment as
        /// removed.
        /// </summary>
        public static bool AppointmentItemIsRemoved(ref AppointmentItem item)
        {
            try
            {
                if (item == null)
                {
                    return true;
                }

                var body = item.Body;
                return false;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex, "AppointmentItemIsRemoved Failed");
                item = null;
                return true;
            }
        }

        /// <summary>
        /// Imports an ICS file as an appointment, moves it into folder when that is not the default
        /// calendar, and saves it. It returns the last item imported, or null on failure. The
        /// Outlook calendar option ExtractOrganizedMeetings is forced to 1 for the import and set
        /// back to its previous value in the finally block.
        /// </summary>
        public static AppointmentItem LoadICS(string icsLocalPath, MAPIFolder folder, bool removeWhenSuccess = true)
        {
            // The first four characters of the application version name the Office registry key.
            // For example, "16.0.1234.1000" gives "16.0".
            string version = ThisAddIn.GetAppicationVersion().Substring(0, 4);
            string registKey = $"Software\\Microsoft\\Office\\{version}\\Outlook\\Options\\Calendar";
            // CreateSubKey opens the key, or creates it when missing. If the value did not exist,
            // oldValue is 0 and the finally block writes 0 back.
            RegistryKey register = Registry.CurrentUser.CreateSubKey(registKey);
            int oldValue = (int)register.GetValue("ExtractOrganizedMeetings", 0);
            register.SetValue("ExtractOrganizedMeetings", 1, RegistryValueKind.DWord);

            List<string> icsLocalPathList = new List<string>();
            // The server file may be split here into several ICS files, whose paths are added to
            // icsLocalPathList and opened one by one.
            SyncUtil.FormatICSFromServer(icsLocalPath, icsLocalPathList);
            AppointmentItem item = null;
            try
            {
                NameSpace session = Globals.ThisAddIn.Application.GetNamespace("MAPI");
                foreach (string ics in icsLocalPathList)
                {
                    // OpenSharedItem returns a MeetingItem for an invitation or an AppointmentItem
                    // for a plain event. Any other type is skipped and its file is left on disk.
                    object sharedItem = session.OpenSharedItem(ics);
                    MeetingItem meetingItem = sharedItem as MeetingItem;
                    if (meetingItem != null)
                    {
                        // 与服务端保持一致。非激活状态，在不能获取到最新的关联会议.
                        AppointmentItem appointmentItemAssotiate = meetingItem.GetAssociatedAppointment(true);
                        if (appointmentItemAssotiate != null)
                        {
                            SyncUtil.InsertMissingMessageFromICS(appointmentItemAssotiate, ics);
                            appointmentItemAssotiate.ResponseRequested = true;
                            // A file is deleted only once an appointment has been obtained from
                            // it, so a failed file stays for inspection or a retry.
                            if (removeWhenSuccess)
                            {
                                File.Delete(ics);
                            }

                            // Each successful file overwrites item, so with several files only the
                            // last appointment is moved, saved and returned.
                            item = appointmentItemAssotiate;
                        }

                        continue;
                    }

                    AppointmentItem appointmentItem = sharedItem as AppointmentItem;
                    if (appointmentItem != null)
                    {
                        if (removeWhenSuccess)
                        {
                            File.Delete(ics);
                        }

                        item = appointmentItem;
                        continue;
                    }
                }

                // CompareFolders returns -1 when folder is null, so a null target also leads into
                // the move branch.
                if (item != null && OutlookUtil.CompareFolders(folder, Globals.ThisAddIn.Application.Session
                       .GetDefaultFolder(OlDefaultFolders.olFolderCalendar)) != 0)
                {
                    // Move returns the item in the new folder. The original is gone with the move,
                    // and the returned item is the one handled from here on.
                    AppointmentItem newItem = item.Move(folder) as AppointmentItem;
                    if (newItem != null)
                    {
                        item = newItem;
                        if (IsMeeting(item))
                        {
                            string currentSubject = item.Subject;
                            // Removes everything up to and including the first colon. For example,
                            // "Updated: Weekly sync" becomes " Weekly sync" with its leading space
                            // kept. With no colon, IndexOf gives -1 and Substring(0) leaves the
                            // subject unchanged.
                            int index = currentSubject.IndexOf(":");
                            string newSubject = currentSubject.Substring(index + 1);
                            item.Subject = newSubject;
                        }
                    }
                }

                if (item != null)
                {
                    if (item.IsRecurring == false)
                    {
                        // TimeSpan.Days counts whole days. An end 30 hours ago gives 1 and turns
                        // the reminder off, while 20 hours ago gives 0 and keeps it.
                        if ((DateTime.Now - item.End).Days >= 1)
                        {
                            item.ReminderSet = false;
                        }
                    }

                    Trace.WriteLine(string.Format("LoadICS isRecurring={0} end={1} subject={2}", item.IsRecurring, item.End, item.Subject));
                    item.Save();
                }

                return item;
            }
            catch (Exception ex)
            {
                // Errors are only logged, and the method then falls through to return null.
                Trace.WriteLine(string.Format("LoadICS {0} errorMessage {1}", icsLocalPath, ex.Message));
            }
            finally
            {
                register.SetValue("ExtractOrganizedMeetings", oldValue, RegistryValueKind.DWord);
                register.Close();
            }

            return null;
        }

        /// <summary>
        /// Any meeting status other than olNonMeeting counts as a meeting, including received and
        /// cancelled ones. A property read that throws yields false.
        /// </summary>
        public static bool IsMeeting(AppointmentItem item)
        {
            try
            {
                if (item.MeetingStatus != OlMeetingStatus.olNonMeeting)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex, "IsMeeting Failed");
            }

            return false;
        }


        /// <summary>
        /// True when email equals the organizer's address, a recipient's address, or the address of
        /// a recipient's address entry. The comparisons use object.Equals, which for strings is
        /// exact and case-sensitive. A non-meeting or an empty email gives false.
        /// </summary>
        public static bool IsMeetingBelongUser(AppointmentItem item, string email)
        {
            try
            {
                if (IsMeeting(item))
                {
                    if (string.IsNullOrEmpty(email) == false)
                    {
                        AddressEntry organizer = item.GetOrganizer();
                        if (organizer != null && object.Equals(organizer.Address, email))
                        {
                            return true;
                        }

                        foreach (Recipient tmpRecipient in item.Recipients)
                        {
                            if (tmpRecipient != null)
                            {
                                if (object.Equals(tmpRecipient.Address, email))
                                {
                                    return true;
                                }

                                if (tmpRecipient.AddressEntry != null &&
                                    object.Equals(tmpRecipient.AddressEntry.Address, email))
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex, "IsMeetingBelongUser Failed");
            }

            return false;
        }

        /// <summary>
        /// Converts the mail to RFC 822 MIME through the MAPI IConverterSession COM object, with
        /// quoted-printable encoding and SMTP addresses.
        /// </summary>
        public static Stream GetEmlStream(MailItem item)
        {
            MAPIMessageConverter.IConverterSession conv =
               (MAPIMessageConverter.IConverterSession)Activator.CreateInstance(
                   Type.GetTypeFromCLSID(MAPIMessageConverter.CLSID_IConverterSession));
            if (conv != null)
            {
                conv.SetEncoding(MAPIMessageConverter.ENCODINGTYPE.IET_QP);
                conv.SetSaveFormat(MAPIMessageConverter.MIMESAVETYPE.SAVE_RFC822);
                var comStream = new ComMemoryStream();

                // A nonzero HRESULT from the conversion is raised as an ArgumentException instead
                // of returning a partial stream.
                if (conv.MAPIToMIMEStm((MAPIMessageConverter.IMessage)item.MAPIOBJECT,
                        comStream, MAPIMessageConverter.MAPITOMIMEFLAGS.CCSF_SMTP) != 0)
                {
                    throw new ArgumentException("There are some invalid COM arguments");
                }

                // Rewound so the caller reads the EML from its first byte rather than from where
                // the converter stopped writing.
                comStream.Position = 0;
                return comStream;
            }

            return null;
        }

        /// <summary>
        /// Returns the first non-ActiveSync account whose current user address equals userName
        /// exactly, or null when none does.
        /// </summary>
        public static Account GetUserAccount(string userName)
        {
            Account account = null;
            foreach (Account tmpAccount in Globals.ThisAddIn.Application.Session.Accounts)
            {
                if (tmpAccount!=null && tmpAccount.AccountType!=OlAccountType.olEas && tmpAccount.CurrentUser.Address == userName)
                {
                    account = tmpAccount;
                    break;
                }
            }

            return account;
        }

        /// <summary>
        /// Finds or creates a folder whose name contains folderName and whose item type is
        /// itemType, searching in three stages. First it looks under the top-level mail folder of
        /// the user's delivery store, then under the first top-level mail folder of any store, and
        /// finally under the default folder of foldersType, where an exact name is required. At
        /// each stage a missing folder is created, so the ref is normally set on return.
        /// </summary>
        public static void RefreshFolder(ref MAPIFolder folder, string folderName, OlItemType itemType,
            OlDefaultFolders foldersType)
        {
            //参考zimbra实现。根据userName匹配。
            Account account = GetUserAccount(Globals.ThisAddIn.GlobalData.UserName);
            if (account != null)
            {
                foreach (Outlook.Folder f in Globals.ThisAddIn.Application.Session.Folders)
                {
                    try
                    {
                        //取用户folder
                        if (f.Store.StoreID == account.DeliveryStore.StoreID && f.DefaultItemType == OlItemType.olMailItem)
                        {
                            foreach (MAPIFolder childFolder in f.Folders)
                            {
                                // A substring match: "Calendar" would also accept a child named
                                // "Calendar (Sync)". The first match in enumeration order is kept.
                                if (childFolder.Name.Contains(folderName) && childFolder.DefaultItemType == itemType)
                                {
                                    folder = childFolder;
                                }

                                if (folder != null)
                                {
                                    break;
                                }
                            }

                            if (folder == null)
                            {
                                folder = f.Folders.Add(folderName, foldersType);
                            }

                            // Only the first store root that passes the test is searched.
                            // Exceptions for one root are logged and the loop moves to the next.
                            break;
                        }
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine(ex, "SearchFolder Failed");
                    }
                }
            }

            if (folder == null)
            {
                foreach (Outlook.Folder f in Globals.ThisAddIn.Application.Session.Folders)
                {
                    try
                    {
                        // Fallback for when no account matched the user name: the first mail-type
                        // root in the session is used, whichever store it belongs to.
                        if (f.DefaultItemType == OlItemType.olMailItem)
                        {
                            foreach (MAPIFolder childFolder in f.Folders)
                            {
                                if (childFolder.Name.Contains(folderName) && childFolder.DefaultItemType == itemType)
                                {
                                    folder = childFolder;
                                }

                                if (folder != null)
                                {
                                    break;
                                }
                            }

                            if (folder == null)
                            {
                                folder = f.Folders.Add(folderName, foldersType);
                            }

                            break;
                        }
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine(ex, "SearchFolderFailed {0}");
                    }
                }
            }

            if (folder == null)
            {
                Outlook.Folder defaultFolder =
                    Globals.ThisAddIn.Application.Session.GetDefaultFolder(foldersType) as Outlook.Folder;
                // Unlike the stages above, this one requires an exact name and does not check the
                // item type.
                foreach (Outlook.Folder childFolder in defaultFolder.Folders)
                {
                    if (childFolder.Name.Equals(folderName))
                    {
                        folder = childFolder;
                        return;
                    }
                }

                folder = defaultFolder.Folders.Add(folderName, foldersType);
            }
        }

        /// <summary>
        /// Folders match when StringUtil.StringCompare returns 0 for their EntryIDs. A null on
        /// either side gives -1, so a null folder never matches anything.
        /// </summary>
        public static int CompareFolders(MAPIFolder folderLeft, MAPIFolder folderRight)
        {
            if (folderLeft != null && folderRight != null)
            {
                return StringUtil.StringCompare(folderLeft.EntryID, folderRight.EntryID);
            }

            return -1;
        }

        /// <summary>
        /// The add-in runs inside the Outlook process, so Outlook is active when the foreground
        /// window belongs to the current process ID. Any failure of the Win32 calls counts as not
        /// active.
        /// </summary>
        public static bool isOutlookActive()
        {
            try
            {
                IntPtr hTop = WinApiProvider.GetForegroundWindow();
                StringBuilder builder = new StringBuilder(260);
                WinApiProvider.GetWindowText(hTop, builder, 260);
                int processId = 0;
                WinApiProvider.GetWindowThreadProcessId(hTop, out processId);
                Trace.WriteLine(string.Format("outlook active={0}", processId.Equals(System.Diagnostics.Process.GetCurrentProcess().Id)));
                return processId.Equals(System.Diagnostics.Process.GetCurrentProcess().Id);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex, "isOutlookActive Exception");
            }

            return false;
        }

    }
}
