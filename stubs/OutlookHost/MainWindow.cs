// Part of the Outlook stand-in host (stubs/OutlookHost): it replaces Outlook itself for the add-in on
// this machine; it is not a re-creation of Outlook. This file: the main (explorer) window: the add-in's
// Explorer ribbon, the folder tree, the selected folder's items, and new/open/delete.
using System;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;

namespace OutlookHost
{
    public class MainWindow : Form
    {
        private readonly HostSession _s;
        private readonly RibbonView _ribbon;
        private readonly TreeView _tree = new TreeView { Dock = DockStyle.Fill, HideSelection = false };
        private readonly ListView _list = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, MultiSelect = false, HideSelection = false };
        private bool _refreshPending, _switching, _loaded;
        private string _shape;

        public MainWindow(HostSession session)
        {
            _s = session;
            Text = "Outlook — " + session.Account;
            Width = 1000; Height = 680;
            StartPosition = FormStartPosition.CenterScreen;
            _list.Columns.Add("Subject / Name", 460);
            _list.Columns.Add("Type", 140);
            _list.Columns.Add("Modified", 160);
            var split = new SplitContainer { Dock = DockStyle.Fill, FixedPanel = FixedPanel.Panel1 };
            split.Panel1.Controls.Add(_tree);
            split.Panel2.Controls.Add(_list);
            var tools = new ToolStrip { Dock = DockStyle.Top, GripStyle = ToolStripGripStyle.Hidden };
            tools.Items.Add("New mail", null, (s, e) => New(OlItemType.olMailItem));
            tools.Items.Add("New appointment", null, (s, e) => New(OlItemType.olAppointmentItem));
            tools.Items.Add("New contact", null, (s, e) => New(OlItemType.olContactItem));
            tools.Items.Add(new ToolStripSeparator());
            tools.Items.Add("Open", null, (s, e) => OpenSelected());
            tools.Items.Add("Delete", null, (s, e) => { var i = Selected; if (i != null) Safe.Run("Delete", i.Delete); });
            _ribbon = new RibbonView(session.ExplorerRibbon) { Name = "ExplorerRibbon" };
            Controls.Add(split);
            Controls.Add(tools);
            Controls.Add(_ribbon);

            OutlookApplication app = session.Application;
            app.ShowInspectorWindow = ins => OnUi(() => new InspectorWindow(_s, ins).Show());
            app.ModelChanged += src => ScheduleRefresh();
            session.Explorer.CloseRequested += () => OnUi(Close);
            session.Explorer.ActivateRequested += () => OnUi(Activate);
            _tree.BeforeSelect += (s, e) => { if (!_switching) e.Cancel = !_s.Explorer.SwitchFolder((OutlookFolder)e.Node.Tag); };
            _tree.AfterSelect += (s, e) => FillList();
            _list.SelectedIndexChanged += (s, e) => _s.Explorer.RaiseSelectionChange();
            _list.DoubleClick += (s, e) => OpenSelected();
            Activated += (s, e) => _s.Explorer.RaiseActivate();
            Deactivate += (s, e) => _s.Explorer.RaiseDeactivate();
            Shown += (s, e) =>
            {
                if (_loaded) return;
                _loaded = true;
                split.SplitterDistance = 240;
                if (_s.ExplorerRibbon != null) Safe.Run("ribbon Load", _s.ExplorerRibbon.PerformLoad);
            };
            FormClosed += (s, e) => _s.Shutdown();
            RefreshTree();
            SelectFolder(app.Session.DefaultFolder(OlDefaultFolders.olFolderInbox));
        }

        public OutlookItem Selected { get { return _list.SelectedItems.Count == 0 ? null : (OutlookItem)_list.SelectedItems[0].Tag; } }
        private OutlookFolder Folder { get { return _s.Explorer.CurrentFolder; } }

        private void New(OlItemType type)
        {
            Safe.Run("New item", () =>
            {
                OutlookFolder f = Folder;
                object item = f != null && !f.Deleted && f.DefaultItemType == type && type != OlItemType.olMailItem
                    ? f.Items.Add(type) : _s.Application.CreateItem(type);
                _s.Application.Display((OutlookItem)item);
            });
        }

        private void OpenSelected() { var i = Selected; if (i != null) Safe.Run("Open", () => _s.Application.Display(i)); }

        private void OnUi(Action a)
        {
            if (IsDisposed) return;
            if (InvokeRequired) BeginInvoke((MethodInvoker)(() => Safe.Run("window", a))); else Safe.Run("window", a);
        }

        private void ScheduleRefresh()
        {
            if (_refreshPending || !IsHandleCreated || IsDisposed) return;
            _refreshPending = true;
            try { BeginInvoke((MethodInvoker)(() => { _refreshPending = false; Safe.Run("refresh", () => { RefreshTree(); FillList(); }); })); }
            catch (InvalidOperationException) { }
        }

        private void SelectFolder(OutlookFolder f)
        {
            TreeNode n = Nodes(_tree.Nodes).FirstOrDefault(x => x.Tag == f);
            if (n != null) _tree.SelectedNode = n;
        }

        private static System.Collections.Generic.IEnumerable<TreeNode> Nodes(TreeNodeCollection nodes)
        {
            foreach (TreeNode n in nodes) { yield return n; foreach (TreeNode c in Nodes(n.Nodes)) yield return c; }
        }

        /// <summary>Rebuilds the folder tree when folders were added, removed or renamed.</summary>
        private void RefreshTree()
        {
            var folders = new System.Collections.Generic.List<OutlookFolder>();
            Action<OutlookFolders> walk = null;
            walk = fs => { foreach (OutlookFolder f in fs) { folders.Add(f); walk(f.Folders); } };
            walk(_s.Application.Session.Folders);
            string shape = string.Join("|", folders.Select(f => f.FolderPath));
            if (shape == _shape) return;
            _shape = shape;
            OutlookFolder current = Folder;
            _switching = true;
            _tree.BeginUpdate();
            _tree.Nodes.Clear();
            Action<TreeNodeCollection, OutlookFolders> add = null;
            add = (nodes, fs) => { foreach (OutlookFolder f in fs) add(nodes.Add(f.Name).Nodes, f.Folders); };
            add(_tree.Nodes, _s.Application.Session.Folders);
            int k = 0;
            foreach (TreeNode n in Nodes(_tree.Nodes)) n.Tag = folders[k++];
            _tree.ExpandAll();
            _tree.EndUpdate();
            if (current != null && !current.Deleted) SelectFolder(current);
            _switching = false;
            if (current == null || current.Deleted) SelectFolder(_s.Application.Session.DefaultFolder(OlDefaultFolders.olFolderInbox));
        }

        private void FillList()
        {
            OutlookFolder f = Folder;
            OutlookItem selected = Selected;
            _list.BeginUpdate();
            _list.Items.Clear();
            if (f != null && !f.Deleted)
                foreach (OutlookItem i in f.Items.Snapshot().Where(x => !x.IsDeleted))
                {
                    var row = new ListViewItem(new[] { i.Caption, i.GetType().Name.Replace("Outlook", ""), i.LastModificationTime.ToString("yyyy-MM-dd HH:mm") }) { Tag = i };
                    _list.Items.Add(row);
                    if (i == selected) row.Selected = true;
                }
            _list.EndUpdate();
        }
    }
}
