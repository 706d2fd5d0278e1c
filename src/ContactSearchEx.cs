/*
 * Extended contact search under FunctionId_SearchContactEx. Results come back as lightweight
 * SearchContactExUnit records rather than full contacts. The request adds an onlyOrganization flag
 * and a length value but has no offset.
 */
using System.Collections.Generic;

namespace QuataVik
{
    /// <summary>
    /// Search result row. Contact has a constructor that copies its displayName, name and email and
    /// ignores its type, department and job title.
    /// </summary>
    public class SearchContactExUnit
    {
        public string displayName { get; set; }
        public string name { get; set; }
        public string email { get; set; }
        public SearchContactExUnitType type { get; set; }
        public string departmentName { get; set; }
        public string jobTitle { get; set; } 

        public SearchContactExUnit(){}
    }
    public class SearchContactExRequest
    {
        public SearchContactExRequest()
        {
            this.function = FunctionId.FunctionId_SearchContactEx;
        }

        public FunctionId function { get; set; }

        public int packetId { get; set; }

        public string account { get; set; }

        public string searchTerm { get; set; }

        public int length { get; set; }

        public bool onlyOrganization { get; set; }
    }

    public class SearchContactExAnswer
    {
        public SearchContactExAnswer()
        {
            this.function = FunctionId.FunctionId_SearchContactEx;
        }

        public FunctionId function { get; set; }

        public int packetId { get; set; }

        public List<SearchContactExUnit> searchItems { get; set; }

        public ErrorAnswer error { get; set; }
    }
    
}
