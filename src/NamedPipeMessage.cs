/*
 * Frames one string for the pipe and parses frames back. A frame is the four bytes of MESSAGEHEAD,
 * then a four-byte little-endian count of body bytes, then the body in UTF-16 little-endian; for
 * example "ab" becomes 12 bytes with a count of 4. Outgoing messages are built from strings and
 * are Completed from the start. Incoming ones are cut from a byte buffer into _messageCache and
 * become Completed only when the cache holds exactly one whole frame, which is then decoded into
 * the body.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace QuataVik
{
    public class NamedPipeMessage
    {
        private static readonly byte[] MESSAGEHEAD =
        {
            Convert.ToByte('2'),
            Convert.ToByte('0'),
            Convert.ToByte('1'),
            Convert.ToByte('7'),
        };

        /// <summary>
        /// Always 4, the size of an int, and the width of the length field.
        /// </summary>
        private static readonly int MESSAGELENTHBYTES = Marshal.SizeOf(typeof(int));
        private string _messageBody = "";
        private byte[] _messageCache;

        public bool Completed { get; set; }

        public NamedPipeMessage()
        {
            Completed = true;
        }

        /// <summary>
        /// Appends to the body; Completed stays true, so the message can be queued for sending as
        /// it is.
        /// </summary>
        public void PackMessage(string buffer)
        {
            _messageBody += buffer;
        }

        public void PackMessage(byte[] bytes, int offset, int bytesLenth)
        {
            // bytesLenth counts the bytes from offset on; it is not an end index. Completed is
            // cleared first and turns true only when a head sits exactly at offset and the whole
            // frame fits; then just that frame is copied and decoded, and the bytes after it are
            // left to the caller. Example: 20 bytes with a count field of 4 give a 12-byte frame,
            // and the caller advances by GetMessageLenth, also 12.
            if (offset <= bytes.Length)
            {
                Completed = false;
                if (FirstMessageHead(bytes, offset, bytesLenth) == offset &&
                    bytesLenth >= MESSAGEHEAD.Length + MESSAGELENTHBYTES)
                {
                    int lenth = ReadIntFromBytes(bytes, offset + MESSAGEHEAD.Length, MESSAGELENTHBYTES);
                    int bytesLenthExpected = MESSAGEHEAD.Length + MESSAGELENTHBYTES + lenth;
                    if (bytesLenth >= bytesLenthExpected)
                    {
                        ResizeAndFillCache(bytes, offset, bytesLenthExpected);
                        CheckTheMessageCache();
                    }
                }
            }
        }

        public string UnpackMessage()
        {
            if (Completed) return _messageBody;
            else return "";
        }

        public void AppendMessage(NamedPipeMessage message)
        {
            // Joins only two incomplete messages: the other message's cache is appended to this
            // one, which is then rechecked.
            if (!Completed && !message.Completed)
            {
                ResizeAndFillCache(message._messageCache, 0, message._messageCache.Length);
                CheckTheMessageCache();
            }
        }

        public byte[] GetBytes()
        {
            byte[] bytes = new byte[GetMessageLenth()];

            MESSAGEHEAD.CopyTo(bytes, 0);

            //通讯的message体为utf16 每个字符占用2Bytes
            byte[] lenth = flip(BitConverter.GetBytes(_messageBody.Length * 2));
            lenth.CopyTo(bytes, MESSAGEHEAD.Length);

            byte[] body = Encoding.Unicode.GetBytes(_messageBody);
            body.CopyTo(bytes, MESSAGEHEAD.Length + NamedPipeMessage.MESSAGELENTHBYTES);

            return bytes;
        }

        public int GetCacheLenth()
        {
            if (_messageCache != null) return _messageCache.Length;
            else return 0;
        }

        public int GetMessageLenth()
        {
            // Header bytes plus two bytes per body character; PushTail uses it to step past a
            // parsed frame.
            return MESSAGEHEAD.Length + NamedPipeMessage.MESSAGELENTHBYTES + _messageBody.Length*2;
        }

        protected void ResizeAndFillCache(byte[] bytes, int offset, int bytesLenth)
        {
            if (_messageCache == null)
            {
                _messageCache = new byte[bytesLenth];
                Array.Copy(bytes, offset, _messageCache, 0, bytesLenth);
            }
            else
            {
                int oldLenth = _messageCache.Length;
                Array.Resize(ref _messageCache, oldLenth + bytesLenth);
                Array.Copy(bytes, offset, _messageCache, oldLenth, bytesLenth);
            }
        }

        public bool CheckTheMessageCache() //检查缓存完整性
        {
            // The cache must hold exactly one frame, so a shorter or longer cache leaves Completed
            // false. On a match the body is decoded and the cache is released.
            Completed = false;
            if (_messageCache != null && _messageCache.Length >= MESSAGEHEAD.Length + NamedPipeMessage.MESSAGELENTHBYTES) //长度足够判断
            {
                int msgLenth = ReadIntFromBytes(_messageCache, MESSAGEHEAD.Length, NamedPipeMessage.MESSAGELENTHBYTES);
                int totalLenth = msgLenth + MESSAGEHEAD.Length + NamedPipeMessage.MESSAGELENTHBYTES;
                if (_messageCache.Length == totalLenth)
                {
                    _messageBody = Encoding.Unicode.GetString(_messageCache, MESSAGEHEAD.Length + MESSAGELENTHBYTES,
                        msgLenth);
                    _messageCache = null;
                    Completed = true;
                }
            }
            return Completed;
        }

        /// <summary>
        /// BitConverter works in host order; reversing on big-endian hosts keeps the wire order
        /// little-endian both when writing and when reading.
        /// </summary>
        public static byte[] flip(byte[] bytes)
        {
            if (!BitConverter.IsLittleEndian)
                Array.Reverse(bytes);
            return bytes;
        }

        public static int FirstMessageHead(byte[] bytes, int offset, int bytesLenth)
        {
            // Checks only at offset and scans no further; returns offset on a match, and -1 when
            // fewer than four bytes are given or any byte differs.
            if (bytesLenth < NamedPipeMessage.MESSAGEHEAD.Length) return -1;
            for (int index = 0; index < NamedPipeMessage.MESSAGEHEAD.Length; ++index)
            {
                if (bytes[index + offset] != NamedPipeMessage.MESSAGEHEAD[index])
                {
                    return -1;
                }
            }
            return offset;
        }

        public static int ReadIntFromBytes(byte[] bytes, int offset, int bytesLenth)
        {
            // Returns -1 when the range runs past the array or the width is not 4.
            if (offset + bytesLenth <= bytes.Length && bytesLenth == NamedPipeMessage.MESSAGELENTHBYTES)
            {
                byte[] intBytes = new byte[NamedPipeMessage.MESSAGELENTHBYTES];
                Array.Copy(bytes, offset, intBytes, 0, NamedPipeMessage.MESSAGELENTHBYTES);
                return BitConverter.ToInt32(flip(intBytes), 0);
            }
            return -1;
        }
    }
}
