/*
 * Declares the message shapes for password sign-in and for asking which sign-in kind an account
 * uses. Each constructor presets function to its FunctionId member, leaving the caller to fill in
 * packetId and the account fields.
 */
namespace QuataVik
{
    /// <summary>
    /// Password sign-in; password is the BlowFish-enciphered text, keyed by the local date.
    /// </summary>
    public class LoginRequest
    {
        public LoginRequest()
        {
            this.function = FunctionId.FunctionId_Login;
        }

        public FunctionId function { get; set; }
        public int packetId { get; set; }
        public string account { get; set; }
        public string password { get; set; }
    }

    public class LoginAnswer
    {
        /// <summary>
        /// The answer presets the same FunctionId_Login as the request, because a request and its
        /// answer share one member.
        /// </summary>
        public LoginAnswer()
        {
            this.function = FunctionId.FunctionId_Login;
        }

        public FunctionId function { get; set; }
        public int packetId { get; set; }
        public string sessionId { get; set; }
        public ErrorAnswer error { get; set; }
    }

    public class GetLoginTypeRequest
    {
        public GetLoginTypeRequest()
        {
            this.function = FunctionId.FunctionId_GetLoginType;
        }

        public FunctionId function { get; set; }
        public int packetId { get; set; }
        public string account { get; set; }
    }
}
