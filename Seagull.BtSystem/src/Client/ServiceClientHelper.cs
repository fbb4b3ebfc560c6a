using System;
using Seagull.BtSystem.Network;
using Seagull.BtSystem.Support;

namespace Seagull.BtSystem.Client
{
    /// <summary>
    /// Reaches the System Database service of this machine, over the local channel, and keeps its
    /// settings (Contract, read by RefreshSettings) for a client to edit and submit back.
    /// </summary>
    public class ServiceClientHelper
    {
        private readonly Peer m_host = new Peer(Utils.LocalMachineName);
        private readonly ServerStatelessConnection m_connection;
        private string m_contractXml;

        public ServiceClientHelper()
        {
            m_connection = new ServerStatelessConnection(m_host);
            m_connection.ConnectLocal();
        }

        public ServerStatelessConnection DataServiceConnection
        {
            get { return m_connection; }
        }

        public Peer Host
        {
            get { return m_host; }
        }

        /// <summary>The service's settings as last read; null until read.</summary>
        public XmlDataService Contract { get; private set; }

        public DataServiceSettings Settings
        {
            get { return Contract == null ? null : Contract.Settings; }
        }

        public string ConnectionStr
        {
            get { return Contract == null || Contract.Database == null || Contract.Database.ConnectionString == null ? null : Contract.Database.ConnectionString.Value; }
        }

        public bool MaintenanceEnabled
        {
            get { return Maintenance.Enable; }
            set { Maintenance.Enable = value; }
        }

        public bool CacheEnabled
        {
            get { return Cache.Enable; }
            set { Cache.Enable = value; }
        }

        /// <summary>The free disk space (MB) below which the service stops caching.</summary>
        public int CacheMinSize
        {
            get { return (int)Cache.StopIfFreeDiskSpaceLessThan; }
            set
            {
                Cache.StopIfFreeDiskSpaceLessThan = value;
                Cache.StopIfFreeDiskSpaceLessThanSpecified = true;
            }
        }

        public MessagesType DatabaseMessagesSettings
        {
            get { return Database.Messages; }
            set { Database.Messages = value; }
        }

        private DataServiceDatabase Database
        {
            get
            {
                if (Contract == null)
                    Contract = new XmlDataService();
                return Contract.Database ?? (Contract.Database = new DataServiceDatabase());
            }
        }

        private DataServiceDatabaseCache Cache
        {
            get { return Database.Cache ?? (Database.Cache = new DataServiceDatabaseCache()); }
        }

        private DataServiceMaintenance Maintenance
        {
            get
            {
                if (Contract == null)
                    Contract = new XmlDataService();
                return Contract.Maintenance ?? (Contract.Maintenance = new DataServiceMaintenance());
            }
        }

        /// <summary>Connects to the local service; false when it does not answer.</summary>
        public bool Connect()
        {
            m_connection.ConnectLocal();
            return RefreshSettings();
        }

        /// <summary>Reads the service's settings into Contract; false (Contract kept) when the service does not answer.</summary>
        public bool RefreshSettings()
        {
            return Read(false);
        }

        /// <summary>Reads the settings with the database's schema version (Contract.Database.Version).</summary>
        public string GetDatabaseVersion()
        {
            return Read(true) && Contract.Database != null ? Contract.Database.Version : null;
        }

        private bool Read(bool connectToDb)
        {
            XmlDataService options = m_connection.GetDataServiceOptions(connectToDb, -1);
            if (options == null)
                return false;
            Contract = options;
            m_contractXml = XmlDataService.Serialize(options);
            return true;
        }

        public DataServiceMaintenanceTasksTask GetTask(int index)
        {
            var tasks = Maintenance.Tasks;
            return tasks != null && index < tasks.Length ? tasks[index] : null;
        }

        public void SetTask(int index, DataServiceMaintenanceTasksTask task)
        {
            var tasks = Maintenance.Tasks ?? new DataServiceMaintenanceTasksTask[0];
            if (index >= tasks.Length)
                Array.Resize(ref tasks, index + 1);
            tasks[index] = task;
            Maintenance.Tasks = tasks;
        }

        /// <summary>Sends the edited settings; the service applies what differs from those read.</summary>
        public SetPropertiesResult SubmitServiceProperties()
        {
            if (Contract == null)
                return SetPropertiesResult.Failed;
            return m_connection.SetServiceProperties(XmlDataService.Serialize(Contract), m_contractXml, -1);
        }
    }

    /// <summary>
    /// Shows times in the database server's clock: the offset of that clock from this machine's is
    /// read once from the local service (none when it cannot be read).
    /// </summary>
    public class RemoteTimeHelper
    {
        private TimeSpan? m_offset;

        public DateTime ToRemoteTime(DateTime localTime)
        {
            if (m_offset == null)
            {
                Exception ex = null;
                DateTime serverNow = new ServiceClientHelper().DataServiceConnection.GetDbServerTime(ref ex);
                m_offset = serverNow == DateTime.MinValue ? TimeSpan.Zero : serverNow - DateTime.Now;
            }
            return localTime + m_offset.Value;
        }
    }
}
