/*
 * Exposes the messaging contract's two operations as ordinary method calls on a WCF channel that
 * the base class supplies.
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
    /// <summary>
    /// Thin WCF proxy where each call goes straight to the base class Channel with no translation
    /// or error handling.
    /// </summary>
    class MessagingClientServiceClient : WcfClientBase<IMessagingClientService>, IMessagingClientService
    {
        public MessagingClientServiceClient()
        {
        }

        /// <summary>
        /// The base constructor takes the address before the binding, reversing this constructor's
        /// parameter order, and asks for Identification, which lets the service learn the caller's
        /// identity but not act as that caller.
        /// </summary>
        public MessagingClientServiceClient(Binding binding, EndpointAddress remoteAddress)
            : base(remoteAddress, binding, TokenImpersonationLevel.Identification)
        {
        }

        public SendMessageToClientResponse SendMessageToClient(SendMessageToClientRequest request)
        {
            // Whatever the channel throws, such as faults or timeouts, reaches the caller
            // unchanged.
            return Channel.SendMessageToClient(request);
        }

        public RefreshMessagesOnClientResponse RefreshMessagesOnClient(RefreshMessagesOnClientRequest request)
        {
            return Channel.RefreshMessagesOnClient(request);
        }
    }
}
