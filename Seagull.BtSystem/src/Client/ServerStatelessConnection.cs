using System;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Remoting.Channels.Tcp;
using Seagull.BtSystem.Network;

namespace Seagull.BtSystem.Client
{
    /// <summary>
    /// Client of the System Database service's .NET Remoting objects, each published under its
    /// interface name. Connect reaches the peer over TCP, ConnectLocal over the local IPC channel.
    /// Nothing is sent until a service method is called; a missing service fails that call.
    /// </summary>
    public class ServerStatelessConnection
    {
        public const int DefaultPort = 5170;
        public const string LocalChannelName = "Seagull.BtSystem.Server";

        private static readonly object _channelLock = new object();
        private static bool _tcpRegistered;
        private static bool _ipcRegistered;

        private readonly Peer _peer;
        private string _baseUrl;

        public ServerStatelessConnection(Peer peer)
        {
            _peer = peer;
        }

        public void Connect()
        {
            lock (_channelLock)
            {
                if (!_tcpRegistered)
                {
                    ChannelServices.RegisterChannel(new TcpClientChannel(), false);
                    _tcpRegistered = true;
                }
            }
            _baseUrl = string.Format("tcp://{0}:{1}/", _peer.Name, DefaultPort);
        }

        public void ConnectLocal()
        {
            lock (_channelLock)
            {
                if (!_ipcRegistered)
                {
                    ChannelServices.RegisterChannel(new IpcClientChannel(), false);
                    _ipcRegistered = true;
                }
            }
            _baseUrl = string.Format("ipc://{0}/", LocalChannelName);
        }

        public T GetDataService<T>() where T : class
        {
            if (_baseUrl == null)
            {
                throw new InvalidOperationException("Not connected.");
            }
            return (T)Activator.GetObject(typeof(T), _baseUrl + typeof(T).Name);
        }

        /// <summary>
        /// Asks the service whether its database is set up and answers. configured stays null
        /// when the service itself cannot be reached (the call throws).
        /// </summary>
        public void GetConnectionString(out bool? configured)
        {
            configured = null;
            string errMsg = null;
            configured = GetDataService<ISystemData>().CanConnect(ref errMsg);
        }

        /// <summary>The service's settings (with the database's version when connectToDb); null when it does not answer.</summary>
        public XmlDataService GetDataServiceOptions(bool connectToDb, int connectionTimeout)
        {
            try
            {
                return XmlDataService.Deserialize(GetDataService<IServerProperties>().GetServiceProperties(connectToDb, connectionTimeout, null));
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>Sends new settings; with the old ones only what differs is applied (merge).</summary>
        public SetPropertiesResult SetServiceProperties(string xmlNew, string xmlOld, int connectionTimeout)
        {
            try
            {
                return GetDataService<IServerProperties>().SetServiceProperties(xmlNew, xmlOld,
                    xmlOld == null ? PropertiesActions.Replace : PropertiesActions.Merge, connectionTimeout, null);
            }
            catch (Exception)
            {
                return SetPropertiesResult.Failed;
            }
        }

        // The maintenance calls: a failed call leaves its exception in ex and answers the value given.
        private T Maintenance<T>(Func<IDbMaintenance, T> call, T failed, ref Exception ex)
        {
            try
            {
                return call(GetDataService<IDbMaintenance>());
            }
            catch (Exception e)
            {
                ex = e;
                return failed;
            }
        }

        /// <summary>Starts a backup plan (of the service's database when connectionString is empty); the plan's ID.</summary>
        public int Backup(string connectionString, string backupFile, bool differential, ref Exception ex)
        {
            return Maintenance(m => m.Backup(connectionString, backupFile, differential), DbMaintenanceInfo.UninitializedId, ref ex);
        }

        public int Restore(string backupFile, ref Exception ex)
        {
            return Maintenance(m => m.Restore(backupFile), DbMaintenanceInfo.UninitializedId, ref ex);
        }

        public int Purge(ref Exception ex)
        {
            return Maintenance(m => m.Purge(), DbMaintenanceInfo.UninitializedId, ref ex);
        }

        public int RunMaintenanceImmediate(ref Exception ex)
        {
            return Maintenance(m => m.RunImmediately(), DbMaintenanceInfo.UninitializedId, ref ex);
        }

        public DbMaintenanceInfo GetQueuedPlanInfo(int planId, ref Exception ex)
        {
            return Maintenance(m => m.GetQueuedPlanInfo(planId), null, ref ex);
        }

        public DbMaintenanceInfo GetScheduledPlanInfo(int planId, int timeout, ref Exception ex)
        {
            return Maintenance(m => m.GetScheduledPlanInfo(planId, timeout), null, ref ex);
        }

        public bool IsMaintenanceRunning(out string hostName, ref Exception ex)
        {
            string host = string.Empty;
            bool running = Maintenance(m => m.IsMaintenanceRunning(out host), false, ref ex);
            hostName = host;
            return running;
        }

        public bool IsMaintenanceEnabled(ref Exception ex)
        {
            return Maintenance(m => m.IsMaintenanceEnabled(), false, ref ex);
        }

        public bool EnableMaintenance(bool onOff, ref Exception ex)
        {
            return Maintenance(m => m.EnableMaintenance(onOff), false, ref ex);
        }

        public bool BecomeMaintenancePrimary(bool force, ref Exception ex)
        {
            return Maintenance(m => m.BecomePrimary(force), false, ref ex);
        }

        public bool RefreshMaintenancePlans(bool readTask, ref Exception ex)
        {
            return Maintenance(m => { m.RefreshPlans(readTask); return true; }, false, ref ex);
        }

        /// <summary>The database server's local time now; DateTime.MinValue when it cannot be read.</summary>
        public DateTime GetDbServerTime(ref Exception ex)
        {
            return Maintenance(m => m.GetServerTime(), DateTime.MinValue, ref ex);
        }
    }
}
