/*
 * Holds one encryption key entry and converts it to and from an EncryptionKey XML element. Setting
 * the key name derives the key data from it. The XML constructor instead keeps the key data stored
 * in the element text, so loading never derives a key again. ToXml writes back the attributes the
 * XML constructor reads, except Password.
 */
using System;
using System.Xml;
using System.Security.Cryptography;

namespace Seagull.Security
{
    /// <summary>
    /// Used to retrieve either an EncryptionKey to store into the registry, or to hold on to one that comes from the registry.
    /// </summary>
    public class EncryptionKeyElement
    {
        private Boolean _primary = false;
        private string _method = string.Empty;
        private string _creationDate = string.Empty;
        private string _keyData = string.Empty;
        private string _encryptionKeyName = string.Empty;
        private string _comments = string.Empty;

        public EncryptionKeyElement()
        {
        }

        /// <summary>
        /// Assigning EncryptionKeyName derives KeyData from the name. The key starts inactive and
        /// is stamped with the local time in the current culture's format.
        /// </summary>
        public EncryptionKeyElement(string encryptionKeyName, string comments)
        {
            EncryptionKeyName = encryptionKeyName;
            Comments = comments;
            Method = EncryptionAlgorithm.AES.ToString();
            CreationDate = DateTime.Now.ToString();
            IsActiveKey = false;
        }

        public EncryptionKeyElement(XmlNode elementNode)
        {
            // Method and CreationDate must be present, because a missing attribute gives null and
            // reading its Value throws.
            _method = elementNode.Attributes["Method"].Value;
            _creationDate = elementNode.Attributes["CreationDate"].Value;
            XmlAttribute attribute = elementNode.Attributes["Password"];
            if (attribute != null)
            {
                _encryptionKeyName = attribute.Value;
            }

            // Name is read after Password, so Name wins when both are present, and only Name is
            // written back by ToXml.
            attribute = elementNode.Attributes["Name"];
            if (attribute != null)
            {
                _encryptionKeyName = attribute.Value;
            }

            attribute = elementNode.Attributes["Comments"];
            if (attribute != null)
            {
                _comments = attribute.Value;
            }

            attribute = elementNode.Attributes["Primary"];
            if (attribute != null)
            {
                // Only the exact text "True" counts, which is what bool.ToString writes in ToXml,
                // so "true" reads as false.
                _primary = attribute.Value.Equals("True");
            }

            attribute = elementNode.Attributes["IsActiveKey"];
            // A missing attribute means inactive. Convert.ToBoolean accepts true or false in any
            // case and throws on other text.
            IsActiveKey = attribute != null && Convert.ToBoolean(attribute.Value) ? true : false; 

            // Fields are set directly rather than through EncryptionKeyName, so the stored key
            // data is not overwritten by a derived key.
            _keyData = elementNode.InnerText;
        }

        public string Method
        {
            get { return _method; }
            set { _method = value; }
        }

        public string CreationDate
        {
            get { return _creationDate; }
            set { _creationDate = value; }
        }

        public bool Primary
        {
            get { return _primary; }
            set { _primary = value; }
        }

        public string KeyData
        {
            get { return _keyData; }
            set { _keyData = value; }
        }

        public string EncryptionKeyName
        {
            get { return _encryptionKeyName; }
            // Every assignment replaces KeyData.
            set
            {
                _encryptionKeyName = value;
                KeyData = GetKeyData(_encryptionKeyName);
            }
        }

        public string Comments
        {
            get { return _comments; }
            set { _comments = value; }
        }

        /// <summary>
        /// Returns boolean value for Active Key
        /// </summary>
        public bool IsActiveKey { get;   set; }

        public XmlElement ToXml(XmlDocument doc)
        {
            XmlElement element = doc.CreateElement("EncryptionKey");
            element.SetAttribute("Method", _method);
            element.SetAttribute("CreationDate", _creationDate);
            element.SetAttribute("Name", _encryptionKeyName);
            element.SetAttribute("Comments", _comments);
            element.SetAttribute("IsActiveKey", IsActiveKey.ToString());
            // Primary is omitted when false, which the XML constructor reads back as false.
            if (_primary)
            {
                element.SetAttribute("Primary", _primary.ToString());
            }
            element.InnerText = _keyData;
            return element;
        }

        private string GetKeyData(string password)
        {
            byte[] keyBytes = GetKeyBytes(password);
            return keyBytes == null ? string.Empty : Convert.ToBase64String(keyBytes);
        }

        /// <summary>
        /// Derives a 32-byte (256-bit) key with PBKDF2 from the password and SecurityManager.Salt,
        /// so the same password and salt give the same bytes. A null or empty password gives null,
        /// which GetKeyData turns into an empty string.
        /// </summary>
        private byte[] GetKeyBytes(string password)
        {
            int keySize = 32;
            if (string.IsNullOrEmpty(password))
            {
                return null;
            }

            Rfc2898DeriveBytes rfc2898 = new Rfc2898DeriveBytes(password, SecurityManager.Salt);
            return rfc2898.GetBytes(keySize);
        }
    }
}
