namespace Seagull.IntegrationUI.Messaging
{
    /// <summary>
    /// Log message sent on application global messenger.
    /// </summary>
    public class LogIntegrationMessage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LogIntegrationMessage"/> class.
        /// </summary>
        /// <param name="message">Integration Engine message.</param>
        public LogIntegrationMessage(Seagull.IntegrationUI.Messaging.Models.Interfaces.IIntegrationMessage message)
        {
            // Stored as passed, with no null check. Subscribers read it back through Message.
            Message = message;
        }

        /// <summary>
        /// Gets or sets the Integration Engine message.
        /// </summary>
        public Seagull.IntegrationUI.Messaging.Models.Interfaces.IIntegrationMessage Message { get; set; }
    }
}
