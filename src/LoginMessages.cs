/*
 * Plain message classes for the login exchange: login type, OAuth info, login by auth code,
 * captcha image and captcha check. Each constructor fills function with the FunctionId that a
 * request and its answer share, and packetId ties an answer to the request it replies to. The
 * classes only hold data and run no checks.
 */
namespace QuataVik
{
    /// <summary>
    /// Answer for FunctionId_GetLoginType; it has the same loginType and targetUrl fields as
    /// GetOAuthInfoAnswer and differs only in its function value.
    /// </summary>
    public class GetLoginTypeAnswer
    {
        //packetId从Request来，这个packetId用于server对client请求的应答
        public GetLoginTypeAnswer()
        {
            function = FunctionId.FunctionId_GetLoginType;
        }
        public FunctionId function { get; set; }
        public int packetId { get; set; }
        public int loginType { get; set; }
        public string targetUrl { get; set; }
    }
    
    /// <summary>
    /// Asks for OAuth data for one account; GetOAuthInfoAnswer replies under the same function
    /// value.
    /// </summary>
    public class GetOAuthInfoRequest
    {
        public GetOAuthInfoRequest()
        {
            function = FunctionId.FunctionId_GetOAuthInfo;
        }
        public FunctionId function { get; set; }
        public int packetId { get; set; } // Server分配
        public string account { get; set; }
    }
    public class GetOAuthInfoAnswer
    {
        public GetOAuthInfoAnswer()
        {
            function = FunctionId.FunctionId_GetOAuthInfo;
        }
        public FunctionId function { get; set; }
        public int packetId { get; set; } // 来自Request
        public int loginType { get; set; }
        public string targetUrl { get; set; }
    }

    /// <summary>
    /// Sends an account with its authCode; LoginByAuthCodeAnswer returns the account together with
    /// a sessionId and an error object.
    /// </summary>
    public class LoginByAuthCodeRequest
    {
        public LoginByAuthCodeRequest()
        {
            function = FunctionId.FunctionId_LoginByAuthCode;
        }
        public FunctionId function { get; set; }
        public int packetId { get; set; } //Server分配
        public string account { get; set; }
        public string authCode { get; set; }
    }
    public class LoginByAuthCodeAnswer
    {
        public LoginByAuthCodeAnswer()
        {
            function = FunctionId.FunctionId_LoginByAuthCode;
        }
        public FunctionId function { get; set; }
        public int packetId { get; set; } // Request分配
        public string account { get; set; } 
        public string sessionId { get; set; }
        public ErrorAnswer error { get; set; }
    }
    
    /// 图形验证码 GetCaptcha
    /// VerifyCaptcha
    public class CaptchaRequest
    {
        /// <summary>
        /// Sets FunctionId_GetCaptcha only; the VerifyCaptcha step named in the doc comment goes
        /// through VerifyCaptchaRequest, which sets its own function.
        /// </summary>
        public CaptchaRequest()
        {
            function = FunctionId.FunctionId_GetCaptcha;
        }
        public FunctionId function { get; set; }
        public int packetId { get; set; }
        public string sessionId { get; set; }
        /// <summary>
        /// Sent as doubles; CaptchaAnswer returns the image as the imgBase64 string.
        /// </summary>
        public double width { get; set; }
        public double height { get; set; }
    }
    public class CaptchaAnswer
    {
        public CaptchaAnswer()
        {
            function = FunctionId.FunctionId_GetCaptcha;
        }
        public FunctionId function { get; set; }
        public int packetId { get; set; }
        public string imgBase64 { get; set; }
        public ErrorAnswer error { get; set; }
    }

    public class VerifyCaptchaRequest
    {
        public VerifyCaptchaRequest()
        {
            function = FunctionId.FunctionId_VerifyCaptcha;
        }
        public FunctionId function { get; set; }
        public int packetId { get; set; }
        public string sessionId { get; set; }
        public string code { get; set; }
    }

    /// <summary>
    /// Answers a captcha check with nextSessionId, a field separate from the sessionId sent in
    /// VerifyCaptchaRequest.
    /// </summary>
    public class VerifyCaptchaAnswer
    {
        public VerifyCaptchaAnswer()
        {
            function = FunctionId.FunctionId_VerifyCaptcha;
        }
        public FunctionId function { get; set; }
        public int packetId { get; set; }
        public string nextSessionId { get; set; }
        public ErrorAnswer error { get; set; }
    }
}
