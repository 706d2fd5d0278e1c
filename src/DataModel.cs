/*
 * Keeps the add-in's login state and runs two background threads. A checker thread wakes every 30
 * minutes to request an update check and to re-test OutlookUtil.HasExchangeEmail. A synchronizer
 * thread, started when Logined turns true, asks the server about once a minute to refresh all
 * folders, then runs contact or calendar sync in alternating turns. Worker threads and SDKAdapter
 * callbacks reach the sync units, message boxes and the tray balloon through a hidden Control, and
 * each callback checks a WeakReference to the model first. Initialize starts the checker;
 * Uninitialize signals both AutoResetEvents, joins the threads, then disposes the control and
 * icon.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Microsoft.Office.Interop.Outlook;
using Action = System.Action;

namespace QuataVik
{
    public class DataModel
    {
        ////////////////////////////////////////////////////////
        //change notification
        public event EventHandler LoginStatusChanged; 

        ////////////////////////////////////////////////////////
        //ui data

        public String UserName
        {
            
            get;
            set;
        }

        public String Password
        {
            get;
            set;
        }

        /// <summary>
        /// Read by the synchronizer loop on each pass. When false, no refresh is requested and the
        /// loop waits 60 seconds before it looks again. The constructor sets it to true.
        /// </summary>
        public bool SyncSwitch { get; set; }

        ///////////////////////////////////////////////
        //interface

        public bool Logined 
        {
            set 
            {
                bool oldValue = _logined;
                _logined = value; 
                // Only the false-to-true edge starts the synchronizer, so assigning true twice
                // does not restart it.
                if (_logined && !oldValue)
                {
                    OpenSynchronizer();
                }

                // Any assignment of false shows the logout balloon, even when the value was
                // already false. The synchronizer thread keeps running and skips its work while
                // Logined is false.
                if (!_logined)
                {
                    ShowNotify(Globals.ThisAddIn.GetResourceString("Message_Logout"));
                }

                // Raised on every assignment, including one that leaves the value unchanged.
                if (this.LoginStatusChanged != null)
                {
                    this.LoginStatusChanged(this, EventArgs.Empty);
                }
            }
            
            get {return _logined; } 
        }

        public DataModel()
        {
            // CreateControl gives the control its window handle on the constructing thread, which
            // Invoke and BeginInvoke need. Hide keeps it off screen.
            _mainthreadControl = new Control();
            _mainthreadControl.CreateControl();
            _mainthreadControl.Hide();
            _contactSync = new SyncContactUnit(_mainthreadControl);
            _calendarSync = new SyncCalendarUnit(_mainthreadControl);
            this.SyncSwitch = true;
            // When the updater reports completion, the completion balloon is shown through
            // UpdateCompletedHandler.
            updater.updateCompletedHandler += UpdateCompletedHandler;
        }

        public void Initialize(string loginedAccount)
        {
            // A non-empty account logs in automatically only if Outlook still lists it among its
            // current emails. If it is not listed, nothing changes: no balloon is shown and
            // Logined keeps its value. An empty or null account clears the credentials and shows
            // the logout balloon without touching Logined.
            if (!String.IsNullOrEmpty(loginedAccount))
            {
                if (QuataVik.OutlookUtil.GetOutlookCurrentEmails().Contains(loginedAccount))
                {
                    this.UserName = loginedAccount;
                    this.Logined = true;
                }
            }
            else
            {
                UserName = "";
                Password = "";
                ShowNotify(Globals.ThisAddIn.GetResourceString("Message_Logout"));
            }
            
            // Runs in every branch. OpenChecker stops any earlier checker first, so a second
            // Initialize replaces the checker thread rather than adding one.
            OpenChecker();
            return;
        }

        public void Uninitialize()
        {
            // Both threads are signalled and joined before the control they marshal through is
            // disposed.
            CloseChecker();
            CloseSynchronizer();
            _mainthreadControl.Dispose();

            if (null != _notifyIcon)
            {
                _notifyIcon.Dispose();
            }
        }

        private void CloseChecker()
        {
            // Set makes the loop's WaitOne return true, which ends the loop; Join then waits for
            // the thread to finish.
            _autoEventChecker.Set();
            if ((null != _checker) && _checker.IsAlive)
            {
                _checker.Join();
            }
        }

        private void OpenChecker()
        {
            CloseChecker();
            // When no thread consumed the signal from CloseChecker (for example on the first call,
            // when _checker is null), the AutoResetEvent stays set. Without this Reset, the new
            // loop's first WaitOne would return true and the thread would exit at once.
            _autoEventChecker.Reset();

            // Once HasExchangeEmail is true, calendar sync is turned off. The note appears only
            // while _openCalendarSync is still true, so it is shown once. Nothing in this class
            // sets the flag back to true.
            if (OutlookUtil.HasExchangeEmail())
            {
                if (_openCalendarSync)
                {
                    MessageBox.Show(Globals.ThisAddIn.GetResourceString("Message_AS_Exist"), Globals.ThisAddIn.GetResourceString("Message_Note"));//备注
                }
                _openCalendarSync = false; //probihit sync
            }

            WeakReference weakThis = new System.WeakReference(this);
            _checker = new Thread(delegate() 
            {
                DataModel strongThis = weakThis.Target as DataModel;
                if (null == strongThis)
                {
                    return;
                }

                TimeSpan timeoutValue = new TimeSpan(0, 30, 0);
                // WaitOne returns false on each 30-minute timeout, so the body runs every 30
                // minutes, with the first check 30 minutes after start. It returns true when
                // CloseChecker sets the event, and the thread then exits.
                while (_autoEventChecker.WaitOne(timeoutValue) == false) 
                {
                    //1. check update
                    Globals.ThisAddIn.SDKAdapter.CheckUpdate(this.UserName,
                        delegate(CheckUpdateAnswer answer)
                        {
                            if (null == strongThis)
                            {
                                return;
                            }

                            // HandleUpdateAnswer sets _showUpdater before it asks about a
                            // non-forced update, and nothing resets it. After the user has been
                            // offered an update once, later periodic answers are ignored.
                            if (!_showUpdater)
                            {
                                HandleUpdateAnswer(answer.updateStatus, answer.appVersion, answer.updateInfo, false);
                            }
                        }
                    );

                    //2. check exchange
                    _mainthreadControl.Invoke(new Action(() =>
                    {
                        if (OutlookUtil.HasExchangeEmail())
                        {
                            if (_openCalendarSync)
                            {
                                MessageBox.Show(Globals.ThisAddIn.GetResourceString("Message_AS_Exist"), Globals.ThisAddIn.GetResourceString("Message_Note"));//备注
                            }
                            _openCalendarSync = false; //probihit sync
                        }
                    }));
                }
            });

            _checker.Start();
        }

        private void CloseSynchronizer()
        {
            _autoEventSync.Set();
            if ((null != _synchronizer) && _synchronizer.IsAlive)
            {
                _synchronizer.Join();
            }
        }

        private void OpenSynchronizer()
        {
            // Uses the same close-then-reset pattern as OpenChecker, so a new login never leaves
            // two synchronizer threads running.
            CloseSynchronizer();
            _autoEventSync.Reset();
            
            WeakReference weakThis = new WeakReference(this);
            this._synchronizer = new Thread(delegate()
            {
                if (null == weakThis.Target as DataModel)
                {
                    return;
                }

                Thread.Sleep(2000);

                // After a 2-second pause, both units are prepared and both subscriptions renewed
                // synchronously on the control's thread before the first loop pass.
                _mainthreadControl.Invoke(new Action(delegate
                {
                    if (null == weakThis.Target as DataModel)
                    {
                        return;
                    }

                    _contactSync.SyncPrepare();
                    _calendarSync.SyncPrepare();

                    this.SubscribeFullSync();
                    this.SubscribeUserSessionExpired();
                }));

                int waitSeconds = 0;
                // The refresh callback captures this flag and flips it, so false means the next
                // completed turn syncs contacts and true means it syncs the calendar.
                bool subscribeSwitch = false;
                // WaitOne takes milliseconds, so each pass sleeps waitSeconds seconds. The loop
                // ends when CloseSynchronizer sets the event.
                do
                {
                    if (Logined)
                    {
                        if (this.SyncSwitch == false)
                        {
                            System.Diagnostics.Trace.WriteLine("sync is closed");
                            waitSeconds = 60;
                        }
                        else
                        {
                            // Example: if the last receipt was 45 seconds ago, no refresh is sent
                            // and the wait is 60 - 45 = 15 seconds, so the next pass comes 60
                            // seconds after that receipt. At 75 seconds a refresh is sent and the
                            // wait is 60 seconds.
                            waitSeconds = SyncBaseUnit.SecondsFromLastReceivedTime();
                            if (waitSeconds >= 60)
                            {
                                Globals.ThisAddIn.SDKAdapter.RefreshAllFolder(this.UserName, 
                                    delegate(FolderRefreshAllAnswer answer)
                                    {
                                        DataModel strongThis = weakThis.Target as DataModel;
                                        if (null == strongThis)
                                        {
                                            return;
                                        }

                                        // Stamped on every answer, error or not, before any other
                                        // check, so the next refresh waits a full minute from this
                                        // response.
                                        SyncBaseUnit.UpdateLastReceivedTime(System.DateTime.Now);
                                        if (null == answer.error)
                                        {
                                            //if (calendar and contact) is not finish, continue logic
                                            if (false == _calendarSync.GetSyncMark() && false == _contactSync.GetSyncMark())
                                            {
                                                //if outlook is active, donot synchronize
                                                if (!QuataVik.OutlookUtil.isOutlookActive())
                                                {
                                                    // A turn runs only when neither unit's sync mark is
                                                    // set and Outlook is not active, and only a turn
                                                    // that runs flips the flag. Turns alternate
                                                    // contacts, calendar, contacts. When calendar sync
                                                    // is off, the calendar turn only logs but still
                                                    // flips, so contacts sync on every second eligible
                                                    // refresh.
                                                    if (subscribeSwitch)
                                                    {
                                                        if (_openCalendarSync)
                                                        {
                                                            _calendarSync.HandleFolderRefresh(answer);
                                                            _calendarSync.Sync();
                                                            System.Diagnostics.Trace.WriteLine(string.Format("sync calendar end {0}", System.DateTime.Now.ToLongTimeString()));
                                                        }
                                                        else
                                                        {
                                                            System.Diagnostics.Trace.WriteLine("sync calendar is closed");
                                                        }
                                                    }
                                                    else
                                                    {
                                                        _contactSync.HandleFolderRefresh(answer);
                                                        _contactSync.Sync();
                                                        System.Diagnostics.Trace.WriteLine(string.Format("sync contact end {0}", System.DateTime.Now.ToLongTimeString()));
                                                    }
                                                    subscribeSwitch = !subscribeSwitch;
                                                    return;
                                                }
                                                else
                                                {
                                                    System.Diagnostics.Trace.WriteLine("RefreshAllFolder response outlook is active");
                                                    return;
                                                }
                                            }
                                            else
                                            {
                                                System.Diagnostics.Trace.WriteLine(string.Format("sync is not finish. calendarSync={0} contactSync={1}", _calendarSync.GetSyncMark(), _contactSync.GetSyncMark()));
                                                return;
                                            }
                                        }
                                        else
                                        {
                                            HandleServerError(answer.error);
                                            return;
                                        }
                                    });
                                // Set as soon as the request is issued, without waiting for its
                                // answer.
                                waitSeconds = 60;
                            }
                            else
                            {
                                waitSeconds = 60 - waitSeconds;
                            }
                        }
                        System.Diagnostics.Trace.WriteLine(string.Format("sync waiting need to sleep{0}, total{1}, switch{2}", waitSeconds, 60, this.SyncSwitch));
                    }
                }
                while (_autoEventSync.WaitOne(1000 * waitSeconds) == false);
            });

            _synchronizer.Start();
        }

        public void ClearFoldersInPlugin()
        {
            WeakReference weakThis = new WeakReference(this);
            // Invoke is synchronous, so both units are cleared on the control's thread before this
            // method returns.
            _mainthreadControl.Invoke((MethodInvoker)delegate()
            {
                DataModel strongThis = weakThis.Target as DataModel;
                if (null == strongThis) return;

                _contactSync.ClearSyncData();
                _calendarSync.ClearSyncData();
            });
        }

        private void SubscribeFullSync()
        {
            WeakReference weakThis = new WeakReference(this);
            // The previous subscription id is dropped first, so repeated logins do not stack
            // handlers. The new id is written back through ref.
            Globals.ThisAddIn.SDKAdapter.UnsubscribeFullSyncNotify(_fullSyncSubId);
            Globals.ThisAddIn.SDKAdapter.SubscribeFullSyncNotify(this.UserName, delegate(FullSyncNotificationSubAnswer answer)
            {
                DataModel strongThis = weakThis.Target as DataModel;
                if (null == strongThis)
                {
                    return;
                }

                _mainthreadControl.BeginInvoke(new Action(()=>
                {
                    //该时刻 可能已经logout
                    if (null == weakThis.Target as DataModel)
                    {
                        return;
                    }

                    // Notifications for other accounts are ignored; StringCompare returns 0 on a
                    // match. A full sync stamps the received time, which pushes the next periodic
                    // refresh back by up to 60 seconds.
                    if (0 == StringUtil.StringCompare(answer.syncAccount, this.UserName))
                    {
                        SyncBaseUnit.UpdateLastReceivedTime(System.DateTime.Now);
                        ShowNotify(Globals.ThisAddIn.GetResourceString("Message_FullSyncHappened"));//备注
                    }
                }));
                
            }, ref _fullSyncSubId);
        }

        private void SubscribeUserSessionExpired()
        {
            WeakReference weakThis = new WeakReference(this);
            Globals.ThisAddIn.SDKAdapter.UnsubscribeUserSessionExpiredNotify(_userSessionExpiredSubId);
            Globals.ThisAddIn.SDKAdapter.SubscribeUserSessionExpiredNotify(this.UserName, delegate(UserSessionExpiredNotificationSubAnswer answer)
            {
                DataModel strongThis = weakThis.Target as DataModel;
                if (null == strongThis)
                {
                    return;
                }

                _mainthreadControl.BeginInvoke(new Action(()=>
                {
                    //该时刻 可能已经logout
                    if (null == weakThis.Target as DataModel)
                    {
                        return;
                    }

                    // For the current account, setting Logined to false queues the logout balloon
                    // and then the expiry balloon. Because ShowNotify disposes the previous icon,
                    // the expiry message replaces the logout one.
                    if (0 == StringUtil.StringCompare(answer.logoutAccount, this.UserName))
                    {
                        this.Logined = false;
                        ShowNotify(Globals.ThisAddIn.GetResourceString("Message_SessionExpired"));
                    }
                }));
                
            }, ref _userSessionExpiredSubId);
        }

        void FolderAddEvent(MAPIFolder folder)
        {
            System.Diagnostics.Trace.WriteLine(String.Format("监控到文件夹创建 {0}", folder.Name));
            // Deletes every folder passed to it, after logging its name.
            folder.Delete();
        }

        public bool MarkCalendarToUpdate(AppointmentItem appointmentItem)
        {
            // Each of the three mark methods forwards to the matching sync unit and returns false
            // when that unit field is null.
            if (_calendarSync != null)
            {
                return _calendarSync.MarkItemNeedUpdate(appointmentItem);
            }

            return false;
        }

        public bool MarkCalendarIsUpdated(AppointmentItem appointmentItem)
        {
            if (_calendarSync != null)
            {
                return _calendarSync.MarkItemUpdated(appointmentItem);
            }

            return false;
        }

        public bool MarkContactToUpdate(ContactItem contactItem)
        {
            if (_contactSync != null)
            {
                return _contactSync.MarkItemNeedUpdate(contactItem);
            }

            return false;
        }

        public void HandleUpdateAnswer(AppUpdateStatus updateStatus, string appVersion, string updateInfo,
            bool showMessageWhenNoUpdate, Form formOwner = null)
        {
            // In the test environment the method returns before it clears directories or shows any
            // dialog.
            if (Globals.ThisAddIn.EnvTest)//测试环境，为了便于调试，不检查upgrade
            {
                return;
            }

            ThisAddIn.ClearOtherVersionDirectory();
            WeakReference weakThis = new WeakReference(this);
            // The whole decision runs synchronously on the control's thread. NOUPDATE shows a
            // message only when asked to. UPDATE and SUGGESTUPDATE ask Yes/No, and No stops there.
            // FORCEUPDATE skips the question and starts the updater directly. Any other status
            // does nothing.
            _mainthreadControl.Invoke((MethodInvoker)delegate()
            {
                if (null == weakThis.Target as DataModel)
                {
                    return;
                }

                switch (updateStatus)
                {
                    case AppUpdateStatus.NOUPDATE:
                        if (showMessageWhenNoUpdate)
                        {
                            MessageBox.Show(QuataVik.Globals.ThisAddIn.GetResourceString("Message_IsAlreadyThelatestVersion"), QuataVik.Globals.ThisAddIn.GetResourceString("Message_Note"), MessageBoxButtons.OK);
                            break;
                        } 
                        break;

                    case AppUpdateStatus.UPDATE:
                    case AppUpdateStatus.SUGGESTUPDATE:
                    case AppUpdateStatus.FORCEUPDATE:
                        if (updateStatus != AppUpdateStatus.FORCEUPDATE)
                        {
                            string updateMessageTip = string.Format("{0} \r\n\r\n------------\r\n{1}",
                                PluginUtil.GetUpdateInfo(updateInfo),
                                QuataVik.Globals.ThisAddIn.GetResourceString("Message_QuestionForDownloadTheLatestVersion"));

                            _showUpdater = true;
                            // With an owner form, the dialog is parented to that form's window
                            // through WindowWrapper; without one, it has no owner.
                            if (formOwner != null)
                            {
                                if (DialogResult.Yes != MessageBox.Show(new WindowWrapper(formOwner.Handle), 
                                    updateMessageTip, QuataVik.Globals.ThisAddIn.GetResourceString("Message_Note"),
                                    MessageBoxButtons.YesNo))
                                {
                                    break;
                                }
                            }
                            else
                            {
                                if (DialogResult.Yes != MessageBox.Show(
                                    updateMessageTip, QuataVik.Globals.ThisAddIn.GetResourceString("Message_Note"),
                                    MessageBoxButtons.YesNo))
                                {
                                    break;
                                }
                            }
                        }

                        string showInfo = "None";
                        // The updater's status maps to a resource message. An unlisted status
                        // shows the literal "None".
                        switch (this.updater.StartUpdate())
                        {
                            case UpdateStatus.UpdateStatus_Start:
                                showInfo = QuataVik.Globals.ThisAddIn.GetResourceString("Message_UpdateStart");
                                break;
                            case UpdateStatus.UpdateStatus_Running:
                                showInfo = QuataVik.Globals.ThisAddIn.GetResourceString("Message_UpdateRunning");
                                break;
                            case UpdateStatus.UpdateStatus_Completed:
                                showInfo = QuataVik.Globals.ThisAddIn.GetResourceString("Message_UpdateComplete");
                                break;
                            case UpdateStatus.UpdateStatus_Error:
                                showInfo = QuataVik.Globals.ThisAddIn.GetResourceString("Message_UpdateError");
                                break;
                            default:
                                showInfo = "None";
                                break;
                        }
                        ShowNotify(showInfo);
                        break;
                }
            });
            
        }

        public void ShowNotify(string message)
        {
            if (null != _mainthreadControl)
            {
                // BeginInvoke queues the work, so callers never wait. Each call disposes the
                // previous tray icon and creates a new one, so at most one icon exists and the
                // newest message replaces any older balloon. The balloon is requested for 5000 ms.
                _mainthreadControl.BeginInvoke(new Action(()=>
                {
                    if (null != _notifyIcon)
                    {
                        _notifyIcon.Dispose();
                    }
                    _notifyIcon = new NotifyIcon();
                    _notifyIcon.Visible = true;
                    _notifyIcon.Icon = System.Drawing.SystemIcons.Information;
                    _notifyIcon.BalloonTipIcon = ToolTipIcon.Info;

                    _notifyIcon.BalloonTipTitle = "QuataVik";
                    _notifyIcon.BalloonTipText = message;
                    _notifyIcon.ShowBalloonTip(5000);
                }));
            }
            
        }

        public void HandleServerError(ErrorAnswer error)
        {
            int errorId = (int)error.errorId;
        }

        /// <summary>
        /// Volatile because the synchronizer thread reads it while other threads assign it.
        /// </summary>
        private volatile bool _logined;
        private Control _mainthreadControl;
        private System.Windows.Forms.NotifyIcon _notifyIcon;
        private Dictionary<String, String> _emailToDisplayName = new Dictionary<String, String>();

        private Thread _synchronizer;
        private Thread _checker;
        /// <summary>
        /// Both events act as stop signals: set to end a loop, reset before a new loop starts.
        /// </summary>
        private AutoResetEvent _autoEventSync = new AutoResetEvent(false);
        private AutoResetEvent _autoEventChecker = new AutoResetEvent(false);
        /// <summary>
        /// -1 marks that no subscription has been made yet; it is what the first unsubscribe call
        /// receives.
        /// </summary>
        private int _fullSyncSubId = -1;
        private int _userSessionExpiredSubId = -1;
        private SyncBaseUnit _contactSync;
        private SyncBaseUnit _calendarSync;
        private bool _showUpdater = false;
        /// <summary>
        /// Volatile because the refresh callback reads it while OpenChecker and the checker's
        /// Invoke clear it.
        /// </summary>
        private volatile bool _openCalendarSync = true;
        Updater updater = new Updater();
        #region displayname related

        public void SetEmailAndDisplayName(List<DisplayNameUnit> displayNames)
        {
            // Called from another thread, the update is marshalled so the dictionary is written on
            // the control's thread. On that thread it runs directly.
            if (_mainthreadControl.InvokeRequired)
            {
                _mainthreadControl.Invoke((MethodInvoker)delegate()
               {
                   foreach (DisplayNameUnit unit in displayNames)
                   {
                       UpdateEmailAndDisplayName(unit.email, unit.displayName);
                   }
               });
                return;
            }

            //如果是主线程，直接更新，另外一种情况就主线程中lock 同时其他线程invoke
            foreach (DisplayNameUnit unit in displayNames)
            {
                UpdateEmailAndDisplayName(unit.email, unit.displayName);
            }

        }

        private void UpdateEmailAndDisplayName(string email, string displayName)
        {
            // A pair whose display name equals the email is not stored. A later pair for the same
            // email overwrites the earlier name.
            if (0 != StringUtil.StringCompare(email, displayName))
            {
                _emailToDisplayName[email] = displayName;
            }
        }

        public string GetDisplayNameFromEmail(string email)
        {
            string ans = "";
            // TryGetValue sets ans to null when the email is missing, so the initial value is
            // never returned. A null email throws from the dictionary.
            this._emailToDisplayName.TryGetValue(email, out ans);

            return ans;
        }

        #endregion

        public bool GetAlterMailList(QuataVik.GetAlterMailListDelegate delegater)
        {
            WeakReference weakThis = new WeakReference(this);
            // Returns whatever SDKAdapter.GetAlterMailList returns. The answer reaches the
            // delegate on the control's thread and is dropped if the model has been collected.
            return Globals.ThisAddIn.SDKAdapter.GetAlterMailList(this.UserName, delegate(AlterMailListAnswer answer)
            {
                if (null == weakThis.Target as DataModel)
                {
                    return;
                }

                _mainthreadControl.Invoke(new Action(() =>
                {
                    if (null == weakThis.Target as DataModel)
                    {
                        return;
                    }

                    delegater.Invoke(answer);
                }));
            });
        }

       
        public void UpdateCompletedHandler()
        {
            // Subscribed to the updater in the constructor, this shows the completion balloon
            // through ShowNotify.
            ShowNotify(QuataVik.Globals.ThisAddIn.GetResourceString("Message_UpdateComplete"));
        }
    }
}
