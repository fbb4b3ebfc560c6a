using System;
using System.Linq;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Seagull.Integrations.Integrations
{
    /// <summary>
    /// Represents a detection method that detects all database records.
    /// A database record will always be considered as a matched row.
    /// </summary>

    [Serializable]
    public class AllRecordsDbDetectionMethod : DbDetectionMethod
    {
        /// <summary>
        /// Gets or sets a value indicating whether to copy records retrieved from database to output variable.
        /// </summary>
        /// <value>
        /// true if copy records to output variable; otherwise, false.
        /// </value>
        [XmlAttribute]
        [DefaultValue(false)]
        public bool CopyToTable { get; set; }


        /// <summary>
        /// Gets or sets the name of the table to copy records retrieved from database to.
        /// </summary>
        /// <value>
        /// The table name.
        /// </value>
        [XmlAttribute]
        [DefaultValue("")]
        public string Table { get; set; }


        /// <summary>
        /// Indicates whether a row value is matched.
        /// A database record will always be considered as a matched row.
        /// </summary>
        /// <returns>
        /// true if matched; otherwise, false.
        /// </returns>
        public override bool IsMatchRow(string fieldValue)
        {
            // Every row matches whatever its field value, including a null or empty one.
            return true;
        }
    }
}
