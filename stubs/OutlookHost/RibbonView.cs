// Part of the Outlook stand-in host (stubs/OutlookHost): it replaces Outlook itself for the add-in on
// this machine; it is not a re-creation of Outlook. This file: an add-in ribbon drawn as WinForms
// controls (a tab per RibbonTab, a box per group; buttons, labels, drop-downs), kept in step with the
// ribbon's property changes, which may arrive on any thread.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Office.Tools.Ribbon;

namespace OutlookHost
{
    public class RibbonView : TabControl
    {
        private readonly RibbonBase _ribbon;
        private readonly ToolTip _tip = new ToolTip();
        private readonly List<Action> _unhook = new List<Action>();
        private bool _quiet;

        public RibbonView(RibbonBase ribbon)
        {
            _ribbon = ribbon;
            Dock = DockStyle.Top;
            Height = 140;
            Build();
        }

        public RibbonBase Ribbon { get { return _ribbon; } }

        private void Build()
        {
            Unhook();
            foreach (TabPage old in TabPages.Cast<TabPage>().ToList()) old.Dispose();
            TabPages.Clear();
            if (_ribbon == null) return;
            foreach (RibbonTab tab in _ribbon.Tabs.ToList())
            {
                var page = new TabPage(tab.Label ?? "") { Name = tab.Name };
                Watch(tab, p => { if (p == "Label") page.Text = tab.Label ?? ""; else if (p == "Groups") Build(); });
                var flow = new FlowLayoutPanel { Dock = DockStyle.Fill, WrapContents = false, AutoScroll = true };
                foreach (RibbonGroup g in tab.Groups.ToList())
                {
                    var box = new GroupBox { Text = g.Label ?? "", AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, Name = g.Name };
                    var inner = new FlowLayoutPanel { AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, WrapContents = false, Location = new System.Drawing.Point(3, 16) };
                    Watch(g, p => { if (p == "Label") box.Text = g.Label ?? ""; else if (p == "Items") Build(); });
                    foreach (RibbonControl c in g.Items.ToList()) inner.Controls.Add(Make(c));
                    box.Controls.Add(inner);
                    flow.Controls.Add(box);
                }
                page.Controls.Add(flow);
                TabPages.Add(page);
            }
        }

        private Control Make(RibbonControl c)
        {
            Control w;
            var button = c as RibbonButton;
            var drop = c as RibbonDropDown;
            if (button != null)
            {
                // A large button only gets a 64-pixel minimum height and shows its label as text,
                // with no image, whereas the Office ribbon draws a large button's image above its
                // label.
                bool large = button.ControlSize != null && Convert.ToInt32(button.ControlSize) == (int)Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
                var b = new Button { AutoSize = true, MinimumSize = new System.Drawing.Size(64, large ? 64 : 26) };
                b.Click += (s, e) => Safe.Run("ribbon button " + c.Name, button.PerformClick);
                w = b;
            }
            else if (drop != null)
            {
                // The width is estimated at 7 pixels per character of SizeString, at least 120 (a
                // null or empty SizeString gives 120), where the Office ribbon measures that
                // string in its own font.
                var cb = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = Math.Max(120, 7 * (drop.SizeString ?? "").Length) };
                cb.SelectionChangeCommitted += (s, e) => { if (!_quiet) Safe.Run("ribbon drop-down " + c.Name, () => drop.PerformSelect(cb.SelectedIndex)); };
                w = cb;
            }
            else if (c is RibbonSeparator) w = new Label { Width = 2, Height = 64, BorderStyle = BorderStyle.Fixed3D };
            else w = new Label { AutoSize = true, Padding = new Padding(0, 6, 0, 0) };
            w.Name = c.Name;
            w.Tag = c;
            Apply(c, w, null);
            Watch(c, p => Apply(c, w, p));
            return w;
        }

        private void Apply(RibbonControl c, Control w, string property)
        {
            var drop = c as RibbonDropDown;
            if (drop != null)
            {
                var cb = (ComboBox)w;
                _quiet = true;
                try
                {
                    if (property == null || property == "Items")
                    {
                        cb.Items.Clear();
                        foreach (RibbonDropDownItem i in drop.Items.ToList()) cb.Items.Add(i.Label ?? "");
                    }
                    if (cb.SelectedIndex != drop.SelectedItemIndex && drop.SelectedItemIndex < cb.Items.Count) cb.SelectedIndex = drop.SelectedItemIndex;
                }
                finally { _quiet = false; }
            }
            else if (!(c is RibbonSeparator)) w.Text = c.Label ?? "";
            w.Enabled = c.Enabled;
            w.Visible = c.Visible;
            _tip.SetToolTip(w, c.ScreenTip ?? "");
        }

        private void Watch(RibbonComponent component, Action<string> changed)
        {
            PropertyChangedEventHandler h = (s, e) => OnUi(() => { if (!IsDisposed) changed(e.PropertyName); });
            component.PropertyChanged += h;
            _unhook.Add(() => component.PropertyChanged -= h);
        }

        private void OnUi(Action a)
        {
            if (IsDisposed) return;
            if (!InvokeRequired) { Safe.Run("ribbon refresh", a); return; }
            try { BeginInvoke((MethodInvoker)(() => Safe.Run("ribbon refresh", a))); }
            catch (InvalidOperationException) { } // the window is gone
        }

        private void Unhook() { foreach (Action a in _unhook) a(); _unhook.Clear(); }

        protected override void Dispose(bool disposing)
        {
            if (disposing) { Unhook(); _tip.Dispose(); }
            base.Dispose(disposing);
        }
    }
}
