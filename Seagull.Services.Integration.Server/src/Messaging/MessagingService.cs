using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Seagull.Framework.Extensions;
using Seagull.Framework.Logging;
using Seagull.Services.Integration.Client.Messaging;
using Seagull.Services.Integration.Contracts.Messaging;

namespace Seagull.Services.Integration.Server.Messaging
{
    /// <summary>
    /// The messaging service: keeps the subscriptions of the message watchers and sends each routed
    /// message to the client services whose service sources it matches (all, when a subscription
    /// names none). A client that cannot be reached loses its subscription until its next ping.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class MessagingService : IMessagingService
    {
        private static Log _log = new Log();
        private readonly Dictionary<Guid, SubscribeRequest> _subscriptions = new Dictionary<Guid, SubscribeRequest>();

        public SubscribeResponse Subscribe(SubscribeRequest request)
        {
            var id = Guid.NewGuid();
            lock (_subscriptions)
                _subscriptions[id] = request;
            return new SubscribeResponse { SubscriptionID = id };
        }

        public UnsubscribeResponse Unsubscribe(UnsubscribeRequest request)
        {
            lock (_subscriptions)
                return new UnsubscribeResponse { Success = _subscriptions.Remove(request.SubscriptionID) };
        }

        /// <summary>
        /// A ping renews the subscription from the client's address and sources.
        /// </summary>
        public PingResponse Ping(PingRequest request)
        {
            if (request.SubscriptionID != Guid.Empty && !string.IsNullOrWhiteSpace(request.Address))
            {
                lock (_subscriptions)
                    _subscriptions[request.SubscriptionID] = new SubscribeRequest { Address = request.Address, ClientName = request.ClientName, ServiceSourcesToWatch = request.ServiceSourcesToWatch };
            }
            return new PingResponse();
        }

        public void Route(AutomationMessageHeaderContract message)
        {
            string source = message.Message == null ? null : message.Message.ServiceSource;
            ForEachClient(s => s.ServiceSourcesToWatch == null || s.ServiceSourcesToWatch.Count == 0 || s.ServiceSourcesToWatch.Contains(source),
                address => new MessagingClient().Send(message, address));
        }

        public void Refresh()
        {
            ForEachClient(s => true, address => new MessagingClient().RefreshMessages(address));
        }

        private void ForEachClient(Func<SubscribeRequest, bool> match, Action<string> send)
        {
            List<KeyValuePair<Guid, SubscribeRequest>> subscriptions;
            lock (_subscriptions)
                subscriptions = _subscriptions.Where(s => match(s.Value)).ToList();

            foreach (var subscription in subscriptions)
            {
                try
                {
                    send(subscription.Value.Address);
                }
                catch (Exception ex)
                {
                    _log.Warning("Message client {0} at {1} dropped: {2}", subscription.Value.ClientName, subscription.Value.Address, ex.FlattenMessage());
                    lock (_subscriptions)
                        _subscriptions.Remove(subscription.Key);
                }
            }
        }
    }
}
