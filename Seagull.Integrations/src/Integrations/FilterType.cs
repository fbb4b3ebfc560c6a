using System;
using System.Xml.Serialization;

namespace Seagull.Integrations.Integrations
{
    /// <summary>
    /// The FilterType enum defines the type of strings used in the FileSystemTriggerIntegration filter collection.
    /// </summary>
    [Serializable]
    public enum FilterType
    {
        /// <summary>Uses wildcard strings.</summary>
        [XmlEnum]
        Wildcard,

        /// <summary>Uses regular expression strings.</summary>
        [XmlEnum]
        RegularExpression
    }
}
