/*
 * Request and answer message classes for an account's calendar entries on the service: subscribing
 * and unsubscribing, refreshing all calendars in a folder, downloading an entry to a local .ics
 * file, updating one from a local file, and deleting one. Each constructor fixes function, a
 * request and its answer set the same FunctionId, and every message carries a packetId. Calendar
 * is the entry type the subscribe answer lists, split into two lists, and answers report failure
 * through error.
 */
using System.Collections.Generic;

namespace QuataVik
{
    /// <summary>
    /// A calendar entry as the service lists it: itemId is the iCalendar UID, rid a unique number,
    /// folderId/folderRid the server folder it belongs to.
    /// </summary>
    public class Calendar
    {
        public string itemId { get; set; }
        /// <summary>
        /// The ulong rid and folderRid sit beside the string itemId and folderId, so an entry and
        /// its folder each have both a string id and a number.
        /// </summary>
        public ulong rid { get; set; }
        public string folderId { get; set; }
        public ulong folderRid { get; set; }
    }

    public class CalendarSubscribeRequest
    {
        public CalendarSubscribeRequest()
        {
            this.function = FunctionId.FunctionId_SubCalendar;
        }

        public FunctionId function { get; set; }
        public int packetId { get; set; }
        public string account { get; set; }
    }

    public class CalendarSubscribeAnswer
    {
        public CalendarSubscribeAnswer()
        {
            this.function = FunctionId.FunctionId_SubCalendar;
        }

        public FunctionId function { get; set; }
        public int packetId { get; set; }
        public List<Calendar> calendarsWithReset { get; set; }
        public List<Calendar> calendarsWithUpdate { get; set; }
        public ErrorAnswer error { get; set; }
    }

    public class CalendarUnsubscribeRequest
    {
        public CalendarUnsubscribeRequest()
        {
            this.function = FunctionId.FunctionId_UnsubCalendar;
        }

        public FunctionId function { get; set; }
        public int packetId { get; set; }
        /// <summary>
        /// Names the subscription to end by an int packetId, the same type as the packetId of
        /// CalendarSubscribeRequest; unlike the other requests here, this one has no account.
        /// </summary>
        public int packetIdSubscribe { get; set; }
    }

    public class CalendarRefreshInFolderRequest
    {
        public CalendarRefreshInFolderRequest()
        {
            this.function = FunctionId.FunctionId_RefreshAllCalendarInFolder;
        }

        public FunctionId function { get; set; }
        public int packetId { get; set; }
        /// <summary>
        /// Only the account is sent; the request names no folder.
        /// </summary>
        public string account { get; set; }
    }

    public class CalendarRefreshInFolderAnswer
    {
        public CalendarRefreshInFolderAnswer()
        {
            this.function = FunctionId.FunctionId_RefreshAllCalendarInFolder;
        }

        public FunctionId function { get; set; }
        public int packetId { get; set; }
        public ErrorAnswer error { get; set; }
    }

    public class DownloadCalendarICSRequest
    {
        public DownloadCalendarICSRequest()
        {
            this.function = FunctionId.FunctionId_DownloadCalendarICS;
        }

        public FunctionId function { get; set; }
        public int packetId { get; set; }
        public string account { get; set; }
        public string itemId { get; set; }
        /// <summary>
        /// The download request names the entry by itemId and gives the local path for the .ics
        /// file; its answer holds only packetId and error.
        /// </summary>
        public string icsLocalPath { get; set; }
    }

    public class DownloadCalendarICSAnswer
    {
        public DownloadCalendarICSAnswer()
        {
            this.function = FunctionId.FunctionId_DownloadCalendarICS;
        }

        public FunctionId function { get; set; }
        public int packetId { get; set; }
        public ErrorAnswer error { get; set; }
    }

    public class UpdateCalendarICSRequest
    {
        public UpdateCalendarICSRequest()
        {
            this.function = FunctionId.FunctionId_UpdateCalendarICS;
        }

        public FunctionId function { get; set; }
        public int packetId { get; set; }
        public string account { get; set; }
        /// <summary>
        /// Same fields as the download request, declared in a different order: account, path, then
        /// itemId.
        /// </summary>
        public string icsLocalPath { get; set; }
        public string itemId { get; set; }
    }

    public class UpdateCalendarICSAnswer
    {
        public UpdateCalendarICSAnswer()
        {
            this.function = FunctionId.FunctionId_UpdateCalendarICS;
        }

        public FunctionId function { get; set; }
        public int packetId { get; set; }
        /// <summary>
        /// Of the calendar answers, only this one returns an itemId.
        /// </summary>
        public string itemId { get; set; }
        public ErrorAnswer error { get; set; }
    }

    public class DeleteCalendarRequest
    {
        public DeleteCalendarRequest()
        {
            this.function = FunctionId.FunctionId_DeleteCalendar;
        }

        public FunctionId function { get; set; }
        public int packetId { get; set; }
        public string account { get; set; }
        /// <summary>
        /// Deletion needs only the account and the entry's itemId, not a local path.
        /// </summary>
        public string itemId { get; set; }
    }

    public class DeleteCalendarAnswer
    {
        public DeleteCalendarAnswer()
        {
            this.function = FunctionId.FunctionId_DeleteCalendar;
        }

        public FunctionId function { get; set; }
        public int packetId { get; set; }
        public ErrorAnswer error { get; set; }
    }
}
