/*
 * Represents a directory on an FTP server as a repository folder, turning each operation into
 * FtpWebRequest calls built from the folder's URI and connection settings. Listings come from a
 * ListDirectoryDetails request whose text is parsed line by line into info objects. Only entries
 * those objects report as supported become child Ftp_Folder or Ftp_File instances, and every child
 * shares this folder's Settings. Folder metadata is loaded lazily by listing the parent directory
 * and matching this folder's name. A move renames the folder on the same server and retries once
 * after deleting the destination when overwrite is allowed.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Net;
using System.Threading;
using System.Security.Permissions;

using System.Drawing;

using Seagull.Framework.Extensions;
using Seagull.Repository.Extensions;
using Seagull.Framework.Utility;
using Seagull.Repository.Exceptions;
using Seagull.Repository.Interfaces;
using Seagull.Repository.Logging;
using Seagull.Repository.Properties;

namespace Seagull.Repository.Repositories.Ftp
{
    internal class Ftp_Folder : RepositoryFolder
    {
        /// <summary>
        /// Cached preview bitmap owned by this instance; GetPreview rebuilds it when the size or
        /// color changes, and CleanUp disposes it.
        /// </summary>
        private Image _preview = null;

        /// <summary>
        /// Normalized absolute URI of the folder. FullName and Name are derived from it in the
        /// constructor and again after a successful move, and move destinations are resolved
        /// against it.
        /// </summary>
        private Uri _uri = null;

        /// <summary>
        /// Lazily loaded metadata. It stays null until the DirectoryInfo getter calls Refresh, and
        /// it stays null after that if the folder does not exist.
        /// </summary>
        private RepositoryFolderInfo _directoryInfo = null;
        /// <summary>
        /// Background color the cached preview was drawn with; a different requested color forces a
        /// redraw.
        /// </summary>
        private Color _lastPreviewColor = RepositoryItem._defaultBackgroundColor;

        internal Ftp_Folder(string name, RepositorySettings settings)
            : base(name, settings)
        {
            // name must be an absolute URI; a relative or malformed string makes the Uri
            // constructor throw before any settings are touched.
            Uri uri = new Uri(name);

            if (settings == null)
            {
                // With no settings passed in, the connection settings come entirely from the URI.
                Settings = RepositorySettings.FromUri(uri);
            }
            else
            {
                // The caller's settings object is kept after the merge, so children created with
                // Settings all share this one instance.
                settings.MergeUriSettings(uri);
                Settings = settings;
            }

            // Make the uri absolute
            _uri = new Uri(FtpUtilities.NormalizePath(name, Settings.Connection));

            // Get the full path of the folder
            FullName = _uri.ToString();
            Name = Path.GetFileName(_uri.AbsolutePath.TrimEnd('/'));
        }

        /// <summary>
        /// Gets the list of child folders under this folder.
        /// </summary>
        public override RepositoryFolderCollection GetFolders(CancellationToken? cancelToken)
        {
            // Each listing method checks existence first, which costs a file check and a directory
            // listing before the listing itself.
            if (!Exists(cancelToken))
            {
                throw new RepositoryFileNotFoundException(string.Format("{0} does not exist", FullName));
            }

            RepositoryFolderCollection folderList = new RepositoryFolderCollection();

            // The whole detailed listing is read into a string and then split into lines. The loop
            // stops at the first empty line, so any lines after a blank one are ignored.
            using (StringReader reader = new StringReader(GetDirectoryDetails(FullName, cancelToken)))
            {
                string dataLine = reader.ReadLine();

                while (!string.IsNullOrEmpty(dataLine))
                {
                    Ftp_FolderInfo info = new Ftp_FolderInfo(dataLine);

                    // Entries that the parsed info reports as unsupported are skipped rather than
                    // turned into folders.
                    if (((IFtp_FolderInfo)info).Supported)
                    {
                        string fullpath = Path.Combine(FullName, info.Name);

                        folderList.Add(new Ftp_Folder(fullpath, Settings));
                    }

                    dataLine = reader.ReadLine();
                }
            }

            return folderList;
        }

        /// <summary>
        /// Gets the list of files directly under this folder.
        /// </summary>
        public override RepositoryFileCollection GetFiles(CancellationToken? cancelToken)
        {
            // Use the other GetFiles() overload with empty search pattern, because WebRequestMethods.Ftp.ListDirectory doesn't
            // return the attributes (timestamp)
            return GetFiles(String.Empty, cancelToken);
        }

        /// <summary>
        /// Reads the listing straight from the response stream and tests the filter against each
        /// constructed Ftp_File; a null filter keeps every supported entry.
        /// </summary>
        public override RepositoryFileCollection GetFiles(IRepositoryFilter filter, CancellationToken? cancelToken)
        {
            if (!Exists(cancelToken))
            {
                throw new RepositoryFileNotFoundException(string.Format("{0} does not exist", FullName));
            }

            RepositoryFileCollection fileList = new RepositoryFileCollection();

            FtpWebRequest request = FtpUtilities.CreateFTPWebRequest(FullName, WebRequestMethods.Ftp.ListDirectoryDetails, Settings);
            FtpWebResponse response = FtpUtilities.SendFTPRequest(request, cancelToken);

            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
            {
                string dataLine = reader.ReadLine();

                while (!string.IsNullOrEmpty(dataLine))
                {
                    RepositoryFileInfo info = new Ftp_FileInfo(dataLine);

                    if (info.Ftp.Supported)
                    {
                        string fileName = info.Name;
                        string fullFtpPath = Path.Combine(FullName, fileName);

                        // An exception while constructing one entry is swallowed, so only that
                        // entry is dropped, not the whole listing.
                        try
                        {
                            Ftp_File file = new Ftp_File(fullFtpPath, Settings);

                            if (filter == null || filter.IsMatch(file))
                            {
                                fileList.Add(file);
                            }
                        }
                        catch // Unsupported URL
                        {
                        }
                    }

                    dataLine = reader.ReadLine();
                }
            }

            return fileList;
        }

        /// <summary>
        /// Provides a way to get the list of files under this folder that match a specified wild card search pattern.
        /// </summary>
        public override RepositoryFileCollection GetFiles(string wildCharPattern, CancellationToken? cancelToken)
        {
            if (!Exists(cancelToken))
            {
                throw new RepositoryFileNotFoundException(string.Format("{0} does not exist", FullName));
            }

            RepositoryFileCollection fileList = new RepositoryFileCollection();

            // A null or empty pattern leaves the regex null, which the match test below treats as
            // matching everything. Otherwise the converted pattern is matched case-insensitively
            // against the bare entry name, not the full path.
            Regex r = !string.IsNullOrEmpty(wildCharPattern) ?
                new Regex(StringUtility.WildcardToRegexPattern(wildCharPattern), RegexOptions.IgnoreCase) : null;

            string directoryDetails = GetDirectoryDetails(FullName, cancelToken);
            using (StringReader reader = new StringReader(directoryDetails))
            {
                string dataLine = reader.ReadLine();

                while (!string.IsNullOrEmpty(dataLine))
                {
                    RepositoryFileInfo info = new Ftp_FileInfo(dataLine);

                    if (info.Ftp.Supported)
                    {
                        string fileName = info.Name;

                        if (r == null || r.IsMatch(fileName))
                        {
                            string fullFtpPath = Path.Combine(FullName, fileName);

                            // Unlike the filter overload, an exception while constructing an
                            // Ftp_File here is not caught and ends the whole call.
                            fileList.Add(new Ftp_File(fullFtpPath, Settings));
                        }
                    }

                    dataLine = reader.ReadLine();
                }
            }

            return fileList;
        }

        /// <summary>
        /// Gets the folder info.
        /// </summary>
        public override RepositoryFolderInfo DirectoryInfo
        {
            get
            {
                // Refresh returns without setting the field when the folder does not exist, so the
                // getter can return null. It throws RepositoryFolderNotFoundException when the
                // folder exists but has no matching entry in the parent listing.
                if (_directoryInfo == null)
                {
                    Refresh(FullName, null);
                }

                return _directoryInfo;
            }

            // Refresh stores its result through this setter.
            internal set { _directoryInfo = value; }
        }

        /// <summary>
        /// Creates a new folder
        /// </summary>
        public override void Create()
        {
            // Creates only this one directory level. It makes no existence check and passes no
            // cancellation token, so failures surface from SendFTPRequest.
            FtpUtilities.SendFTPRequest(FtpUtilities.CreateFTPWebRequest(FullName, WebRequestMethods.Ftp.MakeDirectory, Settings), null);
        }

        /// <summary>
        /// Moves a folder to a destination directory.
        /// </summary>
        public override void MoveTo(string destination, bool overwrite, CancellationToken? cancelToken)
        {
            if (!Exists(cancelToken))
            {
                throw new RepositoryFileNotFoundException(string.Format("{0} does not exist", FullName));
            }

            Uri dest = new Uri(_uri, destination.Replace('\\', '/'));

            // The rename runs on one server, so a destination on another host or with different
            // credentials is rejected before any request is sent.
            ThrowIfDifferentAuthority(dest);

            // At most two attempts. A second attempt happens only after the first fails with the
            // file-name-not-allowed status while overwrite is true.
            for (int i = 0; i < 2; i++)
            {
                FtpWebResponse response;

                try
                {
                    SendMoveDirectoryRequest(FullName, _uri.MakeRelativeUri(dest).ToString(), cancelToken);
                    // Cancellation is checked only after the rename request has returned, and
                    // before the local URI and names are updated.
                    if (cancelToken.HasValue)
                    {
                        cancelToken.Value.ThrowIfCancellationRequested();
                    }

                    // Replace the old URI by a new normalized URI
                    _uri = new Uri(FtpUtilities.NormalizePath(dest.ToString(), Settings.Connection));

                    // Get the new full path of the source item
                    FullName = _uri.ToString();

                    // Get the new short name of the source file
                    Name = Path.GetFileName(_uri.AbsolutePath);

                    // Reloads DirectoryInfo for the new location, which also re-checks that the
                    // folder exists there.
                    Refresh(FullName, cancelToken);
                }
                catch (WebException ex)
                {
                    response = ex.Response as FtpWebResponse;

                    // The file-name-not-allowed status is treated as "destination exists". Only
                    // when overwrite is true is the destination deleted recursively and the rename
                    // repeated.
                    if (response.StatusCode == FtpStatusCode.ActionNotTakenFilenameNotAllowed && overwrite == true)
                    {
                        // The existing destination folder is deleted so the rename can be retried.
                        new Ftp_Folder(dest.ToString(), Settings).Delete(true);
                        // Clearing overwrite means a second failure with the same status is
                        // rethrown instead of triggering another delete.
                        overwrite = false;

                        continue;
                    }
                    else
                    {
                        throw;
                    }
                }

                // Reached only after a successful attempt.
                break;
            }
        }

        /// <summary>
        /// Deletes an existing directory.
        /// </summary>
        public override void Delete(bool recursive)
        {
            // The folder is emptied depth first, files and then subfolders, before its own
            // RemoveDirectory request is sent.
            if (recursive)
            {                
                RepositoryFileCollection files = GetFiles();

                foreach (RepositoryFile file in files)
                {
                    file.Delete();
                }

                RepositoryFolderCollection directories = GetFolders();

                foreach (RepositoryFolder directory in directories)
                {                    
                    directory.Delete(recursive);
                }
            }

            // Without recursive, this request is sent for the folder as it is, so it fails on any
            // server that refuses to remove a non-empty directory.
            FtpUtilities.SendFTPRequest(FtpUtilities.CreateFTPWebRequest(FullName, WebRequestMethods.Ftp.RemoveDirectory, Settings), null);
        }

        /// <summary>
        /// Gets the permissions for the current directory.
        /// </summary>
        public override RepositoryItemPermissions GetPermissions(CancellationToken? cancelToken)
        {
            // Permissions are probed by trying real operations: an empty upload for Write and a
            // listing for Read. A failed probe just leaves its flag unset.
            RepositoryItemPermissions permissions = RepositoryItemPermissions.None;

            // Check for Write permissions 
            string tempName = System.IO.Path.GetRandomFileName();
            // A random file name keeps the probe from clashing with files already in the folder.
            string tempFile = Path.Combine(FullName, tempName);

            try
            {
                try
                {
                    // Send an upload request
                    FtpWebRequest request = FtpUtilities.CreateFTPWebRequest(tempFile, WebRequestMethods.Ftp.UploadFile, Settings);
                    // Opening and closing the request stream uploads a zero-length file; reaching
                    // the next line means the server accepted it.
                    using (FtpUtilities.GetRequestStream(request, cancelToken))
                    {
                    }

                    // If no exception has been thrown, then the test is successfull
                    permissions |= RepositoryItemPermissions.Write;
                }
                catch { }
            }
            finally
            {
                try
                {
                    // The probe file is deleted whether or not the upload succeeded. A failed
                    // delete, for example when no file was created, is ignored.
                    FtpUtilities.SendFTPRequest(FtpUtilities.CreateFTPWebRequest(tempFile, WebRequestMethods.Ftp.DeleteFile, Settings), cancelToken);
                }
                catch { }
            }

            // Check for Read permissions
            try
            {
                FtpWebRequest request = FtpUtilities.CreateFTPWebRequest(FullName, WebRequestMethods.Ftp.ListDirectoryDetails, Settings);
                FtpWebResponse response = FtpUtilities.SendFTPRequest(request, cancelToken);
                // Only the success of the listing matters, so the response is closed unread.
                response.Close();

                permissions |= RepositoryItemPermissions.Read;
            }
            catch { }

            // The result is None, Read, Write, or Read and Write combined.
            return permissions;
        }

        public override void CleanUp()
        {
            if (_preview != null)
            {
                // Clearing the field after disposing makes the next GetPreview build a new image.
                _preview.Dispose();
                _preview = null;
            }
        }

        public override Image GetPreview(Size thumbnailSize, Color backgroundColor)
        {
            // The cached image is reused only when both its size and its background color match
            // the request.
            if (_preview == null || thumbnailSize != _preview.Size || backgroundColor != _lastPreviewColor)
            {
                // The icon is the large icon of the local system folder; nothing is fetched from
                // the server.
                Icon fileIcon = ImageUtility.GetSpecialFolderLargeIcon(Environment.SpecialFolder.System);

                if (fileIcon == null)
                {
                    // With no icon available, null is returned and any earlier cached preview is
                    // left in place.
                    return null;
                }

                if (thumbnailSize.Equals(fileIcon.Size)) //if thumbnail size equals the icon size just return the image
                {
                    _preview = fileIcon.ToBitmap();
                }
                else //scale up/down the image
                {
                    // Other sizes are scaled, with a brush of the requested background color
                    // passed for the area around the icon.
                    _preview = ImageUtility.ResizeImage(fileIcon.ToBitmap(), thumbnailSize, true, new SolidBrush(backgroundColor), false);
                }

                // Stored so the next call can tell whether the color has changed.
                _lastPreviewColor = backgroundColor;
            }

            return _preview;
        }

        /// <summary>
        /// Check if the folder exists .
        /// </summary>
        public override bool Exists(CancellationToken? cancelToken)
        {
            return DirectoryExists(FullName, cancelToken);
        }
        #region private

        private void SendMoveDirectoryRequest(string sourceFolder, string targetFolder, CancellationToken? cancelToken)
        {
            // The move is done as a rename whose target path may lie in another directory.
            FtpWebRequest request = FtpUtilities.CreateFTPWebRequest(sourceFolder, WebRequestMethods.Ftp.Rename, Settings);
            request.RenameTo = targetFolder;

            FtpUtilities.GetResponse(request, cancelToken);
        }

        private void ThrowIfDifferentAuthority(Uri targetUri)
        {
            // Both the host authority and the credentials must match; IsSameUserInfo makes the
            // credential comparison.
            if (!FtpUtilities.IsSameAuthority(_uri, targetUri) || !IsSameUserInfo(targetUri))
            {
                throw (new RepositoryException(Resources.Msg_FTP_DifferentAuthority, targetUri.OriginalString, FullName));
            }
        }

        private bool IsSameUserInfo(Uri targetUri)
        {
            // True when there are no settings, no authorization, or a blank user name.
            bool sourceUserInfoExists = (Settings == null || Settings.Authorization == null || string.IsNullOrWhiteSpace(Settings.Authorization.UserName));

            // Settings.Authorization is dereferenced here only when the line above found a user
            // name.
            string userInfo = sourceUserInfoExists ? null : (Settings.Authorization.Password.SecureValue.Length == 0 || string.IsNullOrEmpty(Settings.Authorization.UserName)) ?
                Settings.Authorization.UserName : // no password or no user name - use only user name
                string.Format("{0}:{1}", Settings.Authorization.UserName, Settings.Authorization.Password.Value); // use user name and password

            // Returns true when the target URI has no user info or the line above found no user
            // name. Otherwise the target's user info must equal "user" or "user:password" built
            // from the settings, so "bob:pw" matches only settings holding user "bob" with
            // password "pw".
            return string.IsNullOrEmpty(targetUri.UserInfo) || sourceUserInfoExists || (targetUri.UserInfo == userInfo);
        }

        /// <summary>
        /// Returns the full detailed listing text for any given path, not only this folder's;
        /// callers split it into lines.
        /// </summary>
        internal string GetDirectoryDetails(string path, CancellationToken? cancelToken)
        {
            FtpWebRequest request = FtpUtilities.CreateFTPWebRequest(path, WebRequestMethods.Ftp.ListDirectoryDetails, Settings);

            using (StreamReader sr = new StreamReader(FtpUtilities.GetResponseStream(request, cancelToken)))
            {
                return (sr != null) ? sr.ReadToEnd() : String.Empty;
            }
        }

        private bool DirectoryExists(string folder, CancellationToken? cancelToken)
        {
            #region Check if file

            // A path without a trailing slash could name a file, so if a file exists at that path,
            // the path is reported as not a folder.
            if (!folder.EndsWith("/"))
            {
                bool isFile = new Ftp_File(folder, Settings).Exists(cancelToken);

                if (isFile)
                {
                    return false;
                }
            }

            #endregion

            try
            {
                if (!folder.EndsWith("/"))
                {
                    // Appending the slash points the listing request at the directory itself.
                    folder = folder + @"/";
                }

                // The listing content is discarded; the success of the request alone means the
                // directory exists.
                FtpUtilities.GetResponseString(FtpUtilities.CreateFTPWebRequest(folder, WebRequestMethods.Ftp.ListDirectory, Settings), cancelToken);
                return true;
            }
            catch (WebException ex)
            {
                // A connection failure is rethrown; any other error means the directory doesn't exist
                if (ex.Status == WebExceptionStatus.ConnectFailure)
                {
                    throw;
                }

                return false;
            }
        }

        /// <summary>
        /// Asks the server for the modification time directly. Any failure, including a server that
        /// lacks the command, returns null instead of throwing.
        /// </summary>
        public DateTime? TryGetFileTimestamp(string path, CancellationToken? cancelToken)
        {
            try
            {
                FtpWebRequest request = FtpUtilities.CreateFTPWebRequest(path, WebRequestMethods.Ftp.GetDateTimestamp, Settings);

                FtpWebResponse response = FtpUtilities.SendFTPRequest(request, cancelToken);

                return response.LastModified;
            }
            catch
            {
            }

            return null;
        }

        private void Refresh(string path, CancellationToken? cancelToken)
        {
            // A missing folder leaves DirectoryInfo unset instead of throwing here.
            if (!Exists(cancelToken))
            {
                return;
            }

            // Find the last forward slash
            int lastSlashIndex = FullName.LastIndexOf('/');

            // Extract the item name
            string itemName = lastSlashIndex < 6 ? "" : FullName.Substring(lastSlashIndex + 1);

            Ftp_FolderInfo folderInfo = null;

            if (!string.IsNullOrEmpty(itemName))
            {
                // Trim the last forward slash
                string path1 = FullName.TrimEnd('/');

                // Go back one level to find the target directory info
                path1 = path1 + @"/..";
                {
                    // The parent is listed by appending "/.." to the trimmed path, and its entries
                    // are scanned for this folder's name.
                    FtpWebRequest request = FtpUtilities.CreateFTPWebRequest(path1, WebRequestMethods.Ftp.ListDirectoryDetails, Settings);
                    FtpWebResponse response = FtpUtilities.SendFTPRequest(request, cancelToken);
                    using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                    {
                        string dataLine = reader.ReadLine();

                        while (!string.IsNullOrEmpty(dataLine))
                        {
                            folderInfo = new Ftp_FolderInfo(dataLine);

                            // Entries of unknown listing style are skipped, and names are compared
                            // case-insensitively.
                            if (Style.Unknown != ((IFtp_FolderInfo)folderInfo).FtpStyle && string.Compare(itemName, folderInfo.Name, true) == 0)
                            {
                                // The FTP folder info class can't return the full path, so we set it here
                                folderInfo.FullName_Internal = FullName;

                                DateTime? fileTimestamp = null;

                                try
                                {
                                    // Reading LastWriteTime parses the listing's date text, which
                                    // can throw FormatException. The fallback asks the server for
                                    // the time, and if that fails too, the entry is kept without
                                    // setting a timestamp.
                                    fileTimestamp = folderInfo.LastWriteTime; //timestamp does not work well with local cultures
                                }
                                catch (FormatException)
                                {
                                    fileTimestamp = TryGetFileTimestamp(FullName, cancelToken); //try to better parse timestamp

                                    if (fileTimestamp.HasValue)
                                    {
                                        folderInfo.LastWriteTime_Internal = fileTimestamp.Value;
                                    }
                                }

                                // Stops at the first match. If no line matches, folderInfo still
                                // holds the last parsed entry, whose FullName is not assigned
                                // here.
                                break;
                            }

                            dataLine = reader.ReadLine();
                        }
                    }
                }
            }
            else
            {
                // A root has no parent listing to search, so an info built from an empty line
                // stands for it and is given only the full path.
                folderInfo = new Ftp_FolderInfo(string.Empty);

                // The FTP folder info class can't return the full path, so we set it here
                folderInfo.FullName_Internal = FullName;
            }

            // Throws when the parent listing produced no lines, leaving folderInfo null, or when
            // the retained entry has no full name.
            if (folderInfo == null || string.IsNullOrWhiteSpace(folderInfo.FullName))
            {
                throw new RepositoryFolderNotFoundException(Resources.Msg_Repository_DirectoryNotFound, FullName);
            }

            // Later DirectoryInfo reads return this object without sending another request.
            DirectoryInfo = folderInfo;
        }
        #endregion
    }
}
