/*
 * Request and answer for contact search under FunctionId_SearchContact. The request combines a
 * search term, a scope, a list of folder types, extra string pairs in extend, offset and length
 * values and a flat flag. The answer returns a list of Contact objects or an error.
 */
using System;
using System.Collections.Generic;

using Newtonsoft.Json;

namespace QuataVik
{
    public class SearchContactRequest
    {
        public SearchContactRequest()
        {
            this.function = FunctionId.FunctionId_SearchContact;
        }

        public FunctionId function { get; set; }

        public int packetId { get; set; }

        public string account { get; set; }

        public string searchTerm { get; set; }

        public BLContactSearchScope searchScope { get; set; }

        public List<BLFolderType> folderTypes { get; set; }

        public List<MapForJson<String, String>> extend { get; set; }

        public int offset { get; set; }

        public int length { get; set; }

        public bool flat {get;set;}
    }

    public class SearchContactAnswer
    {
        public SearchContactAnswer()
        {
            this.function = FunctionId.FunctionId_SearchContact;
        }

        public FunctionId function { get; set; }

        public int packetId { get; set; }

        public List<Contact> contacts { get; set; }

        public ErrorAnswer error { get; set; }
    }
    
}
