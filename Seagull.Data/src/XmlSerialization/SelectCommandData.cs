using System.Xml.Serialization;
using Seagull.Data.ClientBase;
using Seagull.Data.Core;
using Seagull.Data.Databases;
using Seagull.Data.XmlSerialization;
using Seagull.Framework.Logging;
using Seagull.Framework.Utility;

namespace Seagull.Data.XmlSerialization
{
    /// <summary>
    /// Maps to an XML element named SelectCommand whose Custom and ProviderParameters are
    /// attributes and whose text content is the command itself, so the SQL lives in the element
    /// body rather than in an attribute.
    /// </summary>
    [XmlType("SelectCommand")]
    public class SelectCommandData
    {
        /// <summary>
        /// Gets or sets a value indicating whether the command is custom.
        /// </summary>
        /// <value>
        ///   If not set, defaults to <c>false</c>.
        /// </value>
        [XmlAttribute("Custom")]
        public bool Custom { get; set; }

        /// <summary>
        /// Gets or sets the provider parameters.
        /// </summary>
        /// <value>
        /// The provider parameters.
        /// </value>
        [XmlAttribute("ProviderParameters")]
        public string ProviderParameters { get; set; }

        /// <summary>
        /// Gets or sets the command.
        /// </summary>
        /// <value>
        /// The command.
        /// </value>
        [XmlText]
        public string Command { get; set; }
    }
}
