namespace Seagull.Framework.Encryption
{
    using System;
    using System.IO;
    using System.Runtime.CompilerServices;
    using System.Security;
    using System.Security.Cryptography;
    using System.Text;
    using System.Xml;
    using System.Xml.Schema;
    using System.Xml.Serialization;

    /// <summary>
    /// A password held in memory as text and written to XML (XmlSerializer and DataContract alike)
    /// only encrypted: Base64 of a random 16-byte IV followed by the AES-256-CBC cipher text of the
    /// UTF-8 value. The key is the same on every machine, so a file or message written on one
    /// machine reads on another. An empty value is written as an empty element.
    /// </summary>
    [Serializable]
    public class EncryptedString : IXmlSerializable
    {
        private static readonly byte[] Key = new SHA256Managed().ComputeHash(Encoding.UTF8.GetBytes(typeof(EncryptedString).FullName));

        /// <summary>Writers that currently write every encrypted value as an empty element.</summary>
        private static readonly ConditionalWeakTable<XmlWriter, object> HiddenWriters = new ConditionalWeakTable<XmlWriter, object>();

        private string _value = string.Empty;

        public EncryptedString()
        {
        }

        /// <summary>
        /// The plain text; null is kept as empty.
        /// </summary>
        public string Value
        {
            get { return _value; }
            set { _value = value ?? string.Empty; }
        }

        /// <summary>
        /// A read-only copy of the value.
        /// </summary>
        public SecureString SecureValue
        {
            get
            {
                var secure = new SecureString();
                foreach (char c in _value)
                {
                    secure.AppendChar(c);
                }
                secure.MakeReadOnly();
                return secure;
            }
        }

        /// <summary>
        /// While hidden, every EncryptedString written through this writer leaves its element empty,
        /// so the output does not change with the random IV (used for checksums).
        /// </summary>
        public static void SetHideValue(bool hide, XmlWriter writer)
        {
            HiddenWriters.Remove(writer);
            if (hide)
            {
                HiddenWriters.Add(writer, null);
            }
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Reads the element the reader stands on and leaves the reader after it.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            reader.MoveToContent();
            string text = reader.ReadElementContentAsString();
            _value = text.Length == 0 ? string.Empty : Decrypt(Convert.FromBase64String(text));
        }

        public void WriteXml(XmlWriter writer)
        {
            object hidden;
            if (_value.Length > 0 && !HiddenWriters.TryGetValue(writer, out hidden))
            {
                writer.WriteString(Convert.ToBase64String(Encrypt(_value)));
            }
        }

        private static byte[] Encrypt(string value)
        {
            using (var aes = Aes.Create())
            using (var stream = new MemoryStream())
            {
                aes.Key = Key;
                aes.GenerateIV();
                stream.Write(aes.IV, 0, aes.IV.Length);
                using (var crypto = new CryptoStream(stream, aes.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    byte[] plain = Encoding.UTF8.GetBytes(value);
                    crypto.Write(plain, 0, plain.Length);
                }
                return stream.ToArray();
            }
        }

        private static string Decrypt(byte[] data)
        {
            using (var aes = Aes.Create())
            {
                aes.Key = Key;
                byte[] iv = new byte[16];
                Array.Copy(data, iv, iv.Length);
                aes.IV = iv;
                using (var decryptor = aes.CreateDecryptor())
                {
                    return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, 16, data.Length - 16));
                }
            }
        }
    }
}
