/*
 * Declares the kernel32 named-pipe client functions, the flag values they take, and constants for
 * the invalid handle and the busy and more-data error codes. A client opens the pipe with
 * CreateFile and OPEN_EXISTING, calls WaitNamedPipe when the pipe is busy, and sets the pipe mode
 * with SetNamedPipeHandleState. It then exchanges data with WriteFile, PeekNamedPipe and ReadFile,
 * and finally calls CloseHandle.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

[Flags]
public enum FileDesiredAccess : uint
{
    GENERIC_READ = 0x80000000,
    GENERIC_WRITE = 0x40000000
}

[Flags]
public enum FileShareMode : uint
{
    Zero = 0x00000000
}

public enum FileCreationDisposition : uint
{
    OPEN_EXISTING = 3
}

/// <summary>
/// kernel32 declarations of the named-pipe client calls.
/// </summary>
[SuppressUnmanagedCodeSecurity]
public static class PipeNative
{
    /// <summary>
    /// CreateFile returns an IntPtr, so a failed open is recognised by comparing it with new
    /// IntPtr(INVALID_HANDLE_VALUE), that is -1.
    /// </summary>
    public const int INVALID_HANDLE_VALUE = -1;
    /// <summary>
    /// CreateFile fails with this code while every server instance of the pipe is in use;
    /// WaitNamedPipe then waits until one is free.
    /// </summary>
    public const uint ERROR_PIPE_BUSY = 231;
    /// <summary>
    /// ReadFile reports this code when a message is longer than the buffer; the remaining bytes
    /// stay readable through further reads.
    /// </summary>
    public const uint ERROR_MORE_DATA = 234;

    [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    public static extern IntPtr CreateFile(string lpFileName, FileDesiredAccess dwDesiredAccess,
        FileShareMode dwShareMode, IntPtr lpSecurityAttributes, FileCreationDisposition dwCreationDisposition,
        uint dwFlagsAndAttributes, uint hTemplateFile);

    [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    public static extern bool WaitNamedPipe(string lpNamedPipeName, uint nTimeOut);

    [DllImport("kernel32.dll", SetLastError = true)]
    public static extern bool SetNamedPipeHandleState(IntPtr hNamedPipe, ref PipeMode lpMode,
        IntPtr lpMaxCollectionCount, IntPtr lpCollectDataTimeout);

    /// <summary>
    /// PeekNamedPipe leaves the data in the pipe; it reports the total bytes waiting and the bytes
    /// left in the current message without consuming them.
    /// </summary>
    [DllImport("kernel32.dll", SetLastError = true)]
    public static extern bool PeekNamedPipe(IntPtr hNamedPipe, byte[] lpBuffer, uint nBufferSize,
        out uint lpBytesRead, out uint lpTotalBytesAvail, out uint lpBytesLeftThisMessage);

    [DllImport("kernel32.dll", SetLastError = true)]
    public static extern bool ReadFile(IntPtr hFile, [Out] byte[] lpBuffer, uint nNumberOfBytesToRead,
        out uint lpNumberOfBytesRead, IntPtr lpOverlapped);

    [DllImport("kernel32.dll", SetLastError = true)]
    public static extern bool WriteFile(IntPtr hFile, byte[] lpBuffer, uint nNumberOfBytesToWrite,
        out uint lpNumberOfBytesWritten, IntPtr lpOverlapped);

    [DllImport("kernel32.dll", SetLastError = true)]
    public static extern bool DisconnectNamedPipe(IntPtr hNamedPipe);

    [DllImport("kernel32.dll", SetLastError = true)]
    public static extern bool CloseHandle(IntPtr hObject);

    [DllImport("kernel32.dll")]
    public static extern uint GetLastError();
}

