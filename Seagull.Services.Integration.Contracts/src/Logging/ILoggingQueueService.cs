/*
 * Declares a one-way WCF contract for handing automation message headers to a logging queue.
 */
using System.ServiceModel;
using Seagull.Services.Integration.Contracts.Messaging;

namespace Seagull.Services.Integration.Contracts.Logging
{
    [ServiceContract]
    [ServiceKnownType(typeof(AutomationMessageHeaderContract))]
    public interface ILoggingQueueService
    {
        /// <summary>
        /// Action "*" lets this operation receive messages with any action, and IsOneWay means
        /// callers get no reply.
        /// </summary>
        [OperationContract(IsOneWay = true, Action = "*")]
        void SubmitMessage(AutomationMessageHeaderContract message);
    }
}
