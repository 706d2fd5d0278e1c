// Part of the Outlook stand-in host (stubs/OutlookHost): it replaces Outlook itself for the add-in on
// this machine; it is not a re-creation of Outlook. This file: the start sequence VSTO would run
// (usable in-process by tests on an STA thread, without windows) and Program.Main.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Tools;
using Microsoft.Office.Tools.Outlook;
using Microsoft.Office.Tools.Ribbon;
using Microsoft.Win32;

namespace OutlookHost
{
    public class HostSession
    {
        private IAddInEntryPoint _entry;
        private bool _shutDown;
        private readonly KeyboardHooks _keyboardHooks = new KeyboardHooks();

        public string Account { get; private set; }
        public OutlookApplication Application { get; private set; }
        /// <summary>The main window's explorer (opened before the add-in starts).</summary>
        public OutlookExplorer Explorer { get; private set; }
        public OutlookFactory Factory { get; private set; }
        /// <summary>The QuataVik.ThisAddIn instance.</summary>
        public object AddIn { get; private set; }
        /// <summary>What CreateRibbonObjects returned.</summary>
        public IList<RibbonBase> Ribbons { get; private set; }
        /// <summary>The ribbon of type Microsoft.Outlook.Explorer (Context = Explorer); its Load is the window's to raise.</summary>
        public RibbonBase ExplorerRibbon { get; private set; }

        /// <summary>Builds the object model (account null: the seed's first account), then, as VSTO does:
        /// new ThisAddIn(factory, services), Initialize, FinishInitialization (Startup), CreateRibbonObjects.
        /// Call on the UI (STA) thread.</summary>
        public static HostSession Start(string account, int lcid)
        {
            Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Office\16.0\Outlook\Options\Calendar").Close();
            var s = new HostSession { Account = string.IsNullOrEmpty(account) ? DefaultAccount() : account };
            System.Windows.Forms.Application.AddMessageFilter(s._keyboardHooks);
            s.Application = new OutlookApplication(s.Account, lcid);
            s.Explorer = s.Application.OpenExplorer();
            s.Factory = new OutlookFactory();
            var addIn = new QuataVik.ThisAddIn(s.Factory, new Services(s.Application));
            s.AddIn = addIn;
            s._entry = addIn;
            s._entry.Initialize();
            s._entry.FinishInitialization();
            s.Ribbons = (s._entry.CreateRibbonObjects() ?? new IRibbonExtension[0]).OfType<RibbonBase>().ToList();
            s.ExplorerRibbon = s.Ribbons.FirstOrDefault(r => HasType(r, "Microsoft.Outlook.Explorer"));
            if (s.ExplorerRibbon != null) s.ExplorerRibbon.Context = s.Explorer;
            return s;
        }

        private static bool HasType(RibbonBase r, string id) { return (r.RibbonType ?? "").Split(',').Any(t => t.Trim() == id); }

        /// <summary>A new instance (VSTO makes one per window) of the ribbon for this inspector's item:
        /// Microsoft.Outlook.Mail.Compose for mail, Microsoft.Outlook.Appointment for appointments; null
        /// for other items. Context = the inspector; disposed when the inspector closes. Load is not raised.</summary>
        public RibbonBase CreateInspectorRibbon(OutlookInspector inspector)
        {
            string id = inspector.Item is OutlookMailItem ? "Microsoft.Outlook.Mail.Compose"
                : inspector.Item is OutlookAppointmentItem ? "Microsoft.Outlook.Appointment" : null;
            RibbonBase template = id == null ? null : Ribbons.FirstOrDefault(r => HasType(r, id));
            if (template == null) return null;
            var ribbon = (RibbonBase)Activator.CreateInstance(template.GetType());
            ribbon.Context = inspector;
            inspector.Ribbon = ribbon;
            ((InspectorEvents_10_Event)inspector).Close += () => { inspector.Ribbon = null; ribbon.Dispose(); };
            return ribbon;
        }

        /// <summary>Closes the inspectors and the explorer, then OnShutdown (the add-in's Shutdown). Once only.</summary>
        public void Shutdown()
        {
            if (_shutDown) return;
            _shutDown = true;
            foreach (OutlookInspector i in Application.Inspectors) Safe.Run("closing an inspector", () => i.Close(OlInspectorClose.olDiscard));
            Explorer.RaiseClose();
            Safe.Run("OnShutdown", _entry.OnShutdown);
            foreach (RibbonBase r in Factory.GetRibbonFactory().Ribbons) r.Dispose();
            System.Windows.Forms.Application.RemoveMessageFilter(_keyboardHooks);
        }

        /// <summary>Windows' part for the UI thread's keyboard hooks (WH_KEYBOARD, kept by libuser32.so):
        /// each key press and release goes to them before the control gets it, and a non-zero answer
        /// drops the key.</summary>
        private class KeyboardHooks : IMessageFilter
        {
            private const int WM_KEYDOWN = 0x100, WM_KEYUP = 0x101;

            [System.Runtime.InteropServices.DllImport("libuser32.so")]
            private static extern IntPtr CallKeyboardHooks(IntPtr virtualKey, IntPtr keyData);

            public bool PreFilterMessage(ref Message m)
            {
                if (m.Msg != WM_KEYDOWN && m.Msg != WM_KEYUP) return false;
                // Bit 31 (transition) is set on a release only, and bit 30 (previous state) on it too.
                long keyData = m.LParam.ToInt64() & 0x7FFFFFFF;
                if (m.Msg == WM_KEYUP) keyData |= 0xC0000000L;
                return CallKeyboardHooks(m.WParam, new IntPtr(keyData)) != IntPtr.Zero;
            }
        }

        /// <summary>The first account of seed.json beside the exe, else user@example.com.</summary>
        public static string DefaultAccount()
        {
            try
            {
                string seed = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "seed.json");
                if (File.Exists(seed))
                {
                    XmlNode first = ReadJson(File.ReadAllBytes(seed)).SelectSingleNode("/root/accounts/item[1]");
                    if (first != null && first.Attributes["type"].Value == "string") return first.InnerText;
                    foreach (string key in new[] { "account", "email", "address", "mail", "userName", "name", "id" })
                    {
                        XmlNode n = first == null ? null : first.SelectSingleNode(key);
                        if (n != null && n.InnerText.Contains("@")) return n.InnerText;
                    }
                }
            }
            catch (System.Exception ex) { Console.Error.WriteLine("[OutlookHost] seed.json: " + ex.Message); }
            return "user@example.com";
        }

        /// <summary>JSON as XML (root/key/item...), through the framework's own JSON reader.</summary>
        private static XmlDocument ReadJson(byte[] json)
        {
            Assembly a = Assembly.Load("System.Runtime.Serialization, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089");
            Type quotas = a.GetType("System.Xml.XmlDictionaryReaderQuotas");
            MethodInfo create = a.GetType("System.Runtime.Serialization.Json.JsonReaderWriterFactory")
                .GetMethod("CreateJsonReader", new[] { typeof(byte[]), quotas });
            var doc = new XmlDocument();
            using (var reader = (XmlReader)create.Invoke(null, new[] { json, quotas.GetProperty("Max").GetValue(null, null) })) doc.Load(reader);
            return doc;
        }

        /// <summary>What GetHostItem asks: the Application.</summary>
        private class Services : IServiceProvider
        {
            private readonly OutlookApplication _app;
            public Services(OutlookApplication app) { _app = app; }
            public object GetService(Type t) { return t == typeof(Microsoft.Office.Interop.Outlook.Application) || t == typeof(_Application) ? _app : null; }
        }
    }

    public static class Program
    {
        /// <summary>OutlookHost.exe [--account X] [--lcid N]</summary>
        [STAThread]
        public static int Main(string[] args)
        {
            string account = null;
            int lcid = 1033;
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "--account") account = args[++i];
                else if (args[i] == "--lcid") lcid = int.Parse(args[++i]);
            }
            System.Windows.Forms.Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
            System.Windows.Forms.Application.ThreadException += (s, e) => Console.Error.WriteLine("[OutlookHost] unhandled: " + e.Exception);
            AppDomain.CurrentDomain.UnhandledException += (s, e) => Console.Error.WriteLine("[OutlookHost] unhandled: " + e.ExceptionObject);
            System.Windows.Forms.Application.EnableVisualStyles();
            HostSession session = HostSession.Start(account, lcid);
            using (var main = new MainWindow(session)) System.Windows.Forms.Application.Run(main);
            session.Shutdown();
            Environment.Exit(0); // threads the add-in left behind must not keep the process alive
            return 0;
        }
    }
}
