using System.Linq;
using Seagull.Repository;
using System.Collections.ObjectModel;
using PrintStation.DocumentLibrary.Support;
using PrintStation.DocumentLibrary.Events;
using PrintStation.Support;

namespace PrintStation.DocumentLibrary
{
    /// <summary>
    /// Holds the files and folders of one repository root. The private lists are wrapped once in
    /// read-only views. Callers therefore see later additions and removals through the same Files
    /// and Folders objects but cannot change them.
    /// </summary>
    public class SiteData
    {
        /// <summary>
        /// This object locks the initialize class
        /// </summary>
        private object _isInitilizedLock = new object();



        #region Constructor

        /// <summary>
        /// Initializes a new instance of the SiteData object
        /// </summary>
        /// <param name="owner">The site this instance belongs to</param>
        /// <param name="path">The path this instance is initilized from</param>
        public SiteData(Site owner, string path)
        {

            // A null owner leaves Owner null, and the LocationData built for folder events then
            // carries that null owner.
            if (owner != null)
            {
                Owner = owner;
            }

            // With a null or empty path nothing is loaded. The lists, views and RootFolder stay
            // null, and Files and Folders return null.
            if (!string.IsNullOrEmpty(path))
            {
                //Initilize the site data
                InitilizeSiteData(path);
            }


        }

        /// <summary>
        /// Initializes a new instance of the SiteData object
        /// </summary>
        /// <param name="siteData">The siteData that wish to use to initilize this instance</param>
        internal SiteData(SiteData siteData)
        {
            //Initilize internals from parameters

            if (siteData != null)
            {

                // These fields point at the same collection instances as the source; the items are
                // not copied. Changes made through the source therefore show up here, which lets a
                // filtered view follow its source.
                this._files = siteData._files;
                this._folders = siteData._folders;
                this._rootFolder = siteData._rootFolder;
                // The private setter is only reached here and takes the value from the source.
                IsInitilized = siteData.IsInitilized;

                Owner = siteData.Owner;
            }


        }
        #endregion //Constructors


        #region Properties

        /// <summary>
        /// Gets the path used to open the site
        /// </summary>
        public string Path
        {
            get;
            set;
        }


        /// <summary>
        /// Gets the root folder
        /// </summary>
        public Seagull.Repository.RepositoryFolder RootFolder
        {
            get { return _rootFolder; }
        }

        /// <summary>
        /// Gets the site this SiteData belongs to
        /// </summary>
        public Site Owner
        {
            get;
            private set;
        }



        /// <summary>
        /// Gets the list of files in the root folder
        /// </summary>
        public virtual ReadOnlyObservableCollection<Seagull.Repository.RepositoryFile> Files
        {
            get { return _filesReadOnly; }
        }

        /// <summary>
        /// Gets the list of folders in the root folder
        /// </summary>
        public virtual ReadOnlyObservableCollection<Seagull.Repository.RepositoryFolder> Folders
        {
            get { return _foldersReadOnly; }
        }
        #endregion //Properties


        #region Fields

        /// <summary>
        /// Holds the list of files in the root folder
        /// </summary>
        protected Seagull.Repository.RepositoryFileCollection _files;

        /// <summary>
        /// Holds the list of folders in the root folder of the collection
        /// </summary>
        protected Seagull.Repository.RepositoryFolderCollection _folders;

        /// <summary>
        /// Holds the root folder of the site
        /// </summary>
        protected Seagull.Repository.RepositoryFolder _rootFolder;

        #endregion //Fields


        #region Events


        /// <summary>
        /// Occurs when the Files property changes
        /// </summary>
        public virtual event FilesChangedEventHandler FilesChanged;

        /// <summary>
        /// Occurs when the Folders property changes
        /// </summary>
        public virtual event FoldersChangedEventHandler FoldersChanged;

        /// <summary>
        /// Holds a ReadOnlyObservableCollection that wraps the _files collection
        /// </summary>
        ReadOnlyObservableCollection<Seagull.Repository.RepositoryFile> _filesReadOnly;

        /// <summary>
        /// Holds a ReadOnlyObservableCollection that wraps the _folders collection
        /// </summary>
        ReadOnlyObservableCollection<Seagull.Repository.RepositoryFolder> _foldersReadOnly;


        /// <summary>
        /// Raises the FilesChanged Event
        /// </summary>
        /// <param name="e">Contains the event arguments</param>
        protected virtual void OnFilesChanged(FilesChangedEventArgs e)
        {
            if (FilesChanged != null)
            {
                FilesChanged(this, e);
            }

        }



        /// <summary>
        /// Raises the FoldersChanged Event
        /// </summary>
        /// <param name="e">Contains the event arguments</param>
        protected virtual void OnFoldersChanged(FoldersChangedEventArgs e)
        {
            if (FoldersChanged != null)
            {
                FoldersChanged(this, e);
            }
        }

        #endregion //Events





        #region Methods

        /// <summary>
        /// Loads the files and folders from the repository
        /// </summary>
        /// <param name="path">The path where the files and folders should be loaded from</param>
        private void InitilizeSiteData(string path)
        {

            if (!string.IsNullOrEmpty(path))
            {
                //Create folders and file objects before hand to avoid repeated null checks
                _files = new Seagull.Repository.RepositoryFileCollection();
                // The views are created before the repository is opened. If the repository cannot
                // be opened, the views exist but stay empty and RootFolder stays null.
                _filesReadOnly = new ReadOnlyObservableCollection<Seagull.Repository.RepositoryFile>(_files);
                _folders = new Seagull.Repository.RepositoryFolderCollection();
                _foldersReadOnly = new ReadOnlyObservableCollection<Seagull.Repository.RepositoryFolder>(_folders);

                //Get the repository at the given path
                Repository repository = Repository.CreateInstance(path, new RepositorySettings());
                if (repository == null)
                {
                    // Returning here also skips setting Path, so Path stays null when the location
                    // could not be opened.
                    return;
                }
                _rootFolder = repository.RootFolder;

                // The initial load locks the same objects that the add and remove methods lock.
                // Changes from other threads that go through those methods wait until the load
                // finishes.
                lock (_files)
                {
                    //Get the list of files in the root folder
                    foreach (RepositoryFile file in repository.GetFiles(null))
                    {
                        // Hidden files are left out only during the load; AddFile adds any file it
                        // is given.
                        if (!file.Hidden)
                        {
                            _files.Add(file);
                        }
                    }
                }

                lock (_folders)
                {
                    foreach (RepositoryFolder folder in repository.GetFolders(null))
                    {
                        // Every folder the repository returns is kept, with no Hidden check.
                        _folders.Add(folder);
                    }
                }
            }

            //Set the path
            Path = path;


        }

        /// <summary>
        /// Adds a new file to the list of file sin this instance and raises an event
        /// </summary>
        /// <param name="file"></param>
        internal void AddFile(Seagull.Repository.RepositoryFile file)
        {
            lock (_files)
            {
                // Adding an item that is already present does nothing and raises no event.
                if (!_files.ContainsItem(file))
                {
                    _files.Add(file);
                    // The event is raised while the lock is still held. Handlers run on the
                    // calling thread inside the lock, so a handler that waits on another thread
                    // needing this lock will block.
                    OnFilesChanged(new FilesChangedEventArgs(LibraryChangeAction.Add, file));
                }
            }
        }

        /// <summary>
        /// Adds a new folder to the list of folders in this instance and raises an event
        /// </summary>
        /// <param name="folder">The folder to add</param>
        internal void AddFolder(Seagull.Repository.RepositoryFolder folder)
        {
            lock (_folders)
            {
                if (!_folders.ContainsItem(folder))
                {
                    _folders.Add(folder);
                    // Folder events carry a LocationData built from the owner and the folder's
                    // full name, not the bare folder.
                    OnFoldersChanged(new FoldersChangedEventArgs(LibraryChangeAction.Add, new LocationData(Owner, folder.FullName,folder)));
                }
            }
        }

        /// <summary>
        /// Removes the file from the list of files in this instance and raises an event
        /// </summary>
        /// <param name="file">The file to remove</param>
        /// <returns>true if the file was successfully removed, and false if the file was not present</returns>
        internal bool RemoveFile(Seagull.Repository.RepositoryFile file)
        {
            lock (_files)
            {
                // A file that is not present returns false and raises no event.
                bool success = _files.RemoveItem(file);
                if (success)
                {
                    OnFilesChanged(new FilesChangedEventArgs(LibraryChangeAction.Delete, file));
                }

                return success;
            }
        }

        /// <summary>
        /// Removes the file from the list of files in this instance that has the given name and raises an event
        /// </summary>
        /// <param name="name">The name of the file to remove</param>
        /// <returns>true if the file was successfully removed, and false if the file was not present</returns>
        internal bool RemoveFileByName(string name)
        {
            lock (_files)
            {
                bool success = _files.RemoveItemByName(name);
                if (success)
                {
                    // This event carries only the name, not a file object.
                    OnFilesChanged(new FilesChangedEventArgs(LibraryChangeAction.Delete, name));
                }

                return success;
            }
        }


        /// <summary>
        /// Removes the folder from the list of folders in this instance and raises an event
        /// </summary>
        /// <param name="folder">The folder to remove</param>
        /// <returns>true if the folder was successfully removed, and false if the folder was not present</returns>
        internal bool RemoveFolder(Seagull.Repository.RepositoryFolder folder)
        {
            lock (_folders)
            {
                bool success = _folders.RemoveItem(folder);
                if (success)
                {
                    // As with additions, the event is raised inside the lock and wraps the folder
                    // in a LocationData.
                    OnFoldersChanged(new FoldersChangedEventArgs(LibraryChangeAction.Delete, new LocationData(Owner, folder.FullName, folder)));
                }

                return success;
            }
        }


        /// <summary>
        /// Removes the folder from the list of folders in this instance that has the given name and raises an event
        /// </summary>
        /// <param name="name">The name of the folder to remove</param>
        /// <returns>true if the folder was successfully removed, and false if the folder was not present</returns>
        internal bool RemoveFolderByName(string name)
        {
            lock (_folders)
            {
                // Nothing is removed and no event is raised when no folder has this name.
                bool success = _folders.RemoveItemByName(name);
                if (success)
                {
                    OnFoldersChanged(new FoldersChangedEventArgs(LibraryChangeAction.Delete, name));
                }

                return success;
            }
        }
        #endregion //Methods

        private bool _isInitilized;

        /// <summary>
        /// Gets whether this instance has been initilized
        /// </summary>
        public bool IsInitilized
        {
            get
            {
                return _isInitilized;
            }
            private set
            {
                // The lock covers writes only; the getter reads the field without locking.
                lock (_isInitilizedLock)
                {
                    _isInitilized = value;
                }
            }
        }
    }
}
