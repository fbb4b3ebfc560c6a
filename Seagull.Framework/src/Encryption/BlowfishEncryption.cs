namespace Seagull.Framework.Encryption
{
    using Org.BouncyCastle.Crypto.Engines;
    using Org.BouncyCastle.Crypto.Parameters;

    /// <summary>
    /// Blowfish with the given key (BouncyCastle's engine).
    /// </summary>
    public class BlowfishEncryption
    {
        private readonly byte[] _key;

        public BlowfishEncryption(byte[] key)
        {
            _key = key;
        }

        /// <summary>
        /// Decrypts each whole 8-byte block on its own (ECB, no padding removed); trailing bytes of
        /// a last partial block are returned as they are.
        /// </summary>
        public byte[] Decrypt_ECB(byte[] data)
        {
            var engine = new BlowfishEngine();
            engine.Init(false, new KeyParameter(_key));
            var result = (byte[])data.Clone();
            for (int offset = 0; offset + 8 <= data.Length; offset += 8)
            {
                engine.ProcessBlock(data, offset, result, offset);
            }
            return result;
        }
    }
}
