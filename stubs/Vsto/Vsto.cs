// Stand-in for the VSTO runtime (Microsoft.Office.Tools.*: the ribbon designer types, the add-in base
// class and its factory), so that the add-in's own code runs without Office. It is not a re-creation
// of VSTO: it keeps the names src/ and ThisAddIn.Designer.cs use and adds a few public hooks for the
// host (marked "Host:"), which constructs the factories, raises Load, clicks buttons and selects items.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Reflection;
using Microsoft.Office.Tools.Ribbon;

namespace Microsoft.Office.Tools.Ribbon
{
    public delegate void RibbonUIEventHandler(object sender, RibbonUIEventArgs e);
    public delegate void RibbonControlEventHandler(object sender, RibbonControlEventArgs e);

    public class RibbonUIEventArgs : EventArgs { }

    public class RibbonControlEventArgs : EventArgs
    {
        public RibbonControlEventArgs(RibbonControl control) { Control = control; }
        public RibbonControl Control { get; private set; }
    }

    /// <summary>What CreateRibbonObjects returns: one ribbon.</summary>
    public interface IRibbonExtension : IDisposable
    {
        string Name { get; }
        string RibbonType { get; }
        object Context { get; }
    }

    /// <summary>A list that reports every change to its owner (who raises PropertyChanged "Items"/"Groups").</summary>
    public class RibbonCollection<T> : Collection<T>
    {
        private readonly Action _changed;
        public RibbonCollection(Action changed) { _changed = changed; }
        protected override void InsertItem(int index, T item) { base.InsertItem(index, item); Changed(); }
        protected override void SetItem(int index, T item) { base.SetItem(index, item); Changed(); }
        protected override void RemoveItem(int index) { base.RemoveItem(index); Changed(); }
        protected override void ClearItems() { base.ClearItems(); Changed(); }
        private void Changed() { if (_changed != null) _changed(); }
    }

    /// <summary>Base of tabs, groups, controls and drop-down items. Host: PropertyChanged names the
    /// property that changed (Label, Enabled, Visible, ScreenTip, Image, Items, SelectedItem, ...).</summary>
    public abstract class RibbonComponent : INotifyPropertyChanged
    {
        private string _label;
        public string Name { get; set; }
        public object Tag { get; set; }
        public string Label { get { return _label; } set { Set(ref _label, value, "Label"); } }
        public event PropertyChangedEventHandler PropertyChanged;

        protected void Set<T>(ref T field, T value, string property)
        {
            if (Equals(field, value)) return;
            field = value;
            OnPropertyChanged(property);
        }

        protected void OnPropertyChanged(string property)
        {
            var handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(property));
        }
    }

    public abstract class RibbonControl : RibbonComponent
    {
        private bool _enabled = true, _visible = true;
        private string _screenTip;
        public bool Enabled { get { return _enabled; } set { Set(ref _enabled, value, "Enabled"); } }
        public bool Visible { get { return _visible; } set { Set(ref _visible, value, "Visible"); } }
        public string ScreenTip { get { return _screenTip; } set { Set(ref _screenTip, value, "ScreenTip"); } }
    }

    public class RibbonTab : RibbonComponent
    {
        public RibbonTab() { Groups = new RibbonCollection<RibbonGroup>(() => OnPropertyChanged("Groups")); }
        public IList<RibbonGroup> Groups { get; private set; }
        public void SuspendLayout() { }
        public void ResumeLayout(bool performLayout) { }
        public void PerformLayout() { }
    }

    public class RibbonGroup : RibbonComponent
    {
        public RibbonGroup() { Items = new RibbonCollection<RibbonControl>(() => OnPropertyChanged("Items")); }
        public IList<RibbonControl> Items { get; private set; }
        public void SuspendLayout() { }
        public void ResumeLayout(bool performLayout) { }
        public void PerformLayout() { }
    }

    public class RibbonSeparator : RibbonControl { }

    public class RibbonLabel : RibbonControl { }

    public class RibbonButton : RibbonControl
    {
        private System.Drawing.Image _image;
        private bool _showImage;
        /// <summary>A Microsoft.Office.Core.RibbonControlSize value (that enum lives in the add-in's
        /// embedded interop types, so it is held as Enum here); null means regular size.</summary>
        public Enum ControlSize { get; set; }
        public System.Drawing.Image Image { get { return _image; } set { Set(ref _image, value, "Image"); } }
        public bool ShowImage { get { return _showImage; } set { Set(ref _showImage, value, "ShowImage"); } }
        public event RibbonControlEventHandler Click;
        /// <summary>Host: the user clicked the button.</summary>
        public void PerformClick() { var h = Click; if (h != null) h(this, new RibbonControlEventArgs(this)); }
    }

    public class RibbonDropDownItem : RibbonComponent { }

    public class RibbonDropDown : RibbonControl
    {
        private int _selectedIndex;
        private bool _showLabel = true;
        public RibbonDropDown() { Items = new RibbonCollection<RibbonDropDownItem>(() => OnPropertyChanged("Items")); }
        public IList<RibbonDropDownItem> Items { get; private set; }
        public bool ShowLabel { get { return _showLabel; } set { Set(ref _showLabel, value, "ShowLabel"); } }
        public string SizeString { get; set; }
        /// <summary>As in Office, the first item counts as selected until another is chosen.</summary>
        public int SelectedItemIndex
        {
            get { return _selectedIndex >= 0 && _selectedIndex < Items.Count ? _selectedIndex : (Items.Count > 0 ? 0 : -1); }
            set { Set(ref _selectedIndex, value, "SelectedItem"); }
        }
        public RibbonDropDownItem SelectedItem
        {
            get { int i = SelectedItemIndex; return i >= 0 ? Items[i] : null; }
            set { SelectedItemIndex = Items.IndexOf(value); }
        }
        /// <summary>Raised only by a user's choice (PerformSelect), not by setting SelectedItem.</summary>
        public event RibbonControlEventHandler SelectionChanged;
        /// <summary>Host: the user chose the item at index.</summary>
        public void PerformSelect(int index)
        {
            SelectedItemIndex = index;
            var h = SelectionChanged;
            if (h != null) h(this, new RibbonControlEventArgs(this));
        }
    }

    /// <summary>Host: construct one (new RibbonFactory()) and hand it out through Factory.GetRibbonFactory().
    /// Every RibbonBase built with it is listed in Ribbons until disposed.</summary>
    public class RibbonFactory
    {
        private readonly List<RibbonBase> _ribbons = new List<RibbonBase>();
        public IList<RibbonBase> Ribbons { get { lock (_ribbons) return _ribbons.ToArray(); } }
        internal void Register(RibbonBase r) { lock (_ribbons) _ribbons.Add(r); }
        internal void Unregister(RibbonBase r) { lock (_ribbons) _ribbons.Remove(r); }

        public virtual RibbonTab CreateRibbonTab() { return new RibbonTab(); }
        public virtual RibbonGroup CreateRibbonGroup() { return new RibbonGroup(); }
        public virtual RibbonSeparator CreateRibbonSeparator() { return new RibbonSeparator(); }
        public virtual RibbonButton CreateRibbonButton() { return new RibbonButton(); }
        public virtual RibbonLabel CreateRibbonLabel() { return new RibbonLabel(); }
        public virtual RibbonDropDown CreateRibbonDropDown() { return new RibbonDropDown(); }
        public virtual RibbonDropDownItem CreateRibbonDropDownItem() { return new RibbonDropDownItem(); }
    }

    public class RibbonBase : Component, IRibbonExtension
    {
        protected RibbonBase(RibbonFactory factory)
        {
            Factory = factory;
            Tabs = new RibbonCollection<RibbonTab>(null);
            if (factory != null) factory.Register(this);
        }

        public RibbonFactory Factory { get; private set; }
        public string Name { get; set; }
        /// <summary>Comma-separated ribbon ids, e.g. "Microsoft.Outlook.Explorer".</summary>
        public string RibbonType { get; set; }
        public IList<RibbonTab> Tabs { get; private set; }
        /// <summary>The window (Explorer or Inspector) this ribbon instance belongs to. Host: set it.</summary>
        public object Context { get; set; }
        public event RibbonUIEventHandler Load;

        /// <summary>Host: the ribbon's window first shows.</summary>
        public void PerformLoad() { var h = Load; if (h != null) h(this, new RibbonUIEventArgs()); }

        protected override void Dispose(bool disposing)
        {
            if (disposing && Factory != null) Factory.Unregister(this);
            base.Dispose(disposing);
        }
    }

    /// <summary>Base of the generated ThisRibbonCollection: finds the factory's ribbons, all of them or
    /// those of one window (Context).</summary>
    public abstract class RibbonCollectionBase : IEnumerable<IRibbonExtension>
    {
        private readonly RibbonFactory _factory;
        private object _context;

        protected RibbonCollectionBase(RibbonFactory factory) { _factory = factory; }

        protected T GetRibbon<T>() where T : class
        {
            foreach (var r in this) { var t = r as T; if (t != null) return t; }
            return null;
        }

        protected T GetRibbonContextCollection<T>(object context) where T : RibbonCollectionBase
        {
            var c = (T)Activator.CreateInstance(typeof(T), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                null, new object[] { _factory }, null);
            c._context = context;
            return c;
        }

        public IEnumerator<IRibbonExtension> GetEnumerator()
        {
            foreach (var r in _factory.Ribbons)
                if (_context == null || ReferenceEquals(r.Context, _context)) yield return r;
        }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}

namespace Microsoft.Office.Tools
{
    /// <summary>Host: how the host drives an add-in (AddInBase implements it explicitly, so that
    /// ThisAddIn.Designer.cs can override the protected methods as VSTO's generated code does).</summary>
    public interface IAddInEntryPoint
    {
        void Initialize();
        void FinishInitialization();
        IRibbonExtension[] CreateRibbonObjects();
        void OnShutdown();
    }

    public class AddInBase : Component, IAddInEntryPoint
    {
        private readonly IServiceProvider _serviceProvider;

        protected AddInBase(IServiceProvider serviceProvider) { _serviceProvider = serviceProvider; }

        public event EventHandler Startup;
        public event EventHandler Shutdown;

        /// <summary>The host object (e.g. the Outlook Application), asked of the service provider by type.</summary>
        protected T GetHostItem<T>(Type type, string primaryCookie)
        {
            return _serviceProvider == null ? default(T) : (T)_serviceProvider.GetService(type);
        }

        protected virtual void Initialize() { }
        protected virtual void FinishInitialization() { OnStartup(); }
        protected virtual void OnStartup() { var h = Startup; if (h != null) h(this, EventArgs.Empty); }
        protected virtual void OnShutdown() { var h = Shutdown; if (h != null) h(this, EventArgs.Empty); }
        protected virtual IRibbonExtension[] CreateRibbonObjects() { return new IRibbonExtension[0]; }

        void IAddInEntryPoint.Initialize() { Initialize(); }
        void IAddInEntryPoint.FinishInitialization() { FinishInitialization(); }
        IRibbonExtension[] IAddInEntryPoint.CreateRibbonObjects() { return CreateRibbonObjects(); }
        void IAddInEntryPoint.OnShutdown() { OnShutdown(); }
    }
}

namespace Microsoft.Office.Tools.Outlook
{
    /// <summary>What Globals.Factory is: the source of the RibbonFactory.</summary>
    public interface Factory
    {
        RibbonFactory GetRibbonFactory();
    }

    /// <summary>Host: a plain Factory around one RibbonFactory.</summary>
    public class OutlookFactory : Factory
    {
        private readonly RibbonFactory _ribbonFactory;
        public OutlookFactory() : this(new RibbonFactory()) { }
        public OutlookFactory(RibbonFactory ribbonFactory) { _ribbonFactory = ribbonFactory; }
        public RibbonFactory GetRibbonFactory() { return _ribbonFactory; }
    }

    /// <summary>Base of ThisAddIn (ThisAddIn.Designer.cs).</summary>
    public class OutlookAddInBase : AddInBase
    {
        protected OutlookAddInBase(Factory factory, IServiceProvider serviceProvider)
            : base(serviceProvider) { }

        protected OutlookAddInBase(Factory factory, IServiceProvider serviceProvider, string primaryCookie, string identifier)
            : this(factory, serviceProvider) { }
    }
}
