using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using OutlookHost;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace QuataVik.Tests
{
    /// <summary>
    /// The one UI thread of the test run (Outlook's main thread: STA with a message loop), the temp
    /// folders, the URL opener the add-in finds in PATH (it appends each address to Opened), the
    /// update address, and helpers to drive the add-in's forms and message boxes.
    /// </summary>
    internal static class Ui
    {
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "qvtests_" + Guid.NewGuid().ToString("N").Substring(0, 8));
        public static readonly string Opened = Path.Combine(Root, "opened.txt");
        public static readonly string Package = Path.Combine(Root, "package", "QuataVik.exe");
        public static readonly string Bin = Path.GetDirectoryName(typeof(ThisAddIn).Assembly.Location);
        private static readonly Control Invoker;

        static Ui()
        {
            string opener = Path.Combine(Root, "bin", "xdg-open");
            Directory.CreateDirectory(Path.GetDirectoryName(opener));
            File.WriteAllText(opener, "#!/bin/sh\necho \"$1\" >> '" + Opened + "'\n");
            Process.Start("chmod", "+x " + opener).WaitForExit();
            Environment.SetEnvironmentVariable("PATH", Path.GetDirectoryName(opener) + ":" + Environment.GetEnvironmentVariable("PATH"));
            // The updater reads its address once per process.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\QuataVik"))
            {
                key.SetValue("UpdateUrl", new Uri(Package).AbsoluteUri);
            }
            var ready = new ManualResetEvent(false);
            Control invoker = null;
            var thread = new Thread(() =>
            {
                Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
                Application.ThreadException += (s, e) => Console.Error.WriteLine("[ui] " + e.Exception);
                invoker = new Control();
                invoker.CreateControl();
                ready.Set();
                Application.Run();
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
            ready.WaitOne();
            Invoker = invoker;
        }

        /// <summary>Takes back the setting and the temp folders of the run.</summary>
        public static void Cleanup()
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\QuataVik", true))
            {
                if (key != null) key.DeleteValue("UpdateUrl", false);
            }
            try { Directory.Delete(Root, true); }
            catch (Exception) { }
        }

        public static T Run<T>(Func<T> f) { return (T)Invoker.Invoke(f); }

        public static void Run(Action a) { Invoker.Invoke(a); }

        /// <summary>Runs without waiting: for clicks that open a modal window.</summary>
        public static void Post(Action a) { Invoker.BeginInvoke(a); }

        /// <summary>Polls the condition on the UI thread; false when it did not come true in time.</summary>
        public static bool WaitUntil(Func<bool> condition, double seconds)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            for (;;)
            {
                if (Run(condition)) return true;
                if (DateTime.Now > end) return false;
                Thread.Sleep(100);
            }
        }

        public static T Form<T>() where T : Form
        {
            T form = null;
            Assert.True(WaitUntil(() => (form = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible)) != null, 20), typeof(T).Name + " did not open");
            return form;
        }

        /// <summary>Waits for a message box, answers it and returns its text.</summary>
        public static string Answer(DialogResult answer)
        {
            Form box = null;
            Assert.True(WaitUntil(() => (box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm" && f.Visible)) != null, 20), "no message box; open: " + Run(() => string.Join(", ", Application.OpenForms.Cast<Form>().Select(f => f.GetType().Name + (f.Visible ? "+" : "-")))));
            string text = (string)Get(box, "msgbox_text");
            string click = answer == DialogResult.OK ? "OkClick" : answer + "Click";
            Run(() => box.GetType().GetMethod(click, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(box, new object[] { box, EventArgs.Empty }));
            WaitUntil(() => !box.Visible, 10);
            return text;
        }

        public static object Get(object o, string field)
        {
            for (Type t = o.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static);
                if (f != null) return f.GetValue(o);
            }
            throw new MissingFieldException(o.GetType().Name, field);
        }

        public static T Get<T>(object o, string field) { return (T)Get(o, field); }

        public static object Call(object o, string method, params object[] args)
        {
            return o.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(o, args);
        }

        /// <summary>Clicks a button field of a form once it takes clicks (a form opening modally enables
        /// its panels a moment after it shows); does not wait for the click, it may open a modal window.</summary>
        public static void Click(object form, string button)
        {
            Assert.True(WaitUntil(() => Get<Button>(form, button).CanSelect, 10), button + " takes no clicks");
            Post(() => Get<Button>(form, button).PerformClick());
        }

        public static void Type(object form, string textBox, string text) { Run(() => Get<Control>(form, textBox).Text = text); }

        /// <summary>Presses and releases a key on the control as the keyboard would: both messages go through
        /// the UI thread's message loop (Mono's own queue).</summary>
        public static void Key(Control target, Keys key)
        {
            Type xplat = typeof(Control).Assembly.GetType("System.Windows.Forms.XplatUI");
            Type msg = typeof(Control).Assembly.GetType("System.Windows.Forms.Msg");
            MethodInfo post = xplat.GetMethods(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).Single(m => m.Name == "PostMessage" && m.GetParameters().Length == 4);
            IntPtr hwnd = Run(() => target.Handle);
            post.Invoke(null, new object[] { hwnd, Enum.ToObject(msg, 0x100), new IntPtr((int)key), new IntPtr(1) });
            post.Invoke(null, new object[] { hwnd, Enum.ToObject(msg, 0x101), new IntPtr((int)key), new IntPtr(unchecked((int)0xC0000001)) });
        }

        /// <summary>Lets the next synchronizer turn refresh at once instead of topping up to 60 s.</summary>
        public static void TurnDue()
        {
            typeof(SyncBaseUnit).GetField("RECEIVEDTIME", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, DateTime.Now.AddMinutes(-5));
        }
    }

    /// <summary>The tests that run the add-in; the run's setting and folders go after the last.</summary>
    [CollectionDefinition("add-in")]
    public class AddInCollection : ICollectionFixture<AddInRun> { }

    public sealed class AddInRun : IDisposable
    {
        public void Dispose() { Ui.Cleanup(); }
    }

    /// <summary>
    /// The add-in as the Outlook stand-in starts it, with the service it starts itself, on a store
    /// of its own (seed.json, lastAccount as given) and a data folder of its own.
    /// </summary>
    internal sealed class Session : IDisposable
    {
        public readonly string Data, Home;
        private DateTime _signedIn = DateTime.MinValue;
        public HostSession Host { get; private set; }
        public int ServicePid { get; private set; }

        private Session(string home)
        {
            string dir = Path.Combine(Ui.Root, Guid.NewGuid().ToString("N").Substring(0, 8));
            Data = Path.Combine(dir, "service");
            Home = home ?? Path.Combine(dir, "home");
            Directory.CreateDirectory(Data);
        }

        public ThisAddIn AddIn { get { return (ThisAddIn)Host.AddIn; } }
        public DataModel Model { get { return AddIn.GlobalData; } }
        public string StorePath { get { return Path.Combine(Data, "store.json"); } }
        public string Log { get { return File.Exists(Path.Combine(Data, "log.txt")) ? File.ReadAllText(Path.Combine(Data, "log.txt")) : ""; } }

        /// <summary>lastAccount: who the service remembers as signed in (null: nobody). prepare runs
        /// on the UI thread right after the host started, before the service's first answer.</summary>
        public static Session Start(string lastAccount = "user@example.com", string account = null, Action<JObject> seed = null,
            string home = null, Action<HostSession> prepare = null)
        {
            var s = new Session(home);
            JObject store = JObject.Parse(File.ReadAllText(Path.Combine(Ui.Bin, "seed.json")));
            store["lastAccount"] = lastAccount;
            if (seed != null) seed(store);
            File.WriteAllText(s.StorePath, store.ToString());
            Environment.SetEnvironmentVariable("MINONO_DATA_DIR", s.Data);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", s.Home);
            s.Host = Ui.Run(() =>
            {
                HostSession host = HostSession.Start(account ?? lastAccount ?? "user@example.com", 1033);
                if (prepare != null) prepare(host);
                // The answer to InitSDK is handled after this returns.
                ((ThisAddIn)host.AddIn).GlobalData.LoginStatusChanged += (sender, e) =>
                {
                    if (((DataModel)sender).Logined) s._signedIn = DateTime.Now;
                };
                return host;
            });
            Assert.True(Ui.WaitUntil(() => Ui.Get(s.Model, "_checker") != null, 30), "the service did not answer InitSDK");
            s.ServicePid = ServicePids().FirstOrDefault();
            Ui.Run(() => s.Host.ExplorerRibbon.PerformLoad());
            return s;
        }

        public static int[] ServicePids()
        {
            return Directory.GetDirectories("/proc").Select(d => Path.GetFileName(d)).Where(n => n.All(char.IsDigit)).Where(n =>
            {
                try { return File.ReadAllText("/proc/" + n + "/cmdline").Contains("MinonoSDKServer.exe"); }
                catch (Exception) { return false; }
            }).Select(int.Parse).ToArray();
        }

        public JObject Store()
        {
            for (int i = 0; ; i++)
            {
                try { return JObject.Parse(File.ReadAllText(StorePath)); }
                catch (Exception) when (i < 50) { Thread.Sleep(100); }
            }
        }

        /// <summary>A change "from the cloud": the store file replaced whole.</summary>
        public void Edit(Action<JObject> change)
        {
            JObject store = Store();
            change(store);
            string next = StorePath + ".next";
            File.WriteAllText(next, store.ToString());
            File.Replace(next, StorePath, null);
        }

        public JToken Account(string email = "user@example.com")
        {
            return Store()["accounts"].First(a => (string)a["email"] == email);
        }

        public Microsoft.Office.Tools.Ribbon.RibbonButton Button(string name)
        {
            return Ui.Get<Microsoft.Office.Tools.Ribbon.RibbonButton>(Host.ExplorerRibbon, name);
        }

        /// <summary>Clicks a button of the main window's Minono tab; does not wait.</summary>
        public void Press(string name) { Ui.Post(() => Button(name).PerformClick()); }

        public string Text(string key) { return AddIn.GetResourceString(key); }

        public string Balloon
        {
            get
            {
                NotifyIcon icon = Ui.Get<NotifyIcon>(Model, "_notifyIcon");
                return icon == null ? null : icon.BalloonTipText;
            }
        }

        public OutlookFolder Folder(string name)
        {
            return Host.Application.Session.Folders.Snapshot()[0].Folders.Snapshot().FirstOrDefault(f => f.Name == name);
        }

        public void Dispose()
        {
            // Shutdown joins the synchronizer, which starts with an Invoke onto the UI thread 2 s
            // after signing in: closing before that would wait for ever.
            TimeSpan left = _signedIn.AddSeconds(3) - DateTime.Now;
            if (left > TimeSpan.Zero) Thread.Sleep(left);
            if (Host != null) Ui.Run(() => Host.Shutdown());
            Ui.WaitUntil(() => !ServicePids().Contains(ServicePid), 10);
        }
    }
}
