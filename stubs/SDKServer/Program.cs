// Stand-in for the Minono SDK service and the cloud behind it: the pipe, its frames and the store watcher.
using System;
using System.IO;
using System.IO.Pipes;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// Serves one client on the pipe "MinonoSDKServer" (on Mono a Unix socket under the temp folder)
/// and exits when it disconnects. A frame is "2017", the body's byte length as int32 little-endian,
/// then the body: UTF-16LE JSON. Requests may arrive split or several to a read; every answer and
/// push goes out as one whole frame.
/// </summary>
public static class Program
{
    private static NamedPipeServerStream _pipe;
    private static readonly object WriteLock = new object();

    public static int Main(string[] args)
    {
        // Started as "<add-in dir>\MinonoSDKServer.exe", Mono takes the folder above as the application
        // base; the assemblies and seed.json are looked for beside the exe instead.
        string dir = Path.GetDirectoryName(Path.GetFullPath(typeof(Program).Assembly.Location.Replace('\\', '/')));
        AppDomain.CurrentDomain.AssemblyResolve += (sender, e) =>
        {
            string file = Path.Combine(dir, new AssemblyName(e.Name).Name + ".dll");
            return File.Exists(file) ? Assembly.LoadFrom(file) : null;
        };
        Run(dir, args);
        return 0;
    }

    [DllImport("libc")]
    private static extern void _exit(int status);

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void Run(string dir, string[] args)
    {
        Service.Open(dir);
        _pipe = new NamedPipeServerStream("MinonoSDKServer", PipeDirection.InOut, 1,
            PipeTransmissionMode.Byte, PipeOptions.None);
        // A change of the store file is a change "from the cloud": checked about once a second. A service
        // that no client reached within a minute (an extra start by a restarting add-in) ends itself.
        new Thread(() =>
        {
            for (int second = 1; ; second++)
            {
                Thread.Sleep(1000);
                if (second == 60 && !_pipe.IsConnected) Quit("no client connected");
                try { Service.Poll(); }
                catch (Exception e) { Service.Log("store check failed: " + e.Message); }
            }
        }) { IsBackground = true }.Start();

        _pipe.WaitForConnection();
        Service.Log("client connected" + (args.Length > 0 ? " (" + string.Join(" ", args) + ")" : ""));
        ReadFrames();
        Quit("client disconnected");
    }

    private static void Quit(string why)
    {
        Service.Log(why);
        // _exit skips the runtime's clean-up, which would unlink the socket path even when a restarted
        // service already listens there; a stale path is removed by the next service anyway.
        if (Environment.OSVersion.Platform == PlatformID.Unix) _exit(0);
        Environment.Exit(0);
    }

    private static void ReadFrames()
    {
        byte[] buf = new byte[1 << 16];
        int count = 0;
        for (;;)
        {
            if (buf.Length - count < (1 << 15)) Array.Resize(ref buf, buf.Length * 2);
            int read;
            try { read = _pipe.Read(buf, count, buf.Length - count); }
            catch (Exception e) { Service.Log("read failed: " + e.Message); return; }
            if (read <= 0) return;
            count += read;
            int at = 0;
            while (count - at >= 8)
            {
                if (buf[at] != '2' || buf[at + 1] != '0' || buf[at + 2] != '1' || buf[at + 3] != '7')
                {
                    at++; // not a frame head: skip to the next one
                    continue;
                }
                int length = buf[at + 4] | buf[at + 5] << 8 | buf[at + 6] << 16 | buf[at + 7] << 24;
                if (length < 0) { at += 4; continue; }
                if (count - at - 8 < length) break;
                string body = Encoding.Unicode.GetString(buf, at + 8, length);
                at += 8 + length;
                Service.Handle(body);
            }
            Buffer.BlockCopy(buf, at, buf, 0, count - at);
            count -= at;
        }
    }

    /// <summary>Writes one answer or push as a whole frame; a closed pipe is only logged.</summary>
    public static void Send(JObject message)
    {
        byte[] body = Encoding.Unicode.GetBytes(message.ToString(Formatting.None));
        byte[] frame = new byte[8 + body.Length];
        frame[0] = (byte)'2'; frame[1] = (byte)'0'; frame[2] = (byte)'1'; frame[3] = (byte)'7';
        for (int i = 0; i < 4; i++) frame[4 + i] = (byte)(body.Length >> (8 * i));
        Buffer.BlockCopy(body, 0, frame, 8, body.Length);
        lock (WriteLock)
        {
            try
            {
                _pipe.Write(frame, 0, frame.Length);
                _pipe.Flush();
            }
            catch (Exception e) { Service.Log("send failed: " + e.Message); }
        }
    }
}
