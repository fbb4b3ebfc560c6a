using System;
using System.Xml.Serialization;

namespace Seagull.Integrations.Integrations
{
    /// <summary>
    /// The SortOrderField constants determine the value to use for the primary field used to sort files 
    /// in FileSystemTriggerIntegration.
    /// </summary>
    [Serializable]
    public enum SortOrderField
    {
        /// <summary>Sort files by creation time.</summary>
        [XmlEnum]
        CreationTime,

        /// <summary>Sort files by last modified time.</summary>
        [XmlEnum]
        LastModifiedTime,

        /// <summary>Sort files by name.</summary>
        [XmlEnum]
        Name,

        /// <summary>Sort files by size.</summary>
        [XmlEnum]
        Size
    }
}
