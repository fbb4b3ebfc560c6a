using System;
using System.Text;

namespace Seagull.Framework.Utility
{
    /// <summary>
    /// Hides a string (such as stored database credentials) from casual reading as Base64 of its
    /// UTF-8 bytes. It is an encoding, not a cipher.
    /// </summary>
    public static class Base64Encryptor
    {
        public static string Encrypt(string plainText)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(plainText ?? string.Empty));
        }

        public static string Decrypt(string encryptedText)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(encryptedText ?? string.Empty));
        }
    }
}
