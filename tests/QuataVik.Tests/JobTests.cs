/*
 * Drives the add-in end to end, one user task per test, against a fresh Session. Each test may
 * seed the service's JSON store or prepare the host before the add-in starts. It then presses
 * ribbon buttons and works forms through the Ui helpers, and checks the model, the store read back
 * through Store() and Account(), the service log, and files the add-in writes. Because the add-in
 * and the service work asynchronously, results are polled with Ui.WaitUntil and a timeout in
 * seconds. WaitTurns also calls Ui.TurnDue on each poll, so the synchronizer does not wait out its
 * interval. Tests share the "add-in" xUnit collection, so they do not run in parallel.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using OutlookHost;
using Xunit;

namespace QuataVik.Tests
{
    /// <summary>What a user does with the add-in, each once, through the add-in as the Outlook stand-in starts it.</summary>
    [Collection("add-in")]
    public class JobTests
    {
        /// <summary>
        /// The marker sits under the data home in a folder named by the add-in version. The first
        /// test expects it to exist while the add-in runs, to vanish after a clean close, and to
        /// survive a killed process.
        /// </summary>
        private static string Marker(string home)
        {
            return Path.Combine(home, "QuataVik", ThisAddIn.GetAddInVersion(), "zero.checkFile");
        }

        /// <summary>
        /// Type.Missing lets the folder pick its default item type, and the direct cast throws if
        /// that is not a contact. Save is what makes the new contact visible to the add-in.
        /// </summary>
        private static OutlookContactItem NewContact(OutlookFolder folder, string name, string email)
        {
            var item = (OutlookContactItem)folder.Items.Add(Type.Missing);
            item.FullName = name;
            item.Email1Address = email;
            item.Save();
            return item;
        }

        [Fact]
        public void StartSignsInAgainAndCloseStopsTheServiceAfterACrashTheCacheIsCleared()
        {
            // home is declared outside the first using so that the crashed run and the last
            // session reuse the same data directory and marker path.
            string home;
            using (Session s = Session.Start())
            {
                home = s.Home;
                Assert.Equal("Minono", s.Host.ExplorerRibbon.Tabs[0].Label);
                Assert.Equal("Address book", s.Button("buttonContact").Label);
                // Sign-in finishes after start, so Logined and the enabled Address book button are
                // polled together rather than read once.
                Assert.True(Ui.WaitUntil(() => s.Model.Logined && s.Button("buttonContact").Enabled, 10));
                Assert.Equal("user@example.com", s.Model.UserName);
                Assert.Contains("client connected", s.Log);
                Assert.True(File.Exists(Marker(home)));
                Assert.NotEqual(0, s.ServicePid);
                // Disposing inside the block closes the add-in early so the next asserts see the
                // clean-shutdown state. The using statement calls Dispose a second time at the end
                // of the block, so that call has to be harmless.
                s.Dispose();
                Assert.False(File.Exists(Marker(home)));
                // ServicePid still holds the id captured while running, so this checks that the
                // service process itself has ended.
                Assert.DoesNotContain(s.ServicePid, Session.ServicePids());
            }

            // An unclean exit: the Outlook process is killed while the add-in runs.
            var start = new ProcessStartInfo("mono", "OutlookHost.exe") { WorkingDirectory = Ui.Bin, UseShellExecute = false };
            // The marker the next wait looks for is the one under home, which the clean close has
            // just removed. Finding it again shows that this new process created it.
            start.EnvironmentVariables["MINONO_DATA_DIR"] = Path.Combine(home, "crashed");
            using (Process outlook = Process.Start(start))
            {
                // Killing only after both a service process and the marker exist makes sure the
                // add-in had fully started before the crash.
                Assert.True(Ui.WaitUntil(() => Session.ServicePids().Length > 0 && File.Exists(Marker(home)), 30));
                outlook.Kill();
                outlook.WaitForExit();
            }
            // Kill skips the add-in's shutdown, so the marker is expected to remain.
            Assert.True(File.Exists(Marker(home)));
            const string synced = "MinonoContact[user@example.com]";
            // The prepare callback runs before the add-in starts. It puts a leftover contact in
            // the synced folder while the crash marker is still present.
            using (Session s = Session.Start(null, "user@example.com", home: home, prepare: host =>
            {
                var folder = (OutlookFolder)((dynamic)host.Application.Session.Folders.Snapshot()[0].Folders).Add(synced, 10);
                NewContact(folder, "Left Over", "left.over@example.net");
            }))
            {
                // The folder is polled for up to 10 s until it is empty, because the clearing
                // happens after start rather than during Session.Start.
                Assert.True(Ui.WaitUntil(() => s.Folder(synced).Items.Count == 0, 10), "the synced folder was not emptied");
                // The marker is checked again because the new session is running.
                Assert.True(File.Exists(Marker(home)));
            }
        }

        [Fact]
        public void PasswordSignInShowsTheServiceMessageAndAfterThreeWrongOnesTheCaptchaLetsItThrough()
        {
            // Start(null) gives a signed-out session, which is why both sign-in-gated buttons must
            // still be disabled.
            using (Session s = Session.Start(null))
            {
                Assert.False(s.Button("buttonContact").Enabled || s.Button("buttonSyncFolders").Enabled);
                s.Press("buttonSetting");
                SettingContainerForm settings = Ui.Form<SettingContainerForm>();
                // The window title ends with the sign-in state in 【】 brackets. It is compared
                // against the localized text so the check holds in any UI language.
                Assert.EndsWith("【" + s.Text("Message_Unlogined") + "】", settings.Text);
                SettingForm panel = Ui.Get<SettingForm>(settings, "loginForm");
                Ui.Type(panel, "textBoxAccount", "user@example.com");
                // The three wrong passwords are Secret#451 to Secret#453. Attempts 1 and 2 get the
                // wrong-password text, and attempt 3 (i == 3) gets the captcha prompt. Ui.Answer
                // dismisses each message box with OK and returns its text.
                for (int i = 1; i <= 3; i++)
                {
                    Ui.Type(panel, "textBoxPassword", "Secret#45" + i);
                    Ui.Click(panel, "buttonLogin");
                    Assert.Equal(i < 3 ? "The password for user@example.com is not correct." : "Too many failed sign-ins. Type the characters shown in the picture.",
                        Ui.Answer(DialogResult.OK));
                }
                // The captcha image and text box appear asynchronously after the third failure, so
                // both are polled.
                Assert.True(Ui.WaitUntil(() => Ui.Get<PictureBox>(panel, "pictureBoxCaptcha").Image != null && Ui.Get<TextBox>(panel, "textBoxCaptcha").Visible, 10));
                // The expected captcha answer is read from the store's session entry for this
                // account instead of from the picture.
                string code = (string)s.Store()["sessions"].Values().Single(x => (string)x["account"] == "user@example.com")["code"];
                Ui.Type(panel, "textBoxCaptcha", code);
                Ui.Type(panel, "textBoxPassword", "Secret#123");
                Ui.Click(panel, "buttonLogin");
                // A successful sign-in hides the settings window, so the wait checks both Logined
                // and !settings.Visible.
                Assert.True(Ui.WaitUntil(() => s.Model.Logined && !settings.Visible, 10));
                Assert.True(s.Button("buttonContact").Enabled && s.Button("buttonSyncFolders").Enabled);
                s.Press("buttonSetting");
                settings = Ui.Form<SettingContainerForm>();
                // The settings window is opened again to see its title switch to the signed-in
                // text.
                Assert.EndsWith("【" + s.Text("Message_Logined") + "】", settings.Text);
                Ui.Click(Ui.Get(settings, "loginForm"), "buttonCancel");
                Assert.True(Ui.WaitUntil(() => !settings.Visible, 10));
            }
        }

        [Fact]
        public void AuthCodeAccountSignsInWithTheCodeFromThePageAndBackReturnsToThePassword()
        {
            using (Session s = Session.Start(null, "code@example.com"))
            {
                s.Press("buttonSetting");
                SettingContainerForm settings = Ui.Form<SettingContainerForm>();
                SettingForm password = Ui.Get<SettingForm>(settings, "loginForm");
                Ui.Type(password, "textBoxAccount", "code@example.com");
                // For this account, pressing sign in without a password switches the container to
                // the auth-code panel.
                Ui.Click(password, "buttonLogin");
                AuthCodeLoginForm panel = null;
                // panel is assigned inside the lambda because that control may not exist until the
                // switch happens. The password panel must also be hidden.
                Assert.True(Ui.WaitUntil(() => (panel = Ui.Get<AuthCodeLoginForm>(settings, "authCodeLoginForm")) != null && panel.Visible && !password.Visible, 10));
                // The account typed on the password panel is carried over to the code panel.
                Assert.Equal("code@example.com", Ui.Get<TextBox>(panel, "textBoxAccount").Text);
                Ui.Click(panel, "buttonBack");
                Assert.True(Ui.WaitUntil(() => password.Visible && !panel.Visible, 10));
                Ui.Click(password, "buttonLogin");
                Assert.True(Ui.WaitUntil(() => panel.Visible, 10));

                // Deleting the record of the last opened address first means the wait below can
                // only succeed on what this click writes.
                File.Delete(Ui.Opened);
                Ui.Click(panel, "buttonGetCode");
                Assert.True(Ui.WaitUntil(() => File.Exists(Ui.Opened) && File.ReadAllText(Ui.Opened).Contains("authcode.html"), 10));
                // The opened address is a file URI. Its LocalPath is read to get the page the code
                // was written into.
                string page = File.ReadAllText(new Uri(File.ReadAllText(Ui.Opened).Trim()).LocalPath);
                // The code is the first run of digits inside <b> on that page.
                string code = System.Text.RegularExpressions.Regex.Match(page, @"<b>(\d+)</b>").Groups[1].Value;
                // A wrong code is chosen so that it can never equal the real one: 000000 normally,
                // or 111111 if the real code is 000000.
                Ui.Type(panel, "textBoxCode", code == "000000" ? "111111" : "000000");
                Ui.Click(panel, "buttonLogin");
                Assert.Equal("The code is not correct or has expired. Get a new code.", Ui.Answer(DialogResult.OK));
                // After the wrong code, the account must still be signed out.
                Assert.False(s.Model.Logined);
                Ui.Type(panel, "textBoxCode", code);
                Ui.Click(panel, "buttonLogin");
                Assert.True(Ui.WaitUntil(() => s.Model.Logined && !settings.Visible, 10));
                Assert.Equal("code@example.com", s.Model.UserName);
            }
        }

        [Fact]
        public void SenderListsTheAccountAndItsAliasAndPickingSetsOrRemovesTheAlias()
        {
            using (Session s = Session.Start())
            {
                // Type.Missing adds the Drafts folder's default item, which is cast to a mail.
                var mail = (OutlookMailItem)s.Folder("Drafts").Items.Add(Type.Missing);
                var ribbon = Display(s, mail);
                var senders = Ui.Get<Microsoft.Office.Tools.Ribbon.RibbonDropDown>(ribbon, "alterMailListDropDown");
                // The sender list is filled after the ribbon loads, so it is polled until it is
                // visible with both entries: the account first, then its alias.
                Assert.True(Ui.WaitUntil(() => senders.Visible && senders.Items.Count == 2, 10));
                Assert.Equal(new[] { "user@example.com", "sales@example.com" }, senders.Items.Select(i => i.Label));

                // Choosing the alias (index 1) must set three things: SentOnBehalfOfName, the
                // Sender address, and the internet-headers property.
                Ui.Run(() => senders.PerformSelect(1));
                Assert.Equal("sales@example.com", mail.SentOnBehalfOfName);
                Assert.Equal("sales@example.com", (string)((dynamic)mail).Sender.Address);
                Assert.Equal("sales@example.com", mail.PropertyAccessor.GetProperty(OutlookUtil.PS_INTERNET_HEADERS));
                // Choosing the account (index 0) resets SentOnBehalfOfName and removes the headers
                // property, which is why reading that property must then throw.
                Ui.Run(() => senders.PerformSelect(0));
                Assert.Equal("user@example.com", mail.SentOnBehalfOfName);
                Assert.ThrowsAny<Exception>(() => mail.PropertyAccessor.GetProperty(OutlookUtil.PS_INTERNET_HEADERS));
                // Once its window is closed, the ribbon is left alone when the sign-in state changes.
                Ui.Run(() => ((OutlookInspector)ribbon.Context).RaiseClose());
                // The state change and the read of Visible happen in one UI-thread call, so the
                // read sees the ribbon right after the change.
                Assert.True(Ui.Run(() => { s.Model.Logined = true; return senders.Visible; }));
            }
        }

        [Fact]
        public void FixFolderDataSendsTheMailFoldersWithTheirTypesOnceConfirmed()
        {
            using (Session s = Session.Start())
            {
                // Folder sync is only available once signed in, so the test waits for the button
                // before using it.
                Assert.True(Ui.WaitUntil(() => s.Button("buttonSyncFolders").Enabled, 10));
                ((dynamic)s.Host.Application.Session.Folders.Snapshot()[0].Folders).Add("Projects", Type.Missing);
                s.Press("buttonSyncFolders");
                // The confirmation text is checked, and No is answered first to prove that
                // declining sends nothing.
                Assert.Equal(s.Text("Message_Fix_Data_Run"), Ui.Answer(DialogResult.No));
                // After a No there is no event to wait for, so a fixed one-second pause gives a
                // send time to show up before checking that mailFolders is still absent.
                Thread.Sleep(1000);
                Assert.Null(s.Account()["mailFolders"]);

                s.Press("buttonSyncFolders");
                // Pressing again and answering Yes starts the upload this time.
                Ui.Answer(DialogResult.Yes);
                Assert.True(Ui.WaitUntil(() => s.Account()["mailFolders"] != null, 10));
                // ToDictionary throws on a duplicate name, so a folder sent twice would also fail
                // the test.
                var folders = s.Account()["mailFolders"].ToDictionary(f => (string)f["name"], f => (string)f["type"]);
                Assert.Equal("INBOX", folders["Inbox"]);
                Assert.Equal("SENT", folders["Sent Items"]);
                Assert.Equal("UserDefine", folders["Projects"]);
                // Built-in folders map to fixed types (INBOX, SENT), a folder the user added maps
                // to UserDefine, and the calendar is left out of the list.
                Assert.False(folders.ContainsKey("Calendar"));
                // folderpath is written as \\account\name for the folder added above.
                Assert.Equal(@"\\user@example.com\Projects", (string)s.Account()["mailFolders"].First(f => (string)f["name"] == "Projects")["folderpath"]);
                Assert.True(Ui.WaitUntil(() => s.Balloon == s.Text("Message_Fix_Data_Finish"), 10));
            }
        }

        [Fact]
        public void FeedbackSendsTheTextAndTheFileAndThanks()
        {
            using (Session s = Session.Start())
            {
                string file = Path.Combine(Ui.Root, "screen.txt");
                File.WriteAllText(file, "what I saw");
                s.Press("buttonSuggestion");
                SuggestForm form = Ui.Form<SuggestForm>();
                Ui.Click(form, "buttonSend");
                // Sending with empty content only shows a message; the Single below shows it
                // stored no feedback entry.
                Assert.Equal(s.Text("Suggest_Message_Empty"), Ui.Answer(DialogResult.OK));
                Ui.Type(form, "textBoxContent", "The address book is slow.");
                Ui.Type(form, "textBoxFile", file);
                Ui.Click(form, "buttonSend");
                Assert.Equal(s.Text("Suggest_Message_Thanks"), Ui.Answer(DialogResult.OK));
                Assert.True(Ui.WaitUntil(() => !form.Visible, 10));
                // Single requires exactly one feedback entry, so the rejected empty send must not
                // have reached the store.
                JToken sent = s.Store()["feedback"].Single();
                Assert.Equal("user@example.com", (string)sent["account"]);
                Assert.Equal("The address book is slow.", (string)sent["content"]);
                // The stored file is compared by its content, not by its path.
                Assert.Equal("what I saw", File.ReadAllText((string)sent["file"]));
            }
        }

        [Fact]
        public void HelpOpensTheHelpAddress()
        {
            using (Session s = Session.Start(null))
            {
                // The record is deleted first so that its existence afterwards proves this press
                // opened an address.
                File.Delete(Ui.Opened);
                s.Press("buttonHelp");
                Assert.True(Ui.WaitUntil(() => File.Exists(Ui.Opened), 10));
                Assert.Equal("http://mailhelp.example/smartmail/detail.vm?knoId=20298293", File.ReadAllText(Ui.Opened).Trim());
            }
        }

        [Fact]
        public void UpdateCheckSaysLatestOrDownloadsAndRunsTheNewPackageWhenAccepted()
        {
            // The test package appends one line per run to this file, so the number of lines is
            // the number of runs.
            string ran = Path.Combine(Ui.Root, "updated.txt");
            Directory.CreateDirectory(Path.GetDirectoryName(Ui.Package));
            string source = Path.ChangeExtension(Ui.Package, ".cs");
            // The package's source writes its arguments, joined by spaces, plus a newline. A run
            // with the single argument /update therefore adds "/update\n".
            File.WriteAllText(source, "class P { static void Main(string[] a) { System.IO.File.AppendAllText(@\"" + ran + "\", string.Join(\" \", a) + \"\\n\"); } }");
            // The compiler is awaited so that the package exists before the add-in can try to run
            // it.
            Process.Start("mcs", "-out:" + Ui.Package + " " + source).WaitForExit();

            // Seeding latestVersion with the add-in's own version makes the first check report
            // that it is already up to date.
            using (Session s = Session.Start(seed: store => store["latestVersion"] = ThisAddIn.GetAddInVersion()))
            {
                s.Press("buttonSetting");
                SettingContainerForm settings = Ui.Form<SettingContainerForm>();
                SettingForm panel = Ui.Get<SettingForm>(settings, "loginForm");
                Ui.Click(panel, "buttonCheckUpdate");
                Assert.Equal(s.Text("Message_IsAlreadyThelatestVersion"), Ui.Answer(DialogResult.OK));

                // Editing the store during the session changes the version the next check sees,
                // without restarting.
                s.Edit(store => store["latestVersion"] = "1.0.1.0");
                Ui.Click(panel, "buttonCheckUpdate");
                // The first offer starts with the version and its release notes. Answering No
                // declines it, and the file stays untouched.
                Assert.StartsWith("Version 1.0.1.0\n- Contacts sync faster.", Ui.Answer(DialogResult.No));
                Ui.Click(panel, "buttonCheckUpdate");
                // The question is checked with Contains because the offer carries more text around
                // the localized question.
                Assert.Contains(s.Text("Message_QuestionForDownloadTheLatestVersion"), Ui.Answer(DialogResult.Yes));
                Assert.True(Ui.WaitUntil(() => File.Exists(ran), 30), "the package did not run");
                Assert.True(Ui.WaitUntil(() => s.Balloon == s.Text("Message_UpdateComplete"), 10));
                // Exactly one line proves the package ran once and got /update as its only
                // argument.
                Assert.Equal("/update\n", File.ReadAllText(ran));
                // A second update in the session downloads and runs the package once more, not twice.
                Ui.Click(panel, "buttonCheckUpdate");
                Assert.Contains(s.Text("Message_QuestionForDownloadTheLatestVersion"), Ui.Answer(DialogResult.Yes));
                Assert.True(Ui.WaitUntil(() => File.ReadAllText(ran) == "/update\n/update\n", 30), "the package did not run again");
                // The three-second wait is expected to time out. A third line appearing within
                // that window would mean the handler ran the package twice.
                Assert.False(Ui.WaitUntil(() => File.ReadAllText(ran).Length > "/update\n/update\n".Length, 3), "the package ran twice");
                // A download that failed runs nothing.
                Ui.Run(() => Ui.Call(Ui.Get(s.Model, "updater"), "DownloadFileCompletedHandler", null, new AsyncCompletedEventArgs(new WebException("refused"), false, null)));
                Assert.Equal("/update\n/update\n", File.ReadAllText(ran));
                Ui.Click(panel, "buttonCancel");
            }
        }

        [Fact]
        public void AStoreChangeShowsTheFullSyncBalloonAndAChangedPasswordSignsOut()
        {
            using (Session s = Session.Start())
            {
                // Both subscription entries for the account must exist in the store before the
                // edits below. Otherwise the add-in would not be subscribed yet and could not
                // react to them.
                Assert.True(Ui.WaitUntil(() => s.Store()["expiredSubs"]?["user@example.com"] != null && s.Store()["fullSyncSubs"]?["user@example.com"] != null, 15));
                // Any store change will do here; updateNotes is edited only to trigger the
                // full-sync balloon.
                s.Edit(store => store["updateNotes"] = "changed in the cloud");
                Assert.True(Ui.WaitUntil(() => s.Balloon == s.Text("Message_FullSyncHappened"), 10));
                // A full sync keeps the user signed in.
                Assert.True(s.Model.Logined);
                // Changing the password on the service side is expected to expire the session,
                // sign the user out, and disable the Address book.
                s.Edit(store => store["accounts"][0]["password"] = "Changed#456");
                Assert.True(Ui.WaitUntil(() => s.Balloon == s.Text("Message_SessionExpired"), 10));
                Assert.False(s.Model.Logined);
                Assert.False(s.Button("buttonContact").Enabled);
            }
        }

        [Fact]
        public void TraceLinesReachTheServiceLog()
        {
            using (Session s = Session.Start())
            {
                // TurnDue makes the synchronizer run a turn now. reset=4 matches the four contacts
                // the contact-folder test finds after its first turn.
                Ui.TurnDue();
                Assert.True(Ui.WaitUntil(() => s.Log.Contains("contact data from server reset=4 insert=0 update=0 delete=0"), 15));
            }
        }

        /// <summary>Opens the item's window, as Outlook does, with its Minono ribbon loaded.</summary>
        private static Microsoft.Office.Tools.Ribbon.RibbonBase Display(Session s, OutlookItem item)
        {
            var ribbon = Ui.Run(() => s.Host.CreateInspectorRibbon(s.Host.Application.Display(item)));
            // The load handler runs only after the ribbon is created for the displayed window, the
            // same order Outlook uses.
            Ui.Run(() => ribbon.PerformLoad());
            return ribbon;
        }

        /// <summary>Opens the item's window and clicks its ribbon's Address book.</summary>
        private static ContactForm OpenAddressBook(Session s, OutlookItem item)
        {
            var ribbon = Display(s, item);
            // The click is posted rather than run, so that this call returns while the address
            // book is open and Ui.Form can pick that form up.
            Ui.Post(() => Ui.Get<Microsoft.Office.Tools.Ribbon.RibbonButton>(ribbon, "buttonContact").PerformClick());
            return Ui.Form<ContactForm>();
        }

        private static string Rows(object form, string list)
        {
            // The row texts are read on the UI thread and joined with ", ", so comparing the whole
            // string checks both order and count.
            return Ui.Run(() => string.Join(", ", Ui.Get<ListView>(form, list).Items.Cast<ListViewItem>().Select(r => r.Text)));
        }

        private static void Choose(object form, params string[] rows)
        {
            Ui.Run(() =>
            {
                // Each row's selection is set, not only the named rows, so rows left over from an
                // earlier pick are deselected. A name that is not in the list is ignored.
                foreach (ListViewItem r in Ui.Get<ListView>(form, "listViewMember").Items) r.Selected = rows.Contains(r.Text);
            });
            Ui.Click(form, "buttonAdd");
        }

        private static void Open(object form, string row)
        {
            Ui.Run(() =>
            {
                ListView list = Ui.Get<ListView>(form, "listViewMember");
                // First throws if the row is missing. The click point is 5 px into the row and
                // halfway down it, so for Y = 40 and Height = 18 it lands at y = 49, inside that
                // row.
                System.Drawing.Rectangle r = list.Items.Cast<ListViewItem>().First(x => x.Text == row).Bounds;
                // The protected OnMouseDoubleClick is invoked with a two-click left-button event
                // at that point, as a real double-click would raise it.
                Ui.Call(list, "OnMouseDoubleClick", new MouseEventArgs(MouseButtons.Left, 2, r.X + 5, r.Y + r.Height / 2, 0));
            });
        }

        [Fact]
        public void AddressBookBrowsesSearchesAndPutsTheChosenIntoTheMailAndTheAppointment()
        {
            using (Session s = Session.Start())
            {
                Assert.True(Ui.WaitUntil(() => s.Button("buttonContact").Enabled, 10));
                s.Press("buttonContact");
                ContactForm book = Ui.Form<ContactForm>();
                // The root level lists only the three departments, and Add stays disabled while
                // nothing is selected.
                Assert.True(Ui.WaitUntil(() => Rows(book, "listViewMember") == "Management, Engineering, Sales", 10));
                Assert.False(Ui.Get<Button>(book, "buttonAdd").Enabled);
                Open(book, "Engineering");
                // A department shows its sub-departments first, then its members with their
                // nicknames in parentheses.
                Assert.True(Ui.WaitUntil(() => Rows(book, "listViewMember") == "Platform, Mobile, Hannah Berg(Hanna), Tom Okafor(Tommy)", 10));
                Open(book, "Platform");
                Assert.True(Ui.WaitUntil(() => Ui.Get<ListView>(book, "listViewMember").Items.Count == 20 && Ui.Get<Button>(book, "buttonMore").Enabled, 10));
                Ui.Click(book, "buttonMore");
                // Platform has 25 members: the first load shows 20 with More enabled, and More
                // loads the remaining 5 and then disables itself.
                Assert.True(Ui.WaitUntil(() => Ui.Get<ListView>(book, "listViewMember").Items.Count == 25 && !Ui.Get<Button>(book, "buttonMore").Enabled, 10));
                OrganizationControl path = Ui.Get<OrganizationControl>(book, "orgControl");
                Assert.Equal(new[] { s.Text("Contact_Organization_Root"), "Engineering", "Platform" }, path.Departments.Select(d => d.name));
                // Each breadcrumb button in the private _buttons list is labelled "＞ " plus the
                // department name. Clicking one returns to that level.
                Ui.Run(() => Ui.Get<System.Collections.Generic.List<Button>>(path, "_buttons").Single(b => b.Text == "＞ Engineering").PerformClick());
                Assert.True(Ui.WaitUntil(() => Rows(book, "listViewMember").StartsWith("Platform, Mobile"), 10));
                // OK with nothing chosen just closes the book.
                Ui.Click(book, "buttonOK");
                Assert.True(Ui.WaitUntil(() => !book.Visible, 10));

                var mail = (OutlookMailItem)s.Folder("Drafts").Items.Add(Type.Missing);
                ((dynamic)mail.Recipients).Add("Olivia Chen <olivia.chen@example.com>");
                book = OpenAddressBook(s, mail);
                Assert.True(Ui.WaitUntil(() => Rows(book, "listViewMember") == "Management, Engineering, Sales", 10));
                // A recipient already on the mail appears in the selected list under its display
                // name.
                Assert.Equal("Olivia Chen", Rows(book, "listViewSelected"));
                Choose(book, "Sales", "Engineering");
                // Only Sales is added, although Engineering was selected too.
                Assert.True(Ui.WaitUntil(() => Rows(book, "listViewSelected") == "Olivia Chen, Sales", 10));

                WaterMarkTextBox search = Ui.Get<WaterMarkTextBox>(book, "textBoxSearch");
                Ui.Run(() => search.Text = "Brooks");
                // Enter in the search box replaces the member list with the matches instead of
                // opening the pop-up.
                Ui.Run(() => Ui.Call(search, "OnKeyDown", new KeyEventArgs(Keys.Enter)));
                Assert.True(Ui.WaitUntil(() => Rows(book, "listViewMember") == "Liam Brooks", 10));
                Choose(book, "Liam Brooks");
                // Choosing the same person twice adds them only once.
                Choose(book, "Liam Brooks");
                Assert.True(Ui.WaitUntil(() => Rows(book, "listViewSelected") == "Olivia Chen, Sales, Liam Brooks", 10));

                // Typing while the box has focus brings up the _searchForm pop-up instead of
                // filtering the member list.
                Ui.Run(() => { search.Focus(); search.Text = "Kumar"; });
                ContactSearchForm popup = null;
                Assert.True(Ui.WaitUntil(() => (popup = Ui.Get<ContactSearchForm>(book, "_searchForm")) != null && popup.Visible
                    && Rows(popup, "listViewContact") == "Ravi Kumar", 10));
                // The pop-up's selection handler is called directly to take its selected row.
                Ui.Run(() => Ui.Call(popup, "ContactListViewSelected"));
                Assert.True(Ui.WaitUntil(() => Rows(book, "listViewSelected") == "Olivia Chen, Sales, Liam Brooks, Ravi Kumar", 10));
                Ui.Click(book, "buttonOK");
                Assert.True(Ui.WaitUntil(() => !book.Visible, 10));
                // On OK, the existing recipient keeps its "Name <address>" form, Sales becomes its
                // team address, and the new people become plain addresses, all separated by "; ".
                Assert.Equal("Olivia Chen <olivia.chen@example.com>; sales-team@example.com; liam.brooks@example.com; ravi.kumar@example.com", mail.Recipients.Join(1));

                var meeting = (OutlookAppointmentItem)s.Folder("Calendar").Items.Add(Type.Missing);
                book = OpenAddressBook(s, meeting);
                Assert.True(Ui.WaitUntil(() => Rows(book, "listViewMember") == "Management, Engineering, Sales", 10));
                Open(book, "Management");
                Assert.True(Ui.WaitUntil(() => Rows(book, "listViewMember") == "Olivia Chen(Liv), Marcus Webb(Marc)", 10));
                Choose(book, "Marcus Webb(Marc)");
                Assert.True(Ui.WaitUntil(() => Rows(book, "listViewSelected") == "Marcus Webb(Marc)", 10));
                Ui.Click(book, "buttonOK");
                Assert.True(Ui.WaitUntil(() => !book.Visible, 10));
                // The appointment gets only the chosen member's address.
                Assert.Equal("marcus.webb@example.com", meeting.Recipients.Join(1));
            }
        }

        [Fact]
        public void AddressBookPopUpTakesDownReturnAndEscapeThroughTheKeyboardHook()
        {
            using (Session s = Session.Start())
            {
                var mail = (OutlookMailItem)s.Folder("Drafts").Items.Add(Type.Missing);
                ContactForm book = OpenAddressBook(s, mail);
                Assert.True(Ui.WaitUntil(() => Rows(book, "listViewMember") == "Management, Engineering, Sales", 10));
                WaterMarkTextBox search = Ui.Get<WaterMarkTextBox>(book, "textBoxSearch");
                ContactSearchForm popup = null;
                // offers stores the pop-up in popup as a side effect, so later steps use the same
                // instance the wait found.
                Func<string, bool> offers = rows => (popup = Ui.Get<ContactSearchForm>(book, "_searchForm")) != null && popup.Visible && Rows(popup, "listViewContact") == rows;
                Func<string> selected = () => string.Join(", ", Ui.Get<ListView>(popup, "listViewContact").SelectedItems.Cast<ListViewItem>().Select(r => r.Text));

                Ui.Run(() => { search.Focus(); search.Text = "han"; });
                // "han" matches two contacts, and the first one is preselected.
                Assert.True(Ui.WaitUntil(() => offers("Hannah Berg, Grace Hansen") && selected() == "Hannah Berg", 10));
                Ui.Key(search, Keys.Down);
                Assert.True(Ui.WaitUntil(() => selected() == "Grace Hansen", 10));
                // Return takes the pop-up's selected row into the selection and closes the pop-up,
                // leaving the member list at the root.
                Ui.Key(search, Keys.Return);
                Assert.True(Ui.WaitUntil(() => Rows(book, "listViewSelected") == "Grace Hansen" && !popup.Visible, 10));
                Assert.Equal("Management, Engineering, Sales", Rows(book, "listViewMember"));

                Ui.Run(() => search.Text = "gra");
                Assert.True(Ui.WaitUntil(() => offers("Grace Hansen"), 10));
                // Escape with the pop-up open closes only the pop-up, not the book.
                Ui.Key(search, Keys.Escape);
                Assert.True(Ui.WaitUntil(() => !popup.Visible, 10));
                Assert.True(book.Visible);

                // With the pop-up closed, Return runs a full search into the member list instead.
                Ui.Key(search, Keys.Return);
                Assert.True(Ui.WaitUntil(() => Rows(book, "listViewMember") == "Grace Hansen", 10));
                // Escape with no pop-up closes the book without OK, so the mail gets no
                // recipients.
                Ui.Key(search, Keys.Escape);
                Assert.True(Ui.WaitUntil(() => !book.Visible, 10));
                Assert.Equal("", mail.Recipients.Join(1));
            }
        }

        private static string Rid(OutlookItem item)
        {
            // When the property is absent, the empty string is returned, so callers test for "" to
            // see whether an item has received its service id yet.
            dynamic property = ((dynamic)item.UserProperties).Find("rid", null);
            return property == null ? "" : (string)property.Value;
        }

        private static bool WaitsForAddAnswer(OutlookItem item)
        {
            dynamic property = ((dynamic)item.UserProperties).Find("action", null);
            // This holds only while the item's action property marks an upload that is waiting for
            // the service's answer to its add.
            return property != null && (int)property.Value == (int)OutlookNativeItemAction.Action_WaitAddCB;
        }

        private static T Item<T>(OutlookFolder folder, Func<T, bool> which) where T : OutlookItem
        {
            // A null folder gives null, so a wait can poll before the folder has been created.
            return folder == null ? null : folder.Items.Snapshot().OfType<T>().FirstOrDefault(which);
        }

        /// <summary>Waits through the synchronizer's 60 s turns, each allowed to refresh at once.</summary>
        private static bool WaitTurns(Func<bool> condition, double seconds)
        {
            // TurnDue runs before each check, so every poll may trigger a sync turn instead of
            // waiting out the interval.
            return Ui.WaitUntil(() =>
            {
                Ui.TurnDue();
                return condition();
            }, seconds);
        }

        [Fact]
        public void ContactFolderIsFilledFromTheServiceAndChangesGoBothWays()
        {
            // A mail left in the folder is no contact: initialisation clears it out and fills the folder all the same.
            using (Session s = Session.Start(prepare: host =>
            {
                // The prepare step creates the synced folder before start and saves a mail item in
                // it.
                var synced = (OutlookFolder)((dynamic)host.Application.Session.Folders.Snapshot()[0].Folders).Add("MinonoContact[user@example.com]", 10);
                ((OutlookItem)synced.Items.Add(0)).Save();
            }))
            {
                Func<OutlookFolder> folder = () => s.Folder("MinonoContact[user@example.com]");
                Func<string, JToken> stored = name => s.Account()["contacts"].FirstOrDefault(c => (string)c["name"] == name);
                Ui.TurnDue();
                // The count of 4 means the mail is gone and four service contacts have arrived.
                Assert.True(Ui.WaitUntil(() => folder() != null && folder().Items.Count == 4, 20));
                OutlookContactItem jordan = Item<OutlookContactItem>(folder(), c => c.FullName == "Jordan Lee");
                Assert.Equal("jordan.lee@partner.example.net", jordan.Email1Address);
                Assert.Equal("Partner Corp", jordan.CompanyName);
                Assert.Equal("+1 555 0102", jordan.BusinessTelephoneNumber);
                // The rid user property holds the service's itemId for the contact.
                Assert.Equal("contact-101", Rid(jordan));

                OutlookInspector window = Ui.Run(() => s.Host.Application.Display(jordan));
                // The edit, the save and the close happen in one UI-thread call. The store should
                // then list the new title under the extern key "title".
                Ui.Run(() =>
                {
                    jordan.JobTitle = "Sales Director";
                    jordan.Save();
                    window.RaiseClose();
                });
                Assert.True(Ui.WaitUntil(() => stored("Jordan Lee")["externs"].Any(e => (string)e["key"] == "title" && (string)e["value"] == "Sales Director"), 10));
                // Deleting the contact locally removes it from the store.
                Ui.Run(() => Item<OutlookContactItem>(folder(), c => c.FullName == "Maria Gomez").Delete());
                Assert.True(Ui.WaitUntil(() => stored("Maria Gomez") == null, 10));

                // Adding Kim Park to the service's store should bring the contact down into the
                // folder on a later turn.
                s.Edit(store => ((JArray)store["accounts"][0]["contacts"]).Add(JObject.FromObject(new
                {
                    itemId = "contact-900", rid = 900, name = "Kim Park", firstName = "Kim", lastName = "Park", email = "kim.park@example.org", externs = new object[0]
                })));
                Ui.Run(() =>
                {
                    NewContact(folder(), "Dana Cole", "dana.cole@example.org");
                    NewContact(folder(), "Eli Hart", "eli.hart@example.org");
                    NewContact(folder(), "Sam Rivera", "sam.rivera@example.org");
                });
                // Dana is deleted while her upload waits for its answer, Eli while he waits his turn: Sam's upload goes on.
                Assert.True(WaitTurns(() =>
                {
                    OutlookContactItem dana = Item<OutlookContactItem>(folder(), c => c.FullName == "Dana Cole");
                    // The check returns false until Dana's add is waiting for its answer. Both
                    // deletions then happen at that moment, with Eli still queued.
                    if (dana == null || !WaitsForAddAnswer(dana)) return false;
                    dana.Delete();
                    Item<OutlookContactItem>(folder(), c => c.FullName == "Eli Hart").Delete();
                    return true;
                }, 150));
                Func<OutlookContactItem> sam = () => Item<OutlookContactItem>(folder(), c => c.FullName == "Sam Rivera");
                // The wait is up to 150 s, enough for several turns. It needs Sam stored with a
                // rid and Kim downloaded.
                Assert.True(WaitTurns(() => stored("Sam Rivera") != null && Rid(sam()) != "" && Item<OutlookContactItem>(folder(), c => c.FullName == "Kim Park") != null, 150));
                Assert.Equal((string)stored("Sam Rivera")["itemId"], Rid(sam()));
                // Maria, Dana and Eli are gone, and Kim and Sam are added. Names are sorted so the
                // order of arrival does not matter.
                Assert.Equal(new[] { "Jordan Lee", "Kim Park", "Peter Novak", "Priya Nair", "Sam Rivera" },
                    folder().Items.Snapshot().OfType<OutlookContactItem>().Select(c => c.FullName).OrderBy(n => n));
            }
        }

        [Fact]
        public void CalendarIsUploadedAsIcsAndDownloadedAndDeletionsGoBothWays()
        {
            // A meeting request in the shared calendar: it goes through the default calendar into the shared folder.
            using (Session s = Session.Start(seed: store => ((JArray)store["accounts"][0]["calendars"]).Add(JObject.FromObject(new
            {
                itemId = "seed-review-0001@example.com", rid = 203, folderId = "team-calendar",
                ics = "BEGIN:VCALENDAR\r\nVERSION:2.0\r\nMETHOD:REQUEST\r\nBEGIN:VEVENT\r\nUID:seed-review-0001@example.com\r\nDTSTART:20271012T130000Z\r\n"
                    + "DTEND:20271012T140000Z\r\nSUMMARY:Design review\r\nORGANIZER;CN=\"Olivia Chen\":mailto:olivia.chen@example.com\r\n"
                    + "ATTENDEE;CN=\"User\";ROLE=REQ-PARTICIPANT:mailto:user@example.com\r\nEND:VEVENT\r\nEND:VCALENDAR\r\n"
            }))))
            {
                OutlookFolder calendar = s.Folder("Calendar");
                // The "\r\n" after the subject matches only that exact SUMMARY line. For example,
                // "Standup" will not also match "Standup notes".
                Func<string, JToken> stored = subject => s.Account()["calendars"].FirstOrDefault(c => ((string)c["ics"]).Contains("SUMMARY:" + subject + "\r\n"));
                Func<string, OutlookAppointmentItem> local = subject => Ui.Run(() => Item<OutlookAppointmentItem>(calendar, a => a.Subject == subject));
                Ui.TurnDue();
                // The contact folder appearing shows that the first sync turn has run.
                Assert.True(Ui.WaitUntil(() => s.Folder("MinonoContact[user@example.com]") != null, 20));
                foreach (string subject in new[] { "Budget review", "Standup" })
                {
                    Ui.Run(() =>
                    {
                        var a = (OutlookAppointmentItem)calendar.Items.Add(Type.Missing);
                        a.Subject = subject;
                        // Each appointment is three days ahead at 10:00 and lasts an hour.
                        a.Start = DateTime.Today.AddDays(3).AddHours(10);
                        a.End = a.Start.AddHours(1);
                        a.Save();
                    });
                }
                // A non-empty rid on both appointments shows both uploads were answered.
                Assert.True(Ui.WaitUntil(() => Rid(local("Budget review")) != "" && Rid(local("Standup")) != "", 10));
                // The service's itemId for an uploaded appointment is its GlobalAppointmentID.
                Assert.Equal(local("Budget review").GlobalAppointmentID, (string)stored("Budget review")["itemId"]);
                Ui.Run(() => local("Standup").Delete());
                Assert.True(Ui.WaitUntil(() => stored("Standup") == null, 10));
                // Removing Budget review on the service side should delete it locally on a later
                // turn.
                s.Edit(store => ((JArray)store["accounts"][0]["calendars"]).Where(c => ((string)c["ics"]).Contains("SUMMARY:Budget review")).ToList().ForEach(c => c.Remove()));

                // The shared calendar gets a folder named from the account and the seeded
                // folderId.
                Func<OutlookFolder> team = () => s.Folder("Minono_Team[user@example.com_team-calendar]");
                // The wait covers three things: an appointment downloaded into the default
                // calendar, the server-side deletion applied locally, and the shared folder
                // created.
                Assert.True(WaitTurns(() => local("Quarterly planning") != null && local("Budget review") == null && team() != null, 90));
                Assert.Equal("seed-planning-0001@example.com", Rid(local("Quarterly planning")));
                // A downloaded appointment keeps the location from its calendar data.
                Assert.Equal("Room 4.01", local("Quarterly planning").Location);
                Func<OutlookAppointmentItem> review = () => Item<OutlookAppointmentItem>(team(), a => a.Subject == "Design review");
                // The seeded meeting request and the team's own appointment both have to end up in
                // the shared folder.
                Assert.True(WaitTurns(() => Item<OutlookAppointmentItem>(team(), a => a.Subject == "Team offsite") != null && review() != null, 150));
                Assert.Equal("seed-review-0001@example.com", Ui.Run(() => Rid(review())));
                // Standup, deleted locally and from the store, must not come back down.
                Assert.Null(local("Standup"));
            }
        }
    }
}
