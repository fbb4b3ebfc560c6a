/*
 * Describes a WebDAV file target identified by host, port, account and user, and serialises it as
 * XML attributes. The Settings property turns these values into a new RepositorySettings object on
 * every read, carrying credentials, server and certificate-check options. RootPath and ToString
 * both render the host as a webdav-prefixed root, and IsSameFileSystem decides whether two targets
 * reach the same place. The constructor defaults match the DefaultValue attributes, so
 * XmlSerializer writes these attributes only when they differ from the defaults.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Seagull.Repository.FileTargets
{
    [Serializable]
    public class WebDavFileSystem : HostedFileSystem
    {
        const int DefaultWebDavPort = 80;

        /// <summary>
        /// Derived from the other properties and rebuilt on each get, so it is kept out of the XML
        /// and changes to the returned object are not stored back.
        /// </summary>
        [XmlIgnore]
        public override RepositorySettings Settings
        {
            get
            {
                RepositorySettings settings = new RepositorySettings();

                // Credentials are attached only when UserName has non-whitespace text; otherwise
                // an empty AuthorizationSettings is still supplied, so Authorization is never
                // null.
                if (!string.IsNullOrWhiteSpace(this.UserName))
                {
                    settings.Authorization = new AuthorizationSettings { UserName = this.UserName, Password = this.Password };
                }
                else
                {
                    settings.Authorization = new AuthorizationSettings();
                }

                // Port is not carried into the connection settings; only the host becomes the
                // server.
                settings.Connection = new ConnectionSettings { UseSecureConnectionIfPossible = this.UseSecureConnection, Server = this.Host, CheckCRL = this.CheckCRL, CheckOCSP = this.CheckOCSP };
                return settings;
            }
        }

        /// <summary>
        /// Accepts any path with the webdav prefix, regardless of host.
        /// </summary>
        public override bool IsCompatiblePath(string path)
        {
            return Path.HasWebDavPrefix(path);
        }

        /// <summary>
        /// Port 80 and plain connections are the defaults, with both certificate revocation checks
        /// on.
        /// </summary>
        public WebDavFileSystem()
            : base ()
        {
            UseSecureConnection = false;
            Port = DefaultWebDavPort;
            CheckCRL = true;
            CheckOCSP = true;
        }

        [DefaultValue(false)]
        [XmlAttribute]
        public bool UseSecureConnection
        {
            get;
            set;
        }

        [XmlAttribute]
        [DefaultValue(true)]
        public bool CheckOCSP
        {
            get;
            set;
        }

        [XmlAttribute]
        [DefaultValue(true)]
        public bool CheckCRL
        {
            get;
            set;
        }

        #region Properties

        [XmlIgnore]
        public override string RootPath
        {
            get
            {
                return String.Format("{0}{1}/", "webdav://", Host);
            }
        }


        #endregion

        #region Methods

        /// <summary>
        /// Two targets match only if both are WebDAV and agree on AccountName, Host, Port, UserName
        /// and UseSecureConnection. String comparisons are case-sensitive, so hosts differing only
        /// in letter case do not match. Password and the CRL/OCSP flags are ignored.
        /// </summary>
        public override bool IsSameFileSystem(FileSystem fileSystem)
        {
            if (fileSystem is WebDavFileSystem)
            {
                WebDavFileSystem _fileSystem = fileSystem as WebDavFileSystem;

                if (!string.Equals(this.AccountName, _fileSystem.AccountName, StringComparison.CurrentCulture))
                {
                    return false;
                }

                if (!string.Equals(this.Host, _fileSystem.Host, StringComparison.CurrentCulture))
                {
                    return false;
                }

                if (this.Port != _fileSystem.Port)
                {
                    return false;
                }


                if (!string.Equals(this.UserName, _fileSystem.UserName, StringComparison.CurrentCulture))
                {
                    return false;
                }

                if (this.UseSecureConnection != _fileSystem.UseSecureConnection)
                {
                    return false;
                }

                return true;
            }
            else
            {
                return false;
            }
        }

        public override string ToString()
        {
            return String.Format("webdav://{0}/", Host);
        }

        #endregion
    }
}
