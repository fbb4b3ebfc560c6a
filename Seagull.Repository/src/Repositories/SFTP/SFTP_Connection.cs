using System;
using System.Collections.Generic;
using Renci.SshNet;
using Renci.SshNet.Sftp;
using SBSftpCommon;

namespace Seagull.Repository.Repositories.SFTP
{
    /// <summary>
    /// Opens an SFTP session for an sftp:// address with the repository settings: the user from the settings
    /// or the address, a password and/or a private key file, and the port.
    /// </summary>
    internal static class SFTP_Connection
    {
        internal const int AttributeSize = 1, AttributeATime = 64, AttributeMTime = 128, AttributeCTime = 256;

        public static SftpClient Open(Uri uri, RepositorySettings settings)
        {
            AuthorizationSettings auth = settings == null ? null : settings.Authorization;
            string user = auth != null && !string.IsNullOrEmpty(auth.UserName) ? auth.UserName : Uri.UnescapeDataString(uri.UserInfo.Split(':')[0]);
            int port = uri.Port > 0 ? uri.Port : settings != null && settings.Connection != null && settings.Connection.Port > 0 ? settings.Connection.Port : 22;

            var methods = new List<AuthenticationMethod>();
            if (auth != null && !string.IsNullOrEmpty(auth.PublicKeyFile))
            {
                var key = auth.Password != null && auth.Password.Value.Length > 0
                    ? new PrivateKeyFile(auth.PublicKeyFile, auth.Password.Value) : new PrivateKeyFile(auth.PublicKeyFile);
                methods.Add(new PrivateKeyAuthenticationMethod(user, key));
            }
            else
            {
                methods.Add(new PasswordAuthenticationMethod(user, auth != null && auth.Password != null ? auth.Password.Value : string.Empty));
            }

            var connection = new ConnectionInfo(uri.Host, port, user, methods.ToArray());
            if (settings != null && settings.Connection != null && settings.Connection.Timeout > 0)
            {
                connection.Timeout = TimeSpan.FromMilliseconds(settings.Connection.Timeout);
            }
            var client = new SftpClient(connection);
            client.Connect();
            return client;
        }

        /// <summary>The remote path of the address, unescaped.</summary>
        public static string RemotePath(Uri uri)
        {
            string path = Uri.UnescapeDataString(uri.AbsolutePath);
            return path.Length > 1 ? path.TrimEnd('/') : "/";
        }

        public static TElSftpFileAttributes ToAttributes(ISftpFile file)
        {
            return new TElSftpFileAttributes
            {
                Size = file.Attributes.Size,
                ATime = file.Attributes.LastAccessTime,
                MTime = file.Attributes.LastWriteTime,
                IncludedAttributes = AttributeSize | AttributeATime | AttributeMTime
            };
        }

        /// <summary>Sets the access and modification times that the attributes carry; SFTP keeps no creation time.</summary>
        public static void SetAttributes(SftpClient client, string path, TElSftpFileAttributes attributes)
        {
            if (attributes.IsAttributeIncluded(AttributeMTime))
            {
                client.SetLastWriteTime(path, attributes.MTime);
            }
            if (attributes.IsAttributeIncluded(AttributeATime))
            {
                client.SetLastAccessTime(path, attributes.ATime);
            }
        }
    }
}
