/*
 * Acts as the client side of a local named-pipe protocol between this add-in and a separate SDK
 * server process. Install starts that process, connects the pipe, hooks the message and error
 * handlers, and sends the first init request. Every later request method follows the same steps:
 * build a request object, register the caller's delegate with the shared Subscriber, and send the
 * request as JSON. The delegate's packet id is what MessageHandlerForNamedPipeClient later uses to
 * route each reply back to its callback. When the pipe reports an error,
 * ErrorHandlerForNamedPipeClient restarts the server and sends init again, giving up after a fixed
 * number of errors.
 */
namespace QuataVik
{
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Threading;
    using System.Windows.Forms;

    /// <summary>
    /// Main entry point of Valtalio SDK, connect with Valtalio SDK service. 
    /// </summary>
    public class ValtalioSDKAdapter
    {
        /// <summary>
        /// Service name of Valtalio SDK.
        /// </summary>
        private string _serverName = "MinonoSDKServer";

        /// <summary>
        /// Valtalio SDK local server.
        /// </summary>
        private NamedPipeClient _namedPipeClient;

        /// <summary>
        /// Valtalio SDK subscriber.
        /// </summary>
        private Subscriber _subscriber = new Subscriber();

        /// <summary>
        /// times of retry to restart SDK service.
        /// </summary>
        private int _restartServerCount;

        /// <summary>
        /// The language used by Valtalio SDK service.
        /// </summary>
        private string _language = "";

        /// <summary>
        /// Valtalio SDK is connecting with server is test env.
        /// </summary>
        private bool _envTest;

        /// <summary>
        /// Log listener.
        /// </summary>
        private PluginTraceListener traceListener;

        /// <summary>
        /// Construct of ValtalioSDKAdapter.
        /// </summary>
        public ValtalioSDKAdapter()
        {
        }

        /// <summary>
        /// Add a log listener if there is no before.
        /// </summary>
        private void AddLogListener()
        {
            // The null check means the listener is created and registered at most once, even
            // though both Install and the pipe error handler call this method.
            if (traceListener == null)
            {
                traceListener = new PluginTraceListener();
                // Trace.Listeners is shared by the whole process, so from here on every Trace call
                // in the add-in also reaches this listener. Nothing in this class removes it
                // again, not even Uninstall.
                Trace.Listeners.Add(traceListener);
            }
        }

        /// <summary>
        /// Install Valtalio SDK.
        /// </summary>
        /// <param name="clearCache">Whether to clean the cache</param>
        /// <param name="envTest">Whether to use test env or not.</param>
        /// <returns>True if no exception thrown.</returns>
        public bool Install(bool clearCache, string language, bool envTest, InitSDKDelegate delegater)
        {
            // Install does anything only while no pipe client exists. A second call returns false
            // without restarting the server, until Uninstall has set the client back to null.
            if (_namedPipeClient == null)
            {
                // CheckAndOpenServerProcess first shuts down any server instance that is already
                // running, so Install always connects to a newly started process. If Process.Start
                // reports no new process, the client stays null and Install returns false.
                if (CheckAndOpenServerProcess())
                {
                    // The pipe name is built from _serverName, the same name used to find and
                    // start the server executable. With the current value this gives
                    // \\.\pipe\MinonoSDKServer on the local machine.
                    _namedPipeClient = new NamedPipeClient(string.Format(@"\\.\pipe\{0}", _serverName));
                    // The handlers are attached before StartClient is called, so a message or
                    // error that arrives as soon as the client starts already has a handler to
                    // reach.
                    _namedPipeClient.MessageHandler += MessageHandlerForNamedPipeClient;
                    _namedPipeClient.ErrorHandler += ErrorHandlerForNamedPipeClient;

                    // The client is started before any request is sent. SendMessage below depends
                    // on the connection this call sets up.
                    _namedPipeClient.StartClient();

                    // Language and environment are kept in fields because the pipe error handler
                    // builds a new init request later, and it has no other way to learn these two
                    // values.
                    this._language = language;
                    this._envTest = envTest;

                    //add log listener
                    this.AddLogListener();

                    // This init request is the first message on a new connection. Its reply is
                    // routed to the caller's InitSDKDelegate through the packet id that
                    // InsertDelegater returns.
                    InitRequest initRequest = new InitRequest();
                    initRequest.clearCache = clearCache;
                    // InsertDelegater stores the callback and returns the id that the server
                    // echoes back in its reply. MessageHandlerForNamedPipeClient looks the
                    // callback up by that id.
                    initRequest.packetId = this._subscriber.InsertDelegater(delegater);
                    initRequest.appVersion = ThisAddIn.GetAddInVersion();
                    initRequest.appLanguage = language;
                    // The device model is a fixed label followed by the host application's version
                    // string.
                    initRequest.deviceModel = "Outlook " + ThisAddIn.GetAppicationVersion();
                    // The environment type is either the literal "test" or an empty string. The
                    // empty string is the value sent for the normal environment.
                    initRequest.envType = envTest ? "test" : "";
                    initRequest.foxmail = false;
                    // The result only reports whether the message was sent. The server's actual
                    // answer comes later, on the pipe's message callback.
                    return _namedPipeClient.SendMessage(ObjToJson(initRequest));
                }
            }
            // Reached in two cases: when a client already exists, or when the server process could
            // not be started. Either way nothing is sent.
            return false;
        }


        /// <summary>
        /// Run update.
        /// </summary>
        /// <param name="oldVersion">Version currently used.</param>
        /// <param name="newVersion">New version number will update.</param>
        /// <returns>True if no exception thrown.</returns>
        public bool RunUpdate(string oldVersion, string newVersion, RunUpdateDelegate delegater)
        {
            // Every request method from here on starts with this guard. Before Install has
            // succeeded, or after Uninstall, the method returns false and the delegate is never
            // registered.
            if (this._namedPipeClient != null)
            {
                UpdateRequest updateRequest = new UpdateRequest();
                updateRequest.oldVersion = oldVersion;
                updateRequest.newVersion = newVersion;
                // Here the delegate is registered with a second argument of -1, the same value the
                // Subscribe methods pass. Most one-shot requests leave the argument at its
                // default.
                updateRequest.packetId = this._subscriber.InsertDelegater(delegater, -1);
                return this._namedPipeClient.SendMessage(ObjToJson(updateRequest));
            }
            return false;
        }

        /// <summary>
        /// Login mail account.
        /// </summary>
        /// <param name="account">Mail account.</param>
        /// <param name="password">Password of mail account.</param>
        /// <returns>True if no exception thrown.</returns>
        public bool Login(string account, string password, LoginDelegate delegater)
        {
            if (this._namedPipeClient != null)
            {
                LoginRequest loginRequest = new LoginRequest();
                loginRequest.account = account;

                // The key is built from the local date, so it changes at local midnight.
                DateTime dateTime = DateTime.Now;
                // The format gives eight digits: a four-digit year, then a two-digit month, then a
                // two-digit day.
                string pswKey = string.Format("{0:0000}{1:00}{2:00}",
                    dateTime.Year, dateTime.Month, dateTime.Day);

                // Blowfish works on 8-byte blocks, so the plaintext is padded with newline
                // characters to a multiple of 8. For example, a 10-character password gets 6
                // newlines and becomes 16 characters long. An 8-character or empty password is
                // left unchanged. A null password throws at the Length check.
                while ((password.Length % 8) != 0)
                {
                    // Padding changes only this method's local copy of the string; the caller's
                    // value stays as it was.
                    password += "\n";
                }
                // A new cipher object is built from the date key on each login, so two logins on
                // different days produce different ciphertext for the same password.
                Encryption.BlowFish blowfish = new Encryption.BlowFish(pswKey);
                // The cipher output is placed on the request in place of the plain password. The
                // account name is still sent unencrypted.
                loginRequest.password = blowfish.Encipher(password);

                // The delegate is registered after the password has been encrypted. If encryption
                // throws, no callback is left behind for a request that was never sent.
                loginRequest.packetId = this._subscriber.InsertDelegater(delegater);
                return this._namedPipeClient.SendMessage(ObjToJson(loginRequest));
            }
            return false;
        }

        /// <summary>
        /// Get login type.
        /// </summary>
        /// <param name="account">Mail account.</param>
        /// <returns>True if no exception thrown.</returns>
        public bool GetLoginType(string account, GetLoginTypeDelegate delegater)
        {
            // Sends only the account name. The login type arrives later on the
            // GetLoginTypeDelegate, matched by packet id.
            if (this._namedPipeClient != null)
            {
                GetLoginTypeRequest getLoginTypeRequest = new GetLoginTypeRequest();
                getLoginTypeRequest.account = account;
                // The returned packet id is the only link between this call and the
                // GetLoginTypeAnswer that MessageHandlerForNamedPipeClient hands back.
                getLoginTypeRequest.packetId = this._subscriber.InsertDelegater(delegater);
                return this._namedPipeClient.SendMessage(ObjToJson(getLoginTypeRequest));
            }
            return false;
        }

        /// <summary>
        /// Get OAuth Info
        /// </summary>
        /// <param name="account">Mail account.</param>
        /// <returns>True if no exception thrown.</returns>
        public bool GetOAuthInfo(string account, GetOAuthInfoDelegate delegater)
        {
            // Sends the same single-account request shape as GetLoginType, but routes the reply to
            // a GetOAuthInfoDelegate.
            if (this._namedPipeClient != null)
            {
                GetOAuthInfoRequest getOAuthInfoRequest = new GetOAuthInfoRequest();
                getOAuthInfoRequest.account = account;
                // The callback is invoked once an answer with this packet id and the GetOAuthInfo
                // function id arrives.
                getOAuthInfoRequest.packetId = this._subscriber.InsertDelegater(delegater);
                return this._namedPipeClient.SendMessage(ObjToJson(getOAuthInfoRequest));
            }
            return false;
        }

        /// <summary>
        /// Login mail account by authorization code.
        /// </summary>
        /// <param name="account">Mail account.</param>
        /// <param name="authCode">Authorization code.</param>
        /// <returns>True if no exception thrown.</returns>
        public bool LoginByAuthCode(string account, string authCode, LoginByAuthCodeDelegate delegater)
        {
            // The authorization code goes out as given. Unlike Login, no encryption is applied to
            // it.
            if (this._namedPipeClient != null)
            {
                LoginByAuthCodeRequest loginRequest = new LoginByAuthCodeRequest();
                loginRequest.account = account;
                loginRequest.authCode = authCode;
                // The reply is routed to the LoginByAuthCodeDelegate registered here.
                loginRequest.packetId = this._subscriber.InsertDelegater(delegater);
                return this._namedPipeClient.SendMessage(ObjToJson(loginRequest));
            }
            return false;
        }

        /// <summary>
        /// Subscribe to mail
        /// </summary>
        /// <param name="account">Mail account.</param>
        /// <returns>True if no exception thrown.</returns>
        public bool SubscribeFolder(string account, FolderDelegate delegater,ref int subId)
        {
            // Opens a folder subscription. The caller's delegate is meant to receive every folder
            // reply the server sends for this subscription.
            if (this._namedPipeClient != null)
            {
                FolderSubscribeRequest folderSubscribeRequest = new FolderSubscribeRequest();
                folderSubscribeRequest.account = account;
                // Subscriptions register with a second argument of -1, the same value RunUpdate
                // and GetCompanyNavData use.
                folderSubscribeRequest.packetId = this._subscriber.InsertDelegater(delegater, -1);
                // The packet id doubles as the subscription id. The caller has to keep it and pass
                // it to UnsubscribeFolder.
                subId = folderSubscribeRequest.packetId;
                // Even if sending fails, the delegate stays registered and subId has already been
                // set.
                return this._namedPipeClient.SendMessage(ObjToJson(folderSubscribeRequest));
            }
            return false;
        }

        /// <summary>
        /// Unsubscribe to mail
        /// </summary>
        /// <param name="subId">Subscription id.</param>
        /// <returns>True if no exception thrown.</returns>
        public bool UnsubscribeFolder(int subId)
        {
            // The subscription id given here is the packet id that SubscribeFolder returned.
            if (this._namedPipeClient != null)
            {
                FolderUnsubscribeRequest folderUnsubscribeRequest = new FolderUnsubscribeRequest();
                // The unsubscribe request carries the subscription id twice: once as its own
                // packet id and once as the id of the subscription to end.
                folderUnsubscribeRequest.packetId = subId;
                folderUnsubscribeRequest.packetIdSubscribe = subId;
                // The local delegate is removed before the request is sent, so it is gone even if
                // SendMessage fails or the server never replies.
                this._subscriber.RemoveDelegater(subId);
                // In the message handler, the unsubscribe reply case does nothing beyond popping
                // the delegate for this id.
                return this._namedPipeClient.SendMessage(ObjToJson(folderUnsubscribeRequest));
            }
            return false;
        }

        /// <summary>
        /// Get the company nav data
        /// </summary>
        /// <param name="account">Mail account.</param>
        public bool GetCompanyNavData(string account, CompanyNavdelegate delegater)
        {
            // Like the Subscribe methods, this request registers its delegate with a second
            // argument of -1.
            if (_namedPipeClient != null)
            {
                CompanyNavDataRequest companyNavDataRquest = new CompanyNavDataRequest();
                // The delegate is registered before the account is set. Only the order of
                // assignments differs from the other requests; the message sent is the same.
                companyNavDataRquest.packetId = this._subscriber.InsertDelegater(delegater, -1);
                companyNavDataRquest.account = account;

                // The reply reaches the CompanyNavdelegate through the
                // FunctionID_GetCompanyNavData case of the message handler.
                return this._namedPipeClient.SendMessage(ObjToJson(companyNavDataRquest));
            }
            return false;
        }

        /// <summary>
        /// Subscribe to contact
        /// </summary>
        /// <param name="account">Mail account.</param>
        /// <returns>True if no exception thrown.</returns>
        public bool SubscribeContact(string account, string folderName, ulong folderRid,
            bool contactComplete, ContactDelegate delegater, ref int subId)
        {
            // Opens a contact subscription limited to one folder, named both by folderName and by
            // folderRid.
            if (this._namedPipeClient != null)
            {
                ContactSubscribeRequest contactSubscribeRequest = new ContactSubscribeRequest();
                contactSubscribeRequest.account = account;
                contactSubscribeRequest.folderName = folderName;
                // folderRid is an unsigned 64-bit value and is serialized as a JSON number.
                contactSubscribeRequest.folderRid = folderRid;
                // contactComplete is passed to the server unchanged; this class does not read it.
                contactSubscribeRequest.contactComplete = contactComplete;
                // Registered with -1, like the other subscriptions.
                contactSubscribeRequest.packetId = this._subscriber.InsertDelegater(delegater, -1);
                // The returned id must be kept for UnsubscribeContact.
                subId = contactSubscribeRequest.packetId;
                return this._namedPipeClient.SendMessage(ObjToJson(contactSubscribeRequest));
            }
            return false;
        }

        /// <summary>
        /// Unsubscribe to contact
        /// </summary>
        /// <param name="subId">Subscription id.</param>
        /// <returns>True if no exception thrown.</returns>
        public bool UnsubscribeContact(int subId)
        {
            // Follows the same unsubscribe pattern as UnsubscribeFolder, but with a contact
            // request type.
            if (this._namedPipeClient != null)
            {
                ContactUnsubscribeRequest contactUnsubscribeRequest = new ContactUnsubscribeRequest();
                contactUnsubscribeRequest.packetId = subId;
                contactUnsubscribeRequest.packetIdSubscribe = subId;
                // The callback is dropped locally first, whatever the send result turns out to be.
                this._subscriber.RemoveDelegater(subId);
                return this._namedPipeClient.SendMessage(ObjToJson(contactUnsubscribeRequest));
            }
            return false;
        }

        /// <summary>
        /// Subscribe to calendar
        /// </summary>
        /// <param name="account">Mail account.</param>
        /// <returns>True if no exception thrown.</returns>
        public bool SubscribeCalendar(string account, CalendarDelegate delegater, ref int subId)
        {
            // Opens a calendar subscription for the whole account; no folder is named.
            if (this._namedPipeClient != null)
            {
                CalendarSubscribeRequest calendarSubscribeRequest = new CalendarSubscribeRequest();
                calendarSubscribeRequest.account = account;
                // Registered with -1. The returned id is the key for UnsubscribeCalendar.
                calendarSubscribeRequest.packetId = this._subscriber.InsertDelegater(delegater, -1);
                // subId is written before the send is attempted, so it is set even when the method
                // returns false after a failed send.
                subId = calendarSubscribeRequest.packetId;
                return this._namedPipeClient.SendMessage(ObjToJson(calendarSubscribeRequest));
            }
            return false;
        }

        /// <summary>
        /// Unsubscribe to calendar
        /// </summary>
        /// <param name="subId">Subscription id.</param>
        /// <returns>True if no exception thrown.</returns>
        public bool UnsubscribeCalendar(int subId)
        {
            // Ends a calendar subscription using the id that SubscribeCalendar returned.
            if (this._namedPipeClient != null)
            {
                CalendarUnsubscribeRequest calendarUnsubscribeRequest = new CalendarUnsubscribeRequest();
                calendarUnsubscribeRequest.packetId = subId;
                calendarUnsubscribeRequest.packetIdSubscribe = subId;
                // The local callback is removed before anything is sent to the server.
                this._subscriber.RemoveDelegater(subId);
                return this._namedPipeClient.SendMessage(ObjToJson(calendarUnsubscribeRequest));
            }
            return false;
        }

        /// <summary>
        /// Subscribe to FullSync notify
        /// </summary>
        public bool SubscribeFullSyncNotify(string account, FullSyncNotificationDelegate delegater, ref int subId)
        {
            // Subscribes the caller to full-sync notifications for one account. The replies come
            // back under the SubFullSyncNotify function id.
            if (this._namedPipeClient != null)
            {
                FullSyncNotificationSubRequest request = new FullSyncNotificationSubRequest();
                request.account = account;
                // Registered with -1. The packet id is handed back as the subscription id.
                request.packetId = this._subscriber.InsertDelegater(delegater, -1);
                subId = request.packetId;
                return this._namedPipeClient.SendMessage(ObjToJson(request));
            }
            return false;
        }

        /// <summary>
        /// Unsubscribe to FullSync notify
        /// </summary>
        public bool UnsubscribeFullSyncNotify(int subId)
        {
            // Ends a full-sync subscription. Its reply uses the UnsubFullSyncNotify case, which
            // does nothing.
            if (this._namedPipeClient != null)
            {
                FullSyncNotificationUnsubRequest request = new FullSyncNotificationUnsubRequest();
                request.packetId = subId;
                request.packetIdSubscribe = subId;
                // The delegate is removed locally before the request goes out.
                this._subscriber.RemoveDelegater(subId);
                return this._namedPipeClient.SendMessage(ObjToJson(request));
            }
            return false;
        }

        /// <summary>
        /// Subscribe to UserSessionExpired notify
        /// </summary>
        public bool SubscribeUserSessionExpiredNotify(string account, UserSessionExpiredNotificationDelegate delegater, ref int subId)
        {
            // Subscribes the caller to session-expired notifications for one account.
            if (this._namedPipeClient != null)
            {
                UserSessionExpiredNotificationSubRequest request = new UserSessionExpiredNotificationSubRequest();
                request.account = account;
                // Registered with -1. The packet id becomes the subscription id.
                request.packetId = this._subscriber.InsertDelegater(delegater, -1);
                subId = request.packetId;
                return this._namedPipeClient.SendMessage(ObjToJson(request));
            }
            return false;
        }

        /// <summary>
        /// Unsubscribe to UserSessionExpired notify
        /// </summary>
        public bool UnsubscribeUserSessionExpiredNotify(int subId)
        {
            // Ends a session-expired subscription. The message handler's switch has no case for
            // this reply's function id, so after the pop the reply is ignored.
            if (this._namedPipeClient != null)
            {
                UserSessionExpiredNotificationUnsubRequest request = new UserSessionExpiredNotificationUnsubRequest();
                request.packetId = subId;
                request.packetIdSubscribe = subId;
                // The local delegate is dropped before the send, so it is gone even if the send
                // fails.
                this._subscriber.RemoveDelegater(subId);
                return this._namedPipeClient.SendMessage(ObjToJson(request));
            }
            return false;
        }

        /// <summary>
        /// Request organization info.
        /// </summary>
        /// <returns>True if no exception thrown.</returns>
        public bool RequestOrganization(string account, string departmentId, int offset, int lenth, OrganizationDelegate delegater)
        {
            // Requests one page of an organization's department listing. The offset and page
            // length are passed through without any checks.
            if (this._namedPipeClient != null)
            {
                OrganizationRequest request = new OrganizationRequest();
                request.account = account;
                request.departmentId = departmentId;
                request.offset = offset;
                // The parameter spelled lenth is copied into the request's length field.
                request.length = lenth;
                // Uses the default registration, like most one-shot requests.
                request.packetId = this._subscriber.InsertDelegater(delegater);
                return this._namedPipeClient.SendMessage(ObjToJson(request));
            }
            return false;
        }

        /// <summary>
        /// Request search contact.
        /// </summary>
        /// <returns>True if no exception thrown.</returns>
        public bool SearchContact(string account, string searchTerm, BLContactSearchScope searchScope,
            List<BLFolderType> folderTypes, List<MapForJson<string, string>> extend,
            int offset, int length, bool flat, SearchContactDelegate delegater, ref int packetId)
        {
            // Sends a contact search whose scope, folder types, extra key/value pairs, paging and
            // flat flag are all passed straight into the request.
            if (this._namedPipeClient != null)
            {
                SearchContactRequest request = new SearchContactRequest();
                request.account = account;
                request.searchTerm = searchTerm;
                request.searchScope = searchScope;
                // The folder type list and the extend list are stored by reference and serialized
                // only when the request is converted to JSON below.
                request.folderTypes = folderTypes;
                request.extend = extend;
                request.offset = offset;
                request.length = length;
                request.flat = flat;
                // This is the only request in this class that registers its delegate with a second
                // argument of 2.
                request.packetId = this._subscriber.InsertDelegater(delegater, 2);
                // The packet id is handed back so the caller can tell which reply belongs to which
                // search when several are in flight.
                packetId = request.packetId;
                return this._namedPipeClient.SendMessage(ObjToJson(request));
            }
            return false;
        }

        /// <summary>
        /// Request search contact.
        /// </summary>
        /// <returns>True if no exception thrown.</returns>
        public bool SearchContactEx(string account, string searchTerm,
            int length, bool onlyOrganization, SearchContactExDelegate delegater, ref int packetId)
        {
            // A lighter search that sends only a term, a result length and a flag for
            // organization-only results.
            if (this._namedPipeClient != null)
            {
                SearchContactExRequest request = new SearchContactExRequest();
                request.account = account;
                request.searchTerm = searchTerm;
                request.length = length;
                request.onlyOrganization = onlyOrganization;
                // Uses the default registration, unlike SearchContact.
                request.packetId = this._subscriber.InsertDelegater(delegater);
                // The packet id is handed back in the same way as in SearchContact.
                packetId = request.packetId;
                return this._namedPipeClient.SendMessage(ObjToJson(request));
            }
            return false;
        }

        /// <summary>
        /// Check update.
        /// </summary>
        /// <param name="account">Mail account.</param>
        /// <returns>True if no exception thrown.</returns>
        public bool CheckUpdate(string account, CheckUpdateDelegate delegater)
        {
            // Sends an update check for an account. The result arrives on the CheckUpdateDelegate.
            if (this._namedPipeClient != null)
            {
                CheckUpdateRequest checkUpdateRequest = new CheckUpdateRequest();
                checkUpdateRequest.account = account;
                // The answer is deserialized as a CheckUpdateAnswer in the handler's
                // FunctionId_CheckUpdate case.
                checkUpdateRequest.packetId = this._subscriber.InsertDelegater(delegater);
                return this._namedPipeClient.SendMessage(ObjToJson(checkUpdateRequest));
            }
            return false;
        }

        /// <summary>
        /// Upload feedback.
        /// </summary>
        /// <param name="account">Mail account.</param>
        /// <returns>True if no exception thrown.</returns>
        public bool UploadFeedback(string account, string filePath, string content, FeedbackDelegate delegater)
        {
            // Only the file path is sent, not the file's contents; the path has to make sense to
            // the server process.
            if (this._namedPipeClient != null)
            {
                FeedbackRequest feedbackRequest = new FeedbackRequest();
                feedbackRequest.account = account;
                feedbackRequest.filePath = filePath;
                feedbackRequest.content = content;
                // The reply reaches the FeedbackDelegate under FunctionId_Feedback.
                feedbackRequest.packetId = this._subscriber.InsertDelegater(delegater);
                return this._namedPipeClient.SendMessage(ObjToJson(feedbackRequest));
            }
            return false;
        }

        /// <summary>
        /// Get captcha.
        /// </summary>
        /// <returns>True if no exception thrown.</returns>
        public bool GetCaptcha(string sessionId, double width, double height, CaptchaDelegate delegater)
        {
            // The requested size is sent as two doubles and the session id is passed through
            // unchanged.
            if (this._namedPipeClient != null)
            {
                CaptchaRequest captchaRequest = new CaptchaRequest();
                captchaRequest.sessionId = sessionId;
                // Height is assigned before width. The order has no effect on the JSON the server
                // receives.
                captchaRequest.height = height;
                captchaRequest.width = width;
                // The captcha answer reaches the CaptchaDelegate registered here.
                captchaRequest.packetId = this._subscriber.InsertDelegater(delegater);
                return this._namedPipeClient.SendMessage(ObjToJson(captchaRequest));
            }
            return false;
        }

        /// <summary>
        /// Verify captcha.
        /// </summary>
        /// <returns>True if no exception thrown.</returns>
        public bool VerifyCaptcha(string sessionId, string code, VerifyCaptchaDelegate delegater)
        {
            // Sends the code the user entered, together with the session id used for GetCaptcha.
            if (this._namedPipeClient != null)
            {
                VerifyCaptchaRequest verifyCaptchaRequest = new VerifyCaptchaRequest();
                verifyCaptchaRequest.sessionId = sessionId;
                verifyCaptchaRequest.code = code;
                // The verification result comes back on the VerifyCaptchaDelegate.
                verifyCaptchaRequest.packetId = this._subscriber.InsertDelegater(delegater);
                return this._namedPipeClient.SendMessage(ObjToJson(verifyCaptchaRequest));
            }
            return false;
        }

        /// <summary>
        /// 增加一个新联系人
        /// </summary>
        /// <param name="account">账号</param>
        /// <param name="contact">联系人信息</param>
        /// <returns>True if no exception thrown.</returns>
        public bool AddContact(string account, Contact contact, AddContactDelegate delegater)
        {
            // The Contact object is serialized whole into the request by Json.NET.
            if (_namedPipeClient != null)
            {
                AddContactRequest addContactRequest = new AddContactRequest();
                addContactRequest.account = account;
                addContactRequest.contact = contact;
                // The reply is matched to this delegate through FunctionId_AddContact.
                addContactRequest.packetId = this._subscriber.InsertDelegater(delegater);
                return _namedPipeClient.SendMessage(ObjToJson(addContactRequest));
            }
            return false;
        }

        /// <summary>
        /// 增加多个个新联系人
        /// </summary>
        /// <param name="account">账号</param>
        /// <param name="contacts">联系人信息</param>
        /// <returns>True if no exception thrown.</returns>
        public bool AddContacts(string account, List<Contact> contacts, AddContactsDelegate delegater)
        {
            // Sends a list of contacts in one request instead of making one AddContact call per
            // contact.
            if (_namedPipeClient != null)
            {
                AddContactsRequest addContactRequest = new AddContactsRequest();
                addContactRequest.account = account;
                addContactRequest.contacts = contacts;
                addContactRequest.packetId = this._subscriber.InsertDelegater(delegater);
                // Calls the same static ObjToJson helper, qualified here with the class name.
                return _namedPipeClient.SendMessage(ValtalioSDKAdapter.ObjToJson(addContactRequest));
            }
            return false;
        }

        /// <summary>
        /// 更新联系人
        /// </summary>
        /// <param name="account">账号</param>
        /// <param name="contact">联系人信息</param>
        /// <returns>True if no exception thrown.</returns>
        public bool UpdateContact(string account, Contact contact, UpdateContactDelegate delegater)
        {
            // Sends the full Contact object. The server decides which fields to change.
            if (_namedPipeClient != null)
            {
                UpdateContactRequest updateContactRequest = new UpdateContactRequest();
                updateContactRequest.account = account;
                updateContactRequest.contact = contact;
                // The reply comes back through the FunctionId_UpdateContact case.
                updateContactRequest.packetId = this._subscriber.InsertDelegater(delegater);
                return _namedPipeClient.SendMessage(ObjToJson(updateContactRequest));
            }
            return false;
        }

        /// <summary>
        /// 删除联系人
        /// </summary>
        /// <param name="account">账号</param>
        /// <param name="contact">联系人信息</param>
        /// <returns>True if no exception thrown.</returns>
        public bool DeleteContact(string account, Contact contact, DeleteContactDelegate delegater)
        {
            // The whole Contact object is sent, not just an id.
            if (_namedPipeClient != null)
            {
                DeleteContactRequest deleteContactRequest = new DeleteContactRequest();
                deleteContactRequest.account = account;
                deleteContactRequest.contact = contact;
                // The reply is routed to the DeleteContactDelegate by packet id.
                deleteContactRequest.packetId = this._subscriber.InsertDelegater(delegater);
                return _namedPipeClient.SendMessage(ObjToJson(deleteContactRequest));
            }
            return false;
        }

        /// <summary>
        /// 全量拉取文件夹下所有联系人
        /// </summary>
        /// <param name="account">账号</param>
        /// <returns>True if no exception thrown.</returns>
        public bool RefreshAllContactInFolder(string account, string folderName, bool refreshFolder, ContactRefreshInFolderDelegate delegater)
        {
            // refreshFolder is passed through as given; this class does not act on it.
            if (_namedPipeClient != null)
            {
                ContactRefreshInFolderRequest contactRefreshInFolderRequest = new ContactRefreshInFolderRequest();
                contactRefreshInFolderRequest.account = account;
                contactRefreshInFolderRequest.folderName = folderName;
                contactRefreshInFolderRequest.refreshFolder = refreshFolder;
                // The answer arrives as a ContactRefreshInFolderAnswer on this delegate.
                contactRefreshInFolderRequest.packetId = this._subscriber.InsertDelegater(delegater);
                return _namedPipeClient.SendMessage(ObjToJson(contactRefreshInFolderRequest));
            }
            return false;
        }

        /// <summary>
        /// 全量拉取所有日程
        /// </summary>
        /// <param name="account">账号</param>
        /// <returns>True if no exception thrown.</returns>
        public bool RefreshAllCalendarInFolder(string account, CalendarRefreshInFolderDelegate delegater)
        {
            // Only the account is sent; no folder is named, even though the method name suggests
            // one.
            if (_namedPipeClient != null)
            {
                CalendarRefreshInFolderRequest calendarRefreshInFolderRequest = new CalendarRefreshInFolderRequest();
                calendarRefreshInFolderRequest.account = account;
                // The answer is handed to the CalendarRefreshInFolderDelegate.
                calendarRefreshInFolderRequest.packetId = this._subscriber.InsertDelegater(delegater);
                return _namedPipeClient.SendMessage(ObjToJson(calendarRefreshInFolderRequest));
            }
            return false;
        }

        /// <summary>
        /// 全量拉取邮件文件夹
        /// </summary>
        /// <param name="account">账号</param>
        /// <returns>True if no exception thrown.</returns>
        public bool RefreshAllFolder(string account, FolderRefreshAllDelegate delegater)
        {
            // Requests the complete mail folder list for the account.
            if (_namedPipeClient != null)
            {
                FolderRefreshAllRequest folderRefreshAllRequest = new FolderRefreshAllRequest();
                folderRefreshAllRequest.account = account;
                // The reply is routed through FunctionId_RefreshAllFolder.
                folderRefreshAllRequest.packetId = this._subscriber.InsertDelegater(delegater);
                return _namedPipeClient.SendMessage(ObjToJson(folderRefreshAllRequest));
            }
            return false;
        }

        /// <summary>
        /// 下载日程ics文件到本地
        /// </summary>
        /// <param name="account">账号</param>
        /// <param name="itemId">日程id</param>
        /// <param name="icsLocalPath">本地ics文件</param>
        /// <returns>True if no exception thrown.</returns>
        public bool DownloadCalendarICS(string account, string itemId, string icsLocalPath, DownloadCalendarICSDelegate delegater)
        {
            // The local path is where the ICS file should be written. It is sent as a string, so
            // the server process has to be able to reach it.
            if (_namedPipeClient != null)
            {
                DownloadCalendarICSRequest downloadCalendarICSRequest = new DownloadCalendarICSRequest();
                downloadCalendarICSRequest.account = account;
                downloadCalendarICSRequest.itemId = itemId;
                downloadCalendarICSRequest.icsLocalPath = icsLocalPath;
                // Completion is reported through the DownloadCalendarICSDelegate.
                downloadCalendarICSRequest.packetId = this._subscriber.InsertDelegater(delegater);
                return _namedPipeClient.SendMessage(ObjToJson(downloadCalendarICSRequest));
            }
            return false;
        }

        /// <summary>
        /// 上传本地ics的更新
        /// </summary>
        /// <param name="account">账号</param>
        /// <param name="icsLocalPath">本地ics文件</param>
        /// <param name="itemId">日程Id</param>
        /// <returns>True if no exception thrown.</returns>
        public bool UpdateCalendarICS(string account, string icsLocalPath, string itemId, UpdateCalendarICSDelegate delegater)
        {
            // Sends a local ICS file path and the item id so the server can upload the changes.
            if (_namedPipeClient != null)
            {
                UpdateCalendarICSRequest updateCalendarICSRequest = new UpdateCalendarICSRequest();
                updateCalendarICSRequest.account = account;
                updateCalendarICSRequest.icsLocalPath = icsLocalPath;
                updateCalendarICSRequest.itemId = itemId;
                // The result is reported on the UpdateCalendarICSDelegate.
                updateCalendarICSRequest.packetId = this._subscriber.InsertDelegater(delegater);
                return _namedPipeClient.SendMessage(ObjToJson(updateCalendarICSRequest));
            }
            return false;
        }

        /// <summary>
        /// 删除日程
        /// </summary>
        /// <param name="account">账号</param>
        /// <param name="itemId">日程Id</param>
        /// <returns>True if no exception thrown.</returns>
        public bool DeleteCalendar(string account, string itemId, DeleteCalendarDelegate delegater)
        {
            // Deletes one calendar item, identified by account and item id.
            if (_namedPipeClient != null)
            {
                DeleteCalendarRequest deleteCalendarRequest = new DeleteCalendarRequest();
                deleteCalendarRequest.account = account;
                deleteCalendarRequest.itemId = itemId;
                // The reply reaches this delegate through FunctionId_DeleteCalendar.
                deleteCalendarRequest.packetId = this._subscriber.InsertDelegater(delegater);
                return _namedPipeClient.SendMessage(ObjToJson(deleteCalendarRequest));
            }
            return false;
        }

        /// <summary>
        /// Gets the display name of the contact based on the email address
        /// </summary>
        /// <returns>True if no exception thrown.</returns>
        public bool GetContactDisplayName(string account, List<string> emails, GetContactDisplayNameDelegate delegater)
        {
            // Sends the email list in one request. The display names come back together in one
            // MatchDisplayNameAnswer.
            if (this._namedPipeClient != null)
            {
                MatchDisplayNameRequest request = new MatchDisplayNameRequest();
                request.account = account;
                request.emails = emails;
                // The request type is MatchDisplayNameRequest, and its reply case is
                // FunctionId_GetContactDisplayName.
                request.packetId = this._subscriber.InsertDelegater(delegater);
                return this._namedPipeClient.SendMessage(ObjToJson(request));
            }
            return false;
        }
        
        /// <summary>
        /// Get the list of valtalio altermail emails
        /// </summary>
        /// <returns>True if no exception thrown.</returns>
        public bool GetAlterMailList(string account, GetAlterMailListDelegate delegater)
        {
            // Requests the alternate mail address list for one account.
            if (this._namedPipeClient != null)
            {
                AlterMailListRequest request = new AlterMailListRequest();
                request.account = account;
                // The answer arrives as an AlterMailListAnswer.
                request.packetId = this._subscriber.InsertDelegater(delegater);
                return this._namedPipeClient.SendMessage(ObjToJson(request));
            }
            return false;
        }

        /// <summary>
        /// Gets information about the individual contacts of the organization
        /// </summary>
        /// <param name="searchEmail">Is to query the mailbox address</param>
        /// <returns>True if no exception thrown.</returns>
        public bool GetCompanyContact(string account, string searchEmail, GetCompanyContactDelegate delegater)
        {
            // Looks up a single organization contact by email address.
            if (this._namedPipeClient != null)
            {
                CompanyContactRequest request = new CompanyContactRequest();
                request.account = account;
                request.searchEmail = searchEmail;
                // The reply is routed through FunctionId_GetCompanyContact.
                request.packetId = this._subscriber.InsertDelegater(delegater);
                return this._namedPipeClient.SendMessage(ObjToJson(request));
            }
            return false;
        }

        /// <summary>
        /// Gets the organization's avatar URL
        /// </summary>
        /// <returns>True if no exception thrown.</returns>
        public bool GetAvatarUrl(string account, string searchEmail, int specification, GetAvatarUrlDelegate delegater)
        {
            // specification is sent as an integer without any range check.
            if (this._namedPipeClient != null)
            {
                AvatarUrlRequest request = new AvatarUrlRequest();
                request.account = account;
                request.searchEmail = searchEmail;
                request.specification = specification;
                // The URL comes back on the GetAvatarUrlDelegate.
                request.packetId = this._subscriber.InsertDelegater(delegater);
                return this._namedPipeClient.SendMessage(ObjToJson(request));
            }
            return false;
        }

        /// <summary>
        /// Apis for writing log in csharp code.
        /// </summary>
        /// <returns>True if no exception thrown.</returns>
        public bool WriteInLogger(string message, GetWriteInLogDelegate delegater)
        {
            // The log text is written through the pipe by the server process, so this only works
            // while the client is connected.
            if (this._namedPipeClient != null)
            {
                WriteInLogRequest request = new WriteInLogRequest();
                request.message = message;
                // The server's reply confirms the write and is routed to the
                // GetWriteInLogDelegate.
                request.packetId = this._subscriber.InsertDelegater(delegater);
                return this._namedPipeClient.SendMessage(ObjToJson(request));
            }
            return false;
        }

        /// <summary>
        /// 修改邮箱文件夹接口
        /// </summary>
        /// <param name="account">账号</param>
        /// <param name="updateFolderMessage">文件夹修改信息</param>
        public bool UpdateFolder(string account, string updateFolderMessage, UpdateFolderDelegate delegater)
        {
            // updateFolderMessage is sent as a plain string; this class does not parse it or check
            // its format.
            if (this._namedPipeClient != null)
            {
                UpdateFolderRequest request = new UpdateFolderRequest();
                request.account = account;
                request.updateFolderMessage = updateFolderMessage;
                // The reply is matched through FunctionId_UpdateFolder.
                request.packetId = this._subscriber.InsertDelegater(delegater);
                return this._namedPipeClient.SendMessage(ObjToJson(request));
            }
            return false;
        }

        /// <summary>
        /// Uninstall Valtalio SDK.
        /// </summary>
        /// <returns>True if no exception thrown.</returns>
        public bool Uninstall()
        {
            // The client is shut down and set to null. After that, every request method returns
            // false and Install is able to run again.
            if (this._namedPipeClient != null)
            {
                this._namedPipeClient.ExitClient();
                this._namedPipeClient = null;
            }
            // The server processes are stopped even when there was no client, for example after a
            // failed Install.
            this.CheckAndCloseServerProcess();
            // Always returns true. Failures while stopping the process are not turned into a false
            // result here.
            return true;
        }

        /// <summary>
        /// Check and open server process.
        /// </summary>
        /// <returns>True if no exception thrown.</returns>
        public bool CheckAndOpenServerProcess()
        {
            // Any running instance is stopped before the new one starts, so there is only one
            // server for the pipe to connect to.
            this.CheckAndCloseServerProcess();
            // Starts the server executable from the add-in's ClickOnce directory, passing the
            // argument "/runForSDK". The method returns true only when Process.Start returns a
            // process object.
            return Process.Start(string.Format(@"{0}\{1}.exe",
                ThisAddIn.GetClickOnceDirectory(), this._serverName), "/runForSDK") != null;
        }

        /// <summary>
        /// Check and close server process.
        /// </summary>
        /// <returns>True if no exception thrown.</returns>
        public bool CheckAndCloseServerProcess()
        {
            // The loop first gives running servers a chance to exit on their own, and only kills
            // them on the fifth check.
            int attempt = 1;
            for (; ; )
            {
                Process[] processes = GetServerProcesses();
                // Returns as soon as no server process is found. If none was running at the start,
                // that happens on the very first check with no delay.
                if (processes.Length == 0)
                {
                    return true;
                }

                // If processes are still present at the fifth check, they are killed. Before that,
                // the loop has waited 100 ms four times, about 400 ms in total.
                if (attempt == 5)
                {
                    foreach (Process process in processes)
                    {
                        // Each process is killed and then waited on, so the loop ends only after
                        // every process has exited.
                        process.Kill();
                        process.WaitForExit();
                    }
                    // After the kill the loop ends without checking again, and the method returns
                    // true.
                    break;
                }
                // A 100 ms pause between checks gives the processes time to exit on their own.
                Thread.Sleep(100);
                ++attempt;
            }
            return true;
        }

        /// <summary>
        /// The running service processes. Mono names the process of a managed exe after the
        /// runtime, so there the command lines are searched as well.
        /// </summary>
        private Process[] GetServerProcesses()
        {
            // The lookup by process name is tried first. On Windows it matches the server
            // executable's name directly.
            List<Process> processes = new List<Process>(Process.GetProcessesByName(this._serverName));
            // The scan of /proc runs only on Unix, and only when the lookup by name found nothing.
            if (processes.Count == 0 && Environment.OSVersion.Platform == PlatformID.Unix)
            {
                foreach (Process process in Process.GetProcesses())
                {
                    try
                    {
                        // The file /proc/<pid>/cmdline holds the process's command line. A match
                        // means the server executable appears in that command line.
                        if (System.IO.File.ReadAllText("/proc/" + process.Id + "/cmdline").Contains(this._serverName + ".exe"))
                        {
                            // Processes matched this way go into the same list, so callers treat
                            // them exactly like processes found by name.
                            processes.Add(process);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            // The array is empty when no server process was found.
            return processes.ToArray();
        }

        /// <summary>
        /// Check server process.
        /// </summary>
        /// <returns>return true if Server is running.</returns>
        public bool CheckServerProcess()
        {
            // Uses the same process search as the shutdown loop, including the /proc scan on Unix.
            Process[] processes = GetServerProcesses();
            if (processes.Length == 0)
            {
                // False means no server process was found by either method of searching.
                return false;
            }
            return true;
        }

        /// <summary>
        /// Handler of message from Valtalio SDK named pipe server.
        /// </summary>
        /// <param name="namedPipeMessage">Message from Valtalio SDK named pipe server.</param>
        public void MessageHandlerForNamedPipeClient(string namedPipeMessage)
        {
            // Null or empty messages are ignored.
            if (!string.IsNullOrEmpty(namedPipeMessage))
            {
                // The message is first parsed as a dictionary just to read the routing fields. A
                // missing function or packetId key throws KeyNotFoundException.
                var jsonObject = JsonConvert.DeserializeObject<Dictionary<string, object>>(namedPipeMessage);
                // The number in the function field is cast to FunctionId without checking it. A
                // value with no matching case below falls through the switch and is ignored.
                FunctionId functionId = (FunctionId)Convert.ToInt32(jsonObject["function"]);
                int packetId = Convert.ToInt32(jsonObject["packetId"]);
                // The delegate is popped before the function id is checked. So it is popped for
                // unsubscribe replies and for ids that have no case, even though no callback runs
                // for them.
                var del = this._subscriber.PopDelegater(packetId);
                // If no delegate is stored for this packet id, the message is dropped.
                if (del != null)
                {
                    switch (functionId)
                    {
                        // Each case casts the popped delegate to the type its request registered
                        // and parses the full message again into the matching answer type. If the
                        // cast fails, no callback runs.
                        case FunctionId.FunctionId_Update:
                            {
                                // The cast succeeds only if the delegate stored under this packet
                                // id came from RunUpdate.
                                RunUpdateDelegate d = del as RunUpdateDelegate;
                                if (d != null)
                                {
                                    d(JsonConvert.DeserializeObject<UpdateAnswer>(namedPipeMessage));
                                }
                            }
                            break;

                        // Handles the reply to the init sent by Install. The re-init sent by the
                        // error handler uses packet id -1 and registers no delegate here.
                        case FunctionId.FunctionId_InitSDK:
                            {
                                InitSDKDelegate d = del as InitSDKDelegate;
                                if (d != null)
                                {
                                    d(JsonConvert.DeserializeObject<InitAnswer>(namedPipeMessage));
                                }
                            }
                            break;

                        // Login replies go to the LoginDelegate that Login registered.
                        case FunctionId.FunctionId_Login:
                            {
                                LoginDelegate d = del as LoginDelegate;
                                if (d != null)
                                {
                                    d(JsonConvert.DeserializeObject<LoginAnswer>(namedPipeMessage));
                                }
                            }
                            break;

                        // The reply is parsed as a GetLoginTypeAnswer and handed to the waiting
                        // delegate.
                        case FunctionId.FunctionId_GetLoginType:
                            {
                                GetLoginTypeDelegate d = del as GetLoginTypeDelegate;
                                if (d != null)
                                {
                                    d(JsonConvert.DeserializeObject<GetLoginTypeAnswer>(namedPipeMessage));
                                }
                            }
                            break;
                        // Routes the OAuth info answer to its delegate.
                        case FunctionId.FunctionId_GetOAuthInfo:
                            {
                                GetOAuthInfoDelegate d = del as GetOAuthInfoDelegate;
                                if (d != null)
                                {
                                    d(JsonConvert.DeserializeObject<GetOAuthInfoAnswer>(namedPipeMessage));
                                }
                            }
                            break;
                        // Handles the reply to LoginByAuthCode.
                        case FunctionId.FunctionId_LoginByAuthCode:
                            {
                                LoginByAuthCodeDelegate d = del as LoginByAuthCodeDelegate;
                                if (d != null)
                                {
                                    d(JsonConvert.DeserializeObject<LoginByAuthCodeAnswer>(namedPipeMessage));
                                }
                            }
                            break;
                        // Folder subscription replies are parsed as FolderSubscribeAnswer and
                        // handed to the delegate registered by SubscribeFolder.
                        case FunctionId.FunctionId_SubFolder:
                            {
                                FolderDelegate d = del as FolderDelegate;
                                if (d != null)
                                {
                                    d(JsonConvert.DeserializeObject<FolderSubscribeAnswer>(namedPipeMessage));
                                }
                            }
                            break;
                        // Unsubscribe replies only break out of the switch. The pop above is their
                        // whole effect here.
                        case FunctionId.FunctionId_UnsubFolder:
                            {
                                break;
                            }
                        // This case's label uses a different capitalization style from the other
                        // FunctionId members; the routing works the same way.
                        case FunctionId.FunctionID_GetCompanyNavData:
                            {
                                CompanyNavdelegate d = del as CompanyNavdelegate;
                                if (d != null)
                                {
                                    d(JsonConvert.DeserializeObject<CompanyNavDataAnswer>(namedPipeMessage));
                                }
                            }
                            break;
                        // Contact subscription replies are routed to the ContactDelegate
                        // registered by SubscribeContact.
                        case FunctionId.FunctionId_SubContact:
                            {
                                ContactDelegate d = del as ContactDelegate;
                                if (d != null)
                                {
                                    d(JsonConvert.DeserializeObject<ContactSubscribeAnswer>(namedPipeMessage));
                                }
                            }
                            break;
                        // Same as the folder unsubscribe reply: only the pop above has any effect.
                        case FunctionId.FunctionId_UnsubContact:
                            {
                                break;
                            }
                        // Calendar subscription replies go to the CalendarDelegate registered by
                        // SubscribeCalendar.
                        case FunctionId.FunctionId_SubCalendar:
                            {
                                CalendarDelegate d = del as CalendarDelegate;
                                if (d != null)
                                {
                                    d(JsonConvert.DeserializeObject<CalendarSubscribeAnswer>(namedPipeMessage));
                                }
                            }
                            break;
                        // The calendar unsubscribe reply does nothing after the pop.
                        case FunctionId.FunctionId_UnsubCalendar:
                            {
                                break;
                            }
                        // Full-sync notifications go to the delegate registered by
                        // SubscribeFullSyncNotify.
                        case FunctionId.FunctionId_SubFullSyncNotify:
                            {
                                FullSyncNotificationDelegate d = del as FullSyncNotificationDelegate;
                                if (d != null)
                                {
                                    d(JsonConvert.DeserializeObject<FullSyncNotificationSubAnswer>(namedPipeMessage));
                                }
                            }
                            break;
                        // The full-sync unsubscribe reply does nothing after the pop.
                        case FunctionId.FunctionId_UnsubFullSyncNotify:
                            {
                                break;
                            }
                        // Session-expired notifications go to the delegate registered by
                        // SubscribeUserSessionExpiredNotify.
                        case FunctionId.FunctionId_SubUserSessionExpired:
                            {
                                UserSessionExpiredNotificationDelegate d = del as UserSessionExpiredNotificationDelegate;
                                if (d != null)
                                {
                                    d(JsonConvert.DeserializeObject<UserSessionExpiredNotificationSubAnswer>(namedPipeMessage));
                                }
                            }
                            break;
                        // Organization replies are parsed as OrganizationAnswer and passed to the
                        // waiting delegate.
                        case FunctionId.FunctionId_Organization:
                            {
                                OrganizationDelegate d = del as OrganizationDelegate;
                                if (d != null)
                                {
                                    d(JsonConvert.DeserializeObject<OrganizationAnswer>(namedPipeMessage));
                                }
                            }
                            break;
                        // SearchContact replies are routed here and parsed as SearchContactAnswer.
                        case FunctionId.FunctionId_SearchContact:
                            {
                                SearchContactDelegate d = del as SearchContactDelegate;
                                if (d != null)
                                {
                                    d(JsonConvert.DeserializeObject<SearchContactAnswer>(namedPipeMessage));
                                }
                            }
                            break;
                        // SearchContactEx replies have their own function id and answer type.
                        case FunctionId.FunctionId_SearchContactEx:
                            {
                                SearchContactExDelegate d = del as SearchContactExDelegate;
                                if (d != null)
                                {
                                    d(JsonConvert.DeserializeObject<SearchContactExAnswer>(namedPipeMessage));
                                }
                            }
                            break;
                        // The update check answer goes to its CheckUpdateDelegate.
                        case FunctionId.FunctionId_CheckUpdate:
                            {
                                CheckUpdateDelegate d = del as CheckUpdateDelegate;
                                if (d != null)
                                {
                                    d(JsonConvert.DeserializeObject<CheckUpdateAnswer>(namedPipeMessage));
                                }
                            }
                            break;
                        // The feedback upload result goes to its FeedbackDelegate.
                        case FunctionId.FunctionId_Feedback:
                            {
                                FeedbackDelegate d = del as FeedbackDelegate;
                                if (d != null)
                                {
                                    d(JsonConvert.DeserializeObject<FeedbackAnswer>(namedPipeMessage));
                                }
                            }
                            break;
                        // Captcha replies are parsed as CaptchaAnswer.
                        case FunctionId.FunctionId_GetCaptcha:
                            {
                                CaptchaDelegate d = del as CaptchaDelegate;
                                if (d != null)
                                {
                                    d(JsonConvert.DeserializeObject<CaptchaAnswer>(namedPipeMessage));
                                }
                            }
                            break;
                        // Captcha verification results are parsed as VerifyCaptchaAnswer.
                        case FunctionId.FunctionId_VerifyCaptcha:
                            {
                                VerifyCaptchaDelegate d = del as VerifyCaptchaDelegate;
                                if (d != null)
                                {
                                    d(JsonConvert.DeserializeObject<VerifyCaptchaAnswer>(namedPipeMessage));
                                }
                            }
                            break;
                        // Handles the reply to a single AddContact call.
                        case FunctionId.FunctionId_AddContact:
                            {
                                AddContactDelegate d = del as AddContactDelegate;
                                if (d != null)
                                {
                                    d(JsonConvert.DeserializeObject<AddContactAnswer>(namedPipeMessage));
                                }
                            }
                            break;
                        // Handles the reply to an AddContacts batch.
                        case FunctionId.FunctionId_AddContacts:
                            {
                                AddContactsDelegate d = del as AddContactsDelegate;
                                if (d != null)
                                {
                                    d(JsonConvert.DeserializeObject<AddContactsAnswer>(namedPipeMessage));
                                }
                            }
                            break;
                        // Handles the reply to UpdateContact.
                        case FunctionId.FunctionId_UpdateContact:
                            {
                                UpdateContactDelegate d = del as UpdateContactDelegate;
                                if (d != null)
                                {
                                    d(JsonConvert.DeserializeObject<UpdateContactAnswer>(namedPipeMessage));
                                }
                            }
                            break;
                        // Handles the reply to DeleteContact.
                        case FunctionId.FunctionId_DeleteContact:
                            {
                                DeleteContactDelegate d = del as DeleteContactDelegate;
                                if (d != null)
                                {
                                    d(JsonConvert.DeserializeObject<DeleteContactAnswer>(namedPipeMessage));
                                }
                            }
                            break;
                        // Handles the reply to RefreshAllFolder.
                        case FunctionId.FunctionId_RefreshAllFolder:
                            {
                                FolderRefreshAllDelegate d = del as FolderRefreshAllDelegate;
                                if (d != null)
                                {
                                    d(JsonConvert.DeserializeObject<FolderRefreshAllAnswer>(namedPipeMessage));
                                }
                            }
                            break;
                        // Handles the reply to RefreshAllContactInFolder.
                        case FunctionId.FunctionId_RefreshAllContactInFolder:
                            {
                                ContactRefreshInFolderDelegate d = del as ContactRefreshInFolderDelegate;
                                if (d != null)
                                {
                                    d(JsonConvert.DeserializeObject<ContactRefreshInFolderAnswer>(namedPipeMessage));
                                }
                            }
                            break;
                        // Handles the reply to RefreshAllCalendarInFolder.
                        case FunctionId.FunctionId_RefreshAllCalendarInFolder:
                            {
                                CalendarRefreshInFolderDelegate d = del as CalendarRefreshInFolderDelegate;
                                if (d != null)
                                {
                                    d(JsonConvert.DeserializeObject<CalendarRefreshInFolderAnswer>(namedPipeMessage));
                                }
                            }
                            break;
                        // Handles the reply to DownloadCalendarICS.
                        case FunctionId.FunctionId_DownloadCalendarICS:
                            {
                                DownloadCalendarICSDelegate d = del as DownloadCalendarICSDelegate;
                                if (d != null)
                                {
                                    d(JsonConvert.DeserializeObject<DownloadCalendarICSAnswer>(namedPipeMessage));
                                }
                            }
                            break;
                        // Handles the reply to UpdateCalendarICS.
                        case FunctionId.FunctionId_UpdateCalendarICS:
                            {
                                UpdateCalendarICSDelegate d = del as UpdateCalendarICSDelegate;
                                if (d != null)
                                {
                                    d(JsonConvert.DeserializeObject<UpdateCalendarICSAnswer>(namedPipeMessage));
                                }
                            }
                            break;
                        // Handles the reply to DeleteCalendar.
                        case FunctionId.FunctionId_DeleteCalendar:
                            {
                                DeleteCalendarDelegate d = del as DeleteCalendarDelegate;
                                if (d != null)
                                {
                                    d(JsonConvert.DeserializeObject<DeleteCalendarAnswer>(namedPipeMessage));
                                }
                            }
                            break;
                        // Display name replies are parsed as MatchDisplayNameAnswer, which is the
                        // counterpart of the MatchDisplayNameRequest type.
                        case FunctionId.FunctionId_GetContactDisplayName:
                            {
                                GetContactDisplayNameDelegate d = del as GetContactDisplayNameDelegate;
                                if (d != null)
                                {
                                    d(JsonConvert.DeserializeObject<MatchDisplayNameAnswer>(namedPipeMessage));
                                }
                            }
                            break;
                        // Handles the reply to GetAlterMailList.
                        case FunctionId.FunctionId_GetAlterMailList:
                            {
                                GetAlterMailListDelegate d = del as GetAlterMailListDelegate;
                                if (d != null)
                                {
                                    d(JsonConvert.DeserializeObject<AlterMailListAnswer>(namedPipeMessage));
                                }
                            }
                            break;
                        // Handles the reply to GetCompanyContact.
                        case FunctionId.FunctionId_GetCompanyContact:
                            {
                                GetCompanyContactDelegate d = del as GetCompanyContactDelegate;
                                if (d != null)
                                {
                                    d(JsonConvert.DeserializeObject<CompanyContactAnswer>(namedPipeMessage));
                                }
                            }
                            break;
                        // Handles the reply to GetAvatarUrl.
                        case FunctionId.FunctionId_GetAvatarUrl:
                            {
                                GetAvatarUrlDelegate d = del as GetAvatarUrlDelegate;
                                if (d != null)
                                {
                                    d(JsonConvert.DeserializeObject<AvatarUrlAnswer>(namedPipeMessage));
                                }
                            }
                            break;
                        // Handles the reply to WriteInLogger.
                        case FunctionId.FunctionId_WriteInLog:
                            {
                                GetWriteInLogDelegate d = del as GetWriteInLogDelegate;
                                if (d != null)
                                {
                                    d(JsonConvert.DeserializeObject<WriteInLogAnswer>(namedPipeMessage));
                                }
                            }
                            break;
                        // Handles the reply to UpdateFolder. This is the last routed function id;
                        // any other id is ignored.
                        case FunctionId.FunctionId_UpdateFolder:
                            {
                                UpdateFolderDelegate d = del as UpdateFolderDelegate;
                                if (d != null)
                                {
                                    d(JsonConvert.DeserializeObject<UpdateFolderAnswer>(namedPipeMessage));
                                }
                            }
                            // The switch has no default branch, so any function id not listed
                            // above is ignored once its delegate has been popped.
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Error handler of Valtalio SDK named pipe client.
        /// </summary>
        /// <param name="error">error</param>
        public void ErrorHandlerForNamedPipeClient(int error)
        {
            // The counter grows on every error, even when there is no client, and nothing in this
            // class resets it. So the limit applies to the whole life of this adapter, not to
            // errors in a row.
            ++this._restartServerCount;
            if (this._namedPipeClient != null)
            {
                // Errors one through four each trigger a restart. From the fifth error on, the
                // user sees a message box and nothing is restarted.
                if (this._restartServerCount >= 5)
                {
                    // Both texts come from the add-in's resource strings, so they are shown in the
                    // add-in's language.
                    MessageBox.Show(Globals.ThisAddIn.GetResourceString("Message_ErrorUnrecoverable"),
                        Globals.ThisAddIn.GetResourceString("Message_Note"));
                    return;
                }
                // The server process is restarted before the client reconnects, so the client has
                // a server to connect to. The start result is not checked.
                this.CheckAndOpenServerProcess();
                // The existing client object is stopped and started again. Its handlers stay
                // attached, so later errors come back to this method.
                this._namedPipeClient.StopClient();
                this._namedPipeClient.StartClient();

                //add log listener
                this.AddLogListener();

                // The new server needs its own init, so the init from Install is sent again, using
                // the stored language and environment.
                InitRequest initRequest = new InitRequest();
                // The cache is never cleared on a restart, whatever Install was asked to do.
                initRequest.clearCache = false;
                // No delegate is registered for this init, and it always uses the fixed packet id
                // -1.
                initRequest.packetId = -1;
                initRequest.appVersion = ThisAddIn.GetAddInVersion();
                initRequest.appLanguage = this._language;
                initRequest.deviceModel = "Outlook " + ThisAddIn.GetAppicationVersion();
                initRequest.envType = this._envTest ? "test" : "";
                initRequest.foxmail = false;
                // The send result is ignored. A failed send here is noticed only when the pipe
                // reports another error.
                this._namedPipeClient.SendMessage(ObjToJson(initRequest));
            }
        }

        /// <summary>
        /// All requests go through this helper, which serializes with Json.NET's default settings.
        /// </summary>
        public static string ObjToJson(Object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }
    }
}
