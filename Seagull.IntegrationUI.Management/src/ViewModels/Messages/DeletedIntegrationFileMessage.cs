/*
 * Carries the view model of a deleted integration file as a message object; the constructor sets
 * it.
 */
using Caliburn.Micro;

namespace Seagull.IntegrationUI.Management.ViewModels.Messages
{
    public class DeletedIntegrationFileMessage
    {
        public IntegrationFileViewModel IntegrationFileViewModel { get; set; }
        public DeletedIntegrationFileMessage(IntegrationFileViewModel integrationFileViewModel)
        {
            IntegrationFileViewModel = integrationFileViewModel;
        }
    }
}
