using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using Seagull.CloudStorage;
using Seagull.Drawing.Imaging;
using Seagull.Repository.Exceptions;
using Seagull.Repository.Helpers;
using Seagull.Repository.Properties;
using SBDataStorage;
using SBDropboxDataStorage;

namespace Seagull.Repository.Repositories.Dropbox
{
    internal class Dropbox_Folder : RepositoryFolder
    {
        /// <summary>
        /// Parsed folder address; MoveTo resolves relative destinations against it.
        /// </summary>
        private Uri _uri;
        private SeagullDropboxClient _dropboxClient;
        /// <summary>
        /// Acquired storage object for this folder: set by Refresh, cleared by
        /// ReleaseDataStorageObject. Delete and MoveTo act on it directly.
        /// </summary>
        private TElDropboxDataStorageObject _folderObject;
        /// <summary>
        /// Info built from _folderObject; null means Refresh must run before listing or returning
        /// DirectoryInfo.
        /// </summary>
        private Dropbox_FolderInfo _folderInfo;
        private string _absoluteFolderPath = string.Empty;

        /// <summary>
        /// Constructor for a new Dropbox folder
        /// </summary>
        /// <param name="path">HTTP Address for the folder</param>
        /// <param name="settings">Settings for the connection.</param>
        public Dropbox_Folder(string path, RepositorySettings settings) : base(path, settings)
        {
            // Runs first because new Uri throws for an address that is not absolute, before any
            // client is created.
            UpdateName(path);

            _dropboxClient = new SeagullDropboxClient();
            // The account is read from the address; an empty or whitespace result is rejected just
            // below.
            _dropboxClient.AccountName = SeagullDropboxClient.GetAccountNameFromUriString(path);

            if (string.IsNullOrWhiteSpace(_dropboxClient.AccountName))
            {
                throw new ArgumentException(Resources.Msg_DropboxAccount_NoAccountName);
            }

            // With no settings passed, a fresh RepositorySettings is assigned so the Authorization
            // step below has an object to work on.
            if (ReferenceEquals(settings, null))
            {
                Settings = new RepositorySettings();
            }

            // Whether or not authorization already exists, its user name ends up as the account
            // name taken from the address.
            if (ReferenceEquals(Settings.Authorization, null))
            {
                Settings.Authorization = new AuthorizationSettings() { UserName = _dropboxClient.AccountName };
            }
            else
            {
                Settings.Authorization.UserName = _dropboxClient.AccountName;
            }
        }

        /// <summary>
        /// Constructor for a new Dropbox folder
        /// </summary>
        /// <param name="path">HTTP Address for the folder</param>
        /// <param name="settings">Settings for the connection.</param>
        /// <param name="client">The underlying client that will be used in retrieving information about the object.</param>
        public Dropbox_Folder(string path, RepositorySettings settings, SeagullDropboxClient client) : base(path, settings)
        {
            UpdateName(path);

            // Reuses an existing client only when the account from the address equals the client's
            // account. The == comparison is ordinal and case-sensitive, so "Acct" and "acct"
            // differ; any mismatch throws ArgumentException.
            if (SeagullDropboxClient.GetAccountNameFromUriString(path) == client.AccountName)
            {
                _dropboxClient = client;
            }
            else
            {
                throw new ArgumentException("Provided client doesn't make the path give.");
            }

            if (ReferenceEquals(settings, null))
            {
                Settings = new RepositorySettings();
            }

            if (ReferenceEquals(Settings.Authorization, null))
            {
                Settings.Authorization = new AuthorizationSettings() { UserName = _dropboxClient.AccountName };
            }
            else
            {
                Settings.Authorization.UserName = _dropboxClient.AccountName;
            }
        }

        /// <summary>
        /// Function to get all folders within the current one.
        /// </summary>
        /// <returns>All folders within the current one.</returns>
        public override RepositoryFolderCollection GetFolders(CancellationToken? cancelToken)
        {
            return AsyncTaskHelper.RunFuncAsync(() =>
            {
                // Lazy load. Refresh throws RepositoryFolderNotFoundException for a missing or
                // deleted folder, so listing a missing folder fails before List is called.
                if (ReferenceEquals(_folderInfo, null))
                {
                    Refresh(FullName, cancelToken);
                }

                RepositoryFolderCollection folders = new RepositoryFolderCollection();

                TElDataStorageObjectList directoryItems = new TElDataStorageObjectList();

                if (cancelToken.HasValue)
                {
                    cancelToken.Value.ThrowIfCancellationRequested();
                }

                // Fills directoryItems with the folder's entries; both files and folders come
                // back, and the loop below keeps only folders.
                _dropboxClient.List(_absoluteFolderPath, directoryItems);

                // We only want to pull out the folders from this request.
                for (int i = 0; i < directoryItems.Count; i++)
                {
                    if (cancelToken.HasValue)
                    {
                        cancelToken.Value.ThrowIfCancellationRequested();
                    }

                    // Entries that are not Dropbox storage objects fail the as-cast and are
                    // skipped by the null check.
                    var obj = directoryItems[i] as TElDropboxDataStorageObject;
                    if (!ReferenceEquals(obj, null) && obj.Directory)
                    {
                        var path = string.Format("dropbox://{0}{1}", _dropboxClient.AccountName, obj.Path);
                        // The three-argument constructor shares this client and Settings, so
                        // children do not open their own connection.
                        folders.Add(new Dropbox_Folder(path, Settings, _dropboxClient));
                    }
                }

                return folders;
            }, cancelToken);
        }

        /// <summary>
        /// Function to get all available files of the current folder.
        /// </summary>
        /// <returns>A RepositoryFileCollection</returns>
        public override RepositoryFileCollection GetFiles(CancellationToken? cancelToken)
        {
            // An empty pattern disables filtering in the pattern overload, so every file is
            // returned.
            return GetFiles(string.Empty);
        }

        /// <summary>
        /// Function to get all available files of the current folder.
        /// </summary>
        /// <param name="filter">The custom filter used in filtering, using a call-back function - IRepositoryFilter.IsMatch().</param>
        /// <returns>A RepositoryFileCollection</returns>
        public override RepositoryFileCollection GetFiles(IRepositoryFilter filter, CancellationToken? cancelToken)
        {
            return AsyncTaskHelper.RunFuncAsync(() =>
            {
                if (ReferenceEquals(_folderInfo, null))
                {
                    Refresh(FullName, cancelToken);
                }

                RepositoryFileCollection files = new RepositoryFileCollection();

                TElDataStorageObjectList directoryItems = new TElDataStorageObjectList();

                if (cancelToken.HasValue)
                {
                    cancelToken.Value.ThrowIfCancellationRequested();
                }

                _dropboxClient.List(_absoluteFolderPath, directoryItems);

                // We only want to pull out the files from this request.
                for (int i = 0; i < directoryItems.Count; i++)
                {
                    if (cancelToken.HasValue)
                    {
                        cancelToken.Value.ThrowIfCancellationRequested();
                    }

                    var obj = directoryItems[i] as TElDropboxDataStorageObject;
                    if (!ReferenceEquals(obj, null) && !obj.Directory)
                    {
                        var path = string.Format("dropbox://{0}{1}", _dropboxClient.AccountName, obj.Path);
                        // Files here come from RepositoryFile.FromPath, unlike the pattern
                        // overload, which builds Dropbox_File with the shared client.
                        var file = RepositoryFile.FromPath(path, Settings);

                        // A file is kept only when a filter is given and accepts it, so a null
                        // filter yields an empty collection.
                        if (!ReferenceEquals(filter, null) && filter.IsMatch(file))
                        {
                            files.Add(file);
                        }
                    }
                }

                return files;
            }, cancelToken);
        }

        public override RepositoryFileCollection GetFiles(string searchPattern, CancellationToken? cancelToken)
        {
            return AsyncTaskHelper.RunFuncAsync(() =>
            {
                if (ReferenceEquals(_folderInfo, null))
                {
                    Refresh(FullName, cancelToken);
                }

                bool isSearchPattern = false;
                System.Text.RegularExpressions.Regex pattern = null;
                if (!string.IsNullOrEmpty(searchPattern))
                {
                    // Wildcards become an anchored, case-insensitive regex. Escape turns
                    // "report?.doc" into "report\?\.doc", the replacements give "report.\.doc",
                    // and anchoring gives "^report.\.doc$", which matches "Report1.doc" but not
                    // "Report12.doc".
                    String strRegex = System.Text.RegularExpressions.Regex.Escape(searchPattern);
                    strRegex = strRegex.Replace(@"\*", ".*");
                    strRegex = strRegex.Replace(@"\?", ".");
                    pattern = new System.Text.RegularExpressions.Regex("^" + strRegex + "$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                    isSearchPattern = true;
                }
                RepositoryFileCollection files = new RepositoryFileCollection();

                TElDataStorageObjectList directoryItems = new TElDataStorageObjectList();
                if (cancelToken.HasValue)
                {
                    cancelToken.Value.ThrowIfCancellationRequested();
                }

                _dropboxClient.List(_absoluteFolderPath, directoryItems);

                // We only want to pull out the files from this request.
                for (int i = 0; i < directoryItems.Count; i++)
                {
                    if (cancelToken.HasValue)
                    {
                        cancelToken.Value.ThrowIfCancellationRequested();
                    }

                    var obj = directoryItems[i] as TElDropboxDataStorageObject;
                    if (!ReferenceEquals(obj, null) && !obj.Directory)
                    {
                        // The wildcard pattern is converted to an anchored regex,
                        // matched against the item name.
                        if (!isSearchPattern || pattern.IsMatch(obj.Name))
                        {
                            var path = string.Format("dropbox://{0}{1}", _dropboxClient.AccountName, obj.Path);
                            // Files are built directly with the shared client and Settings.
                            var file = new Dropbox_File(path, Settings, _dropboxClient);
                            files.Add(file);
                        }
                    }
                }
                return files;
            }, cancelToken);
        }

        /// <summary>
        /// Sets the directory info associated with the current folder.
        /// </summary>
        /// <remarks>
        /// Users should not usually need to use this method, but it can be helpful 
        /// in certain situations where the DirectoryInfo is already known.
        /// </remarks>
        public override RepositoryFolderInfo DirectoryInfo
        {
            get
            {
                // Lazy load on first read. It can throw RepositoryFolderNotFoundException when the
                // folder is absent.
                if (ReferenceEquals(_folderInfo, null))
                {
                    Refresh();
                }
                return _folderInfo;
            }
            internal set
            {
                // Values of any other info type are silently ignored, leaving the cached info
                // unchanged.
                if (value is Dropbox_FolderInfo)
                {
                    _folderInfo = value as Dropbox_FolderInfo;
                }
            }
        }

        public override void Create()
        {
            // An existing folder is an error here.
            if (_dropboxClient.FolderExists(_absoluteFolderPath))
            {
                throw new RepositoryFolderAlreadyExistsException(Resources.Msg_Repository_FolderExists);
            }

            _dropboxClient.CreateFolder(_absoluteFolderPath);

            // This refresh will ensure all the object information exists for the folder just created.
            Refresh(FullName, null);
        }

        public override void MoveTo(string destination, bool overwrite, CancellationToken? cancelToken)
        {
            AsyncTaskHelper.RunActionAsync(() =>
            {
                // A blank destination is rejected before any network call.
                if (string.IsNullOrWhiteSpace(destination))
                {
                    throw new RepositoryException(
                        Resources.Msg_Repository_DestinationNull);
                }

                Uri dropboxUri;
                if (Path.HasDropboxPrefix(destination))
                {
                    // If the user has followed the explicit Dropbox address convention - that is, dropbox://AccountName/Foo/Bar/Fizz/Buzz.txt
                    if (!string.Equals(_dropboxClient.AccountName,
                        SeagullDropboxClient.GetAccountNameFromUriString(destination),
                        StringComparison.CurrentCultureIgnoreCase))
                    {
                        // Moving to another account is refused; this comparison ignores case,
                        // unlike the ordinal check in the sharing constructor.
                        throw new RepositoryException(
                            string.Format(
                                Resources.Msg_FTP_DifferentAuthority,
                                FullName,
                                destination));
                    }

                    dropboxUri = new Uri(destination);
                }
                else
                {
                    // We'll consider it a relative path from where the current file is
                    dropboxUri = new Uri(_uri, destination.Replace('\\', '/'));
                }

                if (cancelToken.HasValue)
                {
                    cancelToken.Value.ThrowIfCancellationRequested();
                }

                if (ReferenceEquals(_folderObject, null))
                {
                    // Might seem like a waste to redownload, but there's a chance the thing changed.
                    Refresh();
                }

                if (cancelToken.HasValue)
                {
                    cancelToken.Value.ThrowIfCancellationRequested();
                }

                if (_dropboxClient.FolderExists(dropboxUri.LocalPath))
                {
                    // There's already a folder here, are we going to overwrite or exit?
                    if (!overwrite)
                    {
                        throw new RepositoryFolderAlreadyExistsException(string.Format(Resources.Msg_Repository_FolderExists, destination));
                    }

                    if (!ReferenceEquals(_folderObject, null))
                    {
                        if (cancelToken.HasValue)
                        {
                            cancelToken.Value.ThrowIfCancellationRequested();
                        }

                        // With overwrite set, the folder already at the destination is deleted
                        // before the rename.
                        _dropboxClient.DeleteObject(dropboxUri.LocalPath);
                    }
                }

                if (cancelToken.HasValue)
                {
                    cancelToken.Value.ThrowIfCancellationRequested();
                }

                if (!ReferenceEquals(_folderObject, null))
                {
                    if (cancelToken.HasValue)
                    {
                        cancelToken.Value.ThrowIfCancellationRequested();
                    }

                    // Renames on the server, then refreshes with the new address. Since that
                    // differs from FullName, Refresh releases the old object, acquires the one at
                    // the new location and runs UpdateName, so FullName, _uri and
                    // _absoluteFolderPath follow the move.
                    _folderObject.Rename(dropboxUri.LocalPath);
                    Refresh(dropboxUri.ToString(), cancelToken);
                }
            }, cancelToken);
        }

        public override void Delete(bool recursive)
        {
            // Just to get the info up.
            if (ReferenceEquals(_folderObject, null))
            {
                Refresh();
            }

            // Both listings are taken before anything is deleted. A recursive delete removes
            // files, then each subfolder depth-first, and only then this folder.
            var files = GetFiles();
            var folders = GetFolders();
            if (recursive)
            {
                foreach (var file in files)
                {
                    file.Delete();
                }
                foreach (var folder in folders)
                {
                    folder.Delete(recursive);
                }
            }
            else if (files.Count > 0 || folders.Count > 0)
            {
                throw new RepositoryException(string.Format(
                    Resources.Msg_Repository_FolderContainsObjects,
                    FullName));
            }

            // Deletes the folder object, then drops the cached info and the object. Later calls go
            // through Refresh again and throw not found once the folder is gone.
            _folderObject.Delete();
            _folderInfo = null;
            ReleaseDataStorageObject();
        }

        public override RepositoryItemPermissions GetPermissions(CancellationToken? cancelToken)
        {
            // Fixed answer; no server query is made.
            return RepositoryItemPermissions.Read | RepositoryItemPermissions.Write;
        }

        public override bool Exists(CancellationToken? cancelToken)
        {
            return AsyncTaskHelper.RunFuncAsync(() =>
            {
                try
                {
                    // Exceptions other than RepositoryException are wrapped in one with the same
                    // message and the original as inner exception.
                    return _dropboxClient.FolderExists(_absoluteFolderPath);
                }
                catch (Exception ex)
                {
                    if (ex is RepositoryException)
                    {
                        throw;
                    }

                    throw new RepositoryException(ex.Message, ex);
                }
            }, cancelToken);
        }

        public override void CleanUp()
        {
            throw new NotSupportedException();
        }

        public override Image GetPreview(Size thumbnailSize, Color backgroundColor)
        {
            throw new NotSupportedException();
        }

        void UpdateName(string path)
        {
            // The address is kept as given in FullName. Uri.LocalPath is unescaped, so "%20" in
            // the address becomes a space in _absoluteFolderPath.
            _uri = new Uri(path);
            FullName = path;

            _absoluteFolderPath = _uri.LocalPath;

            Name = Path.GetDirectoryName(FullName);
        }

        // We'll want the function available in some form so we can release the object without worrying about reacquiring it.
        void ReleaseDataStorageObject()
        {
            // ReleaseObject takes its argument by ref as the base object type, which needs a
            // variable of exactly that type, hence the cast into a local. The field is cleared
            // afterwards whatever the call does to the local.
            TElCustomDataStorageObject custObj = (TElCustomDataStorageObject)_folderObject;
            _dropboxClient.ReleaseObject(ref custObj);
            _folderObject = null;
        }

        void Refresh()
        {
            // Reloads the current address without a cancellation token.
            Refresh(FullName, null);
        }

        void Refresh(string path, CancellationToken? cancelToken)
        {
            AsyncTaskHelper.RunActionAsync(() =>
            {
                // A full reload happens when the path changes or nothing is cached; otherwise only
                // the existing object is refreshed from the server.
                if (!string.Equals(FullName, path) || _folderInfo == null)
                {
                    // We'll need to query for the element.
                    if (cancelToken.HasValue)
                    {
                        cancelToken.Value.ThrowIfCancellationRequested();
                    }

                    // Release and revert.
                    if (_folderInfo != null)
                    {
                        // The previous object is released first, so a folder holds at most one
                        // acquired object.
                        ReleaseDataStorageObject();
                        _folderInfo = null;
                    }

                    var uri = new Uri(path);
                    if (_dropboxClient.ObjectExists(uri.LocalPath))
                    {
                        if (cancelToken.HasValue)
                        {
                            cancelToken.Value.ThrowIfCancellationRequested();
                        }

                        _folderObject = _dropboxClient.AcquireObject(uri.LocalPath);
                        // An object that still exists as an entry but is flagged deleted is
                        // released and reported as not found, like a missing one.
                        if (_folderObject.IsDeleted)
                        {
                            // It was deleted on Dropbox.
                            ReleaseDataStorageObject();
                            _folderInfo = null;
                            throw new RepositoryFolderNotFoundException(
                                string.Format(Resources.Msg_Repository_FolderNotFound, uri.LocalPath));
                        }

                        _folderInfo = new Dropbox_FolderInfo(_folderObject, _dropboxClient.AccountName);

                        // Only upgrade the FullName after we've had a successful address request.
                        UpdateName(path);
                    }
                    else
                    {
                        throw new RepositoryFolderNotFoundException(
                            string.Format(Resources.Msg_Repository_FolderNotFound, uri.LocalPath));
                    }
                }
                else if (_folderInfo != null)
                {
                    // It exists and there's no reason to not refresh it.
                    if (cancelToken.HasValue)
                    {
                        cancelToken.Value.ThrowIfCancellationRequested();
                    }

                    // Just a very basic refresh.
                    _dropboxClient.RefreshObject(_folderObject);
                }
            }, cancelToken);
        }
    }
}
