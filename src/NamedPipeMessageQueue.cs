/*
 * A locked list of messages plus an AutoResetEvent that wakes one consumer. Producers add either
 * finished messages or raw pipe bytes; the bytes are cut into frames, and any unfinished tail is
 * kept for the next call. PopAll waits briefly and hands back the completed messages at the front
 * of the list.
 */
using System.Collections.Generic;
using System.Threading;

namespace QuataVik
{
    public class NamedPipeMessageQueue
    {
        private object _objLock = new object();
        private List<NamedPipeMessage> _messages = new List<NamedPipeMessage>();
        /// <summary>
        /// Unfinished bytes left over from the last byte push; not locked, since the client calls
        /// the byte overload only from its reader thread.
        /// </summary>
        private byte[] _receiveCache = null;

        //通讯通道发送事件
        private AutoResetEvent _autoEvent = new AutoResetEvent(false);


        public void PushTail(NamedPipeMessage message)
        {
            lock (_objLock)
            {
                _messages.Add(message);
            }
            // Every add is followed by a Set, so no added message ever sits without a pending
            // signal for PopAll.
            _autoEvent.Set(); //通信通道发送消息通知
        }

        public void PushTail(byte[] bytes, int dataLenth)
        {
            if (bytes == null || dataLenth <= 0 || dataLenth > bytes.Length)
            {
                return;
            }
            // Leftover bytes go first, so a frame split across two reads is joined. Example: 17
            // bytes holding a 12-byte frame and 5 bytes of a 16-byte one leave 5 bytes cached, and
            // the next 11 bytes join them into 16.
            if (_receiveCache != null)
            {
                byte[] buffer = new byte[_receiveCache.Length + dataLenth];
                System.Buffer.BlockCopy(_receiveCache, 0, buffer, 0, _receiveCache.Length);
                System.Buffer.BlockCopy(bytes, 0, buffer, _receiveCache.Length, dataLenth);

                //swap
                _receiveCache = null;
                bytes = buffer;
                dataLenth = bytes.Length;
            }

            Queue<NamedPipeMessage> quCache = new Queue<NamedPipeMessage>();
            int offset = 0;
            while (dataLenth > 0)
            {
                NamedPipeMessage msg = new NamedPipeMessage();
                msg.PackMessage(bytes, offset, dataLenth);

                int msgLenth = 0; // 已经读取message长度
                if (msg.Completed)
                {
                    msgLenth = msg.GetMessageLenth();
                    quCache.Enqueue(msg);
                }
                else //system cache
                {
                    // The first frame that cannot be completed stops the scan, and everything from
                    // it to the end is kept.
                    _receiveCache = new byte[dataLenth];
                    System.Buffer.BlockCopy(bytes, offset, _receiveCache, 0, dataLenth);
                    break;
                }
                offset += msgLenth;
                dataLenth -= msgLenth;
            }

            lock (_objLock)
            {
                while (quCache.Count != 0)
                {
                    _messages.Add(quCache.Dequeue());
                }
            }

            _autoEvent.Set(); //通信通道发送消息通知
        }

        public int PopAll(ref List<NamedPipeMessage> messages)
        {
            if (messages != null)
            {
                messages.Clear();
                // Returns 0 after 500 ms with no signal; taking stops at the first incomplete
                // message, which keeps the order.
                if (_autoEvent.WaitOne(500))
                {
                    lock (_objLock)
                    {
                        while (_messages.Count != 0 && _messages[0].Completed)
                        {
                            messages.Add(_messages[0]);
                            _messages.RemoveAt(0);
                        }
                    }
                }
                return messages.Count;
            }
            return 0;
        }

        public void SwapList(ref List<NamedPipeMessage> leftList, ref List<NamedPipeMessage> rightList)
        {
            List<NamedPipeMessage> back = leftList;
            leftList = rightList;
            rightList = back;
        }
    }
}
