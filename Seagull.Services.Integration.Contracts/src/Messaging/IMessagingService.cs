/*
 * Declares request-reply WCF operations for subscribing, unsubscribing and pinging the messaging
 * service.
 */
using System.ServiceModel;

namespace Seagull.Services.Integration.Contracts.Messaging
{
    [ServiceContract]
    public interface IMessagingService
    {
        [OperationContract]
        SubscribeResponse Subscribe(SubscribeRequest request);

        [OperationContract]
        UnsubscribeResponse Unsubscribe(UnsubscribeRequest request);

        [OperationContract]
        PingResponse Ping(PingRequest request);
    }
}
