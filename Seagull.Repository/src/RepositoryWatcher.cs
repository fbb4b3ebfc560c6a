using System;
using System.IO;
using System.Threading;
using Seagull.Repository.Repositories.Dropbox;
using Seagull.Repository.Repositories.FileSystem;
using Seagull.Repository.Repositories.Ftp;
using Seagull.Repository.Repositories.WebDav;

namespace Seagull.Repository
{
    public delegate void RepositoryWatcherEventHandler(object sender, RepositoryWatcherEventArgs e);

    public delegate void RepositoryWatcherRenamedEventHandler(object sender, RepositoryRenameEventArgs e);

    public delegate void RepositoryWatcherErrorEventHandler(object sender, RepositoryWatcherErrorEventArgs e);

    public class RepositoryRenameEventArgs : RepositoryWatcherEventArgs
    {
        public RepositoryRenameEventArgs(WatcherChangeTypes changeType, string fullPath, string name, string oldFullPath, string oldName, RepositoryItem item)
            : base(changeType, fullPath, name, item)
        {
            OldFullPath = oldFullPath;
            OldName = oldName;
        }

        public string OldFullPath { get; private set; }
        public string OldName { get; private set; }
    }

    public class RepositoryWatcherErrorEventArgs : EventArgs
    {
        public RepositoryWatcherErrorEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; private set; }
    }

    /// <summary>
    /// Watches a repository folder and raises Created, Changed, Deleted and Renamed for its items: a local
    /// or UNC folder through the file system's notifications, FTP, WebDAV and Dropbox folders by polling.
    /// </summary>
    public abstract class RepositoryWatcher : IDisposable
    {
        public event RepositoryWatcherEventHandler Created;
        public event RepositoryWatcherEventHandler Changed;
        public event RepositoryWatcherEventHandler Deleted;
        public event RepositoryWatcherRenamedEventHandler Renamed;
        public event RepositoryWatcherErrorEventHandler Error;

        protected RepositoryWatcher()
        {
            Filter = "*.*";
            NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.LastWrite;
            CancelToken = CancellationToken.None;
        }

        /// <summary>
        /// A watcher for the folder at the path; the settings are in place before the path is set.
        /// </summary>
        public static RepositoryWatcher CreateInstance(string path, RepositorySettings settings)
        {
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException("path");
            }

            RepositoryWatcher watcher;
            if (Seagull.Repository.Path.HasFTPPrefix(path))
                watcher = new Ftp_Watcher();
            else if (Seagull.Repository.Path.HasDropboxPrefix(path))
                watcher = new Dropbox_Watcher();
            else if (Seagull.Repository.Path.HasWebDavPrefix(path))
                watcher = new WebDav_Watcher();
            else if (Seagull.Repository.Path.HasLibPrefix(path) || Seagull.Repository.Path.HasSFTPPrefix(path))
                throw new NotSupportedException(path);
            else
                watcher = new FileSystem_Watcher();

            watcher.RepositorySettings = settings;
            watcher.Path = Seagull.Repository.Path.HasFilePrefix(path) ? new Uri(path).LocalPath : path;
            return watcher;
        }

        public abstract string Path { get; set; }

        public virtual string Filter { get; set; }

        public virtual bool IncludeSubdirectories { get; set; }

        public virtual NotifyFilters NotifyFilter { get; set; }

        public abstract bool EnableRaisingEvents { get; set; }

        public RepositorySettings RepositorySettings { get; set; }

        public CancellationToken CancelToken { get; set; }

        /// <summary>
        /// Passes the events another watcher (one of a subfolder) raises on to this watcher's handlers.
        /// </summary>
        protected void ChainEventsTo(RepositoryWatcher watcher)
        {
            watcher.Created += (sender, e) => OnCreated(e);
            watcher.Changed += (sender, e) => OnChanged(e);
            watcher.Deleted += (sender, e) => OnDeleted(e);
            watcher.Renamed += (sender, e) => OnRenamed(e);
            watcher.Error += (sender, e) => OnError(e);
        }

        protected virtual void OnCreated(RepositoryWatcherEventArgs e)
        {
            Created?.Invoke(this, e);
        }

        protected virtual void OnChanged(RepositoryWatcherEventArgs e)
        {
            Changed?.Invoke(this, e);
        }

        protected virtual void OnDeleted(RepositoryWatcherEventArgs e)
        {
            Deleted?.Invoke(this, e);
        }

        protected virtual void OnRenamed(RepositoryRenameEventArgs e)
        {
            Renamed?.Invoke(this, e);
        }

        protected virtual void OnError(RepositoryWatcherErrorEventArgs e)
        {
            Error?.Invoke(this, e);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected abstract void Dispose(bool disposing);
    }
}
