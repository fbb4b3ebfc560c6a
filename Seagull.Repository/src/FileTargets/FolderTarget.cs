using System;
using System.ComponentModel;
using System.Threading;
using System.Xml.Serialization;
using Seagull.Repository.Exceptions;
using Seagull.Repository.Properties;

namespace Seagull.Repository.FileTargets
{
    /// <summary>
    /// An XML-serialisable folder location: a path on a file system.
    /// </summary>
    [Serializable]
    public class FolderTarget
    {
        private RepositoryFolder _folder;
        private string _path;
        private CancellationToken _cancelToken = CancellationToken.None;

        public FolderTarget()
        {
            FileSystem = new LocalFileSystem();
            Path = string.Empty;
        }

        [XmlElement(ElementName = "FileSystem.SFTP", Type = typeof(SFTPFileSystem))]
        [XmlElement(ElementName = "FileSystem.System", Type = typeof(LocalFileSystem))]
        [XmlElement(ElementName = "FileSystem.FTP", Type = typeof(FTPFileSystem))]
        [XmlElement(ElementName = "FileSystem.WebDav", Type = typeof(WebDavFileSystem))]
        [XmlElement(ElementName = "FileSystem.Librarian", Type = typeof(LibrarianFileSystem))]
        [XmlElement(ElementName = "FileSystem.Variable", Type = typeof(VariableFileSystem))]
        [XmlElement(ElementName = "FileSystem.Dropbox", Type = typeof(DropboxFileSystem))]
        public FileSystem FileSystem { get; set; }

        [XmlAttribute]
        [DefaultValue("")]
        public string Path
        {
            get { return _path; }
            set
            {
                if (_path != value)
                {
                    _path = value;
                    _folder = null;
                }
            }
        }

        public bool ShouldSerializeFileSystem()
        {
            return !(FileSystem is LocalFileSystem);
        }

        [XmlIgnore]
        public CancellationToken CancelToken
        {
            get { return _cancelToken; }
            set { _cancelToken = value; }
        }

        /// <summary>
        /// The folder at the path; a path of another kind than the file system throws RepositoryException.
        /// </summary>
        [XmlIgnore]
        public RepositoryFolder Folder
        {
            get
            {
                if (_folder == null)
                {
                    if (!FileSystem.IsCompatiblePath(_path))
                    {
                        throw new RepositoryException(string.Format(Resources.Msg_TargetFS_Mismatch, _path));
                    }
                    _folder = RepositoryFolder.FromPath(_path, FileSystem.Settings);
                }
                return _folder;
            }
        }

        /// <summary>False on any failure other than cancellation.</summary>
        public bool Exists()
        {
            try
            {
                return Folder.Exists(CancelToken);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void Delete(bool recursive)
        {
            Folder.Delete(recursive);
        }

        public static bool IsPathNullOrWhiteSpace(FolderTarget folderTarget)
        {
            return folderTarget == null || string.IsNullOrWhiteSpace(folderTarget.Path);
        }

        public virtual FolderTarget ResolveFileSystem(Seagull.Framework.Collections.DynamicConcurrentDictionary variableDictionary)
        {
            return new FolderTarget { Path = this.Path, FileSystem = this.FileSystem.Substitute(variableDictionary), CancelToken = this.CancelToken };
        }
    }
}
