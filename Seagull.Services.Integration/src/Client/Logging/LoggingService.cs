/*
 * Asks the logging service to clear stored messages for one integration and service-source
 * instance, at a server and port read from application settings unless reassigned.
 */
using System;

using Seagull.Services.Integration.Contracts.Logging;
using Seagull.Framework.Services;
using Seagull.Framework.Extensions;

namespace Seagull.Services.Integration.Client.Logging
{
    public class LoggingService
    {
        public LoggingService()
        {
            ServerAddressPort = AppConfigExtensions.Get<int>("ServiceSettings.DefaultPort", ServiceConstants.DefaultServicePort);
            ServerAddress = AppConfigExtensions.Get<string>("ServiceSettings.DefaultServerName", "localhost");
        }

        public string ServerAddress { get; set; }

        public int ServerAddressPort { get; set; }

        /// <summary>
        /// Opens a client for this one call; exceptions from connecting or from the service reach
        /// the caller.
        /// </summary>
        public void ClearMessages(Guid integrationGUID, string serviceSourceInstanceName)
        {
            using (var client = new LoggingServiceClient(ServerAddress, ServerAddressPort))
            {
                ClearMessageRequest request = new ClearMessageRequest();
                request.IntegrationGUID = integrationGUID;
                request.ServiceSourceInstanceName = serviceSourceInstanceName;

                client.ClearMessages(request);
            }
        }
    }
}
