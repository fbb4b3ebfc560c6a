using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using Seagull.Security;
using Xunit;

namespace Security.Tests
{
    public class EncryptionKeyTests
    {
        private static byte[] Encrypt(byte[] key, string value, out byte[] iv)
        {
            using (var aes = Aes.Create())
            {
                aes.Key = key;
                iv = aes.IV;
                using (var encryptor = aes.CreateEncryptor())
                {
                    var bytes = Encoding.UTF8.GetBytes(value);
                    return encryptor.TransformFinalBlock(bytes, 0, bytes.Length);
                }
            }
        }

        private static string Decrypt(byte[] key, byte[] iv, byte[] data)
        {
            using (var aes = Aes.Create())
            using (var decryptor = aes.CreateDecryptor(key, iv))
            {
                return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, 0, data.Length));
            }
        }

        [Fact]
        public void SettingsValueEncryptsWithTheNamedKeyAndDecryptsWithItsStoredCopy()
        {
            var created = new EncryptionKeyElement("Plant key", "line 3");
            Assert.Equal(EncryptionAlgorithm.AES.ToString(), created.Method);
            var key = Convert.FromBase64String(created.KeyData);
            Assert.Equal(32, key.Length);
            byte[] iv;
            var secret = Encrypt(key, "Password=labels", out iv);

            // The key as stored in the settings file and read back.
            var doc = new XmlDocument();
            var stored = new EncryptionKeyElement(created.ToXml(doc));
            Assert.Equal("Password=labels", Decrypt(Convert.FromBase64String(stored.KeyData), iv, secret));

            // The same name derives the same key; another name does not.
            Assert.Equal(created.KeyData, new EncryptionKeyElement("Plant key", "").KeyData);
            var other = Convert.FromBase64String(new EncryptionKeyElement("Other key", "").KeyData);
            string wrong = null;
            try { wrong = Decrypt(other, iv, secret); } catch (CryptographicException) { }
            Assert.NotEqual("Password=labels", wrong);
        }
    }
}
