/*
 * Presents the recovery settings as an XML-serializable object backed by the stored settings row;
 * each property reads and writes its column through ServiceSettings.GetDbValue and SetDbValue.
 * Defaults come from the configuration element given to the constructor, or from the initial true
 * and 120000 with the parameterless one. They are used when a read fails or returns an
 * out-of-range value.
 */
using System;
using System.Xml.Serialization;
using Seagull.Framework.Logging;
using Seagull.Framework.Serialization;
using Seagull.Services.PrintScheduler.Server.Properties;

namespace Seagull.Services.PrintScheduler.Server.Data
{
    [Serializable, XmlRoot("Recovery")]
    public class PrintSchedulerServiceRecoverySettings
    {
        private static Log _log = new Log();
        // Set very conservative defaults.
        private bool _defaultTerminateAndRestartUnresponsivePrintEngine = true;
        /// <summary>
        /// 120000 ms is two minutes, the same as the configuration default.
        /// </summary>
        private int _defaultTimeBeforeRestartMilliseconds = 120000;

        public PrintSchedulerServiceRecoverySettings()
        {
        }

        public PrintSchedulerServiceRecoverySettings(ConfigServiceRecoverySettings configSettings)
        {
            _defaultTerminateAndRestartUnresponsivePrintEngine = configSettings.TerminateAndRestartUnresponsivePrintEngine;
            _defaultTimeBeforeRestartMilliseconds = configSettings.TimeBeforeRestartMilliseconds;
        }

        [XmlAttribute]
        public bool TerminateAndRestartUnresponsivePrintEngine
        {
            set
            {
                // Stored without checks; a bool has no out-of-range value, so the getter falls
                // back to the default only when the read fails.
                ServiceSettings.SetDbValue(e => e.RecoverySetting_TerminateAndRestartUnresponsivePrintEngine, value);
            }

            get
            {
                bool value;

                try
                {
                    var defaultValue = (object)_defaultTerminateAndRestartUnresponsivePrintEngine;
                    value = (bool)ServiceSettings.GetDbValue(e => e.RecoverySetting_TerminateAndRestartUnresponsivePrintEngine, defaultValue);
                }
                catch
                {
                    value = _defaultTerminateAndRestartUnresponsivePrintEngine;
                }

                return value;
            }
        }

        [XmlAttribute]
        public int TimeBeforeRestartMilliseconds
        {
            set
            {
                // Accepts -1 and every value from 0 up. For example, -5 logs the value with the
                // default and stores 120000, while -1 and 0 are stored as given.
                if (value < 0 && value != -1)
                {
                    _log.Warning(PrintingResources.Msg_InvalidBarTenderRecoveryTime, value, _defaultTimeBeforeRestartMilliseconds);
                    value = _defaultTimeBeforeRestartMilliseconds;
                }
                ServiceSettings.SetDbValue(e => e.RecoverySetting_TimeBeforeRestartMilliseconds, value);
            }
            get
            {
                int value;
                
                try
                {
                    var defaultValue = (object)_defaultTimeBeforeRestartMilliseconds;
                    value = (int)ServiceSettings.GetDbValue(e => e.RecoverySetting_TimeBeforeRestartMilliseconds, defaultValue);
                    // Mirrors the setter's range: the entity's initial -2 reads as the default,
                    // and a stored -1 reads as -1.
                    if (value < -1)
                        value = _defaultTimeBeforeRestartMilliseconds;
                }
                catch
                {
                    value = _defaultTimeBeforeRestartMilliseconds;
                }

                return value;
            }
        }

        public string ToXml()
        {
            return Serializer.ToString(this);
        }

        /// <summary>
        /// Null or empty XML is rejected before Serializer.FromString is called.
        /// </summary>
        public static PrintSchedulerServiceRecoverySettings FromXML(string xml)
        {
            if (String.IsNullOrEmpty(xml))
            {
                throw new ArgumentException("The xml string must not be empty or null.");
            }
            return Serializer.FromString<PrintSchedulerServiceRecoverySettings>(xml);
        }
    }
}
