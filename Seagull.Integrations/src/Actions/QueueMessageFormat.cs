using System;
using System.Xml.Serialization;

namespace Seagull.Integrations.Actions
{
    /// <summary>
    /// The QueueMessageFormat enum represents the message formats supported when reading and writing messages on a queue.
    /// </summary>
    [Serializable]
    public enum QueueMessageFormat
    {
        /// <summary>XML.</summary>
        [XmlEnum]
        XML,

        /// <summary>Text.</summary>
        [XmlEnum]
        Text,
    }
}
