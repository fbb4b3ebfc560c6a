using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace Zatar.Tests
{
    /// <summary>
    /// A loopback HTTP server at the address App.config gives the client: answers each "METHOD /path" with the
    /// reply set for it (404 otherwise) and records every request as "METHOD /path?query body".
    /// </summary>
    public sealed class FakeZatar : IDisposable
    {
        public const string Url = "http://127.0.0.1:18642/v1";
        public readonly List<string> Requests = new List<string>();
        private readonly Dictionary<string, Tuple<int, string, string[]>> _replies = new Dictionary<string, Tuple<int, string, string[]>>();
        private readonly HttpListener _listener = new HttpListener();
        private readonly Thread _thread;

        public FakeZatar()
        {
            _listener.Prefixes.Add(Url + "/");
            _listener.Start();
            _thread = new Thread(Serve) { IsBackground = true };
            _thread.Start();
        }

        /// <summary>Sets the reply to "METHOD /v1/path"; headers as name, value pairs.</summary>
        public void Reply(string request, int status, string body, params string[] headers)
        {
            lock (_replies) _replies[request] = Tuple.Create(status, body, headers);
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = _listener.GetContext(); }
                catch (Exception) { return; }
                string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                string key = context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath;
                Tuple<int, string, string[]> reply;
                lock (_replies)
                {
                    Requests.Add(key + context.Request.Url.Query + (body.Length > 0 ? " " + body : ""));
                    if (!_replies.TryGetValue(key, out reply)) reply = Tuple.Create(404, "", new string[0]);
                }
                context.Response.StatusCode = reply.Item1;
                for (int i = 0; i + 1 < reply.Item3.Length; i += 2) context.Response.AddHeader(reply.Item3[i], reply.Item3[i + 1]);
                byte[] bytes = Encoding.UTF8.GetBytes(reply.Item2);
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
