/*
 * Polls a WebDAV folder, and optionally its subfolders, on a one-shot timer and raises created,
 * deleted, renamed and changed events by comparing each folder's listing with the snapshot from
 * the previous pass. Setting EnableRaisingEvents to true fires the timer at once. Each
 * TimerCallback runs PollingFolderStatus and then reschedules itself so the next pass begins about
 * one polling interval after the last one began. PollFolder lists a folder and diffs it by URL,
 * recursing into subfolders, and pairs removals with additions as renames. Remaining additions are
 * reported as creations, and size or date differences as changes, before the listing is stored.
 * Path must be set before polling starts and is turned into an http or https address; NotifyFilter
 * decides which events are raised.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

using Seagull.Repository.Properties;
using Seagull.Repository.Exceptions;

using Seagull.CloudStorage;


namespace Seagull.Repository.Repositories.WebDav
{
    // Monitor changes in a WebDav Directory.  Checking for Directories
    // and Files.
    internal class WebDav_Watcher : RepositoryWatcher
    {
        #region Fields
        /// <summary>
        /// Guards _watcherRunning and the reschedule; the Path setter, EnableRaisingEvents and the
        /// callback all take it.
        /// </summary>
        private object _watcherLock = new object();

        /// <summary>
        /// Milliseconds between the starts of two polling passes.
        /// </summary>
        const int DefaultPollingInterval = 3000;
        private bool _watcherRunning = false;

        private NotifyFilters _notifyFilter;
        /// <summary>
        /// Only these four filters can be detected by comparing listings; NotifyFilter masks out
        /// everything else.
        /// </summary>
        private NotifyFilters _validNotifyFilters = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.Size | NotifyFilters.LastWrite;

        private WebDavClient _client;

        /// <summary>
        /// Last listing seen for each polled folder, keyed by the URL passed to PollFolder. A
        /// folder's first pass only records its listing, so events for it start on its second pass.
        /// </summary>
        private Dictionary<string, List<WebDavObject>> folderObjects = new Dictionary<string, List<WebDavObject>>();

        private System.Threading.Timer _timer;
        private bool _isDisposed = false;
        private int _pollingInterval = DefaultPollingInterval;
        #endregion

        #region Properties

        // The address of the directory to monitor.
        public override string Path
        {
            get
            {
                return _path;
            }
            set
            {
                // An empty path is rejected, and the path cannot change while polling runs, so a
                // pass never sees _path change under it.
                if (string.IsNullOrEmpty(value))
                {
                    throw new RepositoryException(Resources.Msg_Repository_Watcher_PathNullOrEmpty);
                }

                lock (_watcherLock)
                {
                    if (_watcherRunning)
                    {
                        throw new RepositoryException(Resources.MSG_Repository_Watcher_CannotChangePath);
                    }
                }

                // Make sure the path ends in a /
                UpdateName(value);
            }
        }
        private string _path = string.Empty;

        // Should the component raise events?  This property is based on a private flag
        // that tells whether the polling is running.
        override public bool EnableRaisingEvents
        {
            get
            {
                bool runningValue;
                lock (_watcherLock)
                {
                    runningValue = _watcherRunning;
                }

                return runningValue;

            }
            set
            {
                lock (_watcherLock)
                {
                    // Assigning the current value again does nothing, so a running timer is not
                    // restarted.
                    if (_watcherRunning == value)
                        return;

                    // StopPolling takes _watcherLock again; Monitor locks are reentrant on the
                    // same thread, so this does not block.
                    if (value) 
                        StartPolling();
                    else 
                        StopPolling();

                    // The lock is still held here, so a first callback that fires immediately
                    // waits at its own lock inside the loop until this flag is true.
                    _watcherRunning = value;
                }
            }
        }

        // The NotifyFilters to watch for.  
        public override NotifyFilters NotifyFilter
        {
            get
            {
                return _notifyFilter;
            }

            set
            {
                // Example: FileName | Attributes is stored as FileName alone.
                _notifyFilter = value & _validNotifyFilters;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// The period of -1 makes the timer fire once after dueTime. TimerCallback re-arms it after
        /// each pass, so passes from one timer do not overlap. The interval argument only sets
        /// _pollingInterval.
        /// </summary>
        private void StartPolling(int dueTime = 0, int interval = DefaultPollingInterval)
        {
            if (_timer != null)
                _timer.Dispose();

            _pollingInterval = interval;
            _timer = new Timer(TimerCallback);
            _timer.Change(dueTime, -1);
        }

        private void TimerCallback(object state)
        {
            Stopwatch timer = new Stopwatch();
            int pollingInterval = 0;
            bool watcherRunning;

            // A cancelled token switches the watcher off through EnableRaisingEvents, which stops
            // and disposes the timer, and no pass runs.
            if (CancelToken.IsCancellationRequested)
            {
                EnableRaisingEvents = false;
                return;
            }

            try
            {
                // Prime the do parameters for the while loop
                pollingInterval = -1;
                // Starting pollingInterval at -1 forces at least one pass.
                watcherRunning = true;

                // With the 3000 ms default, a 1200 ms pass leaves 1800, so the loop ends and the
                // timer fires 1800 ms later. A 3500 ms pass gives -500, and the next pass starts
                // at once without waiting.
                while (pollingInterval <= 0 && watcherRunning == true)
                {
                    // Get the status of watcher
                    lock (_watcherLock)
                    {
                        // Read at the top of each pass; a stop that arrives during the pass is
                        // caught by the check before rescheduling.
                        watcherRunning = _watcherRunning;
                    }

                    // Start the timer
                    timer.Restart();

                    // Get status info for monitored folders
                    PollingFolderStatus();

                    // Stop the timer so we can calculate the 
                    // folder polling interval (pollingInterval) 
                    timer.Stop();

                    // Determine the updated time remaining for the next
                    // (pollingInterval) check of the folder content.
                    pollingInterval = Math.Min(_pollingInterval - (int)timer.Elapsed.TotalMilliseconds, _pollingInterval);

                    // Cancellation during a pass clears _watcherRunning through
                    // EnableRaisingEvents, so the reschedule below is skipped.
                    if (CancelToken.IsCancellationRequested)
                    {
                        EnableRaisingEvents = false;
                    }
                }

                // Only change the timer's due time if the watcher is still running
                lock (_watcherLock)
                {
                    // Both the flag seen by the last pass and the current flag must be true, and
                    // the timer must still exist, because StopPolling may have disposed and nulled
                    // it in the meantime.
                    if (watcherRunning && _watcherRunning && _timer != null)
                    {
                        _timer.Change(pollingInterval, -1);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while listing or raising events switches the watcher off, so no
                // further pass is scheduled, and the exception goes to the error handlers.
                EnableRaisingEvents = false;
                OnError(new RepositoryWatcherErrorEventArgs(ex));
            }
        }
        /// <summary>
        /// Clears the flag first so a callback in progress will not reschedule, then disposes the
        /// timer.
        /// </summary>
        private void StopPolling()
        {
            lock (_watcherLock)
            {
                _watcherRunning = false;
            }

            if (_timer != null)
            {
                _timer.Dispose();
                _timer = null;
            }
        }

        // Clean up resources
        protected override void Dispose(bool disposing)
        {
            // Repeated calls do nothing; the timer is disposed only when disposing is true.
            if(!_isDisposed)
            {
                if (disposing && _timer != null)
                {
                    _timer.Dispose();
                }

                _isDisposed = true;
            }
        }

        private void PollingFolderStatus()
        {
            // With no filters set, no folder is listed at all, so the snapshots are not refreshed
            // either.
            if (_notifyFilter == (NotifyFilters)0)
            {
                return;
            }

            PollFolder(_path);
        }

        private void PollFolder(string uriPath)
        {
            // Get Folder Objects
            List<WebDavObject> newFolderObjects = GetDirectoryObjects(uriPath);
            List<WebDavObject> prevFolderObjects = null;

            // On a folder's first pass the new listing is stored and prevFolderObjects stays null,
            // so both differences below come out empty and no events are raised.
            if (!folderObjects.Keys.Contains(uriPath))
            {
                folderObjects.Add(uriPath, newFolderObjects);
            }
            else
            {
                prevFolderObjects = folderObjects[uriPath];
            }

            // Deleted means in the old snapshot but not the new one, and added the reverse, with
            // entries matched by URL ignoring case.
            List<WebDavObject> deletedItems = SetDifference<WebDavObject>(prevFolderObjects, newFolderObjects, IsNameEqual);
            List<WebDavObject> addedItems = SetDifference<WebDavObject>(newFolderObjects, prevFolderObjects, IsNameEqual);

            // Subfolders are polled before this folder's own events are raised, so their snapshots
            // are refreshed first; a subfolder seen for the first time only records its listing.
            if (IncludeSubdirectories)
            {
                foreach (WebDavObject item in newFolderObjects)
                {
                    if (item.IsFolder)
                    {
                        PollFolder(item.FullUrl);
                    }
                }
            }

            // Detect Folder and File Deletes and Renames
            DetectDeletedOrRenamedItems(deletedItems, addedItems, uriPath);

            // Detect Folder and File Creates
            RepositoryItem ri;
            // Runs after rename detection, which removes paired entries from addedItems, so a
            // renamed item is not also reported as created.
            foreach (WebDavObject item2 in addedItems)
            {
                ri = null;
                // New folders are reported regardless of NotifyFilter; new files only when
                // FileName is watched.
                if (item2.IsFolder)
                {
                    ri = new WebDav_Folder(item2.FullUrl, this.RepositorySettings);
                }
                else if (NotifingFor(NotifyFilters.FileName))
                {
                    ri = new WebDav_File(item2.FullUrl, this.RepositorySettings);
                }

                if (ri != null)
                {
                    OnCreated(new RepositoryWatcherEventArgs(WatcherChangeTypes.Created, ri.FullName, ri.Name, ri));
                }
            }

            // Detect File and Folder Changes
            if (NotifingFor(NotifyFilters.Size) || NotifingFor(NotifyFilters.LastWrite))
            {
                // Only entries present in both listings are compared; the snapshot below is
                // replaced even when no change events are wanted.
                DetectFileChanges(prevFolderObjects, newFolderObjects, uriPath);
            }

            // Overwrites the snapshot, including one just added on a first pass, so the next pass
            // compares against this listing.
            folderObjects[uriPath] = newFolderObjects;
        }

        /// <summary>
        /// Returns the items of x that have no IsEqual match in y, keeping x's order and
        /// duplicates, at a cost of len(x)·len(y) comparisons. Example: x = [a, b, c] and y = [b]
        /// give [a, c]. A null list on either side gives an empty result, not all of x.
        /// </summary>
        private static List<T> SetDifference<T>(List<T> x, List<T> y, Func<T,T,bool> IsEqual)
        {
            List<T> difference = new List<T>();

            // If x or y are not initialized, return
            // the empty list.
            if (object.ReferenceEquals(x, null) || object.ReferenceEquals(y, null))
            {
                return difference;
            }

            // For each item in x, see if it is in y.
            // If it IS NOT found in the collection (y), add it to the difference
            // set.
            bool itemFound;
            foreach (T itemA in x)
            {
                // Check to see if the item is found.
                itemFound = false;
                foreach (T itemB in y)
                {
                    if (IsEqual(itemA, itemB))
                    {
                        itemFound = true;
                        break;
                    }
                }

                // If item is not found, add it to the difference set.
                if (!itemFound)
                {
                    difference.Add(itemA);
                }
            }

            return difference;
        }

        /// <summary>
        /// Both null counts as equal; exactly one null does not. Otherwise the FullUrl values are
        /// compared ignoring case under the current culture.
        /// </summary>
        private static bool IsNameEqual(WebDavObject x, WebDavObject y)
        {
            if (object.ReferenceEquals(x,y))
            {
                return true;
            }

            if (object.ReferenceEquals(x,null) || object.ReferenceEquals(y,null))
            {
                return false;
            }

            if(!x.FullUrl.Equals(y.FullUrl,StringComparison.CurrentCultureIgnoreCase))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The WebDavClient is created on first use and reused for every later folder and pass.
        /// </summary>
        private List<WebDavObject> GetDirectoryObjects(string uriPath)
        {
            if (object.ReferenceEquals(_client, null))
            {
                _client = new WebDavClient();
            }

            // Adding the slash makes the URL match the listing's own entry for the folder, so that
            // entry can be filtered out below; a path ending in docs becomes docs/.
            if (!uriPath.EndsWith("/"))
            {
                uriPath = uriPath + "/";
            }

            // Get our current directory files and subdirectories
            // Remove the folderUrl itself from the results.

            List<WebDavObject> webdavResults = _client.ListFolder(uriPath);
            List<WebDavObject> items = new List<WebDavObject>(webdavResults.Count);

            foreach (WebDavObject item in webdavResults)
            {
                // This comparison is case-sensitive, so the folder's own entry is dropped only
                // when its URL is spelled exactly as requested.
                if (!item.FullUrl.Equals(uriPath, StringComparison.CurrentCulture))
                {
                    items.Add(item);
                }
            }

            return items;
        }

        /// <summary>
        /// Pairs each removed entry with the added entries that have identical Length and
        /// LastModified. Exactly one match is treated as a rename; zero or several are treated as a
        /// delete. Example: if a.txt is removed and b.txt added with the same size and date, one
        /// Renamed event is raised. If c.txt matched too, a.txt is reported deleted and b.txt and
        /// c.txt are later reported as created.
        /// </summary>
        private void DetectDeletedOrRenamedItems(List<WebDavObject> deletedItems, List<WebDavObject> addedItems, string uriPath)
        {
            // Detect Folder and File Deletes and Renames
            List<WebDavObject> matchedItems;
            WebDavObject addedItem;
            string oldFolderName;
            List<WebDavObject> objs;
            RepositoryFolder rf;
            string oldFileName;
            RepositoryFile rf2;
            foreach (WebDavObject item in deletedItems)
            {
                // True only when both Length and LastModified are equal.
                matchedItems = addedItems.FindAll(i => { bool result1 = true; if (i.Length == item.Length) { result1 = true; } else { result1 = false; }  bool result2 = true; if (i.LastModified == item.LastModified) { result2 = true; } else { result2 = false; } if (result1) return result2; return false; });
                if (matchedItems.Count == 1)
                {
                    addedItem = matchedItems[0];
                    // Taking the pair out of addedItems is what keeps the caller's create loop
                    // from reporting it.
                    addedItems.Remove(addedItem);

                    if (addedItem.IsFolder && NotifingFor(NotifyFilters.DirectoryName))
                    {
                        // Pull out Folder and add to folderObjects bin
                        oldFolderName = item.FullUrl;
                        // The old snapshot is moved only if it exists, and a snapshot already
                        // taken under the new URL in this pass is kept.
                        if (folderObjects.TryGetValue(oldFolderName, out objs))
                        {
                            folderObjects.Remove(oldFolderName);
                            if (!folderObjects.ContainsKey(addedItem.FullUrl))
                            {
                                folderObjects.Add(addedItem.FullUrl, objs);
                            }
                        }

                        rf = new WebDav_Folder(addedItem.FullUrl, this.RepositorySettings);
                        // For folders, the old-name argument is taken from the removed URL with
                        // GetDirectoryName; for files, it is the removed entry's DisplayName.
                        OnRenamed(new RepositoryRenameEventArgs(WatcherChangeTypes.Renamed, rf.FullName, rf.Name, oldFolderName, Seagull.Repository.Path.GetDirectoryName(item.FullUrl), rf));
                    }
                    else if (NotifingFor(NotifyFilters.FileName))
                    {
                        oldFileName = item.FullUrl;
                        rf2 = new WebDav_File(addedItem.FullUrl, this.RepositorySettings);
                        OnRenamed(new RepositoryRenameEventArgs(WatcherChangeTypes.Renamed, rf2.FullName, rf2.Name, oldFileName, item.DisplayName, rf2));
                    }
                }
                else
                {
                    // Delete
                    RepositoryItem ri = null;
                    // A deleted folder's cached subtree is reported and discarded before the
                    // folder's own Deleted event.
                    if (item.IsFolder && NotifingFor(NotifyFilters.DirectoryName))
                    {
                        RemoveDirectory(item.FullUrl);
                        ri = new WebDav_Folder(item.FullUrl, this.RepositorySettings);
                    }
                    else if (NotifingFor(NotifyFilters.FileName))
                    {
                        ri = new WebDav_File(item.FullUrl, this.RepositorySettings);
                    }

                    if (ri != null)
                    {
                        OnDeleted(new RepositoryWatcherEventArgs(WatcherChangeTypes.Deleted, ri.FullName, ri.Name, ri));
                    }
                }
            }
        }

        /// <summary>
        /// Walks the cached snapshots below a folder depth-first and raises Deleted for each nested
        /// file and folder known from earlier passes, contents before their folder. It removes each
        /// snapshot so an old listing is not reused. A folder with no snapshot raises no nested
        /// events, and these events carry no repository item.
        /// </summary>
        private void RemoveDirectory(string directoryUriPath)
        {
            if (folderObjects.Keys.Contains(directoryUriPath))
            {
                List<WebDavObject> objs = folderObjects[directoryUriPath];

                foreach (WebDavObject oldItem in objs)
                {
                    if (oldItem.IsFolder)
                    {
                        RemoveDirectory(oldItem.FullUrl);

                        if (NotifingFor(NotifyFilters.DirectoryName))
                        {
                            OnDeleted(new RepositoryWatcherEventArgs(WatcherChangeTypes.Deleted, oldItem.FullUrl, Seagull.Repository.Path.GetDirectoryName(oldItem.FullUrl), null));
                        }
                    }
                    else if (NotifingFor(NotifyFilters.FileName))
                    {
                        OnDeleted(new RepositoryWatcherEventArgs(WatcherChangeTypes.Deleted, oldItem.FullUrl, oldItem.DisplayName, null));
                    }
                }

                folderObjects.Remove(directoryUriPath);
            }
        }
        /// <summary>
        /// Compares every old entry with every new entry whose URL matches ignoring case, and
        /// raises Changed when Length or LastModified differs. A null list, as on a folder's first
        /// pass, means nothing is compared.
        /// </summary>
        private void DetectFileChanges(List<WebDavObject> oldList, List<WebDavObject> newList, string uriPath)
        {
            if (object.ReferenceEquals(oldList, null) || object.ReferenceEquals(newList, null))
            {
                return;
            }

            // Check for Size or LastWrite changes
            bool sizeHasChanged;
            bool lastModifiedHasChanged;
            RepositoryItem ri;

            foreach (WebDavObject oldItem in oldList)
            {
                foreach (WebDavObject newItem in newList)
                {
                    if (oldItem.FullUrl.Equals(newItem.FullUrl,StringComparison.CurrentCultureIgnoreCase))
                    {
                        sizeHasChanged = false;
                        lastModifiedHasChanged = false;

                        sizeHasChanged = oldItem.Length != newItem.Length ? true : false;
                        lastModifiedHasChanged = oldItem.LastModified != newItem.LastModified ? true : false;

                        if (sizeHasChanged || lastModifiedHasChanged)
                        {
                            ri = null;
                            // A folder entry becomes a folder item only when DirectoryName is
                            // watched; otherwise the FileName check decides.
                            if (newItem.IsFolder && NotifingFor(NotifyFilters.DirectoryName))
                            {
                                ri = new WebDav_Folder(newItem.FullUrl, this.RepositorySettings);
                            }
                            else if (NotifingFor(NotifyFilters.FileName))
                            {
                                ri = new WebDav_File(newItem.FullUrl, this.RepositorySettings);
                            }

                            if (ri != null)
                            {
                                OnChanged(new RepositoryWatcherEventArgs(WatcherChangeTypes.Changed, ri.FullName, ri.Name, ri));
                            }
                        }
                    }
                }
            }
        }

        private bool NotifingFor(NotifyFilters filter)
        {
            // True only when every bit of filter is set. With FileName | Size set,
            // NotifingFor(Size) is true and NotifingFor(Size | LastWrite) is false.
            return (_notifyFilter & filter) == filter;
        }

        /// <summary>
        /// A webdav-prefixed address is rewritten by GetHttpAddressFromWebDavUri, and one starting
        /// with "http" is kept as is. Anything else leaves path empty, so _path becomes "/".
        /// </summary>
        private void UpdateName(string uri)
        {
            string path = string.Empty;

            if (Seagull.Repository.Path.HasWebDavPrefix(uri))
            {
                path = GetHttpAddressFromWebDavUri(uri);
            }
            else if (uri.StartsWith("http"))
            {
                path = uri;
            }

            // Make sure it ends in a "/"
            if (!path.EndsWith("/"))
            {
                path = path + "/";
            }

            _path = path;
        }

        /// <summary>
        /// Resolves relativeUrl against originalUrl with System.Uri: "b/" under a base ending in
        /// "a/" gives a URL ending in "a/b/", and an absolute relativeUrl replaces the base.
        /// </summary>
        private string GetFullUrlFromRelativeUrl(string originalUrl, string relativeUrl)
        {
            Uri prefixCheck = new Uri(originalUrl);
            return new Uri(prefixCheck, relativeUrl).ToString();
        }

        // Convert from webdav: to http: addressing scheme
        private string GetHttpAddressFromWebDavUri(string webdavUri)
        {
            // The scheme follows the connection settings, so RepositorySettings should be set
            // before Path; without them, webdav: maps to http:.
            if (this.RepositorySettings != null
                && this.RepositorySettings.Connection != null
                && this.RepositorySettings.Connection.UseSecureConnectionIfPossible)
            {
                return(webdavUri.Replace("webdav:", "https:"));
            }
            else
            {
                return (webdavUri.Replace("webdav:", "http:"));
            }
        }
        /// <summary>
        /// Reverse mapping: an https: address becomes webdav:, and otherwise http: is replaced, so
        /// the result no longer shows whether the connection was secure.
        /// </summary>
        internal static string GetWebDavUriFromHttpAddress(string httpAddress)
        {
            if (httpAddress.StartsWith("https:"))
            {
                return (httpAddress.Replace("https:", "webdav:"));
            }
            else
            {
                return (httpAddress.Replace("http:", "webdav:"));
            }
        }


        #endregion
    }
}
