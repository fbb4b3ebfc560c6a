using System;
using System.Xml.Serialization;

namespace Seagull.Integrations.Actions
{
    /// <summary>
    /// The SocketProtocol enum sets the allowed protocol types to use for socket communcation.
    /// </summary>
    [Serializable]
    public enum SocketProtocol
    {
        /// <summary>The Transmission Control Protocol (TCP) protocol.</summary>
        [XmlEnum]
        Tcp = 6,

        /// <summary>The User Datagram Protocol (UDP) protocol.</summary>
        [XmlEnum]
        Udp = 17
    }
}
