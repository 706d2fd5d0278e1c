/*
 * Write-in-log request packet whose constructor presets the function id; the caller fills in
 * packetId and message.
 */
using System;

namespace QuataVik
{
    public class WriteInLogRequest
    {
        public WriteInLogRequest()
        {
            function = FunctionId.FunctionId_WriteInLog;
        }

        public FunctionId function { get; set; }
        public Int32 packetId { get; set; }
        public string message { get; set; }
    }
}
