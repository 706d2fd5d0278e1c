// Stand-in for the Outlook primary interop enums (Microsoft.Office.Interop.Outlook), embedded into
// QuataVik.dll as "Embed Interop Types" would embed them. Values are the type library's; enums are
// limited to what src/ uses (OlDefaultFolders is complete because src/ enumerates all of its values).
namespace Microsoft.Office.Interop.Outlook
{
    using System.Runtime.InteropServices;

    [TypeIdentifier("00062fff-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Outlook.OlItemType")]
    public enum OlItemType
    {
        olMailItem = 0, olAppointmentItem = 1, olContactItem = 2, olTaskItem = 3, olJournalItem = 4,
        olNoteItem = 5, olPostItem = 6, olDistributionListItem = 7, olMobileItemSMS = 11, olMobileItemMMS = 12
    }

    [TypeIdentifier("00062fff-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Outlook.OlDefaultFolders")]
    public enum OlDefaultFolders
    {
        olFolderDeletedItems = 3, olFolderOutbox = 4, olFolderSentMail = 5, olFolderInbox = 6,
        olFolderCalendar = 9, olFolderContacts = 10, olFolderJournal = 11, olFolderNotes = 12,
        olFolderTasks = 13, olFolderDrafts = 16, olPublicFoldersAllPublicFolders = 18,
        olFolderConflicts = 19, olFolderSyncIssues = 20, olFolderLocalFailures = 21,
        olFolderServerFailures = 22, olFolderJunk = 23, olFolderRssFeeds = 25, olFolderToDo = 28,
        olFolderManagedEmail = 29, olFolderSuggestedContacts = 30
    }

    [TypeIdentifier("00062fff-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Outlook.OlUserPropertyType")]
    public enum OlUserPropertyType
    {
        olOutlookInternal = 0, olText = 1, olNumber = 3, olDateTime = 5, olYesNo = 6, olDuration = 7,
        olKeywords = 11, olPercent = 12, olCurrency = 14, olFormula = 18, olCombination = 19,
        olInteger = 20, olEnumeration = 21
    }

    [TypeIdentifier("00062fff-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Outlook.OlSaveAsType")]
    public enum OlSaveAsType
    {
        olTXT = 0, olRTF = 1, olTemplate = 2, olMSG = 3, olDoc = 4, olHTML = 5, olVCard = 6, olVCal = 7,
        olICal = 8, olMSGUnicode = 9, olMHTML = 10
    }

    [TypeIdentifier("00062fff-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Outlook.OlRecurrenceState")]
    public enum OlRecurrenceState
    {
        olApptNotRecurring = 0, olApptMaster = 1, olApptOccurrence = 2, olApptException = 3
    }

    [TypeIdentifier("00062fff-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Outlook.OlAccountType")]
    public enum OlAccountType
    {
        olExchange = 0, olImap = 1, olPop3 = 2, olHttp = 3, olEas = 4, olOtherAccount = 5
    }

    [TypeIdentifier("00062fff-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Outlook.OlMeetingStatus")]
    public enum OlMeetingStatus
    {
        olNonMeeting = 0, olMeeting = 1, olMeetingReceived = 3, olMeetingCanceled = 5,
        olMeetingReceivedAndCanceled = 7
    }

    [TypeIdentifier("00062fff-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Outlook.OlMeetingResponse")]
    public enum OlMeetingResponse
    {
        olMeetingTentative = 2, olMeetingAccepted = 3, olMeetingDeclined = 4
    }

    [TypeIdentifier("00062fff-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Outlook.OlMeetingRecipientType")]
    public enum OlMeetingRecipientType
    {
        olOrganizer = 0, olRequired = 1, olOptional = 2, olResource = 3
    }

    [TypeIdentifier("00062fff-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Outlook.OlInspectorClose")]
    public enum OlInspectorClose
    {
        olSave = 0, olDiscard = 1, olPromptForSave = 2
    }
}
