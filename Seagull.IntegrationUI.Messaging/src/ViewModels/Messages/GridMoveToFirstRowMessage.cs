namespace Seagull.IntegrationUI.Messaging.ViewModels.Messages
{
    /// <summary>
    /// Grid Move messsage
    /// </summary>
    public class GridMoveToFirstRowMessage
    {
    }
}
