/*
 * Receives calls pushed by the messaging server and relays them to callbacks set by
 * MessageWatcher, returning an empty response whether or not a callback is set.
 */
using System;
using System.ServiceModel;
using Seagull.Services.Integration.Contracts.Messaging;

namespace Seagull.Services.Integration.Client.Messaging
{
    /// <summary>
    /// Single lets MessageWatcher host a prebuilt instance; Multiple lets WCF run calls on it
    /// concurrently, so the callbacks must tolerate being invoked on several threads at once.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class MessagingClientService : IMessagingClientService
    {
        public Action<AutomationMessageHeaderContract> MessageReceived { get; set; }
        public Action Refreshed { get; set; }

        public SendMessageToClientResponse SendMessageToClient(SendMessageToClientRequest request)
        {
            if (MessageReceived != null)
            {
                MessageReceived(request.Message);
            }
            return new SendMessageToClientResponse();
        }

        public RefreshMessagesOnClientResponse RefreshMessagesOnClient(RefreshMessagesOnClientRequest request)
        {
            if (Refreshed != null)
            {
                Refreshed();
            }
            return new RefreshMessagesOnClientResponse();
        }
    }
}
