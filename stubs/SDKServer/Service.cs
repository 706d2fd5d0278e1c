// Stand-in for the Minono SDK service and the cloud behind it: the JSON store and the request handlers.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Parameters;
using QuataVik;
using static QuataVik.BLFolderType;
using Calendar = QuataVik.Calendar;
using static QuataVik.ErrorType;
using static QuataVik.FunctionId;

public class Account
{
    public string email, name, password;
    public int loginType; // 0 = password, 1 = authorization code
    public List<string> aliases = new List<string>();
    public List<Folder> folders = new List<Folder>();
    public List<Contact> contacts = new List<Contact>();
    public List<CalendarItem> calendars = new List<CalendarItem>();
    public JToken mailFolders;
}

public class CalendarItem { public string itemId, folderId, ics; public ulong rid; }
public class Dept { public string id, name, parentId, emailGroup, emailGroupDisplayName; }
public class Person { public string email, name, nickName, departmentId, jobTitle; }
public class Session { public string account, code; }

/// <summary>Everything the service knows, kept as one JSON file in the data folder.</summary>
public class Store
{
    public List<Account> accounts = new List<Account>();
    public List<Dept> departments = new List<Dept>();
    public List<Person> members = new List<Person>();
    public string latestVersion, updateNotes, lastAccount;
    public ulong nextRid = 1000;
    public Dictionary<string, Session> sessions = new Dictionary<string, Session>();
    public Dictionary<string, int> failures = new Dictionary<string, int>();
    public Dictionary<string, string> authCodes = new Dictionary<string, string>();
    public Dictionary<string, int> fullSyncSubs = new Dictionary<string, int>();
    public Dictionary<string, int> expiredSubs = new Dictionary<string, int>();
    public List<JObject> feedback = new List<JObject>();
}

public class Fail : Exception
{
    public readonly ErrorType Id;
    public Fail(ErrorType id, string message) : base(message) { Id = id; }
}

public static class Service
{
    private const string CaptchaChars = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
    private static readonly object Gate = new object();
    private static readonly JsonSerializerSettings StoreFormat =
        new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore, Formatting = Formatting.Indented };
    private static readonly Random Rnd = new Random();
    private static readonly Dictionary<string, int> ContactSubs = new Dictionary<string, int>();
    private static readonly Dictionary<string, int> CalendarSubs = new Dictionary<string, int>();
    private static string _dir, _storePath, _signature, _appVersion;
    private static Store _store;

    public static void Open(string exeDir)
    {
        _dir = Environment.GetEnvironmentVariable("MINONO_DATA_DIR");
        if (string.IsNullOrEmpty(_dir))
            _dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData,
                Environment.SpecialFolderOption.Create), "MinonoSDKServer");
        Directory.CreateDirectory(_dir);
        _storePath = Path.Combine(_dir, "store.json");
        if (!File.Exists(_storePath))
            File.Copy(Path.Combine(exeDir, "seed.json"), _storePath);
        _store = Read();
        _signature = Signature();
    }

    public static void Log(string line)
    {
        try { File.AppendAllText(Path.Combine(_dir, "log.txt"), (line ?? "").TrimEnd('\r', '\n') + Environment.NewLine); } catch (IOException) { }
    }

    private static Store Read() { return JsonConvert.DeserializeObject<Store>(File.ReadAllText(_storePath), StoreFormat) ?? new Store(); }

    private static string Signature()
    {
        var f = new FileInfo(_storePath);
        return f.Exists ? f.LastWriteTimeUtc.Ticks + ":" + f.Length : "";
    }

    private static void Save()
    {
        File.WriteAllText(_storePath, JsonConvert.SerializeObject(_store, StoreFormat));
        _signature = Signature();
    }

    /// <summary>
    /// Re-reads the store when the file was changed behind the service's back, then tells the
    /// signed-in account: its session expired (password changed or account gone), or else a full
    /// sync happened, plus the changed contacts and calendars on its live subscriptions.
    /// </summary>
    public static void Poll()
    {
        lock (Gate)
        {
            string now = Signature();
            if (now == "" || now == _signature) return;
            _signature = now;
            Store old = _store;
            try { _store = Read(); }
            catch (Exception e) { Log("store unreadable, old one kept: " + e.Message); return; }
            string who = old.lastAccount;
            Account was = Find(old, who), acc = Find(_store, who);
            int id;
            if (was == null) return;
            if (acc == null || acc.password != was.password)
            {
                if (_store.lastAccount == who) { _store.lastAccount = null; Save(); }
                if (_store.expiredSubs.TryGetValue(who, out id))
                    Push(FunctionId_SubUserSessionExpired, id, new UserSessionExpiredNotificationSubAnswer { logoutAccount = who });
                return;
            }
            if (_store.fullSyncSubs.TryGetValue(who, out id))
                Push(FunctionId_SubFullSyncNotify, id, new FullSyncNotificationSubAnswer { syncAccount = who });
            var contacts = acc.contacts.Select(Norm).Where(c => was.contacts.Any(o => o.itemId == c.itemId &&
                JsonConvert.SerializeObject(Norm(o)) != JsonConvert.SerializeObject(c))).ToList();
            if (contacts.Count > 0 && ContactSubs.TryGetValue(who, out id))
                Push(FunctionId_SubContact, id, new ContactSubscribeAnswer { contactsWithUpdate = contacts });
            var calendars = acc.calendars.Where(c => was.calendars.Any(o => o.itemId == c.itemId && o.ics != c.ics))
                .Select(c => ToCalendar(acc, c)).ToList();
            if (calendars.Count > 0 && CalendarSubs.TryGetValue(who, out id))
                Push(FunctionId_SubCalendar, id, new CalendarSubscribeAnswer { calendarsWithUpdate = calendars });
        }
    }

    private static void Push(FunctionId function, int packetId, object answer)
    {
        var j = JObject.FromObject(answer);
        j["function"] = (int)function;
        j["packetId"] = packetId;
        Program.Send(j);
    }

    /// <summary>Answers one request; the answer echoes its function and packetId.</summary>
    public static void Handle(string body)
    {
        JObject q;
        try { q = JObject.Parse(body); }
        catch (Exception e) { Log("unreadable request: " + e.Message); return; }
        object answer;
        try
        {
            Poll();
            lock (Gate) answer = Dispatch((FunctionId)(int)q["function"], q, (string)q["account"], (int?)q["packetId"] ?? 0);
        }
        catch (Fail f) { answer = new JObject { ["error"] = JObject.FromObject(E(f.Id, f.Message)) }; }
        catch (Exception e)
        {
            Log("request failed: " + e);
            answer = new JObject { ["error"] = JObject.FromObject(E(SERVER_UNHANDLED, e.Message)) };
        }
        if (answer == null) return;
        var j = answer as JObject ?? JObject.FromObject(answer);
        j["function"] = q["function"];
        j["packetId"] = q["packetId"] ?? 0;
        Program.Send(j);
    }

    private static ErrorAnswer E(ErrorType id, string message) { return new ErrorAnswer { errorId = id, errorMsg = message }; }

    private static object Dispatch(FunctionId f, JObject q, string account, int packetId)
    {
        string V(string key) => (string)q[key];
        int N(string key) => (int?)q[key] ?? 0;
        switch (f)
        {
            case FunctionId_InitSDK: return Init(V("appVersion"), (bool?)q["clearCache"] == true, packetId);
            case FunctionId_Login: return Login(account, V("password"));
            case FunctionId_GetCaptcha: return Captcha(V("sessionId"), (double?)q["width"] ?? 0, (double?)q["height"] ?? 0);
            case FunctionId_VerifyCaptcha: return VerifyCaptcha(V("sessionId"), V("code"));
            case FunctionId_GetLoginType: return new GetLoginTypeAnswer { loginType = Find(_store, account)?.loginType ?? 0 };
            case FunctionId_GetOAuthInfo: return OAuthInfo(account);
            case FunctionId_LoginByAuthCode: return LoginByAuthCode(account, V("authCode"));
            case FunctionId_CheckUpdate: return CheckUpdate(V("appVersion") ?? _appVersion);
            case FunctionId_Organization: return Organization(V("departmentId"), N("offset"), N("length"));
            case FunctionId_SearchContact: // the address book's search: every kind, as contacts
                return new SearchContactAnswer
                {
                    contacts = Search(account, V("searchTerm"), false).Skip(N("offset")).Take(N("length") > 0 ? N("length") : 50)
                        .Select(x => new Contact { displayName = x.displayName, name = x.name, email = x.email, externs = new List<BLKeyValue>() }).ToList()
                };
            case FunctionId_SearchContactEx:
                return new SearchContactExAnswer { searchItems = Search(account, V("searchTerm"), (bool?)q["onlyOrganization"] ?? false).Take(N("length") > 0 ? N("length") : 20).ToList() };
            case FunctionId_GetContactDisplayName: return DisplayNames(account, q["emails"]?.ToObject<List<string>>());
            case FunctionId_GetAlterMailList:
                return new AlterMailListAnswer { mailList = Acct(account).aliases.Select(a => new AlterMailUnit { alterMail = a }).ToList() };
            case FunctionId_UpdateFolder:
                try { Acct(account).mailFolders = JToken.Parse(V("updateFolderMessage") ?? ""); }
                catch (JsonException e) { throw new Fail(INVALID_REQUESTPARAMS, "The folder list is not readable: " + e.Message); }
                Save();
                return new UpdateFolderAnswer();
            case FunctionId_Feedback: return Feedback(account, V("filePath"), V("content"));
            case FunctionId_WriteInLog: Log(V("message")); return new WriteInLogAnswer();
            case FunctionId_RefreshAllFolder:
            {
                var a = Folders(account);
                return new FolderRefreshAllAnswer
                {
                    contactFolders = a.folders.Where(x => x.type == FolderTypeContact).ToList(),
                    calendarFolders = a.folders.Where(x => x.type == FolderTypeLocalDefaultCalendar || x.type == FolderTypeCalendar).ToList()
                };
            }
            case FunctionId_AddContact:
            {
                var c = Norm(q["contact"]?.ToObject<Contact>() ?? new Contact());
                c.rid = _store.nextRid++;
                c.itemId = "contact-" + c.rid;
                Acct(account).contacts.Add(c);
                Save();
                return new AddContactAnswer { itemId = c.itemId, rid = c.rid };
            }
            case FunctionId_UpdateContact:
            {
                var a = Acct(account);
                var c = q["contact"]?.ToObject<Contact>() ?? new Contact();
                int i = a.contacts.FindIndex(x => x.itemId == c.itemId);
                if (i < 0) throw new Fail(QUERY_FAILED, "The contact " + c.itemId + " does not exist.");
                c.rid = a.contacts[i].rid;
                c.outerId = c.outerId ?? a.contacts[i].outerId;
                c.displayName = null;
                a.contacts[i] = Norm(c);
                Save();
                return new UpdateContactAnswer();
            }
            case FunctionId_DeleteContact:
            {
                string id = (string)q["contact"]?["itemId"];
                Acct(account).contacts.RemoveAll(x => x.itemId == id);
                Save();
                return new DeleteContactAnswer();
            }
            case FunctionId_SubContact:
            {
                var a = Acct(account);
                ContactSubs[a.email] = packetId;
                return new ContactSubscribeAnswer { contactsWithReset = a.contacts.Select(Norm).ToList() };
            }
            case FunctionId_SubCalendar:
            {
                var a = Folders(account);
                CalendarSubs[a.email] = packetId;
                return new CalendarSubscribeAnswer { calendarsWithReset = a.calendars.Where(c => !LongPast(c.ics)).Select(c => ToCalendar(a, c)).ToList() };
            }
            case FunctionId_UpdateCalendarICS: return UpdateCalendar(account, V("icsLocalPath"), V("itemId"));
            case FunctionId_DownloadCalendarICS:
            {
                string id = V("itemId"), path = V("icsLocalPath"), dir = Path.GetDirectoryName(path);
                var c = Acct(account).calendars.FirstOrDefault(x => x.itemId == id);
                if (c == null) throw new Fail(QUERY_FAILED, "The calendar item " + id + " does not exist.");
                if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
                File.WriteAllText(path, c.ics); // written and closed before the answer goes out
                return new DownloadCalendarICSAnswer();
            }
            case FunctionId_DeleteCalendar:
                Acct(account).calendars.RemoveAll(x => x.itemId == V("itemId"));
                Save();
                return new DeleteCalendarAnswer();
            case FunctionId_SubFullSyncNotify:
            case FunctionId_SubUserSessionExpired:
                (f == FunctionId_SubFullSyncNotify ? _store.fullSyncSubs : _store.expiredSubs)[Acct(account).email] = packetId;
                Save();
                return null; // answered by pushes only
            case FunctionId_UnsubContact:
            case FunctionId_UnsubCalendar:
            case FunctionId_UnsubFolder:
            case FunctionId_UnsubFullSyncNotify:
            case FunctionId_UnsubUserSessionExpired:
                foreach (var map in new[] { ContactSubs, CalendarSubs, _store.fullSyncSubs, _store.expiredSubs })
                    foreach (var key in map.Where(p => p.Value == N("packetIdSubscribe")).Select(p => p.Key).ToList()) map.Remove(key);
                Save();
                return null; // the add-in dropped its callback before sending
            default: // no caller waits for more: RefreshAllCalendarInFolder, SubFolder, AddContacts, GetCompanyNavData, ...
                return new JObject();
        }
    }

    private static Account Find(Store s, string account)
    {
        return account == null ? null : s.accounts.FirstOrDefault(a => string.Equals(a.email, account, StringComparison.OrdinalIgnoreCase));
    }

    private static Account Acct(string account)
    {
        return Find(_store, account) ?? throw new Fail(ACCOUNT_NOT_EXIST, "The account " + account + " does not exist.");
    }

    private static string NewId() { return Guid.NewGuid().ToString("N"); }

    private static string Code(string alphabet, int length)
    {
        return new string(Enumerable.Range(0, length).Select(i => alphabet[Rnd.Next(alphabet.Length)]).ToArray());
    }

    // ---- session ----------------------------------------------------------------------------

    private static object Init(string appVersion, bool clearCache, int packetId)
    {
        _appVersion = appVersion;
        // A new add-in numbers its packets anew; only its reconnect (packetId -1) keeps the pushes' ids.
        if (packetId != -1) { _store.fullSyncSubs.Clear(); _store.expiredSubs.Clear(); }
        var answer = new InitAnswer { loginBeforeEmail = _store.lastAccount };
        if (clearCache)
        {
            string who = _store.lastAccount ?? "";
            answer.clearCacheExec = true;
            answer.clearEmail = who;
            foreach (var key in _store.sessions.Where(p => p.Value.account == who).Select(p => p.Key).ToList()) _store.sessions.Remove(key);
            _store.failures.Remove(who); _store.authCodes.Remove(who);
            ContactSubs.Remove(who); CalendarSubs.Remove(who);
        }
        Save();
        return answer;
    }

    /// <summary>The add-in's Blowfish-ECB over UTF-16LE, keyed with its local date (yesterday's too, across midnight).</summary>
    private static bool PasswordMatches(string cipher, string password)
    {
        byte[] bytes;
        try { bytes = Convert.FromBase64String(cipher ?? ""); }
        catch (FormatException) { return false; }
        if (bytes.Length % 8 != 0) return false;
        for (int back = 0; back < 2; back++)
        {
            var engine = new BlowfishEngine();
            string key = DateTime.Now.AddDays(-back).ToString("yyyyMMdd", CultureInfo.InvariantCulture);
            engine.Init(false, new KeyParameter(Encoding.Unicode.GetBytes(key)));
            var plain = new byte[bytes.Length];
            for (int i = 0; i < bytes.Length; i += 8) engine.ProcessBlock(bytes, i, plain, i);
            if (Encoding.Unicode.GetString(plain).TrimEnd('\n') == (password ?? "")) return true;
        }
        return false;
    }

    private static object Login(string account, string cipher)
    {
        var a = Find(_store, account);
        if (a == null) return new LoginAnswer { error = E(ACCOUNT_NOT_EXIST, "The account " + account + " does not exist.") };
        if (a.loginType == 1)
            return new LoginAnswer { error = E(LOGIN_FAILED_ACCOUNT_PASSWORD, a.email + " signs in with an authorization code, not a password.") };
        int failures;
        _store.failures.TryGetValue(a.email, out failures);
        if (failures < 3 && PasswordMatches(cipher, a.password))
        {
            SignIn(a.email);
            return new LoginAnswer { sessionId = NewId() };
        }
        _store.failures[a.email] = ++failures;
        Save();
        if (failures < 3)
            return new LoginAnswer { error = E(LOGIN_FAILED_ACCOUNT_PASSWORD, "The password for " + a.email + " is not correct.") };
        return new LoginAnswer
        {
            sessionId = NewSession(a.email),
            error = E(CAPTCHA_REQUIRED, "Too many failed sign-ins. Type the characters shown in the picture.")
        };
    }

    private static void SignIn(string account)
    {
        _store.lastAccount = account;
        _store.failures.Remove(account);
        Save();
    }

    private static string NewSession(string account)
    {
        string id = NewId();
        _store.sessions[id] = new Session { account = account, code = Code(CaptchaChars, 4) };
        Save();
        return id;
    }

    private static object Captcha(string sessionId, double width, double height)
    {
        Session s;
        if (sessionId == null || !_store.sessions.TryGetValue(sessionId, out s))
            return new CaptchaAnswer { error = E(INVALID_SESSION, "The sign-in session has expired. Sign in again.") };
        s.code = Code(CaptchaChars, 4);
        Save();
        int w = width >= 40 && width <= 800 ? (int)width : 120, h = height >= 16 && height <= 400 ? (int)height : 40;
        using (var bmp = new Bitmap(w, h))
        using (var g = Graphics.FromImage(bmp))
        using (var font = new Font(FontFamily.GenericSansSerif, h * 0.6f, FontStyle.Bold, GraphicsUnit.Pixel))
        using (var pen = new Pen(Color.FromArgb(170, 180, 200)))
        using (var png = new MemoryStream())
        {
            g.Clear(Color.FromArgb(242, 245, 250));
            for (int i = 0; i < 6; i++) g.DrawLine(pen, Rnd.Next(w), Rnd.Next(h), Rnd.Next(w), Rnd.Next(h));
            for (int i = 0; i < s.code.Length; i++)
                g.DrawString(s.code[i].ToString(), font, Brushes.DarkSlateBlue, w * (0.06f + 0.23f * i), h * 0.12f + Rnd.Next(-2, 3));
            bmp.Save(png, ImageFormat.Png);
            return new CaptchaAnswer { imgBase64 = Convert.ToBase64String(png.ToArray()) };
        }
    }

    private static object VerifyCaptcha(string sessionId, string code)
    {
        Session s;
        if (sessionId == null || !_store.sessions.TryGetValue(sessionId, out s))
            return new VerifyCaptchaAnswer { error = E(INVALID_SESSION, "The sign-in session has expired. Sign in again.") };
        _store.sessions.Remove(sessionId);
        if (string.Equals((code ?? "").Trim(), s.code, StringComparison.OrdinalIgnoreCase))
        {
            _store.failures.Remove(s.account);
            Save();
            return new VerifyCaptchaAnswer();
        }
        return new VerifyCaptchaAnswer
        {
            nextSessionId = NewSession(s.account),
            error = E(VERIFY_CAPTCHA_FAILED, "The characters do not match the picture. Try the new one.")
        };
    }

    private static object OAuthInfo(string account)
    {
        var a = Find(_store, account);
        if (a == null || a.loginType != 1) return new GetOAuthInfoAnswer { loginType = 0, targetUrl = "" };
        string code = Code("0123456789", 6), page = Path.Combine(_dir, "authcode.html");
        _store.authCodes[a.email] = code;
        Save();
        File.WriteAllText(page, "<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>Minono sign-in code</title></head>" +
            "<body style=\"font-family:sans-serif;text-align:center;margin-top:4em\"><p>Sign-in code for " + WebUtility.HtmlEncode(a.email) +
            "</p><p style=\"font-size:3em;letter-spacing:.2em\"><b>" + code + "</b></p><p>Type this code in Outlook to sign in.</p></body></html>");
        return new GetOAuthInfoAnswer { loginType = 1, targetUrl = new Uri(page).AbsoluteUri };
    }

    private static object LoginByAuthCode(string account, string code)
    {
        var a = Find(_store, account);
        string expected;
        if (a == null)
            return new LoginByAuthCodeAnswer { account = account, error = E(ACCOUNT_NOT_EXIST, "The account " + account + " does not exist.") };
        if (a.loginType != 1 || !_store.authCodes.TryGetValue(a.email, out expected) || expected != (code ?? "").Trim())
            return new LoginByAuthCodeAnswer { account = a.email, error = E(LOGIN_INVALID_AUTHENTICATION, "The code is not correct or has expired. Get a new code.") };
        _store.authCodes.Remove(a.email);
        SignIn(a.email);
        return new LoginByAuthCodeAnswer { account = a.email, sessionId = NewId() };
    }

    private static object CheckUpdate(string current)
    {
        Version have, latest;
        if (Version.TryParse(current ?? "", out have) && Version.TryParse(_store.latestVersion ?? "", out latest) && latest > have)
            return new CheckUpdateAnswer { updateStatus = AppUpdateStatus.UPDATE, appVersion = _store.latestVersion, updateInfo = _store.updateNotes ?? "" };
        return new CheckUpdateAnswer { updateStatus = AppUpdateStatus.NOUPDATE, appVersion = current, updateInfo = "" };
    }

    private static object Feedback(string account, string filePath, string content)
    {
        string copy = null;
        if (!string.IsNullOrEmpty(filePath))
        {
            if (!File.Exists(filePath)) throw new Fail(FILE_NOT_FOUND_X, "The file " + filePath + " was not found.");
            copy = Path.Combine(_dir, "feedback", DateTime.Now.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture) + "_" + Path.GetFileName(filePath));
            Directory.CreateDirectory(Path.GetDirectoryName(copy));
            File.Copy(filePath, copy, true);
        }
        _store.feedback.Add(JObject.FromObject(new { account, content, file = copy, time = DateTime.Now.ToString("s", CultureInfo.InvariantCulture) }));
        Save();
        return new FeedbackAnswer { upload = true };
    }

    // ---- organisation and search --------------------------------------------------------------

    private static bool Same(string a, string b) { return string.IsNullOrEmpty(a) ? string.IsNullOrEmpty(b) : a == b; }

    private static Department ToDepartment(Dept d, Dept parent)
    {
        return new Department
        {
            id = d.id, name = d.name, emailGroup = d.emailGroup, emailGroupDisplayName = d.emailGroupDisplayName,
            parent = parent == null ? null : new Department { id = parent.id, name = parent.name }
        };
    }

    /// <summary>
    /// A department's sub-departments, then its members, as one list paged by offset/length; total
    /// counts both. parents is the chain from the top down to the department itself.
    /// </summary>
    private static object Organization(string departmentId, int offset, int length)
    {
        Dept d = null;
        if (!string.IsNullOrEmpty(departmentId))
            d = _store.departments.FirstOrDefault(x => x.id == departmentId) ??
                throw new Fail(QUERY_FAILED, "The department " + departmentId + " does not exist.");
        var subs = _store.departments.Where(x => Same(x.parentId, d?.id)).ToList();
        var members = _store.members.Where(x => Same(x.departmentId, d?.id)).ToList();
        int total = subs.Count + members.Count, from = Math.Max(0, offset), count = length > 0 ? length : total;
        var departments = subs.Skip(from).Take(count).Select(x => ToDepartment(x, d)).ToList();
        var page = members.Skip(Math.Max(0, from - subs.Count)).Take(count - departments.Count)
            .Select(m => new Member { email = m.email, name = m.name, nickName = m.nickName }).ToList();
        var parents = new List<Department>();
        for (var p = d; p != null && parents.Count < 32;)
        {
            var up = string.IsNullOrEmpty(p.parentId) ? null : _store.departments.FirstOrDefault(x => x.id == p.parentId);
            parents.Insert(0, ToDepartment(p, up));
            p = up;
        }
        return new OrganizationAnswer { organization = new Organization { total = total, departments = departments, members = page, parents = parents } };
    }

    private static bool Hit(string term, params string[] fields)
    {
        return fields.Any(f => f != null && f.IndexOf(term, StringComparison.OrdinalIgnoreCase) >= 0);
    }

    /// <summary>Personal contacts (type 0), members (1) and mail groups (2) whose name or address holds the term.</summary>
    private static List<SearchContactExUnit> Search(string account, string term, bool onlyOrganization)
    {
        var a = Find(_store, account);
        term = (term ?? "").Trim();
        var items = new List<SearchContactExUnit>();
        if (term.Length == 0) return items;
        if (a != null && !onlyOrganization)
            items.AddRange(a.contacts.Select(Norm).Where(c => !string.IsNullOrEmpty(c.email) && Hit(term, c.name, c.displayName, c.email))
                .Select(c => new SearchContactExUnit { displayName = c.displayName, name = c.name, email = c.email, type = SearchContactExUnitType.PERSONAL }));
        items.AddRange(_store.members.Where(m => Hit(term, m.name, m.nickName, m.email)).Select(m => new SearchContactExUnit
        {
            displayName = m.name, name = m.name, email = m.email, type = SearchContactExUnitType.ORGANIZATION,
            departmentName = _store.departments.FirstOrDefault(x => x.id == m.departmentId)?.name, jobTitle = m.jobTitle
        }));
        items.AddRange(_store.departments.Where(x => !string.IsNullOrEmpty(x.emailGroup) && Hit(term, x.emailGroupDisplayName, x.name, x.emailGroup))
            .Select(x => new SearchContactExUnit
            {
                displayName = x.emailGroupDisplayName, name = x.name, email = x.emailGroup, type = SearchContactExUnitType.MAILGROUP, departmentName = x.name
            }));
        return items;
    }

    private static object DisplayNames(string account, List<string> emails)
    {
        var a = Find(_store, account);
        var found = new List<DisplayNameUnit>();
        foreach (var email in (emails ?? new List<string>()).Where(x => !string.IsNullOrEmpty(x)))
        {
            Func<string, bool> same = x => string.Equals(x, email, StringComparison.OrdinalIgnoreCase);
            string name = a?.contacts.Where(c => same(c.email)).Select(c => Norm(c).displayName).FirstOrDefault()
                ?? _store.members.Where(m => same(m.email)).Select(m => m.name).FirstOrDefault()
                ?? _store.departments.Where(d => same(d.emailGroup)).Select(d => d.emailGroupDisplayName).FirstOrDefault();
            if (name != null) found.Add(new DisplayNameUnit { email = email, displayName = name });
        }
        return new MatchDisplayNameAnswer { matchDisplayName = found };
    }

    // ---- contacts, folders and calendars ----------------------------------------------------

    private static Contact Norm(Contact c)
    {
        c.externs = c.externs ?? new List<BLKeyValue>();
        if (string.IsNullOrEmpty(c.displayName))
        {
            string full = string.Join(" ", new[] { c.firstName, c.middleName, c.lastName }.Where(x => !string.IsNullOrEmpty(x)));
            c.displayName = !string.IsNullOrEmpty(c.name) ? c.name : full.Length > 0 ? full : c.email;
        }
        return c;
    }

    /// <summary>The account, its folders made whole: one contact folder, one default calendar.</summary>
    private static Account Folders(string account)
    {
        var a = Acct(account);
        int before = a.folders.Count;
        foreach (var type in new[] { FolderTypeContact, FolderTypeLocalDefaultCalendar })
            if (!a.folders.Any(x => x.type == type))
            {
                ulong rid = _store.nextRid++;
                a.folders.Add(new Folder { folderId = "folder-" + rid, rid = rid, type = type, name = type == FolderTypeContact ? "Contacts" : "Calendar" });
            }
        string home = DefaultCalendar(a).folderId;
        var loose = a.calendars.Where(c => string.IsNullOrEmpty(c.folderId) || c.rid == 0).ToList();
        foreach (var c in loose)
        {
            c.folderId = string.IsNullOrEmpty(c.folderId) ? home : c.folderId;
            c.rid = c.rid == 0 ? _store.nextRid++ : c.rid;
        }
        if (loose.Count > 0 || a.folders.Count != before) Save();
        return a;
    }

    private static Folder DefaultCalendar(Account a) { return a.folders.First(x => x.type == FolderTypeLocalDefaultCalendar); }

    private static Calendar ToCalendar(Account a, CalendarItem c)
    {
        return new Calendar { itemId = c.itemId, rid = c.rid, folderId = c.folderId, folderRid = a.folders.FirstOrDefault(f => f.folderId == c.folderId)?.rid ?? 0 };
    }

    private static string Unfold(string ics) { return Regex.Replace(ics ?? "", @"\r?\n[ \t]", ""); }

    /// <summary>True for a single event that started over six months ago: the add-in drops those.</summary>
    private static bool LongPast(string ics)
    {
        string text = Unfold(ics);
        var m = Regex.Match(text, @"(?m)^DTSTART[^:\r\n]*:(\d{8})");
        DateTime start;
        return m.Success && !Regex.IsMatch(text, @"(?m)^RRULE") &&
            DateTime.TryParseExact(m.Groups[1].Value, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out start) &&
            start < DateTime.Now.AddMonths(-6);
    }

    private static object UpdateCalendar(string account, string path, string itemId)
    {
        var a = Folders(account);
        string ics;
        try { ics = File.ReadAllText(path); } // read whole and closed before the answer
        catch (Exception e) { throw new Fail(FILE_NOT_FOUND_X, "The calendar file could not be read: " + e.Message); }
        CalendarItem c;
        if (string.IsNullOrEmpty(itemId))
        {
            var uid = Regex.Match(Unfold(ics), @"(?m)^UID(?:;[^:\r\n]*)?:(.+?)\r?$");
            itemId = uid.Success ? uid.Groups[1].Value.Trim() : NewId();
            c = a.calendars.FirstOrDefault(x => x.itemId == itemId);
            if (c == null) a.calendars.Add(c = new CalendarItem { itemId = itemId, rid = _store.nextRid++, folderId = DefaultCalendar(a).folderId });
        }
        else
            c = a.calendars.FirstOrDefault(x => x.itemId == itemId) ?? throw new Fail(QUERY_FAILED, "The calendar item " + itemId + " does not exist.");
        c.ics = ics;
        Save();
        return new UpdateCalendarICSAnswer { itemId = itemId };
    }
}
