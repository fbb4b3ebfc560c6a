using System.Security.Principal;
using Seagull.Services.PrintScheduler.Contracts;

namespace Seagull.Services.PrintScheduler
{
    /// <summary>Reads the settings of a print scheduler service.</summary>
    public class PrintSchedulerServiceManager
    {
        public PrintSchedulerServiceManager()
        {
            Settings = new PrintSchedulerServiceSettings(this);
        }

        /// <summary>The print server; blank means the app setting ServiceSettings.DefaultServerName.</summary>
        public string ServerName { get; set; }

        public int PortNumber { get; set; }

        public string InstanceName { get; set; }

        public PrintSchedulerServiceSettings Settings { get; private set; }

        internal PrintSchedulerServiceClient CreateClient()
        {
            return PrintSchedulerServiceClient.CreateClient(ServerName, PortNumber, InstanceName, TokenImpersonationLevel.Identification);
        }
    }

    public class PrintSchedulerServiceSettings
    {
        private readonly PrintSchedulerServiceManager _manager;

        internal PrintSchedulerServiceSettings(PrintSchedulerServiceManager manager)
        {
            _manager = manager;
            Cache = new CacheSettings();
        }

        public CacheSettings Cache { get; private set; }

        /// <summary>Reads the settings from the service.</summary>
        public void Load()
        {
            ServiceSettingsContract settings;
            using (var client = _manager.CreateClient())
            {
                settings = client.ServiceSettings;
            }
            Cache.OpenDocumentLimit = settings.Cache_OpenDocumentLimit.GetValueOrDefault();
            Cache.OpenDocumentIdleTime = settings.Cache_OpenDocumentIdleTime.GetValueOrDefault();
            Cache.OpenDocumentRefreshTime = settings.Cache_OpenDocumentRefreshTime.GetValueOrDefault();
        }

        /// <summary>The open-document cache of the engines: 0 documents turns it off.</summary>
        public class CacheSettings
        {
            public int OpenDocumentLimit { get; set; }

            public int OpenDocumentIdleTime { get; set; }

            public int OpenDocumentRefreshTime { get; set; }
        }
    }
}
