/*
 * Message pair for fetching an account's alterMail list: both constructors set
 * FunctionId_GetAlterMailList, the request names the account, and the answer returns the entries
 * as AlterMailUnit items or an ErrorAnswer.
 */
using System.Collections.Generic;

namespace QuataVik
{
    public class AlterMailUnit
    {
        public string alterMail { get; set; }
    }

    public class AlterMailListRequest
    {
        public AlterMailListRequest()
        {
            this.function = FunctionId.FunctionId_GetAlterMailList;
        }

        public FunctionId function { get; set; }
        public int packetId { get; set; }
        public string account { get; set; }
    }

    public class AlterMailListAnswer
    {
        public AlterMailListAnswer()
        {
            this.function = FunctionId.FunctionId_GetAlterMailList;
        }

        public FunctionId function { get; set; }
        public int packetId { get; set; }
        /// <summary>
        /// Each entry wraps one alterMail string.
        /// </summary>
        public List<AlterMailUnit> mailList { get; set; }
        public ErrorAnswer error { get; set; }
    }
}
