/*
 * Presents the cache settings as an XML-serializable object whose properties hold no values of
 * their own; each getter and setter goes to a column of the stored settings row through
 * ServiceSettings.GetDbValue and SetDbValue. Defaults come from the configuration element passed
 * to the constructor, or stay at 0, 0 and -1 with the parameterless one. A default replaces any
 * read value that is out of range or fails to convert. The two time setters log a warning and
 * store the default instead of an out-of-range value, while the limit setter stores whatever it
 * receives.
 */
using System;
using System.Xml.Serialization;
using Seagull.Framework.Serialization;
using Log = Seagull.Framework.Logging.Log;
using System.Linq.Expressions;
using Seagull.Services.PrintScheduler.Server.Properties;

namespace Seagull.Services.PrintScheduler.Server.Data
{
    [Serializable, XmlRoot("Cache")]
    public class PrintSchedulerServiceCacheSettings
    {
        private static Log _log = new Log();

        private int _defaultOpenDocumentLimit = 0;
        private int _defaultOpenDocumentIdleTime = 0;
        /// <summary>
        /// Defaults to -1, no refresh cycle, which both the refresh-time setter and getter accept.
        /// </summary>
        private int _defualtOpenDocumentRefreshTime = -1;

        public PrintSchedulerServiceCacheSettings()
        {
        }

        public PrintSchedulerServiceCacheSettings(ConfigServiceCacheSettings configSettings)
        {
            _defaultOpenDocumentLimit = configSettings.OpenDocumentLimit;
            _defaultOpenDocumentIdleTime = configSettings.OpenDocumentIdleTime;
            _defualtOpenDocumentRefreshTime = configSettings.OpenDocumentRefreshTime;
        }

        [XmlAttribute]
        public int OpenDocumentLimit
        {
            set
            {
                // No range check on write: a negative limit is stored and then read back as the
                // default by the getter.
                ServiceSettings.SetDbValue( e => e.CacheSetting_OpenDocumentLimit,  value);
            }
            get
            {
                int value;
                
                try
                {
                    var defaultValue = (object)_defaultOpenDocumentLimit;
                    // The default is passed to GetDbValue as an object and the result is cast
                    // back; a cast failure lands in the catch and also yields the default. A
                    // stored -1, the entity's initial value, reads as the default.
                    value = (int)ServiceSettings.GetDbValue(e => e.CacheSetting_OpenDocumentLimit, defaultValue);
                    if (value < 0)
                        value = _defaultOpenDocumentLimit;
                }
                catch
                {
                    value = _defaultOpenDocumentLimit;
                }

                return value;
            }
        }

        [XmlAttribute]
        public int OpenDocumentIdleTime
        {
            set
            {
                // Only negatives are replaced, so 0 is stored as given; for example, -5 with a
                // default of 30 logs a warning and stores 30.
                if (value < 0)
                {
                    _log.Warning(PrintingResources.Msg_InvalidOpenDocumentIdleTime, value);
                    value = _defaultOpenDocumentIdleTime;
                }
                ServiceSettings.SetDbValue(e => e.CacheSetting_OpenDocumentIdleTime, value);
            }
            get 
            {
                int value;

                try
                {
                    var defaultValue = (object)_defaultOpenDocumentIdleTime;
                    value = (int)ServiceSettings.GetDbValue(e => e.CacheSetting_OpenDocumentIdleTime, defaultValue);
                    if (value < 0)
                        value = _defaultOpenDocumentIdleTime;
                }
                catch
                {
                    value = _defaultOpenDocumentIdleTime;
                }

                return value;
            }
        }

        [XmlAttribute]
        public int OpenDocumentRefreshTime
        {
            set
            {
                // -1 passes as the no-refresh value, while -2 or lower is logged and replaced; for
                // example, -3 with a default of -1 stores -1.
                if (value < -1)
                {
                    _log.Warning(PrintingResources.Msg_InvalidOpenDocumentRefreshTime, value);
                    value = _defualtOpenDocumentRefreshTime;
                }
                ServiceSettings.SetDbValue(e => e.CacheSetting_OpenDocumentRefreshTime, value);
            }
            get
            {
                int value;
                
                try
                {
                    var defaultValue = (object)_defualtOpenDocumentRefreshTime;
                    value = (int)ServiceSettings.GetDbValue(e => e.CacheSetting_OpenDocumentRefreshTime, defaultValue);
                    // Reads reject anything below -1, as the setter does, so a stored -1 reads
                    // back as -1 and the entity's initial -2 as the default.
                    if ( value < -1)
                        value = _defualtOpenDocumentRefreshTime;
                }
                catch
                {
                    value = _defualtOpenDocumentRefreshTime;
                }

                return value;
            }
        }

        public string ToXml()
        {
            return Serializer.ToString(this);
        }

        /// <summary>
        /// Rejects null or empty input before deserializing; any other invalid XML is left to
        /// Serializer.FromString.
        /// </summary>
        public static PrintSchedulerServiceCacheSettings FromXML(string xml)
        {
            if (String.IsNullOrEmpty(xml))
            {
                throw new ArgumentException("The xml string must not be empty or null.");
            }
            return Serializer.FromString<PrintSchedulerServiceCacheSettings>(xml);
        }
    }
}
