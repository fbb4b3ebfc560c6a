using System;
using System.Threading;
using PrintStation.Controls.HistoryNavigator;
using PrintStation.DocumentLibrary;
using Seagull.BarTender.PrintServer;
using Seagull.Repository;

namespace PrintStation.Support
{
    /// <summary>
    /// An action the user starts on an item of the document library.
    /// </summary>
    public interface ICommand
    {
        bool Execute(ICommandItem item);
    }

    /// <summary>
    /// What a command acts on: Data is the library item (a RepositoryFile or RepositoryFolder).
    /// </summary>
    public interface ICommandItem
    {
        object Data { get; }
    }

    public class CommandItem : ICommandItem
    {
        public CommandItem(object data)
        {
            Data = data;
        }

        public object Data { get; private set; }
    }

    /// <summary>
    /// What the windows of the program share: the document library site that is open.
    /// </summary>
    public class AppData
    {
        public AppData(Site site)
        {
            Site = site;
        }

        public Site Site { get; private set; }
    }

    /// <summary>
    /// A document library: a name and the files and folders of its root, kept up to date by a watcher of the root
    /// whose changes are handed to the synchronization context the site was made on (the windows' thread).
    /// </summary>
    public class Site
    {
        private readonly RepositoryWatcher _watcher;

        public Site(string name, string path)
        {
            Name = name;
            Data = new SiteData(this, path);
            if (Data.Path == null)
            {
                return;
            }
            SynchronizationContext context = SynchronizationContext.Current;
            Action<Action> run = change => { if (context != null) context.Post(state => change(), null); else change(); };
            _watcher = RepositoryWatcher.CreateInstance(path, new RepositorySettings());
            _watcher.Created += (sender, e) => run(() =>
            {
                if (e.RepositoryItem is RepositoryFile) Data.AddFile((RepositoryFile)e.RepositoryItem);
                else if (e.RepositoryItem is RepositoryFolder) Data.AddFolder((RepositoryFolder)e.RepositoryItem);
            });
            _watcher.Deleted += (sender, e) => run(() => { if (!Data.RemoveFileByName(e.Name)) Data.RemoveFolderByName(e.Name); });
            _watcher.EnableRaisingEvents = true;
        }

        public string Name { get; private set; }

        public SiteData Data { get; private set; }
    }

    /// <summary>
    /// A folder of a site, by its path: a place the history navigator goes back and forward to.
    /// </summary>
    public class LocationData : IHistoryItem
    {
        public LocationData(Site site, string path, RepositoryFolder folder)
        {
            Site = site;
            Path = path;
            Folder = folder;
        }

        public Site Site { get; private set; }

        public string Path { get; private set; }

        public RepositoryFolder Folder { get; private set; }

        /// <summary>
        /// The location's folders and files that pass filter: the site's own (kept up to date) at its root, else
        /// those the folder holds now.
        /// </summary>
        public FilteredSiteData Open(IRepositoryFilter filter)
        {
            return new FilteredSiteData(Path == Site.Data.Path ? Site.Data : new SiteData(Site, Path), filter);
        }

        public bool AreEqual(IHistoryItem toCompare)
        {
            var location = toCompare as LocationData;
            return location != null && location.Path == Path;
        }

        public bool AllowToNavigateToHere(IHistoryItem originHistoryItem)
        {
            return true;
        }

        public bool AllowNavigationFromHere(IHistoryItem destinationHistoryItem)
        {
            return true;
        }

        public bool Validate()
        {
            return true;
        }
    }

    /// <summary>
    /// The one task manager of the program, started with one print engine on first use; null when the engine
    /// can't be started.
    /// </summary>
    public static class TaskManagerSingleton
    {
        private static readonly object _lock = new object();
        private static TaskManager _instance;

        public static TaskManager GetInstance()
        {
            lock (_lock)
            {
                if (_instance == null)
                {
                    try
                    {
                        var taskManager = new TaskManager();
                        taskManager.Start(1);
                        _instance = taskManager;
                    }
                    catch (Exception)
                    {
                    }
                }
                return _instance;
            }
        }
    }
}
