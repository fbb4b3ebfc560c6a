/*
 * Carries a named log message and its severity as a plain data object.
 */
namespace Seagull.IntegrationUI.Messaging.ViewModels.Messages
{
    public class LogMessageInControlMessage
    {
        /// <summary>
        /// Values rise with severity: Trace 0, Information 1, Warning 2, Error 3.
        /// </summary>
        public enum SeverityLevel
        {
            Trace = 0,
            Information,
            Warning,
            Error
        };

        public LogMessageInControlMessage(string name, string message, SeverityLevel severityLevel)
        {
            Name = name;
            Message = message;
            Level = severityLevel;
        }

        public string Name { get; set; }
        public SeverityLevel Level { get; set; }
        public string Message { get; set; }
    }
}
