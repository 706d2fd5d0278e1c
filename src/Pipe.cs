/*
 * Defines named-pipe open and mode flags as uint enums, along with the QuataVik callbacks for pipe
 * client error codes and received message strings.
 */
using System;

[Flags]
public enum PipeOpenMode : uint
{
    PIPE_ACCESS_INBOUND  = 0x00000001,
    PIPE_ACCESS_OUTBOUND = 0x00000002,
    /// <summary>
    /// DUPLEX is the OR of INBOUND and OUTBOUND: 1 | 2 gives 3.
    /// </summary>
    PIPE_ACCESS_DUPLEX   = 0x00000003,
}

/// <summary>
/// Several names share the value 0 because type, read mode and wait mode are separate bits that are
/// combined with OR; for example, PIPE_TYPE_MESSAGE | PIPE_READMODE_MESSAGE gives 6.
/// </summary>
public enum PipeMode : uint
{
    PIPE_TYPE_BYTE     = 0x00000000,
    PIPE_TYPE_MESSAGE  = 0x00000004,
    PIPE_READMODE_BYTE     = 0x00000000,
    PIPE_READMODE_MESSAGE  = 0x00000002,
    PIPE_WAIT     = 0x00000000,
    PIPE_NOWAIT   = 0x00000001,
}

namespace QuataVik
{
    public delegate void NamedPipeClientErrorHandler(int error);

    public delegate void NamedPipeMessageHandler(string namedPipeMessage);
}
