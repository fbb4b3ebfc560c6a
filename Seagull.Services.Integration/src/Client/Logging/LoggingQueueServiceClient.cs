/*
 * Client proxy for the logging queue service. It implements the service contract itself and passes
 * each submitted message header straight to the WCF channel that WcfClientBase supplies.
 */
using System.ServiceModel;
using System.ServiceModel.PeerResolvers;
using System.Security.Principal;
using System.Net.NetworkInformation;

using Seagull.Framework;
using Seagull.Framework.Services.Client;
using Seagull.Services.Integration.Contracts.Messaging;
using Seagull.Services.Integration.Contracts.Logging;

namespace Seagull.Services.Integration.Client.Logging
{
    class LoggingQueueServiceClient : WcfClientBase<ILoggingQueueService>, ILoggingQueueService
    {
        public LoggingQueueServiceClient()
        {
        }

        public void SubmitMessage(AutomationMessageHeaderContract message)
        {
            Channel.SubmitMessage(message);
        }
    }
}
