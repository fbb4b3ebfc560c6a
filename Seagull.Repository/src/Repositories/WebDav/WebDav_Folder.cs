using System;
using System.Drawing;
using System.IO;
using System.Net;
using System.Threading;
using Seagull.CloudStorage;
using Seagull.Drawing.Imaging;
using Seagull.Repository.Exceptions;
using Seagull.Repository.Helpers;
using Seagull.Repository.Properties;

namespace Seagull.Repository.Repositories.WebDav
{
    internal class WebDav_Folder : RepositoryFolder
    {
        /// <summary>
        /// Server object for _url, fetched lazily by DavObject and cleared by RefreshObject.
        /// </summary>
        private WebDavObject _davObject;
        private WebDavClient _davClient;
        /// <summary>
        /// HTTP(S) address of the folder, always ending in "/" after UpdateName.
        /// </summary>
        private string _url;
        private WebDav_FolderInfo _folderInfo;

        public WebDav_Folder(String uri, RepositorySettings settings)
            : base(uri, settings)
        {
            // Without settings they are built from the address. Otherwise the caller's settings
            // object is merged with the address in place and reused.
            if (settings == null)
            {
                Settings = RepositorySettings.FromUri(new Uri(uri));
            }
            else
            {
                settings.MergeUriSettings(new Uri(uri));
                Settings = settings;
            }

            _davClient = new WebDavClient();
            // Credentials are copied only when Authorization is present; otherwise the client
            // keeps its defaults.
            if (Settings.Authorization != null)
            {
                _davClient.Username = Settings.Authorization.UserName;
                _davClient.Password = Settings.Authorization.Password;
            }
            if (Settings.Connection != null)
            {
                _davClient.CheckCRL = Settings.Connection.CheckCRL;
                _davClient.CheckOCSP = Settings.Connection.CheckOCSP;
            }

            // Runs after Settings is set, because turning a webdav address into HTTP reads
            // Settings.Connection.
            UpdateName(uri);
        }

        #region RepositoryFolder implementation

        public override RepositoryFolderCollection GetFolders(CancellationToken? cancelToken)
        {
            return AsyncTaskHelper.RunFuncAsync(
                () =>
                {
                    try
                    {
                        // An explicit existence check, so a missing folder is reported with _url
                        // before listing.
                        if (!_davClient.ObjectExists(_url))
                        {
                            throw new RepositoryFolderNotFoundException(
                                Resources.Msg_Repository_FolderNotFound,
                                _url);
                        }

                        var folders = new RepositoryFolderCollection();
                        var children = _davClient.ListFolder(_url);

                        foreach (var child in children)
                        {
                            // Entries whose FullUrl equals _url are skipped, so the folder is not
                            // returned as its own child. The comparison is exact and
                            // case-sensitive, which is why _url's trailing slash has to match the
                            // server's form.
                            if (child.IsFolder && !child.FullUrl.Equals(_url))
                            {
                                folders.Add(new WebDav_Folder(child.FullUrl, Settings));
                            }
                        }

                        return folders;
                    }
                    catch (FileNotFoundException)
                    {
                        throw new RepositoryFolderNotFoundException(
                            Resources.Msg_Repository_FolderNotFound,
                            FullName);
                    }
                    catch (SeagullCloudException)
                    {
                        throw;
                    }
                }, cancelToken);
        }

        public override RepositoryFileCollection GetFiles(CancellationToken? cancelToken)
        {
            return AsyncTaskHelper.RunFuncAsync(
                () =>
                {
                    try
                    {
                        var files = new RepositoryFileCollection();
                        // No prior existence check here; a missing folder is detected only through
                        // the FileNotFoundException below.
                        var children = _davClient.ListFolder(_url);

                        foreach (var child in children)
                        {
                            if (!child.IsFolder)
                            {
                                files.Add(new WebDav_File(child.FullUrl, Settings));
                            }
                        }

                        return files;
                    }
                    catch (FileNotFoundException)
                    {
                        throw new RepositoryFolderNotFoundException(
                            Resources.Msg_Repository_FolderNotFound,
                            FullName);
                    }
                    catch (SeagullCloudException)
                    {
                        throw;
                    }
                }, cancelToken);
        }

        public override RepositoryFileCollection GetFiles(IRepositoryFilter filter, CancellationToken? cancelToken)
        {
            return AsyncTaskHelper.RunFuncAsync(
                () =>
                {
                    try
                    {
                        var files = new RepositoryFileCollection();
                        var children = _davClient.ListFolder(_url);

                        foreach (var child in children)
                        {
                            if (!child.IsFolder)
                            {
                                // Each file object is built before filtering so the filter can
                                // inspect a full WebDav_File.
                                var f = new WebDav_File(child.FullUrl, Settings);
                                if (filter.IsMatch(f))
                                {
                                    files.Add(f);
                                }
                            }
                        }

                        return files;
                    }
                    catch (FileNotFoundException)
                    {
                        throw new RepositoryFolderNotFoundException(
                            Resources.Msg_Repository_FolderNotFound,
                            FullName);
                    }
                    catch (SeagullCloudException)
                    {
                        throw;
                    }
                }, cancelToken);
        }

        public override RepositoryFileCollection GetFiles(string searchPattern, CancellationToken? cancelToken)
        {
            return AsyncTaskHelper.RunFuncAsync(
                () =>
                {
                    bool isSearchPattern = false;
                    System.Text.RegularExpressions.Regex pattern = null;
                    // Turns a wildcard pattern into a regex: '*' matches any run and '?' one
                    // character, everything else literally. For example "*.txt" becomes "^.*\.txt$".
                    // The regex is anchored, so it must match the whole name
                    // ("a.txt.bak" does not match).
                    if (!string.IsNullOrEmpty(searchPattern))
                    {
                        string strRegex = System.Text.RegularExpressions.Regex.Escape(searchPattern);
                        strRegex = strRegex.Replace("\\*", ".*");
                        strRegex = "^" + strRegex.Replace("\\?", ".") + "$";
                        pattern = new System.Text.RegularExpressions.Regex(strRegex,
                                                                           System.Text.RegularExpressions.RegexOptions
                                                                                 .IgnoreCase);
                        isSearchPattern = true;
                    }

                    try
                    {
                        var files = new RepositoryFileCollection();
                        var children = _davClient.ListFolder(_url);

                        foreach (var child in children)
                        {
                            if (!child.IsFolder)
                            {
                                // Matched against the child's display name, not its URL.
                                if (!isSearchPattern || pattern.IsMatch(child.DisplayName))
                                {
                                    files.Add(new WebDav_File(child.FullUrl, Settings));
                                }
                            }
                        }

                        return files;
                    }
                    catch (FileNotFoundException)
                    {
                        throw new RepositoryFolderNotFoundException(
                            Resources.Msg_Repository_FolderNotFound,
                            FullName);
                    }
                    catch (SeagullCloudException)
                    {
                        throw;
                    }
                }, cancelToken);
        }

        public override RepositoryFolderInfo DirectoryInfo
        {
            get
            {
                if (_folderInfo == null)
                {
                    RefreshObject();
                }
                return _folderInfo;
            }
            internal set
            {
                if (value is WebDav_FolderInfo)
                {
                    _folderInfo = value as WebDav_FolderInfo;
                }
            }
        }

        public override void Create()
        {
            // Unlike the Dropbox folder, an existing folder is not an error here.
            if (_davClient.ObjectExists(_url))
            {
                // folder already exists
                return;
            }

            // create folders 
            string folder = WebDavClient.GetBaseURLFromURL(_url) + "/";
            var uri = new Uri(_url);
            string remoteDir = uri.LocalPath;
            string strippedRemoteDir = remoteDir.TrimStart('/'); // Windows Live server does not accept URLs starting from root

            // Builds every ancestor one segment at a time, creating only missing ones, because a
            // WebDAV collection cannot be created under a parent that does not exist. For example
            // "/a/b/" yields "a/" and "a/b/"; empty segments are skipped.
            string[] dirs = strippedRemoteDir.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);

            foreach (string dir in dirs)
            {
                // For "/a/b/" this yields base + "a/" and then base + "a/b/".
                folder = string.Format("{0}{1}/", folder, dir);

                if (!_davClient.ObjectExists(folder))
                {
                    _davClient.CreateCollection(folder);
                }
            }
        }

        public override void MoveTo(string destination, bool overwrite, CancellationToken? cancelToken)
        {
            // A webdav destination is converted to http or https according to the connection
            // settings.
            if (Path.HasWebDavPrefix(destination))
            {
                destination = GetHttpAddressFromWebDavUri(destination);
            }

            var host = WebDavClient.GetBaseURLFromURL(destination);
            var currentHost = WebDavClient.GetBaseURLFromURL(_url);

            if (ReferenceEquals(host, null))
            {
                destination = GetFullUrlFromRelativeUrl(_url.Trim('/'), destination);
                host = WebDavClient.GetBaseURLFromURL(destination);
            }

            // The host comparison ignores case; moves across hosts are refused before any request.
            if (!currentHost.Equals(host, StringComparison.CurrentCultureIgnoreCase))
            {
                throw new RepositoryException("Can not move to another host.");
            }

            AsyncTaskHelper.RunActionAsync(
                () =>
                {
                    try
                    {
                        // After the server move, UpdateName and RefreshObject make _url, FullName,
                        // Name and the cached info follow the new location.
                        _davClient.MoveFile(_url, destination + "/", overwrite);
                        UpdateName(destination);
                        RefreshObject();
                    }
                    catch (FileNotFoundException)
                    {
                        throw new RepositoryFileNotFoundException(
                            Resources.Msg_FileSystem_FileNotFound,
                            FullName);
                    }
                    catch (IOException)
                    {
                        throw new RepositoryFileAlreadyExistsException(
                            Resources.Msg_FileSystem_FileExists,
                            destination);
                    }
                    catch (SeagullCloudException)
                    {
                        throw;
                    }
                    catch (Exception)
                    {
                        throw new RepositoryException(
                            "Could not move file. Please make sure that the destination folder exists and is writable.");
                    }
                }, cancelToken);
        }

        public override void Delete(bool recursive)
        {
            // Both listings are taken before anything is deleted. A recursive delete removes
            // files, then each subfolder depth-first, then this folder; otherwise any child makes
            // it throw.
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

            _davClient.Delete(_url);
            _folderInfo = null;
        }

        public override bool Exists(CancellationToken? cancelToken)
        {
            return AsyncTaskHelper.RunFuncAsync(
                () =>
                {
                    return _davClient.ObjectExists(_url);
                }, cancelToken);
        }

        public override RepositoryItemPermissions GetPermissions(CancellationToken? cancelToken)
        {
            var permissions = RepositoryItemPermissions.None;

            // A folder that does not exist gets no permissions at all.
            if (!_davClient.ObjectExists(_url))
            {
                return permissions;
            }

            try
            {
                // Read is granted when listing succeeds; any exception leaves it off.
                _davClient.ListFolder(_url);
                permissions |= RepositoryItemPermissions.Read;
            }
            catch
            {
                //// No read access
            }

            // Permission for writing cannot be asked directly for WebDav files
            // Write access is checked sending a dummy file
            try
            {
                string tmpfileName = System.IO.Path.GetRandomFileName();
                string uploadFile = new Uri(new Uri(_url), tmpfileName).ToString();
                _davClient.UploadFile(uploadFile, new byte[] { 0 });

                // Write is granted as soon as the one-byte upload succeeds; a failing cleanup
                // delete is swallowed and does not revoke it.
                permissions |= RepositoryItemPermissions.Write;
                _davClient.Delete(uploadFile);
            }
            catch
            {
                //// No write access
            }

            return permissions;
        }

        public override void CleanUp()
        {
            throw new NotSupportedException();
        }

        public override Image GetPreview(Size thumbnailSize, Color backgroundColor)
        {
            throw new NotSupportedException();
        }

        #endregion

        private WebDavObject DavObject
        {
            get
            {
                // Fetched once and then cached; a missing folder is reported as
                // RepositoryFolderNotFoundException with FullName.
                if (_davObject == null)
                {
                    try
                    {
                        _davObject = _davClient.GetFileObject(_url);
                    }
                    catch (FileNotFoundException)
                    {
                        throw new RepositoryFolderNotFoundException(
                            Resources.Msg_Repository_FolderNotFound,
                            FullName);
                    }
                }
                return _davObject;
            }
        }

        private void RefreshObject()
        {
            // Reset cache
            _folderInfo = null;
            // Both caches are cleared so the DavObject getter fetches again. If that fetch throws,
            // _folderInfo stays null.
            _davObject = null;

            // Refresh the ObjectInfo
            _folderInfo = new WebDav_FolderInfo(DavObject);
        }

        /// <summary>
        /// Resolves a URL relative to the original location of the folder.
        /// </summary>
        /// <param name="originalUrl">The folder's original location.</param>
        /// <param name="relativeUrl">The relative target location.</param>
        /// <returns>The absolute URL</returns>
        private string GetFullUrlFromRelativeUrl(string originalUrl, string relativeUrl)
        {
            // originalUrl must be absolute, or the Uri constructor throws.
            Uri origUrl = new Uri(originalUrl);
            return new Uri(origUrl, relativeUrl).ToString();
        }

        private string GetHttpAddressFromWebDavUri(String webdavUri)
        {
            String httpUri;

            if (Settings.Connection != null && Settings.Connection.UseSecureConnectionIfPossible)
            {
                httpUri = webdavUri.Replace("webdav:", "https:");
            }
            else
            {
                httpUri = webdavUri.Replace("webdav:", "http:");
            }

            return httpUri;
        }

        internal static string GetWebDavUriFromHttpAddress(string httpAddress)
        {
            // The reverse mapping: both https and http addresses become webdav, so the webdav form
            // does not record which scheme was used.
            if (httpAddress.StartsWith("https:"))
            {
                return httpAddress.Replace("https:", "webdav:");
            }
            return httpAddress.Replace("http:", "webdav:");
        }

        private void UpdateName(String uri)
        {
            // For a webdav address only _url is derived here; for an http(s) address both _url and
            // the webdav FullName are set.
            if (Path.HasWebDavPrefix(uri))
            {
                _url = GetHttpAddressFromWebDavUri(uri);
            }
            else if (uri.StartsWith("http"))
            {
                _url = uri;
                FullName = GetWebDavUriFromHttpAddress(uri);
            }

            // The trailing slash makes relative resolution treat _url as a folder and keeps the
            // self-entry comparison in GetFolders consistent.
            if (!_url.EndsWith("/"))
            {
                _url += "/";
            }

            var path = new Uri(uri);
            // Trimming the trailing slash, "/a/b/" to "/a/b", keeps the last segment from coming
            // out empty when Name is taken.
            Name = Seagull.Repository.Path.GetFileName(path.LocalPath.TrimEnd('/'));
        }
    }
}
