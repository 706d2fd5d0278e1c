/*
 * Plain data classes for an SDK initialization request and answer and for error replies; the
 * request and answer constructors preset function to FunctionId_InitSDK so new instances need no
 * tagging.
 */
using System.IO.Compression;
using Newtonsoft.Json;

namespace QuataVik

{
    /// <summary>
    /// Pairs an ErrorType code with message text; nothing here checks or defaults them, so errorMsg
    /// stays null unless set.
    /// </summary>
    public class ErrorAnswer
    {
        public ErrorType errorId { get; set; }
        public string errorMsg { get; set; }
    }

    public class InitRequest
    {

        public InitRequest()
        {
            // The setter stays public, so callers can overwrite this default.
            function = FunctionId.FunctionId_InitSDK;
        }

        public FunctionId function { get; set; }

        public int packetId { get; set; }

        public bool clearCache { get; set; }

        public string appVersion { get; set; }

        public string appLanguage { get; set; }

        public string deviceModel { get; set; }

        public string envType { get; set; }

        public bool foxmail { get; set; }
    }

    public class InitAnswer
    {

        public InitAnswer()
        {
            function = FunctionId.FunctionId_InitSDK;
        }

        public FunctionId function { get; set; }

        public int packetId { get; set; }

        /// <summary>
        /// Has no default, so an unset value reads false.
        /// </summary>
        public bool clearCacheExec { get; set; }

        public string loginBeforeEmail { get; set; }

        public string clearEmail { get; set; }
    }



}
