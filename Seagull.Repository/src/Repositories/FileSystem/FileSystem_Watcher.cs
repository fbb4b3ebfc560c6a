using System.IO;

namespace Seagull.Repository.Repositories.FileSystem
{
    /// <summary>
    /// Watches a local or UNC folder through FileSystemWatcher; each event carries the created, changed or
    /// renamed item (a deleted item is named only).
    /// </summary>
    internal class FileSystem_Watcher : RepositoryWatcher
    {
        private readonly FileSystemWatcher _watcher = new FileSystemWatcher();

        public FileSystem_Watcher()
        {
            _watcher.Created += (sender, e) => OnCreated(new RepositoryWatcherEventArgs(e, ItemFor(e.FullPath)));
            _watcher.Changed += (sender, e) => OnChanged(new RepositoryWatcherEventArgs(e, ItemFor(e.FullPath)));
            _watcher.Deleted += (sender, e) => OnDeleted(new RepositoryWatcherEventArgs(e, null));
            _watcher.Renamed += (sender, e) => OnRenamed(new RepositoryRenameEventArgs(e.ChangeType, e.FullPath, e.Name, e.OldFullPath, e.OldName, ItemFor(e.FullPath)));
            _watcher.Error += (sender, e) => OnError(new RepositoryWatcherErrorEventArgs(e.GetException()));
        }

        private RepositoryItem ItemFor(string fullPath)
        {
            if (Directory.Exists(fullPath))
                return new FileSystem_Folder(fullPath, RepositorySettings);
            return new FileSystem_File(fullPath, RepositorySettings);
        }

        public override string Path
        {
            get { return _watcher.Path; }
            set { _watcher.Path = value; }
        }

        public override string Filter
        {
            get { return _watcher.Filter; }
            set { _watcher.Filter = value; }
        }

        public override bool IncludeSubdirectories
        {
            get { return _watcher.IncludeSubdirectories; }
            set { _watcher.IncludeSubdirectories = value; }
        }

        public override NotifyFilters NotifyFilter
        {
            get { return _watcher.NotifyFilter; }
            set { _watcher.NotifyFilter = value; }
        }

        public override bool EnableRaisingEvents
        {
            get { return _watcher.EnableRaisingEvents; }
            set { _watcher.EnableRaisingEvents = value; }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                _watcher.Dispose();
        }
    }
}
