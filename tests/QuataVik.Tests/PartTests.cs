/*
 * These tests exercise parts of the add-in: contact fields copied to and read back from a
 * mail-client contact item, the server's check of a date-keyed BlowFish password, mail folder
 * listing and typing, splitting and importing server ICS files, recipient rules for member items,
 * and the department breadcrumb control. Tests that need the running add-in share a SignedIn
 * fixture, which starts one Session per test class and disposes it after the class's last test.
 * They also sit in the "add-in" collection, so xUnit never runs them in parallel with each other.
 * Work that touches the host goes through Ui.Run, and members the tests cannot bind to directly
 * are reached through reflection or dynamic.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using OutlookHost;
using Xunit;
using static QuataVik.BLKeyValueFlag;

namespace QuataVik.Tests
{
    /// <summary>A signed-in add-in for the parts that reach Globals.ThisAddIn.</summary>
    public sealed class SignedIn : IDisposable
    {
        /// <summary>
        /// IClassFixture creates this once per test class, so every test in a class shares the same
        /// started session.
        /// </summary>
        internal readonly Session Session = Session.Start();

        public void Dispose() { Session.Dispose(); }
    }

    public class ContactMappingTests
    {
        /// <summary>
        /// The rid defaults to 0, so entries built without one can be compared against copies that
        /// carry a rid such as 101.
        /// </summary>
        private static BLKeyValue E(BLKeyValueFlag flag, string key, string value, ulong rid = 0)
        {
            return new BLKeyValue(flag, key, value, rid);
        }

        /// <summary>
        /// The base fields are fixed, so two Persons differ only in their externs; with no
        /// arguments the externs list is empty, not null.
        /// </summary>
        private static Contact Person(params BLKeyValue[] externs)
        {
            return new Contact { name = "Jordan Lee", firstName = "Jordan", lastName = "Lee", email = "jordan.lee@partner.example.net", mobile = "+1 555 0101", externs = externs.ToList() };
        }

        [Fact]
        public void AContactComesBackWholeFromAContactItem()
        {
            // In the order UpdateFromOutlook reads the item back.
            Contact sent = Person(E(BLKeyValueFlagEmail, "workEmail", "j.lee@work.example"), E(BLKeyValueFlagEmail, "backupEmail", "jl@backup.example"),
                E(BLKeyValueFlagPhone, "mobile", "+1 555 0201"), E(BLKeyValueFlagPhone, "mobile", "+1 555 0202"), E(BLKeyValueFlagPhone, "mobile", "+1 555 0203"),
                E(BLKeyValueFlagPhone, "homePhone", "+1 555 0301"), E(BLKeyValueFlagPhone, "workPhone", "+1 555 0302"), E(BLKeyValueFlagPhone, "bussinessFax", "+1 555 0303"),
                E(BLKeyValueFlagAddress, "homeAddress", "1 Elm St"), E(BLKeyValueFlagAddress, "bussinessAddress", "2 Oak Ave"),
                E(BLKeyValueFlagDate, "birthday", "1990-03-05"), E(BLKeyValueFlagDate, "anniversary", "2015-06-20"),
                E(BLKeyValueFlagWork, "companyName", "Partner Corp"), E(BLKeyValueFlagWork, "department", "Sales"), E(BLKeyValueFlagWork, "title", "Account Manager"),
                E(BLKeyValueFlagIM, "imQQ", "jordan.im"), E(BLKeyValueFlagHome, "homepage", "https://jordan.example"));
            var app = new OutlookApplication("user@example.com", 1033);
            // Takes the "Contacts" folder of the first top-level store; Single throws if there is
            // no such folder or more than one.
            var item = (OutlookContactItem)app.Session.Folders.Snapshot()[0].Folders.Snapshot().Single(f => f.Name == "Contacts").Items.Add(Type.Missing);

            ((dynamic)sent).CopyToOutlook(item);
            // Of the three "mobile" externs, the second lands in Home2TelephoneNumber, so repeated
            // keys go to separate item fields by their position.
            Assert.Equal("+1 555 0202", item.Home2TelephoneNumber);
            // The "1990-03-05" text of the birthday extern becomes a DateTime on the item.
            Assert.Equal(new DateTime(1990, 3, 5), item.Birthday);
            Contact back = new Contact();
            ((dynamic)back).UpdateFromOutlook(item);
            // The read-back equals the sent contact only because the externs above are listed in
            // the order the item is read back, and Compare is order-sensitive.
            Assert.True(back.Compare(sent));
            Assert.True(((dynamic)sent).SameToOutlook(item));
            item.JobTitle = "Sales Director";
            // A change made only on the item side must be seen as a difference.
            Assert.False(((dynamic)sent).SameToOutlook(item));
        }

        [Fact]
        public void ExternsCompareInTheirOrderAndWithoutTheirRid()
        {
            Contact contact = Person(E(BLKeyValueFlagWork, "companyName", "Partner Corp"), E(BLKeyValueFlagWork, "title", "Account Manager"));
            // The same entries carrying rid 101 still compare equal, so the rid is ignored.
            Assert.True(contact.Compare(Person(E(BLKeyValueFlagWork, "companyName", "Partner Corp", 101), E(BLKeyValueFlagWork, "title", "Account Manager", 101))));
            // Swapping the order of the two entries makes them unequal.
            Assert.False(contact.Compare(Person(E(BLKeyValueFlagWork, "title", "Account Manager"), E(BLKeyValueFlagWork, "companyName", "Partner Corp"))));
            // One entry fewer makes them unequal.
            Assert.False(contact.Compare(Person(E(BLKeyValueFlagWork, "companyName", "Partner Corp"))));
            // The same key and value under a different flag make them unequal.
            Assert.False(contact.Compare(Person(E(BLKeyValueFlagWork, "companyName", "Partner Corp"), E(BLKeyValueFlagPhone, "title", "Account Manager"))));
            Contact without = Person();
            without.externs = null;
            // Null externs never equal a non-empty list.
            Assert.False(contact.Compare(without));
        }
    }

    public class PasswordCipherTests
    {
        /// <summary>
        /// Loads the server executable from the add-in assembly's directory once, when the class is
        /// first used, and takes its static non-public Service.PasswordMatches.
        /// </summary>
        private static readonly MethodInfo Matches = Assembly.LoadFrom(Path.Combine(Path.GetDirectoryName(typeof(ThisAddIn).Assembly.Location), "MinonoSDKServer.exe"))
            .GetType("Service").GetMethod("PasswordMatches", BindingFlags.Static | BindingFlags.NonPublic);

        /// <summary>As ValtalioSDKAdapter.Login: padded with newlines to 8 characters, keyed with the local date.</summary>
        private static string Encipher(string password)
        {
            // The key is the local date as yyyyMMdd, for example "20270305" on 5 March 2027.
            DateTime now = DateTime.Now;
            // Length counts UTF-16 units: "Secret" (6) gets 2 newlines, "Pässwörd€" (9) gets 7 to
            // reach 16, and "密码🔑2024" is already 8 because the emoji is a surrogate pair.
            while (password.Length % 8 != 0)
            {
                password += "\n";
            }
            return new Encryption.BlowFish(string.Format("{0:0000}{1:00}{2:00}", now.Year, now.Month, now.Day)).Encipher(password);
        }

        [Fact]
        public void TheServiceReadsPasswordsOfEveryPaddingAndBeyondAscii()
        {
            // The ASCII passwords run from 8 characters down to 1, so every padding amount from 0
            // to 7 is tried.
            foreach (string password in new[] { "Secret#1", "Secret#", "Secret", "Secre", "Secr", "Sec", "Se", "S", "Pässwörd€", "密码🔑2024" })
            {
                string cipher = Encipher(password);
                // The arguments go in as cipher first, then the plain password; the password is
                // the failure message, so a failing case names itself.
                Assert.True((bool)Matches.Invoke(null, new object[] { cipher, password }), password);
                // A password that is one character longer must be rejected.
                Assert.False((bool)Matches.Invoke(null, new object[] { cipher, password + "1" }), password);
            }
        }
    }

    [Collection("add-in")]
    public class MailFolderTypeTests : IClassFixture<SignedIn>
    {
        private readonly Session _s;

        public MailFolderTypeTests(SignedIn signedIn) { _s = signedIn.Session; }

        [Fact]
        public void MailFoldersAreWalkedWithoutHiddenOnesOrOtherKindsAndTypedByTheirDefaultFolder()
        {
            Ui.Run(() =>
            {
                // Under the first store this builds Projects with a child 2024, Archive with a
                // property set through PropertyAccessor and a child Old, and People created with
                // kind argument 10.
                dynamic folders = _s.Host.Application.Session.Folders.Snapshot()[0].Folders;
                ((dynamic)((OutlookFolder)folders.Add("Projects", Type.Missing)).Folders).Add("2024", Type.Missing);
                OutlookFolder archive = folders.Add("Archive", Type.Missing);
                ((dynamic)archive).PropertyAccessor.SetProperty("http://schemas.microsoft.com/mapi/proptag/0x10F4000B", true);
                ((dynamic)archive.Folders).Add("Old", Type.Missing);
                folders.Add("People", 10);
            });
            // Each folder is turned into "path TYPE", using the public static
            // AllCurrentMailFolders and GetFolderType reached by reflection.
            string[] found = Ui.Run(() => ((IEnumerable)typeof(OutlookUtil).GetMethod("AllCurrentMailFolders").Invoke(null, null)).Cast<OutlookFolder>()
                .Select(f => f.FolderPath + " " + typeof(OutlookUtil).GetMethod("GetFolderType").Invoke(null, new object[] { f })).ToArray());
            // The default folders come first, in this order, and Outbox is typed SENT like Sent
            // Items. Projects and 2024 are UserDefine. Archive, its child Old and People are
            // absent.
            Assert.Equal(new[]
            {
                @"\\user@example.com\Deleted Items DELETED", @"\\user@example.com\Inbox INBOX", @"\\user@example.com\Outbox SENT",
                @"\\user@example.com\Sent Items SENT", @"\\user@example.com\Drafts DRAFTS", @"\\user@example.com\Junk E-mail JUNK",
                @"\\user@example.com\Projects UserDefine", @"\\user@example.com\Projects\2024 UserDefine"
            }, found);
            // Signed in as an account the mail client does not hold: there are no mail folders to list.
            int none = Ui.Run(() =>
            {
                string user = _s.Model.UserName;
                // The real user name is restored in finally, so later tests in this fixture see
                // the signed-in account again.
                _s.Model.UserName = "nobody@example.com";
                try { return ((IEnumerable)typeof(OutlookUtil).GetMethod("AllCurrentMailFolders").Invoke(null, null)).Cast<object>().Count(); }
                finally { _s.Model.UserName = user; }
            });
            Assert.Equal(0, none);
        }
    }

    [Collection("add-in")]
    public class CalendarImportTests : IClassFixture<SignedIn>
    {
        private readonly Session _s;

        public CalendarImportTests(SignedIn signedIn) { _s = signedIn.Session; }

        private static string Ics(IEnumerable<string> lines)
        {
            // A fresh GUID name under Ui.Root keeps the files of separate tests and calls apart.
            string path = Path.Combine(Ui.Root, Guid.NewGuid().ToString("N") + ".ics");
            File.WriteAllLines(path, lines);
            return path;
        }

        [Fact]
        public void EachExceptionOfAServerIcsGetsAFileOfItsOwnWithTheTimeZone()
        {
            string[] header = { "BEGIN:VCALENDAR", "VERSION:2.0", "METHOD:PUBLISH" }, zone = { "BEGIN:VTIMEZONE", "TZID:Europe/Berlin", "END:VTIMEZONE" }, end = { "END:VCALENDAR" };
            string[] master = { "BEGIN:VEVENT", "UID:weekly@example.com", "RRULE:FREQ=WEEKLY;COUNT=4", "END:VEVENT" };
            string[] moved = { "BEGIN:VEVENT", "UID:weekly@example.com", "RECURRENCE-ID;TZID=Europe/Berlin:20270111T090000", "END:VEVENT" };
            string[] movedAgain = { "BEGIN:VEVENT", "UID:weekly@example.com", "RECURRENCE-ID;TZID=Europe/Berlin:20270118T090000", "END:VEVENT" };
            var paths = new List<string>();
            // A master event with two RECURRENCE-ID exceptions yields three paths; only the first
            // two, which are the exceptions in file order, are checked below.
            SyncUtil.FormatICSFromServer(Ics(header.Concat(zone).Concat(master).Concat(moved).Concat(movedAgain).Concat(end)), paths);
            Assert.Equal(3, paths.Count);
            // Each exception file repeats the header, adds X-MS-OLK-FORCEINSPECTOROPEN:TRUE after
            // it, keeps the VTIMEZONE block and holds only its own VEVENT.
            string[] head = header.Concat(new[] { "X-MS-OLK-FORCEINSPECTOROPEN:TRUE" }).Concat(zone).ToArray();
            Assert.Equal(head.Concat(moved).Concat(end), File.ReadAllLines(paths[0]));
            Assert.Equal(head.Concat(movedAgain).Concat(end), File.ReadAllLines(paths[1]));
        }

        [Fact]
        public void AServerIcsIsImportedWhereTheMailClientHasNoCalendarOptionsYet()
        {
            const string options = @"Software\Microsoft\Office\16.0\Outlook\Options\Calendar";
            string ics = Ics(new[] { "BEGIN:VCALENDAR", "VERSION:2.0", "METHOD:PUBLISH", "BEGIN:VEVENT", "UID:import-0001@example.com",
                "DTSTART:20271101T090000Z", "DTEND:20271101T100000Z", "SUMMARY:Import check", "END:VEVENT", "END:VCALENDAR" });
            OutlookFolder calendar = _s.Folder("Calendar");
            object item;
            try
            {
                item = Ui.Run(() =>
                {
                    // Removes the calendar options key if it exists (false means a missing key
                    // does not throw), so LoadICS runs with no options present.
                    Registry.CurrentUser.DeleteSubKeyTree(options, false);
                    return typeof(OutlookUtil).GetMethod("LoadICS").Invoke(null, new object[] { ics, calendar, true });
                });
            }
            finally
            {
                // Recreates the key empty whether or not the import threw; the removed values are
                // not restored, and Close releases the handle.
                Registry.CurrentUser.CreateSubKey(options).Close();
            }
            Assert.Equal("Import check", ((OutlookAppointmentItem)item).Subject);
            // LoadICS returns the new appointment, and that appointment is stored in the target
            // calendar.
            Assert.Contains(item, calendar.Items.Snapshot().Cast<object>());
        }
    }

    [Collection("add-in")]
    public class ContactMemberItemTests : IClassFixture<SignedIn>
    {
        // The items look up display names and texts through the running add-in.
        public ContactMemberItemTests(SignedIn signedIn) { }

        [Fact]
        public void ItemsAreTheSameByShownNameAndAddressWhateverTheirKind()
        {
            // A Member's shown name is "name(nickName)", which is why it equals the item built
            // from that exact string.
            var member = new ContactMemberItem(new Member { name = "Liam Brooks", nickName = "Li", email = "liam.brooks@example.com" });
            Assert.True(member.Compare(new ContactMemberItem("Liam Brooks(Li)", "liam.brooks@example.com")));
            // Dropping the nickname part changes the shown name, so the items differ.
            Assert.False(member.Compare(new ContactMemberItem("Liam Brooks", "liam.brooks@example.com")));
            Assert.False(member.Compare(new ContactMemberItem("Liam Brooks(Li)", "liam@example.com")));
            Assert.False(member.Compare(null));
        }

        [Fact]
        public void ContactsNeedAnAddressAndDepartmentsAWholeMailGroup()
        {
            var contact = new ContactMemberItem("Emma Stone", "emma.stone@example.com");
            var nameOnly = new ContactMemberItem("Emma Stone", "");
            var sales = new ContactMemberItem(new Department { id = "sales", name = "Sales", emailGroup = "sales-team@example.com", emailGroupDisplayName = "Sales Team" });
            var unnamedGroup = new ContactMemberItem(new Department { id = "sales", name = "Sales", emailGroup = "sales-team@example.com" });
            var noGroup = new ContactMemberItem(new Department { id = "eng", name = "Engineering" });
            // A contact with an address can go to recipients only as a contact.
            Assert.True(contact.CanBeAddContactToRecipient() && !contact.CanBeAddMailGroupToRecipient());
            // Without an address it can go as neither.
            Assert.False(nameOnly.CanBeAddContactToRecipient() || nameOnly.CanBeAddMailGroupToRecipient());
            // A department counts as a mail group only when it has both a group address and a
            // group display name.
            Assert.True(sales.CanBeAddMailGroupToRecipient() && !sales.CanBeAddContactToRecipient());
            // With the display name missing it can be added neither way.
            Assert.False(unnamedGroup.CanBeAddMailGroupToRecipient() || unnamedGroup.CanBeAddContactToRecipient());
            Assert.False(noGroup.CanBeAddMailGroupToRecipient() || noGroup.CanBeAddContactToRecipient());
        }
    }

    [Collection("add-in")]
    public class OrganizationControlTests
    {
        [Fact]
        public void TheBreadcrumbHasAButtonADepartmentAndAClickSetsTheDepartmentFirst()
        {
            Ui.Run(() =>
            {
                using (var form = new Form())
                {
                    var path = new OrganizationControl();
                    form.Controls.Add(path);
                    form.Show();
                    var departments = new List<Department> { new Department { id = "", name = "Top" }, new Department { id = "eng", name = "Engineering" }, new Department { id = "eng-platform", name = "Platform" } };
                    path.Departments = departments.Take(2).ToList();
                    // Buttons are read from the control's first child, which holds the breadcrumb.
                    List<Button> old = path.Controls[0].Controls.Cast<Button>().ToList();
                    path.Departments = departments;
                    // Setting Departments again disposes the previous buttons rather than leaving
                    // them behind.
                    Assert.True(old.All(b => b.IsDisposed));
                    List<Button> buttons = path.Controls[0].Controls.Cast<Button>().ToList();
                    // Each button's text is the department name after a full-width "＞" and a
                    // space.
                    Assert.Equal(new[] { "＞ Top", "＞ Engineering", "＞ Platform" }, buttons.Select(b => b.Text));
                    string clicked = null;
                    // The Tag of each button holds its Department.
                    path.DepartmentClick = (sender, e) => clicked = path.DepartmentID + " " + ((Department)((Button)sender).Tag).name;
                    buttons[1].PerformClick();
                    // The handler already sees "eng", so DepartmentID is set before
                    // DepartmentClick is raised.
                    Assert.Equal("eng Engineering", clicked);
                    path.Departments = null;
                    // A null list clears every button.
                    Assert.Empty(path.Controls[0].Controls);
                }
            });
        }
    }
}
