using System;
using System.Text;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Parameters;

namespace QuataVik.Encryption
{
    /// <summary>
    /// Blowfish in ECB mode over UTF-16LE text with a UTF-16LE key; the text must already be a
    /// multiple of 8 characters (the caller pads it).
    /// </summary>
    public class BlowFish
    {
        private readonly byte[] _key;

        public BlowFish(string key)
        {
            _key = Encoding.Unicode.GetBytes(key);
        }

        public string Encipher(string data)
        {
            byte[] bytes = Encoding.Unicode.GetBytes(data);
            BlowfishEngine engine = new BlowfishEngine();
            engine.Init(true, new KeyParameter(_key));
            for (int i = 0; i < bytes.Length; i += engine.GetBlockSize())
            {
                engine.ProcessBlock(bytes, i, bytes, i);
            }
            return Convert.ToBase64String(bytes);
        }
    }
}
