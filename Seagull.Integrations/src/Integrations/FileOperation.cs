using System;
using System.Xml.Serialization;

namespace Seagull.Integrations.Integrations
{
    /// <summary>
    /// The FileOperation enum sets values that determine the type of write operation to the file system.
    /// </summary>
    [Serializable]
    public enum FileOperation
    {
        /// <summary>Replace the file with the output file.</summary>
        [XmlEnum]
        Replace,

        /// <summary>Serialize the output file so that the new output file does not overwrite any existing output file.</summary>
        [XmlEnum]
        Serialize,

        /// <summary>Timestamp the output file so that the new output file does not overwrite any existing output file.</summary>
        [XmlEnum]
        Timestamp,

        /// <summary>The name callers use for Replace.</summary>
        [XmlIgnore]
        Overwrite = Replace
    }
}
