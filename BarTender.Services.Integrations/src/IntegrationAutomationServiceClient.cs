/*
 * Creates WCF clients for the integration automation service and forwards ExecuteAction calls over
 * the channel. Endpoint details come from one of three places: a client endpoint in
 * system.serviceModel configuration whose contract is the automation service interface, app
 * settings for server, port and instance name, or values passed to CreateClient. ReadConfiguration
 * scans the configuration once and overwrites the static server and port. The parameterless
 * CreateClient and the ServerName and Port properties therefore see configured values. The
 * overloads with arguments use whatever the statics hold at the time.
 */
using System;
using System.Configuration;
using System.Security.Principal;
using System.ServiceModel;
using System.ServiceModel.Configuration;

using Seagull.Framework.Extensions;
using Seagull.Framework.Services;
using Seagull.Framework.Services.Client;
using Seagull.Framework.Services.Host;
using Seagull.Services.Integration.Contracts;

namespace BarTender.Services.Integrations
{
    internal class IntegrationAutomationServiceClient : WcfClientBase<IIntegrationAutomationService>,
        IIntegrationAutomationService
    {
        /// <summary>
        /// This is set after the first scan whether or not an endpoint matched, so later calls skip
        /// reading the configuration section.
        /// </summary>
        private static bool _haveReadConfigurationSettings = false;
        private static string _endPointConfigurationName = string.Empty;

        private static string _serverName = AppConfigExtensions.Get<string>("ServiceSettings.DefaultServerName", "localhost");
        private static int _portNumber = AppConfigExtensions.Get<int>("ServiceSettings.DefaultPort", ServiceConstants.DefaultServicePort);

        private IntegrationAutomationServiceClient()
        { }

        private IntegrationAutomationServiceClient(string serverName, int portNumber, string serviceInstanceName)
            : base(new EndpointAddress(string.Format("net.tcp://{0}:{1}/Integration/Automation{2}",
            serverName, portNumber,
            string.IsNullOrWhiteSpace(serviceInstanceName) ?
            string.Empty : string.Concat("/", serviceInstanceName))), null, TokenImpersonationLevel.Identification)
        { }

        private IntegrationAutomationServiceClient(string endPointConfigurationName)
            : base(endPointConfigurationName, null, TokenImpersonationLevel.Identification)
        { }

        public static IntegrationAutomationServiceClient CreateClient()
        {
            ReadConfiguration();

            if (!string.IsNullOrWhiteSpace(_endPointConfigurationName))
                return new IntegrationAutomationServiceClient(_endPointConfigurationName);
            else
                return new IntegrationAutomationServiceClient(_serverName, _portNumber, ServiceInstanceName);
        }

        public static IntegrationAutomationServiceClient CreateClient(string serverName)
        {
            return CreateClient(serverName, _portNumber);
        }

        public static IntegrationAutomationServiceClient CreateClient(string serverName, string instanceName)
        {
            return CreateClient(serverName, _portNumber, instanceName);
        }

        public static IntegrationAutomationServiceClient CreateClient(string serverName, int port)
        {
            return CreateClient(serverName, port, ServiceInstanceName);
        }

        /// <summary>
        /// A blank server or a port of zero or less falls back to the static defaults, and a blank
        /// instance falls back to ServiceInstanceName. So CreateClient(null, 0, null) targets the
        /// default server, port and instance.
        /// </summary>
        public static IntegrationAutomationServiceClient CreateClient(string serverName, int portNumber, string serviceInstanceName)
        {
            string newServerName = _serverName;
            int newPortNumber = _portNumber;

            if (!string.IsNullOrWhiteSpace(serverName))
                newServerName = serverName;

            if (portNumber > 0)
                newPortNumber = portNumber;

            string newServiceInstanceName = string.IsNullOrWhiteSpace(serviceInstanceName) ?
                ServiceInstanceName : serviceInstanceName;

            return new IntegrationAutomationServiceClient(newServerName, newPortNumber, newServiceInstanceName);
        }

        public static string ServerName
        {
            get
            {
                ReadConfiguration();
                return _serverName;
            }
        }

        public static int Port
        {
            get
            {
                ReadConfiguration();
                return _portNumber;
            }
        }

        public static string ServiceInstanceName
        {
            get
            {
                // A value cached under this key takes precedence. Otherwise the
                // DefaultInstanceName app setting is used, or Service when that setting is
                // missing.
                string instanceName = WcfDomainCache.GetValue("IntegrationAutomationInstanceName") as string;

                if (string.IsNullOrWhiteSpace(instanceName))
                    return AppConfigExtensions.Get<string>("ServiceSettings.DefaultInstanceName", "Service");
                else
                    return instanceName;
            }
        }

        private static void ReadConfiguration()
        {
            if (!_haveReadConfigurationSettings)
            {
                ClientSection section =
                    (ClientSection)ConfigurationManager.GetSection("system.serviceModel/client");

                if (section != null)
                {
                    // Each matching endpoint overwrites the previous values, so when several
                    // match, the last one listed wins.
                    foreach (ChannelEndpointElement endpoint in section.Endpoints)
                    {
                        if (string.Equals("Seagull.Services.Integration.Contracts.IIntegrationAutomationService", endpoint.Contract))
                        {
                            _endPointConfigurationName = endpoint.Name;
                            // Host and port come from the endpoint address URI and replace the
                            // app-setting defaults.
                            _serverName = endpoint.Address.Host;
                            _portNumber = endpoint.Address.Port;
                        }
                    }
                }

                _haveReadConfigurationSettings = true;
            }
        }

        public ExecuteActionResponse ExecuteAction(ExecuteActionRequest request)
        {
            return Channel.ExecuteAction(request);
        }
    }
}
