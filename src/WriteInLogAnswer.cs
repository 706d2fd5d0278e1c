/*
 * Write-in-log reply packet whose constructor presets the function id; the caller fills in
 * packetId and error.
 */
using System;

namespace QuataVik
{
    public class WriteInLogAnswer
    {
        public WriteInLogAnswer()
        {
            function = FunctionId.FunctionId_WriteInLog;
        }

        public FunctionId function { get; set; }
        public Int32 packetId { get; set; }
        public ErrorAnswer error { get; set; }
    }
}
