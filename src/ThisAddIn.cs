/*
 * Starts and stops the add-in inside Outlook and provides services the forms call: string lookup
 * in the UI language, registry settings and the data folder paths for each version. Startup takes
 * a per-user lock and checks the quit marker left by the previous run. It then creates the
 * DataModel and the SDK adapter and installs the adapter, whose answer is posted to the UI thread
 * before GlobalData is initialized. Last, it wraps each explorer and watches new inspectors.
 * Shutdown undoes these steps, but only when startup got past the lock.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Office.Core;
using Microsoft.Win32;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace QuataVik
{
    public partial class ThisAddIn
    {
        private static readonly ResourceManager _strings =
            new ResourceManager("QuataVik.Properties.Strings", typeof(ThisAddIn).Assembly);
        /// <summary>
        /// Starts as the thread's UI culture. Startup replaces it with Outlook's UI language, which
        /// GetResourceString uses for lookups.
        /// </summary>
        private CultureInfo _culture = CultureInfo.CurrentUICulture;
        private SingleLock _singleLock = new SingleLock();
        private PluginQuitCheck _quitCheck = new PluginQuitCheck();
        /// <summary>
        /// Holds each wrapper until it reports Closed, so the wrapper and its event hooks stay
        /// referenced.
        /// </summary>
        private Dictionary<Guid, WrapperClass> _wrappers = new Dictionary<Guid, WrapperClass>();
        /// <summary>
        /// The collections whose events are hooked are kept in fields so they stay referenced while
        /// the add-in runs.
        /// </summary>
        private Outlook.Explorers _explorers;
        private Outlook.Inspectors _inspectors;

        public ValtalioSDKAdapter SDKAdapter { get; private set; }

        public DataModel GlobalData { get; private set; }

        public bool EnvTest
        {
            // True only when the stored value is exactly "1". A missing value counts as "0".
            get { return GetSetting("EnvTest", "0") == "1"; }
        }

        private void ThisAddIn_Startup(object sender, System.EventArgs e)
        {
            // Outlook reports its UI language as a language id, which picks the culture used for
            // resource lookups.
            _culture = new CultureInfo(Application.LanguageSettings[MsoAppLanguageID.msoLanguageIDUI]);
            // A second instance for the same Windows user returns here and leaves GlobalData and
            // SDKAdapter null.
            if (!_singleLock.Lock("QuataVik_" + Environment.UserName))
            {
                Trace.WriteLine("QuataVik is already running for this user");
                return;
            }

            // The marker is still there when the last run did not shut down cleanly.
            string dataDirectory = GetApplicationTempDataDirectory().TrimEnd('\\');
            // The check must read the old marker before SetupFile creates this run's marker. Its
            // result asks the SDK to clear its cache.
            bool clearCache = PluginQuitCheck.CheckTheFile(dataDirectory);
            _quitCheck.SetupFile(dataDirectory);

            GlobalData = new DataModel();
            SDKAdapter = new ValtalioSDKAdapter();
            // Created here on the UI thread, so Post runs the Install answer on that thread,
            // whichever thread the callback arrives on.
            SynchronizationContext uiContext = new WindowsFormsSynchronizationContext();
            SDKAdapter.Install(clearCache, _culture.Name, EnvTest, delegate (InitAnswer answer)
            {
                uiContext.Post(state =>
                {
                    // The plugin's folders are cleared only when the SDK reports that it cleared
                    // its cache, and before Initialize runs.
                    if (answer.clearCacheExec)
                    {
                        GlobalData.ClearFoldersInPlugin();
                    }
                    GlobalData.Initialize(answer.loginBeforeEmail);
                }, null);
            });

            _explorers = Application.Explorers;
            // Explorers already open at startup get their wrappers here. Explorers opened later
            // arrive through NewExplorer.
            foreach (Outlook.Explorer explorer in _explorers)
            {
                AddWrapper(new ExplorerWrapper(explorer));
            }
            _explorers.NewExplorer += explorer => AddWrapper(new ExplorerWrapper(explorer));
            _inspectors = Application.Inspectors;
            _inspectors.NewInspector += Inspectors_NewInspector;
        }

        private void ThisAddIn_Shutdown(object sender, System.EventArgs e)
        {
            // GlobalData is null when startup stopped at the lock, so a second instance releases
            // nothing it does not own.
            if (GlobalData == null)
            {
                return;
            }
            // Teardown runs in roughly the reverse order of startup, and the per-user lock is
            // released last.
            GlobalData.Uninitialize();
            SDKAdapter.Uninstall();
            _quitCheck.UninstallFile();
            _singleLock.Unlock();
        }

        private void AddWrapper(WrapperClass wrapper)
        {
            // Indexing rather than Add means a duplicate Id replaces the old entry instead of
            // throwing.
            _wrappers[wrapper.Id] = wrapper;
            wrapper.Closed += id => _wrappers.Remove(id);
        }

        private void Inspectors_NewInspector(Outlook.Inspector inspector)
        {
            // CurrentItem is a VARIANT, so the as-casts choose the branch. An item that is neither
            // a contact nor an appointment gets no handlers.
            object item = inspector.CurrentItem;
            Outlook.ContactItem contact = item as Outlook.ContactItem;
            Outlook.AppointmentItem appointment = item as Outlook.AppointmentItem;
            // _Inspector also has a Close method, so the Close event is reached through the events
            // interface.
            Outlook.InspectorEvents_10_Event inspectorEvents = inspector;
            if (contact != null)
            {
                ContactItemWrapper wrapper = new ContactItemWrapper(contact);
                // Snapshot of the contact as it was last seen. AfterWrite compares each save
                // against it.
                Contact lastWritten = new Contact();
                lastWritten.UpdateFromOutlook(contact);
                wrapper.AfterWrite = written =>
                {
                    // The add-in's own saves only change its sync properties; they are not sent
                    // back, or every answer would start the next update.
                    if (!lastWritten.SameToOutlook(written))
                    {
                        lastWritten.UpdateFromOutlook(written);
                        GlobalData.MarkContactToUpdate(written);
                    }
                };
                inspectorEvents.Close += wrapper.CloseContactItemWrapper;
            }
            else if (appointment != null)
            {
                // The handlers are kept in locals so the same delegate instances can be removed
                // when the inspector closes.
                Outlook.ItemEvents_10_WriteEventHandler write = (ref bool cancel) => GlobalData.MarkCalendarToUpdate(appointment);
                Outlook.ItemEvents_10_AfterWriteEventHandler afterWrite = () => GlobalData.MarkCalendarIsUpdated(appointment);
                appointment.Write += write;
                appointment.AfterWrite += afterWrite;
                // Unhooking on close keeps the appointment's handlers from outliving its window.
                inspectorEvents.Close += () =>
                {
                    appointment.Write -= write;
                    appointment.AfterWrite -= afterWrite;
                };
            }
        }

        /// <summary>
        /// The text of a resource key in the mail client's UI language, or the key itself.
        /// </summary>
        public string GetResourceString(string key)
        {
            try
            {
                // GetString gives null for a key that exists in no culture, and the key itself is
                // shown then. For example, an untranslated "Suggest_Message_Thanks" appears as
                // that text.
                return _strings.GetString(key, _culture) ?? key;
            }
            catch (MissingManifestResourceException)
            {
                // A missing resource file also falls back to the key instead of throwing.
                return key;
            }
        }

        /// <summary>
        /// A value under HKCU\Software\QuataVik, or defaultValue when it is not set.
        /// </summary>
        public static string GetSetting(string name, string defaultValue)
        {
            // OpenSubKey gives null when the key does not exist, and that leads to defaultValue.
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\QuataVik"))
            {
                object value = key == null ? null : key.GetValue(name);
                // A DWORD 1 becomes "1" under invariant formatting, so EnvTest works whether the
                // value is stored as a string or as a number.
                return value == null ? defaultValue : Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }

        public static string GetClickOnceDirectory()
        {
            // The folder that holds the loaded add-in assembly.
            return Path.GetDirectoryName(typeof(ThisAddIn).Assembly.Location);
        }

        private static string GetApplicationDataRoot()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "QuataVik");
        }

        public static string GetApplicationTempDataDirectory()
        {
            return Path.Combine(GetApplicationDataRoot(), GetAddInVersion()) + "\\";
        }

        public static string GetAddInVersion()
        {
            // The four-part assembly version. The same text names the data folder, so the two must
            // stay in step.
            return typeof(ThisAddIn).Assembly.GetName().Version.ToString();
        }

        public static string GetAppicationVersion()
        {
            // Outlook's own version text, not the add-in's.
            return Globals.ThisAddIn.Application.Version;
        }

        /// <summary>
        /// Removes the data folders that other add-in versions left beside this version's.
        /// </summary>
        public static void ClearOtherVersionDirectory()
        {
            string root = GetApplicationDataRoot();
            if (!Directory.Exists(root))
            {
                return;
            }
            foreach (string directory in Directory.GetDirectories(root))
            {
                if (Path.GetFileName(directory) != GetAddInVersion())
                {
                    try
                    {
                        Directory.Delete(directory, true);
                    }
                    catch (Exception ex)
                    {
                        // A folder that fails to delete is traced and skipped, so the remaining
                        // folders are still tried.
                        Trace.WriteLine(ex, "ClearOtherVersionDirectory Failed");
                    }
                }
            }
        }
    }
}
