using System;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;

namespace Web.Tests
{
    /// <summary>
    /// The Print Portal served from a copy of 017's site (bin: the site's own build output) by fastcgi-mono-server4 behind nginx on
    /// 127.0.0.1, with an empty System Database made from the site's schema, a document library of a local folder, a
    /// server printer (a raw queue of a CUPS daemon of its own) and the print scheduler on a loopback port.
    /// </summary>
    public class PortalSite : IDisposable
    {
        private readonly Process _fastCgi, _nginx, _cupsd, _scheduler;
        private readonly IDisposable _schedulerHost;
        public readonly string Root, BaseUrl, Spool;

        /// <summary>The portal with the print scheduler program (016) on loopback.</summary>
        public PortalSite() : this(null)
        {
        }

        /// <summary>The portal with a print scheduler the test hosts on the given port.</summary>
        protected PortalSite(Func<int, IDisposable> hostScheduler)
        {
            string repo = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(repo, "Seagull.Web.BarTender")))
                repo = Path.GetDirectoryName(repo.TrimEnd('/'));
            string work = Path.Combine(Path.GetTempPath(), "printportal-" + Guid.NewGuid().ToString("N"));
            Root = Path.Combine(work, "site");
            Copy(Path.Combine(repo, "Seagull.Web.BarTender", "site"), Root);
            Process.Start("ln", "-s " + Path.Combine(repo, "Seagull.Web.BarTender", "site", "bin") + " " + Path.Combine(Root, "bin")).WaitForExit();
            using (var connection = new SQLiteConnection("Data Source=" + Path.Combine(Root, "App_Data", "SystemDatabase.db")))
            {
                connection.Open();
                using (var command = new SQLiteCommand(File.ReadAllText(Path.Combine(Root, "App_Data", "SystemDatabase.sql")), connection))
                    command.ExecuteNonQuery();
            }
            Directory.CreateDirectory(Path.Combine(Root, "documents"));
            Directory.CreateDirectory(Path.Combine(Root, "documents", "Shipping"));
            foreach (string name in new[] { "Shipping Label.btw", "Pallet Label.btw", "Product.btw", "Shipping/Carton.btw" })
                File.WriteAllText(Path.Combine(Root, "documents", name), "document");

            // The print scheduler the portal calls, on a loopback port of its own; its engine writes jobs to Spool.
            int schedulerPort = FreePort();
            string webConfig = Path.Combine(Root, "Web.config");
            File.WriteAllText(webConfig, File.ReadAllText(webConfig).Replace("<appSettings>",
                "<appSettings>\n    <add key=\"ServiceSettings.DefaultPort\" value=\"" + schedulerPort + "\" />"));
            Spool = Path.Combine(work, "spool");
            Environment.SetEnvironmentVariable("BARTENDER_SPOOL", Spool);
            if (hostScheduler != null)
                _schedulerHost = hostScheduler(schedulerPort);
            else
            {
                _scheduler = Process.Start(new ProcessStartInfo("mono", Path.Combine(repo, "out", "PrintScheduler.Service.exe") + " /console /InstanceName=Service /ConfigParameter=PrintSchedulerPort=" + schedulerPort)
                    { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true });
                while (_scheduler.StandardOutput.ReadLine() != "All services are running.") { }
                System.Threading.Tasks.Task.Run(() => _scheduler.StandardOutput.ReadToEnd()); // a full pipe would stop its log writes
            }

            // A CUPS daemon of its own on a socket in the work folder, with one raw queue, LabelPrinter, printing to /dev/null.
            string cups = Path.Combine(work, "cups");
            foreach (string dir in new[] { "spool", "cache", "state", "tmp" })
                Directory.CreateDirectory(Path.Combine(cups, dir));
            File.WriteAllText(Path.Combine(cups, "cupsd.conf"), "Listen " + cups + "/cups.sock\nLogLevel warn\n<Location />\n  Order allow,deny\n  Allow all\n</Location>\n");
            File.WriteAllText(Path.Combine(cups, "cups-files.conf"), "FileDevice Yes\nServerRoot " + cups + "\nRequestRoot " + cups + "/spool\nCacheDir " + cups +
                "/cache\nStateDir " + cups + "/state\nTempDir " + cups + "/tmp\nErrorLog " + cups + "/error_log\nAccessLog " + cups + "/access_log\n");
            _cupsd = Process.Start(new ProcessStartInfo("cupsd", "-f -c " + cups + "/cupsd.conf -s " + cups + "/cups-files.conf") { UseShellExecute = false });
            var lpadmin = new ProcessStartInfo("lpadmin", "-p LabelPrinter -E -v file:///dev/null") { UseShellExecute = false };
            lpadmin.EnvironmentVariables["CUPS_SERVER"] = cups + "/cups.sock";
            for (int i = 0; i < 50 && !File.Exists(cups + "/cups.sock"); i++)
                Thread.Sleep(100);
            Process.Start(lpadmin).WaitForExit();

            int fastCgiPort = FreePort(), httpPort = FreePort();
            BaseUrl = "http://127.0.0.1:" + httpPort;
            string conf = Path.Combine(work, "nginx.conf");
            File.WriteAllText(conf, "worker_processes 1; daemon off; pid " + work + "/nginx.pid; error_log " + work + "/nginx-error.log;\n" +
                "events { worker_connections 64; }\nhttp { access_log off; client_body_temp_path " + work + "/body; fastcgi_temp_path " + work + "/fcgi;\n" +
                " server { listen 127.0.0.1:" + httpPort + "; root " + Root + "; location / { include /etc/nginx/fastcgi_params; fastcgi_param PATH_INFO \"\";\n" +
                "  fastcgi_param SCRIPT_FILENAME $document_root$fastcgi_script_name; fastcgi_pass 127.0.0.1:" + fastCgiPort + "; } } }\n");
            var fastCgi = new ProcessStartInfo("fastcgi-mono-server4", "/applications=/:" + Root + "/ /socket=tcp:127.0.0.1:" + fastCgiPort) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            fastCgi.EnvironmentVariables["MONO_IOMAP"] = "all";
            fastCgi.EnvironmentVariables["CUPS_SERVER"] = cups + "/cups.sock";
            _fastCgi = Process.Start(fastCgi);
            _fastCgi.OutputDataReceived += delegate { };
            _fastCgi.ErrorDataReceived += delegate { };
            _fastCgi.BeginOutputReadLine();
            _fastCgi.BeginErrorReadLine();
            _nginx = Process.Start(new ProcessStartInfo("nginx", "-c " + conf) { UseShellExecute = false });
            foreach (int port in new[] { fastCgiPort, httpPort })
                for (int i = 0; i < 300; i++)
                {
                    try { new TcpClient("127.0.0.1", port).Close(); break; }
                    catch (SocketException) { Thread.Sleep(100); }
                }
        }

        /// <summary>A browser-like client that keeps its cookies and does not follow redirects.</summary>
        public HttpClient NewClient()
        {
            var handler = new HttpClientHandler { CookieContainer = new CookieContainer(), AllowAutoRedirect = false };
            var client = new HttpClient(handler) { BaseAddress = new Uri(BaseUrl), Timeout = TimeSpan.FromMinutes(3) };
            client.DefaultRequestHeaders.UserAgent.ParseAdd("Mozilla/5.0 (X11; Linux x86_64)");
            return client;
        }

        /// <summary>Posts a print or preview callback for Documents/Product.btw to the printer given as the page's JSON.</summary>
        public string Post(HttpClient client, string action, string printer)
        {
            return client.PostAsync("/PrintPortal/Print/" + action + "/Documents/Product.btw", new FormUrlEncodedContent(new System.Collections.Generic.Dictionary<string, string>
            {
                { "DoPrint", (action == "PrintCallback").ToString() }, { "HasSetStartingPosition", "true" }, { "SelectedPrinterInfo", printer }
            })).Result.Content.ReadAsStringAsync().Result;
        }

        /// <summary>The portal's log.</summary>
        public string Log
        {
            get { return File.ReadAllText(Path.Combine(Root, "App_Data", "Logs", "PrintPortal.log")); }
        }

        public object QueryDatabase(string sql)
        {
            using (var connection = new SQLiteConnection("Data Source=" + Path.Combine(Root, "App_Data", "SystemDatabase.db")))
            {
                connection.Open();
                using (var command = new SQLiteCommand(sql, connection))
                    return command.ExecuteScalar();
            }
        }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static void Copy(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from).Where(f => !f.EndsWith(".db")))
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
            foreach (string dir in Directory.GetDirectories(from).Where(d => !new[] { "bin", "Logs" }.Contains(Path.GetFileName(d))))
                Copy(dir, Path.Combine(to, Path.GetFileName(dir)));
        }

        public void Dispose()
        {
            if (_schedulerHost != null)
                _schedulerHost.Dispose();
            else
                _scheduler.StandardInput.WriteLine();
            foreach (Process process in new[] { _nginx, _fastCgi, _cupsd })
            {
                Process.Start("kill", process.Id.ToString()).WaitForExit();
                process.WaitForExit(5000);
            }
            if (_scheduler != null)
                _scheduler.WaitForExit(30000);
        }
    }
}
