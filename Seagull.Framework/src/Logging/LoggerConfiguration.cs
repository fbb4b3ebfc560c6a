namespace Seagull.Framework.Logging
{
    using System.Collections.Generic;

    using NLog;
    using NLog.Config;

    using Seagull.Framework.Logging.Targets;

    /// <summary>
    /// Adds the program's own targets to the NLog configuration read from the config file (or to an
    /// empty one when there is none), each with a rule for every logger from its lowest level up.
    /// </summary>
    public class LoggerConfiguration
    {
        private readonly List<LoggerTarget> _targets = new List<LoggerTarget>();

        public List<LoggerTarget> Targets
        {
            get { return _targets; }
        }

        public void Initialize()
        {
            LoggingConfiguration config = LogManager.Configuration ?? new LoggingConfiguration();
            foreach (LoggerTarget loggerTarget in _targets)
            {
                var target = loggerTarget.CreateTarget();
                target.Name = loggerTarget.Name;
                config.AddTarget(loggerTarget.Name, target);
                config.LoggingRules.Add(new LoggingRule("*", ToNLogLevel(loggerTarget.LowestLogLevel), target));
            }
            // Assigning the configuration again makes NLog apply the new targets and rules.
            LogManager.Configuration = config;
        }

        /// <summary>
        /// Reads the configuration file again, so layouts and file names see the current
        /// environment. Does nothing when no configuration is loaded.
        /// </summary>
        public static void Reload()
        {
            LoggingConfiguration config = LogManager.Configuration;
            if (config != null)
            {
                LogManager.Configuration = config.Reload() ?? config;
            }
        }

        public static NLog.LogLevel ToNLogLevel(LogLevel logLevel)
        {
            switch (logLevel)
            {
                case LogLevel.Trace:
                    return NLog.LogLevel.Trace;
                case LogLevel.Info:
                    return NLog.LogLevel.Info;
                case LogLevel.Warning:
                    return NLog.LogLevel.Warn;
                case LogLevel.Error:
                    return NLog.LogLevel.Error;
                default:
                    return NLog.LogLevel.Off;
            }
        }
    }
}
