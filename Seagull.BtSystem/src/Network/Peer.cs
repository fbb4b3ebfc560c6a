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
    }
}
