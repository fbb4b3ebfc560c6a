/*
 * Describes a file or directory for XML serialization as a Path plus the FileSystem it lives on.
 * The concrete file-system type decides the element name, such as FileSystem.FTP or
 * FileSystem.Dropbox.
 */
using System;
using System.Xml.Serialization;

namespace BarTender.Services.Integrations
{
    [Serializable()]
    public class FileTarget
    {
        public FileTarget()
        {
            // New targets point at the local file system with an empty path, so FileSystem is set
            // as soon as the object is constructed.
            FileSystem = new LocalFileSystem();
            Path = string.Empty;
        }

        /// <summary>
        /// The FileSystem upon which this File resides
        /// </summary>
        [XmlElement(typeof(VariableFileSystem), ElementName = "FileSystem.Variable")]
        [XmlElement(typeof(WebDavFileSystem), ElementName = "FileSystem.WebDav")]
        [XmlElement(typeof(LocalFileSystem), ElementName = "FileSystem.System")]
        [XmlElement(typeof(FTPFileSystem), ElementName = "FileSystem.FTP")]
        [XmlElement(typeof(LibrarianFileSystem), ElementName = "FileSystem.Librarian")]
        [XmlElement(typeof(SFTPFileSystem), ElementName = "FileSystem.SFTP")]
        [XmlElement(typeof(DropboxFileSystem), ElementName = "FileSystem.Dropbox")]
        public FileSystem FileSystem { get; set; }

        /// <summary>
        /// The full path of the File or Directory
        /// </summary>
        [XmlAttribute, System.ComponentModel.DefaultValue("")]
        public string Path { get; set; }

        /// <summary>
        /// XmlSerializer calls this ShouldSerialize method, and returning true means the
        /// file-system element is written every time.
        /// </summary>
        public bool ShouldSerializeFileSystem()
        {
            return true;
        }

    }
}
