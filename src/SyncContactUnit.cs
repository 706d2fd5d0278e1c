/*
 * Keeps one Outlook contact folder, named after the signed-in user, in step with a server contact
 * list reached through Globals.ThisAddIn.SDKAdapter. DoSync subscribes to server contact pushes. A
 * push that carries a reset list is passed to the thread of _mainthreadControl, where a sync mark
 * lets only one pass run at a time. SyncBeforeSelf first normalizes the folder in batches;
 * ScanContact then walks it in windows of _syncMaxCount items, queuing local-only contacts for
 * upload, sending local edits, applying server edits, and deleting or creating items to match the
 * server list. Uploads run one at a time, each started from the previous one's callback, and the
 * last one clears the sync mark. Outlook events on the folder feed user adds, moves and deletes
 * back in, and pending state sits in concurrent maps shared by the subscription callback and the
 * main-thread code.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Web;
using Outlook = Microsoft.Office.Interop.Outlook;
using Office = Microsoft.Office.Core;
using QuataVik.Util;
using Microsoft.Office.Tools.Outlook;
using System.Threading;
using System.Windows.Forms;
using System.ComponentModel.Design;
using System.Runtime.InteropServices;

namespace QuataVik
{
    public class SyncContactUnit : SyncBaseUnit
    {
        /// <summary>
        /// Window size for ScanContact: at most this many folder items are examined per pass, and
        /// at most this many server contacts are created locally once a full scan completes.
        /// </summary>
        private int _syncMaxCount = 200;
        /// <summary>
        /// Folder named MinonoContact[user]. RefreshContactFolder gets it again whenever
        /// OutlookUtil reports it removed, and re-hooks its events at the same time.
        /// </summary>
        private Outlook.MAPIFolder _contactFolder;
        private Outlook.Items _contactItems;
        private Outlook.Folders _contactFolders;
        /// <summary>
        /// Folder named MinonoDistList[user]. Distribution lists found in the contact folder are
        /// moved here and are not synced.
        /// </summary>
        private Outlook.MAPIFolder _dlFolder;
        /// <summary>
        /// Index in _contactFolder.Items where the next ScanContact window starts. It is 0 after a
        /// completed scan or after ResetFullSync.
        /// </summary>
        private int _syncAlreadyCount = 0;
        /// <summary>
        /// True when the previous accepted reset list was empty. A first empty reset only sets this
        /// flag and starts no sync; a second empty one in a row is accepted. With an empty list,
        /// ScanContact finds no server match for any stored id and deletes each such item.
        /// </summary>
        private bool _contactResetEmptyBefore = false;
        //需要上传到Server的数据
        private List<Outlook.ContactItem> _needToAddServer = new List<Outlook.ContactItem>();
        //正在删除的Rid
        private ConcurrentDictionary<string, string> _removingContactRid = new ConcurrentDictionary<string, string>();
        //用于检查是否扫描已经完成
        private volatile bool _scanCompleted = true;
        //用于检查是否初始化查完成
        private bool _finishInit = false;
        //归档扫描截止时本地未出现的联系人
        private ConcurrentDictionary<string, Contact> _needToAddOutlook = new ConcurrentDictionary<string, Contact>();
        //归档扫描截止时本地需要更新的联系人
        private ConcurrentDictionary<string, Contact> _needToUpdateOutlook = new ConcurrentDictionary<string, Contact>();
        //Rid和Contact的对应关系，仅用于初始化
        private ConcurrentDictionary<string, Contact> _ridToContactForInit = new ConcurrentDictionary<string, Contact>();
        /// <summary>
        /// Number of folder items SyncBeforeSelf has finished normalizing. Each call advances it by
        /// up to SyncBaseUnit.IterationMaxCount, less the items it removed.
        /// </summary>
        private int _initedCount = 0;
        /// <summary>
        /// Id of the current server subscription, written by SubscribeContact through ref. It is -1
        /// before the first subscribe.
        /// </summary>
        private int _contactSubId = -1;
        private TimeSpan _afterAddContactSpanTime = new TimeSpan(0, 0, 10);
        /// <summary>
        /// Time of the latest ItemAdd event on the contact folder.
        /// </summary>
        private DateTime _lastAddContactByUser = DateTime.MinValue;
        /// <summary>
        /// Client ids of contacts whose upload answered with an error. When a completed scan finds
        /// a server contact whose outerId is in this set, the server copy is deleted instead of
        /// being created locally, and the id leaves the set.
        /// </summary>
        private ConcurrentDictionary<string, string> _addServerFailedClientIds = new ConcurrentDictionary<string, string>();
        public SyncContactUnit(Control control) : base(control){
        }
        /// <summary>
        /// Empties each contact-type subfolder whose name starts with MinonoContact[, for any user,
        /// found directly under a top-level folder whose default type is mail. The folders
        /// themselves are kept. Matching folders are collected first and emptied in a second loop;
        /// a failure on one store is traced and the rest go on.
        /// </summary>
        public override void ClearSyncData()
        {
            List<Outlook.MAPIFolder> deleteFolders = new List<Outlook.MAPIFolder>();
            foreach (Outlook.Folder f in Globals.ThisAddIn.Application.Session.Folders)
            {
                try
                {
                    if (f.DefaultItemType == Outlook.OlItemType.olMailItem)
                    {
                        foreach (Outlook.MAPIFolder sf in f.Folders)
                        {
                            if (sf.Name.IndexOf("MinonoContact[") == 0 && sf.DefaultItemType == Outlook.OlItemType.olContactItem)
                            {
                                deleteFolders.Add(sf);
                            }
                        }

                    }
                }
                catch (System.Exception e)
                {
                    Trace.WriteLine(string.Format("ClearFoldersInPlugin {0}", e.Message));
                }
            }
            foreach (Outlook.MAPIFolder df in deleteFolders)
            {
                try
                {
                    // Outlook item collections are 1-based, so removing index 1 until Count is 0
                    // takes out every item as the rest shift down.
                    while (df.Items.Count > 0)
                    {
                        df.Items.Remove(1);
                    }
                }
                catch (System.Exception e)
                {
                    Trace.WriteLine(string.Format("Delete Folder {0}", e.Message));
                }
            }
        }

        /// <summary>
        /// Only gets the contact folder again; the batched initialization runs from SyncBeforeSelf.
        /// </summary>
        public override void SyncPrepare()
        {
            RefreshContactFolder();
        }
        /// <summary>
        /// Refreshes the folder and always reports ready. The real readiness check is
        /// SyncBeforeSelf, which the subscription callback calls.
        /// </summary>
        public override bool SyncBefore()
        {
            RefreshContactFolder();
            return true;
        }

        /// <summary>
        /// Normalizes the folder in batches of SyncBaseUnit.IterationMaxCount items per call, here
        /// called N. It returns true only once every item has been visited. Each contact has its
        /// action cleared, its record time stamped and is saved. A stored server id that is neither
        /// an itemId in _needToAddOutlook nor a rid in _ridToContactForInit marks the contact for
        /// deletion; a rid match is rewritten to the itemId by resetContactKey.
        /// </summary>
        public bool SyncBeforeSelf()
        {
            //1、检测_contactFolder是否有效，无效则刷新
            RefreshContactFolder();

            try
            {
                //2、处理初始化
                if (!_finishInit)
                {
                    int i = 0;
                    List<Outlook.DistListItem> distDels = new List<Outlook.DistListItem>();
                    List<object> delObjs = new List<object>();
                    foreach (object item in _contactFolder.Items)
                    {
                        // Items before _initedCount were handled in earlier calls and are only
                        // counted here.
                        if (i < _initedCount)
                        {
                            i++;
                            continue;
                        }
                        if (i >= _initedCount + SyncBaseUnit.IterationMaxCount)
                        {
                            break;
                        }
                        if (item is Outlook.ContactItem)
                        {
                            Outlook.ContactItem contactItem = item as Outlook.ContactItem;
                            try
                            {
                                Trace.WriteLine(i.ToString() + ":contact-" + contactItem.FullName);
                                // Clears any pending-callback action so that ScanContact's
                                // None/Add check can queue the item again.
                                SyncUtil.SetOutlookNativeItemAction(contactItem, OutlookNativeItemAction.Action_None);
                                string serverRid = SyncUtil.GetOutlookNativeItemServerRid(contactItem);
                                if (!string.IsNullOrEmpty(serverRid))
                                {
                                    Contact removingKeyContact = null;
                                    // _needToAddOutlook is keyed by itemId. A hit means the stored
                                    // value is already an itemId the server still has, so nothing
                                    // changes.
                                    if (!_needToAddOutlook.TryGetValue(serverRid, out removingKeyContact))
                                    {
                                        // _ridToContactForInit is keyed by rid.ToString(). A hit
                                        // means the item still holds the rid form, and
                                        // resetContactKey rewrites it.
                                        if (_ridToContactForInit.TryGetValue(serverRid, out removingKeyContact))
                                        {
                                            resetContactKey(contactItem, removingKeyContact);
                                        }
                                        else
                                        {
                                            delObjs.Add(contactItem);
                                        }
                                    }
                                }
                                // Stamping the record time just before Save keeps
                                // LastModificationTime within 30 seconds of it, so ScanContact
                                // does not take this save for a user edit.
                                SyncUtil.SetOutlookNativeItemRecordModifyDateTime(contactItem, DateTime.Now);
                                contactItem.Save();
                                i++;
                                continue;
                            }
                            catch (Exception e)
                            {
                                Trace.WriteLine(e, "contact may broken");
                                // The broken contact is opened for the user unless an inspector
                                // already shows it, and the batch stops.
                                if (!OutlookUtil.ConactHasInspector(contactItem))
                                {
                                    contactItem.Display(System.Type.Missing);
                                }
                                Globals.ThisAddIn.GlobalData.ShowNotify("该联系人数据可能被破坏，请手动移走:" + contactItem.FullName);
                                // With the adjustments after the loop, this puts the next start at
                                // the broken item. For example, with i = 7 and nothing else
                                // removed, _initedCount becomes 7 - N here and 7 again once N is
                                // added back.
                                _initedCount = i - SyncBaseUnit.IterationMaxCount;
                                break;
                            }
                        }
                        else if (item is Outlook.DistListItem)
                        {
                            Outlook.DistListItem distItem = item as Outlook.DistListItem;
                            Trace.WriteLine(i.ToString() + ":disList-" + distItem.DLName);
                            distDels.Add(distItem);
                        }
                        else
                        {
                            Trace.WriteLine(i.ToString() + ":unknown");
                            delObjs.Add(item);
                        }
                        i++;
                    }
                    // Moving or deleting an item shifts later items down, so each removal lowers
                    // the restart index by one before N is added back. Example: start at 0, N
                    // items read, 2 lists and 1 unknown item removed, so the next call starts at N
                    // - 3.
                    _initedCount -= distDels.Count;
                    foreach (Outlook.DistListItem dist in distDels)
                    {
                        Globals.ThisAddIn.GlobalData.ShowNotify(Globals.ThisAddIn.GetResourceString(@"Message_Not_Support_DistList") + dist.DLName);
                        // Refreshed inside the loop so each Move targets a folder that is still
                        // present.
                        RefreshDLContactFolder();
                        dist.Move(_dlFolder);
                    }
                    _initedCount -= delObjs.Count;
                    foreach (var deleteItem in delObjs)
                    {
                        ((dynamic)deleteItem).Delete();
                    }
                    // Capped at the current count. Reaching it ends initialization, so later calls
                    // return true without walking the folder again.
                    _initedCount = Math.Min(_initedCount + SyncBaseUnit.IterationMaxCount, _contactFolder.Items.Count);
                    if (_initedCount == _contactFolder.Items.Count)
                    {
                        _finishInit = true;
                        Globals.ThisAddIn.GlobalData.ShowNotify(Globals.ThisAddIn.GetResourceString(@"Message_Contact_Is_Ready"));
                    }
                }
                Trace.WriteLine("contact inited count=" + _initedCount + " finish=" + _finishInit);

            }
            catch (Exception e)
            {
                Trace.WriteLine(e, "SyncContactUnit SyncBefore Exception");
            }
            // An exception leaves the result false unless initialization had already finished.
            return _finishInit;
        }

        /// <summary>
        /// Replaces the server subscription; all further sync work is driven by its callback.
        /// </summary>
        public override void DoSync()
        {
            SubscribeContact();
        }



        /// <summary>
        /// Drops the previous subscription and subscribes for all contacts of the user. The
        /// callback reaches this unit only through a WeakReference, and both it and its main-thread
        /// step return once the unit is collected.
        /// </summary>
        private void SubscribeContact()
        {
            WeakReference weakThis = new WeakReference(this);
            Globals.ThisAddIn.SDKAdapter.UnsubscribeContact(_contactSubId);
            Globals.ThisAddIn.SDKAdapter.SubscribeContact(Globals.ThisAddIn.GlobalData.UserName, "all", 0UL, true, new ContactDelegate(answer => {
                if (weakThis.Target as SyncContactUnit == null)
                {
                    return;
                }
                SyncContactUnit.UpdateLastReceivedTime(DateTime.Now);
                Trace.WriteLine(string.Format("contact data from server reset={0} insert={1} update={2} delete={3}",
                    CollectionUtil.IsEmpty(answer.contactsWithReset) ? 0 : answer.contactsWithReset.Count,
                    CollectionUtil.IsEmpty(answer.contactsWithInsert) ? 0 : answer.contactsWithInsert.Count,
                    CollectionUtil.IsEmpty(answer.contactsWithUpdate) ? 0 : answer.contactsWithUpdate.Count,
                    CollectionUtil.IsEmpty(answer.contactsWithDelete) ? 0 : answer.contactsWithDelete.Count
                ));
                // Server edits are kept by itemId, a newer push replacing an older one, until
                // ScanContact reaches the matching local item.
                if (!CollectionUtil.IsEmpty(answer.contactsWithUpdate))
                {
                    foreach (Contact contact in answer.contactsWithUpdate)
                    {
                        _needToUpdateOutlook.AddOrUpdate(contact.itemId, contact, (key, val) => contact);
                    }
                }
                // Reset lists are taken only between scans. While a windowed scan is in progress,
                // _scanCompleted is false and the map it depends on is left alone.
                if (_scanCompleted && answer.contactsWithReset != null)
                {
                    if (answer.contactsWithReset.Count == 0 && !_contactResetEmptyBefore)
                    {
                        Trace.WriteLine("reset all contact need double check");
                        _contactResetEmptyBefore = true;
                        // Returning here also skips the main-thread step, so this push starts no
                        // sync.
                        return;
                    }
                    _contactResetEmptyBefore = answer.contactsWithReset.Count == 0;
                    foreach (Contact contact in answer.contactsWithReset)
                    {
                        // A contact the user deleted locally, whose server delete has not failed,
                        // is not queued for re-creation.
                        if (!_removingContactRid.Keys.Contains(contact.itemId))
                        {
                            _needToAddOutlook.AddOrUpdate(contact.itemId, contact, (key, val) => contact);
                        }
                    }
                    Trace.WriteLine("_needToAddOutlook.count=" + _needToAddOutlook.Count);
                    // Only needed while SyncBeforeSelf still has items to normalize.
                    if (!_finishInit)
                    {
                        foreach (Contact contact in answer.contactsWithReset)
                        {
                            _ridToContactForInit.AddOrUpdate(contact.rid.ToString(), contact, (key, val) => contact);
                        }
                    }
                }
                // All folder work runs on the thread of _mainthreadControl.
                _mainthreadControl.BeginInvoke(
                    (Action)(() =>
                    {
                        if (!(weakThis.Target is SyncContactUnit))
                        {
                            return;
                        }
                        if (answer.error == null)
                        {
                            // A pass already running, including an upload chain still waiting on
                            // callbacks, leaves this push with only the map updates above.
                            if (GetSyncMark())
                            {
                                return;
                            }
                            // A push without a reset list starts no pass.
                            if (answer.contactsWithReset == null)
                            {
                                return;
                            }
                            // The mark is cleared by whichever path ends the pass: one of the two
                            // MarkSync(false) calls below, or the end of the AddContactsToServer
                            // chain.
                            MarkSync(true);
                            Trace.WriteLine("sync contact start");
                            DateTime syncStartTime = DateTime.Now;
                            // SyncBeforeSelf returns false while initialization still has batches
                            // left, so scanning waits for a later push.
                            if (SyncBeforeSelf())
                            {
                                Trace.WriteLine("sync init finished");
                                try
                                {
                                    ScanContact();
                                }
                                catch (System.Exception e)
                                {
                                    Trace.WriteLine(e, "ScanContact Exception");
                                }
                                DateTime syncEndTime = DateTime.Now;
                                Trace.WriteLine(string.Format("Contact ScanContact Completed. syncAlreadyCount:{0}, completed:{1}, cost:{2}",
                                    _syncAlreadyCount.ToString() , _scanCompleted , (syncEndTime - syncStartTime).ToString()
                                    ));

                                // With uploads queued, the mark stays set until
                                // AddContactsToServer runs out of items.
                                if (_needToAddServer.Count > 0)
                                {
                                    AddContactsToServer();
                                }
                                else
                                {
                                    MarkSync(false);
                                }
                            }
                            else
                            {
                                MarkSync(false);
                            }
                        }
                        else
                        {
                            // An error answer leaves the mark untouched and starts no pass.
                            Globals.ThisAddIn.GlobalData.HandleServerError(answer.error);
                        }
                    }
                        )
                    );
            }
            )
            , ref _contactSubId);
        }

        /// <summary>
        /// Takes the list out under the lock and leaves null behind, so the caller owns the
        /// returned list and a later push starts from empty.
        /// </summary>
        private List<Contact> PopContactsListWithLock(ref List<Contact> contactsDestination, object contactsLock)
        {
            List<Contact> contacts = null;
            lock (contactsLock)
            {
                contacts = contactsDestination;
                contactsDestination = null;
            }

            return contacts;
        }

        /// <summary>
        /// Merges source into destination under the lock, keyed by itemId; a later entry replaces
        /// an earlier one, and source entries win over destination ones. Example: destination {a1,
        /// b1} and source {b2, c1} give a1, b2, c1. A null source leaves destination as it is.
        /// Otherwise the destination reference is replaced by a new list, not changed in place.
        /// </summary>
        private void PushContactListWithLock(List<Contact> contactsSource,ref List<Contact> contactsDestination, object contactsLock)
        {
            if (contactsSource != null)
            {
                Dictionary<string, Contact> updatedContacts = new Dictionary<string, Contact>();
                lock (contactsLock)
                {
                    if (!CollectionUtil.IsEmpty(contactsDestination))
                    {
                        foreach (Contact contact in contactsDestination)
                        {
                            if (updatedContacts.ContainsKey(contact.itemId))
                            {
                                updatedContacts[contact.itemId] = contact;
                            }
                            else
                            {
                                updatedContacts.Add(contact.itemId, contact);
                            }
                        }
                    }
                    foreach (Contact contact in contactsSource)
                    {
                        if (updatedContacts.ContainsKey(contact.itemId))
                        {
                            updatedContacts[contact.itemId] = contact;
                        }
                        else
                        {
                            updatedContacts.Add(contact.itemId, contact);
                        }
                    }
                    contactsDestination = new List<Contact>(updatedContacts.Values);
                }
            }
        }

        /// <summary>
        /// Does nothing without a user name, or while OutlookUtil reports the folder still present.
        /// </summary>
        private void RefreshDLContactFolder()
        {
            if (!string.IsNullOrEmpty(Globals.ThisAddIn.GlobalData.UserName))
            {
                if (OutlookUtil.FolderItemIsRemoved(ref _dlFolder))
                {
                    OutlookUtil.RefreshFolder(ref _dlFolder,
                         string.Format("MinonoDistList[{0}]", Globals.ThisAddIn.GlobalData.UserName),
                         Microsoft.Office.Interop.Outlook.OlItemType.olContactItem,
                         Microsoft.Office.Interop.Outlook.OlDefaultFolders.olFolderContacts);
                }
            }
        }

        /// <summary>
        /// Hooks ItemAdd, BeforeItemMove and FolderAdd again each time a fresh folder is obtained.
        /// Nothing happens while the current folder is still present or no user name is set.
        /// </summary>
        private void RefreshContactFolder()
        {
            if (!string.IsNullOrEmpty(Globals.ThisAddIn.GlobalData.UserName)
                && OutlookUtil.FolderItemIsRemoved(ref _contactFolder))
            {
                OutlookUtil.RefreshFolder(ref _contactFolder,
                     string.Format("MinonoContact[{0}]", Globals.ThisAddIn.GlobalData.UserName),
                     Microsoft.Office.Interop.Outlook.OlItemType.olContactItem,
                     Microsoft.Office.Interop.Outlook.OlDefaultFolders.olFolderContacts);
                if (_contactFolder != null)
                {
                    // The Items and Folders references are kept so their events stay attached.
                    _contactItems = _contactFolder.Items;
                    _contactItems.ItemAdd += ItemAddEvent;
                    ((Outlook.Folder)_contactFolder).BeforeItemMove += BeforeItemRemove;
                    _contactFolders = _contactFolder.Folders;
                    _contactFolders.FolderAdd += FolderAddEvent;
                }
            }
        }

        /// <summary>
        /// Any subfolder created inside the contact folder is deleted at once, so the folder holds
        /// only items.
        /// </summary>
        private void FolderAddEvent(Outlook.MAPIFolder folder)
        {
            Trace.WriteLine(string.Format("Folder Add {0}", folder.Name));
            folder.Delete();
        }

        /// <summary>
        /// A contact added outside a pass resets the scan to index 0, so the next ScanContact finds
        /// it without a server id and queues it for upload; during a pass the add is only traced. A
        /// distribution list is moved to the MinonoDistList folder. Both time stamps are updated
        /// for any added item.
        /// </summary>
        private void ItemAddEvent(System.Object item)
        {
            Outlook.ContactItem contactItem = item as Outlook.ContactItem;
            if (contactItem != null)
            {
                Trace.WriteLine(string.Format("Contact Item Add: {0}", contactItem.FullName));
                if (!GetSyncMark())
                {
                    ResetFullSync();
                }
                else
                {
                    Trace.WriteLine(string.Format("Contact Item Add: {0} when sync", contactItem.FullName));
                }
            }
            Outlook.DistListItem distItem = item as Outlook.DistListItem;
            if (distItem != null)
            {
                Globals.ThisAddIn.GlobalData.ShowNotify(Globals.ThisAddIn.GetResourceString(@"Message_Not_Support_DistList") + distItem.DLName);
                RefreshDLContactFolder();
                distItem.Move(_dlFolder);
            }
            _lastAddContactByUser = DateTime.Now;
            UpdateLastReceivedTime(DateTime.Now);
        }

        /// <summary>
        /// Hooked to BeforeItemMove, which Outlook raises when an item leaves the folder, including
        /// deletion. Outside a pass, the server copy is deleted and the scan restarts. Cancel is
        /// never set, so the move always goes ahead.
        /// </summary>
        private void BeforeItemRemove(System.Object Item, Outlook.MAPIFolder MoveTo, ref bool Cancel)
        {
            Outlook.ContactItem contactItem = Item as Outlook.ContactItem;
            if (contactItem != null)
            {
                Trace.WriteLine(string.Format("Contact Item Remove: {0}", contactItem.FullName));
                if (!GetSyncMark())
                {
                    DeleteContactToServer(contactItem);
                    ResetFullSync();
                }
                else
                {
                    Trace.WriteLine(string.Format("Contact Item Remove: {0} when sync", contactItem.FullName));
                }
            }
        }

        /// <summary>
        /// Sends queued uploads one at a time. An item that is gone, or that AddContactToServer
        /// refuses, is skipped by recursing straight to the next. An accepted item continues the
        /// chain from its callback. Once the queue is empty the sync mark is cleared, ending the
        /// pass.
        /// </summary>
        private void AddContactsToServer()
        {
            if (_needToAddServer.Count > 0)
            {
                Trace.WriteLine("begin to upload contact leftCount:" + _needToAddServer.Count.ToString());
                Outlook.ContactItem item = _needToAddServer[0];
                _needToAddServer.RemoveAt(0);
                if (OutlookUtil.ContactItemIsRemoved(ref item) || !AddContactToServer(item))
                {
                    AddContactsToServer();
                }
            }
            else
            {
                Trace.WriteLine("upload contact completed");
                MarkSync(false);
            }

        }

        /// <summary>
        /// Returns true only when the SDK accepted the request, after marking the item
        /// Action_WaitAddCB so scans skip it until the callback. Returns false for null, not logged
        /// in, an item already holding a server id, an action other than None or Add, or a refused
        /// request.
        /// </summary>
        private bool AddContactToServer(Outlook.ContactItem item)
        {
            if (item != null && Globals.ThisAddIn.GlobalData.Logined)
            {
                string rid = SyncUtil.GetOutlookNativeItemServerRid(item);
                if (!string.IsNullOrEmpty(rid))
                {
                    return false;
                }
                OutlookNativeItemAction action = SyncUtil.GetOutlookNativeItemAction(item);
                if (action == OutlookNativeItemAction.Action_None || action == OutlookNativeItemAction.Action_Add)
                {
                    WeakReference weakThis = new WeakReference(this);
                    Contact contact = new Contact();
                    // The client id is assigned before the Contact is built from the item; an id
                    // already present is kept.
                    fillClientIdToContactItem(item);
                    contact.UpdateFromOutlook(item);
                    if(Globals.ThisAddIn.SDKAdapter.AddContact(Globals.ThisAddIn.GlobalData.UserName, contact, new AddContactDelegate(
                        answer =>
                        {
                            if (weakThis.Target as SyncContactUnit == null)
                            {
                                return;
                            }
                            SyncContactUnit.UpdateLastReceivedTime(DateTime.Now);
                            // The wait runs on the callback's thread, with the receive time
                            // stamped before and after it.
                            System.Threading.Thread.Sleep(500);
                            SyncContactUnit.UpdateLastReceivedTime(DateTime.Now);
                            _mainthreadControl.BeginInvoke(
                                (Action)(() =>
                                {
                                    if (!(weakThis.Target is SyncContactUnit))
                                    {
                                        return;
                                    }
                                    // The item may have been removed while the request was
                                    // pending. The reference is refreshed through ref, and the
                                    // chain goes on with the next item.
                                    if (OutlookUtil.ContactItemIsRemoved(ref item))
                                    {
                                        AddContactsToServer();
                                        return;
                                    }
                                    RefreshContactFolder();
                                    // On success the server itemId is stored as the item's server
                                    // id, which moves the item onto the matched path of later
                                    // scans, and its client id leaves the failed set.
                                    if (answer.error == null)
                                    {
                                        SyncUtil.SetOutlookNativeItemAction(item, OutlookNativeItemAction.Action_None);
                                        SyncUtil.SetOutlookNativeItemServerRid(item, answer.itemId);
                                        SyncUtil.SetOutlookNativeItemRecordModifyDateTime(item, DateTime.Now);
                                        try
                                        {
                                            item.Save();
                                        }
                                        catch (Exception e)
                                        {
                                            Trace.WriteLine(e, "save item error.");
                                        }
                                        string tmpClientId = "";
                                        string clientId = SyncUtil.GetOutlookNativeItemClientId(item);
                                        _addServerFailedClientIds.TryRemove(clientId, out tmpClientId);
                                    }
                                    else
                                    {
                                        {
                                            // On failure the action is cleared, so the item, still
                                            // without a server id, is queued again by a later
                                            // scan.
                                            SyncUtil.SetOutlookNativeItemAction(item, OutlookNativeItemAction.Action_None);
                                            SyncUtil.SetOutlookNativeItemRecordModifyDateTime(item, DateTime.Now);
                                            try
                                            {
                                                item.Save();
                                            }
                                            catch (Exception e)
                                            {
                                                Trace.WriteLine(e, "save item error.");
                                            }
                                        }
                                        // The client id is recorded so that a server contact
                                        // carrying it as outerId is deleted rather than created
                                        // locally.
                                        string clientId = SyncUtil.GetOutlookNativeItemClientId(item);
                                        _addServerFailedClientIds.AddOrUpdate(clientId, clientId, (key, val) => clientId);
                                        Trace.WriteLine(string.Format("contact update failed. errorMsg={0} name={1}",
                                            answer.error.errorMsg, item.FullName));
                                        Globals.ThisAddIn.GlobalData.HandleServerError(answer.error);
                                    }
                                    // Either way, the chain goes on to the next queued item.
                                    AddContactsToServer();
                                }
                                ));
                        }))){
                        // Set only once the SDK accepted the request; the callback runs later on
                        // the main thread.
                        SyncUtil.SetOutlookNativeItemAction(item, OutlookNativeItemAction.Action_WaitAddCB);
                        SyncUtil.SetOutlookNativeItemRecordModifyDateTime(item, DateTime.Now);
                        item.Save();
                        return true;
                    }
                }
                else
                {
                    Trace.WriteLine(string.Format("Contact Item Add Action before is: {0}", action));
                }
            }
            return false;
        }
        /// <summary>
        /// Sends local edits of an item that already has a server id and an action of None or
        /// Update. The item is marked Action_WaitUpdateCB while the request is pending. The
        /// callback resets it to None and stamps the record time whether or not the server reported
        /// an error, so a failed update is not sent again until the item is edited again.
        /// </summary>
        private void UpdateContactToServer(Outlook.ContactItem item)
        {
            if (item != null && Globals.ThisAddIn.GlobalData.Logined)
            {
                string rid = SyncUtil.GetOutlookNativeItemServerRid(item);
                if (string.IsNullOrEmpty(rid))
                {
                    return;
                }
                OutlookNativeItemAction action = SyncUtil.GetOutlookNativeItemAction(item);
                if (action == OutlookNativeItemAction.Action_None || action == OutlookNativeItemAction.Action_Update)
                {
                    Contact contact = new Contact();
                    contact.RecoverFromOutlook(item);
                    WeakReference weakThis = new WeakReference(this);
                    if(Globals.ThisAddIn.SDKAdapter.UpdateContact(Globals.ThisAddIn.GlobalData.UserName, contact, new UpdateContactDelegate(
                        answer =>
                        {
                            if (weakThis.Target as SyncContactUnit == null)
                            {
                                return;
                            }
                            SyncContactUnit.UpdateLastReceivedTime(DateTime.Now);
                            _mainthreadControl.BeginInvoke(
                                (Action)(() =>
                                {
                                    if (!(weakThis.Target is SyncContactUnit))
                                    {
                                        return;
                                    }
                                    if (OutlookUtil.ContactItemIsRemoved(ref item))
                                    {
                                        return;
                                    }
                                    if (answer.error == null)
                                    {
                                        SyncUtil.SetOutlookNativeItemAction(item, OutlookNativeItemAction.Action_None);
                                        SyncUtil.SetOutlookNativeItemRecordModifyDateTime(item, DateTime.Now);
                                        item.Save();
                                        return;
                                    }
                                    else
                                    {
                                        SyncUtil.SetOutlookNativeItemAction(item, OutlookNativeItemAction.Action_None);
                                        SyncUtil.SetOutlookNativeItemRecordModifyDateTime(item, DateTime.Now);
                                        item.Save();
                                        return;
                                    }

                                }
                                ));
                        })))
                    {
                        SyncUtil.SetOutlookNativeItemAction(item, OutlookNativeItemAction.Action_WaitUpdateCB);
                        SyncUtil.SetOutlookNativeItemRecordModifyDateTime(item, DateTime.Now);
                        item.Save();
                        return;
                    }
                }
                else
                {
                    Trace.WriteLine(string.Format("Contact Item Update Action before is: {0}", action));
                }
            }
        }

        /// <summary>
        /// Deletes the server copy of an item the user moved out. The rid goes into
        /// _removingContactRid first, so resets that still list it neither queue it nor create it
        /// locally. The item's server id and action are cleared without a Save here. A failed
        /// delete takes the rid out of the set so the contact can return on a later reset; after
        /// success it stays in the set.
        /// </summary>
        private void DeleteContactToServer(Outlook.ContactItem item)
        {
            if (item != null && Globals.ThisAddIn.GlobalData.Logined)
            {
                string serverRid = SyncUtil.GetOutlookNativeItemServerRid(item);
                if (string.IsNullOrEmpty(serverRid))
                {
                    return;
                }
                Contact contact = new Contact();
                contact.RecoverFromOutlook(item);
                _removingContactRid.TryAdd(serverRid, item.FullName);
                SyncUtil.SetOutlookNativeItemServerRid(item, "");
                SyncUtil.SetOutlookNativeItemAction(item, OutlookNativeItemAction.Action_None);
                WeakReference weakThis = new WeakReference(this);
                Globals.ThisAddIn.SDKAdapter.DeleteContact(Globals.ThisAddIn.GlobalData.UserName, contact, new DeleteContactDelegate(
                    answer =>
                    {
                        if (weakThis.Target as SyncContactUnit == null)
                        {
                            return;
                        }
                        SyncContactUnit.UpdateLastReceivedTime(DateTime.Now);
                        _mainthreadControl.BeginInvoke(
                            (Action)(() =>
                            {
                                if (!(weakThis.Target is SyncContactUnit))
                                {
                                    return;
                                }
                                if (answer.error != null)
                                {
                                    string tmp = null;
                                    _removingContactRid.TryRemove(serverRid, out tmp);
                                }
                            }
                            ));
                    }));
            }
        }

        /// <summary>
        /// Restarts scanning at index 0 and drops pending uploads and pending local creations;
        /// _needToUpdateOutlook is kept. Setting _scanCompleted lets the next reset push refill
        /// _needToAddOutlook.
        /// </summary>
        private void ResetFullSync()
        {
            _syncAlreadyCount = 0;
            _needToAddServer.Clear();
            _needToAddOutlook.Clear();
            _scanCompleted = true;
        }

        /// <summary>
        /// Examines one window of up to _syncMaxCount items, starting at _syncAlreadyCount. A
        /// contact with a server id either sends its local edit or takes a pending server edit. It
        /// is then matched against _needToAddOutlook, which holds the last reset list by itemId: a
        /// match leaves the map, a miss is deleted locally. Once the window reaches the folder's
        /// end, whatever is left in the map is created locally.
        /// </summary>
        private void ScanContact()
        {
            Trace.WriteLine("begin to scan contact _needToAddOutlook.count="+ _needToAddOutlook.Count);
            //与服务器的数据扫描均在SyncContact中进行，扫描过程中将增删的数据记录下来
            //_scanCompleted用于与其他的添加数据的地方确认当前的_needToAddOutlook是被自己依赖的，正常情况下自己正常扫描即可，当扫描过程中其他地方增加了上文说的依赖数据，那么扫描应该被持续进行，直到_scanCompleted==true的时候代表扫描确实完成了
            _scanCompleted = false;
            // While Outlook reports itself active, _scanCompleted stays false, so reset pushes are
            // ignored until a scan completes or ResetFullSync runs.
            if (OutlookUtil.isOutlookActive())
            {
                // An early return leaves the current position unchanged.
                Trace.WriteLine("ScanContact return because of OutlookActive");
                return;
            }
            List<Outlook.ContactItem> needToRemoveContactItems = new List<Outlook.ContactItem>();
            List<Outlook.DistListItem> needToRemoveDistListItems = new List<Outlook.DistListItem>();
            RefreshContactFolder();
            int i = 0;//遍历到最后如果i==_contactFolder.Items.Count就代表所有都扫描完成
            try
            {
                foreach (object item in _contactFolder.Items)
                {
                    // Items before the window were handled in earlier passes and are only counted
                    // here.
                    if (i < _syncAlreadyCount)
                    {
                        i++;
                        continue;
                    }
                    if (i >= _syncAlreadyCount + _syncMaxCount)
                    {
                        break;
                    }
                    Trace.WriteLine("scan contact. index:" + i.ToString());
                    if (item is Outlook.ContactItem)
                    {
                        Outlook.ContactItem contactItem = item as Outlook.ContactItem;
                        string rid = SyncUtil.GetOutlookNativeItemServerRid(contactItem);
                        if (string.IsNullOrEmpty(rid))
                        {
                            OutlookNativeItemAction action = SyncUtil.GetOutlookNativeItemAction(contactItem);
                            if (action == OutlookNativeItemAction.Action_None || action == OutlookNativeItemAction.Action_Add)
                            {
                                Trace.WriteLine("need to add server name:" + contactItem.FullName + " email:" + contactItem.Email1Address);
                                _needToAddServer.Add(contactItem);
                            }
                        }
                        else
                        {
                            Contact tmpContact = null;
                            // The record time is stamped before each save the sync makes, so a gap
                            // over 30 seconds means the item changed afterward. Example: stamped
                            // at t and saved at t+1 s gives a 1 s gap and no upload; a user edit
                            // at t+120 s gives a 120 s gap, and the edit is sent.
                            TimeSpan span = contactItem.LastModificationTime - SyncUtil.GetOutlookNativeItemRecordModifyDateTime(contactItem);
                            if (span.TotalSeconds > 30)
                            {
                                UpdateContactToServer(contactItem);
                                Trace.WriteLine("need to update server name:" + contactItem.FullName + " totalSeconds=" + span.TotalSeconds);
                            }
                            else
                            {
                                Trace.WriteLine("name:" + contactItem.FullName + " totalSeconds=" + span.TotalSeconds);
                                // A pending server edit is applied only when the item has no local
                                // edit to send. Otherwise it stays in the map for a later pass.
                                if (_needToUpdateOutlook.TryRemove(rid, out tmpContact) && tmpContact != null)
                                {
                                    tmpContact.CopyToOutlook(contactItem);
                                    SyncUtil.SetOutlookNativeItemRecordModifyDateTime(contactItem, DateTime.Now);
                                    contactItem.Save();
                                    Trace.WriteLine("need to update local name:" + tmpContact.displayName);
                                }
                            }
                            // A match means the server still has this contact, and it is taken out
                            // of the map so it is not created again. A miss means the last reset
                            // list lacks it, and the item is deleted after the loop.
                            if (_needToAddOutlook.Keys.Contains(rid))
                            {
                                _needToAddOutlook.TryRemove(rid, out tmpContact);
                                Trace.WriteLine("remove from waiting name:" + tmpContact.displayName);
                            }
                            else
                            {
                                Trace.WriteLine("remove from local name:" + contactItem.FullName);
                                needToRemoveContactItems.Add(contactItem);
                            }
                        }
                    }
                    else if (item is Outlook.DistListItem)
                    {
                        Outlook.DistListItem distItem = item as Outlook.DistListItem;
                        needToRemoveDistListItems.Add(distItem);
                    }
                    else
                    {
                        Trace.WriteLine("item is not contact and distlist");
                        ((dynamic)item).Delete();
                        ResetFullSync();
                        return;
                    }
                    i++;
                }
            }
            catch (System.Exception e)
            {
                // An exception ends the window early, and i falls short of the count, so the scan
                // is not treated as complete.
                Trace.WriteLine(e, "SyncContactUnit ScanContact Exception");
            }
            // Lists are moved after the loop rather than during the enumeration. The scan then
            // restarts, and removals gathered in this window are dropped.
            if (needToRemoveDistListItems.Count > 0)
            {
                foreach (Outlook.DistListItem item in needToRemoveDistListItems)
                {
                    RefreshDLContactFolder();
                    Globals.ThisAddIn.GlobalData.ShowNotify(Globals.ThisAddIn.GetResourceString(@"Message_Not_Support_DistList") + item.DLName);
                    item.Move(_dlFolder);
                }
                ResetFullSync();
                return;
            }
            // i equals the count only when the window reached the last item without stopping.
            if (i == _contactFolder.Items.Count)
            {
                Trace.WriteLine("scan completed");
                _scanCompleted = true;
                i = 0;
                int addContactCount = 0;
                // Entries still here had no local item carrying their itemId. They are created
                // locally, at most _syncMaxCount per completed scan.
                foreach (Contact contact in _needToAddOutlook.Values)
                {
                    if (_removingContactRid.ContainsKey(contact.itemId))
                    {
                        Trace.WriteLine("contact deleted by user name:" + contact.displayName);
                    }
                    else
                    {
                        string clientId = "";
                        // TryRemove makes the server delete happen once per failed client id.
                        if (!string.IsNullOrEmpty(contact.outerId) && _addServerFailedClientIds.TryRemove(contact.outerId, out clientId))
                        {
                            Globals.ThisAddIn.SDKAdapter.DeleteContact(Globals.ThisAddIn.GlobalData.UserName, contact, deleteAnswer =>
                            {
                                Trace.WriteLine(string.Format("delete contact with failed clientId. clientId={0}", clientId));
                            });
                        }
                        else
                        {
                            try
                            {
                                Outlook.ContactItem newItem = _contactFolder.Items.Add(Outlook.OlItemType.olContactItem) as Outlook.ContactItem;
                                contact.CopyToOutlook(newItem);
                                // The server itemId becomes the item's server id, and the record
                                // time is stamped just before Save, so the next scan matches the
                                // item and sees no local edit.
                                SyncUtil.SetOutlookNativeItemServerRid(newItem, contact.itemId);
                                SyncUtil.SetOutlookNativeItemAction(newItem, OutlookNativeItemAction.Action_None);
                                SyncUtil.SetOutlookNativeItemRecordModifyDateTime(newItem, DateTime.Now);
                                newItem.Save();
                                Trace.WriteLine("add to local name:" + newItem.FullName);
                            }
                            catch (System.Exception e)
                            {
                                Trace.WriteLine(e,"SyncContactUnit ScanContact Add Contact Exception. itemid=" + contact.itemId);
                            }
                            Trace.WriteLine(string.Format("add contact to outlook count: {0}", addContactCount));
                            addContactCount++;
                            if (addContactCount >= _syncMaxCount)
                            {
                                Trace.WriteLine("add contact to outlook reach max count");
                                break;
                            }
                        }
                    }
                }
                // The map is emptied after a completed scan, so the next pass depends on a fresh
                // reset push.
                _needToAddOutlook.Clear();
            }
            // After a complete scan i was set to 0, so the next pass starts over.
            _syncAlreadyCount = i;
            if (needToRemoveContactItems.Count > 0)
            {
                Trace.WriteLine("begin to remove contact");
                // All deleted items lie before i, so each deletion shifts the rest down by one.
                // Example: a window ending at i = 400 with 3 deletions makes the next pass start
                // at 397.
                _syncAlreadyCount = Math.Max(_syncAlreadyCount - needToRemoveContactItems.Count, 0);
                foreach (Outlook.ContactItem item in needToRemoveContactItems)
                {
                    Trace.WriteLine("remove from local name:" + item.FullName + " email:" + item.Email1Address);
                    item.Delete();
                }
            }
        }

        /// <summary>
        /// Acts only when the item's parent is the contact folder. An item with no server id
        /// restarts the scan so it is picked up for upload; one with a server id has its edit sent
        /// at once. Returns true when the item was handled this way.
        /// </summary>
        override public bool MarkItemNeedUpdate(object item)
        {
            Outlook.ContactItem contactItem = item as Outlook.ContactItem;
            if (contactItem.Parent != null)
            {
                Outlook.MAPIFolder itemParent = contactItem.Parent as Outlook.MAPIFolder;
                RefreshContactFolder();
                if (OutlookUtil.CompareFolders(itemParent, _contactFolder) == 0)
                {
                    if (string.IsNullOrEmpty(SyncUtil.GetOutlookNativeItemServerRid(contactItem)))
                    {
                        Trace.WriteLine("add contact by user name:" + contactItem.FullName + " email:" + contactItem.Email1Address);
                        ResetFullSync();
                        return true;
                    }
                    else
                    {
                        Trace.WriteLine("update contact by user name:" + contactItem.FullName + " email:" + contactItem.Email1Address);
                        UpdateContactToServer(contactItem);
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Replaces the item's stored server id with the contact's itemId, only when the stored
        /// value equals contact.rid.ToString(). Exceptions are traced and swallowed.
        /// </summary>
        void resetContactKey(Outlook.ContactItem contactItem, Contact contact)
        {
            try
            {
                if (contactItem != null && contact != null)
                {
                    if (SyncUtil.GetOutlookNativeItemServerRid(contactItem).Equals(contact.rid.ToString()))
                    {
                        SyncUtil.SetOutlookNativeItemServerRid(contactItem, contact.itemId);
                    }
                }
            }catch(Exception e)
            {
                Trace.WriteLine(e, "resetContactKey Exception");
            }
        }

        /// <summary>
        /// Gives the item a new GUID client id only when it has none, so repeated upload attempts
        /// reuse the id that _addServerFailedClientIds tracks.
        /// </summary>
        void fillClientIdToContactItem(Outlook.ContactItem contactItem)
        {
            try
            {
                if(contactItem != null && string.IsNullOrEmpty(SyncUtil.GetOutlookNativeItemClientId(contactItem)))
                {
                    SyncUtil.SetOutlookNativeItemClientId(contactItem, Guid.NewGuid().ToString());
                }
            }catch(Exception e)
            {
                Trace.WriteLine(e, "fillClientIdToContactItem");
            }
        }
    }
}
