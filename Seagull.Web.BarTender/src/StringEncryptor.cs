/*
 * Encrypts and decrypts strings with Rijndael in CBC mode. The 256-bit key is derived from a pass
 * phrase with no salt, and the initialization vector is fixed. Encrypt returns the ciphertext as
 * Base64, and Decrypt reverses every step, so both calls need the same pass phrase.
 */
using System;
using System.Text;
using System.IO;
using System.Security.Cryptography;
using System.Web.Configuration;

namespace Seagull.Web.BarTender
{
  public static class StringEncryptor
  {
    private const string initVector = "tu89geji340t89u2";
    /// <summary>
    /// Key size in bits; 256 / 8 gives the 32 key bytes requested from the derivation.
    /// </summary>
    private const int keysize = 256;

    public static string Encrypt(string plainText, string passPhrase)
    {
      byte[] initVectorBytes = Encoding.UTF8.GetBytes(initVector);
      byte[] plainTextBytes = Encoding.UTF8.GetBytes(plainText);

      byte[] keyBytes;
      using (PasswordDeriveBytes deriveBytes = new PasswordDeriveBytes(passPhrase, null))
      {
        // With a null salt, the same pass phrase always yields the same key, which lets Decrypt
        // rebuild it independently.
        keyBytes = deriveBytes.GetBytes(keysize / 8);
      }
      byte[] cipherTextBytes;
      using (RijndaelManaged symmetricKey = new RijndaelManaged())
      {
        // The block size and padding keep RijndaelManaged defaults (128-bit blocks, PKCS7), so the
        // IV string must encode to 16 bytes.
        symmetricKey.Mode = CipherMode.CBC;

        using (ICryptoTransform encryptor = symmetricKey.CreateEncryptor(keyBytes, initVectorBytes))
        {
          using (MemoryStream memoryStream = new MemoryStream())
          {
            using (CryptoStream cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
            {
              cryptoStream.Write(plainTextBytes, 0, plainTextBytes.Length);
              // Writes the padded final block. Without it, the last partial block would be missing
              // from the output. Example: 5 plaintext bytes pad to 16 cipher bytes, which become
              // 24 Base64 characters.
              cryptoStream.FlushFinalBlock();

              // Read before the streams are closed, while the memory stream still holds the
              // complete ciphertext.
              cipherTextBytes = memoryStream.ToArray();

              cryptoStream.Close();
            }
            memoryStream.Close();
          }
        }
      }
      return Convert.ToBase64String(cipherTextBytes);
    }

    public static string Decrypt(string cipherText, string passPhrase)
    {
      byte[] initVectorBytes = Encoding.ASCII.GetBytes(initVector);
      byte[] cipherTextBytes = Convert.FromBase64String(cipherText);

      byte[] keyBytes;
      using (PasswordDeriveBytes deriveBytes = new PasswordDeriveBytes(passPhrase, null))
      {
        keyBytes = deriveBytes.GetBytes(keysize / 8);
      }

      byte[] plainTextBytes;
      int decryptedByteCount = 0;

      using (RijndaelManaged symmetricKey = new RijndaelManaged())
      {
        symmetricKey.Mode = CipherMode.CBC;

        using (ICryptoTransform decryptor = symmetricKey.CreateDecryptor(keyBytes, initVectorBytes))
        {
          using (MemoryStream memoryStream = new MemoryStream(cipherTextBytes))
          {
            using (CryptoStream cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read))
            {
              // Plaintext is never longer than its padded ciphertext, so a buffer of the
              // ciphertext length is large enough.
              plainTextBytes = new byte[cipherTextBytes.Length];

              decryptedByteCount = cryptoStream.Read(plainTextBytes, 0, plainTextBytes.Length);

              cryptoStream.Close();
            }
            memoryStream.Close();
          }
        }
      }

      // Only the returned byte count is decoded, which drops the unused tail of the buffer left
      // after padding was stripped.
      return Encoding.UTF8.GetString(plainTextBytes, 0, decryptedByteCount);
    }
  }
}
