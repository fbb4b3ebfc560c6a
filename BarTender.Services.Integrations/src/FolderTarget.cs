namespace BarTender.Services.Integrations
{
    using System;
    using System.ComponentModel;
    using System.Xml.Serialization;

    /// <summary>
    /// Specifies information about a folder within the file system that BarTender integrations will read or write.
    /// </summary>
    public class FolderTarget
    {
        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public FolderTarget() 
        {
            // A new target points at the local file system, and that is the one file system that
            // ShouldSerializeFileSystem suppresses.
            FileSystem = new LocalFileSystem();
            // An empty path matches DefaultValue(""), so an unset path is not written.
            Path = string.Empty;
        }
        #endregion Constructor

        /// <summary>
        /// Gets or sets type of file system where the File is in. For example, on the local machine or on a web server.
        /// </summary>
        [XmlElement(ElementName = "FileSystem.SFTP", Type = typeof(SFTPFileSystem))]
        [XmlElement(ElementName = "FileSystem.System", Type = typeof(LocalFileSystem))]
        [XmlElement(ElementName = "FileSystem.FTP", Type = typeof(FTPFileSystem))]
        [XmlElement(ElementName = "FileSystem.WebDav", Type = typeof(WebDavFileSystem))]
        [XmlElement(ElementName = "FileSystem.Librarian", Type = typeof(LibrarianFileSystem))]
        [XmlElement(ElementName = "FileSystem.Variable", Type = typeof(VariableFileSystem))]
        [XmlElement(ElementName = "FileSystem.Dropbox", Type = typeof(DropboxFileSystem))]
        public FileSystem FileSystem { get; set; }

        /// <summary>
        /// Gets and sets the system path that this target should use when reading or writing data
        /// </summary>
        [XmlAttribute]
        [DefaultValue("")]
        public string Path { get; set; }

        /// <summary>
        /// Determines whether or not the file system for this file should be serialized.
        /// </summary>
        /// <returns>If the file system should be serialized.</returns>
        public bool ShouldSerializeFileSystem()
        {
            // The local file system is the default, so it is never written; any missing FileSystem
            // element deserializes back to LocalFileSystem through the constructor. A null
            // FileSystem also returns true here.
            return !(FileSystem is LocalFileSystem);
        }
    }
}
