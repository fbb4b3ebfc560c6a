/*
 * Client-side severities, numbered 0 to 3 from Trace to Error.
 */
namespace Seagull.Services.Integration.Client.Messaging
{
    public enum AutomationMessageSeverityLevel
    {
        Trace,

        Information,

        Warning,

        Error,
    }
}
