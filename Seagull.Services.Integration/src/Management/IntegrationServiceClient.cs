/*
 * WCF client for the integration management service. Its target starts from static defaults read
 * from application settings, which ReadConfiguration replaces once with the name, host and port of
 * any system.serviceModel client endpoint declared for the IIntegrationService contract. The
 * parameterless CreateClient uses that named endpoint when one exists and otherwise builds a
 * net.tcp address from the defaults; the other factory overloads fill a blank server or
 * non-positive port from the defaults. Every operation forwards to the underlying channel.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.ServiceModel;
using System.ServiceModel.Configuration;
using System.ServiceModel.Channels;
using System.Security.Principal;

using Seagull.Services.Integration.Contracts.Management;
using Seagull.Framework.Services;
using Seagull.Framework.Services.Client;
using Seagull.Framework.Extensions;

namespace Seagull.Services.Integration.Management
{
    partial class IntegrationServiceClient : WcfClientBase<IIntegrationService>, IIntegrationService
    {
        /// <summary>
        /// Set after the first scan even when no endpoint matched, so the configuration is read
        /// only once.
        /// </summary>
        private static bool _haveReadConfigurationSettings = false;

        private static string _endPointConfigurationName = string.Empty;

        /// <summary>
        /// The overloads taking explicit values read these defaults without calling
        /// ReadConfiguration, so they see a configured endpoint's host and port only if
        /// CreateClient(), ServerName or Port ran earlier.
        /// </summary>
        private static string _serverName = AppConfigExtensions.Get<string>("ServiceSettings.DefaultServerName", "localhost");

        private static int _portNumber = AppConfigExtensions.Get<int>("ServiceSettings.DefaultPort", ServiceConstants.DefaultServicePort);

        /// <summary>
        /// ReadConfiguration never changes the instance name.
        /// </summary>
        private static string _instanceName = AppConfigExtensions.Get<string>("ServiceSettings.DefaultInstanceName", "Service");

        private IntegrationServiceClient()
            : base()
        {
        }

        /// <summary>
        /// Identification lets the service identify the caller but not impersonate it.
        /// </summary>
        private IntegrationServiceClient(string endpointConfigurationName, EndpointAddress remoteAddress)
            : base(endpointConfigurationName, remoteAddress, TokenImpersonationLevel.Identification)
        {
        }

        private IntegrationServiceClient(string serverName, int portNumber, string instanceName)
            : base(new EndpointAddress(string.Format("net.tcp://{0}:{1}/Integration/{2}/Management", serverName, portNumber, instanceName)), null, TokenImpersonationLevel.Identification)
        {
        }

        private IntegrationServiceClient(string endPointConfigurationName)
            : base(endPointConfigurationName, null, TokenImpersonationLevel.Identification)
        {
        }

        public static IntegrationServiceClient CreateClient()
        {
            ReadConfiguration();
            // A configured endpoint name takes priority; without one the address is built from the
            // default server, port and instance.
            if (string.IsNullOrWhiteSpace(_endPointConfigurationName)==false)
                return new IntegrationServiceClient(_endPointConfigurationName);

            return new IntegrationServiceClient(_serverName, _portNumber, _instanceName);
        }

        public static IntegrationServiceClient CreateClient(string serverName)
        {
            return CreateClient(serverName, _portNumber, _instanceName);
        }

        public static IntegrationServiceClient CreateClient(string serverName, string instanceName)
        {
            return CreateClient(serverName, _portNumber, instanceName);
        }

        /// <summary>
        /// This path never uses the configured endpoint name, only the default host and port when
        /// its arguments leave them unset.
        /// </summary>
        public static IntegrationServiceClient CreateClient(string serverName, int portNumber, string instanceName)
        {
            return CreateClient(TcpBinding, serverName, portNumber, instanceName);
        }

        /// <summary>
        /// instanceName is passed through as given, even when blank; for example (binding, null, 0,
        /// "Service") targets the default server and port.
        /// </summary>
        public static IntegrationServiceClient CreateClient(Binding binding, string serverName, int portNumber, string instanceName)
        {
            string serverNameToUse = _serverName;
            if (string.IsNullOrWhiteSpace(serverName) == false)
                serverNameToUse = serverName;

            int portNumberToUse = _portNumber;
            if (portNumber > 0)
                portNumberToUse = portNumber;

            return new IntegrationServiceClient(binding, serverNameToUse, portNumberToUse, instanceName);
        }

        /// <summary>
        /// Reading this runs ReadConfiguration first, so it returns the configured endpoint's host
        /// when one exists.
        /// </summary>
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

        /// <summary>
        /// Each operation from here on is a remote call, and exceptions from the channel reach the
        /// caller unchanged.
        /// </summary>
        public bool Ping()
        {
            return Channel.Ping();
        }

        public string ServiceAccountName
        {
            get
            {
                return Channel.ServiceAccountName;
            }
        }

        public AddIntegrationFileResponse AddIntegrationFile(AddIntegrationFileRequest request)
        {
            return Channel.AddIntegrationFile(request);
        }

        public RemoveIntegrationFileResponse RemoveIntegrationFile(RemoveIntegrationFileRequest request)
        {
            return Channel.RemoveIntegrationFile(request);
        }

        public void RemoveAllIntegrationFiles()
        {
            Channel.RemoveAllIntegrationFiles();
        }

        public FindIntegrationFileResponse FindIntegrationFile(FindIntegrationFileRequest request)
        {
            return Channel.FindIntegrationFile(request);
        }

        public StartIntegrationResponse StartIntegration(StartIntegrationRequest request)
        {
            return Channel.StartIntegration(request);
        }

        public StopIntegrationResponse StopIntegration(StopIntegrationRequest request)
        {
            return Channel.StopIntegration(request);
        }

        public List<IntegrationContract> GetIntegrationCollection()
        {
            return Channel.GetIntegrationCollection();
        }

        /// <summary>
        /// The overloads are chosen by argument type and map to separately named contract
        /// operations for an integration file, a filter or a GUID.
        /// </summary>
        public List<IntegrationContract> GetIntegrationCollection(IntegrationFileContract document)
        {
            return Channel.GetIntegrationCollectionByIntegrationFile(document);
        }

        public List<IntegrationContract> GetIntegrationCollection(IntegrationCollectionFilter filter)
        {
            return Channel.GetIntegrationCollectionByFilter(filter);
        }

        public List<IntegrationContract> GetIntegrationCollection(Guid guid)
        {
            return Channel.GetIntegrationCollectionByGUID(guid);
        }

        public IntegrationFileCollectionResponse GetIntegrationFileCollection(IntegrationFileCollectionRequest request)
        {
            return Channel.GetIntegrationFileCollection(request);
        }

        public GetActionCollectionResponse GetActionCollection(GetActionCollectionRequest request)
        {
            return Channel.GetActionCollection(request);
        }

        /// <summary>
        /// The public names drop the ByGUID suffix of the contract operations they call.
        /// </summary>
        public IntegrationActionStatusPointResponse GetIntegrationActionStatusPoint(IntegrationActionStatusPointRequest request)
        {
            return Channel.GetIntegrationActionStatusPointByGUID(request);
        }

        public IntegrationActionStatusPointCollectionResponse GetIntegrationActionStatusPointCollection(IntegrationActionStatusPointCollectionRequest request)
        {
            return Channel.GetIntegrationActionStatusPointCollectionByGUID(request);
        }

        public PlaybackIntegrationEventResponse PlaybackIntegrationEvent(PlaybackIntegrationEventRequest request)
        {
            return Channel.PlaybackIntegrationEvent(request);
        }

        public PlaybackActionEventResponse PlaybackActionEvent(PlaybackActionEventRequest request)
        {
            return Channel.PlaybackActionEvent(request);
        }

        /// <summary>
        /// Getter and setter are both remote calls, so reading and then writing makes two round
        /// trips.
        /// </summary>
        public ServiceSettingsContract ServiceSettings
        {
            get
            {
                return Channel.ServiceSettings;
            }
            set
            {
                Channel.ServiceSettings = value;
            }
        }

        /// <summary>
        /// These names are reachable only through an IIntegrationService reference; through the
        /// class, callers use the overloads above.
        /// </summary>
        List<IntegrationContract> IIntegrationService.GetIntegrationCollectionByIntegrationFile(IntegrationFileContract config)
        {
            return Channel.GetIntegrationCollectionByIntegrationFile(config);
        }

        List<IntegrationContract> IIntegrationService.GetIntegrationCollectionByFilter(IntegrationCollectionFilter filter)
        {
            return Channel.GetIntegrationCollectionByFilter(filter);
        }

        List<IntegrationContract> IIntegrationService.GetIntegrationCollectionByGUID(Guid guid)
        {
            return Channel.GetIntegrationCollectionByGUID(guid);
        }

        IntegrationActionStatusPointResponse IIntegrationService.GetIntegrationActionStatusPointByGUID(IntegrationActionStatusPointRequest request)
        {
            return Channel.GetIntegrationActionStatusPointByGUID(request);
        }

        IntegrationActionStatusPointCollectionResponse IIntegrationService.GetIntegrationActionStatusPointCollectionByGUID(IntegrationActionStatusPointCollectionRequest request)
        {
            return Channel.GetIntegrationActionStatusPointCollectionByGUID(request);
        }

        /// <summary>
        /// Matches endpoints by the contract's full type name. If several match, the last one's
        /// name, host and port are kept; if none match or the section is absent, the defaults stay
        /// unchanged.
        /// </summary>
        private static void ReadConfiguration()
        {
            if (_haveReadConfigurationSettings == true)
                return;

            ClientSection clientSection = (ClientSection)ConfigurationManager.GetSection("system.serviceModel/client");
            if (clientSection != null)
            {
                foreach (ChannelEndpointElement endpoint in clientSection.Endpoints)
                {
                    if (String.Equals("Seagull.Services.Integration.Contracts.Management.IIntegrationService", endpoint.Contract))
                    {
                        _endPointConfigurationName = endpoint.Name;

                        // Host and port come from the endpoint's address URI and replace the
                        // settings-based defaults for every later factory call that reads them.
                        _serverName = endpoint.Address.Host;

                        _portNumber = endpoint.Address.Port;
                    }
                }
            }
            _haveReadConfigurationSettings = true;
        }
    }
}
