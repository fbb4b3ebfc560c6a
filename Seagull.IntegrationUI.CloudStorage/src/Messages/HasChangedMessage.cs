namespace Seagull.IntegrationUI.CloudStorage.Messages
{
    /// <summary>
    /// One of the storage model has changed message.
    /// It indicates that at least one configuration model has changed.
    /// </summary>
    public class HasChangedMessage
    {
    }
}
