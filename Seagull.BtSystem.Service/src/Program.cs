using System;
using System.ServiceProcess;
using System.Threading;

using Seagull.BtSystem.Server;

namespace Seagull.BtSystem.Service
{
    /// <summary>
    /// The System Database service's host. "/console" runs it in this console until Ctrl+C;
    /// otherwise it runs under the service manager.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (Array.Exists(args, a => string.Equals(a, "/console", StringComparison.OrdinalIgnoreCase)))
            {
                var stop = new ManualResetEvent(false);
                Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
                DataServiceSingleton.Start();
                Console.WriteLine("BarTender System Service started on port {0}. Press Ctrl+C to stop.", DataServiceSingleton.ServerPort);
                stop.WaitOne();
                DataServiceSingleton.Stop();
                Environment.Exit(0);
            }
            ServiceBase.Run(new DataService());
            return 0;
        }
    }

    internal class DataService : ServiceBase
    {
        public DataService()
        {
            ServiceName = "BarTender System Service";
        }

        protected override void OnStart(string[] args)
        {
            DataServiceSingleton.Start();
        }

        protected override void OnStop()
        {
            DataServiceSingleton.Stop();
        }
    }
}
