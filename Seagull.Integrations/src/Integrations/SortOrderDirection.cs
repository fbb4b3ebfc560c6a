using System;
using System.Xml.Serialization;

namespace Seagull.Integrations.Integrations
{
    /// <summary>
    /// The SortOrderDirection enums determines the sort order direction for file system trigger printing order.
    /// </summary>
    [Serializable]
    public enum SortOrderDirection
    {
        /// <summary>Ascending order from A to Z or lowest to highest.</summary>
        [XmlEnum]
        Ascending,

        /// <summary>Descending order from Z to A or highest to lowest.</summary>
        [XmlEnum]
        Descending
    }
}
