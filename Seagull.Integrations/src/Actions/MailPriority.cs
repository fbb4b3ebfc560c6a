using System;
using System.Xml.Serialization;

namespace Seagull.Integrations.Actions
{
    /// <summary>
    /// The MailPriority enum sets values that indicate the priority of a mail action.
    /// </summary>
    [Serializable]
    public enum MailPriority
    {
        /// <summary>Specifies normal priority.</summary>
        [XmlEnum]
        Normal,

        /// <summary>Specifies low priority.</summary>
        [XmlEnum]
        Low,

        /// <summary>Specifies high priority.</summary>
        [XmlEnum]
        High,
    }
}
