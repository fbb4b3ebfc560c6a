namespace Seagull.IntegrationUI.Messaging
{
    /// <summary>
    /// Severity of an integration message; the first four match the service's AutomationMessageSeverityLevel.
    /// </summary>
    public enum IntegrationMessageSeverityLevel
    {
        Trace,
        Information,
        Warning,
        Error,
        ActivityCompleted
    }
}

namespace Seagull.IntegrationUI.Messaging.Models
{
    /// <summary>
    /// Kind of an integration message, as the engine numbers it (1 action message, 2 integration event, 3 action event).
    /// </summary>
    public enum IntegrationMessageType
    {
        Integration,
        Action,
        IntegrationEvent,
        ActionEvent
    }

    /// <summary>
    /// File formats a message list exports to.
    /// </summary>
    public enum ExportFormat
    {
        Xml,
        Csv
    }
}
