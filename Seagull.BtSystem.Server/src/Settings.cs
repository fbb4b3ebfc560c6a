using System;
using System.Configuration;

namespace Seagull.BtSystem.Server
{
    /// <summary>
    /// The service's tuning settings, read once from the host's application configuration
    /// (appSettings keys of the same names); a missing or unreadable key keeps its default.
    /// Times are in milliseconds except ThreadShutDownTimeout (seconds).
    /// </summary>
    public class Settings
    {
        public Settings()
        {
            ServerPort = Read("ServerPort", Client.ServerStatelessConnection.DefaultPort);
            ClientPort = Read("ClientPort", 5171);
            UseBarTenderSDK = Read("UseBarTenderSDK", true);
            Engines = Read("Engines", 2);
            AllowParallelRequests = Read("AllowParallelRequests", true);
            EngineTimeout = Read("EngineTimeout", 60000.0);
            RequestTimeout = Read("RequestTimeout", 0.0);
            RequestPollingInterval = Read("RequestPollingInterval", 200);
            RequestManagerTimeout = Read("RequestManagerTimeout", 300000.0);
            TempFormatDirectory = Read("TempFormatDirectory", string.Empty);
            DeleteTempFormats = Read("DeleteTempFormats", true);
            ReuseTempFormats = Read("ReuseTempFormats", true);
            XmlRequestDirectory = Read("XmlRequestDirectory", string.Empty);
            ThreadQueueSizeInRam = Read("ThreadQueueSizeInRam", 1000000);
            ThreadShutDownTimeout = Read("ThreadShutDownTimeout", 30.0);
            PerformancePublish = Read("PerformancePublish", false);
        }

        public int ServerPort { get; set; }
        public int ClientPort { get; set; }
        public bool UseBarTenderSDK { get; set; }
        public int Engines { get; set; }
        public bool AllowParallelRequests { get; set; }
        public double EngineTimeout { get; set; }
        public double RequestTimeout { get; set; }
        public int RequestPollingInterval { get; set; }
        public double RequestManagerTimeout { get; set; }
        public string TempFormatDirectory { get; set; }
        public bool DeleteTempFormats { get; set; }
        public bool ReuseTempFormats { get; set; }
        public string XmlRequestDirectory { get; set; }
        public int ThreadQueueSizeInRam { get; set; }
        public double ThreadShutDownTimeout { get; set; }
        public bool PerformancePublish { get; set; }

        private static T Read<T>(string key, T defaultValue)
        {
            try
            {
                string value = ConfigurationManager.AppSettings[key];
                return value == null ? defaultValue : (T)Convert.ChangeType(value, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }
    }
}
