/*
 * Request and answer pairs for company navigation data, a company contact lookup by email, and an
 * avatar URL by email; each constructor fixes function, with a request and its answer using the
 * same FunctionId. The answers carry only packetId and error.
 */
namespace QuataVik
{
    public class CompanyNavDataRequest
    {
        public CompanyNavDataRequest()
        {
            // This member is spelled FunctionID_GetCompanyNavData, with a capital ID, unlike the
            // other FunctionId members used here.
            this.function = FunctionId.FunctionID_GetCompanyNavData;
        }

        public FunctionId function { get; set; }
        public int packetId { get; set; }
        public string account { get; set; }
    }

    public class CompanyNavDataAnswer
    {
        public CompanyNavDataAnswer()
        {
            this.function = FunctionId.FunctionID_GetCompanyNavData;
        }

        public FunctionId function { get; set; }
        public int packetId { get; set; }
        public ErrorAnswer error { get; set; }
    }

    public class CompanyContactRequest
    {
        public CompanyContactRequest()
        {
            this.function = FunctionId.FunctionId_GetCompanyContact;
        }

        public FunctionId function { get; set; }
        public int packetId { get; set; }
        public string account { get; set; }
        /// <summary>
        /// searchEmail is the address to look up; account, as in the other requests, names the
        /// account the request is sent for.
        /// </summary>
        public string searchEmail { get; set; }
    }

    public class CompanyContactAnswer
    {
        public CompanyContactAnswer()
        {
            this.function = FunctionId.FunctionId_GetCompanyContact;
        }

        public FunctionId function { get; set; }
        public int packetId { get; set; }
        public ErrorAnswer error { get; set; }
    }

    public class AvatarUrlRequest
    {
        public AvatarUrlRequest()
        {
            this.function = FunctionId.FunctionId_GetAvatarUrl;
        }

        public FunctionId function { get; set; }
        public int packetId { get; set; }
        public string account { get; set; }
        public string searchEmail { get; set; }
        /// <summary>
        /// The avatar request adds an int specification to the same account and searchEmail pair.
        /// </summary>
        public int specification { get; set; }
    }

    public class AvatarUrlAnswer
    {
        public AvatarUrlAnswer()
        {
            this.function = FunctionId.FunctionId_GetAvatarUrl;
        }

        public FunctionId function { get; set; }
        public int packetId { get; set; }
        public ErrorAnswer error { get; set; }
    }
}
