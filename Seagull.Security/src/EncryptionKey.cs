/*
 * Holds one named encryption key: its raw bytes, the algorithm it is used with and its creation
 * date. The constructor sets all four values, and each can be changed later through its setter.
 */
using System;

namespace Seagull.Security
{
    public class EncryptionKey
    {
        private EncryptionAlgorithm _algorithm;

        private byte[] _encryptionKey;

        private DateTime _creationDate = DateTime.MinValue;

        private string _encryptionKeyName = string.Empty;

        /// <summary>
        /// Gives the key size in bits from the byte count, so a 32-byte key gives 256. It needs Key
        /// to be set, because a null array throws here.
        /// </summary>
        private int KeyLength
        {
            get
            {
                return _encryptionKey.Length * 8;
            }
        }

        public EncryptionAlgorithm Algorithm
        {
            get
            {
                return _algorithm;
            }
            set
            {
                _algorithm = value;
            }
        }

        public DateTime CreationDate
        {
            get
            {
                return _creationDate;
            }
            set
            {
                _creationDate = value;
            }
        }

        public string EncryptionKeyName
        {
            get
            {
                return _encryptionKeyName;
            }
            set
            {
                _encryptionKeyName = value;
            }
        }

        /// <summary>
        /// The array is stored and returned as the same object, so a change made through any holder
        /// of it changes this key as well.
        /// </summary>
        public byte[] Key
        {
            get
            {
                return _encryptionKey;
            }
            set
            {
                _encryptionKey = value;
            }
        }

        public EncryptionKey(string encryptionKeyName, DateTime creationDate, byte[] key, EncryptionAlgorithm algorithm)
        {
            EncryptionKeyName = encryptionKeyName;
            CreationDate = creationDate;
            Key = key;
            Algorithm = algorithm;
        }
    }
}
