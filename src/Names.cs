/*
 * Callback delegates, status enums and error codes for the QuataVik code's SDK, login, folder,
 * contact, calendar, avatar and update work. Most delegates take one answer object, so an
 * operation reports back by passing its matching answer type to a single callback; the rest carry
 * a Guid, an Outlook ContactItem or nothing. Every enum here numbers at least some members
 * implicitly, so inserting or reordering a member changes the integer value of each member after
 * it, which matters wherever those values are stored or compared.
 */
namespace QuataVik
{
    public delegate void InitSDKDelegate(InitAnswer answer);
    
    public delegate void LoginByAuthCodeDelegate(LoginByAuthCodeAnswer answer);

    public delegate void GetLoginTypeDelegate(GetLoginTypeAnswer answer);

    public delegate void GetOAuthInfoDelegate(GetOAuthInfoAnswer answer);

    public delegate void FolderDelegate(FolderSubscribeAnswer answer);

    public delegate void FullSyncNotificationDelegate(FullSyncNotificationSubAnswer answer);

    public delegate void UserSessionExpiredNotificationDelegate(UserSessionExpiredNotificationSubAnswer answer);

    /// <summary>
    /// Each of Add, Update and Pull is followed by its Wait...CB value, so the values run 0 to 6
    /// with each operation and its pending callback side by side: for example, Action_Update is 3
    /// and Action_WaitUpdateCB is 4.
    /// </summary>
    public enum OutlookNativeItemAction
    {
        Action_None = 0,
        Action_Add,
        Action_WaitAddCB,
        Action_Update,
        Action_WaitUpdateCB,
        Action_Pull,
        Action_WaitPullCB
    };

    public delegate void SearchContactDelegate(SearchContactAnswer answer);

    public delegate void SearchContactExDelegate(SearchContactExAnswer answer);

    public delegate void UpdateContactDelegate(UpdateContactAnswer answer);

    public delegate void UpdateFolderDelegate(UpdateFolderAnswer answer);

    public delegate void UpdateCalendarICSDelegate(UpdateCalendarICSAnswer answer);

    /// <summary>
    /// PERSONAL is 0 and OTHER is 3; C# does not check enum casts, so an int outside 0 to 3 still
    /// converts without an error.
    /// </summary>
    public enum SearchContactExUnitType
    {
        PERSONAL,       // 联系人主表
        ORGANIZATION,   // 组织结构
        MAILGROUP,      // 邮件组
        OTHER           // 无效
    };

    public delegate void GetAvatarUrlDelegate(AvatarUrlAnswer answer);

    /// <summary>
    /// The values run 0 to 4, and Completed (3) and Error (4) both lie above Running (2), so an
    /// ordering comparison alone cannot tell success from failure.
    /// </summary>
    public enum UpdateStatus
    {
        UpdateStatus_None = 0,
        UpdateStatus_Start,
        UpdateStatus_Running,
        UpdateStatus_Completed,
        UpdateStatus_Error
    };
    
    public delegate void LoginDelegate(LoginAnswer answer);

    public delegate void RunUpdateDelegate(UpdateAnswer answer);

    public delegate void UpdateCompletedHandler();

    public delegate void GetWriteInLogDelegate(WriteInLogAnswer answer);

    public delegate void GetAlterMailListDelegate(AlterMailListAnswer answer);

    public delegate void GetContactDisplayNameDelegate(MatchDisplayNameAnswer answer);

    public delegate void VerifyCaptchaDelegate(VerifyCaptchaAnswer answer);

    public delegate void FeedbackDelegate(FeedbackAnswer answer);

    /// <summary>
    /// This delegate carries only a Guid, so a listener has to look up whatever it keyed by that
    /// id.
    /// </summary>
    public delegate void WrapperClosedDelegate(System.Guid id);

    public delegate void FolderRefreshAllDelegate(FolderRefreshAllAnswer answer);

    public delegate void OrganizationDelegate(OrganizationAnswer answer);

    public delegate void GetCompanyContactDelegate(CompanyContactAnswer answer);

    /// <summary>
    /// The codes fall into blocks whose bases are set explicitly: general codes from 0,
    /// authentication codes from 100, business codes from 200, and OTHER fixed at 300. Within a
    /// block each member counts up by one, so LOCAL_UNHANDLED is 1 and REQUEST_SIGN_CHECK_FAIL is
    /// 24.
    /// </summary>
    public enum ErrorType
    {
        NO_ERROR = 0,
        LOCAL_UNHANDLED = 1,
        INVALID_FORMATOF_RESPONSEDATA,
        NETWORK_AUTHENTICATION,
        NETWORK_DISCONNECT,
        NETWORK_REQUESTCANCELED,
        NETWORK_REQUEST_TIMEOUT,
        INVALID_REQUESTPARAMS,
        INVALID_APPCERTIFICATE,
        HTTP_SERVER_EXCEPTION,
        FILE_STREAM_ERROR,
        FILE_ACCESS_TOKEN_INVALID,
        FILE_ACCESS_USER_INVALID,
        FILE_NOT_FOUND_X,
        SERVER_UNHANDLED,
        INVALID_FORMATOF_REQUESTDATA,
        SERVER_EXCEPTION,
        SERVICE_NOTFOUND,
        SERVER_RPC_EXCEPTION,
        SERVERRPC_ILLEGAL_RESPONSE,
        SERVER_INPUT_PARAM,
        TIMESTAMP_VERIFY_FAIL,
        REQUEST_ILLEGAL_MODIFIED,
        APP_VERSION_INFO_NOT_FOUND,
        REQUEST_SIGN_CHECK_FAIL,
        /// <summary>
        /// This base starts the authentication block at 100, so INVALID_SESSION is 101 and the
        /// block ends with LOGIN_INVALID_AUTHENTICATION at 119.
        /// </summary>
        Auth_BASE_ERROR = 100,
        INVALID_SESSION,
        EXPIRED_SESSION,
        LOGIN_FAILED_ACCOUNT_PASSWORD,
        LOGIN_FAILED_ACCOUNT_NAME,
        LOGIN_FAILED_ACCOUNT_STATUS_ERROR,
        LOGIN_FAILED_ACCOUNT_LOCKED,
        GET_CHECKCODE_FAILED_INVALID_PHONENUMBER,
        GET_CHECKCODE_FAILED_TOO_OFTEN,
        RESET_PASSWORD_FAILED_INVALID_PASSWORD,
        ACTIVATE_FAILED_CHECKCODE,
        ACCOUNT_ALREADY_EXIST,
        UPDATE_PROFILE_FAILED,
        CAPTCHA_REQUIRED,
        VERIFY_CAPTCHA_FAILED,
        RENEW_SESSION_FAILED_INVALID_CERTIFICATE,
        RENEW_SESSION_FAILED_EXPIRED_CERTIFICATE,
        AVAILABLE_ROLE_NOT_FOUND,
        CURRENT_ROLE_NOT_AVAILABLE,
        LOGIN_INVALID_AUTHENTICATION,
        /// <summary>
        /// This base starts the business block at 200, and members count up one at a time from it;
        /// for example, SDK_EXIT is 224 and BATCH is 225.
        /// </summary>
        BizCommon_BASE_ERROR = 200,
        GROUP_COUNT_EXCEED_THE_LIMIT,
        GROUP_MEMBER_COUNT_EXCEED_THE_LIMIT,
        MAIL_ALREADY_DELETED,
        FOLDER_ALREADY_DELETED,
        MAIL_NOT_EXISTED,
        NOTE_PARAM_ERROR,
        NOTE_UNKNOWN,
        NOTE_NOTEXIST,
        NOTE_FOLDER_NOT_EXIST,
        NOTE_FOLDER_CANNOT_UPDATE,
        NOTE_FOLDER_CANNOT_DELETE,
        QUERY_FAILED,
        TASK_CANCELED,
        TASK_CANCELED_BY_SLOT_DEPENDENCY,
        TASK_MERGED,
        TASK_PAUSED,
        ATTACHMENT_NOT_EXIST,
        UPDATE_TASK_PARTENER_MISSING,
        REQUEST_CONTACTS_PERMISSION_DENIED,
        REQUEST_CALENDAR_PERMISSION_DENIED,
        ACCOUNT_NOT_EXIST,
        NOT_IN_CONVERSATION,
        MAIL_TOOLARGE_TO_SEND,
        SDK_EXIT,
        BATCH, 
        V1_ITEMS_UPDATE_1201,
        /// <summary>
        /// This marker is 227 and V1_ITEMS_UPDATE_CODEEND is 249, so the update errors between them
        /// take 228 to 248, and any value strictly between the two markers is one of them. Adding a
        /// member inside this range moves CODEEND and every code after it.
        /// </summary>
        V1_ITEMS_UPDATE_CODE_BEGIN,
    /// <summary>
    /// 用户离开群组，无法更新
    /// </summary>
        V1_ITEMS_UPDATE_USER_EXIT_GROUP,
    /// <summary>
    /// 无server端信
    /// </summary>
        V1_ITEMS_UPDATE_MAILID_NOT_EXIST,
    /// <summary>
    /// 没有FolderId
    /// </summary>
        V1_ITEMS_UPDATE_FOLDERID_NOT_EXIST,
    /// <summary>
    /// 接收者无法查看到邮件相关信息
    /// </summary>
        V1_ITEMS_UPDATE_RECIPIENT_UNAVAILABLE,
    /// <summary>
    /// 附件不匹配
    /// </summary>
        V1_ITEMS_UPDATE_ATTACHMENT_ILLEGAL,
    /// <summary>
    /// 发送人状态异常
    /// </summary>
        V1_ITEMS_UPDATE_SENDER_STATE_ABNORMAL,
    /// <summary>
    /// 发送人非法
    /// </summary>
        V1_ITEMS_UPDATE_SENDER_ILLEGAL,
    /// <summary>
    /// 目标已存在
    /// </summary>
        V1_ITEMS_UPDATE_TARGET_ALREADY_EXIST,
    /// <summary>
    /// 群组创建者不允许此操作
    /// </summary>
        V1_ITEMS_UPDATE_CREATORID_ILLEGAL,
    /// <summary>
    /// 参数错误
    /// </summary>
        V1_ITEMS_UPDATE_PARMISMATCH,
    /// <summary>
    /// 访问的群不存在
    /// </summary>
        V1_ITEMS_UPDATE_GROUP_NOT_EXIST,
    /// <summary>
    /// 共享日历无写权限
    /// </summary>
        V1_ITEMS_UPDATE_SHARED_CALENDAR_NO_PERMISSION,
    /// <summary>
    /// 共享日历与原始日历 Id 不匹配
    /// </summary>
        V1_ITEMS_UPDATE_SHARED_CALENDAR_FOLDERID_MISMATCH,
    /// <summary>
    /// 指定 Id 的日历不存在
    /// </summary>
        V1_ITEMS_UPDATE_CALENDAR_NOT_EXIST,
    /// <summary>
    /// 下载云附件失败 timeout 需要重试
    /// </summary>
        V1_ITEMS_UPDATE_DOWNLOAD_CLOUD_ATTACH_FAIL,
    /// <summary>
    /// 上传云附件失败
    /// </summary>
        V1_ITEMS_UPDATE_UPLOAD_CLOUD_ATTACH_FAIL,
    /// <summary>
    /// 邮件附件总大小超过限制
    /// </summary>
        V1_ITEMS_UPDATE_MAIL_ATTACHMENTS_EXCEEDSIZE,
    /// <summary>
    /// 邮件下载云文件失败(token不合法)
    /// </summary>
        V1_ITEMS_UPDATE_MAIL_DOWNLOAD_CLOUD_FILE_FAIL_AS_TOKEN,
    /// <summary>
    /// 接收人状态异常
    /// </summary>
        V1_ITEMS_UPDATE_RECEIVER_STATUS_UNNORMAL,
    /// <summary>
    /// 上传云文件流大小超过限制
    /// </summary>
        V1_ITEMS_UPDATE_UPLOAD_CLOUD_FILE_LIMITSTRE,
    /// <summary>
    /// 邮件大小超过限制
    /// </summary>
        V1_ITEMS_UPDATE_MAIL_EXCEEDSIZE,
        /// <summary>
        /// CODEEND is 249, and the codes after it run from 250 to 258, which leaves 259 to 299 free
        /// before reaching OTHER's value.
        /// </summary>
        V1_ITEMS_UPDATE_CODEEND,
        V1_ITEMS_UPDATE_UNKNOWN,
        DELETE_FOLDER_FAIL_CONTAIN_SUBITEMS,
        LOGIN_NO_AUTHORIZATION,		//没有访问权限
        ACCESS_TARGET,			//被访问对象不存在
        ACCESS_TARGET_2,		//被访问的对象不存在或已被删除
        CAN_NOT_ADD_DIR_AS_ATTACHMENT,	//附件不支持文件夹
        ATTACHMENTS_REACH_MAX_SIZE,	//总附件大小达到上限
        ATTACHMENTS_REACH_MAX_COUNT,	//总附件数量达到上限
        ATTACHMENT_ALREADY_EXIST,	//附件或文件已经存在
        /// <summary>
        /// OTHER is pinned at 300, so it keeps its value when members are added above, as long as
        /// the 200 block stays below it.
        /// </summary>
        OTHER = 300,
    };

    public delegate void AddContactDelegate(AddContactAnswer answer);

    public delegate void AddContactsDelegate(AddContactsAnswer answer);

    public delegate void DeleteContactDelegate(DeleteContactAnswer answer);

    public delegate void ContactDelegate(ContactSubscribeAnswer answer);

    public delegate void ContactRefreshInFolderDelegate(ContactRefreshInFolderAnswer answer);

    public delegate void CalendarDelegate(CalendarSubscribeAnswer answer);

    public delegate void CalendarRefreshInFolderDelegate(CalendarRefreshInFolderAnswer answer);

    public delegate void DownloadCalendarICSDelegate(DownloadCalendarICSAnswer answer);

    public delegate void DeleteCalendarDelegate(DeleteCalendarAnswer answer);

    public delegate void CheckUpdateDelegate(CheckUpdateAnswer answer);

    public delegate void CompanyNavdelegate(CompanyNavDataAnswer answer);

    public delegate void CaptchaDelegate(CaptchaAnswer answer);

    /// <summary>
    /// These two callbacks receive the Outlook ContactItem itself rather than an answer object.
    /// </summary>
    public delegate void ContactItemWrapperAfterWriteDelegate(Microsoft.Office.Interop.Outlook.ContactItem contact);

    public delegate void ContactItemWrapperBeforeDeleteDelegate(Microsoft.Office.Interop.Outlook.ContactItem contact);
}
