namespace Seagull.IntegrationUI.Management.Models
{
    /// <summary>
    /// Status of an action as the dashboard shows it.
    /// </summary>
    public enum IntegrationActionStatus
    {
        Stopped,
        WaitingToRun,
        Running,
        Canceled,
        Faulted,
        Disabled
    }

    /// <summary>
    /// Colour of an action's status light.
    /// </summary>
    public enum IntegrationActionStatusColor
    {
        Gray,
        Green,
        Red
    }
}
