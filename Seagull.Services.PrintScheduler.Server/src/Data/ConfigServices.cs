/*
 * Declares the configuration section that groups the service's settings into four child elements:
 * cache, print engine, recovery and console. Each is exposed as a typed property over the
 * section's indexer. The configuration system creates each child element when the section loads,
 * so a getter returns an element holding its defaults even when its XML element is absent. The
 * recovery and console element classes below follow the print-engine pattern: a constant attribute
 * name, a cast over the base indexer, and defaults or validators declared in attributes.
 */
using System;
using System.Configuration;
using Seagull.Services.PrintScheduler.Server.Properties;

namespace Seagull.Services.PrintScheduler.Server.Data
{
    public class ConfigServiceSettings : ConfigurationSection
    {
        private const string CacheString = "Cache";
        private const string PrintEngineString = "PrintEngine";
        private const string RecoveryString = "Recovery";
        private const string ConsoleOptionsString = "Console";

        [ConfigurationProperty(CacheString)]
        public ConfigServiceCacheSettings Cache
        {
            get
            {
                return ((ConfigServiceCacheSettings)this[CacheString]);
            }
            
            set
            {
                this[CacheString] = value;
            }
        }

        [ConfigurationProperty(PrintEngineString)]
        public ConfigServicePrintEngineSettings PrintEngine
        {
            get
            {
                return ((ConfigServicePrintEngineSettings)this[PrintEngineString]);
            }

            set
            {
                this[PrintEngineString] = value;
            }
        }

        [ConfigurationProperty(RecoveryString)]
        public ConfigServiceRecoverySettings Recovery
        {
            get
            {
                return ((ConfigServiceRecoverySettings)this[RecoveryString]);
            }

            set
            {
                this[RecoveryString] = value;
            }
        }

        [ConfigurationProperty(ConsoleOptionsString)]
        public ConfigServiceConsoleSettings ConsoleOptions
        {
            get
            {
                return ((ConfigServiceConsoleSettings)this[ConsoleOptionsString]);
            }

            set
            {
                this[ConsoleOptionsString] = value;
            }
        }
    }

    public class ConfigServiceRecoverySettings : ConfigurationElement
    {
        private const string TerminateAndRestartUnresponsivePrintEngineString = "TerminateAndRestartUnresponsivePrintEngine";
        private const string TimeBeforeRestartMillisecondsString = "TimeBeforeRestartMilliseconds";

        /// <summary>
        /// This default is a bool literal rather than a string; ConfigurationProperty accepts
        /// either form and converts strings to the property type.
        /// </summary>
        [ConfigurationProperty(TerminateAndRestartUnresponsivePrintEngineString, DefaultValue = true, IsRequired = false)]
        public bool TerminateAndRestartUnresponsivePrintEngine
        {
            get
            {
                return ((bool)this[TerminateAndRestartUnresponsivePrintEngineString]);
            }

            set
            {
                this[TerminateAndRestartUnresponsivePrintEngineString] = value;
            }
        }

        /// <summary>
        /// MinValue -1 admits -1 and every non-negative value; anything lower is rejected on load.
        /// The default of 120000 ms is two minutes, the same as the fallback in
        /// PrintSchedulerServiceRecoverySettings.
        /// </summary>
        [IntegerValidator(MinValue = -1)]
        [ConfigurationProperty(TimeBeforeRestartMillisecondsString, DefaultValue = "120000", IsRequired = false)]
        public int TimeBeforeRestartMilliseconds
        {
            get
            {
                return ((int)this[TimeBeforeRestartMillisecondsString]);
            }

            set
            {
                this[TimeBeforeRestartMillisecondsString] = value;
            }
        }
    }

    public class ConfigServiceConsoleSettings : ConfigurationElement
    {
        private const string EngineVisibilityString = "EngineVisibility";

        /// <summary>
        /// The string default "None" is converted to the EngineVisibility enum, so it must remain a
        /// member name of that enum.
        /// </summary>
        [ConfigurationProperty(EngineVisibilityString, DefaultValue = "None", IsRequired = false)]
        public EngineVisibility EngineVisibility
        {
            get
            {
                return ((EngineVisibility)this[EngineVisibilityString]);
            }

            set
            {
                this[EngineVisibilityString] = value;
            }
        }
    }
}
