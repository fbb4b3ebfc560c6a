using Seagull.BtSystem.Network;
using Seagull.BtSystem.Support;

namespace Seagull.BtSystem.Client
{
    /// <summary>
    /// Reaches the System Database service of this machine.
    /// </summary>
    public class ServiceClientHelper
    {
        private readonly ServerStatelessConnection m_connection = new ServerStatelessConnection(new Peer(Utils.LocalMachineName));

        public ServerStatelessConnection DataServiceConnection
        {
            get { return m_connection; }
        }
    }
}
