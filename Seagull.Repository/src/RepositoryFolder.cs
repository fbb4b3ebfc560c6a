using System;
using System.IO;
using System.Threading;
using Seagull.CloudStorage;
using Seagull.Repository.Exceptions;
using Seagull.Repository.Properties;

namespace Seagull.Repository
{
    public abstract class RepositoryFolder : RepositoryItem
    {
        /// <summary>
        /// Gets the subfolders from this folder.
        /// </summary>
        public RepositoryFolderCollection GetFolders() { return this.GetFolders(default(CancellationToken?)); }
        public abstract RepositoryFolderCollection GetFolders(CancellationToken? cancelToken);

        /// <summary>
        /// Gets the files in this folder.
        /// </summary>
        public RepositoryFileCollection GetFiles() { return this.GetFiles(default(CancellationToken?)); }
        public abstract RepositoryFileCollection GetFiles(CancellationToken? cancelToken);

        public RepositoryFileCollection GetFiles(IRepositoryFilter filter) { return this.GetFiles(filter, default(CancellationToken?)); }
        public abstract RepositoryFileCollection GetFiles(IRepositoryFilter filter, CancellationToken? cancelToken);

        public RepositoryFileCollection GetFiles(string searchPattern) { return this.GetFiles(searchPattern, default(CancellationToken?)); }
        public abstract RepositoryFileCollection GetFiles(string searchPattern, CancellationToken? cancelToken);

        /// <summary>
        /// This object may be null if we're dealing with non windows filesystem
        /// just check for null!
        /// </summary>
        public abstract RepositoryFolderInfo DirectoryInfo { get; internal set; }

        /// <summary>
        /// Creates a directory in the file system.
        /// </summary>
        /// <remarks>
        /// Should throw the following exceptions:
        /// ArgumentException: This method will not create a directory when given a path that includes invalid characters, such as ":" and "*". Use the IsPathValid(String) method to verify that the specified path is valid.
        /// ArgumentNullException: The path parameter is null.
        /// DirectoryNotFoundException: In [FileSystem]: The specified path is invalid, such as being on an unmapped drive.
        /// IO.IOException: In [FileSystem]: The directory specified by path is read-only.
        /// NotSupportedException: path contains a colon (":") in the middle of the string.
        /// SecurityException: The caller does not have the required permissions to access the path.
        /// </remarks>
        public abstract void Create();

        /// <summary>
        /// Moves this directory and its contents to a specified location. 
        /// If overwrite == true, and overwrite is supported by the protocol,
        /// it will delete any folder at destination, and create a new empty
        /// one at the location, before attempting to move.
        /// </summary>
        /// <exception cref="Seagull.Repository.Exceptions.RepositoryException">Failed to move folder</exception>
        public void MoveTo(string destination, bool overwrite) { MoveTo(destination, overwrite, default(CancellationToken?)); }

        /// <param name="overwrite">If true, overwrites an existing folder with the same name.</param>
        /// <exception cref="Seagull.Repository.Exceptions.RepositoryException"></exception>
        public abstract void MoveTo(string destination, bool overwrite, CancellationToken? cancelToken);

        /// <exception cref="Seagull.Repository.Exceptions.RepositoryException"></exception>
        public abstract void Delete(bool recursive);

        /// <summary>
        /// Only builds the object. Nothing is checked against the store, and an empty or null
        /// string throws before any prefix test.
        /// </summary>
        public static RepositoryFolder FromPath(string uriPath) { return FromPath(uriPath, null); }

        public static RepositoryFolder FromPath(string uriString, RepositorySettings settings)
        {
            if (string.IsNullOrEmpty(uriString))
            {
                throw new ArgumentNullException();
            }

            // The file prefix is the only one that is turned into a local path, so the folder gets
            // a plain path, not a URI.
            if (Path.HasFilePrefix(uriString))
            {
                Uri uri = new Uri(uriString); 
                return new Repositories.FileSystem.FileSystem_Folder(uri.LocalPath, settings);
            }
            else if (Path.HasLibPrefix(uriString))
            {
                return new Repositories.Librarian.Librarian_Folder(uriString, settings);
            }
            else if (Path.HasFTPPrefix(uriString))
            {
                return new Repositories.Ftp.Ftp_Folder(uriString, settings);
            }
            else if (Path.HasSFTPPrefix(uriString))
            {
                return new Repositories.SFTP.SFTP_Folder(uriString, settings);
            }
            else if (Path.HasDropboxPrefix(uriString))
            {
                // The folder is built without a client, unlike the ones the watcher creates.
                return new Repositories.Dropbox.Dropbox_Folder(uriString, settings);
            }
            else if (Path.HasWebDavPrefix(uriString))
            {
                return new Repositories.WebDav.WebDav_Folder(uriString, settings);
            }

            // A string with no known prefix is taken as a local file-system path.
            return new Repositories.FileSystem.FileSystem_Folder(uriString, settings);
        }

        /// <summary>
        /// Works like FromPath but calls Create before returning, so a failed Create throws and no
        /// folder object is returned.
        /// </summary>
        public static RepositoryFolder NewFolder(string uriString, RepositorySettings settings)
        {
            if (string.IsNullOrEmpty(uriString))
            {
                throw new ArgumentNullException();
            }

            RepositoryFolder folder;

            if (Path.HasFilePrefix(uriString))
            {
                Uri uri = new Uri(uriString);
                folder = new Repositories.FileSystem.FileSystem_Folder(uri.LocalPath, settings);
                folder.Create();
                return folder;
            }
            else if (Path.HasLibPrefix(uriString))
            {
                folder = new Repositories.Librarian.Librarian_Folder(uriString, settings);
                folder.Create();
                return folder;
            }
            else if (Path.HasFTPPrefix(uriString))
            {
                folder = new Repositories.Ftp.Ftp_Folder(uriString, settings);
                folder.Create();
                return folder;
            }
            else if (Path.HasSFTPPrefix(uriString))
            {
                folder = new Repositories.SFTP.SFTP_Folder(uriString, settings);
                folder.Create();
                return folder;
            }
            else if (Path.HasDropboxPrefix(uriString))
            {
                folder = new Repositories.Dropbox.Dropbox_Folder(uriString, settings);
                folder.Create();
                return folder;
            }
            else if (Path.HasWebDavPrefix(uriString))
            {
                folder = new Repositories.WebDav.WebDav_Folder(uriString, settings);
                folder.Create();
                return folder;
            }
            
            // As in FromPath, a string with no known prefix becomes a local folder.
            folder = new Repositories.FileSystem.FileSystem_Folder(uriString, settings);
            folder.Create();
            return folder;
        }

        public RepositoryFolder(string name, RepositorySettings settings) : base(name, settings) { }

        #region Generate Informal Document

        /// <summary>
        /// Generates information about this folder using the given formatter.
        /// </summary>
        public virtual string GenerateFolderInformation(IDocumentInformationFormatter formatter)
        {
            // A null formatter gives an empty string, not an exception.
            if (null != formatter)
            {
                return formatter.GenerateDocumentInformation(this);
            }
            else
            {
                return string.Empty;
            }
        }

        #endregion Generate Informal Document
    }
}
