using System;
using System.Collections.Generic;
using Seagull.Repository.Interfaces;

namespace Seagull.Repository
{
    /// <summary>
    /// Extra values a caller or back end keeps with an item's information, by name.
    /// </summary>
    public class RepositoryItemCustomInfo : Dictionary<string, object>
    {
        public T GetPropertyValue<T>(string name)
        {
            object value;
            return TryGetValue(name, out value) && value is T ? (T)value : default(T);
        }
    }

    /// <summary>
    /// Name, size and time stamps of a file; each back end fills the view of its own kind (Local, Ftp, ...)
    /// and leaves the others null.
    /// </summary>
    public abstract class RepositoryFileInfo
    {
        protected RepositoryFileInfo()
        {
            Custom = new RepositoryItemCustomInfo();
        }

        public virtual string Name { get; protected set; }
        public virtual string FullName { get; protected set; }
        public virtual long Length { get; protected set; }

        /// <summary>For a listing entry whose full name its lister knows (an FTP LIST line holds only the name).</summary>
        internal void SetFullName(string fullName)
        {
            FullName = fullName;
        }
        public virtual DateTime CreationTime { get; set; }
        public virtual DateTime LastWriteTime { get; set; }
        public virtual DateTime LastAccessTime { get; set; }

        public RepositoryItemCustomInfo Custom { get; private set; }
        public IFtp_FileInfo Ftp { get; protected set; }
        public ILibrarian_FileInfo Librarian { get; protected set; }
        public IDropbox_FileInfo Dropbox { get; protected set; }
    }

    /// <summary>
    /// Name and time stamps of a folder; each back end fills the view of its own kind.
    /// </summary>
    public abstract class RepositoryFolderInfo
    {
        protected RepositoryFolderInfo()
        {
            Custom = new RepositoryItemCustomInfo();
        }

        public virtual string Name { get; protected set; }
        public virtual string FullName { get; protected set; }
        public virtual DateTime CreationTime { get; set; }
        public virtual DateTime LastWriteTime { get; set; }
        public virtual DateTime LastAccessTime { get; set; }

        public RepositoryItemCustomInfo Custom { get; private set; }
        public ILocalFile_FolderInfo Local { get; protected set; }
        public IFtp_FolderInfo Ftp { get; protected set; }
        public IWebDav_FolderInfo WebDav { get; protected set; }
    }

    [Flags]
    public enum RepositoryItemPermissions
    {
        None = 0,
        Read = 1,
        Write = 2
    }

    public interface IRepositoryFilter
    {
        bool IsMatch(RepositoryItem item);
    }

    public interface IDocumentInformationFormatter
    {
        string GenerateDocumentInformation(RepositoryItem item);
    }
}
