using System;
using System.Collections.Generic;
using System.ServiceModel;
using Seagull.Framework.Extensions;
using Seagull.Framework.Logging;
using Seagull.Framework.Services;
using Seagull.Framework.Services.Host;
using Seagull.Services.PrintScheduler.Contracts;
using Seagull.Services.PrintScheduler.Server;

namespace Seagull.Services.Hosts.PrintScheduler
{
    /// <summary>
    /// Hosts the print scheduler service on net.tcp://server:PrintSchedulerPort/PrintScheduler/instance, where server is
    /// the app setting ServiceSettings.DefaultServerName (localhost) and PrintSchedulerPort the config parameter of that
    /// name (else the app setting ServiceSettings.DefaultPort). Start opens the endpoint and starts the print engines;
    /// Stop stops both.
    /// </summary>
    public partial class PrintSchedulerWCFService : IWcfService
    {
        /// <summary>How long Stop waits for the engines' running tasks, in milliseconds.</summary>
        private const int EngineStopTimeout = 10000;

        private static readonly Log _log = new Log();
        private readonly string _instanceName;
        private readonly Dictionary<string, string> _configParameters;
        private PrintSchedulerService _service;
        private ServiceHost _host;

        public PrintSchedulerWCFService(string instanceName, Dictionary<string, string> configParameters)
        {
            _instanceName = string.IsNullOrWhiteSpace(instanceName) ? AppConfigExtensions.Get<string>("ServiceSettings.DefaultInstanceName", "Service") : instanceName;
            _configParameters = configParameters ?? new Dictionary<string, string>();
        }

        /// <summary>Runs the engines for a console: they take the console's window as their parent.</summary>
        public bool RunInConsole { get; set; }

        public IntPtr ParentWindow { get; set; }

        public void Start()
        {
            string port;
            if (!_configParameters.TryGetValue("PrintSchedulerPort", out port))
            {
                port = AppConfigExtensions.Get<int>("ServiceSettings.DefaultPort", ServiceConstants.DefaultServicePort).ToString();
            }
            string server = AppConfigExtensions.Get<string>("ServiceSettings.DefaultServerName", "localhost");
            string address = string.Format("net.tcp://{0}:{1}/PrintScheduler/{2}", server, port, _instanceName);

            _service = new PrintSchedulerService(RunInConsole, ParentWindow);
            _host = new ServiceHost(_service);
            _host.AddServiceEndpoint(typeof(IPrintSchedulerService), new NetTcpBinding(), address);
            _host.Open();
            _log.Info("The print scheduler listens at {0}.", address);
            OpenPerformanceService(server, int.Parse(port));
            _service.Start();
        }

        public void Stop()
        {
            ClosePerformanceService();
            if (_service != null)
            {
                _service.Stop(EngineStopTimeout, true);
            }
            if (_host != null)
            {
                _host.Close();
                _host = null;
            }
        }
    }
}
