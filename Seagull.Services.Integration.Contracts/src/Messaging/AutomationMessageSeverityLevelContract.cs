/*
 * Message severities, numbered from Trace (0) up to Error (3).
 */
namespace Seagull.Services.Integration.Contracts.Messaging
{
    public enum AutomationMessageSeverityLevelContract
    {
        Trace,
        Information,
        Warning,
        Error
    }
}
