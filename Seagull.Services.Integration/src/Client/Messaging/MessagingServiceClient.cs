using System;
using System.Configuration;
using System.Security.Principal;
using System.ServiceModel;
using System.ServiceModel.Configuration;
using Seagull.Framework;
using Seagull.Framework.Extensions;
using Seagull.Framework.Services;
using Seagull.Framework.Services.Client;
using Seagull.Services.Integration.Contracts.Messaging;

namespace Seagull.Services.Integration.Client.Messaging
{
    class MessagingServiceClient : WcfClientBase<IMessagingService>, IMessagingService
    {
        internal MessagingServiceClient()
        {
        }

        /// <summary>
        /// Always passes a null binding to the base; Identification lets the server identify the
        /// caller without impersonating it.
        /// </summary>
        internal MessagingServiceClient(string serverName, int portNumber)
            : base(new EndpointAddress(string.Format("net.tcp://{0}:{1}/Integration/Messaging", serverName, portNumber)), null, TokenImpersonationLevel.Identification)
        {
        }

        internal MessagingServiceClient(string endPointConfigurationName)
            : base(endPointConfigurationName, null, TokenImpersonationLevel.Identification)
        {
        }

        static bool _haveReadConfigurationSettings;
        static string _endPointConfigurationName = string.Empty;

        /// <summary>
        /// These are appSettings defaults; a matching configured endpoint overwrites both on the
        /// first ReadConfiguration.
        /// </summary>
        static string _serverName = AppConfigExtensions.Get("ServiceSettings.DefaultServerName", "localhost");
        static int _portNumber = AppConfigExtensions.Get("ServiceSettings.DefaultPort", ServiceConstants.DefaultServicePort);

        public static MessagingServiceClient CreateClient()
        {
            ReadConfiguration();
            // A configured endpoint name takes precedence over the host and port.
            if (!string.IsNullOrWhiteSpace(_endPointConfigurationName))
            {
                return new MessagingServiceClient(_endPointConfigurationName);
            }
            return new MessagingServiceClient(_serverName, _portNumber);
        }

        public static MessagingServiceClient CreateClient(string serverName)
        {
            return CreateClient(serverName, _portNumber);
        }

        /// <summary>
        /// Each argument falls back on its own: a blank name uses _serverName and a port of zero or
        /// less uses _portNumber, so ("srv", 0) gives srv on the default port. No configuration is
        /// read here, so the defaults are the appSettings values unless another member read the
        /// config first.
        /// </summary>
        public static MessagingServiceClient CreateClient(string serverName, int portNumber)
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

            return new MessagingServiceClient(_server, _port);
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
            // Runs once per process; the flag is set even if the section is missing, and the last
            // endpoint naming the messaging contract wins.
            if (!_haveReadConfigurationSettings)
            {
                var clientSection = (ClientSection)ConfigurationManager.GetSection("system.serviceModel/client");
                if (clientSection != null)
                {
                    foreach (ChannelEndpointElement endpointElement in clientSection.Endpoints)
                    {
                        if (string.Equals("Seagull.Services.Integration.Contracts.Messaging.IMessagingService", endpointElement.Contract))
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

        public SubscribeResponse Subscribe(SubscribeRequest request)
        {
            return Channel.Subscribe(request);
        }

        public UnsubscribeResponse Unsubscribe(UnsubscribeRequest request)
        {
            return Channel.Unsubscribe(request);
        }

        public PingResponse Ping(PingRequest request)
        {
            return Channel.Ping(request);
        }
    }
}
