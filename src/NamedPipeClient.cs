/*
 * Connects to a named pipe server and runs three worker threads over the one handle. A reader
 * polls the pipe and hands raw bytes to the incoming queue, a dispatcher passes each completed
 * incoming message to MessageHandler as a string, and a writer drains the outgoing queue that
 * SendMessage fills. A watcher thread, started by the constructor, waits on a shared event that a
 * failing worker sets and then raises ErrorHandler with -1. The volatile _exit flag stops the
 * workers: StopClient sets it, joins them and closes the handle, and StartClient reconnects and
 * clears it. ExitClient ends the watcher.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace QuataVik
{
    public class NamedPipeClient
    {
        /// <summary>
        /// One mebibyte: the size of each ReadFile call and the largest piece the writer hands to
        /// one WriteFile call.
        /// </summary>
        private const int BUFFER_SIZE = 1048576;
        public event NamedPipeMessageHandler MessageHandler;
        public event NamedPipeClientErrorHandler ErrorHandler;

        private IntPtr _hPipe = IntPtr.Zero;

        /// <summary>
        /// Stop flag read by every worker loop and by the watcher; StopClient, ExitClient and a
        /// failed start set it, and only CreateWorkers clears it.
        /// </summary>
        private volatile bool _exit = false;

        private Thread _reader; //接收读取线程
        private Thread _writer; //发送写入线程
        private Thread _dispatcher; //分发处理线程

        private Thread _watcher; //监视线程
        private volatile bool _runWatcher = true;

        string _serverName = null;
        /// <summary>
        /// The reader fills this queue from raw pipe bytes and the dispatcher drains it; the queue
        /// below is filled by SendMessage and drained by the writer.
        /// </summary>
        private NamedPipeMessageQueue _messagesFromServer = new NamedPipeMessageQueue();
        private NamedPipeMessageQueue _messagesFromClient = new NamedPipeMessageQueue();

        /// <summary>
        /// Set by a worker that fails, and by ExitClient to wake the watcher early; as an
        /// AutoResetEvent, several sets before the watcher waits again give one ErrorHandler call.
        /// </summary>
        AutoResetEvent _errorEvent = new AutoResetEvent(false);

        /// <summary>
        /// The watcher starts here, before any connection, so it spans every later StartClient and
        /// StopClient.
        /// </summary>
        public NamedPipeClient(string name)
        {
            _serverName = name;
            StartWatcher();
        }

        //Start
        public void StartClient()
        {
            // A failed connect or worker start is logged and undone by StopClient, so the caller
            // gets no exception and only sees SendMessage return false.
            try
            {
                ConnectNamedPipeServer();
                CreateWorkers();
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex, "NamedPipeClient startClient failed");
                StopClient();
            }
        }

        public void StopClient()
        {
            // Workers are joined before the handle is closed, so neither the reader nor the writer
            // is still using the pipe when it goes away.
            ReleaseWorkers();
            DisconnectNamedPipeServer();
        }

        //Exit
        public void ExitClient()
        {
            // _exit is set as well, so the watcher, woken by the event below, sees the client as
            // stopped and skips ErrorHandler.
            _runWatcher = false;
            _exit = true;
            _errorEvent.Set();

            ReleaseWatcher();
        }

        //Send 发送消息
        public bool SendMessage(string str)
        {
            // Sends fail while the client is stopped and once a worker has ended on a channel
            // error; the error event is left to the watcher, which reports it.
            if (!_exit && _reader != null && _reader.IsAlive && _writer.IsAlive && _dispatcher.IsAlive)
            {
                // A new message is already Completed; pushing it signals the queue and wakes the
                // writer from its wait.
                var msg = new NamedPipeMessage();
                msg.PackMessage(str);
                _messagesFromClient.PushTail(msg);
                return true;
            }
            return false;
        }

        //Connect
        protected void ConnectNamedPipeServer()
        {
            // Up to 20 attempts. The loop ends either by break with a connected byte-mode handle
            // or by an exception when the last attempt fails. Example: with no server and an error
            // other than ERROR_PIPE_BUSY, attempts 1 to 19 each sleep one second and attempt 20
            // throws, about 19 seconds in all.
            int napCount = 20;
            while (napCount != 0)
            {
                napCount--;
                // OPEN_EXISTING with no sharing, so this only succeeds against a pipe instance the
                // server has already created.
                _hPipe = PipeNative.CreateFile(_serverName,
                    FileDesiredAccess.GENERIC_READ | FileDesiredAccess.GENERIC_WRITE,
                    FileShareMode.Zero, IntPtr.Zero, FileCreationDisposition.OPEN_EXISTING, 0, 0);

                if ((int)_hPipe != PipeNative.INVALID_HANDLE_VALUE)
                {
                    Trace.WriteLine(string.Format("The named pipe, {0}, is connected.", _serverName));
                    // If setting byte mode fails, the handle is closed and the attempt is retried
                    // after 50 ms; on the last attempt it throws instead.
                    PipeMode dwMode = PipeMode.PIPE_TYPE_BYTE;
                    bool bSuccess = PipeNative.SetNamedPipeHandleState(_hPipe, ref dwMode, IntPtr.Zero, IntPtr.Zero);
                    if (bSuccess)
                    {
                        break;
                    }
                    else if (napCount == 0)
                    {
                        throw new Exception(string.Format("Unable to open named pipe {0} w/err 0x{1:X}",
                            _serverName, PipeNative.GetLastError()));
                    }
                    else
                    {
                        PipeNative.CloseHandle(_hPipe);
                        Thread.Sleep(50);
                    }
                }
                else
                {
                    // Read right after CreateFile, before any other native call can replace the
                    // last-error value.
                    uint pipeError = PipeNative.GetLastError();
                    // On a busy pipe with attempts left, WaitNamedPipe blocks up to 5 seconds, and
                    // if an instance frees up the loop retries at once without sleeping. Other
                    // errors or a failed wait sleep one second. napCount is tested first, so the
                    // last attempt throws without waiting.
                    if (napCount == 0 || pipeError != PipeNative.ERROR_PIPE_BUSY || !PipeNative.WaitNamedPipe(_serverName, 5000))
                    {
                        if (napCount == 0)
                        {
                            throw new Exception(string.Format("Unable to open named pipe {0} w/err 0x{1:X}",
                                _serverName, pipeError));
                        }
                        else
                        {
                            Thread.Sleep(1000);
                        }
                    }
                }
            }
        }

        //Disconnect
        protected void DisconnectNamedPipeServer()
        {
            _exit = true;
            PipeNative.DisconnectNamedPipe(_hPipe);
            PipeNative.CloseHandle(_hPipe);
            _hPipe = new IntPtr(PipeNative.INVALID_HANDLE_VALUE);
        }

        //Worker操作
        protected void CreateWorkers()
        {
            // Old workers must have joined before _exit is cleared, or they would keep running
            // beside the new ones. An error they signalled belongs to the old channel.
            ReleaseWorkers(); //先停止现有的
            _errorEvent.Reset();
            _exit = false; //设置运行状态（退出标记位置False）



            //reader
            WeakReference weakThis = new WeakReference(this);
            // Each worker first resolves the weak reference and returns at once if the client is
            // gone. A worker ends when _exit is set or on its first exception, which it logs and
            // turns into a signal on _errorEvent.
            _reader = new Thread(() =>
            {
                NamedPipeClient thisObj = weakThis.Target as NamedPipeClient;
                if (thisObj == null)
                {
                    return;
                }
                try
                {
                    // The buffer is reused across reads; PushTail copies any bytes it keeps,
                    // either into a message cache or into its leftover cache.
                    byte[] buffer = new byte[BUFFER_SIZE];
                    UInt32 lpBytesRead = 0;
                    UInt32 totalBytesAvail = 0;
                    UInt32 bytesLeftThisMessage = 0;
                    UInt32 bytesReadOfFile = 0;
                    // PeekNamedPipe is polled so ReadFile runs only when bytes are waiting; an
                    // empty pipe costs a 100 ms sleep and a fresh check of _exit.
                    while (!_exit)
                    {
                        if (!PipeNative.PeekNamedPipe(_hPipe, null, 0, out lpBytesRead, out totalBytesAvail,
                            out bytesLeftThisMessage))
                        {
                            throw new Exception(string.Format("Error occurred while PeekNamedPipe. Error = 0x{0:X}",
                                PipeNative.GetLastError()));
                        }
                        else if (totalBytesAvail == 0)
                        {
                            System.Threading.Thread.Sleep(100);
                            continue;
                        }
                        else
                        {
                            bool bResult = PipeNative.ReadFile(_hPipe, buffer, BUFFER_SIZE, out bytesReadOfFile,
                                IntPtr.Zero);
                            // ERROR_MORE_DATA counts as success: the bytes read so far are queued,
                            // and the rest is picked up by the next read.
                            if (!bResult && PipeNative.GetLastError() != PipeNative.ERROR_MORE_DATA)
                            {
                                throw new Exception(string.Format("Error occurred while ReadFile. Error = 0x{0:X}",
                                    PipeNative.GetLastError()));
                            }
                            else
                            {
                                //反序列化
                                _messagesFromServer.PushTail(buffer, (int) bytesReadOfFile);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex, "NamedPipeClient readfile failed");

                    _errorEvent.Set(); //通信通道错误，通知监视线程
                }
            });

            //writer
            _writer = new Thread(() =>
            {
                NamedPipeClient thisObj = weakThis.Target as NamedPipeClient;
                if (thisObj == null)
                {
                    return;
                }
                try
                {
                    // One list serves every PopAll call, which clears it first; PopAll waits up to
                    // 500 ms, so an idle writer rechecks _exit about that often.
                    List<NamedPipeMessage> messages = new List<NamedPipeMessage>();
                    while (!_exit)
                    {
                        if (_messagesFromClient.PopAll(ref messages) != 0)
                        {
                            foreach (var msg in messages)
                            {
                                // Messages are written in queue order from this single thread, so
                                // the pieces of one large message never interleave with another
                                // message.
                                if (msg.Completed)
                                {
                                    //序列化
                                    byte[] bytes = msg.GetBytes();
                                    uint lpNumberOfBytesWritten = 0;
                                    // Example: a 2,621,440-byte message goes out as pieces of
                                    // 1,048,576, 1,048,576 and 524,288 bytes.
                                    if (bytes.Length > BUFFER_SIZE)
                                    {
                                        int index = 0;
                                        while (index < bytes.Length)
                                        {
                                            int copyLenth = Math.Min(bytes.Length - index, BUFFER_SIZE);
                                            byte[] bytesCopy = new byte[copyLenth];
                                            Array.Copy(bytes, index, bytesCopy, 0, copyLenth);
                                            if (!PipeNative.WriteFile(_hPipe, bytesCopy, (uint) copyLenth,
                                                out lpNumberOfBytesWritten, IntPtr.Zero))
                                            {
                                                throw new Exception(
                                                    string.Format("Error occurred while ReadFile. Error = 0x{0:X}",
                                                        PipeNative.GetLastError()));
                                            }
                                            index += copyLenth;
                                        }
                                    }
                                    else if (!PipeNative.WriteFile(_hPipe, bytes, (UInt32) bytes.Length,
                                        out lpNumberOfBytesWritten, IntPtr.Zero))
                                    {
                                        throw new Exception(string.Format("Error occurred while ReadFile. Error = 0x{0:X}",
                                            PipeNative.GetLastError()));
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex, "NamedPipeClient writefile failed");

                    _errorEvent.Set(); //通信通道错误，通知监视线程
                }
            });

            //dispatcher
            _dispatcher = new Thread(() =>
            {
                NamedPipeClient thisObj = weakThis.Target as NamedPipeClient;
                if (thisObj == null)
                {
                    return;
                }
                try
                {
                    // Messages popped while no MessageHandler is subscribed are dropped. The
                    // handler runs on this thread, so an exception it throws ends dispatching and
                    // is reported through the watcher like a pipe failure.
                    while (!_exit)
                    {
                        List<NamedPipeMessage> messages = new List<NamedPipeMessage>();
                        if (_messagesFromServer.PopAll(ref messages) != 0)
                        {
                            foreach (var msg in messages)
                            {
                                if (msg.Completed && MessageHandler != null)
                                {
                                    var message = msg.UnpackMessage();
                                    MessageHandler.Invoke(message); //分发消息
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex, "NamedPipeClient dispatch failed");
                    _errorEvent.Set(); //通信通道错误，通知监视线程
                }
            });

            // start thread
            _reader.Start();
            _writer.Start();
            _dispatcher.Start();
        }

        protected void ReleaseWorkers()
        {
            // Set before joining so every loop ends at its next check of _exit; the joins have no
            // timeout.
            _exit = true;
            StopWorker(ref _reader);
            StopWorker(ref _writer);
            StopWorker(ref _dispatcher);
        }

        //建立监视线程
        private void StartWatcher()
        {
            _runWatcher = true;
            WeakReference weakThis = new WeakReference(this);
            _watcher = new Thread(() =>
            {
                NamedPipeClient thisObj = weakThis.Target as NamedPipeClient;
                if (thisObj == null)
                {
                    return;
                }
                // The loop runs until ExitClient, across StopClient and StartClient; errors
                // signalled while the client is stopped are not reported.
                while (_runWatcher)
                {
                    //监视
                    if (_errorEvent.WaitOne(500))
                    {
                        // The 500 ms wait lets the loop see _runWatcher go false without any
                        // event. A signal that arrives while the client is stopping or exiting is
                        // dropped, and -1 is the only code this class passes to ErrorHandler.
                        if (_exit == false && _runWatcher && ErrorHandler != null)
                        {
                            ErrorHandler.Invoke(-1);
                        }
                    }
                }
            });
            _watcher.Start();
        }

        //停掉通信管道的线程
        private void ReleaseWatcher()
        {
            _runWatcher = false;
            _exit = true;

            StopWorker(ref _watcher);
        }

        private void StopWorker(ref Thread worker)
        {
            // A thread that was never created or has already ended is skipped.
            if (worker != null && worker.IsAlive)
            {
                worker.Join();
            }
        }
    }
}
