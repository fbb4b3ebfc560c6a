/*
 * Watches a Dropbox folder by polling. A one-shot timer lists the folder every few seconds and
 * compares each listing with the one kept from the previous poll. From that comparison it raises
 * created, deleted, renamed and changed events, limited by NotifyFilter and Filter. Path must be
 * set before EnableRaisingEvents starts the timer; the first poll runs at once and only records
 * the listing, so existing items raise no events. Snapshots are kept per folder URI in
 * folderObjects, subfolders are walked recursively when IncludeSubdirectories is set, and a
 * failing poll stops the watcher and is reported through OnError.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SBDropboxDataStorage;
using System.Text.RegularExpressions;
using System.Threading;
using System.Diagnostics;
using SBDataStorage;
using Seagull.Repository.Exceptions;
using Seagull.Repository.Properties;

namespace Seagull.Repository.Repositories.Dropbox
{
    internal class Dropbox_Watcher : RepositoryWatcher
    {
        private object _watcherLock = new object(); // lock for synchronizing access to all of our internal data structures
        /// <summary>
        /// True between a start and the next stop; read and written only under _watcherLock, and
        /// the timer callback checks it before each poll.
        /// </summary>
        private bool _watcherRunning;

        // the following structures are being used to identify the structure
        // of the repository ( what has been there and what has been added
        // since the last iteration
        private NotifyFilters _validNotifyFilters = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.Size | NotifyFilters.LastWrite;
        /// <summary>
        /// Holds only flags allowed by _validNotifyFilters; while it is zero no listing is taken.
        /// </summary>
        private NotifyFilters _notifyFilter;
        /// <summary>
        /// Last listing per folder URI; a folder with no entry treats its next poll as the first,
        /// which raises no events for its contents.
        /// </summary>
        private Dictionary<string, List<TElDropboxDataStorageObject>> folderObjects = new Dictionary<string, List<TElDropboxDataStorageObject>>();

        /// <summary>
        /// Milliseconds between the starts of two polls, set by StartPolling.
        /// </summary>
        private int _pollingInterval = DefaultPollingInterval;
        /// <summary>
        /// Created on the first listing with the account from the watched URI, and dropped by the
        /// Path setter when the account changes; GetFullUriPath reads its AccountName.
        /// </summary>
        private Seagull.CloudStorage.SeagullDropboxClient _client;
        private string _path = String.Empty;

        /// <summary>
        /// Target segment or uri to watch 
        /// [WindowsFileSystem] Format:  file://C:\SomeDirectory
        /// [Dropbox] Format: dropbox://[accountName]/[path]
        /// </summary>
        public override string Path
        {
            get { return _path; }
            set
            {
                // Checks run in order: empty value, scheme, then the account must already be known
                // to the Dropbox client; each failure throws RepositoryException before anything
                // changes.
                if (string.IsNullOrEmpty(value))
                {
                    throw new RepositoryException(Resources.Msg_Repository_Watcher_PathNullOrEmpty);
                }
                if (!Seagull.Repository.Path.HasDropboxPrefix(value))
                {
                    throw new RepositoryException(string.Format(Resources.Msg_FilePath_Invalid, value));
                }
                var accountName = Seagull.CloudStorage.SeagullDropboxClient.GetAccountNameFromUriString(value);

                if (!Seagull.CloudStorage.SeagullDropboxClient.AccountExists(accountName))
                {
                    throw new RepositoryException(string.Format(Resources.Msg_DropboxAccount_NotFound, accountName));
                }

                // We don't want to change the path while we're running
                lock (_watcherLock)
                {
                    // A running watcher keeps its path; it has to be stopped with
                    // EnableRaisingEvents = false first.
                    if (_watcherRunning == true)
                    {
                        // Throw exception
                        throw new RepositoryException(Resources.MSG_Repository_Watcher_CannotChangePath);
                    }
                }
                // Switching to another account discards the client and every snapshot, so the next
                // poll starts silently; a path on the same account keeps both.
                if (this._client != null && !string.Equals(this._client.AccountName, accountName))
                {
                    this._client = null;
                    this.folderObjects.Clear();
                }
                _path = value;
            }
        }

        /// <summary>
        /// Start/Stop listening for events
        /// </summary>
        public override bool EnableRaisingEvents
        {
            get { lock (_watcherLock) { return _watcherRunning; } }
            set
            {
                lock (_watcherLock)
                {
                    if (_watcherRunning == value) return; // we're already enabled or disabled
                    else
                    {
                        // Start/Stop the timers
                        if (value == true)
                        {
                            // StartPolling runs inside the lock, so even with a due time of zero
                            // the callback blocks on _watcherLock until the flag below is set, and
                            // then sees the watcher as running.
                            StartPolling();
                        }
                        else
                        {
                            StopPolling();
                        }
                        // Update flag
                        _watcherRunning = value;
                    }
                }
            }
        }

        public override NotifyFilters NotifyFilter
        {
            get { return _notifyFilter; }
            // Flags outside FileName, DirectoryName, Size and LastWrite are dropped, e.g. Size |
            // Attributes is stored as Size.
            set { _notifyFilter = value & _validNotifyFilters; }
        }


        public override string Filter
        {
            get { return base.Filter; }
            set
            {
                // Null or empty clears the pattern, so every name passes.
                if (!String.IsNullOrEmpty(value))
                {
                    // The wildcard is turned into an anchored, case-insensitive regex, so
                    // "*.txt" does not match "a.txt.bak". The pattern is applied to names in every
                    // folder, subfolders included.
                    var regexPattern = "^" + Regex.Escape(value).Replace(@"\*", ".*").Replace(@"\?", ".") + "$";
                    this.regexSearchPattern = new Regex(regexPattern, RegexOptions.IgnoreCase);
                }
                else
                {
                    this.regexSearchPattern = null;
                }
                base.Filter = value;
            }
        }

        #region Constructors and such

        public Dropbox_Watcher()
        {
        }
        #endregion

        #region Polling 

        private const int DefaultPollingInterval = 3000; // default to 3 seconds
        /// <summary>
        /// Built by the Filter setter; null means no name filtering.
        /// </summary>
        private Regex regexSearchPattern;

        /// <summary>
        /// One-shot timer: its period is Timeout.Infinite and TimerCallback rearms it, so the next
        /// poll is only scheduled after the current one finishes.
        /// </summary>
        Timer _timer;

        private void StartPolling(int dueTime = 0, int interval = DefaultPollingInterval)
        {
            // An earlier timer is disposed before a new one replaces it.
            if (_timer != null)
            {
                _timer.Dispose();
            }
            _pollingInterval = interval;
            _timer = new Timer(TimerCallback);
            // The first poll comes after dueTime, which defaults to zero; every later delay is set
            // by TimerCallback.
            _timer.Change(dueTime, Timeout.Infinite);
        }

        private void TimerCallback(object state)
        {
            var sw = new Stopwatch();
            // work out how long we need to wait until the next poll
            // e.g. if our polling interval is 5 seconds, and it only takes us 2
            // seconds to complete a poll, we have 3 seconds to wait until the 
            // timer needs to raise its event again.

            int nextDueTime = 0;

            // if cancellation was requested, we stop 
            if (CancelToken.IsCancellationRequested)
            {
                // Setting EnableRaisingEvents to false stops and disposes the timer, so
                // cancellation ends polling for good rather than skipping one round.
                EnableRaisingEvents = false;
                return;
            }
            try
            {
                bool watcherRunning = false;
                do
                {
                    lock (_watcherLock)
                    {
                        watcherRunning = this._watcherRunning;
                    }
                    if (!watcherRunning)
                    {
                        break;
                    }
                    // restart the stopwatch
                    sw.Restart();
                    PollingFolderStatus();
                    sw.Stop();

                    // we have to wait at least 1 millisecond each poll
                    nextDueTime = Math.Min(_pollingInterval - (int)sw.Elapsed.TotalMilliseconds, _pollingInterval);

                    if (CancelToken.IsCancellationRequested)
                    {
                        EnableRaisingEvents = false;
                        return;
                    }
                }
                while (nextDueTime <= 0);
                lock (_watcherLock)
                {
                    watcherRunning = this._watcherRunning;
                }
                // The flag is read again so that a watcher stopped during the poll is not rearmed.
                if (watcherRunning)
                {
                    _timer.Change(nextDueTime, Timeout.Infinite);
                }
            }
            catch (Exception exc)
            {
                // Any exception from a poll stops the watcher before it is reported, so no further
                // polls run until events are enabled again.
                EnableRaisingEvents = false;
                OnError(new RepositoryWatcherErrorEventArgs(exc));
            }
        }

        /// <summary>
        /// Stops polling the file system.
        /// </summary>
        private void StopPolling()
        {
            lock (_watcherLock)
            {
                // by stopping these two variables, the polling threads will
                // stop examining anything, and exit
                _watcherRunning = false;
            }
            // Disposing the timer prevents future callbacks; a callback already running sees the
            // cleared flag and does not loop again.
            if (_timer != null)
            {
                _timer.Dispose();
                _timer = null;
            }
        }

        private bool _isDisposed;
        protected override void Dispose(bool disposing)
        {
            // Runs only once; when disposing is false the timer is left alone.
            if (!_isDisposed)
            {
                if (disposing)
                {
                    StopPolling();
                }
                _isDisposed = true;
            }
        }

        // We only have to poll what we're told to by the NotifyFilter
        // By default this should be LastWrite; FileName; and DirectoryName
        private void PollingFolderStatus()
        {
            // With no flags set nothing is listed and the snapshots stay as they are.
            if (this._notifyFilter == (NotifyFilters)0)
            {
                return;
            }
            PollFolder(this._path);
        }

        private void PollFolder(string uriPath)
        {
            List<TElDropboxDataStorageObject> newList = GetDirectoryObjects(uriPath);
            List<TElDropboxDataStorageObject> oldList = null;
            // A folder seen for the first time stores its listing and leaves oldList null;
            // SetDifference and DetectFileChanges then return nothing, so that poll raises no
            // events.
            if (folderObjects.Keys.Contains(uriPath))
            {
                oldList = folderObjects[uriPath];
            }
            else
            {
                // If we don't have a saved folder state
                // we add a it to our collection, so we don't 
                // create changed events for the first poll.
                folderObjects.Add(uriPath, newList);
            }

            // Items are matched by name only, ignoring case: old minus new are deletions and new
            // minus old are additions, e.g. old [a.txt, b.txt] and new [B.TXT, c.txt] give deleted
            // [a.txt] and added [c.txt].
            var deleted = SetDifference(oldList, newList, IsNameEqual);
            var added = SetDifference(newList, oldList, IsNameEqual);
            if (this.IncludeSubdirectories)
            {
                // Subfolders are polled before this folder raises its own events, so their events
                // come first; a subfolder that is itself new gets its first snapshot here, and its
                // contents raise no created events.
                foreach (var currentObj in newList)
                {
                    if (currentObj.Directory)
                    {
                        PollFolder(GetFullUriPath(currentObj));
                    }
                }
            }
            // Must run before the created loop: it removes from added each item it reports as
            // renamed, so a rename raises no created event as well.
            DetectDeletedOrRenamedItems(deleted, added, uriPath);


            foreach (var cur in added)
            {
                RepositoryItem item = null;
                if (cur.Directory && NotifingFor(NotifyFilters.DirectoryName))
                {
                    item = new Dropbox_Folder(GetFullUriPath(cur), RepositorySettings, this._client);
                }
                else if (NotifingFor(NotifyFilters.FileName))
                {
                    item = new Dropbox_File(GetFullUriPath(cur), RepositorySettings, this._client);
                }
                if (item != null)
                {
                    OnCreated(new RepositoryWatcherEventArgs(WatcherChangeTypes.Created, item.FullName, item.Name, item));
                }
            }
            // Either Size or LastWrite alone is enough to look for changes.
            if (NotifingFor(NotifyFilters.Size) || NotifingFor(NotifyFilters.LastWrite))
            {
                DetectFileChanges(oldList, newList, uriPath);
            }
            // Saved as the baseline for this folder's next poll.
            folderObjects[uriPath] = newList;
        }

        /// <summary>
        /// Returns x-y
        /// </summary>
        private static List<T> SetDifference<T>(List<T> x, List<T> y, Func<T, T, bool> IsEqual)
        {
            List<T> difference = new List<T>();
            // If either list is null the result is empty, which is how a first poll yields no
            // deletions or additions; each item of x is checked against all of y.
            if (object.ReferenceEquals(x, null) || object.ReferenceEquals(y, null))
            {
                return difference;
            }
            bool present;
            foreach (var i in x)
            {
                present = false;
                foreach (var j in y)
                {
                    if (IsEqual(i, j))
                    {
                        present = true;
                        break;
                    }
                }
                if (!present)
                {
                    difference.Add(i);
                }
            }
            return difference;
        }

        private static bool IsNameEqual(TElDropboxDataStorageObject x, TElDropboxDataStorageObject y)
        {
            if (ReferenceEquals(x, y)) return true;
            if (ReferenceEquals(x, null) || ReferenceEquals(y, null)) return false;
            // Ignore casing
            if (!x.Name.Equals(y.Name, StringComparison.CurrentCultureIgnoreCase))
            {
                return false;
            }
            return true;
        }

        // Returns a list of all objects in a given directory
        // that match the filter
        private List<TElDropboxDataStorageObject> GetDirectoryObjects(string uriPath)
        {
            // The client is created on first use, with the account taken from the watched URI.
            if (this._client == null)
            {
                this._client = new Seagull.CloudStorage.SeagullDropboxClient();
                this._client.AccountName = Seagull.CloudStorage.SeagullDropboxClient.GetAccountNameFromUriString(uriPath);
            }
            var folder = new Uri(uriPath);
            var objectList = new TElDataStorageObjectList();
            _client.List(folder.LocalPath, objectList);
            var items = new List<TElDropboxDataStorageObject>();
            for (int i = 0; i < objectList.Count; i++)
            {
                var item = objectList.get_Objects(i) as TElDropboxDataStorageObject;
                // Entries that are not Dropbox objects, or are flagged as deleted, are skipped.
                if (!object.ReferenceEquals(item, null) && !item.IsDeleted)
                {
                    // With subdirectories included, folders are kept whatever the filter, so they
                    // are still polled.
                    if ((item.Directory && IncludeSubdirectories) || object.ReferenceEquals(regexSearchPattern, null) || regexSearchPattern.IsMatch(item.Name))
                    {
                        // Without IncludeSubdirectories a folder is kept only when its name
                        // matches the filter, like any file.
                        items.Add(item);
                    }
                }
            }
            return items;
        }

        private void DetectDeletedOrRenamedItems(List<TElDropboxDataStorageObject> deletedItems, List<TElDropboxDataStorageObject> addedItems, string uriPath)
        {
            foreach (TElDropboxDataStorageObject item in deletedItems)
            {
                // A deleted item pairs with an added one only when the sizes are equal and both
                // have a known, equal Modified time; an unknown time (DateTime.MinValue) rules the
                // pair out.
                var candidates = addedItems.FindAll(i => i.Size == item.Size && ((item.Modified != DateTime.MinValue && i.Modified != DateTime.MinValue) ? item.Modified == i.Modified : false));
                // Exactly one candidate makes a rename, e.g. a deleted a.txt and an added b.txt,
                // both 10 bytes with the same time; zero or several leave it a deletion, and the
                // added items stay creations.
                if (candidates.Count == 1)
                {
                    var match = candidates[0];

                    // both a CreatedEvent and a DeletedEvent would have been fired up to this point
                    // however were going to technically treat this as a Rename event, and should
                    // therefore remove these two potential issues
                    addedItems.Remove(match);

                    if (match.Directory && NotifingFor(NotifyFilters.DirectoryName))
                    {
                        // delete the old structure
                        string fullUri = this.GetFullUriPath(item);
                        // The old folder has saved state only if it was polled before, which
                        // needs IncludeSubdirectories.
                        List<TElDropboxDataStorageObject> oldStructure;
                        if (this.folderObjects.TryGetValue(fullUri, out oldStructure))
                        {
                            this.folderObjects.Remove(fullUri);

                            // create a new folder
                            if (!this.folderObjects.ContainsKey(this.GetFullUriPath(match)))
                            {
                                this.folderObjects.Add(this.GetFullUriPath(match), oldStructure);
                            }
                        }
                        var folder = new Dropbox_Folder(GetFullUriPath(match), this.RepositorySettings);

                        // The old full name is the previous URI and the old name is the previous
                        // item name; the new item is built from the matched object.
                        OnRenamed(new RepositoryRenameEventArgs(WatcherChangeTypes.Renamed,
                            folder.FullName, folder.Name, fullUri, item.Name, folder));
                    }
                    else if (NotifingFor(NotifyFilters.FileName))
                    {
                        var oldUri = this.GetFullUriPath(item);
                        var file = new Dropbox_File(GetFullUriPath(match), this.RepositorySettings);

                        OnRenamed(new RepositoryRenameEventArgs(WatcherChangeTypes.Renamed,
                            file.FullName, file.Name, oldUri, item.Name, file));
                    }
                }
                else
                {
                    RepositoryItem repoItem = null;
                    if (item.Directory && NotifingFor(NotifyFilters.DirectoryName))
                    {
                        // The folder's stored contents raise their deletions first, deepest first,
                        // and the folder itself follows below.
                        RemoveDirectory(GetFullUriPath(item));
                        repoItem = new Dropbox_Folder(GetFullUriPath(item), this.RepositorySettings);
                    }
                    else if (NotifingFor(NotifyFilters.FileName))
                    {
                        repoItem = new Dropbox_File(GetFullUriPath(item), this.RepositorySettings);
                    }
                    if (repoItem != null)
                    {
                        OnDeleted(new RepositoryWatcherEventArgs(WatcherChangeTypes.Deleted, repoItem.FullName, repoItem.Name, repoItem));
                    }
                }
            }
        }

        private void RemoveDirectory(string directoryUriPath)
        {
            if (folderObjects.Keys.Contains(directoryUriPath))
            {
                // Uses the last stored listing, so items added since that folder's last poll are
                // not reported.
                List<TElDropboxDataStorageObject> files = folderObjects[directoryUriPath];
                foreach (TElDropboxDataStorageObject file in files)
                {
                    if (file.Directory)
                    {
                        RemoveDirectory(GetFullUriPath(file));
                        if (NotifingFor(NotifyFilters.DirectoryName))
                        {
                            // These events carry a URI built from the parent URI plus / and the
                            // name, and no RepositoryItem.
                            OnDeleted(new RepositoryWatcherEventArgs(WatcherChangeTypes.Deleted, directoryUriPath + @"/" + file.Name, file.Name, null));
                        }
                    }
                    else if (NotifingFor(NotifyFilters.FileName))
                    {
                        OnDeleted(new RepositoryWatcherEventArgs(WatcherChangeTypes.Deleted, directoryUriPath + @"/" + file.Name, file.Name, null));
                    }
                }
                // Once the snapshot is removed, a folder recreated later starts with a silent
                // first poll.
                folderObjects.Remove(directoryUriPath);
            }
        }

        private void DetectFileChanges(List<TElDropboxDataStorageObject> oldList, List<TElDropboxDataStorageObject> newList, string uriPath)
        {
            // On a first poll oldList is null and nothing is compared.
            if (ReferenceEquals(oldList, null) || ReferenceEquals(newList, null)) return;

            foreach (TElDropboxDataStorageObject oldObj in oldList)
            {
                foreach (TElDropboxDataStorageObject newObj in newList)
                {
                    // Pairs are matched by name ignoring case, the same rule as IsNameEqual.
                    if (oldObj.Name.Equals(newObj.Name, StringComparison.CurrentCultureIgnoreCase))
                    {
                        bool sizeChanged = false;
                        bool dateChanged = false;

                        // default if size is same size = sizeChange = false
                        sizeChanged = oldObj.Size != newObj.Size;
                        // A Modified of DateTime.MinValue means no time is known, and then only a
                        // size difference counts, e.g. a change from 10 to 12 bytes raises
                        // Changed.
                        if (oldObj.Modified != DateTime.MinValue && newObj.Modified != DateTime.MinValue)
                        {
                            dateChanged = oldObj.Modified != newObj.Modified;
                        }

                        if (sizeChanged || dateChanged)
                        {
                            RepositoryItem item = null;
                            if (newObj.Directory && NotifingFor(NotifyFilters.DirectoryName))
                            {
                                item = new Dropbox_Folder(GetFullUriPath(newObj), this.RepositorySettings);
                            }
                            else if (NotifingFor(NotifyFilters.FileName))
                            {
                                item = new Dropbox_File(GetFullUriPath(newObj), this.RepositorySettings);
                            }
                            if(item != null)
                            {
                                OnChanged(new RepositoryWatcherEventArgs(WatcherChangeTypes.Changed, item.FullName, item.Name, item));
                            }
                        }
                    }
                }
            }
        }

        private bool NotifingFor(NotifyFilters filter)
        {
            // Every bit of the argument must be set, e.g. a filter of FileName | Size passes for
            // Size but not for Size | LastWrite.
            return ((this._notifyFilter & filter) == filter);
        }

        private string GetFullUriPath(TElDropboxDataStorageObject item)
        {
            return string.Format("dropbox://{0}{1}", this._client.AccountName, item.Path);
        }
        #endregion
    }
}
