using System;
using Seagull.Repository;
using System.Collections.ObjectModel;
using PrintStation.DocumentLibrary.Events;
using System.Collections.Specialized;
using PrintStation.Support;

namespace PrintStation.DocumentLibrary
{
    /// <summary>
    /// Presents the subset of another SiteData that passes a filter. It shares the source's file
    /// and folder lists and listens to their change notifications. The filtered lists therefore
    /// follow additions and removals made through the source.
    /// </summary>
    public class FilteredSiteData : SiteData
    {

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the FilteredSiteData object
        /// </summary>
        /// <param name="data">The data this instance will filter</param>
        /// <param name="filter">The filter this object will use</param>
        public FilteredSiteData(SiteData data, IRepositoryFilter filter) :
            base(data)
        {
            // A null filter lets every item through.
            _filter = filter;

            //Filter the site data
            _files.CollectionChanged += new NotifyCollectionChangedEventHandler(SiteData_Files_CollectionChanged);
            // The handlers are attached before the initial pass, so items the source adds from
            // this point on reach the filtered lists through the handlers.
            _folders.CollectionChanged += new NotifyCollectionChangedEventHandler(SiteData_Folders_CollectionChanged);

            _filteredFolders = new RepositoryFolderCollection();
            _filteredFiles = new RepositoryFileCollection();

            // The initial pass must run after both filtered lists are created, because it fills
            // them.
            FilterSiteData();

            // These fields hide the base fields of the same name. The base class keeps its views
            // of the unfiltered lists, while the overridden Files and Folders return these
            // filtered views.
            _filesReadOnly = new ReadOnlyObservableCollection<RepositoryFile>(_filteredFiles);
            _foldersReadOnly = new ReadOnlyObservableCollection<RepositoryFolder>(_filteredFolders);

        }




        /// <summary>
        /// Occurs when the _folder collection changes
        /// </summary>
        private void SiteData_Folders_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only Add and Remove are handled. Replace, Move and Reset notifications leave the
            // filtered lists unchanged.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (RepositoryFolder folder in e.NewItems)
                    {
                        lock (_filteredFolders)
                        {
                            // The filter is applied once, when the item arrives. An item is not
                            // re-checked later, even if the filter result for it would change.
                            if (IsFilterMatch(folder))
                            {
                                _filteredFolders.Add(folder);
                                OnFilterFoldersChanged(new FoldersChangedEventArgs(LibraryChangeAction.Add, new LocationData(Owner,folder.FullName, folder)));
                            }
                        }
                    }
                    break;


                case NotifyCollectionChangedAction.Remove:
                    foreach (RepositoryFolder folder in e.OldItems)
                    {
                        lock (_filteredFolders)
                        {
                            // Removal is attempted whether or not the item passed the filter. An
                            // item that was never added returns false, and no event is raised.
                            bool success = _filteredFolders.RemoveItem(folder);
                            if (success)
                            {
                                OnFilterFoldersChanged(new FoldersChangedEventArgs(LibraryChangeAction.Delete, new LocationData(Owner, folder.FullName, folder)));
                            }
                        }
                    }
                    break;
            }
        }


        /// <summary>
        /// Occurs when the _file collection changes
        /// </summary>
        private void SiteData_Files_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // Each new item is checked separately, so a notification carrying several
                    // items can add some of them and skip others.
                    foreach (RepositoryFile file in e.NewItems)
                    {
                        lock (_filteredFiles)
                        {
                            if (IsFilterMatch(file))
                            {
                                _filteredFiles.Add(file);
                                OnFilterFilesChanged(new FilesChangedEventArgs(LibraryChangeAction.Add, file));
                            }
                        }
                    }
                    break;


                case NotifyCollectionChangedAction.Remove:
                    foreach (RepositoryFile file in e.OldItems)
                    {
                        lock (_filteredFiles)
                        {
                            // Only items actually present in the filtered list produce a Delete
                            // event.
                            bool success = _filteredFiles.RemoveItem(file);
                            if (success)
                            {
                                OnFilterFilesChanged(new FilesChangedEventArgs(LibraryChangeAction.Delete, file));
                            }
                        }

                    }
                    break;
            }
        }

        #endregion //Constructors



        #region Properties
        public override ReadOnlyObservableCollection<RepositoryFile> Files
        {
            get
            {
                return _filesReadOnly;
            }
        }

        public override ReadOnlyObservableCollection<RepositoryFolder> Folders
        {
            get
            {
                return _foldersReadOnly;
            }
        }
        #endregion //Properties



        #region Fields

        IRepositoryFilter _filter;

        /// <summary>
        /// Holds the list of files in this intance
        /// </summary>
        protected RepositoryFileCollection _filteredFiles;

        /// <summary>
        /// Holds the list of folders in this instance
        /// </summary>
        protected RepositoryFolderCollection _filteredFolders;

        #endregion //Fields


        #region Events

        /// <summary>
        /// Holds a reference to the event that is raised when the FilteredFiles collection changes
        /// </summary>
        private FilesChangedEventHandler onFilteredFilesChanged;

        /// <summary>
        /// Holds a reference to the event that is raised when the FilteredFolders collection changes
        /// </summary>
        private FoldersChangedEventHandler onFilteredFoldersChanged;



        /// <summary>
        /// Holds a ReadOnlyObservableCollection that wraps the _filteredFiles collection
        /// </summary>
        ReadOnlyObservableCollection<RepositoryFile> _filesReadOnly;

        /// <summary>
        /// Holds a ReadOnlyObservableCollection that wraps the _filteredFolders collection
        /// </summary>
        ReadOnlyObservableCollection<RepositoryFolder> _foldersReadOnly;


        /// <summary>
        /// Raises the OnFilesChanged event
        /// </summary>
        /// <param name="e">The event arguments</param>
        protected override void OnFilesChanged(FilesChangedEventArgs e)
        {
        }


        /// <summary>
        /// Raises the FoldersChanged event
        /// </summary>
        /// <param name="e">The event arguments</param>
        protected override void OnFoldersChanged(FoldersChangedEventArgs e)
        {
        }



        /// <summary>
        /// Occurs when the filtered files collection changes.
        /// </summary>
        public override event FilesChangedEventHandler FilesChanged           
        {
            // Subscribers are kept in a separate delegate, and the base OnFilesChanged is
            // overridden to do nothing. Events from this instance therefore come only from the
            // filtered-list handlers, and a source change that fails the filter raises nothing
            // here.
            add
            {
                onFilteredFilesChanged +=value;
            }

            remove
            {
                onFilteredFilesChanged -= value;
            }
        }


        /// <summary>
        /// Occurs when the filtered folders collection changes.
        /// </summary>
        public override event FoldersChangedEventHandler FoldersChanged
        {
            // Same as FilesChanged: subscribers here are notified only of changes to the filtered
            // folder list.
            add
            {
                onFilteredFoldersChanged += value;
            }

            remove
            {
                onFilteredFoldersChanged -= value;
            }
        }



        /// <summary>
        /// Raises the OnFilteredFilesChanged event
        /// </summary>
        /// <param name="e">The event arguments</param>
        protected virtual void OnFilterFilesChanged(FilesChangedEventArgs e)
        {
            if (onFilteredFilesChanged != null)
            {
                onFilteredFilesChanged(this, e);
            }
        }


        /// <summary>
        /// Raises the OnFilteredFoldersChanged event
        /// </summary>
        /// <param name="e">The event arguments</param>
        protected virtual void OnFilterFoldersChanged(FoldersChangedEventArgs e)
        {
            if (onFilteredFoldersChanged != null)
            {
                onFilteredFoldersChanged(this, e);
            }
        }



        #endregion //Events




        #region Methods

        /// <summary>
        /// Indicates wheter or not the given repository item matches the filter held by this instance
        /// </summary>
        /// <param name="item">The item to check against the filter</param>
        /// <returns>true if the item matches the filter, and false otherwise</returns>
        private bool IsFilterMatch(RepositoryItem item)
        {
            // The default is true, so without a filter the filtered lists mirror the source.
            bool match = true;

            if (_filter != null)
            {
                 match= _filter.IsMatch(item);
            }

            return match;
        }

     
       


        /// <summary>
        /// Filters this site based on the filter
        /// </summary>
        private void FilterSiteData()
        {
            //Lock just to be safe. We already locked the 
            //underlying collection which in this case _filteredFiles
            //adapts. That lock shrinks the scope of lock while this lock 
            //protects the surface even when we are constructing
            lock (_files)
            {
                //Lock just to be safe as upper lock
                lock (_filteredFiles)
                {
                    // The source lock is taken before the filtered lock. Any code that holds both
                    // must take them in this same order to avoid two threads each waiting on the
                    // other.
                    foreach (RepositoryFile file in _files)
                    {
                        if (IsFilterMatch(file))
                        {
                            _filteredFiles.Add(file);
                        }
                    }
                }

            }

            lock (_folders)
            {
                //Lock just to be safe as upper lock
                lock (_filteredFolders)
                {
                    // Folders get the same filter check as files; the Hidden exclusion already
                    // happened when the source loaded its files.
                    foreach (RepositoryFolder folder in _folders)
                    {
                        if (IsFilterMatch(folder))
                        {
                            _filteredFolders.Add(folder);
                        }
                    }
                }
            }

        }


        #endregion //Methods







    }
}
