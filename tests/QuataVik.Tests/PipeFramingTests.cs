/*
 * These tests cover pipe framing and the pipe client's lifecycle. A packed message fed to the
 * queue in two chunks is held back until its last byte arrives, then comes out whole. The client
 * is stopped and started again against a fresh server, and once that server goes away the error
 * handler fires once and sends report failure.
 */
using System;
using System.Collections.Generic;
using System.IO.Pipes;
using System.Threading;
using QuataVik;
using Xunit;

namespace QuataVik.Tests
{
    public class PipeFramingTests
    {
        [Fact]
        public void MessageSplitAcrossTwoReadsComesOutWhole()
        {
            string body = "{\"function\":3,\"packetId\":7,\"account\":\"user@example.com\"}";
            NamedPipeMessage message = new NamedPipeMessage();
            message.PackMessage(body);
            byte[] bytes = message.GetBytes();

            NamedPipeMessageQueue queue = new NamedPipeMessageQueue();
            // For a 60-byte message, half is 31, so the chunks are 31 and 29 bytes.
            int half = bytes.Length / 2 + 1;
            byte[] first = new byte[half];
            byte[] second = new byte[bytes.Length - half];
            Array.Copy(bytes, first, half);
            Array.Copy(bytes, half, second, 0, second.Length);

            List<NamedPipeMessage> messages = new List<NamedPipeMessage>();
            queue.PushTail(first, first.Length);
            // PopAll returns how many whole messages it appended to the list; the incomplete first
            // chunk gives 0.
            Assert.Equal(0, queue.PopAll(ref messages));
            queue.PushTail(second, second.Length);
            Assert.Equal(1, queue.PopAll(ref messages));
            Assert.Equal(body, messages[0].UnpackMessage());
        }
    }

    public class PipeClientTests
    {
        [Fact]
        public void AChannelErrorAfterAReconnectIsReportedAndLaterSendsFail()
        {
            // A GUID suffix keeps runs from meeting an existing pipe of the same name.
            string name = "QuataVikTest_" + Guid.NewGuid().ToString("N");
            int errors = 0;
            NamedPipeClient client = new NamedPipeClient(@"\\.\pipe\" + name);
            client.ErrorHandler += error => Interlocked.Increment(ref errors);
            try
            {
                for (int i = 0; i < 2; i++)
                {
                    // The server allows a single instance, so each round's server is disposed by
                    // the using before the next round creates its own.
                    using (NamedPipeServerStream server = new NamedPipeServerStream(name, PipeDirection.InOut, 1))
                    {
                        client.StartClient();
                        server.WaitForConnection();
                        Assert.True(client.SendMessage("{}"));
                        // Reading bytes on the server shows that the message reached the pipe.
                        Assert.True(server.Read(new byte[64], 0, 64) > 0);
                        if (i == 0)
                        {
                            client.StopClient();
                            Thread.Sleep(1000);
                        }
                    }
                }
                // The server has gone: the watcher reports it, and sends fail.
                Assert.True(SpinWait.SpinUntil(() => errors == 1, 5000), "the error was not reported");
                Assert.False(client.SendMessage("{}"));
            }
            finally
            {
                // StopClient comes before ExitClient in the cleanup, whether or not an assertion
                // failed.
                client.StopClient();
                client.ExitClient();
            }
        }
    }
}
