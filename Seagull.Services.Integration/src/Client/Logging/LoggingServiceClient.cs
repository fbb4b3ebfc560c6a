/*
 * Builds WCF clients for the logging service contract and forwards each contract call through the
 * base class's Channel. The endpoint comes from one of three places: a named client endpoint in
 * the app's system.serviceModel/client section whose contract is the logging interface, a net.tcp
 * address built from a given server and port, or server and port defaults read from appSettings
 * keys. The configuration section is read lazily, once per process, into static fields. Those
 * fields then back both CreateClient() and the ServerName and Port properties.
 */
using System;
using System.Configuration;
using System.Security.Principal;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;
using Seagull.Framework;
using Seagull.Framework.Extensions;
using Seagull.Framework.Services;
using Seagull.Framework.Services.Client;
using Seagull.Services.Integration.Contracts.Logging;

namespace Seagull.Services.Integration.Client.Logging
{
    /// <summary>
    /// Implements the service interface itself, so callers use the proxy like the service; each
    /// method hands its request to Channel unchanged.
    /// </summary>
    class LoggingServiceClient : WcfClientBase<ILoggingService>, ILoggingService
    {
        internal LoggingServiceClient()
        {
        }

        internal LoggingServiceClient(string serverName, int portNumber, Binding binding = null)
            : base(new EndpointAddress(string.Format("net.tcp://{0}:{1}/Integration/Logging", serverName, portNumber)), binding, TokenImpersonationLevel.Identification)
        {
        }

        internal LoggingServiceClient(string endPointConfigurationName)
            : base(endPointConfigurationName, null, TokenImpersonationLevel.Identification)
        {
        }

        static bool _haveReadConfigurationSettings;
        static string _endPointConfigurationName = string.Empty;

        /// <summary>
        /// These are appSettings defaults; the first ReadConfiguration overwrites both with the
        /// host and port of a matching configured endpoint.
        /// </summary>
        static string _serverName = AppConfigExtensions.Get("ServiceSettings.DefaultServerName", "localhost");
        static int _portNumber = AppConfigExtensions.Get("ServiceSettings.DefaultPort", ServiceConstants.DefaultServicePort);

        public static LoggingServiceClient CreateClient()
        {
            // A configured endpoint name takes precedence, and the base then takes address and
            // binding from config; otherwise the address is built from the cached server and port.
            ReadConfiguration();
            if (!string.IsNullOrWhiteSpace(_endPointConfigurationName))
            {
                return new LoggingServiceClient(_endPointConfigurationName);
            }
            return new LoggingServiceClient(_serverName, _portNumber);
        }

        public static LoggingServiceClient CreateClient(string serverName)
        {
            // The binding argument is applied by the overload below. The endpoint is always built
            // as net.tcp.
            return CreateClient(TcpBinding, serverName, _portNumber);
        }

        /// <summary>
        /// Each argument falls back on its own: a blank server name uses _serverName and a port of
        /// zero or less uses _portNumber, so (binding, "", 0) targets the default host and port.
        /// This overload never calls ReadConfiguration, so the defaults are the appSettings values
        /// unless the configuration was read earlier.
        /// </summary>
        public static LoggingServiceClient CreateClient(Binding binding, string serverName, int portNumber)
        {
            var _server = _serverName;
            var _port = _portNumber;

            if (!string.IsNullOrWhiteSpace(serverName))
            {
                _server = serverName;
            }

            if (portNumber > 0)
            {
                _port = portNumber;
            }

            return new LoggingServiceClient(_server, _port, binding);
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

        private static void ReadConfiguration()
        {
            if (!_haveReadConfigurationSettings)
            {
                // The flag is set even when the section is absent, so the section is looked up at
                // most once. When several endpoints name the logging contract, the last one in the
                // section wins.
                var clientSection = (ClientSection)ConfigurationManager.GetSection("system.serviceModel/client");
                if (clientSection != null)
                {
                    foreach (ChannelEndpointElement endpointElement in clientSection.Endpoints)
                    {
                        if (string.Equals("Seagull.Services.Integration.Contracts.Logging.ILoggingService", endpointElement.Contract))
                        {
                            _endPointConfigurationName = endpointElement.Name;
                            _serverName = endpointElement.Address.Host;
                            _portNumber = endpointElement.Address.Port;
                        }
                    }
                }
                _haveReadConfigurationSettings = true;
            }
        }

        public GetMessagesResponse GetMessages(GetMessagesRequest request)
        {
            return Channel.GetMessages(request);
        }

        public void ClearMessages(ClearMessageRequest request)
        {
            Channel.ClearMessages(request);
        }

        public void Ping()
        {
            Channel.Ping();
        }

        public GetLogDatabaseConnectionStringResponse GetLogDatabaseConnectionString(GetLogDatabaseConnectionStringRequest request)
        {
            return Channel.GetLogDatabaseConnectionString(request);
        }
    }
}
