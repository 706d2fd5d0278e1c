// Part of the Outlook stand-in host (stubs/OutlookHost): it replaces Outlook itself for the add-in on
// this machine; it is not a re-creation of Outlook. This file: an inspector window (mail, appointment,
// contact) with the fields the add-in reads and writes, Save/Send, and for mail and appointments a new
// instance of the add-in's compose ribbon.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Tools.Ribbon;

namespace OutlookHost
{
    public class InspectorWindow : Form
    {
        private const string TimeFormat = "yyyy-MM-dd HH:mm";
        private readonly OutlookInspector _ins;
        private readonly OutlookItem _item;
        private readonly RibbonBase _ribbon;
        private readonly TableLayoutPanel _fields = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, AutoScroll = true, Padding = new Padding(6) };
        private readonly List<Action> _refresh = new List<Action>();
        private Control _writing;
        private bool _loaded;

        public InspectorWindow(HostSession session, OutlookInspector inspector)
        {
            _ins = inspector;
            _item = inspector.Item;
            Width = 760; Height = 560;
            StartPosition = FormStartPosition.CenterScreen;
            _fields.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 130));
            _fields.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            buttons.Controls.Add(Button("Save", _item.Save));
            var mail = _item as OutlookMailItem;
            var appt = _item as OutlookAppointmentItem;
            var contact = _item as OutlookContactItem;
            if (mail != null)
            {
                buttons.Controls.Add(Button("Send", mail.Send));
                Field("From", () => mail.SenderDisplay, null);
                Field("To", () => mail.Recipients.Join(1), v => mail.Recipients.SetLine(1, v));
                Field("Cc", () => mail.Recipients.Join(2), v => mail.Recipients.SetLine(2, v));
                Field("Subject", () => mail.Subject, v => mail.Subject = v);
                Field("Body", () => mail.Body, v => mail.Body = v, true);
            }
            else if (appt != null)
            {
                Field("Subject", () => appt.Subject, v => appt.Subject = v);
                Field("Location", () => appt.Location, v => appt.Location = v);
                Field("Start", () => appt.Start.ToString(TimeFormat), v => { DateTime t; if (Time(v, out t)) appt.Start = t; });
                Field("End", () => appt.End.ToString(TimeFormat), v => { DateTime t; if (Time(v, out t)) appt.End = t; });
                Field("Required", () => appt.Recipients.Join((int)OlMeetingRecipientType.olRequired), v => appt.Recipients.SetLine((int)OlMeetingRecipientType.olRequired, v));
                Field("Optional", () => appt.Recipients.Join((int)OlMeetingRecipientType.olOptional), v => appt.Recipients.SetLine((int)OlMeetingRecipientType.olOptional, v));
                Field("Organizer", () => appt.GetOrganizer().Address, null);
                Field("Body", () => appt.Body, v => appt.Body = v, true);
            }
            else if (contact != null)
            {
                Field("Full name", () => contact.FullName, v => contact.FullName = v);
                Field("First name", () => contact.FirstName, v => contact.FirstName = v);
                Field("Last name", () => contact.LastName, v => contact.LastName = v);
                Field("E-mail", () => contact.Email1Address, v => contact.Email1Address = v);
                Field("E-mail 2", () => contact.Email2Address, v => contact.Email2Address = v);
                Field("E-mail 3", () => contact.Email3Address, v => contact.Email3Address = v);
                Field("Mobile", () => contact.MobileTelephoneNumber, v => contact.MobileTelephoneNumber = v);
                Field("Business phone", () => contact.BusinessTelephoneNumber, v => contact.BusinessTelephoneNumber = v);
                Field("Home phone", () => contact.HomeTelephoneNumber, v => contact.HomeTelephoneNumber = v);
                Field("Company", () => contact.CompanyName, v => contact.CompanyName = v);
                Field("Job title", () => contact.JobTitle, v => contact.JobTitle = v);
            }
            else Field("Subject", () => _item.Caption, null);
            Controls.Add(_fields);
            Controls.Add(buttons);
            _ribbon = session.CreateInspectorRibbon(inspector);
            if (_ribbon != null) Controls.Add(new RibbonView(_ribbon) { Name = "InspectorRibbon" });
            Retitle();

            _item.Changed += ItemChanged;
            inspector.CloseRequested += CloseRequested;
            inspector.ActivateRequested += ActivateRequested;
            Activated += (s, e) => _ins.RaiseActivate();
            Deactivate += (s, e) => _ins.RaiseDeactivate();
            Shown += (s, e) =>
            {
                if (_loaded) return;
                _loaded = true;
                if (_ribbon != null) Safe.Run("ribbon Load", _ribbon.PerformLoad);
            };
            FormClosed += (s, e) =>
            {
                _item.Changed -= ItemChanged;
                inspector.CloseRequested -= CloseRequested;
                inspector.ActivateRequested -= ActivateRequested;
                _ins.RaiseClose();
            };
        }

        public OutlookInspector Inspector { get { return _ins; } }

        private static bool Time(string v, out DateTime t)
        {
            return DateTime.TryParseExact(v.Trim(), TimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out t);
        }

        private Button Button(string text, Action action)
        {
            var b = new Button { Text = text, AutoSize = true };
            b.Click += (s, e) => Safe.Run(text, () => { action(); Retitle(); });
            return b;
        }

        /// <summary>A labelled text box showing get(); typing writes it through set (null: read-only).</summary>
        private void Field(string label, Func<string> get, Action<string> set, bool multiline = false)
        {
            // Each field is a plain text box, so Body is edited as plain text only, unlike
            // Outlook's inspector, which edits the formatted body in a rich editor.
            var box = new TextBox { Dock = DockStyle.Fill, Name = label, ReadOnly = set == null, TabStop = set != null, Multiline = multiline, ScrollBars = multiline ? ScrollBars.Vertical : ScrollBars.None };
            _fields.RowStyles.Add(multiline ? new RowStyle(SizeType.Percent, 100) : new RowStyle(SizeType.AutoSize));
            _fields.Controls.Add(new Label { Text = label, AutoSize = true, Padding = new Padding(0, 6, 0, 0) });
            _fields.Controls.Add(box);
            Action refresh = () => { if (_writing != box) { string v = get() ?? ""; if (box.Text != v) box.Text = v; } };
            _refresh.Add(refresh);
            refresh();
            if (set != null)
                box.TextChanged += (s, e) =>
                {
                    if (box.Text == (get() ?? "")) return;
                    _writing = box;
                    try { Safe.Run("editing " + label, () => set(box.Text)); } finally { _writing = null; }
                };
        }

        private void ItemChanged(OutlookItem item, string property)
        {
            OnUi(() =>
            {
                if (item.IsDeleted || property == "Deleted") { Close(); return; }
                foreach (Action r in _refresh) r();
                Retitle();
            });
        }

        private void Retitle()
        {
            if (_item.IsDeleted) return;
            string kind = _item is OutlookMailItem ? "Message" : _item is OutlookAppointmentItem ? "Appointment" : _item is OutlookContactItem ? "Contact" : "Item";
            string name = _item is OutlookContactItem ? ((OutlookContactItem)_item).FullName : _item.Subject;
            Text = (string.IsNullOrEmpty(name) ? "Untitled" : name) + " - " + kind;
        }

        private void CloseRequested() { OnUi(Close); }
        private void ActivateRequested() { OnUi(Activate); }

        private void OnUi(Action a)
        {
            if (IsDisposed) return;
            if (!InvokeRequired) { Safe.Run("inspector window", a); return; }
            try { BeginInvoke((MethodInvoker)(() => { if (!IsDisposed) Safe.Run("inspector window", a); })); }
            catch (InvalidOperationException) { }
        }
    }
}
