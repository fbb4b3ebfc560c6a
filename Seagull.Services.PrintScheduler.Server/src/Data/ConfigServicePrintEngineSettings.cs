/*
 * Binds the print-engine element of the service configuration. Each property reads or writes the
 * element's value store through the base indexer, keyed by the attribute name in the matching
 * constant, and casts the boxed value back to its type. When the section loads, the configuration
 * system fills that store. For any attribute left out, it converts the string DefaultValue to the
 * property type, and it runs the validators on the values it reads. No member has logic of its
 * own, so every range rule lives in the attributes.
 */
using System.Configuration;

namespace Seagull.Services.PrintScheduler.Server.Data
{
    public class ConfigServicePrintEngineSettings : ConfigurationElement
    {
        /// <summary>
        /// Each constant is both the XML attribute name and the indexer key, so renaming one
        /// changes the attribute the configuration file must use.
        /// </summary>
        private const string NumberOfPrintEnginesString = "NumberOfPrintEngines";
        private const string RestartEngineMethodString = "RestartEngineMethod";
        private const string StartupCommandString = "StartupCommand";
        private const string DesktopHeapString = "DesktopHeap";
        private const string RecoverableString = "Recoverable";
        private const string RecoverableQueueNameString = "RecoverableQueueName";
        private const string DynamicEngineScalingString = "DynamicEngineScaling";
        private const string StartOnDemandString = "StartOnDemand";
        private const string MaxDynamicEnginesString = "MaxDynamicEngines";
        private const string IdleShutdownTimeoutString = "IdleShutdownTimeout";

        /// <summary>
        /// Default of -1 with no validator, so any integer, negative ones included, is accepted
        /// from the file; IdleShutdownTimeout below works the same way.
        /// </summary>
        [ConfigurationProperty(MaxDynamicEnginesString, DefaultValue = "-1", IsRequired = false)]
        public int MaxDynamicEngines
        {
            get
            {
                return ((int)this[MaxDynamicEnginesString]);
            }

            set
            {
                this[MaxDynamicEnginesString] = value;
            }
        }

        [ConfigurationProperty(IdleShutdownTimeoutString, DefaultValue = "-1", IsRequired = false)]
        public int IdleShutdownTimeout
        {
            get
            {
                return ((int)this[IdleShutdownTimeoutString]);
            }

            set
            {
                this[IdleShutdownTimeoutString] = value;
            }
        }

        /// <summary>
        /// IntegerValidator with MinValue 1 makes the configuration system reject 0 or negative
        /// counts while loading the element, so the getter never sees them.
        /// </summary>
        [ConfigurationProperty(NumberOfPrintEnginesString, DefaultValue = "1", IsRequired = false)]
        [IntegerValidator(MinValue = 1)]
        public int NumberOfPrintEngines
        {
            get
            {
                return ((int)this[NumberOfPrintEnginesString]);
            }

            set
            {
                this[NumberOfPrintEnginesString] = value;
            }
        }

        /// <summary>
        /// When the attribute is absent the string default is converted to the RestartEngineMethod
        /// enum, so it must match a member name of that enum.
        /// </summary>
        [ConfigurationProperty(RestartEngineMethodString, DefaultValue = "OnlyOnFailure", IsRequired = false)]
        public RestartEngineMethod RestartEngineMethod
        {
            get
            {
                return ((RestartEngineMethod)this[RestartEngineMethodString]);
            }

            set
            {
                this[RestartEngineMethodString] = value;
            }
        }

        [ConfigurationProperty(StartupCommandString, DefaultValue = "", IsRequired = false)]
        public string StartupCommand
        {
            get
            {
                return ((string)this[StartupCommandString]);
            }

            set
            {
                this[StartupCommandString] = value;
            }
        }

        /// <summary>
        /// Validated like the engine count: values below 1 are rejected on load, and 512 is used
        /// when the attribute is absent.
        /// </summary>
        [IntegerValidator(MinValue = 1)]
        [ConfigurationProperty(DesktopHeapString, DefaultValue = "512", IsRequired = false)]
        public int DesktopHeap
        {
            get
            {
                return ((int)this[DesktopHeapString]);
            }
            set
            {
                this[DesktopHeapString] = value;
            }
        }

        /// <summary>
        /// Parsed as a Boolean; the string default "false" applies when the attribute is missing.
        /// </summary>
        [ConfigurationProperty(RecoverableString, DefaultValue = "false", IsRequired = false)]
        public bool Recoverable
        {
            get
            {
                return ((bool)this[RecoverableString]);
            }
            set
            {
                this[RecoverableString] = value;
            }
        }

        [ConfigurationProperty(RecoverableQueueNameString, DefaultValue = "", IsRequired = false)]
        public string RecoverableQueueName
        {
            get
            {
                return ((string)this[RecoverableQueueNameString]);
            }
            set
            {
                this[RecoverableQueueNameString] = value;
            }
        }

        /// <summary>
        /// Like Recoverable, the scaling and start-on-demand switches default to false and carry no
        /// validator.
        /// </summary>
        [ConfigurationProperty(DynamicEngineScalingString, DefaultValue = "false", IsRequired = false)]
        public bool DynamicEngineScaling
        {
            get
            {
                return ((bool)this[DynamicEngineScalingString]);
            }
            set
            {
                this[DynamicEngineScalingString] = value;
            }
        }

        [ConfigurationProperty(StartOnDemandString, DefaultValue = "false", IsRequired = false)]
        public bool StartOnDemand
        {
            get
            {
                return ((bool)this[StartOnDemandString]);
            }

            set
            {
                this[StartOnDemandString] = value;
            }
        }
    }
}
