/*
 * Sends one message, or a request to refresh messages, to a messaging-client endpoint at a given
 * address, opening a new connection for each call.
 */
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Channels;

using Seagull.Services.Integration.Contracts.Messaging;

namespace Seagull.Services.Integration.Client.Messaging
{
    public class MessagingClient
    {
        public MessagingClient()
        {
        }

        public void Send(AutomationMessageHeaderContract message, string remoteAddress)
        {
            // Binding settings come from the binding configuration named NetTcpBindingConfig in
            // the application configuration.
            NetTcpBinding binding = new NetTcpBinding("NetTcpBindingConfig");
            // remoteAddress must be a full endpoint URI string; the client is closed when the call
            // returns or throws.
            using (MessagingClientServiceClient client = new MessagingClientServiceClient(binding, new EndpointAddress(remoteAddress)))
            {
                SendMessageToClientRequest request = new SendMessageToClientRequest();
                request.Message = message;

                client.SendMessageToClient(request);
            }
        }

        public void RefreshMessages(string remoteAddress)
        {
            NetTcpBinding binding = new NetTcpBinding("NetTcpBindingConfig");
            using (MessagingClientServiceClient client = new MessagingClientServiceClient(binding, new EndpointAddress(remoteAddress)))
            {
                RefreshMessagesOnClientRequest request = new RefreshMessagesOnClientRequest();
                client.RefreshMessagesOnClient(request);
            }
        }
    }
}
