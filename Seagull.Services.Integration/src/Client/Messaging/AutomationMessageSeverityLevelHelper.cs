/*
 * Turns a case-insensitive severity word into AutomationMessageSeverityLevel, with Error as the
 * fallback.
 */
using System;

namespace Seagull.Services.Integration.Client.Messaging
{
    public static class AutomationMessageSeverityLevelHelper
    {
        public static AutomationMessageSeverityLevel FromString(string severityLevelString)
        {
            // Null, empty or whitespace-only text counts as Error, like any unrecognised word.
            if (string.IsNullOrWhiteSpace(severityLevelString))
                return AutomationMessageSeverityLevel.Error;

            AutomationMessageSeverityLevel severityLevel = AutomationMessageSeverityLevel.Trace;
            // Only trace, info, warn and error are matched; "Information" or "warning" fall to
            // default and give Error. ToLower here uses the current culture.
            switch (severityLevelString.ToLower())
            {
                case "trace":
                    severityLevel = AutomationMessageSeverityLevel.Trace;
                    break;
                case "info":
                    severityLevel = AutomationMessageSeverityLevel.Information;
                    break;
                case "warn":
                    severityLevel = AutomationMessageSeverityLevel.Warning;
                    break;
                case "error":
                default:
                    severityLevel = AutomationMessageSeverityLevel.Error;
                    break;
            }

            return severityLevel;
        }
    }
}
