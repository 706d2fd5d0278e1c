/*
 * Keeps Outlook calendar folders in step with a server calendar service in both directions.
 * Folders are gathered into the base class's queue of HolderData records: the default calendar
 * plus named per-user calendar folders. A server subscription delivers full reset lists and
 * incremental update lists. Updates are merged into a locked pending list; then, on the UI thread
 * and under the sync mark, the current folder is reconciled item by item by pulling ICS files,
 * pushing local additions or edits, and deleting stale or duplicate copies. Outlook item events
 * forward user changes in the default calendar while no sync runs, and every server callback
 * re-enters through the main-thread control after checking a weak reference to this unit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows.Forms;
using System.Diagnostics;
using Microsoft.Office.Interop.Outlook;
using Newtonsoft.Json.Linq;
using Action = System.Action;
using Application = System.Windows.Forms.Application;
using Exception = System.Exception;
using QuataVik.Util;

namespace QuataVik
{
    /// <summary>
    /// AppoinmentItem
    /// </summary>
    public class SyncCalendarUnit : SyncBaseUnit
    {
        /// <summary>
        /// HolderData of Outlook's default calendar, also queued in _syncDataFromOutlook. Equals
        /// against it chooses the self-calendar reset path, and folder refresh skips it when
        /// pairing by name.
        /// </summary>
        protected HolderData _syncDataFromOutlookDefault = null;
        /// <summary>
        /// Pending update calendars from the subscription thread. PushCalendarListWithLock merges
        /// into it by rid, and PopCalendarsListWithLock takes it whole and leaves null. Touched
        /// only under _calendarsUpdateLock.
        /// </summary>
        protected List<Calendar> _calendarsUpdate = null;
        /// <summary>
        /// Guards _calendarsUpdate between the SDK callback thread and the UI thread.
        /// </summary>
        protected object _calendarsUpdateLock = new object();
        /// <summary>
        /// Server ids of non-meeting items moved within their own folder, which BeforeItemRemove
        /// treats as a time change. The next self-calendar reset uploads each such item if its
        /// action is None, then drops the id.
        /// </summary>
        protected HashSet<string> _calendarMoveItemId = new HashSet<string>();
        /// <summary>
        /// Server ids whose upload just succeeded. An update notification for such an id skips one
        /// re-download and removes the id, so the server's echo of the local edit does not replace
        /// the item.
        /// </summary>
        protected HashSet<string> _calendarUpdateItemId = new HashSet<string>();
        /// <summary>
        /// Server ids deleted locally and sent for deletion on the server. Reset passes do not pull
        /// these ids back. An id leaves the set only when the delete call answers with an error.
        /// </summary>
        protected HashSet<string> _removeCalendarUid = new HashSet<string>();
        /// <summary>
        /// Ids with a download in flight. An id is added only when the SDK accepts the request and
        /// is removed in the callback, so one id is never requested twice at once.
        /// </summary>
        protected HashSet<string> _pullCalendarUid = new HashSet<string>();
        /// <summary>
        /// Ids whose downloaded ICS failed to load or fell outside the date range. Reset passes
        /// skip them from then on, and nothing in this class removes entries.
        /// </summary>
        protected HashSet<string> _loadFailedCalendarUid = new HashSet<string>();
        /// <summary>
        /// Subscription handle filled by SubscribeCalendar through ref. It is -1 before the first
        /// subscribe and is passed to UnsubscribeCalendar before each new subscription.
        /// </summary>
        protected int _calendarSubId = -1;
        protected bool _calendarNeedBind = false;
        /// <summary>
        /// Set by each reset pass to whether the server's reset list was empty.
        /// </summary>
        protected bool _calendarResetEmptyBefore = false;
        /// <summary>
        /// Cutoff for IsCalendarOutOfRange, computed once when the unit is built, so it does not
        /// move forward while the instance lives.
        /// </summary>
        protected DateTime _sixMonthAgo = DateTime.Now.AddMonths(-6);

        /// <summary>
        /// The base stores the control as _mainthreadControl, which every server callback here uses
        /// to get back onto the UI thread.
        /// </summary>
        public SyncCalendarUnit(Control control)
            : base(control)
        {
        }

        /// <summary>
        /// Deletes every server-backed, user-owned item from the default calendar and from each
        /// matching calendar folder, draining the queue as it goes. Afterwards none of those
        /// folders are tracked in _syncDataFromOutlook.
        /// </summary>
        public override void ClearSyncData()
        {
            // false widens the name filter from the user name to the fixed prefix that
            // FormatInformation writes, so calendar folders of every user are collected.
            ReadAllFolerFromOutlook(false);

            while (_syncDataFromOutlook.Count != 0)
            {
                HolderData data = _syncDataFromOutlook.Dequeue();
                ClearDataInTheFolder(data._FolderFromOutlook);
            }
        }

        /// <summary>
        /// Fills the folder queue from Outlook, limited to the default calendar and to folders
        /// whose names contain the current user name.
        /// </summary>
        public override void SyncPrepare()
        {
            ReadAllFolerFromOutlook();
        }

        /// <summary>
        /// Pairs the server's folder list with tracked Outlook folders. The server's
        /// local-default-calendar folder is attached to the default HolderData, and other server
        /// folders go to the Outlook folder whose bracketed name carries their id. The user's
        /// Outlook folders with no server counterpart are emptied and deleted. Server folders with
        /// no Outlook folder get one created and queued.
        /// </summary>
        public override void HandleFolderRefresh(FolderRefreshAllAnswer answer)
        {
            // The work runs synchronously on the UI thread through Invoke; the weak reference lets
            // the closure stop if the unit has been collected.
            WeakReference weakThis = new WeakReference(this);

            _mainthreadControl.Invoke(new Action(() =>
            {
                if (weakThis.Target as SyncCalendarUnit == null)
                {
                    return;
                }

                // An error, a null list or an empty list changes nothing, so a failed refresh
                // never deletes folders.
                if (answer.error == null && answer.calendarFolders != null && answer.calendarFolders.Count != 0)
                {
                    if (_syncDataFromOutlook == null)
                    {
                        _syncDataFromOutlook = new Queue<HolderData>();
                    }

                    // Keyed by server folderId. Matched entries are removed, so what remains
                    // afterwards are server folders that still lack an Outlook folder.
                    Dictionary<string, Folder> dicFolder = new Dictionary<string, Folder>();

                    foreach (Folder folder in answer.calendarFolders)
                    {
                        if (folder.type == BLFolderType.FolderTypeLocalDefaultCalendar)
                        {
                            //just update defalut folder
                            if (SyncFolderIsAlive(_syncDataFromOutlookDefault))
                            {
                                _syncDataFromOutlookDefault._FolderFromServer = folder;
                            }
                        }
                        else
                        {
                            // A second server folder with the same folderId makes Add throw inside
                            // the Invoke.
                            dicFolder.Add(folder.folderId, folder);
                        }
                    }

                    foreach (HolderData holderData in _syncDataFromOutlook)
                    {
                        // The default calendar was already paired above by folder type, not by
                        // name.
                        if (holderData.Equals(_syncDataFromOutlookDefault))
                        {
                            continue;
                        }

                        // A folder that OutlookUtil reports as removed is detached by nulling the
                        // reference, but its HolderData stays in the queue; SyncFolderIsAlive then
                        // reports it as not alive.
                        if (OutlookUtil.FolderItemIsRemoved(ref holderData._FolderFromOutlook))
                        {
                            holderData._FolderFromOutlook = null;
                            continue;
                        }

                        string ownerEmail = "";
                        string folderId = "";

                        // Only names that parse as text plus "[owner_id]" with an owner equal to
                        // the logged-in user are touched. Folders named for other users or without
                        // that shape are left alone.
                        if (GetInformationFromFolderName(holderData._FolderFromOutlook.Name, ref ownerEmail, ref folderId)
                            && StringUtil.StringCompare(ownerEmail, Globals.ThisAddIn.GlobalData.UserName) == 0)
                        {
                            if (dicFolder.ContainsKey(folderId))
                            {
                                holderData._FolderFromServer = dicFolder[folderId];
                                dicFolder.Remove(folderId);
                            }
                            else
                            {
                                // Items are cleared before the folder is deleted.
                                // ClearDataInTheFolder removes only server-backed items that
                                // belong to the user.
                                ClearDataInTheFolder(holderData._FolderFromOutlook);
                                holderData._FolderFromOutlook.Delete();
                                holderData._FolderFromOutlook = null;
                            }
                        }

                    }

                    // Each entry left here is a server folder that no tracked Outlook folder
                    // matched.
                    var enumerator = dicFolder.GetEnumerator();
                    while (enumerator.MoveNext())
                    {
                        var folder = enumerator.Current.Value;
                        // Finds or creates the Outlook folder whose name FormatInformation builds,
                        // then hooks its events. It returns null if that folder is already queued
                        // or creation throws.
                        HolderData holderData = CreateFolderFromInformation(folder.name, Globals.ThisAddIn.GlobalData.UserName, folder);
                        if (holderData != null)
                        {
                            _syncDataFromOutlook.Enqueue(holderData);
                        }
                    }
                }
            }));

        }

        /// <summary>
        /// Runs the base step first. On the first pass over a live current folder, it sets every
        /// item's action marker to Action_None and saves it, so items left in a waiting action are
        /// handled again by the reset state machine. It returns true in every case.
        /// </summary>
        public override bool SyncBefore()
        {
            base.SyncBefore();

            if (_syncDataFromOutlookCurrent != null && (_syncDataFromOutlookCurrent._SyncInitAlready == false) && SyncFolderIsAlive(_syncDataFromOutlookCurrent))
            {
                foreach (AppointmentItem item in _syncDataFromOutlookCurrent._ItemsFromOutlook)
                {
                    SyncUtil.SetOutlookNativeItemAction(item, OutlookNativeItemAction.Action_None);
                    item.Save();
                }
                _syncDataFromOutlookCurrent._SyncInitAlready = true;
            }

            if (_syncDataFromOutlookCurrent != null && _syncDataFromOutlookCurrent._FolderFromOutlook != null)
            {
                Trace.WriteLine($"日历文件夹：{_syncDataFromOutlookCurrent._FolderFromOutlook.Name}，同步开始, init: {_syncDataFromOutlookCurrent._SyncInitAlready}");
            }

            return true;
        }

        /// <summary>
        /// The sync work itself happens asynchronously in the subscription callback; this step only
        /// renews the subscription.
        /// </summary>
        public override void DoSync()
        {
            SubscribeCalendar();
        }

        #region read local data
        /// <summary>
        /// Queues the default calendar first and records it as _syncDataFromOutlookDefault. Then it
        /// scans the direct subfolders of each mail-type root store for appointment folders whose
        /// name contains the filter. The exist set removes repeats by EntryID within this scan, and
        /// CreateFolderFromFolder removes folders already in the queue.
        /// </summary>
        private void ReadAllFolerFromOutlook(bool onlySelf = true)
        {
            MAPIFolder folderCalendar = Globals.ThisAddIn.Application.Session.GetDefaultFolder(OlDefaultFolders.olFolderCalendar);
            HolderData holderData = CreateFolderFromFolder(folderCalendar);
            if (holderData != null)
            {
                _syncDataFromOutlook.Enqueue(holderData);
                _syncDataFromOutlookDefault = holderData;
            }

            // With onlySelf the filter is the user name. Otherwise it is the fixed prefix that
            // FormatInformation puts at the start of every folder name it builds.
            string filter = onlySelf ? Globals.ThisAddIn.GlobalData.UserName : "Minono";
            HashSet<string> exist = new HashSet<string>();

            Folders rootFolders = Globals.ThisAddIn.Application.Session.Folders;
            foreach (MAPIFolder rootFolder in rootFolders)
            {
                // An exception from one root store is traced, and the scan goes on with the next
                // root.
                try
                {
                    if (rootFolder.DefaultItemType == OlItemType.olMailItem)
                    {
                        Folders subFolders = rootFolder.Folders;
                        foreach (MAPIFolder folder in subFolders)
                        {
                            if (folder.DefaultItemType == OlItemType.olAppointmentItem && !exist.Contains(folder.EntryID) && folder.Name.Contains(filter))
                            {
                                HolderData holderDataForOne = CreateFolderFromFolder(folder);
                                if (holderDataForOne != null)
                                {
                                    _syncDataFromOutlook.Enqueue(holderDataForOne);
                                    exist.Add(folder.EntryID);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(string.Format("SyncPrepare in SyncCalendarUnit {0}", ex.Message)); 
                }
            }
        }

        /// <summary>
        /// Wraps an Outlook folder in a HolderData and hooks three events: ItemAdd on the stored
        /// Items object, BeforeItemMove on the folder, and FolderAdd on its subfolder collection.
        /// It returns null for a null folder or one that CompareFolders finds equal to a queued
        /// folder.
        /// </summary>
        private HolderData CreateFolderFromFolder(MAPIFolder folder)
        {
            // A folder already queued is skipped, so a second login does not subscribe it twice.
            if (folder == null || _syncDataFromOutlook.Any(data => OutlookUtil.CompareFolders(data._FolderFromOutlook, folder) == 0))
            {
                return null;
            }

            HolderData holderData = new HolderData();
            holderData._FolderFromOutlook = folder;
            holderData._ItemsFromOutlook = folder.Items;
            holderData._ItemsFromOutlook.ItemAdd += ItemAddEvent;
            ((Microsoft.Office.Interop.Outlook.Folder)folder).BeforeItemMove += BeforeItemRemove;
            folder.Folders.FolderAdd += FolderAddEvent;
            return holderData;
        }

        /// <summary>
        /// Gets the calendar folder named from folderName, owner and server folder id through
        /// OutlookUtil.RefreshFolder, wraps it, and attaches the server folder. Any exception is
        /// traced and yields null.
        /// </summary>
        private HolderData CreateFolderFromInformation(string folderName, string ownerEmail, Folder serverFolder)
        {
            try
            {
                MAPIFolder folder = null;
                OutlookUtil.RefreshFolder(ref folder, FormatInformation(folderName, ownerEmail, serverFolder.folderId),
                    OlItemType.olAppointmentItem, OlDefaultFolders.olFolderCalendar);
                HolderData holderData = CreateFolderFromFolder(folder);
                if (holderData != null)
                {
                    holderData._FolderFromServer = serverFolder;
                }
                return holderData;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex, "CreateFolderFromInformation Failed");
                return null;
            }
        }

        /// <summary>
        /// Takes the text between the first '[' and the last ']' and splits it at the last '_' into
        /// owner and folder id. For example, "Team[user_x@host_7]" gives owner "user_x@host" and id
        /// "7", since the last underscore is used. It returns false, leaving both refs untouched,
        /// when a bracket or the underscore is missing.
        /// </summary>
        private bool GetInformationFromFolderName(string folderName, ref string ownerEmail, ref string folderId)
        {
            if (string.IsNullOrEmpty(folderName))
            {
                return false;
            }

            int nBeginIndex = folderName.IndexOf('[');
            if (nBeginIndex == -1)
            {
                return false;
            }
            int nEndIndex = folderName.LastIndexOf(']');
            if (nEndIndex == -1)
            {
                return false;
            }
            string userInfo = folderName.Substring(nBeginIndex + 1, nEndIndex - nBeginIndex - 1);
            int nSplitIndex = userInfo.LastIndexOf('_');
            if (nSplitIndex == -1)
            {
                return false;
            }
            ownerEmail = userInfo.Substring(0, nSplitIndex);
            folderId = userInfo.Substring(nSplitIndex + 1);
            return true;
        }

        /// <summary>
        /// Builds the name that GetInformationFromFolderName parses back: the fixed prefix, an
        /// underscore, the server folder name, then "[owner_id]". For example, name "Work", owner
        /// "u@h" and id "9" end in "_Work[u@h_9]".
        /// </summary>
        private string FormatInformation(string folderName, string ownerEmail, string folderId)
        {
            return $"Minono_{folderName}[{ownerEmail}_{folderId}]";
        }

        /// <summary>
        /// Subfolders are not kept inside tracked calendar folders; any folder added to one is
        /// deleted right away.
        /// </summary>
        public void FolderAddEvent(MAPIFolder folder)
        {
            //Calendar can not be folder
            Trace.WriteLine($"Folder Add in SyncCalendarUnit {folder.Name}");
            folder.Delete();

        }
        #endregion

        #region Outlook Item Event
        /// <summary>
        /// Uploads a new appointment only when no sync is running and it landed in the default
        /// calendar. Items created while the sync mark is set, and items added to other folders,
        /// are only traced.
        /// </summary>
        private void ItemAddEvent(object item)
        {
            AppointmentItem appointmentItem = item as AppointmentItem;
            if (appointmentItem != null)
            {
                Trace.WriteLine($"Item Add in SyncCalendarUnit {appointmentItem.Subject}");
                if(!GetSyncMark())
                {
                    // The folder is compared by OutlookUtil.CompareFolders, not by reference,
                    // because each GetDefaultFolder call returns a fresh COM wrapper.
                    if(OutlookUtil.CompareFolders(appointmentItem.Parent as MAPIFolder, Globals.ThisAddIn.Application.Session.GetDefaultFolder(OlDefaultFolders.olFolderCalendar)) == 0)
                    {
                        AddCalendarToServer(appointmentItem);
                    }else
                    {
                        Trace.WriteLine($"Item Add: {appointmentItem.Subject} in the none default folder");
                    }
                }
                else
                {
                    Trace.WriteLine($"Item Add: {appointmentItem.Subject} when sync");
                }
            }
        }

        /// <summary>
        /// Handles Outlook's before-move event, which fires for moves and deletions. It works out
        /// the source folder, then treats a move onto that same folder as a time change. Any other
        /// move out of the default calendar, outside a sync, deletes the item on the server.
        /// </summary>
        private void BeforeItemRemove(object Item, MAPIFolder MoveTo, ref bool Cancel)
        {
            AppointmentItem appointmentItem = Item as AppointmentItem;
            if (appointmentItem != null)
            {
                MAPIFolder from = null;               
                // For an occurrence or exception, Parent is the recurring master appointment,
                // whose own Parent is the folder.
                if (appointmentItem.RecurrenceState == OlRecurrenceState.olApptOccurrence || appointmentItem.RecurrenceState == OlRecurrenceState.olApptException)
                {
                    AppointmentItem recurringAppointment = appointmentItem.Parent as AppointmentItem;
                    if (recurringAppointment != null)
                    {
                        from = recurringAppointment.Parent as MAPIFolder;

                    }
                }
                else
                {
                    from = appointmentItem.Parent as MAPIFolder;
                }


                // Source and target folders are the same, which this handler treats as a change of
                // time rather than a removal.
                if (OutlookUtil.CompareFolders(from, MoveTo) == 0)
                {
                    var defaultCalendarFolder = Globals.ThisAddIn.Application.Session.GetDefaultFolder(OlDefaultFolders.olFolderCalendar);
                    if (OutlookUtil.CompareFolders(defaultCalendarFolder, from) != 0)
                    {
                        // Outside the default calendar the time change is refused: setting Cancel
                        // aborts the move in Outlook.
                        Cancel = true;
                    }
                    else
                    {
                        // In the default calendar the server id is recorded so that the next
                        // self-calendar reset uploads the change.
                        MarkItemNeedUpdate(appointmentItem);
                    }
                    Trace.WriteLine($"Calendar Change Time {appointmentItem.Subject}");
                    return;
                }

                Trace.WriteLine($"Item Remove: {appointmentItem.Subject}");
                if (!GetSyncMark())
                {
                    if(OutlookUtil.CompareFolders(Globals.ThisAddIn.Application.Session.GetDefaultFolder(OlDefaultFolders.olFolderCalendar), from) == 0)
                    {
                        // Only removals from the default calendar are sent to the server; removals
                        // from other tracked folders stay local.
                        DeleteCalendarToServer(appointmentItem);
                    }
                }
                else
                {
                    Trace.WriteLine($"Item Remove: {appointmentItem.Subject} when sync");
                }
            }
        }

        #endregion

        #region Solve Data Between Server And Outlook
        /// <summary>
        /// 清空文件夹中所有数据
        /// </summary>
        /// <param name="folder"></param>
        private void ClearDataInTheFolder(MAPIFolder folder)
        {
            // A null folder, for example one detached during folder refresh, is ignored.
            if (folder == null)
            {
                return;
            }

            //只删自己的
            List<AppointmentItem> toBeRemoved = new List<AppointmentItem>();
            // Items are collected first and deleted afterwards, so folder.Items is not changed
            // while it is being enumerated. Every IterationMaxCount items the message loop is
            // pumped. If the main control was disposed meanwhile, the method returns without
            // deleting anything.
            int iterator = 0;
            foreach (AppointmentItem item in folder.Items)
            {
                // Only items with a server id that belong to the user are removed; local-only
                // items and other people's meetings stay.
                if (!string.IsNullOrEmpty(SyncUtil.GetOutlookNativeItemServerRid(item)) &&
                    OutlookUtil.IsMeetingBelongUser(item, Globals.ThisAddIn.GlobalData.UserName))
                {
                    toBeRemoved.Add(item);
                }

                if ((++iterator) % IterationMaxCount == 0)
                {
                    Application.DoEvents();
                    if (_mainthreadControl.IsDisposed)
                    {
                        return;
                    }
                }
            }

            foreach (AppointmentItem item in toBeRemoved)
            {
                Trace.WriteLine($"[ClearDataInTheFolder] delete: {item.Subject} ");
                item.Delete();
            }
            toBeRemoved.Clear();
        }

        /// <summary>
        /// Passes the previous handle to UnsubscribeCalendar, then subscribes again for the user.
        /// The callback merges answer.calendarsWithUpdate into the pending list on the calling
        /// thread. Then, on the UI thread and only if the current folder is alive and no sync runs,
        /// it sets the sync mark, applies any reset list to the current folder, drains pending
        /// updates, and clears the mark in finally.
        /// </summary>
        private void SubscribeCalendar()
        {
            if (!SyncFolderIsAlive(_syncDataFromOutlookCurrent))
            {
                return;
            }

            WeakReference weakThis = new WeakReference(this);

            Globals.ThisAddIn.SDKAdapter.UnsubscribeCalendar(_calendarSubId);

            Globals.ThisAddIn.SDKAdapter.SubscribeCalendar(Globals.ThisAddIn.GlobalData.UserName,
                (CalendarSubscribeAnswer answer) =>
                {
                    var target = weakThis.Target as SyncCalendarUnit;
                    if (target == null)
                    {
                        return;
                    }

                    // The receive time is recorded before the answer's error is looked at.
                    UpdateLastReceivedTime(DateTime.Now);

                    // Updates are merged before any early return below, so when the UI part bails
                    // they wait in _calendarsUpdate for a later callback.
                    PushCalendarListWithLock(answer.calendarsWithUpdate, ref _calendarsUpdate, _calendarsUpdateLock);

                    // BeginInvoke queues the work without blocking the SDK thread.
                    target._mainthreadControl.BeginInvoke(new Action(() =>
                    {
                        if (weakThis.Target as SyncCalendarUnit == null)
                        {
                            return;
                        }

                        if (answer.error == null)
                        {
                            if (!SyncFolderIsAlive(_syncDataFromOutlookCurrent))
                            {
                                return;
                            }

                            // If a sync is already running, this answer's reset list is dropped,
                            // but its updates stay pending.
                            if (GetSyncMark())
                            {
                                return;
                            }

                            // While the mark is set, ItemAddEvent and BeforeItemRemove only trace,
                            // so items created or deleted here are not sent back to the server.
                            MarkSync(true);
                            try
                            {
                                List<Calendar> calendarsWithReset = answer.calendarsWithReset;
                                // A null reset list means only pending updates are applied. An
                                // empty but non-null list still runs a reset, which can delete
                                // local server-backed items missing from it.
                                if (calendarsWithReset != null)
                                {
                                    Trace.WriteLine(string.Format("SyncCalendarWithRest Begin Folder:{0}", _syncDataFromOutlookCurrent._FolderFromOutlook.Name));
                                    DateTime t1 = DateTime.Now;
                                    SyncCalendarWithReset(calendarsWithReset, _syncDataFromOutlookCurrent);
                                    DateTime t2 = DateTime.Now;
                                    Trace.WriteLine(string.Format("SyncCalendarWithReset Completed. Folder:{0}. Count:{1} Cost:{2}", _syncDataFromOutlookCurrent._FolderFromOutlook.Name, _syncDataFromOutlookCurrent._FolderFromOutlook.Items.Count, t2 - t1));
                                }

                                // The variable is reused for the pending updates, which already
                                // include this answer's own updates.
                                calendarsWithReset = PopCalendarsListWithLock(ref _calendarsUpdate, _calendarsUpdateLock);
                                if (!CollectionUtil.IsEmpty(calendarsWithReset))
                                {
                                    Trace.WriteLine("SyncCalendarWithUpdate Start");
                                    SyncCalendarWithUpdate(calendarsWithReset);
                                }
                            }
                            catch (Exception ex)
                            {
                                // An exception aborts the rest of this pass; the finally block
                                // still clears the sync mark.
                                Trace.WriteLine(ex, "SyncCalendar Exception");
                            }
                            finally
                            {
                                MarkSync(false);
                            }
                        }
                        else
                        {
                            Globals.ThisAddIn.GlobalData.HandleServerError(answer.error);
                        }
                    }));
                }, ref _calendarSubId);

        }

        /// <summary>
        /// Merges source into destination by rid, with source entries replacing destination entries
        /// that share a rid. Destination is replaced by a new list built from the dictionary
        /// values. A null source leaves destination unchanged. For example, destination rids {1,2}
        /// and source rids {2,3} give {1, 2 from source, 3}.
        /// </summary>
        private void PushCalendarListWithLock(List<Calendar> calendarsSource, ref List<Calendar> calendarsDestination, object calendarsLock)
        {
            if (calendarsSource != null)
            {
                Dictionary<ulong, Calendar> calendarDictionaryMerge = new Dictionary<ulong, Calendar>();
                lock (calendarsLock)
                {
                    if (!CollectionUtil.IsEmpty(calendarsDestination))
                    {
                        foreach (Calendar calendar in calendarsDestination)
                        {
                            if (calendarDictionaryMerge.ContainsKey(calendar.rid))
                            {
                                calendarDictionaryMerge[calendar.rid] = calendar;
                            }
                            else
                            {
                                calendarDictionaryMerge.Add(calendar.rid, calendar);
                            }
                        }
                    }

                    foreach (Calendar calendarWithUpdate in calendarsSource)
                    {
                        if (calendarDictionaryMerge.ContainsKey(calendarWithUpdate.rid))
                        {
                            calendarDictionaryMerge[calendarWithUpdate.rid] = calendarWithUpdate;
                        }
                        else
                        {
                            calendarDictionaryMerge.Add(calendarWithUpdate.rid, calendarWithUpdate);
                        }
                    }
                    calendarsDestination = new List<Calendar>(calendarDictionaryMerge.Values);
                }
            }
        }

        /// <summary>
        /// Hands out the whole pending list and leaves null behind under the lock, so each pending
        /// entry is taken once. It returns null when nothing is pending.
        /// </summary>
        private List<Calendar> PopCalendarsListWithLock(ref List<Calendar> calendarsDestination, object calendarsLock)
        {
            List<Calendar> calendarsPending = null;
            lock (calendarsLock)
            {
                calendarsPending = calendarsDestination;
                calendarsDestination = null;
            }
            return calendarsPending;
        }

        /// <summary>
        /// Keeps the calendars whose folderRid and folderId both match the holder's server folder,
        /// keyed by itemId, with the first entry per id kept. It returns null for empty input or a
        /// holder without a server folder.
        /// </summary>
        private Dictionary<string, Calendar> PickCalendarMessage(List<Calendar> calendars, HolderData holderData)
        {

            if (calendars == null || calendars.Count == 0 || holderData == null || holderData._FolderFromServer == null)
            {
                return null;
            }

            Dictionary<string, Calendar> calendarslocal = new Dictionary<string, Calendar>();
            foreach (Calendar temp in calendars)
            {
                if ((!calendarslocal.ContainsKey(temp.itemId)) && (holderData._FolderFromServer.rid == temp.folderRid
                    && StringUtil.StringCompare(holderData._FolderFromServer.folderId, temp.folderId) == 0))
                {
                    calendarslocal.Add(temp.itemId, temp);
                }
            }

            return calendarslocal;
        }

        /// <summary>
        /// The whole reset is skipped while OutlookUtil.isOutlookActive reports true, leaving local
        /// items untouched for this answer.
        /// </summary>
        private void SyncCalendarWithReset(List<Calendar> calendarsWithReset, HolderData holderData)
        {
            if (OutlookUtil.isOutlookActive())
            {
                Trace.WriteLine("SyncCalendarWithReset return because of OutlookActive");
                return;
            }

            // An empty server list still goes through the reset, where local server-backed items
            // can be deleted.
            _calendarResetEmptyBefore = calendarsWithReset.Count == 0;
            if (holderData.Equals(_syncDataFromOutlookDefault))                
            {
                Trace.WriteLine("sync calendar with default");
                SyncCalendarWithResetForSelfCalendar(calendarsWithReset, holderData);
            }
            else
            {
                Trace.WriteLine("sync calendar with shared");
                SyncCalendarWithResetForShareCalendar(calendarsWithReset, holderData);
            }
        }
         
        /// <summary>
        /// Reconciles the default calendar in three passes. First it builds a server map for this
        /// folder. Then it walks local items, deleting out-of-range or duplicate server-backed
        /// copies and binding or uploading unbound ones. Finally it pulls server entries with no
        /// local copy and deletes local server-backed items the server no longer lists. Pulls and
        /// deletions in that last pass are skipped when an upload happened in the walk.
        /// </summary>
        private void SyncCalendarWithResetForSelfCalendar(List<Calendar> calendarsWithReset, HolderData holderData)
        {
            Dictionary<string, Calendar> dicCalendarFromServer = new Dictionary<string, Calendar>();
            foreach (Calendar calendar in calendarsWithReset)
            {
                // Each loop stops once the time slice is spent while Outlook is active. The folder
                // is then left half-reconciled, and the final delete pass does not run.
                if (OutOfTimeSlice() && OutlookUtil.isOutlookActive())
                {
                    Trace.WriteLine("self calendar sync is interrupted");
                    return;
                }

                // Keeps the first entry per itemId, and only entries whose folderId matches this
                // holder's server folder.
                if (dicCalendarFromServer.ContainsKey(calendar.itemId) ||
                    StringUtil.StringCompare(holderData._FolderFromServer.folderId, calendar.folderId) != 0)
                {
                    continue;
                }

                dicCalendarFromServer.Add(calendar.itemId, calendar);
            }
            Trace.WriteLine($"self calendar in answer count={dicCalendarFromServer.Count}");

            Dictionary<string, AppointmentItem> itemsAlreadyChecked = new Dictionary<string, AppointmentItem>();
            bool calendarAdd = false;
            foreach (AppointmentItem item in holderData._ItemsFromOutlook)
            {
                if (OutOfTimeSlice() && OutlookUtil.isOutlookActive())
                {
                    Trace.WriteLine("self calendar sync is interrupted");
                    return;
                }

                //out of date calendar
                if (IsCalendarOutOfRange(item) && !string.IsNullOrEmpty(SyncUtil.GetOutlookNativeItemServerRid(item)))
                {
                    Trace.WriteLine($"delete overtime calendar. subject={item.Subject}");
                    item.Delete();
                    continue;
                }

                //sync state machine
                OutlookNativeItemAction action = SyncUtil.GetOutlookNativeItemAction(item);
                string serverId = SyncUtil.GetOutlookNativeItemServerRid(item);
                if (!string.IsNullOrEmpty(serverId))
                {
                    // The first local item seen for a server id is kept; later copies with the
                    // same id are deleted.
                    if (itemsAlreadyChecked.Keys.Contains(serverId))
                    {
                        Trace.WriteLine($"delete repeat calendar. id={serverId}, subject={item.Subject}");
                        item.Delete();
                        continue;
                    }
                    itemsAlreadyChecked[serverId] = item;
                }
                else if (action == OutlookNativeItemAction.Action_None || action == OutlookNativeItemAction.Action_Add)
                {
                    string itemId = SyncUtil.GetCalendarUID(item);
                    // An unbound item whose calendar UID matches a server itemId is bound to that
                    // id and saved instead of being uploaded again.
                    if (dicCalendarFromServer.ContainsKey(itemId))
                    {
                        SyncUtil.SetOutlookNativeItemServerRid(item, itemId);
                        item.Save();
                        itemsAlreadyChecked[itemId] = item;
                        Trace.WriteLine($"save calendar. id={serverId}, subject={item.Subject}");
                    }
                    else
                    {
                        if (AddCalendarToServer(item))
                        { 
                            Trace.WriteLine($"add calendar to server. id={serverId}, subject={item.Subject}");
                            // After a successful upload, the final loops neither pull missing
                            // entries nor delete unlisted local items in this pass.
                            calendarAdd = true;
                        }
                    }
                    continue;
                }
                else
                {
                    continue;
                }
            }

            foreach (Calendar calendar in dicCalendarFromServer.Values)
            {
                AppointmentItem findItem = null;
                string serverId = calendar.itemId;

                // Matched ids are removed, so what remains in itemsAlreadyChecked are local items
                // the server list lacks.
                if (itemsAlreadyChecked.ContainsKey(serverId))
                {
                    findItem = itemsAlreadyChecked[serverId];
                    itemsAlreadyChecked.Remove(serverId);

                    // A moved item with no pending action is uploaded now, and its move record is
                    // cleared.
                    if ((SyncUtil.GetOutlookNativeItemAction(findItem) == OutlookNativeItemAction.Action_None) && _calendarMoveItemId.Contains(serverId))
                    {
                        UpdateCalendarToServer(findItem);
                        _calendarMoveItemId.Remove(serverId);
                    }
                }
                else if (!calendarAdd && !_removeCalendarUid.Contains(calendar.itemId) && !_loadFailedCalendarUid.Contains(calendar.itemId))
                {
                    // Entries that were deleted locally, failed to load before, or arrived in a
                    // pass that uploaded are not downloaded.
                    PullCalendarICSFromServer(calendar.itemId, holderData._FolderFromOutlook);
                } 

            }

            // Local server-backed items not in the server list are deleted here, whether or not
            // they are meetings.
            if (!calendarAdd && itemsAlreadyChecked.Values.Count != 0)
            {
                foreach (AppointmentItem item in itemsAlreadyChecked.Values)
                {
                    // Both branches delete the item; only the trace text differs.
                    if (OutlookUtil.IsMeeting(item))
                    {
                        Trace.WriteLine("delete meeting is belong to " + Globals.ThisAddIn.GlobalData.UserName);
                        item.Delete();
                        continue;
                    }

                    Trace.WriteLine("delete appointment is belong to " + Globals.ThisAddIn.GlobalData.UserName);
                    item.Delete();
                }
            }
        }

        /// <summary>
        /// Same three passes as the self reset, but nothing is ever uploaded. Unbound items with a
        /// matching UID are bound, and other unbound items are ignored. Missing server entries are
        /// pulled unless removed or failed before. Local server-backed items the server list lacks
        /// are deleted.
        /// </summary>
        private void SyncCalendarWithResetForShareCalendar(List<Calendar> calendarsWithReset, HolderData holderData)
        {
            Dictionary<string, Calendar> dicCalendarFromServer = new Dictionary<string, Calendar>();
            foreach (Calendar calendar in calendarsWithReset)
            {
                if (OutOfTimeSlice() && OutlookUtil.isOutlookActive())
                {
                    Trace.WriteLine("[SyncCalendarWithResetForShareCalendar] shared calendar sync is interrupted");
                    return;
                }

                if (dicCalendarFromServer.ContainsKey(calendar.itemId) ||
                    StringUtil.StringCompare(holderData._FolderFromServer.folderId, calendar.folderId) != 0)
                {
                    continue;
                }

                dicCalendarFromServer.Add(calendar.itemId, calendar);
            }
            Trace.WriteLine($"[SyncCalendarWithResetForShareCalendar] share calendar in answer count={dicCalendarFromServer.Count}");

            Dictionary<string, AppointmentItem> itemsAlreadyChecked = new Dictionary<string, AppointmentItem>();
            foreach (AppointmentItem item in holderData._ItemsFromOutlook)
            {
                if (OutOfTimeSlice() && OutlookUtil.isOutlookActive())
                {
                    Trace.WriteLine("[SyncCalendarWithResetForShareCalendar] shared calendar sync is interrupted");
                    return;
                }

                //out of date calendar
                if (IsCalendarOutOfRange(item) && !string.IsNullOrEmpty(SyncUtil.GetOutlookNativeItemServerRid(item)))
                {
                    Trace.WriteLine($"[SyncCalendarWithResetForShareCalendar] the calendar is overtime. subject={item.Subject}");
                    item.Delete();
                    continue;
                }

                //sync state machine
                //ignore update

                OutlookNativeItemAction action = SyncUtil.GetOutlookNativeItemAction(item);
                string serverId = SyncUtil.GetOutlookNativeItemServerRid(item);
                if (!string.IsNullOrEmpty(serverId))
                {
                    if (itemsAlreadyChecked.Keys.Contains(serverId))
                    {
                        Trace.WriteLine($"[SyncCalendarWithResetForShareCalendar] the calendar is repeat. id={serverId}, subject={item.Subject}");
                        item.Delete();
                        continue;
                    }
                    itemsAlreadyChecked[serverId] = item;
                }
                else if (action == OutlookNativeItemAction.Action_None || action == OutlookNativeItemAction.Action_Add)
                {
                    string itemId = SyncUtil.GetCalendarUID(item);
                    if (dicCalendarFromServer.ContainsKey(itemId))
                    {
                        SyncUtil.SetOutlookNativeItemServerRid(item, itemId);
                        item.Save();
                        itemsAlreadyChecked[itemId] = item;
                    }
                    // Unbound items whose UID the server does not list stay local and unsynced.
                    continue;
                }
                else
                {
                    continue;
                }
            }

            foreach (Calendar calendar in dicCalendarFromServer.Values)
            {
                string serverId = calendar.itemId;
                if (itemsAlreadyChecked.ContainsKey(serverId))
                {
                    itemsAlreadyChecked.Remove(serverId);
                }
                else
                {
                    if (!_removeCalendarUid.Contains(calendar.itemId) && !_loadFailedCalendarUid.Contains(calendar.itemId))
                    {
                        PullCalendarICSFromServer(calendar.itemId, holderData._FolderFromOutlook);
                    }
                    continue;
                }
            }

            // These are local items carrying a server id that the reset list no longer contains.
            if (itemsAlreadyChecked.Values.Count != 0)
            {
                foreach (AppointmentItem item in itemsAlreadyChecked.Values)
                {                   
                    Trace.WriteLine($"[SyncCalendarWithResetForShareCalendar] delete the calendar is repeat. subject={item.Subject}");
                    item.Delete();
                }
            }
        }

        /// <summary>
        /// Applies incremental updates. It merges in any newly pending list and removes repeats by
        /// itemId. Then, once per server folder, it maps server id to local item. Each matched item
        /// in Action_None is re-downloaded, unless its id is in _calendarUpdateItemId, in which
        /// case that one echo is used up instead. Updates for untracked folders or items with no
        /// local copy are skipped.
        /// </summary>
        private void SyncCalendarWithUpdate(List<Calendar> calendarsWithUpdate)
        {
            if (CollectionUtil.IsEmpty(calendarsWithUpdate))
            {
                return;
            }

            Dictionary<string, Dictionary<string, AppointmentItem>> folderItemsMap = new Dictionary<string, Dictionary<string, AppointmentItem>>();

            // Picks up updates that the subscription thread merged after the caller's pop.
            List<Calendar> calendarsPending = PopCalendarsListWithLock(ref _calendarsUpdate, _calendarsUpdateLock);
            if (!CollectionUtil.IsEmpty(calendarsPending))
            {
                if (CollectionUtil.IsEmpty(calendarsWithUpdate))
                {
                    calendarsWithUpdate = calendarsPending;
                }
                else
                {
                    // Pending entries are added first and later ones with the same rid are
                    // ignored, so pending wins here. PushCalendarListWithLock does the reverse and
                    // lets the newer list win.
                    Dictionary<UInt64, Calendar> calendarDictionaryMerge = new Dictionary<ulong, Calendar>();
                    foreach (Calendar calendar in calendarsPending)
                    {
                        if (!calendarDictionaryMerge.ContainsKey(calendar.rid))
                        {
                            calendarDictionaryMerge.Add(calendar.rid, calendar);
                        }
                    }

                    foreach (Calendar calendar in calendarsWithUpdate)
                    {
                        if (!calendarDictionaryMerge.ContainsKey(calendar.rid))
                        {
                            calendarDictionaryMerge.Add(calendar.rid, calendar);
                        }
                    }
                    calendarsWithUpdate = new List<Calendar>(calendarDictionaryMerge.Values);
                }
            }

            // The first entry per itemId wins.
            Dictionary<string, Calendar> calendarDictionary = new Dictionary<string, Calendar>();
            foreach (Calendar calendar in calendarsWithUpdate)
            {
                if (calendarDictionary.ContainsKey(calendar.itemId))
                {
                    continue;
                }
                calendarDictionary.Add(calendar.itemId, calendar);
            }

            foreach (Calendar calendar in calendarDictionary.Values)
            {
                if (!folderItemsMap.ContainsKey(calendar.folderId))
                {    
                    // GetSyncFolderByFolderId returns only live holders whose server folder id
                    // matches; the skipped folder gets no map, so each of its later calendars is
                    // skipped the same way.
                    HolderData holderData = GetSyncFolderByFolderId(calendar.folderId);
                    if (holderData == null)
                    {
                        //may update shared folder, but we do not recive shared folder events in MINONO-4418 
                        continue;
                    }
                    // Built once per folderId and reused for later calendars of the same folder. A
                    // later item with the same server id overwrites an earlier one.
                    Dictionary<string, AppointmentItem> itemsAlreadyChecked = new Dictionary<string, AppointmentItem>();
                    foreach (AppointmentItem item in holderData._ItemsFromOutlook)
                    {
                        string serverId = SyncUtil.GetOutlookNativeItemServerRid(item);
                        if (!string.IsNullOrEmpty(serverId))
                        {
                            itemsAlreadyChecked[serverId] = item;
                        }
                    }

                    folderItemsMap[calendar.folderId] = itemsAlreadyChecked;
                }

                Dictionary<string, AppointmentItem> folderItems = folderItemsMap[calendar.folderId];
                string serverUid = calendar.itemId;
                if (folderItems.ContainsKey(serverUid))
                {
                    AppointmentItem item = folderItems[serverUid];
                    // Items waiting on an upload callback or in another action are not overwritten
                    // by the download.
                    if (SyncUtil.GetOutlookNativeItemAction(item) == OutlookNativeItemAction.Action_None)
                    {
                        if (!_calendarUpdateItemId.Contains(serverUid))
                        {
                            HolderData holderData = GetSyncFolderByFolderId(calendar.folderId);
                            if (holderData != null)
                            {
                                // Replaces the local item with a freshly downloaded copy of the
                                // server version.
                                PullCalendarICSFromServer(item, holderData._FolderFromOutlook);
                            }
                        }
                        else
                        {
                            _calendarUpdateItemId.Remove(serverUid);
                        }
                    }

                }
            }

        }

        /// <summary>
        /// A null holder, or one whose Outlook folder is reported removed, counts as not alive.
        /// </summary>
        private bool SyncFolderIsAlive(HolderData holderData)
        {
            return holderData != null && !OutlookUtil.FolderItemIsRemoved(ref holderData._FolderFromOutlook);
        }

        /// <summary>
        /// Returns the first live holder whose server folder id matches, or null when none does.
        /// </summary>
        private HolderData GetSyncFolderByFolderId(string folderId)
        {
            foreach(HolderData holderData in _syncDataFromOutlook)
            {
                if (!SyncFolderIsAlive(holderData))
                {
                    continue;
                }

                if (holderData._FolderFromServer != null &&
                    StringUtil.StringCompare(folderId, holderData._FolderFromServer.folderId) == 0)
                {
                    return holderData;
                }
            }
            return null;
        }

        /// <summary>
        /// Uploads a local appointment as a new server item. It refuses when logged out, when the
        /// item is already bound or is a meeting, or when its action is other than None or Add. It
        /// returns true only when the SDK accepts the request. The item then stays in
        /// Action_WaitAddCB until the callback sets Action_None and, on success, stores the
        /// returned itemId.
        /// </summary>
        private bool AddCalendarToServer(AppointmentItem item)
        {
            if (item == null || !Globals.ThisAddIn.GlobalData.Logined)
            {
                return false;
            }

            //judge by outlook item
            if (!string.IsNullOrEmpty(SyncUtil.GetOutlookNativeItemServerRid(item)))
            {
                return false;
            }
            // MarkItemUpdated binds a new meeting owned by the user to its UID and saves it;
            // meetings are refused by either check.
            if (MarkItemUpdated(item) || OutlookUtil.IsMeeting(item))
            {
                return false;
            }

            OutlookNativeItemAction action = SyncUtil.GetOutlookNativeItemAction(item);
            if (action != OutlookNativeItemAction.Action_None && action != OutlookNativeItemAction.Action_Add)
            {
                Trace.WriteLine($"Calendar Item Add Action before is: {action}");
                return false;
            }

            // The ICS file is deleted in the callback once the request has completed.
            string icsLocalFilePath = SyncUtil.SaveCalendarToICS(item);

            WeakReference weakThis = new WeakReference(this);

            // An empty itemId makes this an add; the server's new id comes back in answer.itemId.
            if (Globals.ThisAddIn.SDKAdapter.UpdateCalendarICS(
                account: Globals.ThisAddIn.GlobalData.UserName,
                icsLocalPath: icsLocalFilePath,
                itemId: "", //add calendar has no id at first
                delegater: (UpdateCalendarICSAnswer answer) =>
                {
                    if (weakThis.Target as SyncCalendarUnit == null)
                    {
                        return;
                    }

                    UpdateLastReceivedTime(DateTime.Now);
                    // clean local ics file which sent to server
                    File.Delete(icsLocalFilePath);

                    // Invoke blocks the SDK thread until the UI thread has written the result onto
                    // the item.
                    _mainthreadControl.Invoke(new Action(() =>
                    {
                        if (weakThis.Target as SyncCalendarUnit == null)
                        {
                            return;
                        }
                        // If the item was deleted while the request was in flight, nothing is
                        // written back.
                        if (OutlookUtil.AppointmentItemIsRemoved(ref item))
                        {
                            return;
                        }

                        if (answer.error == null)
                        {
                            SyncUtil.SetOutlookNativeItemAction(item, OutlookNativeItemAction.Action_None);
                            SyncUtil.SetOutlookNativeItemServerRid(item, answer.itemId);
                            item.Save();
                            
                        }
                        else
                        {
                            // On error the action goes back to None, so a later self-calendar
                            // reset can try the upload again.
                            SyncUtil.SetOutlookNativeItemAction(item, OutlookNativeItemAction.Action_None);
                            item.Save();
                            Globals.ThisAddIn.GlobalData.HandleServerError(answer.error);
                        }
                    }));

                }
                ))
            {
                SyncUtil.SetOutlookNativeItemAction(item, OutlookNativeItemAction.Action_WaitAddCB);
                item.Save();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Uploads edits of a bound, non-meeting item whose action is None or Update, marking it
        /// Action_WaitUpdateCB while waiting. On success, its server id goes into
        /// _calendarUpdateItemId and a server refresh is requested. Items in any other action are
        /// only traced.
        /// </summary>
        private void UpdateCalendarToServer(AppointmentItem item)
        {
            if (item == null || !Globals.ThisAddIn.GlobalData.Logined)
            {
                return;
            }

            string itemId = SyncUtil.GetOutlookNativeItemServerRid(item);
            if (string.IsNullOrEmpty(itemId))
            {
                return;
            }

            if (OutlookUtil.IsMeeting(item))
            {
                return;
            }

            OutlookNativeItemAction action = SyncUtil.GetOutlookNativeItemAction(item);
            if (action == OutlookNativeItemAction.Action_None || action == OutlookNativeItemAction.Action_Update)
            {
                string icsLocal = SyncUtil.SaveCalendarToICS(item);

                WeakReference weakThis = new WeakReference(this);

                if (Globals.ThisAddIn.SDKAdapter.UpdateCalendarICS(
                    account: Globals.ThisAddIn.GlobalData.UserName,
                    icsLocalPath: icsLocal,
                    itemId: itemId,
                    delegater: (UpdateCalendarICSAnswer answer) =>
                    {
                        if (weakThis.Target as SyncCalendarUnit == null)
                        {
                            return;
                        }

                        UpdateLastReceivedTime(DateTime.Now);
                        // clean local ics file which sent to server
                        File.Delete(icsLocal);

                        _mainthreadControl.Invoke(new Action(() =>
                        {
                            if (weakThis.Target as SyncCalendarUnit == null)
                            {
                                return;
                            }
                            if (OutlookUtil.AppointmentItemIsRemoved(ref item))
                            {
                                return;
                            }

                            if (answer.error == null)
                            {
                                SyncUtil.SetOutlookNativeItemAction(item, OutlookNativeItemAction.Action_None);
                                item.Save();
                                // The next update notification for this id is swallowed instead of
                                // re-downloading the item just uploaded.
                                _calendarUpdateItemId.Add(SyncUtil.GetOutlookNativeItemServerRid(item));
                                RefreshAllCalendar();
                            }
                            else
                            {
                                SyncUtil.SetOutlookNativeItemAction(item, OutlookNativeItemAction.Action_None);
                                item.Save();
                                Globals.ThisAddIn.GlobalData.HandleServerError(answer.error);
                            }
                        }));

                    }
                ))
                {
                    SyncUtil.SetOutlookNativeItemAction(item, OutlookNativeItemAction.Action_WaitUpdateCB);
                    item.Save();
                }

                return;
            }
             
            Trace.WriteLine($"Calendar Item Update Action before is: {action}");
        }

        /// <summary>
        /// Downloads a server item by id into a uniquely named ICS file in the temp directory and
        /// loads it into folder. It skips when logged out, when a download for the id is in flight,
        /// or when the folder is gone. During the load the sync mark is set to its value at request
        /// time and restored afterwards. Loaded items get the server id and Action_None. Items out
        /// of range or failing to load go into _loadFailedCalendarUid.
        /// </summary>
        public void PullCalendarICSFromServer(string itemId, MAPIFolder folder)
        {
            if (!Globals.ThisAddIn.GlobalData.Logined || _pullCalendarUid.Contains(itemId) ||
                OutlookUtil.FolderItemIsRemoved(ref folder))
            {
                return;
            }

            WeakReference weakThis = new WeakReference(this);

            string tempDirectory = ThisAddIn.GetApplicationTempDataDirectory() + @"ics\";
            Directory.CreateDirectory(tempDirectory);
            string icsLocal = tempDirectory + System.Guid.NewGuid().ToString() + ".ics";
            // The sync mark at request time is captured so the callback can load under the same
            // mark.
            Boolean sync = GetSyncMark();
            
            if (Globals.ThisAddIn.SDKAdapter.DownloadCalendarICS(
                   account: Globals.ThisAddIn.GlobalData.UserName,
                   itemId: itemId,
                   icsLocalPath: icsLocal,
                   delegater: (DownloadCalendarICSAnswer answer) =>
                   {
                       Trace.WriteLine(string.Format("Pull Calendar CallBack {0}", itemId));
                       if (weakThis.Target as SyncCalendarUnit == null)
                       {
                           return;
                       }

                       UpdateLastReceivedTime(DateTime.Now);

                       _mainthreadControl.Invoke(new Action(() =>
                       {
                           if (weakThis.Target as SyncCalendarUnit == null)
                           {
                               return;
                           }

                           // A removed target folder takes the error branch, which passes
                           // answer.error on as it is.
                           if (answer.error == null && !OutlookUtil.FolderItemIsRemoved(ref folder))
                           {
                               bool backup = GetSyncMark();
                               MarkSync(sync);
                               AppointmentItem item = OutlookUtil.LoadICS(icsLocal, folder, true);
                               if (item != null)
                               {
                                   if (IsCalendarOutOfRange(item))
                                   {
                                       Trace.WriteLine($"[PullCalendarICSFromServer] delete Calendar outofrange: {itemId} {item.Subject}");
                                       _loadFailedCalendarUid.Add(itemId);
                                       item.Delete();
                                   }
                                   else
                                   {                                  
                                       SyncUtil.SetOutlookNativeItemServerRid(item, itemId);
                                       SyncUtil.SetOutlookNativeItemAction(item, OutlookNativeItemAction.Action_None);

                                       Trace.WriteLine($"[PullCalendarICSFromServer] save Calendar: {itemId} {item.Subject}");
                                       item.Save();                                        
                                   }
                               }
                               else
                               {
                                   _loadFailedCalendarUid.Add(itemId);
                               }

                               MarkSync(backup);
                           }
                           else
                           {
                               Globals.ThisAddIn.GlobalData.HandleServerError(answer.error);
                           }

                           // The in-flight mark is cleared whatever the outcome, so a later pass
                           // can request the id again.
                           _pullCalendarUid.Remove(itemId);
                       }));
                   }
               ))
            {
                // Marked only when the SDK accepted the request; a refused request can be retried
                // on the next pass.
                _pullCalendarUid.Add(itemId);
            }
        }

        /// <summary>
        /// Refreshes an existing bound item whose action is None or Update. It downloads by the
        /// item's server id, deletes the old item, and loads the ICS as a new item carrying the
        /// same server id, with its reminder off and action None. If the item was deleted
        /// meanwhile, the temp file is removed and nothing else happens.
        /// </summary>
        public void PullCalendarICSFromServer(AppointmentItem item, MAPIFolder folder)
        {
            if (item == null || !Globals.ThisAddIn.GlobalData.Logined || OutlookUtil.FolderItemIsRemoved(ref folder))
            {
                return;
            }

            string uid = SyncUtil.GetOutlookNativeItemServerRid(item);
            // Unbound items have nothing to download, and an id already in flight is not requested
            // twice.
            if (string.IsNullOrEmpty(uid) || _pullCalendarUid.Contains(uid))
            {
                return;
            }

            OutlookNativeItemAction action = SyncUtil.GetOutlookNativeItemAction(item);
            if (action != OutlookNativeItemAction.Action_None && action != OutlookNativeItemAction.Action_Update)
            {
                Trace.WriteLine($"Calendar Item Pull Action before is: {action}");
                return;
            }

            WeakReference weakThis = new WeakReference(this);

            string tempDirectory = ThisAddIn.GetApplicationTempDataDirectory() + @"ics\";
            Directory.CreateDirectory(tempDirectory);
            string icsLocal = tempDirectory + System.Guid.NewGuid().ToString() + ".ics";
            Boolean sync = GetSyncMark();

            if (Globals.ThisAddIn.SDKAdapter.DownloadCalendarICS(
                       account: Globals.ThisAddIn.GlobalData.UserName,
                       itemId: SyncUtil.GetOutlookNativeItemServerRid(item),
                       icsLocalPath: icsLocal,
                       delegater: (DownloadCalendarICSAnswer answer) =>
                       {
                           if (weakThis.Target as SyncCalendarUnit == null)
                           {
                               return;
                           }

                           UpdateLastReceivedTime(DateTime.Now);

                           _mainthreadControl.Invoke(new Action(() =>
                           {
                               if (weakThis.Target as SyncCalendarUnit == null)
                               {
                                   return;
                               }

                               // item remove before pull
                               if (OutlookUtil.AppointmentItemIsRemoved(ref item))
                               {
                                   File.Delete(icsLocal);
                                   return;
                               }

                               if (answer.error == null && !OutlookUtil.FolderItemIsRemoved(ref folder))
                               {
                                   bool backup = GetSyncMark();
                                   MarkSync(sync);

                                   Trace.WriteLine($"[PullCalendarICSFromServer] delete Item : {item.Subject}");
                                   string serverId = SyncUtil.GetOutlookNativeItemServerRid(item);
                                   // The id is cleared before Delete. If BeforeItemRemove runs
                                   // outside a sync, DeleteCalendarToServer then finds no id and
                                   // leaves the server item in place.
                                   SyncUtil.SetOutlookNativeItemServerRid(item, "");
                                   item.Delete();

                                   AppointmentItem newitem = OutlookUtil.LoadICS(icsLocal, folder, true);
                                   if (newitem != null)
                                   {
                                       // The reloaded copy has its reminder turned off.
                                       newitem.ReminderSet = false;
                                       SyncUtil.SetOutlookNativeItemServerRid(newitem, serverId);
                                       SyncUtil.SetOutlookNativeItemAction(newitem, OutlookNativeItemAction.Action_None);

                                       Trace.WriteLine($"[PullCalendarICSFromServer] save Item : {newitem.Subject}");
                                       newitem.Save();
                                   }
                                   MarkSync(backup);
                               }
                               else
                               {
                                   // On error or a removed folder, the existing item is kept and
                                   // its action reset to None.
                                   SyncUtil.SetOutlookNativeItemAction(item, OutlookNativeItemAction.Action_None);
                                   item.Save();
                                   Globals.ThisAddIn.GlobalData.HandleServerError(answer.error);
                               }

                               _pullCalendarUid.Remove(uid);
                           }));
                       }
                   ))
            {
                _pullCalendarUid.Add(uid);
            }
        }

        /// <summary>
        /// Deletes a bound item on the server. The id is recorded in _removeCalendarUid and
        /// stripped from the item before the request, so reset passes neither pull it back nor
        /// treat the item as bound. On an error answer the id leaves the set, so later resets may
        /// pull it again. The SDK call's return value is not checked.
        /// </summary>
        private void DeleteCalendarToServer(AppointmentItem item)
        {
            if (item == null || !Globals.ThisAddIn.GlobalData.Logined)
            {
                return;
            }

            string uid = SyncUtil.GetOutlookNativeItemServerRid(item);
            if (string.IsNullOrEmpty(uid))
            {
                return;
            }

            // Recorded before the request, so a reset running before the answer already skips this
            // id.
            _removeCalendarUid.Add(uid);
            SyncUtil.SetOutlookNativeItemServerRid(item, "");
            SyncUtil.SetOutlookNativeItemAction(item, OutlookNativeItemAction.Action_None);
            Trace.WriteLine($"[DeleteCalendarToServer] delete calendar: {item.Subject}");

            WeakReference weakThis = new WeakReference(this);

            Globals.ThisAddIn.SDKAdapter.DeleteCalendar(
                account: Globals.ThisAddIn.GlobalData.UserName,
                itemId: uid,
                    (DeleteCalendarAnswer answer) =>
                    {
                        if (weakThis.Target as SyncCalendarUnit == null)
                        {
                            return;
                        }

                        UpdateLastReceivedTime(DateTime.Now);

                        _mainthreadControl.BeginInvoke(new Action(() =>
                        {
                            if (weakThis.Target as SyncCalendarUnit == null)
                            {
                                return;
                            }

                            if (answer.error != null)
                            {
                                _removeCalendarUid.Remove(uid);
                                Globals.ThisAddIn.GlobalData.HandleServerError(answer.error);
                            }
                        }));
                    }
            );
        }

        /// <summary>
        /// Asks the server to refresh all calendars in the user's folders; the callback only
        /// records the receive time.
        /// </summary>
        private void RefreshAllCalendar()
        {
            if (!Globals.ThisAddIn.GlobalData.Logined)
            {
                return;
            }
            Trace.WriteLine($"[RefreshAllCalendar]");

            //keep data refresh time 
            WeakReference weakThis = new WeakReference(this);

            Globals.ThisAddIn.SDKAdapter.RefreshAllCalendarInFolder(Globals.ThisAddIn.GlobalData.UserName,
                (CalendarRefreshInFolderAnswer answer) =>
                {
                    if (weakThis.Target as SyncCalendarUnit == null)
                    {
                        return;
                    }

                    UpdateLastReceivedTime(DateTime.Now);
                });
        }
         
        #endregion

        #region Mark State
        /// <summary>
        /// Adds the appointment's server id to _calendarMoveItemId when it is not a meeting and
        /// returns HashSet.Add's result, which is false for an id already present. Meetings and
        /// non-appointments return false.
        /// </summary>
        public override bool MarkItemNeedUpdate(object item)
        {
            AppointmentItem appointment = item as AppointmentItem;
            if (appointment == null)
            {
                return false;
            }

            string uid = SyncUtil.GetOutlookNativeItemServerRid(appointment);
            if (!OutlookUtil.IsMeeting(appointment))
            {
                return _calendarMoveItemId.Add(uid);
            }

            return false;
        }

        /// <summary>
        /// Binds a user-owned meeting with no server id to its calendar UID and saves it at once,
        /// returning true only then. Non-meetings, already bound meetings and meetings of other
        /// users return false and are not changed.
        /// </summary>
        public override bool MarkItemUpdated(object item)
        {
            AppointmentItem appointment = item as AppointmentItem;
            if (appointment == null || !OutlookUtil.IsMeeting(appointment))
            {
                return false;
            }

            string uid = SyncUtil.GetOutlookNativeItemServerRid(appointment);
            if (!string.IsNullOrEmpty(uid))
            {
                return false;
            }

            if (!OutlookUtil.IsMeetingBelongUser(appointment, Globals.ThisAddIn.GlobalData.UserName))
            {
                Trace.WriteLine("Calendar meeting is not belong to " + Globals.ThisAddIn.GlobalData.UserName);
                return false;
            }

            uid = SyncUtil.GetCalendarUID(appointment);
            SyncUtil.SetOutlookNativeItemServerRid(appointment, uid);
            //Important: to forbid effect by meeting outlook item should save instantly and set sync
            appointment.Save();

            Trace.WriteLine("Calendar meeting is belong to " + Globals.ThisAddIn.GlobalData.UserName);
            return true;
        }
        #endregion
         
        /// <summary>
        /// The range check's result is discarded. The return value only reports whether that call
        /// completed without an exception reaching this method.
        /// </summary>
        private bool IsCalendarBindMail(AppointmentItem item)
        {
            try
            {
                bool t = IsCalendarOutOfRange(item);
                return true;
            }            
            catch (Exception exp)
            {
                Trace.WriteLine(exp, "IsCalendarBindMail Exception");
                return false;
            }
        }

        /// <summary>
        /// Only non-recurring items that start before _sixMonthAgo are out of range; masters,
        /// occurrences and exceptions of a series never are. An exception while reading the item
        /// counts as out of range, and callers then delete server-backed or freshly downloaded
        /// items.
        /// </summary>
        private bool IsCalendarOutOfRange(AppointmentItem item)
        {
            try
            {
                if ((item != null) &&
                    (item.RecurrenceState == OlRecurrenceState.olApptNotRecurring) &&
                    (item.Start < _sixMonthAgo))
                {
                    return true;
                }
            }
            catch (Exception exp)
            {
                Trace.WriteLine(exp, "IsCalendarOutOfRange Exception");
                return true;
            }

            return false;
        }
    }
}
