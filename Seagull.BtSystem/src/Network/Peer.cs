namespace Seagull.BtSystem.Network
{
    /// <summary>
    /// A machine that runs the System Database service, by host name.
    /// </summary>
    public class Peer
    {
        public Peer(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        /// <summary>The host's full DNS name; its name when DNS does not know it.</summary>
        public string GetFullName()
        {
            try
            {
                return System.Net.Dns.GetHostEntry(Name).HostName;
            }
            catch (System.Net.Sockets.SocketException)
            {
                return Name;
            }
        }
    }
}
