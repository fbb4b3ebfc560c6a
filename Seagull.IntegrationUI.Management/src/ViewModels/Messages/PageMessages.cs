namespace Seagull.IntegrationUI.Management.ViewModels.Messages
{
    using Seagull.IntegrationUI.Management.Models;

    /// <summary>
    /// Published when an integration server is selected (null when none is left).
    /// </summary>
    public class SelectIntegrationServerMessage
    {
        public SelectIntegrationServerMessage(IntegrationServer integrationServer)
        {
            IntegrationServer = integrationServer;
        }

        public IntegrationServer IntegrationServer { get; set; }
    }

    /// <summary>
    /// Published to open the new deployment dialog.
    /// </summary>
    public class AddNewDeploymentMessage
    {
    }

    /// <summary>
    /// Published by a child view model so its parents re-read a property of theirs (e.g. CanStart).
    /// </summary>
    public class NotifyParentCollectionPropertyChangeMessage
    {
        public NotifyParentCollectionPropertyChangeMessage(string propertyName)
        {
            PropertyName = propertyName;
        }

        public string PropertyName { get; set; }
    }
}
