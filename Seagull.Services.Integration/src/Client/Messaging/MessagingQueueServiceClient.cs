/*
 * Client proxy for the messaging queue service. It implements the service contract by passing
 * submitted messages and client refresh requests straight to the WCF channel from WcfClientBase.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.PeerResolvers;
using System.Security.Principal;
using System.Net.NetworkInformation;

using Seagull.Framework;
using Seagull.Framework.Services.Client;
using Seagull.Services.Integration.Contracts.Messaging;

namespace Seagull.Services.Integration.Client.Messaging
{
    class MessagingQueueServiceClient : WcfClientBase<IMessagingQueueService>, IMessagingQueueService
    {
        public MessagingQueueServiceClient()
        {
        }

        /// <summary>
        /// Uses a named endpoint configuration and requests Identification impersonation, so the
        /// service can identify the caller but cannot act as it.
        /// </summary>
        public MessagingQueueServiceClient(string endpointConfigurationName) : base(endpointConfigurationName, null, TokenImpersonationLevel.Identification)
        {
        }

        public void SubmitMessage(AutomationMessageHeaderContract message)
        {
            Channel.SubmitMessage(message);
        }

        public void RefreshMessagesOnClient(RefreshMessagesOnClientRequest request)
        {
            Channel.RefreshMessagesOnClient(request);
        }
    }
}
