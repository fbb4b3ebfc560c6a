/*
 * Wraps a single integration message for publishing; the constructor fills a settable Message
 * property that any holder can later replace.
 */
namespace Seagull.IntegrationUI.Messaging.ViewModels.Messages
{
    public class NewIntegrationMessage
    {
        public NewIntegrationMessage(Seagull.IntegrationUI.Messaging.Models.Interfaces.IIntegrationMessage message)
        {
            Message = message;
        }

        public Seagull.IntegrationUI.Messaging.Models.Interfaces.IIntegrationMessage Message { get; set; }
    }
}
