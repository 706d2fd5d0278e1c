/*
 * Base class for sync units that take turns over queued folder data. Sync runs only when the sync
 * mark is off and SyncBefore agrees, and then it calls DoSync and SyncAfter. SyncBefore dequeues
 * entries, dropping ones reported as removed, until one is kept. SyncAfter puts that entry back at
 * the tail, so folders are served round-robin. Subclasses override the empty hooks. A static
 * received time, shared under a lock, and a per-instance two-second slice checker let callers
 * measure idle seconds and time slices.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;

namespace QuataVik
{
    /// <summary>
    /// Pairs an Outlook folder and its items with the server-side Folder, plus a flag for whether
    /// the initial sync has run.
    /// </summary>
    public class HolderData
    {
        public Microsoft.Office.Interop.Outlook.MAPIFolder _FolderFromOutlook;
        public Microsoft.Office.Interop.Outlook.Items _ItemsFromOutlook;
        public Folder _FolderFromServer;
        public bool _SyncInitAlready = false;
    }
    public class SyncBaseUnit
    {
        public SyncBaseUnit(Control control)
        {
            _mainthreadControl = control;
        }
        protected System.Windows.Forms.Control _mainthreadControl;
        protected bool _runSync = false;
        //从outlook获取数据,保存起来
        protected Queue<HolderData> _syncDataFromOutlook = new Queue<HolderData>();
        protected HolderData _syncDataFromOutlookCurrent = null;
        protected static DateTime RECEIVEDTIME = DateTime.Now;
        protected static object RECEIVEDTIMELOCK = new object();
        protected static readonly int IterationMaxCount = 500;
        //当天空闲时间超过这个配置值，会重置dt，表示的是，一天开始了。
        protected static readonly int TimeSliceMilliseconds = 2000;
        protected DateTime dtChecker = DateTime.Now;

        public virtual void ClearSyncData()
        {
        }
        public virtual void SyncPrepare()
        {

        }
        public virtual void HandleFolderRefresh(FolderRefreshAllAnswer answer)
        { }
        public void Sync()
        {

            // A true sync mark means a sync is flagged as running, so nothing happens. In this
            // base class SyncBefore always returns true.
            if (!GetSyncMark() && SyncBefore())
            {

                DoSync();
                SyncAfter();

            }

        }

        public virtual bool SyncBefore()
        {
            //取出要同步的数据,此时  不要操作Outlook!!!!
            _syncDataFromOutlookCurrent = null;
            //获取下一个双向保存的文件夹,跳过在syncthread已被删除的文件夹
            while (_syncDataFromOutlook.Count != 0)
            {
                _syncDataFromOutlookCurrent = _syncDataFromOutlook.Dequeue();
                if (!OutlookUtil.FolderItemIsRemoved(ref _syncDataFromOutlookCurrent._FolderFromOutlook))
                    break;
            }
            return true;
        }
        public virtual void DoSync()
        {
        }

        public virtual void SyncAfter()
        {

            // Enqueuing at the tail rotates the folders, and a null current entry from an empty
            // queue adds nothing.
            if (_syncDataFromOutlookCurrent != null)
                _syncDataFromOutlook.Enqueue(_syncDataFromOutlookCurrent);
        }

        public void MarkSync(bool runSync)
        {
            _runSync = runSync;
        }

        public bool GetSyncMark()
        {
            return _runSync;
        }
        public virtual bool MarkItemNeedUpdate(object item)
        {
            return true;
        }
        public virtual bool MarkItemUpdated(object item)
        {
            return true;
        }

        public static void UpdateLastReceivedTime(DateTime time)
        {
            lock (RECEIVEDTIMELOCK)
            {
                RECEIVEDTIME = time;
            }
        }
        public static int SecondsFromLastReceivedTime()
        {
            int ret = 0;
            lock (RECEIVEDTIMELOCK)
            {
                // Convert.ToInt32 rounds to the nearest even number, so 2.5 seconds gives 2 and
                // 3.5 seconds gives 4.
                ret = Convert.ToInt32((DateTime.Now - RECEIVEDTIME).TotalSeconds);
            }
            return ret;
        }

        public void ResetDtChecker()
        {
            dtChecker = DateTime.Now;
        }

        public bool OutOfTimeSlice()
        {
            // For example, 2500 ms since the last reset returns true and restarts the slice, while
            // 1500 ms returns false.
            if ((DateTime.Now - dtChecker).TotalMilliseconds > TimeSliceMilliseconds)
            {
                ResetDtChecker();
                return true;
            }
            return false;
        }
    }
}
