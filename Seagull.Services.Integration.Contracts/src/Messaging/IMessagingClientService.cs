/*
 * Declares request-reply WCF operations for sending a message to a client and refreshing its
 * messages.
 */
using System.ServiceModel;

namespace Seagull.Services.Integration.Contracts.Messaging
{
    [ServiceContract]
    public interface IMessagingClientService
    {
        [OperationContract]
        SendMessageToClientResponse SendMessageToClient(SendMessageToClientRequest request);
        
        [OperationContract]
        RefreshMessagesOnClientResponse RefreshMessagesOnClient(RefreshMessagesOnClientRequest request);
    }
}
