using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Seagull.Framework.Collections;
using Seagull.Framework.Encryption;

namespace Seagull.Repository.FileTargets
{
    /// <summary>
    /// Where a file target lives (local disk, library, FTP, SFTP, WebDAV, Dropbox, or a variable naming one),
    /// and the repository settings that reach it.
    /// </summary>
    [Serializable]
    public abstract class FileSystem
    {
        [XmlIgnore]
        public virtual RepositorySettings Settings
        {
            get { return new RepositorySettings(); }
        }

        /// <summary>True while the file system is still a variable that names another.</summary>
        [XmlIgnore]
        public virtual bool IsUnresolvedFileSystem
        {
            get { return false; }
        }

        [XmlIgnore]
        public abstract string RootPath { get; }

        public abstract bool IsCompatiblePath(string path);

        public virtual bool IsSameFileSystem(FileSystem fileSystem)
        {
            return fileSystem != null && fileSystem.GetType() == GetType();
        }

        /// <summary>The file system with variables resolved; only a variable file system changes.</summary>
        public virtual FileSystem Substitute(DynamicConcurrentDictionary variableDictionary)
        {
            return this;
        }
    }

    [Serializable]
    public abstract class AccountNamedFileSystem : FileSystem
    {
        protected AccountNamedFileSystem()
        {
            AccountName = string.Empty;
        }

        [XmlAttribute]
        public string AccountName { get; set; }
    }

    [Serializable]
    public abstract class HostedFileSystem : AccountNamedFileSystem
    {
        const int DefaultPort = -1;

        protected HostedFileSystem()
        {
            UserName = string.Empty;
            Password = new EncryptedString();
            Timeout = 10000;
            Port = DefaultPort;
        }

        [XmlAttribute, DefaultValue("")]
        public string Host { get; set; }

        [XmlAttribute, DefaultValue("")]
        public string UserName { get; set; }

        [XmlElement]
        public EncryptedString Password { get; set; }

        [XmlAttribute, DefaultValue(10000)]
        public int Timeout { get; set; }

        [XmlAttribute, DefaultValue(DefaultPort)]
        public int Port { get; set; }

        public bool ShouldSerializePassword()
        {
            return Password.SecureValue.Length != 0;
        }
    }

    [Serializable]
    public class FTPFileSystem : HostedFileSystem
    {
        private const int DefaultFTPPort = 21;

        public FTPFileSystem()
        {
            AnonymousEnabled = false;
            UseSecuredFTP = false;
            Port = DefaultFTPPort;
            UsePassiveMode = false;
        }

        [XmlAttribute, DefaultValue(false)]
        public bool AnonymousEnabled { get; set; }

        [XmlAttribute, DefaultValue(false)]
        public bool UseSecuredFTP { get; set; }

        [XmlAttribute, DefaultValue(false)]
        public bool UsePassiveMode { get; set; }

        public override string ToString()
        {
            return string.Format("ftp://{0}@{1}", UserName, Host);
        }

        /// <summary>Credentials unless the site is anonymous; FTPS, passive mode, port and timeout.</summary>
        [XmlIgnore]
        public override RepositorySettings Settings
        {
            get
            {
                var settings = new RepositorySettings();
                if (!AnonymousEnabled && !string.IsNullOrWhiteSpace(UserName))
                {
                    settings.Authorization = new AuthorizationSettings { UserName = UserName, Password = Password };
                }
                settings.Connection = new ConnectionSettings
                {
                    Server = Host,
                    Port = Port,
                    UseSecureConnectionIfPossible = UseSecuredFTP,
                    UsePassiveMode = UsePassiveMode,
                    Timeout = Timeout
                };
                return settings;
            }
        }

        public override bool IsCompatiblePath(string path)
        {
            return Path.HasFTPPrefix(path);
        }

        [XmlIgnore]
        public override string RootPath
        {
            get { return string.Format("ftp://{0}/", Host); }
        }

        public override bool IsSameFileSystem(FileSystem fileSystem)
        {
            var other = fileSystem as FTPFileSystem;
            return other != null && string.Equals(AccountName, other.AccountName) && string.Equals(Host, other.Host)
                && Port == other.Port && string.Equals(UserName, other.UserName);
        }
    }

    [Serializable]
    public class DropboxFileSystem : AccountNamedFileSystem
    {
        public override string ToString()
        {
            return $"Dropbox://{AccountName}";
        }

        public override bool IsCompatiblePath(string path)
        {
            return Path.HasDropboxPrefix(path);
        }

        [XmlIgnore]
        public override string RootPath
        {
            get { return string.Format("dropbox://{0}/", AccountName); }
        }

        public override bool IsSameFileSystem(FileSystem fileSystem)
        {
            var other = fileSystem as DropboxFileSystem;
            return other != null && string.Equals(AccountName, other.AccountName);
        }
    }

    [Serializable]
    public class LibrarianFileSystem : FileSystem
    {
        public override string ToString()
        {
            return "lib:";
        }

        public override bool IsCompatiblePath(string path)
        {
            return Path.HasLibPrefix(path);
        }

        [XmlIgnore]
        public override string RootPath
        {
            get { return "lib://"; }
        }
    }
}
