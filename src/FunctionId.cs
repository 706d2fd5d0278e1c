namespace QuataVik
{
    /// <summary>
    /// The request kind carried in every message's function field. It goes over the pipe as an
    /// integer, so a request and its answer share one member.
    /// </summary>
    public enum FunctionId
    {
        FunctionId_InitSDK = 1,
        FunctionId_Update,
        FunctionId_Login,
        FunctionId_GetLoginType,
        FunctionId_GetOAuthInfo,
        FunctionId_LoginByAuthCode,
        FunctionId_SubFolder,
        FunctionId_UnsubFolder,
        FunctionID_GetCompanyNavData,
        FunctionId_SubContact,
        FunctionId_UnsubContact,
        FunctionId_SubCalendar,
        FunctionId_UnsubCalendar,
        FunctionId_SubFullSyncNotify,
        FunctionId_UnsubFullSyncNotify,
        FunctionId_SubUserSessionExpired,
        FunctionId_UnsubUserSessionExpired,
        FunctionId_Organization,
        FunctionId_SearchContact,
        FunctionId_SearchContactEx,
        FunctionId_CheckUpdate,
        FunctionId_Feedback,
        FunctionId_GetCaptcha,
        FunctionId_VerifyCaptcha,
        FunctionId_AddContact,
        FunctionId_AddContacts,
        FunctionId_UpdateContact,
        FunctionId_DeleteContact,
        FunctionId_RefreshAllFolder,
        FunctionId_RefreshAllContactInFolder,
        FunctionId_RefreshAllCalendarInFolder,
        FunctionId_DownloadCalendarICS,
        FunctionId_UpdateCalendarICS,
        FunctionId_DeleteCalendar,
        FunctionId_GetContactDisplayName,
        FunctionId_GetAlterMailList,
        FunctionId_GetCompanyContact,
        FunctionId_GetAvatarUrl,
        FunctionId_WriteInLog,
        FunctionId_UpdateFolder,
        FunctionId_RestartServer
    };

    public enum BLFolderType
    {
        FolderTypeUnknown = 0,
        FolderTypeContact,
        FolderTypeCalendar,
        FolderTypeLocalDefaultCalendar
    };

    public enum BLKeyValueFlag
    {
        BLKeyValueFlagEmail = 0,
        BLKeyValueFlagPhone,
        BLKeyValueFlagAddress,
        BLKeyValueFlagDate,
        BLKeyValueFlagWork,
        BLKeyValueFlagIM,
        BLKeyValueFlagHome,
        BLKeyValueFlagPhoneExt
    };

    public enum BLContactSearchScope
    {
        BLContactSearchScopeAll = 0
    };

    public enum AppUpdateStatus
    {
        NOUPDATE = 0,
        UPDATE,
        SUGGESTUPDATE,
        FORCEUPDATE
    };

    /// <summary>
    /// One key/value pair of a JSON map.
    /// </summary>
    public class MapForJson<K, V>
    {
        public K key { get; set; }
        public V value { get; set; }
    }

    /// <summary>
    /// One typed entry of a contact's extra fields. Compare looks at flag, key and value only, so a
    /// contact read back from the mail client (rid 0) still matches the server's copy.
    /// </summary>
    public class BLKeyValue
    {
        public BLKeyValue()
        {
        }

        public BLKeyValue(BLKeyValueFlag flag, string key, string value, ulong rid)
        {
            this.flag = flag;
            this.key = key;
            this.value = value;
            this.rid = rid;
        }

        public BLKeyValueFlag flag { get; set; }
        public string key { get; set; }
        public string value { get; set; }
        public ulong rid { get; set; }

        public bool Compare(BLKeyValue other)
        {
            return other != null && flag == other.flag && key == other.key && value == other.value;
        }
    }
}
