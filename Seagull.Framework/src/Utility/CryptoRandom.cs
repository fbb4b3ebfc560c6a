/*
 * Random number source that fills an 80-byte buffer from RNGCryptoServiceProvider and hands the
 * bytes out in order. The whole buffer is refilled when a request would run past its end.
 */
using System;
using System.Security.Cryptography;

namespace Seagull.Framework.Utility
{
    public class CryptoRandom
    {
        private byte[] _randomBytes;
        private int _index;
        private RNGCryptoServiceProvider _cryptoServiceProvider;

        public CryptoRandom()
        {
            _randomBytes = new byte[80];
            _cryptoServiceProvider = new RNGCryptoServiceProvider();
            _cryptoServiceProvider.GetBytes(_randomBytes);
            _index = 0;
        }

        /// <summary>
        /// Leftover bytes are discarded on refill; for example, at index 78 a 4-byte read refills
        /// the buffer and starts again at 0.
        /// </summary>
        private void CheckBuffer(int size)
        {
            if (_index + size > _randomBytes.Length)
            {
                _cryptoServiceProvider.GetBytes(_randomBytes);
                _index = 0;
            }
        }

        public bool NextBool()
        {
            return (Next() & 1) != 0;
        }

        public byte NextByte()
        {
            CheckBuffer(1);
            return _randomBytes[_index++];
        }

        public int Next()
        {
            CheckBuffer(4);
            int value = BitConverter.ToInt32(_randomBytes, _index);
            _index += 4;
            // Clearing the sign bit keeps results in the range 0 to int.MaxValue.
            return value & int.MaxValue;
        }

        public int Next(int maxValue)
        {
            if (maxValue == 0)
            {
                return 0;
            }
            return Next() % maxValue;
        }

        /// <summary>
        /// The result lies in minValue to maxValue - 1. For example, Next(5, 10) gives Next() % 5 +
        /// 5, which is 5 to 9. An empty or reversed range returns minValue.
        /// </summary>
        public int Next(int minValue, int maxValue)
        {
            int range = maxValue - minValue;
            if (range <= 0)
            {
                return minValue;
            }
            return Next() % range + minValue;
        }

        public double NextDouble()
        {
            return Next() / (double)int.MaxValue;
        }
    }
}
