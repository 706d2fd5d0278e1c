/*
 * Messages for looking up display names by email address. The request sends a list of emails for
 * an account. The answer returns DisplayNameUnit entries, each pairing an email with a display
 * name, under FunctionId_GetContactDisplayName.
 */
using System.Collections.Generic;

namespace QuataVik
{
    /// <summary>
    /// One email and its display name, as returned in an answer.
    /// </summary>
    public class DisplayNameUnit
    {
        public string email { get; set; }
        public string displayName { get; set; }

        public DisplayNameUnit()
        {
            
        }
    }

    public class MatchDisplayNameRequest
    {
        public MatchDisplayNameRequest()
        {
            this.function = FunctionId.FunctionId_GetContactDisplayName;
        }

        public FunctionId function { get; set; }

        public int packetId { get; set; }

        public string account { get; set; }

        public List<string> emails { get; set; }
    }

    public class MatchDisplayNameAnswer
    {
        public MatchDisplayNameAnswer()
        {
            this.function = FunctionId.FunctionId_GetContactDisplayName;
        }

        public FunctionId function { get; set; }

        public int packetId { get; set; }

        public List<DisplayNameUnit> matchDisplayName { get; set; }

        public ErrorAnswer error { get; set; }
    }
}
