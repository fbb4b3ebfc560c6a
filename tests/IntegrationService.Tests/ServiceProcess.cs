using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace IntegrationService.Tests
{
    /// <summary>Integration.Service.exe run under Mono from its command line.</summary>
    public sealed class ServiceProcess : IDisposable
    {
        private ServiceProcess(Process process)
        {
            Process = process;
        }

        public Process Process { get; private set; }

        /// <summary>What the program printed up to "All services are running." (or to its end).</summary>
        public string StartOutput { get; private set; }

        public static ServiceProcess Run(string arguments)
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(folder, "out", "Integration.Service.exe")))
            {
                folder = Path.GetDirectoryName(folder.TrimEnd(Path.DirectorySeparatorChar));
            }
            var start = new ProcessStartInfo("mono", "\"" + Path.Combine(folder, "out", "Integration.Service.exe") + "\" " + arguments)
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            return new ServiceProcess(Process.Start(start));
        }

        /// <summary>Starts /service /console on the integration port and waits for its services.</summary>
        public static ServiceProcess StartConsole(int port, string more = "")
        {
            var service = Run("/service /console /ConfigParameter=IntegrationPort=" + port + " " + more);
            string output = string.Empty, line;
            while ((line = service.Process.StandardOutput.ReadLine()) != null && line != "All services are running.")
            {
                output += line + "\n";
            }
            service.StartOutput = output + line;
            // The rest is read too: a full pipe would stop the service's log writes, and with them its calls.
            System.Threading.Tasks.Task.Run(() => service.Process.StandardOutput.ReadToEnd());
            return service;
        }

        /// <summary>Presses Enter and waits for the program to end; returns its exit code.</summary>
        public int Stop()
        {
            Process.StandardInput.WriteLine();
            if (!Process.WaitForExit(60000))
            {
                Process.Kill();
                return -1;
            }
            return Process.ExitCode;
        }

        public void Dispose()
        {
            if (!Process.HasExited)
            {
                Stop();
            }
            Process.Dispose();
        }

        /// <summary>A loopback port P with P to P+11 free (the integration services' ports, the print scheduler's P+10 and P+11).</summary>
        public static int FreePortRange()
        {
            var random = new Random();
            for (int attempt = 0; ; attempt++)
            {
                int port = random.Next(20000, 40000);
                bool free = true;
                for (int i = 0; i < 14 && free; i++)
                {
                    try
                    {
                        var listener = new TcpListener(IPAddress.Loopback, port + i);
                        listener.Start();
                        listener.Stop();
                    }
                    catch (SocketException)
                    {
                        free = false;
                    }
                }
                if (free || attempt > 50)
                    return port;
            }
        }
    }
}
