using System;
using System.IO;
using Seagull.BtSystem.Server;
using Seagull.BtSystem.Support;
using Xunit;

namespace BtSystem.Tests
{
    /// <summary>
    /// The System Database service started in this process (Remoting on its port, the purge
    /// notifier's pipe), with its database pointed at a closed port of this machine, as when the
    /// database server is down. Config.xml is kept and put back afterwards.
    /// </summary>
    public class ServiceFixture : IDisposable
    {
        public const string DownConnectionString = "Data Source=localhost,1;Initial Catalog=BarTender;User ID=bt;Password=secret;Connect Timeout=3";

        private readonly string _configFile;
        private readonly byte[] _savedConfig;

        public ServiceFixture()
        {
            string dir;
            Utils.GetConfigPath(out dir);
            _configFile = Path.Combine(dir, "Config.xml");
            _savedConfig = File.Exists(_configFile) ? File.ReadAllBytes(_configFile) : null;
            // A job retrying against the down database holds its thread: stopping waits this long.
            ServiceProperties.Instance.DataServiceSettings.ThreadShutDownTimeout = 2;
            DataServiceSingleton.Start();
            ServiceProperties.Instance.DataServiceOptions.Database.ConnectionString.Value = DownConnectionString;
            ServiceProperties.Instance.Apply(false);
        }

        public string ConfigFile { get { return _configFile; } }

        public void Dispose()
        {
            DataServiceSingleton.Stop();
            if (_savedConfig != null)
                File.WriteAllBytes(_configFile, _savedConfig);
            else
                File.Delete(_configFile);
        }
    }

    [CollectionDefinition("Service")]
    public class ServiceCollection : ICollectionFixture<ServiceFixture>
    {
    }
}
