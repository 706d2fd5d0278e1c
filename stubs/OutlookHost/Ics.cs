// Part of the Outlook stand-in host (stubs/OutlookHost): it replaces Outlook itself for the add-in on
// this machine; it is not a re-creation of Outlook. This file: plain iCalendar for
// AppointmentItem.SaveAs(path, olICal) and NameSpace.OpenSharedItem(path).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Office.Interop.Outlook;

namespace OutlookHost
{
    public static class Ics
    {
        private const string Utc = "yyyyMMdd'T'HHmmss'Z'";
        private static readonly Regex Line = new Regex("^(?<n>[A-Za-z0-9-]+)(;(?<k>[^=;:]+)=(?<v>(?:\"[^\"]*\"|[^;:\"])*))*:(?<val>.*)$");

        /// <summary>One VEVENT (METHOD:PUBLISH), times in UTC, lines folded at 75 characters.</summary>
        public static void Save(OutlookAppointmentItem a, string path)
        {
            var lines = new List<string> { "BEGIN:VCALENDAR", "PRODID:-//OutlookHost//Outlook stand-in 16.0//EN", "VERSION:2.0", "METHOD:PUBLISH", "BEGIN:VEVENT" };
            var organizer = (OutlookAddressEntry)a.GetOrganizer();
            if (a.MeetingStatus != OlMeetingStatus.olNonMeeting || a.Recipients.Count > 0)
            {
                lines.Add("ORGANIZER;CN=\"" + organizer.Name + "\":mailto:" + organizer.Address);
                foreach (OutlookRecipient r in a.Recipients)
                    lines.Add("ATTENDEE;CN=\"" + r.Name + "\";ROLE=" + (r.Type == (int)OlMeetingRecipientType.olOptional ? "OPT" : "REQ") + "-PARTICIPANT;RSVP=TRUE:mailto:" + r.Address);
            }
            Func<DateTime, string> utc = t => t.ToUniversalTime().ToString(Utc, CultureInfo.InvariantCulture);
            // DTSTART, DTEND and DTSTAMP are written in UTC (the Z form), with no TZID parameter
            // and no VTIMEZONE block. Outlook instead writes an event's start and end with a TZID
            // naming its time zone, and adds a matching VTIMEZONE.
            lines.AddRange(new[] { "DESCRIPTION:" + Escape(a.Body), "DTEND:" + utc(a.End), "DTSTAMP:" + utc(DateTime.Now), "DTSTART:" + utc(a.Start),
                "LOCATION:" + Escape(a.Location), "SEQUENCE:0", "SUMMARY:" + Escape(a.Subject), "UID:" + a.GlobalAppointmentID, "END:VEVENT", "END:VCALENDAR" });
            var sb = new StringBuilder();
            foreach (string l in lines)
            {
                sb.Append(l.Substring(0, Math.Min(75, l.Length)));
                for (int i = 75; i < l.Length; i += 74) sb.Append("\r\n\t").Append(l.Substring(i, Math.Min(74, l.Length - i)));
                sb.Append("\r\n");
            }
            File.WriteAllText(path, sb.ToString(), new UTF8Encoding(false));
        }

        /// <summary>The master VEVENT as a new unsaved appointment for the default calendar; METHOD:REQUEST
        /// gives a meeting request holding it.</summary>
        public static object Open(OutlookApplication app, string path)
        {
            var lines = new List<string>();
            foreach (string l in File.ReadAllLines(path))
                if (l.Length > 0 && (l[0] == ' ' || l[0] == '\t') && lines.Count > 0) lines[lines.Count - 1] += l.Substring(1);
                else lines.Add(l);
            string method = null, tzid = null;
            var blocks = new Stack<string>();
            // This table is used only for a TZID that is not a system time zone. For each such
            // zone it keeps one fixed offset, the first TZOFFSETTO of its STANDARD part, so a time
            // in the daylight-saving period is read with the standard offset. Outlook also applies
            // the DAYLIGHT rules of the file's VTIMEZONE.
            var zones = new Dictionary<string, TimeSpan>();
            List<Match> ev = null, current = null;
            foreach (Match p in lines.Select(l => Line.Match(l)).Where(m => m.Success))
            {
                string name = p.Groups["n"].Value.ToUpperInvariant(), value = p.Groups["val"].Value.Trim(), block = blocks.Count > 0 ? blocks.Peek() : null;
                if (name == "BEGIN") { blocks.Push(value.ToUpperInvariant()); if (blocks.Peek() == "VEVENT") current = new List<Match>(); }
                else if (name == "END")
                {
                    if (blocks.Count > 0) blocks.Pop();
                    if (block != "VEVENT") continue;
                    if (ev == null || (ev.Any(x => Name(x) == "RECURRENCE-ID") && !current.Any(x => Name(x) == "RECURRENCE-ID"))) ev = current;
                }
                else if (block == "VEVENT") current.Add(p);
                else if (name == "METHOD") method = value.ToUpperInvariant();
                else if (name == "TZID") tzid = value;
                else if (name == "TZOFFSETTO" && block == "STANDARD" && tzid != null && !zones.ContainsKey(tzid))
                    zones[tzid] = TimeSpan.ParseExact(value.Substring(1, 4), "hhmm", CultureInfo.InvariantCulture, value[0] == '-' ? TimeSpanStyles.AssumeNegative : TimeSpanStyles.None);
            }
            if (ev == null) throw Safe.Error("Cannot open the file: it holds no event.");

            var a = new OutlookAppointmentItem(app, app.Session.DefaultFolder(OlDefaultFolders.olFolderCalendar));
            Func<string, Match> get = n => ev.FirstOrDefault(x => Name(x) == n);
            Func<string, string> text = n => get(n) == null ? "" : Unescape(get(n).Groups["val"].Value);
            a.Subject = text("SUMMARY");
            a.Location = text("LOCATION");
            a.Body = text("DESCRIPTION");
            if (get("UID") != null) a.GlobalAppointmentID = text("UID").Trim();
            if (get("DTSTART") != null)
            {
                a.Start = Time(get("DTSTART"), zones);
                a.End = get("DTEND") != null ? Time(get("DTEND"), zones) : a.Start.AddDays(text("DTSTART").Trim().Length == 8 ? 1 : 0);
            }
            if (get("ORGANIZER") != null) a.Organizer = new OutlookAddressEntry(Param(get("ORGANIZER"), "CN") ?? Mail(get("ORGANIZER")), Mail(get("ORGANIZER")));
            foreach (Match att in ev.Where(x => Name(x) == "ATTENDEE"))
            {
                string cn = Param(att, "CN"), mail = Mail(att);
                a.Recipients.Add(string.IsNullOrEmpty(cn) || cn == mail ? mail : cn + " <" + mail + ">").Type = (Param(att, "ROLE") ?? "").StartsWith("OPT") ? (int)OlMeetingRecipientType.olOptional : (int)OlMeetingRecipientType.olRequired;
            }
            if (a.Recipients.Count > 0)
                a.MeetingStatus = a.Organizer == null || string.Equals(a.Organizer.Address, app.Session.Account.SmtpAddress, StringComparison.OrdinalIgnoreCase)
                    ? OlMeetingStatus.olMeeting : OlMeetingStatus.olMeetingReceived;
            return method == "REQUEST" ? new OutlookMeetingItem(app, a) { Subject = a.Subject } : (object)a;
        }

        private static string Name(Match m) { return m.Groups["n"].Value.ToUpperInvariant(); }
        private static string Mail(Match m) { return Regex.Replace(m.Groups["val"].Value.Trim(), "^mailto:", "", RegexOptions.IgnoreCase); }

        private static string Param(Match m, string key)
        {
            for (int i = 0; i < m.Groups["k"].Captures.Count; i++)
                if (string.Equals(m.Groups["k"].Captures[i].Value, key, StringComparison.OrdinalIgnoreCase)) return m.Groups["v"].Captures[i].Value.Trim('"');
            return null;
        }

        /// <summary>DTSTART/DTEND as local time: UTC (Z), TZID (a system zone, else the file's VTIMEZONE), floating, or a date.</summary>
        private static DateTime Time(Match m, Dictionary<string, TimeSpan> zones)
        {
            string v = m.Groups["val"].Value.Trim(), tz = Param(m, "TZID");
            if (v.Length == 8) return DateTime.ParseExact(v, "yyyyMMdd", CultureInfo.InvariantCulture);
            if (v.EndsWith("Z")) return DateTime.ParseExact(v, Utc, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal).ToLocalTime();
            DateTime t = DateTime.ParseExact(v, "yyyyMMdd'T'HHmmss", CultureInfo.InvariantCulture);
            TimeSpan off;
            if (tz == null) return DateTime.SpecifyKind(t, DateTimeKind.Local);
            try { return TimeZoneInfo.ConvertTimeToUtc(t, TimeZoneInfo.FindSystemTimeZoneById(tz)).ToLocalTime(); }
            catch (System.Exception) { return zones.TryGetValue(tz, out off) ? DateTime.SpecifyKind(t - off, DateTimeKind.Utc).ToLocalTime() : DateTime.SpecifyKind(t, DateTimeKind.Local); }
        }

        private static string Escape(string s) { return Regex.Replace(s ?? "", @"[\\;,]", "\\$0").Replace("\r\n", "\\n").Replace("\n", "\\n"); }
        private static string Unescape(string s) { return Regex.Replace(s, @"\\(.)", m => m.Groups[1].Value == "n" || m.Groups[1].Value == "N" ? "\n" : m.Groups[1].Value); }
    }
}
