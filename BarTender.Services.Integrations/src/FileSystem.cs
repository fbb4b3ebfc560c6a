using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Seagull.Framework.Encryption;

namespace BarTender.Services.Integrations
{
    /// <summary>
    /// Base of every file system that FileTarget can hold; XML picks the concrete type by element
    /// name, so each subclass needs a public parameterless constructor.
    /// </summary>
    [Serializable]
    public abstract class FileSystem
    {
        public FileSystem()
        {
        }
    }

    [Serializable]
    public abstract class AccountNamedFileSystem : FileSystem
    {
        public AccountNamedFileSystem()
        {
            // Starts empty rather than null, so an unset account name still round-trips as an
            // empty attribute.
            AccountName = string.Empty;
        }
        /// <summary>
        /// The name of the librarian account (or library) itself.
        /// </summary>
        [XmlAttribute]
        public string AccountName { get; set; }
    }

    [Serializable]
    public abstract class HostedFileSystem : AccountNamedFileSystem
    {
        /// <summary>
        /// -1 means no explicit port; SFTP and FTP replace it with 22 and 21 in their own
        /// constructors.
        /// </summary>
        const int DefaultPort = -1;
        public HostedFileSystem()
        {
            UserName = string.Empty;
            // Password is never null after construction, which ShouldSerializePassword depends on.
            Password = new EncryptedString();
            // Milliseconds, matching DefaultValue(10000), so a default timeout is left out of the
            // XML.
            Timeout = 10000;
            Port = DefaultPort;
        }

        /// <summary>
        /// The Host computer for the FTP connection.
        /// </summary>
        [XmlAttribute, DefaultValue("")]
        public string Host { get; set; }

        /// <summary>
        /// The user account that is connecting ot the FTP itself.
        /// </summary>
        [XmlAttribute, DefaultValue("")]
        public string UserName { get; set; }

        /// <summary>
        /// The password for that user account on the FTP system.
        /// </summary>
        [XmlElement]
        public EncryptedString Password { get; set; }

        /// <summary>
        /// Specify when the operation should timeout.
        /// </summary>
        [XmlAttribute, DefaultValue(10000)]
        public int Timeout { get; set; }

        /// <summary>
        /// The port number to use when connecting to the FTP server.
        /// </summary>
        [XmlAttribute, DefaultValue(DefaultPort)]
        public int Port { get; set; }

        /// <summary>
        /// Drops the Password element when the secure value is empty; it throws if Password was set
        /// to null.
        /// </summary>
        public bool ShouldSerializePassword()
        {
            return Password.SecureValue.Length != 0;
        }
    }

    [Serializable]
    public class SFTPFileSystem : HostedFileSystem
    {
        private const int DefaultSFTPPort = 22;
        /// <summary>
        /// Runs after the base constructor, so Port ends as 22 here while the DefaultValue
        /// attribute still says -1; 22 is therefore always written to XML.
        /// </summary>
        public SFTPFileSystem()
        {
            //Override the defaults from the parent class.
            Port = DefaultSFTPPort;
            PublicKeyFile = string.Empty;
        }

        /// <summary>
        /// Specifies the public key to be used for the transfer.
        /// </summary>
        [XmlAttribute, DefaultValue("")]
        public string PublicKeyFile { get; set; }

        public override string ToString()
        {
            return string.Format("sftp://{0}@{1}", UserName, Host);
        }
    }

    [Serializable]
    public class FTPFileSystem : HostedFileSystem
    {
        private const int DefaultFTPPort = 21;

        /// <summary>
        /// Port 21 differs from DefaultValue(-1), so it is always serialized, the same as for SFTP.
        /// </summary>
        public FTPFileSystem()
        {
            AnonymousEnabled = false;
            UseSecuredFTP = false;
            Port = DefaultFTPPort;
            UsePassiveMode = false;
        }

        /// <summary>
        /// This property is used to indicate whether the connection to the FTP is anonymous or not.
        /// </summary>
        [XmlAttribute, System.ComponentModel.DefaultValue(false)]
        public bool AnonymousEnabled { get; set; }

        /// <summary>
        /// Should we enable SSL for this FTP connection?
        /// </summary>
        [XmlAttribute, System.ComponentModel.DefaultValue(false)]
        public bool UseSecuredFTP { get; set; }

        /// <summary>
        /// Should we use PASSIVE mode for this FTP connection.
        /// </summary>
        [XmlAttribute, DefaultValue(false)]
        public bool UsePassiveMode { get; set; }

        public override string ToString()
        {
            return string.Format("ftp://{0}@{1}", UserName, Host);
        }
    }
}
