using System;
using System.Collections.Generic;
using System.ServiceModel;
using Seagull.Framework.Extensions;
using Seagull.Framework.Logging;
using Seagull.Framework.Services;
using Seagull.Framework.Services.Host;
using Seagull.Services.Integration.Contracts;
using Seagull.Services.Integration.Contracts.Logging;
using Seagull.Services.Integration.Contracts.Management;
using Seagull.Services.Integration.Contracts.Messaging;
using Seagull.Services.Integration.Server;
using Seagull.Services.Integration.Server.Logging;
using Seagull.Services.Integration.Server.Messaging;

namespace Seagull.Services.Hosts.Integration.Messaging
{
    /// <summary>
    /// Hosts the integration services of an instance on net.tcp at the config parameter
    /// IntegrationPort (P) of the server ServiceSettings.DefaultServerName, one port per service:
    /// management P (/Integration/instance/Management), automation P+3 (/Integration/Automation/instance);
    /// for the main instance also logging P+1 (/Integration/Logging), messaging P+2
    /// (/Integration/Messaging), the messaging queue P+4 (/Integration/MessagingQueue, where the
    /// server routes the integrations' messages) and the logging queue P+5 (/Integration/LoggingQueue).
    /// A "-Test" instance serves only management and automation, at P+6 and P+7, from an application
    /// domain of its own (its log target and instance name are its own, so its messages aren't the main instance's).
    /// The main instance also serves the storage site at P+12 (StorageSiteWCFService.cs).
    /// </summary>
    public partial class IntegrationWCFServices : MarshalByRefObject, IWcfService
    {
        public const int LoggingPortOffset = 1, MessagingPortOffset = 2, AutomationPortOffset = 3,
            MessagingQueuePortOffset = 4, LoggingQueuePortOffset = 5, TestInstancePortOffset = 6;

        private static readonly Log _log = new Log();
        private readonly string _instanceName;
        private readonly Dictionary<string, string> _configParameters;
        private readonly List<ServiceHost> _hosts = new List<ServiceHost>();
        private AppDomain _domain;
        private IntegrationWCFServices _inDomain;

        public IntegrationWCFServices(string instanceName, Dictionary<string, string> configParameters)
        {
            _instanceName = string.IsNullOrWhiteSpace(instanceName) ? AppConfigExtensions.Get<string>("ServiceSettings.DefaultInstanceName", "Service") : instanceName;
            _configParameters = configParameters ?? new Dictionary<string, string>();
        }

        public void Start()
        {
            string portParameter;
            int port = _configParameters.TryGetValue("IntegrationPort", out portParameter) ? int.Parse(portParameter) : AppConfigExtensions.Get<int>("ServiceSettings.DefaultPort", ServiceConstants.DefaultServicePort);
            string server = AppConfigExtensions.Get<string>("ServiceSettings.DefaultServerName", "localhost");
            bool testInstance = _instanceName.EndsWith("-Test", StringComparison.OrdinalIgnoreCase);
            string address = "net.tcp://" + server + ":{0}/Integration/{1}";
            if (testInstance && AppDomain.CurrentDomain.IsDefaultAppDomain())
            {
                _domain = AppDomain.CreateDomain(_instanceName, null, AppDomain.CurrentDomain.SetupInformation);
                _inDomain = (IntegrationWCFServices)_domain.CreateInstanceAndUnwrap(GetType().Assembly.FullName, GetType().FullName, false, 0, null, new object[] { _instanceName, _configParameters }, null, null);
                _inDomain.Start();
                return;
            }

            // The management service's storage folder is named after the instance it is created for.
            WcfDomainCache.SetValue("InstanceName", _instanceName);
            if (!testInstance)
            {
                var loggingService = new LoggingService();
                var messagingService = new MessagingService();
                var messagingQueueService = new MessagingQueueService();
                messagingQueueService.MessageReceived = message =>
                {
                    loggingService.AddMessage(message);
                    messagingService.Route(message);
                };
                messagingQueueService.Refreshed = messagingService.Refresh;

                Open(loggingService, typeof(ILoggingService), string.Format(address, port + LoggingPortOffset, "Logging"));
                Open(messagingService, typeof(IMessagingService), string.Format(address, port + MessagingPortOffset, "Messaging"));
                Open(messagingQueueService, typeof(IMessagingQueueService), string.Format(address, port + MessagingQueuePortOffset, "MessagingQueue"));
                Open(new LoggingQueueService(loggingService), typeof(ILoggingQueueService), string.Format(address, port + LoggingQueuePortOffset, "LoggingQueue"));
                StartStorageSite(server, port);
            }

            // Opened after the queues, so that the messages of loading the stored files reach them.
            int managementPort = testInstance ? port + TestInstancePortOffset : port;
            int automationPort = testInstance ? managementPort + 1 : port + AutomationPortOffset;
            Open(new IntegrationService(), typeof(IIntegrationService), string.Format(address, managementPort, _instanceName + "/Management"));
            Open(new IntegrationAutomationService(), typeof(IIntegrationAutomationService), string.Format(address, automationPort, "Automation/" + _instanceName));
            OpenPerformanceService(address, port, testInstance);
        }

        public void Stop()
        {
            if (_inDomain != null)
            {
                _inDomain.Stop();
                AppDomain.Unload(_domain);
                _inDomain = null;
            }
            foreach (ServiceHost host in _hosts)
            {
                try
                {
                    host.Close();
                }
                catch (Exception ex)
                {
                    _log.Error("{0} failed to stop: {1}", host.Description.Name, ex.FlattenMessage());
                    host.Abort();
                }
                var disposable = host.SingletonInstance as IDisposable;
                if (disposable != null)
                {
                    disposable.Dispose();
                }
            }
            _hosts.Clear();
            StopStorageSite();
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }

        private void Open(object service, Type contract, string address)
        {
            var host = new ServiceHost(service);
            host.AddServiceEndpoint(contract, new NetTcpBinding(), address);
            host.Open();
            _hosts.Add(host);
            _log.Info("The {0} service listens at {1}.", contract.Name, address);
        }
    }
}
