/*
 * Static logging front end that forwards messages to one shared Framework.Logging.Log instance,
 * which the static constructor creates. Each public method first filters by the minimum level. It
 * then prefixes the message with the class and method name of whoever called it. Finally it hands
 * the result to LogMessage, which picks the matching method on the shared instance. The minimum
 * level starts at Trace, so everything is logged until SetMinimumLogLevel is called, and that
 * setting is shared by all callers.
 */
using System;
using System.Diagnostics;
using Seagull.Framework.Logging;

namespace Seagull.IO.Zatar
{
    public class Log
    {
        static Log()
        {
            _log = new Framework.Logging.Log();
        }

        public static void SetMinimumLogLevel(LogLevel level)
        {
            _minimumLogLevel = level;
        }

        public static void Trace(string message, params object[] args)
        {
            // Levels are compared by equality rather than by order, so Trace messages pass only
            // when the minimum is exactly Trace.
            if (_minimumLogLevel == LogLevel.Trace)
            {
                LogMessage(LogLevel.Trace, FormatMessageWithCallerInformation(message), args);
            }
        }

        public static void Info(string message, params object[] args)
        {
            if (_minimumLogLevel == LogLevel.Trace || _minimumLogLevel == LogLevel.Info)
            {
                LogMessage(LogLevel.Info, FormatMessageWithCallerInformation(message), args);
            }
        }

        public static void Warning(string message, params object[] args)
        {
            // Warnings pass for any minimum level except Error, including any level value not
            // handled elsewhere in this class.
            if (_minimumLogLevel != LogLevel.Error)
            {
                LogMessage(LogLevel.Warning, FormatMessageWithCallerInformation(message), args);
            }
        }

        public static void Error(string message, params object[] args)
        {
            // Errors are never filtered, whatever the minimum level.
            LogMessage(LogLevel.Error, FormatMessageWithCallerInformation(message), args);
        }

        /// <summary>
        /// The exception text is appended before formatting; when custom arguments are given, and
        /// so the message is formatted, its braces are escaped so the format call keeps them as
        /// literal text.
        /// </summary>
        public static void Exception(Exception exception, string customMessage, params object[] customMessageArgs)
        {
            string logMessage = FormatMessageWithCallerInformation(customMessage) + ": Exception occurred";
            if (exception != null)
            {
                string exceptionText = exception.ToString();
                if (customMessageArgs != null && customMessageArgs.Length > 0)
                {
                    exceptionText = exceptionText.Replace("{", "{{").Replace("}", "}}");
                }
                logMessage = logMessage + ": " + exceptionText;
            }
            // This is also logged without checking the minimum level; a null exception leaves just
            // the prefixed message followed by ": Exception occurred".
            LogMessage(LogLevel.Error, logMessage, customMessageArgs);
        }

        private static string FormatMessageWithCallerInformation(string message)
        {
            // Frame 0 is this method and frame 1 the public Log method that called it, so frame 2
            // is the code that called Log; this only holds while this method is called directly
            // from those public methods.
            StackFrame callerStackFrame = new StackFrame(2);
            if (callerStackFrame != null)
            {
                System.Reflection.MethodBase caller = callerStackFrame.GetMethod();
                if (caller != null)
                {
                    string methodName = caller.Name;
                    string className = caller.DeclaringType == null ? "<Not Available>" : caller.DeclaringType.Name;

                    // Example: a call from Printer.Send with message "done" yields "Printer Send:
                    // done"; the message is inserted as a value, so its braces are left untouched
                    // at this step.
                    return string.Format("{0} {1}: {2}", className, methodName, message);
                }
            }

            return message;
        }

        private static void LogMessage(LogLevel level, string message, params object[] args)
        {
            switch (level)
            {
                case LogLevel.Error:
                    _log.Error(message, args);
                    break;

                case LogLevel.Warning:
                    _log.Warning(message, args);
                    break;

                case LogLevel.Info:
                    _log.Info(message, args);
                    break;

                case LogLevel.Trace:
                // Any level not listed above falls through to trace output.
                default:
                    _log.Trace(message, args);
                    break;
            }
        }

        private static Framework.Logging.Log _log;
        private static LogLevel _minimumLogLevel = LogLevel.Trace;
    }
}
