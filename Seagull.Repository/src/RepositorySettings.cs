using System;
using Seagull.Framework.Encryption;

namespace Seagull.Repository
{
    /// <summary>
    /// How a repository is reached: credentials, connection options and library (vault) options.
    /// </summary>
    public class RepositorySettings
    {
        public AuthorizationSettings Authorization { get; set; }

        public ConnectionSettings Connection { get; set; }

        public LibrarianSettings Librarian { get; set; }

        /// <summary>
        /// Settings taken from a URI: the user name and password of its user information, and its port.
        /// </summary>
        public static RepositorySettings FromUri(Uri uri)
        {
            var settings = new RepositorySettings();
            settings.MergeUriSettings(uri);
            return settings;
        }

        /// <summary>
        /// Puts the URI's user information and port into these settings; what the URI lacks is left as it is
        /// (credentials stay empty, not missing).
        /// </summary>
        public void MergeUriSettings(Uri uri)
        {
            if (Authorization == null)
                Authorization = new AuthorizationSettings();
            if (uri == null)
                return;
            if (!string.IsNullOrEmpty(uri.UserInfo))
            {
                string[] parts = uri.UserInfo.Split(new[] { ':' }, 2);
                Authorization.UserName = Uri.UnescapeDataString(parts[0]);
                if (parts.Length > 1)
                    Authorization.Password = new EncryptedString { Value = Uri.UnescapeDataString(parts[1]) };
            }
            if (!uri.IsDefaultPort && uri.Port > 0)
            {
                if (Connection == null)
                    Connection = new ConnectionSettings();
                Connection.Port = uri.Port;
            }
        }
    }

    public class ConnectionSettings
    {
        public ConnectionSettings()
        {
            Port = -1;
            Timeout = 10000;
            UsePassiveMode = true;
            CheckCRL = true;
            CheckOCSP = true;
        }

        /// <summary>Server port; -1 takes the protocol's default.</summary>
        public int Port { get; set; }

        public string Server { get; set; }

        /// <summary>FTPS for FTP, HTTPS for WebDAV.</summary>
        public bool UseSecureConnectionIfPossible { get; set; }

        public bool UsePassiveMode { get; set; }

        /// <summary>Milliseconds.</summary>
        public int Timeout { get; set; }

        public bool CheckCRL { get; set; }

        public bool CheckOCSP { get; set; }
    }
}
