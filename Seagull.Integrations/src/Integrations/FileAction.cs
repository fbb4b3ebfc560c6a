using System;
using System.Xml.Serialization;

namespace Seagull.Integrations.Integrations
{
    /// <summary>
    /// The FileAction enum sets the values that determine what to do with a file after it is printed.
    /// </summary>
    [Serializable]
    public enum FileAction
    {
        /// <summary>Make no changes to the file in the spool folder.</summary>
        [XmlEnum]
        None,

        /// <summary>Rename the file in the spool folder so that it is not detected again by the file system.</summary>
        ///
        /// <remarks>Files are not printed if their name ends with the value of the RenameExtension property.</remarks>
        [XmlEnum]
        Rename,

        /// <summary>Delete the file from the spool folder.</summary>
        [XmlEnum]
        Delete,

        /// <summary>Move the file from the spool folder to another source folder.</summary>
        [XmlEnum]
        Move
    }
}
