/*
 * Holds the connection settings shared by the FTP, SFTP and WebDAV accounts: host, user name,
 * password, timeout and port. Each subclass may override these defaults in its own constructor.
 */
#region

using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;

using Seagull.Framework.Encryption;

#endregion

namespace Seagull.Services.StorageSite.Accounts
{
    [Serializable]
    public abstract class HostedStorageAccount : StorageAccount
    {
        private const int DefaultPort = -1;

        public HostedStorageAccount()
        {
            Host = string.Empty;
            UserName = string.Empty;
            // Starting with an empty EncryptedString gives ShouldSerializePassword an object to
            // inspect on a new account.
            Password = new EncryptedString();
            Timeout = 10000;
            // A port of -1 matches the DefaultValue on Port, so it is left out of XML. Each
            // subclass shown replaces it with its protocol's port.
            Port = DefaultPort;
        }

        [DefaultValue("")]
        [DataMember]
        [XmlAttribute("Host")]
        public string Host { get; set; }

        [DefaultValue("")]
        [DataMember]
        [XmlAttribute("UserName")]
        public string UserName { get; set; }

        [DataMember]
        [XmlElement("Password")]
        public EncryptedString Password { get; set; }

        public bool ShouldSerializePassword()
        {
            // The Password element is left out of XML while its SecureValue is empty.
            return (Password.SecureValue.Length != 0);
        }


        [DefaultValue(10000)]
        [DataMember]
        [XmlAttribute("Timeout")]
        public int Timeout { get; set; }

        [DefaultValue(DefaultPort)]
        [DataMember]
        [XmlAttribute("Port")]
        public int Port { get; set; }
    }
}
