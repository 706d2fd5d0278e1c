using System;
using System.Collections.Generic;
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
            int half = bytes.Length / 2 + 1;
            byte[] first = new byte[half];
            byte[] second = new byte[bytes.Length - half];
            Array.Copy(bytes, first, half);
            Array.Copy(bytes, half, second, 0, second.Length);

            List<NamedPipeMessage> messages = new List<NamedPipeMessage>();
            queue.PushTail(first, first.Length);
            Assert.Equal(0, queue.PopAll(ref messages));
            queue.PushTail(second, second.Length);
            Assert.Equal(1, queue.PopAll(ref messages));
            Assert.Equal(body, messages[0].UnpackMessage());
        }
    }
}
