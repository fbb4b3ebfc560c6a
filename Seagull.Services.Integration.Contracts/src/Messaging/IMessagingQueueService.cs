/*
 * Declares one-way WCF operations for queueing automation messages and client refresh requests;
 * callers get no reply.
 */
using System.ServiceModel;

namespace Seagull.Services.Integration.Contracts.Messaging
{
    [ServiceContract]
    [ServiceKnownType(typeof(AutomationMessageHeaderContract))]
    public interface IMessagingQueueService
    {
        [OperationContract(IsOneWay = true)]
        void SubmitMessage(AutomationMessageHeaderContract message);
        
        /// <summary>
        /// Takes the same request type as IMessagingClientService.RefreshMessagesOnClient but
        /// returns no response.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void RefreshMessagesOnClient(RefreshMessagesOnClientRequest request);
    }
}
