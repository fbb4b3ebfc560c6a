using System;
using System.IO;
using System.Net;
using System.Threading;

namespace Seagull.Repository.Repositories.Ftp
{
    /// <summary>
    /// FtpWebRequest set up from the repository settings (credentials, FTPS, passive mode, port, timeout),
    /// and sending it so that a cancellation token aborts it.
    /// </summary>
    internal static class FtpUtilities
    {
        /// <summary>
        /// The absolute form of an FTP address; the port from the connection settings applies when the
        /// address gives none.
        /// </summary>
        public static string NormalizePath(string path, ConnectionSettings connection)
        {
            var builder = new UriBuilder(new Uri(path));
            if (connection != null && connection.Port > 0 && new Uri(path).IsDefaultPort)
            {
                builder.Port = connection.Port;
            }
            return builder.Uri.ToString();
        }

        public static bool IsSameAuthority(Uri first, Uri second)
        {
            return string.Equals(first.Scheme, second.Scheme, StringComparison.OrdinalIgnoreCase)
                && string.Equals(first.Host, second.Host, StringComparison.OrdinalIgnoreCase)
                && first.Port == second.Port;
        }

        public static FtpWebRequest CreateFTPWebRequest(string uri, string method, RepositorySettings settings)
        {
            ConnectionSettings connection = settings == null ? null : settings.Connection;
            var request = (FtpWebRequest)WebRequest.Create(NormalizePath(uri, connection));
            request.Method = method;
            request.KeepAlive = false;
            if (settings != null && settings.Authorization != null && !string.IsNullOrEmpty(settings.Authorization.UserName))
            {
                request.Credentials = new NetworkCredential(settings.Authorization.UserName,
                    settings.Authorization.Password == null ? string.Empty : settings.Authorization.Password.Value);
            }
            if (connection != null)
            {
                request.EnableSsl = connection.UseSecureConnectionIfPossible;
                request.UsePassive = connection.UsePassiveMode;
                request.Timeout = connection.Timeout;
            }
            return request;
        }

        public static FtpWebResponse SendFTPRequest(FtpWebRequest request, CancellationToken? cancelToken)
        {
            using (Abort(request, cancelToken))
            {
                return (FtpWebResponse)request.GetResponse();
            }
        }

        public static FtpWebResponse GetResponse(FtpWebRequest request, CancellationToken? cancelToken)
        {
            return SendFTPRequest(request, cancelToken);
        }

        public static Stream GetRequestStream(FtpWebRequest request, CancellationToken? cancelToken)
        {
            using (Abort(request, cancelToken))
            {
                return request.GetRequestStream();
            }
        }

        public static Stream GetResponseStream(FtpWebRequest request, CancellationToken? cancelToken)
        {
            return SendFTPRequest(request, cancelToken).GetResponseStream();
        }

        public static string GetResponseString(FtpWebRequest request, CancellationToken? cancelToken)
        {
            using (var reader = new StreamReader(GetResponseStream(request, cancelToken)))
            {
                return reader.ReadToEnd();
            }
        }

        private static IDisposable Abort(FtpWebRequest request, CancellationToken? cancelToken)
        {
            if (!cancelToken.HasValue)
            {
                return null;
            }
            cancelToken.Value.ThrowIfCancellationRequested();
            return cancelToken.Value.Register(request.Abort);
        }
    }
}
