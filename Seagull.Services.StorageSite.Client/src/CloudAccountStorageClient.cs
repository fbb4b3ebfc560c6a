/*
 * Creates WCF clients for the cloud-account storage contract and passes each contract call
 * straight to the channel. Endpoint settings live in static fields shared by the whole process.
 * They start from app-setting defaults and are overwritten, on a one-time read, by any
 * client-section endpoint whose contract matches the service interface. CreateClient() prefers the
 * named endpoint found by that read. The other overloads build a net.tcp address from a host and
 * port, falling back to whatever the static fields hold at that moment.
 */
namespace Seagull.Services.StorageSite.Client
{
    using System;
    using System.Configuration;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.ServiceModel.Configuration;
    using System.Security.Principal;
    using Seagull.Framework.Extensions;
    using Seagull.Framework.Services;
    using Seagull.Framework.Services.Client;
    using Seagull.Services.StorageSite.Contracts;

    internal class CloudAccountStorageClient : WcfClientBase<ICloudAccountStorageService>, ICloudAccountStorageService
    {
        private CloudAccountStorageClient()
        {
        }

        private CloudAccountStorageClient(string serverName, int portNumber)
            : base(new EndpointAddress(string.Format("net.tcp://{0}:{1}/StorageSite", serverName, portNumber)), (Binding)null, TokenImpersonationLevel.Identification)
        {
        }

        /// <summary>
        /// Selects the named endpoint from the client configuration section, passing a null
        /// address.
        /// </summary>
        private CloudAccountStorageClient(string endPointConfigurationName)
            : base(endPointConfigurationName, (EndpointAddress)null, TokenImpersonationLevel.Identification)
        {
        }

        #region Client Factory Methods

        /// <summary>
        /// Reads configuration first so a matching named endpoint wins. Without one, the host and
        /// port come from the static fields, which then hold either the configured address or the
        /// app-setting defaults.
        /// </summary>
        public static CloudAccountStorageClient CreateClient()
        {
            ReadConfiguration();

            if (!string.IsNullOrWhiteSpace(_endPointConfigurationName))
            {
                return new CloudAccountStorageClient(_endPointConfigurationName);
            }

            return new CloudAccountStorageClient(_serverName, _portNumber);
        }

        /// <summary>
        /// Does not trigger the configuration read, so the port is the configured one only if an
        /// earlier call already read configuration; otherwise it is the app-setting default.
        /// </summary>
        public static CloudAccountStorageClient CreateClient(string serverName)
        {
            return CreateClient(serverName, _portNumber);
        }

        /// <summary>
        /// Blank or non-positive arguments fall back independently. For example, ("", 0) uses the
        /// static server and port, and ("hostA", -1) uses hostA with the static port. No
        /// configuration read happens here.
        /// </summary>
        public static CloudAccountStorageClient CreateClient(string serverName, int portNumber)
        {
            string serverNameParam = _serverName;
            int portNumberParam = _portNumber;

            if (!string.IsNullOrWhiteSpace(serverName))
            {
                serverNameParam = serverName;
            }

            if (portNumber > 0)
            {
                portNumberParam = portNumber;
            }

            return new CloudAccountStorageClient(serverNameParam, portNumberParam);
        }

        #endregion

        #region ICloudAccountStorageService Members

        /// <summary>
        /// Every contract member hands its request unchanged to Channel and returns the response
        /// without inspecting it.
        /// </summary>
        public CloudAccountResponse GetCloudAccount(CloudAccountRequest request)
        {
            return Channel.GetCloudAccount(request);
        }

        public CloudAccountResponse GetCloudAccountAccessToken(CloudAccountRequest request)
        {
            return Channel.GetCloudAccountAccessToken(request);
        }

        public CloudAccountResponse AddCloudAccount(AddCloudAccountRequest request)
        {
            return Channel.AddCloudAccount(request);
        }

        public CloudAccountResponse RemoveCloudAccount(CloudAccountRequest request)
        {
            return Channel.RemoveCloudAccount(request);
        }

        public CloudAccountResponse UnAuthorizeCloudAccount(CloudAccountRequest request)
        {
            return Channel.UnAuthorizeCloudAccount(request);
        }

        public CloudAccountCollectionResponse GetCloudAccounts(GetStorageAccountsRequest request)
        {
            return Channel.GetCloudAccounts(request);
        }

        public CloudAccountResponse RenameCloudAccount(RenameCloudAccountRequest request)
        {
            return Channel.RenameCloudAccount(request);
        }

        #endregion

        #region Configuration

        /// <summary>
        /// Both static properties force the one-time configuration read, so they reflect a matching
        /// configured endpoint when one exists.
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
        /// The flag is set even when the section is absent or no endpoint matches, so the read runs
        /// once. If several endpoints share the contract, the loop keeps overwriting the fields and
        /// the last one wins.
        /// </summary>
        private static void ReadConfiguration()
        {
            if (!_haveReadConfigurationSettings)
            {
                ClientSection clientSection = (ClientSection)ConfigurationManager.GetSection("system.serviceModel/client");
                
                if (clientSection != null)
                {
                    foreach (ChannelEndpointElement channelEndpointElement in clientSection.Endpoints)
                    {
                        // Compares the interface's full name with the endpoint's contract
                        // attribute using an ordinal, case-sensitive comparison.
                        if (string.Equals(typeof(ICloudAccountStorageService).FullName, channelEndpointElement.Contract))
                        {
                            _endPointConfigurationName = channelEndpointElement.Name;
                            _serverName = channelEndpointElement.Address.Host;
                            _portNumber = channelEndpointElement.Address.Port;
                        }
                    }
                }
                
                _haveReadConfigurationSettings = true;
            }
        }

        private static bool _haveReadConfigurationSettings = false;
        private static string _endPointConfigurationName = string.Empty;
        /// <summary>
        /// These app-setting values, with fallbacks "localhost" and
        /// ServiceConstants.DefaultServicePort, are used when no matching endpoint is configured.
        /// </summary>
        private static string _serverName = AppConfigExtensions.Get<string>("ServiceSettings.DefaultServerName", "localhost");
        private static int _portNumber = AppConfigExtensions.Get<int>("ServiceSettings.DefaultPort", ServiceConstants.DefaultServicePort);

        #endregion
    }
}
