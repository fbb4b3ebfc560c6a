/*
 * Describes an SFTP target by host, user, port and optional public key file, and builds from it
 * the RepositorySettings used to connect. It also tells whether a path uses SFTP and whether two
 * targets point at the same place.
 */
using System;
using System.Xml.Serialization;
using System.ComponentModel;

namespace Seagull.Repository.FileTargets
{
    [Serializable]
    public class SFTPFileSystem : HostedFileSystem
    {
        private const int DefaultSFTPPort = 22;

        public SFTPFileSystem()
            : base()
        {
            // Port starts at 22, the standard SSH port, and PublicKeyFile starts empty, so
            // Settings falls back to the user name checks.
            Port = DefaultSFTPPort;
            PublicKeyFile = String.Empty;
        }

        [XmlAttribute]
        [DefaultValue("")]
        public string PublicKeyFile { get; set; }

        public override string ToString()
        {
            // Port and key file are not shown.
            return string.Format("sftp://{0}@{1}", UserName, Host);
        }

        [XmlIgnore]
        public override RepositorySettings Settings
        {
            get
            {
                 RepositorySettings settings = new RepositorySettings();

                // A non-blank key file sends user, password and key file; otherwise a non-blank
                // user name sends user and password; with neither, Authorization is not assigned.
                if(!string.IsNullOrWhiteSpace(PublicKeyFile))
                {
                    settings.Authorization = new AuthorizationSettings()
                    {
                        UserName = this.UserName,
                        Password = this.Password,
                        PublicKeyFile = this.PublicKeyFile,
                    };
                }
                else if (!string.IsNullOrWhiteSpace(UserName))
                {
                    settings.Authorization = new AuthorizationSettings()
                    {
                        UserName = this.UserName,
                        Password = this.Password,
                    };
                }

                settings.Connection = new ConnectionSettings()
                {
                    Port = this.Port
                };
                return settings;
            }
        }

        public override bool IsCompatiblePath(string path)
        {
            return Path.HasSFTPPrefix(path);
        }

        [XmlIgnore]
        public override string RootPath
        {
            get { return string.Format("{0}{1}/", "sftp://", Host); }
        }

        public override bool IsSameFileSystem(FileSystem fileSystem)
        {
            if (fileSystem is SFTPFileSystem)
            {
                SFTPFileSystem other = fileSystem as SFTPFileSystem;

                // Account, host, port, user and key file must all match, and each text is compared
                // case-sensitively; Password is not compared.
                if(! string.Equals(AccountName, other.AccountName, StringComparison.CurrentCulture))
                {
                    return false;
                }

                if (!string.Equals(Host, other.Host, StringComparison.CurrentCulture))
                {
                    return false;
                }
                if (Port != other.Port)
                {
                    return false;
                }
                if (!string.Equals(UserName, other.UserName, StringComparison.CurrentCulture))
                {
                    return false;
                }
                if (!string.Equals(PublicKeyFile, other.PublicKeyFile))
                {
                    return false;
                }
                return true;
            }
            // Any other type, or null, is never the same.
            return false;
        }        
    }
}
