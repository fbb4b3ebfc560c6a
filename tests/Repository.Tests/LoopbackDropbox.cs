using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using Seagull.Services.StorageSite.Accounts;
using Seagull.Services.StorageSite.Contracts;

namespace Repository.Tests
{
    /// <summary>
    /// The two services a Dropbox repository talks to, on loopback at the addresses App.config gives: the storage
    /// site holding one authorized Dropbox account ("acct", token "token"), and the Dropbox HTTP API over an
    /// in-memory store of folders and files.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public sealed class LoopbackDropbox : ICloudAccountStorageService, IDisposable
    {
        public const int StoragePort = 18765;
        public const string ApiUrl = "http://127.0.0.1:18766/";
        private readonly ServiceHost _host;
        private readonly HttpListener _listener = new HttpListener();
        private readonly Dictionary<string, byte[]> _files = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
        private readonly HashSet<string> _folders = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        public LoopbackDropbox()
        {
            _host = new ServiceHost(this);
            _host.AddServiceEndpoint(typeof(ICloudAccountStorageService), new NetTcpBinding(), "net.tcp://localhost:" + StoragePort + "/StorageSite");
            _host.Open();
            _listener.Prefixes.Add(ApiUrl);
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public IEnumerable<string> Paths { get { return _files.Keys.Concat(_folders); } }

        private static CloudStorageAccount Account(bool withToken)
        {
            return new CloudStorageAccount(CloudStorageAccountType.Dropbox) { AccountName = "acct", IsAuthenticated = true, AccessToken = withToken ? "token" : null };
        }

        public CloudAccountResponse GetCloudAccount(CloudAccountRequest request) { return new CloudAccountResponse { CloudAccount = Account(false) }; }

        public CloudAccountResponse GetCloudAccountAccessToken(CloudAccountRequest request) { return new CloudAccountResponse { CloudAccount = Account(true) }; }

        public CloudAccountResponse AddCloudAccount(AddCloudAccountRequest request) { throw new NotSupportedException(); }

        public CloudAccountResponse RemoveCloudAccount(CloudAccountRequest request) { throw new NotSupportedException(); }

        public CloudAccountResponse UnAuthorizeCloudAccount(CloudAccountRequest request) { throw new NotSupportedException(); }

        public CloudAccountCollectionResponse GetCloudAccounts(GetStorageAccountsRequest request) { throw new NotSupportedException(); }

        public CloudAccountResponse RenameCloudAccount(RenameCloudAccountRequest request) { throw new NotSupportedException(); }

        private JObject Metadata(string path)
        {
            if (_folders.Contains(path))
                return new JObject { [".tag"] = "folder", ["name"] = path.Substring(path.LastIndexOf('/') + 1), ["path_display"] = path };
            if (_files.ContainsKey(path))
                return new JObject { [".tag"] = "file", ["name"] = path.Substring(path.LastIndexOf('/') + 1), ["path_display"] = path,
                    ["size"] = _files[path].Length, ["server_modified"] = "2026-01-01T00:00:00Z" };
            return null;
        }

        /// <summary>Answers an API call: status and JSON body (null for a missing path, answered with 409).</summary>
        private JToken Answer(string endpoint, JObject arg, byte[] body, out byte[] content)
        {
            content = null;
            string path = arg != null ? (string)arg["path"] : null;
            switch (endpoint)
            {
                case "/2/users/get_current_account":
                    return new JObject { ["name"] = new JObject { ["display_name"] = "Test" } };
                case "/2/files/get_metadata":
                    return Metadata(path);
                case "/2/files/list_folder":
                    var entries = new JArray(Paths.Where(p => p.StartsWith(path + "/", StringComparison.OrdinalIgnoreCase) && p.IndexOf('/', path.Length + 1) < 0).Select(Metadata));
                    return new JObject { ["entries"] = entries, ["has_more"] = false, ["cursor"] = "" };
                case "/2/files/create_folder_v2":
                    _folders.Add(path);
                    return new JObject { ["metadata"] = Metadata(path) };
                case "/2/files/delete_v2":
                    var gone = Metadata(path);
                    foreach (var p in Paths.Where(p => p.Equals(path, StringComparison.OrdinalIgnoreCase) || p.StartsWith(path + "/", StringComparison.OrdinalIgnoreCase)).ToList())
                    {
                        _files.Remove(p);
                        _folders.Remove(p);
                    }
                    return gone == null ? null : new JObject { ["metadata"] = gone };
                case "/2/files/upload":
                    _files[path] = body;
                    return Metadata(path);
                case "/2/files/download":
                    content = _files.ContainsKey(path) ? _files[path] : null;
                    return content == null ? null : Metadata(path);
            }
            return null;
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = _listener.GetContext(); }
                catch (Exception) { return; }
                var request = context.Request;
                byte[] body;
                using (var data = new MemoryStream())
                {
                    request.InputStream.CopyTo(data);
                    body = data.ToArray();
                }
                string argument = request.Headers["Dropbox-API-Arg"] ?? (request.ContentType != null && request.ContentType.StartsWith("application/json") ? Encoding.UTF8.GetString(body) : null);
                byte[] content = null;
                JToken answer;
                lock (_files)
                    answer = request.Headers["Authorization"] != "Bearer token" ? null
                        : Answer(request.Url.AbsolutePath, argument == null || argument == "null" ? null : JObject.Parse(argument), body, out content);
                context.Response.StatusCode = answer == null ? 409 : 200;
                byte[] reply = content ?? Encoding.UTF8.GetBytes(answer == null ? "{\"error_summary\":\"path/not_found/\"}" : answer.ToString());
                context.Response.OutputStream.Write(reply, 0, reply.Length);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            _listener.Close();
            _host.Close();
        }
    }
}
