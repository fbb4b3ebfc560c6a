/*
 * Keeps the print engine settings in the service database and falls back to per-instance defaults.
 * Each property setter checks its value where a rule applies, throws FaultException on a bad
 * value, and then stores the value through ServiceSettings.SetDbValue. The entry is chosen by a
 * selector expression. Each getter reads the same entry through ServiceSettings.GetDbValue,
 * passing the matching default field, and then replaces out-of-range values. The default fields
 * come from their initializers or, with the second constructor, from a
 * ConfigServicePrintEngineSettings. ToXml and FromXML convert the settings to and from a
 * PrintEngine element whose properties are XML attributes.
 */
using System;
using System.ServiceModel;
using System.Xml.Serialization;
using Seagull.BarTender.Print;
using Seagull.Framework.Logging;
using Seagull.Framework.Serialization;
using Seagull.Services.PrintScheduler.Server.Properties;

namespace Seagull.Services.PrintScheduler.Server.Data
{
    #region PrintSchedulerServicePrintEngineSettings class
    [XmlRoot("PrintEngine")]
    [Serializable]
    public class PrintSchedulerServicePrintEngineSettings
    {
        #region Fields

        /// <summary>
        /// These ten fields are the fallback values passed to GetDbValue and returned for zero,
        /// negative or unknown stored values. Their values come from the initializers below, and
        /// the config constructor overwrites all of them. _defaultRecoverable has no initializer,
        /// so it starts as false.
        /// </summary>
        bool _defaultRecoverable;
        bool _defaultDynamicEngineScaling = false;
        bool _defaultStartOnDemand = false;
        int _defaultNumberOfEngines = 1;
        int _defaultDesktopHeap = 512;
        RestartEngineMethod _defaultRestartMethod = RestartEngineMethod.OnlyOnFailure;
        string _defaultRecoverableQueueName = string.Empty;
        string _defaultStartupCommand = string.Empty;
        /// <summary>
        /// With these -1 defaults, the MaxDynamicEngines and IdleShutdownTimeout getters return -1
        /// when nothing positive is stored. The setters reject values of zero or less, so a -1 here
        /// can only come from a default.
        /// </summary>
        int _defaultMaxDynamicEngines = -1;
        int _defaultIdleShutdownTimeout = -1;

        #endregion Fields

        /// <summary>Initializes a new instance of the <see cref="PrintSchedulerServicePrintEngineSettings"/> class.</summary>
        public PrintSchedulerServicePrintEngineSettings() { }

        /// <summary>Initializes a new instance of the <see cref="PrintSchedulerServicePrintEngineSettings"/> class.</summary>
        /// <param name="configSettings">The initial settings to be used as defaults.</param>
        public PrintSchedulerServicePrintEngineSettings(ConfigServicePrintEngineSettings configSettings)
        {
            // Copies every default from the config settings, so a null configSettings throws
            // NullReferenceException before any field is set.
            _defaultNumberOfEngines = configSettings.NumberOfPrintEngines;
            _defaultDesktopHeap = configSettings.DesktopHeap;
            _defaultRestartMethod = configSettings.RestartEngineMethod;
            _defaultRecoverableQueueName = configSettings.RecoverableQueueName;
            _defaultRecoverable = configSettings.Recoverable;
            _defaultStartupCommand = configSettings.StartupCommand;
            _defaultDynamicEngineScaling = configSettings.DynamicEngineScaling;
            _defaultStartOnDemand = configSettings.StartOnDemand;
            _defaultIdleShutdownTimeout = configSettings.IdleShutdownTimeout;
            _defaultMaxDynamicEngines = configSettings.MaxDynamicEngines;
        }

        #region Properties (File)

        /// <summary>
        /// Gets or sets the number of print engines (i.e. processes) to be used on the server.
        /// </summary>
        /// <value>The number of print engines.</value>
        [System.Xml.Serialization.XmlAttribute]
        public int NumberOfPrintEngines
        {
            set 
            {
                // Zero passes this check and is stored, but the getter treats a stored 0 as unset
                // and returns the default instead.
                if (value < 0)
                {
                    var message = string.Format(PrintingResources.Msg_InvalidNumberOfPrintEngines, value);
                    throw new FaultException(message);
                }

                // Writes the value to the database entry chosen by the lambda. The getter reads
                // the same entry, so a value set here becomes the value later read back.
                ServiceSettings.SetDbValue(e => e.PrintEngineSetting_NumberOfPrintEngines, value);
            }
            get
            {
                int numberOfEngines;

                try
                {
                    // Any failure of the read or of the int cast lands in the catch, which returns
                    // _defaultNumberOfEngines.
                    numberOfEngines = (int)ServiceSettings.GetDbValue(e => e.PrintEngineSetting_NumberOfPrintEngines, _defaultNumberOfEngines);
                    // Zero means "not set". For example, with a config value of 4 and a stored 0,
                    // the getter returns 4, and with a stored 3 it returns 3.
                    numberOfEngines = numberOfEngines == 0 ? _defaultNumberOfEngines : numberOfEngines;
                }
                catch
                {
                    numberOfEngines = _defaultNumberOfEngines;
                }

                return numberOfEngines;
            }
        }

        /// <summary>
        /// Allows indication of when BarTender's Automation engine should be restarted.
        /// </summary>
        /// <value>The engine restart conditions.</value>
        [System.Xml.Serialization.XmlAttribute]
        public RestartEngineMethod RestartEngineMethod
        {
            set
            {
                // Stores the enum as its integer value. This value is what the getter's switch
                // maps back to an enum member.
                ServiceSettings.SetDbValue( e => e.PrintEngineSetting_RestartMethod, (int)value);        
            }
            get
            {
                RestartEngineMethod restartEngineMethod;

                try
                {
                    // The default handed to GetDbValue is the enum value itself. The result is
                    // cast to int before the switch, and any failure of that cast falls back to
                    // _defaultRestartMethod in the catch.
                    int value = (int)ServiceSettings.GetDbValue(e => e.PrintEngineSetting_RestartMethod, _defaultRestartMethod);
                    // Maps stored integers 0 to 4 to the enum members in their declared order:
                    // EveryCommand, EveryHour, EveryMinute, EveryWeek, OnlyOnFailure.
                    switch(value)
                    {
                        case 0:
                            restartEngineMethod=RestartEngineMethod.EveryCommand;
                            break;
                        case 1:
                            restartEngineMethod=RestartEngineMethod.EveryHour;
                            break;
                        case 2:
                            restartEngineMethod=RestartEngineMethod.EveryMinute;
                            break;
                        case 3:
                            restartEngineMethod=RestartEngineMethod.EveryWeek;
                            break;
                        case 4:
                            restartEngineMethod=RestartEngineMethod.OnlyOnFailure;
                            break;
                        // Any other stored integer, for example 7 or -1, returns
                        // _defaultRestartMethod instead of an undefined enum value.
                        default:
                            restartEngineMethod=_defaultRestartMethod;
                            break;
                    }
                }
                catch
                {
                    restartEngineMethod = _defaultRestartMethod;
                }

                return restartEngineMethod;
            }
        }

        /// <summary>Gets or sets the startup command.</summary>
        /// <value>The startup command.</value>
        [System.Xml.Serialization.XmlAttribute]
        public string StartupCommand
        {
            set 
            {
                // Only null is rejected here. An empty string is stored as-is.
                if (value == null)
                {
                    var message = string.Format(PrintingResources.Msg_InvalidStartupCommand, value);
                    throw new FaultException(message);
                }
                ServiceSettings.SetDbValue(e => e.PrintEngineSetting_StartupCommand, value);     
            }
            get
            {
                string startupCommand;

                try
                {
                    // When the read or the string cast fails, the catch returns string.Empty
                    // rather than _defaultStartupCommand.
                    startupCommand = (string)ServiceSettings.GetDbValue(e => e.PrintEngineSetting_StartupCommand, _defaultStartupCommand);
                }
                catch
                {
                    startupCommand = string.Empty;
                }

                return startupCommand;
            }
        }

        /// <summary>Gets or sets the desktop heap.</summary>
        /// <value>The desktop heap.</value>
        [System.Xml.Serialization.XmlAttribute]
        public int DesktopHeap
        {
            set
            {
                // Negative sizes are rejected, so a stored -1 can only come from the database or
                // from a default.
                if (value < 0)
                {
                    var message = string.Format(PrintingResources.Msg_InvalidDesktopHeap, value);
                    throw new FaultException(message);
                }
                ServiceSettings.SetDbValue(e => e.PrintEngineSetting_DesktopHeap, value);
            }
            get
            {
                int desktop;

                try
                {
                    desktop = (int)ServiceSettings.GetDbValue(e => e.PrintEngineSetting_DesktopHeap, _defaultDesktopHeap);
                    // A stored -1 stands for "not set". For example, with the field default, a
                    // stored -1 returns 512 and a stored 1024 returns 1024.
                    desktop = desktop == -1 ? _defaultDesktopHeap : desktop;
                }
                catch
                {
                    desktop = _defaultDesktopHeap;
                }

                return desktop;
            }
        }

        /// <summary>Gets or sets a value indicating whether recoverable.</summary>
        /// <value><c>true</c> if recoverable; otherwise, <c>false</c>.</value>
        [System.Xml.Serialization.XmlAttribute]
        public bool Recoverable
        {
            set
            {
                // This setter does no validation, and neither do the setters for
                // RecoverableQueueName, DynamicEngineScaling and StartOnDemand.
                ServiceSettings.SetDbValue(e => e.PrintEngineSetting_Recoverable, value);
            }
            get
            {
                try
                {
                    return (bool)ServiceSettings.GetDbValue(e => e.PrintEngineSetting_Recoverable, _defaultRecoverable);
                }
                catch
                {
                    // On a failed read this returns false, not _defaultRecoverable, so the failure
                    // result differs from the default when the config sets Recoverable to true.
                    return false;
                }
            }
        }

        /// <summary>Gets or sets the name of the recoverable queue.</summary>
        /// <value>The name of the recoverable queue.</value>
        [System.Xml.Serialization.XmlAttribute]
        public string RecoverableQueueName
        {
            set
            {
                // No check is made, so a null or empty queue name is passed straight to
                // SetDbValue.
                ServiceSettings.SetDbValue(e => e.PrintEngineSetting_RecoverableQueueName, value);
            }
            get
            {
                try
                {
                    // A successful read returns the stored string unchanged. Only a failure
                    // returns string.Empty, and that happens even when
                    // _defaultRecoverableQueueName holds a name.
                    return (string)ServiceSettings.GetDbValue(e => e.PrintEngineSetting_RecoverableQueueName, _defaultRecoverableQueueName);
                }
                catch
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>Gets or sets a value indicating whether [dynamic print engine scaling].</summary>
        /// <value><c>true</c> if [dynamic print engine scaling]; otherwise, <c>false</c>.</value>
        [System.Xml.Serialization.XmlAttribute]
        public bool DynamicEngineScaling
        {
            set
            {
                ServiceSettings.SetDbValue(e => e.PrintEngineSetting_DynamicEngineScaling, value);    
            }
            get
            {
                try
                {
                    // On a failed read this returns false, regardless of
                    // _defaultDynamicEngineScaling.
                    return (bool)ServiceSettings.GetDbValue(e => e.PrintEngineSetting_DynamicEngineScaling, _defaultDynamicEngineScaling);
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>Gets or sets a value indicating whether [print engines start on demand].</summary>
        /// <value><c>true</c> if [print engines start on demand]; otherwise, <c>false</c>.</value>
        [System.Xml.Serialization.XmlAttribute]
        public bool StartOnDemand
        {
            set
            {
                ServiceSettings.SetDbValue(e => e.PrintEngineSetting_StartOnDemand, value);
            }
            get
            {
                try
                {
                    // On a failed read this returns false, regardless of _defaultStartOnDemand.
                    return (bool)ServiceSettings.GetDbValue(e => e.PrintEngineSetting_StartOnDemand, _defaultStartOnDemand);
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>Gets or sets the maximum number of dynamic engines.</summary>
        /// <value>The maximum number of dynamic engines.</value>
        [System.Xml.Serialization.XmlAttribute]
        public int MaxDynamicEngines
        {
            set
            {
                // Zero and negatives are rejected, so at least one dynamic engine must be allowed.
                if (value <= 0)
                {
                    var message = string.Format(PrintingResources.Msg_InvalidMaxDynamicEngines, value);
                    throw new FaultException(message);
                }
                ServiceSettings.SetDbValue(e => e.PrintEngineSetting_MaxDynamicEngines, value);
            }
            get
            {
                int max;

                try
                {
                    max = (int)ServiceSettings.GetDbValue(e => e.PrintEngineSetting_MaxDynamicEngines, _defaultMaxDynamicEngines);
                    // Stored values of zero or less give the default. For example, a stored 0
                    // returns -1 with the field default, and a stored 6 returns 6.
                    max = max <= 0 ? _defaultMaxDynamicEngines : max;
                }
                catch
                {
                    max = _defaultMaxDynamicEngines;
                }

                return max;
            }
        }

        /// <summary>Gets or sets the idle shutdown timeout.</summary>
        /// <value>The idle shutdown timeout.</value>
        [System.Xml.Serialization.XmlAttribute]
        public int IdleShutdownTimeout
        {
            set
            {
                // The timeout must be positive. The getter shares this rule by mapping stored
                // values of zero or less to the default.
                if (value <= 0)
                {
                    var message = string.Format(PrintingResources.Msg_InvalidIdleShutdownTimeout, value);
                    throw new FaultException(message);
                }
                ServiceSettings.SetDbValue(e => e.PrintEngineSetting_IdleShutdownTimeout, value);
            }
            get
            {
                int timeout;

                try
                {
                    timeout = (int)ServiceSettings.GetDbValue(e => e.PrintEngineSetting_IdleShutdownTimeout, _defaultIdleShutdownTimeout);
                    // For example, a stored -5 or 0 returns _defaultIdleShutdownTimeout, and a
                    // stored 300 returns 300.
                    timeout = timeout <= 0 ? _defaultIdleShutdownTimeout : timeout;
                }
                catch
                {
                    timeout = _defaultIdleShutdownTimeout;
                }

                return timeout;
            }
        }

        #endregion Properties (File)


        #region ToXml

        /// <summary>Gets the XML equivalent of these print system settings.</summary>
        /// <remarks>
        /// Use this method in the service to ensure that the <c>PrintEngine</c> element
        /// is generated.
        /// </remarks>
        /// <returns>The XML equivalent of these print system settings.</returns>
        public string ToXml()
        {
            // Serializes this instance, whose class carries the XmlRoot named PrintEngine, so the
            // output is a PrintEngine element with one attribute per property.
            return Serializer.ToString(this);
        }

        /// <summary>
        /// Creates an instance of <see cref="PrintSchedulerServicePrintEngineSettings"/> from an
        /// XML string representation.
        /// </summary>
        /// <param name="xml">A string containing the XML description of the settings.</param>
        /// <returns>
        /// A new instance of <see cref="PrintSchedulerServicePrintEngineSettings"/> initialized
        /// using the data in the specified XML string.
        /// </returns>
        public static PrintSchedulerServicePrintEngineSettings FromXML(string xml)
        {
            // Rejects only null and empty strings. Whitespace or malformed XML is passed on to the
            // Serializer.
            if (String.IsNullOrEmpty(xml))
                throw new ArgumentException("The xml string must not be empty or null.");

            // Builds a new instance from the XML. That instance keeps the field-initializer
            // defaults, because the parameterless constructor does not copy config settings.
            return Serializer.FromString<PrintSchedulerServicePrintEngineSettings>(xml);
        }

        #endregion

        #region Fields

        private static Log _log = new Log();

        #endregion
    }
    #endregion PrintSchedulerServicePrintEngineSettings class
}
