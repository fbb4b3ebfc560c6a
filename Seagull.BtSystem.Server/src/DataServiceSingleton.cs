using System;
using System.Collections;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Remoting.Lifetime;

using Seagull.BtSystem.Diagnostics;
using Seagull.BtSystem.Support;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("BtSystem.Tests")]

namespace Seagull.BtSystem.Server
{
    /// <summary>
    /// The System Database service: loads its properties from Config.xml, runs the job threads
    /// that write to the database, the maintenance manager and the purge notifier, and serves
    /// its .NET Remoting objects, each under its interface name (ISystemData, IMessageLog,
    /// IServerProperties, IDbMaintenance), on the local channel "Seagull.BtSystem.Server" and on TCP at the
    /// ServerPort setting.
    /// </summary>
    public static class DataServiceSingleton
    {
        public const string LocalChannelName = "Seagull.BtSystem.Server";

        private static readonly object s_lock = new object();
        private static JobThreadManager s_jobThreads;
        private static MessageLog s_messageLog;
        private static IChannel s_tcpChannel;
        private static IChannel s_ipcChannel;
        private static ClientSponsor s_sponsor;

        /// <summary>The TCP port served; Start takes it from the settings.</summary>
        public static int ServerPort { get; set; }

        public static void Start()
        {
            lock (s_lock)
            {
                ServiceProperties properties = ServiceProperties.Instance;
                try
                {
                    properties.Load();
                }
                catch (Exception ex)
                {
                    DataServiceTrace.TraceErrorNoDb(MsgNum.ID_UPDATING_SERVER_CONFIG_ERROR, BtStringResources.BtStrings.IDS_CANNOT_FIND_CONFIG_PATH, ex);
                }
                if (properties.HasRealConfig)
                    properties.Apply(false);
                if (ServerPort == 0)
                    ServerPort = properties.DataServiceSettings.ServerPort;

                s_jobThreads = new JobThreadManager("Job", 2);
                s_jobThreads.StartAll();
                s_messageLog = new MessageLog(s_jobThreads);

                s_ipcChannel = new IpcServerChannel(LocalChannelName, LocalChannelName);
                ChannelServices.RegisterChannel(s_ipcChannel, false);
                StartPeerDiscoveryServer();

                RemotingConfiguration.RegisterWellKnownServiceType(typeof(SystemData), typeof(ISystemData).Name, WellKnownObjectMode.Singleton);
                RemotingConfiguration.RegisterWellKnownServiceType(typeof(ServerProperties), typeof(IServerProperties).Name, WellKnownObjectMode.Singleton);
                RemotingConfiguration.RegisterWellKnownServiceType(typeof(DbMaintenanceService), typeof(IDbMaintenance).Name, WellKnownObjectMode.Singleton);
                RemotingServices.Marshal(s_messageLog, typeof(IMessageLog).Name, typeof(IMessageLog));
                // The message log lives as long as the service: its lease is renewed here.
                s_sponsor = new ClientSponsor(TimeSpan.FromMinutes(1));
                s_sponsor.Register(s_messageLog);

                DbMaintenanceManager.Instance.Start();
                SDSNotifier.Instance.Start();
            }
        }

        public static void Stop()
        {
            lock (s_lock)
            {
                SDSNotifier.Instance.Stop();
                DbMaintenanceManager.Instance.Stop();
                BtRequestManager.Stop();
                if (s_messageLog != null)
                {
                    s_sponsor.Unregister(s_messageLog);
                    RemotingServices.Disconnect(s_messageLog);
                }
                if (s_jobThreads != null)
                    s_jobThreads.StopAll();
                foreach (IChannel channel in new[] { s_tcpChannel, s_ipcChannel })
                {
                    if (channel != null)
                    {
                        ((IChannelReceiver)channel).StopListening(null);
                        ChannelServices.UnregisterChannel(channel);
                    }
                }
                s_tcpChannel = s_ipcChannel = null;
                s_messageLog = null;
                s_jobThreads = null;
            }
        }

        /// <summary>
        /// (Re)opens the TCP channel on which peers reach the service, on ServerPort, listening on
        /// the machine's addresses (the setting "BindTo" limits it to one address).
        /// </summary>
        public static void StartPeerDiscoveryServer()
        {
            lock (s_lock)
            {
                if (s_tcpChannel != null)
                {
                    ((IChannelReceiver)s_tcpChannel).StopListening(null);
                    ChannelServices.UnregisterChannel(s_tcpChannel);
                }
                IDictionary channelProperties = new Hashtable();
                channelProperties["name"] = "Seagull.BtSystem.Server.Tcp";
                channelProperties["port"] = ServerPort;
                string bindTo = System.Configuration.ConfigurationManager.AppSettings["BindTo"];
                if (!string.IsNullOrEmpty(bindTo))
                    channelProperties["bindTo"] = bindTo;
                s_tcpChannel = new TcpServerChannel(channelProperties, null);
                ChannelServices.RegisterChannel(s_tcpChannel, false);
            }
        }

        public static MessageLog GetRemoteTraceMessageLog()
        {
            return s_messageLog;
        }

        public static void SuspendAllThreads()
        {
            if (s_jobThreads != null)
                s_jobThreads.SuspendAll();
        }

        public static void ResumeAllThreads()
        {
            if (s_jobThreads != null)
                s_jobThreads.ResumeAll();
        }

        /// <summary>Clears every ID cache (after the connection changed or the database was restored).</summary>
        public static void ClearAllCaches()
        {
            ApplicationCache.Instance.Clear();
            PrinterCache.Instance.Clear();
            LabelObjectNameCache.Instance.Clear();
            MessageStringCache.Instance.Clear();
            PrintJobNamesCache.Instance.Clear();
            FormatNameCache.Instance.Clear();
            StringResourceCache.Instance.Clear();
            ServerInfo.Clear();
        }
    }

    /// <summary>
    /// The engines driven without the SDK's task manager; here the label engine is reached only
    /// through its SDK, so these are the SDK's engines.
    /// </summary>
    public class BtEnginesDirect : BtEnginesSdk
    {
    }

    /// <summary>
    /// The database maintenance as clients reach it: the maintenance manager's plans and the
    /// maintenance owner record shared by the hosts of one database.
    /// </summary>
    public class DbMaintenanceService : MarshalByRefObject, IDbMaintenance
    {
        public int Backup(string connectionString, string backupFile, bool differential)
        {
            return DbMaintenanceManager.Instance.RunBackup(connectionString, backupFile, differential);
        }

        public int Restore(string backupFile) { return DbMaintenanceManager.Instance.RunRestore(backupFile); }
        public int Purge() { return DbMaintenanceManager.Instance.RunPurge(); }
        public int RunImmediately() { return DbMaintenanceManager.Instance.RunImmediately(); }
        public DbMaintenanceInfo GetQueuedPlanInfo(int planId) { return DbMaintenanceManager.Instance.GetQueuedPlanInfo(planId); }
        public DbMaintenanceInfo GetScheduledPlanInfo(int planId, int timeout) { return DbMaintenanceManager.Instance.GetScheduledPlanInfo(planId, timeout); }
        public bool IsMaintenanceRunning(out string hostName) { return DbMaintenanceManager.Instance.IsMaintenanceRunning(out hostName); }
        public bool EnableMaintenance(bool onOff) { return DbMaintenanceOwner.Instance.EnableMaintenance(onOff); }
        public bool BecomePrimary(bool force) { return DbMaintenanceOwner.Instance.BecomePrimary(force); }
        public void RefreshPlans(bool readTask) { DbMaintenanceManager.Instance.RefreshPlans(readTask); }

        public bool IsMaintenanceEnabled()
        {
            DbMaintenanceOwner.Instance.Refresh();
            return DbMaintenanceOwner.Instance.IsEnabled;
        }

        /// <summary>The database server's local time now; DateTime.MinValue when it cannot be read.</summary>
        public DateTime GetServerTime()
        {
            return DbMaintenanceOwner.Instance.Refresh() ? DbMaintenanceOwner.Instance.ServerTime : DateTime.MinValue;
        }
    }
}
