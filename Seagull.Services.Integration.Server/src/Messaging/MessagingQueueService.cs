/*
 * WCF endpoint that turns two incoming service calls into callbacks set by the hosting code.
 * SubmitMessage forwards each message to MessageReceived, and RefreshMessagesOnClient fires
 * Refreshed. The callbacks must be assigned before calls arrive, or the calls are dropped without
 * notice. Exceptions thrown by a callback are logged, not passed back to the WCF caller.
 */
using System;
using System.Linq;
using System.ServiceModel;
using Seagull.Services.Integration.Contracts.Messaging;
using Seagull.Services.Integration.Server.Properties;
using Seagull.Framework.Logging;
using Seagull.Framework.Extensions;

namespace Seagull.Services.Integration.Server.Messaging
{
    /// <summary>
    /// One service object serves every call, and WCF runs only one call at a time, so the callbacks
    /// never run concurrently through this service.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Single)]
    public class MessagingQueueService : IMessagingQueueService
    {
        /// <summary>
        /// Static, so a single log instance is shared across all instances of this class.
        /// </summary>
        private static Log _log = new Log();

        #region Constructors
        /// <summary>
        /// Constructor
        /// </summary>
        public MessagingQueueService()
        {

        }
        #endregion Constructors

        public Action<AutomationMessageHeaderContract> MessageReceived { get; set; }

        public Action Refreshed { get; set; }

        public void SubmitMessage(AutomationMessageHeaderContract message)
        {
            try
            {
                if (MessageReceived != null)
                {
                    MessageReceived(message);
                }
            }
            catch (Exception exc)
            {
                _log.Error(MessagingResources.Msg_UnableToProcessQueueMessage, exc.FlattenMessage(), message.ToString());
            }
        }

        /// <summary>
        /// The request parameter is not read; every call does the same thing and simply raises
        /// Refreshed.
        /// </summary>
        public void RefreshMessagesOnClient(RefreshMessagesOnClientRequest request)
        {
            try
            {
                if (Refreshed != null)
                {
                    Refreshed();
                }
            }
            catch (Exception exc)
            {
                _log.Error(MessagingResources.Msg_UnableToRefreshClients, exc.FlattenMessage());
            }
        }
    }
}
