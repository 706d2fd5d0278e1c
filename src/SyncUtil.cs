/*
 * Stores sync bookkeeping values as Outlook user properties on contacts and appointments, and
 * rewrites iCalendar files that pass between Outlook and the server. Each property getter looks up
 * a named user property and falls back to a default when it is absent. Each setter creates the
 * property on first write and overwrites it after that. The ICS helpers read a file into lines,
 * scan for prefixes such as BEGIN:VEVENT, UID: and SEQUENCE:, splice line ranges and write the
 * result back. SaveCalendarToICS and FixRecurringMeetingInfo pair the appointment's recurrence
 * exceptions with ICS events through SEQUENCE, and each ICS helper traces exceptions raised inside
 * its try block instead of throwing.
 */
using Microsoft.Office.Interop.Outlook;
using System;
using System.Collections.Generic;

using System.IO;
using System.Text;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace QuataVik
{
    public class SyncUtil
    {
        /// <summary>
        /// Names of the user properties kept on Outlook items. Every getter and setter below finds
        /// its property by one of these names, so renaming one would leave values already saved on
        /// existing items unread.
        /// </summary>
        public static readonly string ridPropName = "rid";
        public static readonly string actionPropName = "action";
        public static readonly string recordModifyDateTime = "modify";
        public static readonly string idPropName = "id";
        public static readonly string clientIdName = "clientId";

        /// <summary>
        /// Returns the rid user property as a string, or "" when the item has no such property. A
        /// property whose value is not a string yields null through the as cast.
        /// </summary>
        public static string GetOutlookNativeItemServerRid(ContactItem item)
        {
            UserProperty userProperty = item.UserProperties.Find(ridPropName);
            if (userProperty != null)
            {
                return userProperty.Value as string;
            }

            return "";
        }

        /// <summary>
        /// Same lookup as the ContactItem overload, for appointments.
        /// </summary>
        public static string GetOutlookNativeItemServerRid(AppointmentItem item)
        {
            UserProperty userProperty = item.UserProperties.Find(ridPropName);
            if (userProperty != null)
            {
                return userProperty.Value as string;
            }

            return "";
        }

        /// <summary>
        /// Creates rid as a text property on first use and overwrites it afterwards, so an item
        /// never gets a second rid property. Only the in-memory item changes; nothing here saves
        /// it.
        /// </summary>
        static public void SetOutlookNativeItemServerRid(ContactItem item, string rid)
        {
            UserProperty userProperty = item.UserProperties.Find(ridPropName);
            if (userProperty == null)
            {
                userProperty = item.UserProperties.Add(ridPropName, OlUserPropertyType.olText);
            }
            userProperty.Value = rid;
        }

        static public void SetOutlookNativeItemServerRid(AppointmentItem item, string rid)
        {
            UserProperty userProperty = item.UserProperties.Find(ridPropName);
            if (userProperty == null)
            {
                userProperty = item.UserProperties.Add(ridPropName, OlUserPropertyType.olText);
            }
            userProperty.Value = rid;
        }

        /// <summary>
        /// Reads the action property, which the setters store as an integer, and casts it back to
        /// OutlookNativeItemAction. Items without the property report Action_None.
        /// </summary>
        static public OutlookNativeItemAction GetOutlookNativeItemAction(ContactItem item)
        {
            UserProperty userProperty = item.UserProperties.Find(actionPropName);
            if (userProperty != null)
            {
                return (OutlookNativeItemAction)userProperty.Value;
            }

            return OutlookNativeItemAction.Action_None;
        }

        static public OutlookNativeItemAction GetOutlookNativeItemAction(AppointmentItem item)
        {
            UserProperty userProperty = item.UserProperties.Find(actionPropName);
            if (userProperty != null)
            {
                return (OutlookNativeItemAction)userProperty.Value;
            }

            return OutlookNativeItemAction.Action_None;
        }

        /// <summary>
        /// Stores the action as an olInteger property, the type the getters cast from.
        /// </summary>
        static public void SetOutlookNativeItemAction(ContactItem item, OutlookNativeItemAction itemAction)
        {
            UserProperty userProperty = item.UserProperties.Find(actionPropName);
            if (userProperty == null)
            {
                userProperty = item.UserProperties.Add(actionPropName, OlUserPropertyType.olInteger);
            }
            userProperty.Value = itemAction;
        }

        static public void SetOutlookNativeItemAction(AppointmentItem item, OutlookNativeItemAction itemAction)
        {
            UserProperty userProperty = item.UserProperties.Find(actionPropName);
            if (userProperty == null)
            {
                userProperty = item.UserProperties.Add(actionPropName, OlUserPropertyType.olInteger);
            }
            userProperty.Value = itemAction;
        }

        /// <summary>
        /// Returns the clientId property value, or "" when it is absent. Only the ContactItem
        /// overloads handle a client id in this class.
        /// </summary>
        static public string GetOutlookNativeItemClientId(ContactItem item)
        {
            UserProperty userProperty = item.UserProperties.Find(clientIdName);
            if (userProperty != null)
            {
                return userProperty.Value;
            }
            return "";
        }

        static public void SetOutlookNativeItemClientId(ContactItem item, string uuid)
        {
            UserProperty userProperty = item.UserProperties.Find(clientIdName);
            if (userProperty == null)
            {
                userProperty = item.UserProperties.Add(clientIdName, OlUserPropertyType.olText);
            }
            userProperty.Value = uuid;
        }

        /// <summary>
        /// Returns the stored modify time. It falls back to CreationTime when the property was
        /// never set, so an item the setter never touched counts as modified when it was created.
        /// </summary>
        static public DateTime GetOutlookNativeItemRecordModifyDateTime(ContactItem item)
        {
            UserProperty userProperty = item.UserProperties.Find(recordModifyDateTime);
            if (userProperty != null)
            {
                return userProperty.Value;
            }
            return item.CreationTime;
        }

        static public DateTime GetOutlookNativeItemRecordModifyDateTime(AppointmentItem item)
        {
            UserProperty userProperty = item.UserProperties.Find(recordModifyDateTime);
            if (userProperty != null)
            {
                return userProperty.Value;
            }
            return item.CreationTime;
        }

        /// <summary>
        /// Writes the modify time as an olDateTime property, created on first use.
        /// </summary>
        static public void SetOutlookNativeItemRecordModifyDateTime(ContactItem item, DateTime modifyDateTime)
        {
            UserProperty userProperty = item.UserProperties.Find(recordModifyDateTime);
            if (userProperty == null)
            {
                userProperty = item.UserProperties.Add(recordModifyDateTime, OlUserPropertyType.olDateTime);
            }
            userProperty.Value = modifyDateTime;
        }

        static public void SetOutlookNativeItemRecordModifyDateTime(AppointmentItem item, DateTime modifyDateTime)
        {
            UserProperty userProperty = item.UserProperties.Find(recordModifyDateTime);
            if (userProperty == null)
            {
                userProperty = item.UserProperties.Add(recordModifyDateTime, OlUserPropertyType.olDateTime);
            }
            userProperty.Value = modifyDateTime;
        }

        /// <summary>
        /// Splits a server ICS that holds several events. Each event carrying a RECURRENCE-ID is
        /// written to its own temp file made of the header, that event and the file's last line,
        /// and those paths are appended first. The original file is rewritten with an extra
        /// X-MS-OLK-FORCEINSPECTOROPEN:TRUE line, and its path is appended last. A file with at
        /// most one BEGIN:VEVENT line is left untouched, and only its path is added. On any failure
        /// the whole list is cleared, including entries the caller added before the call.
        /// </summary>
        public static void FormatICSFromServer(string icsLocalPath, List<string> newIcsLocalPaths)
        {
            try
            {
                string[] lines = File.ReadAllLines(icsLocalPath);
                // The first and last index differ only when BEGIN:VEVENT appears as an exact whole
                // line at least twice.
                if (Array.IndexOf(lines, "BEGIN:VEVENT") != Array.LastIndexOf(lines, "BEGIN:VEVENT"))
                {
                    // vTimeZoneEndIndex is set once and shared by every extracted event. The event
                    // indexes are reset at each END:VEVENT.
                    int vTimeZoneEndIndex = -1;
                    int veventBeginIndex = -1;
                    int veventEndIndex = -1;
                    int veventRecurringBeginIndex = -1;
                    int veventAttendeesBeginIndex = -1;
                    for (int i = 0; i != lines.Length; ++i)
                    {
                        string line = lines[i];
                        if (line.IndexOf("METHOD:") == 0)
                        {
                            // Inserting rebuilds the array. The next iteration reads the inserted
                            // line, which matches none of the prefixes, so later indexes stay
                            // consistent with the grown array.
                            List<string> listLines = new List<string>(lines);
                            listLines.Insert(i + 1, "X-MS-OLK-FORCEINSPECTOROPEN:TRUE");
                            lines = listLines.ToArray();
                        }
                        else if (vTimeZoneEndIndex == -1 && line.IndexOf("END:VTIMEZONE") == 0)
                        {
                            vTimeZoneEndIndex = i;
                        }
                        else if (veventBeginIndex == -1 && line.IndexOf("BEGIN:VEVENT") == 0)
                        {
                            veventBeginIndex = i;
                        }
                        else if (veventRecurringBeginIndex == -1 && line.IndexOf("RECURRENCE-ID") == 0)
                        {
                            veventRecurringBeginIndex = i;
                        }
                        else if (veventAttendeesBeginIndex == -1 && line.IndexOf("ATTENDEE") == 0)
                        {
                            veventAttendeesBeginIndex = i;
                        }
                        else if (veventEndIndex == -1 && line.IndexOf("END:VEVENT") == 0)
                        {
                            veventEndIndex = i;
                            if (vTimeZoneEndIndex == -1)
                            {
                                vTimeZoneEndIndex = veventBeginIndex - 1;
                            }
                            if (veventRecurringBeginIndex != -1)
                            {
                                // Sized for the header lines, the event's lines inclusive and one
                                // closing line. With END:VTIMEZONE at 10 and the event at 11..30,
                                // this gives 11 + 20 + 1 = 32 lines.
                                string[] newLines = new string[vTimeZoneEndIndex + 1 + veventEndIndex - veventBeginIndex + 1 + 1];
                                Array.Copy(lines, 0, newLines, 0, vTimeZoneEndIndex + 1);
                                Array.Copy(lines, veventBeginIndex, newLines, vTimeZoneEndIndex + 1, veventEndIndex - veventBeginIndex + 1);
                                // The new file is closed with the source file's final line.
                                newLines[newLines.Length - 1] = lines[lines.Length - 1];

                                // Each extracted event gets a fresh GUID file name in the add-in's
                                // ics temp folder, so repeated calls do not overwrite one
                                // another's files.
                                string tempDirectory = ThisAddIn.GetApplicationTempDataDirectory() + "ics\\";
                                Directory.CreateDirectory(tempDirectory);
                                string path = tempDirectory + Guid.NewGuid().ToString() + ".ics";
                                File.WriteAllLines(path, newLines);
                                newIcsLocalPaths.Add(path);
                            }
                            // Clearing the event markers lets the next event's BEGIN:VEVENT,
                            // RECURRENCE-ID and END:VEVENT be captured.
                            veventEndIndex = veventBeginIndex = veventAttendeesBeginIndex = veventRecurringBeginIndex = -1;
                        }
                    }
                    // Written back even when no event was extracted, so the inspector line added
                    // after METHOD: is kept.
                    File.WriteAllLines(icsLocalPath, lines);
                }
                // After a successful pass, the original path comes after any extracted event
                // paths.
                newIcsLocalPaths.Add(icsLocalPath);
            }
            catch (System.Exception e)
            {
                System.Diagnostics.Trace.WriteLine(e, string.Format("exception occurred in the FormatICS. message {0}", e.Message));
                newIcsLocalPaths.Clear();
            }
        }

        /// <summary>
        /// Checks each ATTENDEE line of the ICS, joined with its continuation lines. When the line
        /// names the current user with PARTSTAT=ACCEPTED and the appointment is still a received
        /// meeting request, the meeting is accepted on the user's behalf. The reminder is switched
        /// off before the response is sent.
        /// </summary>
        public static void InsertMissingMessageFromICS(AppointmentItem appointmentFromMeetingItem, string icsLocalPath)
        {
            try
            {
                string[] lines = File.ReadAllLines(icsLocalPath);
                for (int i = 0; i != lines.Length; ++i)
                {
                    string line = lines[i];
                    // parse the attendees
                    if (line.IndexOf("ATTENDEE") == 0)
                    {
                        // context line for the attendee info,
                        string attendeeInfoLine = line.Replace("\r\n", "");
                        // Continuation lines start with a tab or a space. Empty lines are skipped
                        // without ending the attendee, and the first other line stops the joining.
                        for (int j = i + 1; j != lines.Length; ++j)
                        {
                            string lineRest = lines[j];
                            if (!string.IsNullOrEmpty(lineRest))
                            {
                                if (lineRest.IndexOfAny(new char[] { '\t', ' ' }, 0) != 0)
                                {
                                    break;
                                }

                                attendeeInfoLine += lineRest.Trim().Replace("\r\n", "");
                            }
                        }
                        // PARTSTAT=ACCEPTED
                        if (attendeeInfoLine.IndexOf(Globals.ThisAddIn.GlobalData.UserName) != -1
                            && attendeeInfoLine.IndexOf("PARTSTAT=ACCEPTED") != -1
                            && appointmentFromMeetingItem.MeetingStatus == Outlook.OlMeetingStatus.olMeetingReceived)
                        {
                            appointmentFromMeetingItem.ReminderSet = false;
                            appointmentFromMeetingItem.Respond(Outlook.OlMeetingResponse.olMeetingAccepted, Type.Missing, Type.Missing);
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                System.Diagnostics.Trace.WriteLine(e, string.Format("exception occurred in the InsertMissingMessageFromICS. message {0}", e.Message));
            }
        }

        /// <summary>
        /// Replaces the first UID of the ICS with the given uid and writes the file back. A file
        /// without a UID: line is not rewritten.
        /// </summary>
        public static void RefreshUIDInTheICS(string icsLocalPath, string uid)
        {
            try
            {
                string[] lines = File.ReadAllLines(icsLocalPath);
                for (int i = 0; i != lines.Length; ++i)
                {
                    if (lines[i].IndexOf("UID:") == 0)
                    {
                        // Lines after UID: that contain no colon are treated as the folded rest of
                        // the old UID and removed, so no stale tail survives under the new value.
                        // The list copy is rebuilt once for each removed line.
                        while (i + 1 != lines.Length && lines[i + 1].IndexOf(":") == -1)
                        {
                            List<string> listLines = new List<string>(lines);
                            listLines.RemoveAt(i + 1);
                            lines = listLines.ToArray();
                        }
                        lines[i] = string.Format("UID:{0}", uid);
                        File.WriteAllLines(icsLocalPath, lines);
                        break;
                    }
                }
            }
            catch (System.Exception e)
            {
                System.Diagnostics.Trace.WriteLine(e, string.Format("exception occurred in the RefreshUidInTheICS. message {0}", e.Message));
            }
        }

        /// <summary>
        /// Returns the first UID value with any folded continuation lines trimmed and appended.
        /// Returns "" when there is no UID: line or the file cannot be read.
        /// </summary>
        public static string GetUIDInTheICS(string icsLocalPath)
        {
            string uid = "";
            try
            {
                string[] lines = File.ReadAllLines(icsLocalPath);
                for (int i = 0; i != lines.Length; ++i)
                {
                    string line = lines[i];
                    if (line.IndexOf("UID:") == 0)
                    {
                        // Drops the four characters of "UID:" so only the value remains.
                        uid = line.Remove(0, 4);
                        for (int j = i + 1; j != lines.Length; ++j)
                        {
                            line = lines[j];
                            // the uid has 75 chars, it may cross two lines, so when the next line contains ':', break
                            if (line.IndexOf(":") != -1)
                            {
                                break;
                            }
                            uid += line.Trim();
                        }
                        break;
                    }
                }
            }
            catch (System.Exception e)
            {
                System.Diagnostics.Trace.WriteLine(e, string.Format("exception occurred in the GetUIDInTheICS. message {0}", e.Message));
            }

            return uid;
        }

        /// <summary>
        /// Returns GlobalAppointmentID, or "" if reading that property throws.
        /// </summary>
        public static String GetCalendarUID(AppointmentItem item)
        {
            string uid = "";
            try
            {
                uid = item.GlobalAppointmentID;
            }
            catch (System.Exception e)
            {
                System.Diagnostics.Trace.WriteLine(e, string.Format("exception occurred in the GetCalendarUID. message {0}", e.Message));
            }

            return uid;
        }

        /// <summary>
        /// Exports an appointment to a GUID-named .ics in the add-in's temp ics folder and returns
        /// its path. For a recurring item with exceptions, each non-deleted exception is exported
        /// separately. Its VEVENT then replaces the event in the main file whose SEQUENCE matches.
        /// On a failure inside the try block the error is traced and the path chosen so far is
        /// returned, or "" if none was chosen. The folder creation sits outside the try and can
        /// throw to the caller.
        /// </summary>
        public static string SaveCalendarToICS(AppointmentItem item)
        {
            string tempDirectory = ThisAddIn.GetApplicationTempDataDirectory() + "ics\\";
            string path = "";

            Directory.CreateDirectory(tempDirectory);

            try
            {
                if (item.IsRecurring)
                {
                    path = tempDirectory + Guid.NewGuid().ToString() + ".ics";
                    item.SaveAs(path, OlSaveAsType.olICal);
                    RecurrencePattern recurrencePattern = item.GetRecurrencePattern();
                    // A recurring series without exceptions keeps the file exactly as Outlook
                    // saved it.
                    if (recurrencePattern.Exceptions != null && recurrencePattern.Exceptions.Count > 0)
                    {
                        string[] lines = File.ReadAllLines(path);
                        foreach (Outlook.Exception exception in recurrencePattern.Exceptions)
                        {
                            // a deleted occurrence has no appointment to read
                            if (exception.Deleted)
                            {
                                continue;
                            }

                            // replace the matching event in the outlook native ics with the exception's event
                            string tempFilePath = tempDirectory + Guid.NewGuid().ToString() + ".ics";
                            exception.AppointmentItem.SaveAs(tempFilePath, OlSaveAsType.olICal);
                            DateTime originalDate = exception.OriginalDate;
                            string[] templines = File.ReadAllLines(tempFilePath);
                            File.Delete(tempFilePath);
                            // find the line to replace
                            // BEGIN:VEVENT
                            // [	 ]
                            // END:VEVENT
                            int templineIndexStart = -1;
                            int templineIndexEnd = -1;
                            int sequence = -1;
                            // Takes the first BEGIN:VEVENT and the first SEQUENCE value, and stops
                            // at the first END:VEVENT of the exception's export. A non-numeric
                            // SEQUENCE makes int.Parse throw, which ends the whole export in the
                            // catch.
                            for (int lineIndex = 0; lineIndex < templines.Length; ++lineIndex)
                            {
                                string line = templines[lineIndex];
                                if (templineIndexStart == -1 && line.CompareTo("BEGIN:VEVENT") == 0)
                                {
                                    templineIndexStart = lineIndex;
                                }
                                else if (sequence == -1 && line.IndexOf("SEQUENCE:") == 0)
                                {
                                    sequence = int.Parse(line.Substring("SEQUENCE:".Length));
                                }
                                else if (line.CompareTo("END:VEVENT") == 0)
                                {
                                    templineIndexEnd = lineIndex;
                                    break;
                                }
                            }

                            // An exception export missing any of the three markers is skipped, and
                            // the main file keeps its own version of that event.
                            if (templineIndexStart != -1 && templineIndexEnd != -1 && sequence != -1)
                            {
                                int startIndex = -1;
                                int endIndex = -1;
                                // startIndex follows the latest BEGIN:VEVENT, so when a SEQUENCE
                                // matches it points at the start of the enclosing event.
                                for (int lineIndex = 0; lineIndex < lines.Length; ++lineIndex)
                                {
                                    string line = lines[lineIndex];
                                    if (line.CompareTo("BEGIN:VEVENT") == 0)
                                    {
                                        startIndex = lineIndex;
                                    }
                                    else if (line.IndexOf("SEQUENCE:") == 0 && int.Parse(line.Substring("SEQUENCE:".Length)) == sequence)
                                    {
                                        for (int tempLineIndex = lineIndex + 1; tempLineIndex < lines.Length; ++tempLineIndex)
                                        {
                                            line = lines[tempLineIndex];
                                            if (endIndex == -1 && line.CompareTo("END:VEVENT") == 0)
                                            {
                                                endIndex = tempLineIndex;
                                                break;
                                            }
                                        }
                                        // A match with no END:VEVENT after it is passed over, and
                                        // the scan continues.
                                        if (endIndex == -1)
                                        {
                                            continue;
                                        }
                                        // Worked sizes: a 50-line file whose matched event spans
                                        // 20..35, plus a temp event at 3..18, gives 50 - 16 + 16 =
                                        // 50 lines.
                                        string[] newLines = new string[lines.Length - (endIndex - startIndex + 1) + (templineIndexEnd - templineIndexStart + 1)];
                                        Array.Copy(lines, 0, newLines, 0, startIndex);
                                        Array.Copy(templines, templineIndexStart, newLines, startIndex, templineIndexEnd - templineIndexStart);
                                        Array.Copy(lines, endIndex, newLines, startIndex + (templineIndexEnd - templineIndexStart), lines.Length - endIndex);
                                        lines = newLines;
                                        break;
                                    }
                                }
                            }
                        }
                        // The spliced lines are written once, after all exceptions, over the file
                        // Outlook exported.
                        File.WriteAllLines(path, lines);
                    }
                }
                else
                {
                    path = tempDirectory + Guid.NewGuid().ToString() + ".ics";
                    item.SaveAs(path, OlSaveAsType.olICal);
                }
            }
            catch (System.Exception e)
            {
                System.Diagnostics.Trace.WriteLine(e, string.Format("exception occurred in the SaveCalendarToICS. message {0}", e.Message));
            }

            return path;
        }

        /// <summary>
        /// Repairs the exceptions of a recurring meeting from a local ICS. First it gathers the
        /// joined ATTENDEE lines and the X-ALT-DESC HTML of every event with a positive, not yet
        /// seen SEQUENCE. It then hands these out to the appointment's non-deleted exceptions in
        /// ascending SEQUENCE order. Each such exception gets its recipients replaced and its body
        /// replaced from the HTML through the clipboard, and is then sent. Any failure is traced
        /// and stops work on the remaining exceptions.
        /// </summary>
        public static void FixRecurringMeetingInfo(ref AppointmentItem item, string icsLocalPath)
        {
            try
            {
                // windows outlook 2010 may be not support the recurring ics, just fix it
                if (item.IsRecurring)
                {
                    RecurrencePattern pattern = item.GetRecurrencePattern();
                    if (pattern.Exceptions != null && pattern.Exceptions.Count > 0)
                    {
                        string[] lines = File.ReadAllLines(icsLocalPath);

                        int veventStartIndex = -1;
                        int sequence = -1;
                        // The sorted dictionary keeps sequences ordered, so the smallest remaining
                        // one is the first key taken below. sequenceHtml is keyed by the same
                        // sequence numbers.
                        SortedDictionary<int, List<string>> attendeelines = new SortedDictionary<int, List<string>>();
                        Dictionary<int, string> sequenceHtml = new Dictionary<int, string>();
                        string alt_desc = "X-ALT-DESC;FMTTYPE=text/html:"; 

                        for (int i = 0; i < lines.Length; ++i)
                        {
                            string line = lines[i];
                            if (veventStartIndex == -1 && line.CompareTo("BEGIN:VEVENT") == 0)
                            {
                                veventStartIndex = -1;
                            }
                            else if (sequence == -1 && line.IndexOf("SEQUENCE:") == 0)
                            {
                                // Only the first SEQUENCE inside an event is read, because this
                                // branch needs sequence == -1. An event with SEQUENCE:0 is never
                                // collected, since the attendee and HTML branches require a
                                // positive value.
                                sequence = int.Parse(line.Substring("SEQUENCE:".Length));
                                // a later event with the same sequence cannot be told apart, so it is left out
                                if (attendeelines.ContainsKey(sequence))
                                {
                                    sequence = 0;
                                }
                                else if (sequence > 0)
                                {
                                    attendeelines.Add(sequence, new List<string>());
                                }
                            }
                            else if (line.IndexOf("ATTENDEE;") == 0)
                            {
                                if (sequence > 0)
                                {
                                    StringBuilder stringBuilder = new StringBuilder(line);
                                    // Attendee continuation lines start with a tab, and empty
                                    // lines are absorbed as well. The loop stops at the first
                                    // other line.
                                    for (int j = i + 1; j < lines.Length && (lines[j].IndexOf('\t') == 0 || lines[j].Length == 0); ++j)
                                    {
                                        stringBuilder.Append(lines[j].Trim());
                                    }

                                    attendeelines[sequence].Add(stringBuilder.ToString());
                                }
                            }
                            else if (line.IndexOf(alt_desc) == 0)
                            {
                                if (sequence > 0)
                                {
                                    StringBuilder stringBuilder = new StringBuilder(line.Trim());
                                    // Unlike the attendee joining above, the HTML value ends at
                                    // the first empty line or at the first line that does not
                                    // start with a tab.
                                    for (int tempIndex = i + 1; tempIndex < lines.Length; ++tempIndex)
                                    {
                                        line = lines[tempIndex];
                                        if (line.Length == 0)
                                        {
                                            break;
                                        }
                                        if (line.IndexOf('\t') != 0)
                                        {
                                            break;
                                        }
                                        stringBuilder.Append(line.Trim());
                                    }
                                    // Joins the lines and undoes the iCalendar escapes for ; and ,
                                    // before cutting the X-ALT-DESC prefix. The prefix holds no
                                    // escapes, so its length still marks where the HTML starts,
                                    // and the rest is wrapped in html and body tags.
                                    string html = stringBuilder.Replace("\r\n", "").Replace("\\;", ";").Replace("\\,", ",").ToString();
                                    sequenceHtml.Add(sequence, string.Format("<html><body>{0}</body></html>", html.Substring(alt_desc.Length)));
                                }
                            }
                            else if (line.CompareTo("END:VEVENT") == 0)
                            {
                                // Resetting sequence lets the next event's SEQUENCE be read.
                                veventStartIndex = -1;
                                sequence = -1;
                            }
                        }

                        // ical standard just allow the one exception,we could not use long ics to store the attendeelines
                        foreach (Outlook.Exception exception in pattern.Exceptions)
                        {
                            // a deleted occurrence is no event in the ics and has no appointment to read
                            if (exception.Deleted)
                            {
                                continue;
                            }

                            // Once every collected sequence has been used, the remaining
                            // exceptions are left unchanged.
                            if (attendeelines.Keys.Count == 0)
                            {
                                break;
                            }

                            // remove the frist item and sequence is the min sequence
                            SortedDictionary<int, List<string>>.KeyCollection.Enumerator enumerator = attendeelines.Keys.GetEnumerator();
                            if (enumerator.MoveNext())
                            {
                                sequence = enumerator.Current;
                            }

                            // The first key is taken and then removed, so the n-th non-deleted
                            // exception gets the n-th smallest collected sequence. For example,
                            // with sequences 2, 5 and 7, the first exception gets 2 and the second
                            // gets 5.
                            List<string> attendeeLinesInOneSequence = null;
                            if (!attendeelines.TryGetValue(sequence, out attendeeLinesInOneSequence) || attendeeLinesInOneSequence == null)
                            {
                                break;
                            }
                            attendeelines.Remove(sequence);

                            AppointmentItem exceptionItem = exception.AppointmentItem;
                            // remove all of the original recipients
                            while (exceptionItem.Recipients.Count > 0)
                            {
                                // Recipients is 1-based, so removing index 1 until the count
                                // reaches zero empties the list.
                                exceptionItem.Recipients.Remove(1);
                            }

                            // set the recipients info according the ics local path's info
                            int startIndexOfCN = -1;
                            int endIndexOfCN = -1;
                            foreach (string recipientInfoLine in attendeeLinesInOneSequence)
                            {
                                // the recipient name is outside the mail address as sender's outlook display name
                                string nameInOneRecipient = "";
                                // The +4 skips the four characters of CN=" and the +7 below skips
                                // the seven of mailto:. A name is kept only when the quotes
                                // enclose at least one character.
                                startIndexOfCN = recipientInfoLine.IndexOf(@"CN=""");
                                if (startIndexOfCN != -1)
                                {
                                    endIndexOfCN = recipientInfoLine.IndexOf("\"", startIndexOfCN + 4);
                                    if ((endIndexOfCN - startIndexOfCN - 4) > 0)
                                    {
                                        nameInOneRecipient = recipientInfoLine.Substring(startIndexOfCN + 4, endIndexOfCN - startIndexOfCN - 4);
                                    }
                                }

                                string mailAddress = "";
                                startIndexOfCN = recipientInfoLine.IndexOf("mailto:");
                                if (startIndexOfCN != -1)
                                {
                                    endIndexOfCN = recipientInfoLine.IndexOf(";", startIndexOfCN + 7);
                                    // The address runs to the next ';' or, when there is none, to
                                    // the end of the line.
                                    endIndexOfCN = endIndexOfCN == -1 ? recipientInfoLine.Length : endIndexOfCN;
                                    if ((endIndexOfCN - startIndexOfCN - 7) > 0)
                                    {
                                        mailAddress = recipientInfoLine.Substring(startIndexOfCN + 7, endIndexOfCN - startIndexOfCN - 7);
                                    }
                                }

                                // Without a CN name, the bare address is added. Otherwise the name
                                // is followed by a non-breaking space and the address in angle
                                // brackets.
                                string fullRecipientName = string.IsNullOrEmpty(nameInOneRecipient) ? mailAddress : nameInOneRecipient + "\u00A0" + "<" + mailAddress + ">";
                                Recipient recipient = exceptionItem.Recipients.Add(fullRecipientName);

                                // attendee type
                                recipient.Type = recipientInfoLine.IndexOf("ROLE=OPT-PARTICIPANT") != -1 ? Convert.ToInt32(OlMeetingRecipientType.olOptional) : Convert.ToInt32(OlMeetingRecipientType.olRequired);
                            }
                            exceptionItem.Recipients.ResolveAll();

                            // set the html body according the ics local path's info
                            string encodedHtml = "";
                            // The HTML is loaded into a throwaway mail so its Word editor renders
                            // it, then copied as formatted content into the exception's Word
                            // editor. The clipboard is backed up before the clear and restored
                            // after the paste, and the temporary mail is deleted.
                            if (sequenceHtml.TryGetValue(sequence, out encodedHtml) && !string.IsNullOrEmpty(encodedHtml))
                            {
                                MailItem tempMail = Globals.ThisAddIn.Application.CreateItem(OlItemType.olMailItem);
                                tempMail.HTMLBody = encodedHtml;
                                Microsoft.Office.Interop.Word.Document tempDocument = tempMail.GetInspector.WordEditor as Microsoft.Office.Interop.Word.Document;
                                Microsoft.Office.Interop.Word.Document appointmentDocument = exceptionItem.GetInspector.WordEditor as Microsoft.Office.Interop.Word.Document;
                                IDictionary<string, object> clipBackup = ClipboardUtil.GetClipboardData();
                                System.Windows.Forms.Clipboard.Clear();
                                tempDocument.Content.Select();
                                tempDocument.Content.Copy();
                                appointmentDocument.Content.Select();
                                appointmentDocument.Content.Paste();
                                ClipboardUtil.SetClipboardData(clipBackup);
                                tempMail.Delete();
                            }

                            // send out to all attendees
                            exceptionItem.Send();
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                System.Diagnostics.Trace.WriteLine(e, string.Format("exception occurred in the FixRecurringMeetingInfo. message {0}", e.Message));
            }

        }
    }
}
