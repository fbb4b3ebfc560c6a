/*
 * Carries action state XML, which MessageDetailsViewModel.PlaybackIntegration publishes for
 * integration events.
 */
namespace Seagull.IntegrationUI.Messaging.ViewModels.Messages
{
    public class PlaybackIntegrationMessage
    {
        public PlaybackIntegrationMessage(string stateXML)
        {
            StateXML = stateXML;
        }

        public string StateXML { get; set; }
    }
}
