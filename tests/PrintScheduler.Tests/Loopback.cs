using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Security.Principal;
using Seagull.Services.Hosts.PrintScheduler;
using Seagull.Services.PrintScheduler;

namespace PrintScheduler.Tests
{
    /// <summary>The print scheduler hosted in the test process on a free loopback port, as 016 and 059 host it.</summary>
    public sealed class LoopbackScheduler : IDisposable
    {
        private readonly PrintSchedulerWCFService _host;

        public LoopbackScheduler()
        {
            Port = FreePort();
            _host = new PrintSchedulerWCFService("Tests", new Dictionary<string, string> { { "PrintSchedulerPort", Port.ToString() } });
            _host.Start();
        }

        public int Port { get; private set; }

        public PrintSchedulerServiceClient CreateClient()
        {
            return PrintSchedulerServiceClient.CreateClient(null, Port, "Tests", TokenImpersonationLevel.Identification);
        }

        public void Dispose()
        {
            _host.Stop();
        }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
