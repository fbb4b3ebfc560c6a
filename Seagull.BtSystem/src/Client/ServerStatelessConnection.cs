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
    }
}
