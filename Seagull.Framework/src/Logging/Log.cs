/*
 * Wraps an NLog logger named after the type that constructs it and routes every level-specific
 * call into one of two WriteMessageInternal bodies. Each write first checks that logging is
 * configured and enabled, that a rule matches the logger name and that the level is on, then
 * builds a LogEventInfo with Source, timestamp ticks, an optional message number and, for Trace or
 * Assert, the caller's stack frame. The dictionary overloads also copy caller-supplied properties.
 * Stack-frame skip counts depend on the exact chain of wrapper calls.
 */
namespace Seagull.Framework.Logging
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Diagnostics.Contracts;
    using System.Linq;
    
    using NLog;
    using NLog.Config;
    using NLog.Targets;

    public class Log
    {
        private Logger _logger;
        private string _loggerName;

        /// <summary>
        /// GetLoggerName(2) skips GetLoggerName and this constructor, so the name is the full name
        /// of the type whose method ran new Log(); a method without a declaring type gives its bare
        /// name.
        /// </summary>
        public Log()
        {
            _loggerName = GetLoggerName(2);
            _logger = LogManager.GetLogger(_loggerName);
        }

        #region Public Methods

        /// <summary>
        /// Message number 0 means none; no MessageNumber property is added for it.
        /// </summary>
        public void Trace(string message, params object[] args)
        {
            WriteMessageInternal(LogLevel.Trace, 0, message, args);
        }
        public void Trace(int messageNumber, string message, params object[] args)
        {
            WriteMessageInternal(LogLevel.Trace, messageNumber, message, args);
        }

        [Localizable(false)]
        public void Info(string message, params object[] args)
        {
            WriteMessageInternal(LogLevel.Info, 0, message, args);
        }
        public void Info(int messageNumber, string message, params object[] args)
        {
            WriteMessageInternal(LogLevel.Info, messageNumber, message, args);
        }

        [Localizable(false)]
        public void Warning(string message, params object[] args)
        {
            WriteMessageInternal(LogLevel.Warning, 0, message, args);
        }
        public void Warning(int messageNumber, string message, params object[] args)
        {
            WriteMessageInternal(LogLevel.Warning, messageNumber, message, args);
        }

        public void Error(string message, params object[] args)
        {
            WriteMessageInternal(LogLevel.Error, 0, message, args);
        }
        public void Error(int messageNumber, string message, params object[] args)
        {
            WriteMessageInternal(LogLevel.Error, messageNumber, message, args);
        }

        /// <summary>
        /// Logs at Error with no condition and forces LoggerCallSite, so the frame that called
        /// Assert is recorded.
        /// </summary>
        public void Assert(string message, params object[] args)
        {
            const int messageNumber = 0;
            const bool forceLoggerCallSite = true;
            WriteMessageInternal(LogLevel.Error, messageNumber, forceLoggerCallSite, message, args);
        }
        /// <summary>
        /// Logs only when condition is false.
        /// </summary>
        public void Assert(bool condition, string message, params object[] args)
        {
            if (!condition)
            {
                const int messageNumber = 0;
                const bool forceLoggerCallSite = true;
                WriteMessageInternal(LogLevel.Error, messageNumber, forceLoggerCallSite, message, args);
            }
        }

        public void Write(LogLevel logLevel, string message, params object[] args)
        {
            WriteMessageInternal(logLevel, 0, message, args);
        }
        public void Write(LogLevel logLevel, int messageNumber, string message, params object[] args)
        {
            WriteMessageInternal(logLevel, messageNumber, message, args);
        }

        /// <summary>
        /// Goes straight to the dictionary overload with no intermediate overload, which is why
        /// that body skips 3 frames for Trace.
        /// </summary>
        public void Write(LogLevel logLevel, Dictionary<string, object> parameters, string message, params object[] args)
        {
            WriteMessageInternal(logLevel, 0, parameters, message, args);
        }
        public void Write(LogLevel logLevel, int messageNumber, Dictionary<string, object> parameters, string message, params object[] args)
        {
            WriteMessageInternal(logLevel, messageNumber, parameters, message, args);
        }
        #endregion // Public Methods

        #region Private Methods

        [Conditional("DEBUG")]
        private void DebugBreak()
        {
            if (Debugger.IsAttached)
            {
                Debugger.Break();
            }
        }

        /// <summary>
        /// Trace, Info, Warning, Error and the Write overloads without a dictionary all pass
        /// through here with forceLoggerCallSite false.
        /// </summary>
        private void WriteMessageInternal(LogLevel logLevel, int messageNumber, string message, params object[] args)
        {
            const bool forceLoggerCallSite = false;
            WriteMessageInternal(logLevel, messageNumber, forceLoggerCallSite, message, args);
        }
        private void WriteMessageInternal(LogLevel logLevel, int messageNumber, bool forceLoggerCallSite, string message, params object[] args)
        {
            // IsEnabled must run first because IsLoggerRuleEnabled reads LogManager.Configuration,
            // which IsEnabled has confirmed is not null.
            if (!IsEnabled()) { return; }

            if (!IsLoggerRuleEnabled(_loggerName)) { return; }

            if (!IsLoggerLevelEnabled(_logger, logLevel)) { return; }

            NLog.LogLevel nlogLevel = LoggerConfiguration.ToNLogLevel(logLevel);
            // The message and args are handed to NLog as-is with a null format provider; this
            // class does no formatting itself.
            LogEventInfo logEvent = new LogEventInfo(nlogLevel, _loggerName, null, message, args);

            logEvent.Properties["Source"] = _loggerName;
            // Ticks come from local time, not UTC.
            logEvent.Properties["MessageTimestampTicks"] = DateTime.Now.Ticks;

            if (messageNumber != 0)
            {
                // Stored as a string, so 42 becomes "42".
                logEvent.Properties["MessageNumber"] = messageNumber.ToString();
            }

            // normally don't want to write the full call stack for non-debug level messages
            // however, add the LoggerCallSite now for the case where the logger writes a message via
            // a higher-level call, such as from Logger::Assert()
            //
            if (logLevel == LogLevel.Trace || forceLoggerCallSite)
            {
                // Three frames up is the caller of Assert. For Trace the call passes through one
                // more overload, so one more frame is skipped. Adding or removing a
                // wrapper shifts which frame is reported.
                logEvent.Properties["LoggerCallSite"] = GetStackMethodNameAndLine(forceLoggerCallSite ? 3 : 4);
            }

            // now pass the message on to NLog
            _logger.Log(logEvent);
        }
        private void WriteMessageInternal(LogLevel logLevel, int messageNumber, Dictionary<string, object> parameters, string message, params object[] args)
        {
            if (!IsEnabled()) { return; }

            if (!IsLoggerRuleEnabled(_loggerName)) { return; }

            if (!IsLoggerLevelEnabled(_logger, logLevel)) { return; }

            NLog.LogLevel nlogLevel = LoggerConfiguration.ToNLogLevel(logLevel);
            var logEvent = new LogEventInfo(nlogLevel, _loggerName, null, message, args);

            logEvent.Properties["Source"] = _loggerName;
            logEvent.Properties["MessageTimestampTicks"] = DateTime.Now.Ticks;

            if (messageNumber != 0)
            {
                logEvent.Properties["MessageNumber"] = messageNumber.ToString();
            }

            // Copied after the standard properties, so a key named Source or MessageNumber
            // replaces them; parameters must not be null, since foreach over null throws.
            foreach (var parm in parameters)
            {
                logEvent.Properties[parm.Key] = parm.Value;
            }

            // normally don't want to write the full call stack for non-debug level messages
            //
            if (logLevel == LogLevel.Trace)
            {
                // Frame 0 is GetStackMethodNameAndLine, 1 this method and 2 Write, so frame 3 is
                // the caller of Write.
                logEvent.Properties["LoggerCallSite"] = GetStackMethodNameAndLine(3);
            }

            // now pass the message on to NLog
            _logger.Log(logEvent);
        }

        /// <summary>
        /// False when no NLog configuration is loaded or logging is globally disabled.
        /// </summary>
        private static bool IsEnabled()
        {
            if (LogManager.Configuration == null)
            {
                return false;
            }

            if (!LogManager.IsLoggingEnabled())
            {
                return false;
            }
            return true;
        }

        private static bool IsLoggerRuleEnabled(string loggerName)
        {
            // True when at least one configured rule's name pattern matches, whatever that rule's
            // levels; with no match the message is dropped before any level check.
            var allRulesSkipped = LogManager.Configuration.LoggingRules.Where(rule => rule.NameMatches(loggerName)).Count() == 0;
            return !allRulesSkipped;
        }

        private static bool IsLoggerLevelEnabled(Logger logger, LogLevel level)
        {
            // Maps the four LogLevel values to the NLog logger's own switches; any other value
            // returns false, so such messages are never written.
            if (level == LogLevel.Error)
            {
                return logger.IsErrorEnabled;
            }

            if (level == LogLevel.Warning)
            {
                return logger.IsWarnEnabled;
            }

            if (level == LogLevel.Info)
            {
                return logger.IsInfoEnabled;
            }

            if (level == LogLevel.Trace)
            {
                return logger.IsTraceEnabled;
            }
            return false;
        }
        private static string GetStackMethodNameAndLine(int methodsToSkip)
        {
            bool fNeedFileInfo = true;
            // Built with file info, the frame carries file and line when symbols exist; wrapping
            // it in a StackTrace and calling ToString formats just that one frame.
            var stackFrame = new StackFrame(methodsToSkip, fNeedFileInfo);
            var stackTrace = new StackTrace(stackFrame);
            return stackTrace.ToString();
        }

        private static string GetLoggerName(int methodsToSkip)
        {
            bool fNeedFileInfo = true;
            var stackFrame = new StackFrame(methodsToSkip, fNeedFileInfo);
            new StackTrace(stackFrame);
            var methodBase = stackFrame.GetMethod();
            var methodType = methodBase.DeclaringType;
            if (methodType == null)
            {
                return methodBase.Name;
            }
            return methodType.FullName;
        }

        #endregion // Private Methods
    }
}
