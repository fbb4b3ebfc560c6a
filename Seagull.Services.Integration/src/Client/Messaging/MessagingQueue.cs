/*
 * Sends automation messages and refresh requests to a messaging queue service, each through a
 * short-lived client opened from a named endpoint configuration. Send copies the fields of an
 * AutomationMessage into a message contract wrapped in a header contract, then submits it.
 * RefreshMessagesOnClient sends an empty request instead. The class keeps no state between calls,
 * so its methods can be called in any order.
 */
using Seagull.Services.Integration.Client.Messaging;
using Seagull.Services.Integration.Contracts;
using Seagull.Services.Integration.Contracts.Messaging;

namespace Seagull.Services.Integration.Client.Messaging
{
    /// <summary>
    /// Sends messages through a queue client built from a named endpoint configuration.
    /// </summary>
    public class MessagingQueue
    {
        public MessagingQueue()
        {
        }

        /// <summary>
        /// taskMessage must be non-null. A new queue client is created and disposed for each send.
        /// </summary>
        public void Send(string endpointConfigurationName, AutomationMessage taskMessage)
        {
            // A null taskMessage throws here, before any client is created. The severity level is
            // converted by a plain cast, so the two severity enums must keep matching underlying
            // values or the wrong level is sent.
            var request = new AutomationMessageHeaderContract
            {
                Message = new AutomationMessageContract
                {
                    MessageType = taskMessage.MessageType,
                    MessageTimestampTicks = taskMessage.MessageTimestampTicks,
                    MessageTimestamp = taskMessage.MessageTimestamp,
                    MessageNumber = taskMessage.MessageNumber,
                    SeverityLevel = (AutomationMessageSeverityLevelContract)taskMessage.SeverityLevel,
                    Message = taskMessage.Message,
                    User = taskMessage.User,
                    MachineName = taskMessage.MachineName,
                    Source = taskMessage.Source,
                    ServiceSource = taskMessage.ServiceSource,
                    ServiceInstanceName = taskMessage.ServiceInstanceName,
                    IntegrationActionState = taskMessage.IntegrationActionState,
                    ActionGUID = taskMessage.ActionGUID,
                    ParentGUID = taskMessage.ParentGUID,
                    IntegrationGUID = taskMessage.IntegrationGUID,
                    ConnectionGUID = taskMessage.ConnectionGUID,
                    IntegrationEventGUID = taskMessage.IntegrationEventGUID,
                    IntegrationFileGUID = taskMessage.IntegrationFileGUID,
                    ActionName = taskMessage.ActionName,
                    IntegrationName = taskMessage.IntegrationName,
                    IntegrationFileName = taskMessage.IntegrationFileName
                }
            };
            // The using block disposes the client when the block ends, including when
            // SubmitMessage throws, so no client outlives a single send.
            using (var messagingQueueService = new MessagingQueueServiceClient(endpointConfigurationName))
            {
                messagingQueueService.SubmitMessage(request);
            }
        }

        /// <summary>
        /// Asks the queue service to tell clients to refresh. A new client is created for each
        /// call.
        /// </summary>
        public void RefreshMessagesOnClient(string endpointConfigurationName)
        {
            // The request is built with no fields set, so the call itself is the signal.
            var request = new RefreshMessagesOnClientRequest();
            // As in Send, the client is disposed even if the call fails.
            using (var messagingQueueService = new MessagingQueueServiceClient(endpointConfigurationName))
            {
                messagingQueueService.RefreshMessagesOnClient(request);
            }
        }
    }
}
