using System;
using System.Xml.Serialization;

namespace Seagull.Integrations.Actions
{
    /// <summary>
    /// The SaveChangesPrintOption enum sets the options for saving database values that are updated during printing.
    /// </summary>
    [Serializable]
    public enum SaveChangesPrintOption
    {
        /// <summary>All messages are updated.</summary>
        [XmlEnum]
        All,

        /// <summary>Only message parts whose value comes from a data source are updated.</summary>
        [XmlEnum]
        DataSourceValues
    }
}
