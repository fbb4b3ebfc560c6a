/*
 * Represents one file on a local or network file system and does all disk work through a resolved
 * path: the shortcut's target for .lnk names, otherwise the full path with mapped drives passed
 * through ResolveToUNC. ChangeName sets that path along with FullName and Name, and Init fills the
 * cached file info and hidden flag from disk, throwing when the file is missing. Refresh sets the
 * Reset flag, which makes the preview, comment and hidden flag reload on their next read. The
 * preview is also rebuilt whenever a different size or background color is asked for. Reads and
 * writes given a cancellation token run asynchronously and wait on either completion or the token.
 */
using System;
using System.Text;
using System.IO;
using Seagull.Repository.Interfaces;
using System.ComponentModel;
using System.Threading;
using Seagull.Repository.Properties;
using System.Runtime.InteropServices;
using Seagull.Drawing.Imaging;
using Seagull.Framework.Utility;
using Seagull.Repository.Exceptions;
using Seagull.Repository.Helpers;
using Seagull.Framework.Extensions;

namespace Seagull.Repository.Repositories.FileSystem
{
    internal class FileSystem_File : RepositoryFile
    {
        #region FileInfo properties

        private const string PropertyLastWriteTime = "LastWriteTime";
        private const string PropertyCreationTime = "CreationTime";
        private const string PropertyLastAccessTime = "LastAccessTime";
        private const string PropertyLength = "Length";

        #endregion

        /// <summary>
        /// Cached preview owned by this object; it is disposed when GetPreview replaces it and when
        /// CleanUp runs.
        /// </summary>
        private System.Drawing.Image _preview;
        /// <summary>
        /// Color and size the cached preview was last built for; a call with other values rebuilds
        /// it.
        /// </summary>
        private System.Drawing.Color _lastPreviewColor = System.Drawing.Color.FromArgb(112, 112, 112);
        private System.Drawing.Size _lastPreviewSize = new System.Drawing.Size(400, 400);
        /// <summary>
        /// Cached comment, where null means not yet read; files other than .btw cache an empty
        /// string, so they are not read again until Reset is set.
        /// </summary>
        private string _comment;

        /// <summary>
        /// Write handle opened with no sharing, held from Lock until Unlock closes it.
        /// </summary>
        private System.IO.FileStream _lockTokenFileStream;
        /// <summary>
        /// Path used for every disk operation and returned as TargetName; only ChangeName assigns
        /// it.
        /// </summary>
        private string _realFileName = String.Empty;
        /// <summary>
        /// Created by the first Init and updated in place afterward, so callers holding the object
        /// see refreshed values.
        /// </summary>
        private FileSystem_FileInfo _fileInfo;
        /// <summary>
        /// Stays false until Init runs, because the constructor only sets names.
        /// </summary>
        private bool _hidden;

        public FileSystem_File(string name, RepositorySettings settings)
            : base(name, settings)
        {
            // No file info is read here, so a missing file goes unnoticed until Init runs.
            ChangeName(name);
        }

        public override string TargetName
        {
            get { return _realFileName; }
        }

        public override System.Drawing.Image GetPreview(System.Drawing.Size thumbnailSize, System.Drawing.Color backgroundColor)
        {
            // The cached preview is reused only when Reset is clear and both size and color match
            // the last build; otherwise the old image is disposed before a new one is made.
            if (_preview == null || this.Reset ||
                (_lastPreviewColor != backgroundColor) || (_lastPreviewSize != thumbnailSize))
            {
                if (_preview != null)
                {
                    _preview.Dispose();
                    _preview = null;
                }

                // The extension checks below ignore case, so .BTW and .btxml also take the
                // BarTender branch.
                string extension = System.IO.Path.GetExtension(_realFileName);
                // BarTender file
                if (extension.Equals(".btw", StringComparison.CurrentCultureIgnoreCase) ||
                    extension.Equals(".btbat", StringComparison.CurrentCultureIgnoreCase) ||
                    extension.Equals(".BtXml", StringComparison.CurrentCultureIgnoreCase) )
                {
                    Seagull.Drawing.Imaging.Thumbnail.FileType documentType = Seagull.Drawing.Imaging.Thumbnail.FileType.None;
                    // Lower-casing lets .BtXml match its case; .btw has no case and keeps
                    // FileType.None.
                    switch (extension.ToLower())
                    {
                        case ".btbat":
                            documentType = Seagull.Drawing.Imaging.Thumbnail.FileType.BarTenderBatch;
                            break;
                        case ".btxml":
                            documentType = Seagull.Drawing.Imaging.Thumbnail.FileType.BarTenderDataExport;
                            break;
                    }

                    _preview = Seagull.Drawing.Imaging.Thumbnail.Create(_realFileName, documentType, backgroundColor, thumbnailSize,
                                                                        new RepositoryThumbnailGenerator());
                    // A null result becomes a plain exception, thrown before the recorded size,
                    // color and Reset are updated, so the next call tries again.
                    if (_preview == null)
                    {
                        throw new Exception();
                    }
                }
                else
                {
                    // See if the file is an image
                    try
                    {
                        // Don't use Image.FromFile because it will keep original file opened until application terminated. 
                        using (System.Drawing.Bitmap original = new System.Drawing.Bitmap(_realFileName))
                        {
                            // Fit to the width first and keep the aspect ratio: an 800x600 image
                            // in a 400x400 box gives width 400 and height 600*400/800 = 300, which
                            // fits.
                            int width = thumbnailSize.Width;
                            int height = (original.Height * thumbnailSize.Width) / original.Width;

                            // If the result is too tall, fit to the height instead: a 600x1200
                            // image gives height 800 above, so width becomes 600*400/1200 = 200
                            // and height becomes 400.
                            if (height > thumbnailSize.Height)
                            {
                                width = (original.Width * thumbnailSize.Height) / original.Height;
                                height = thumbnailSize.Height;
                            }

                            // Create a new bitmap and draw the new image on it.
                            System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(thumbnailSize.Width, thumbnailSize.Height);
                            using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(bitmap))
                            {
                                // Draw the image on a canvas of the specified size with the background color.
                                g.FillRectangle(new System.Drawing.SolidBrush(backgroundColor), g.ClipBounds);

                                // Work out where to draw on top of the background (i.e. so the image is centred)
                                int left = (thumbnailSize.Width - width) / 2;
                                int top = (thumbnailSize.Height - height) / 2;

                                // For the 800x600 example the rectangle is (0, 50, 400, 300); for
                                // the 600x1200 example it is (100, 0, 200, 400).
                                System.Drawing.Rectangle destinationRectangle =
                                    new System.Drawing.Rectangle(left, top, width, height);
                                g.DrawImage(original, destinationRectangle);
                            }

                            // _preview is assigned only after drawing finishes, so an exception
                            // anywhere above leaves it null and the catch hands over to
                            // ThumbnailCreator.
                            _preview = bitmap;
                        }
                    }
                    catch
                    {
                        // Not an image that can be loaded as a bitmap
                    }

                    if (_preview == null)
                    {
                        // Use the ThumbnailCreator for the preview of other files
                        Seagull.Librarian.Core.ThumbnailCreator thumbnailCreator = new Seagull.Librarian.Core.ThumbnailCreator { DesiredSize = thumbnailSize };
                        // An exception from GetThumbnail propagates, as does the
                        // BtThumbnailException below when it returns null; in both cases the
                        // recorded size, color and Reset stay as they were.
                        System.Drawing.Image thumbnail = thumbnailCreator.GetThumbnail(_realFileName);
                        if (thumbnail != null)
                        {
                            _preview = thumbnail;
                        }
                        else
                        {
                            throw new BtThumbnailException();
                        }
                    }
                }

                // These are recorded only after a preview was built, so a failed build is retried
                // on the next call.
                _lastPreviewColor = backgroundColor;
                _lastPreviewSize = thumbnailSize;

                // Reset is shared with Comment and Hidden, so clearing it here also stops Hidden,
                // and an already cached Comment, from reloading until the next Refresh.
                Reset = false;
            }
            return _preview;
        }

        // Get the comment
        public override string Comment
        {
            get
            {
                // The comment loads when it was never read or when Reset is set; the refresh runs
                // before the checks below so the file info is current.
                if (_comment == null || Reset)
                {
                    Refresh();
                    // A missing file, or a full path longer than 260 characters, ends the read
                    // with an exception before any parsing.
                    if (!File.Exists(_realFileName))
                    {
                        throw new RepositoryFileNotFoundException(string.Format(Resources.Msg_FileSystem_FileNotFound,
                                                                                 this.FullName));
                    }
                    if (System.IO.Path.GetFullPath(_realFileName).Length > 260)
                    {
                        throw new PathTooLongException();
                    }
                    // BarTender file
                    if (System.IO.Path.GetExtension(_realFileName).Equals(".btw", StringComparison.CurrentCultureIgnoreCase))
                    {
                        // Only .btw files have a comment read through BtThumbnail; every other
                        // extension caches an empty string.
                        try
                        {
                            BtThumbnail thumbnail = new BtThumbnail(_realFileName);
                            _comment = thumbnail.Comment;
                        }
                        catch (BtThumbnailException)
                        {
                            // BtThumbnailException passes through unchanged; any other failure is
                            // wrapped in a RepositoryException with the cause attached.
                            throw;
                        }
                        catch (Exception e)
                        {
                            string errMsg = "Unable to retrieve label comment. There are several possible reasons: /n1) The label format file is not a BarTender label format file or is corrupt. /n2) Access to the label format file is denied.";
                            throw new RepositoryException(errMsg, e);
                        }
                    }
                    else
                    {
                        _comment = string.Empty;
                    }
                }
                return _comment;
            }
        }

        public override RepositoryFileInfo FileInfo
        {
            get
            {
                // Loaded lazily on first access; later reads return the same object, which is
                // refreshed in place whenever Init runs.
                if (_fileInfo == null)
                {
                    Init(_realFileName);
                }
                return _fileInfo;
            }
            internal set
            {
                // Null and any other RepositoryFileInfo type are ignored, and the current info is
                // kept.
                if (value is FileSystem_FileInfo)
                {
                    _fileInfo = value as FileSystem_FileInfo;
                }
            }
        }

        //
        // Gets or sets whether the file is hidden
        //
        public override bool Hidden
        {
            get
            {
                // Re-read from disk only when Reset is set; otherwise this returns the value Init
                // last stored, or false if Init never ran.
                if (Reset)
                {
                    Init(_realFileName);
                }
                return _hidden;
            }
            internal set
            {
                _hidden = value;
            }
        }

        // Get the file permissions
        public override RepositoryItemPermissions GetPermissions(CancellationToken? cancelToken)
        {
            RepositoryItemPermissions permissions = RepositoryItemPermissions.None;

            // Cancellation between the disk steps returns None instead of throwing, so None can
            // mean either cancelled or no rights.
            if (cancelToken.HasValue && cancelToken.Value.IsCancellationRequested)
            {
                return RepositoryItemPermissions.None;
            }

            if (!File.Exists(_realFileName))
            {
                throw new RepositoryFileNotFoundException(Resources.Msg_FileSystem_FileNotFound, _realFileName);
            }
            if (cancelToken.HasValue && cancelToken.Value.IsCancellationRequested)
            {
                return RepositoryItemPermissions.None;
            }

            // Rights combine as flags: a readable file that cannot be written yields Read alone,
            // and one with both yields Read | Write.
            Seagull.Repository.Helpers.FileSecurityRights rights = new Seagull.Repository.Helpers.FileSecurityRights(_realFileName);

            if (rights.CanRead())
            {
                permissions |= RepositoryItemPermissions.Read;
            }

            if (cancelToken.HasValue && cancelToken.Value.IsCancellationRequested)
            {
                return RepositoryItemPermissions.None;
            }
            if (rights.CanWrite())
            {
                permissions |= RepositoryItemPermissions.Write;
            }
            return permissions;
        }

        public override bool Exists(CancellationToken? cancelToken)
        {
            // The token is not consulted; this is a single existence check on the resolved path.
            return File.Exists(_realFileName);
        }

        public override void Refresh(CancellationToken? cancelToken)
        {
            // Reset stays set after Init, so the next GetPreview and Comment reads rebuild their
            // cached values.
            Reset = true;
            Init(_realFileName);
        }

        private void Init(string fileName)
        {
            if (String.IsNullOrEmpty(fileName))
            {
                throw new ArgumentException("Filename can not be empty");
            }
            // Existence and attributes are read through the UNC form of the name, while the
            // not-found message reports the name as passed in.
            string real = MappedDriveResolver.ResolveToUNC(fileName);

            if (File.Exists(real))
            {
                System.IO.FileInfo fileInfo = new System.IO.FileInfo(real);
                fileInfo.Refresh();
                // The existing info object is updated in place rather than replaced, so references
                // held by callers stay valid.
                if (_fileInfo == null)
                {
                    _fileInfo = new FileSystem_FileInfo(fileInfo);
                }
                else
                {
                    _fileInfo.UpdateFileInfo(fileInfo);
                }

                System.IO.FileAttributes attributes = System.IO.File.GetAttributes(real);
                // Init is where the flag is read from disk; the internal setter also lets other
                // repository code set it.
                Hidden = (attributes & FileAttributes.Hidden) == FileAttributes.Hidden;
            }
            else
            {
                throw new RepositoryFileNotFoundException(Resources.Msg_FileSystem_FileNotFound, fileName);
            }
        }

        public override void CleanUp()
        {
            // Frees only the cached preview; a handle held by Lock is released by Unlock, not
            // here.
            if (_preview != null)
            {
                _preview.Dispose();
                _preview = null;
            }
        }

        public override byte[] ReadAllBytes(CancellationToken? cancelToken)
        {
            // Size is read afresh from disk, and the cast truncates files of 2 GB or more. Empty
            // files return null, not an empty array.
            Init(_realFileName);
            int length = FileInfo != null ? (int)FileInfo.Length : -1;
            if (length <= 0)
            {
                return null;
            }

            byte[] buf = new byte[length];
            using (FileStream fs = new FileStream(_realFileName, FileMode.Open, FileAccess.Read))
            {
                // With a token, the read runs asynchronously and the thread waits for whichever
                // signals first, the read or the cancellation; on cancellation the exception skips
                // EndRead and the using block closes the stream.
                if (cancelToken.HasValue)
                {
                    IAsyncResult aResult = fs.BeginRead(buf, 0, length, null, null);
                    WaitHandle[] waitHandles = new WaitHandle[] { aResult.AsyncWaitHandle, cancelToken.Value.WaitHandle };
                    WaitHandle.WaitAny(waitHandles);
                    cancelToken.Value.ThrowIfCancellationRequested();
                    fs.EndRead(aResult);
                }
                else
                {
                    fs.Read(buf, 0, length);
                }
            }
            return buf;
        }

        /// <summary>
        /// Async read text from file
        /// </summary>
        private delegate string AsyncTextReaderDelegate();

        public override string ReadAllText(Encoding encoding, CancellationToken? cancelToken, bool shareRead)
        {
            if (encoding == null)
            {
                throw new ArgumentNullException("encoding");
            }
            string text;
            // With shareRead true, other readers may open the file meanwhile; with false, any
            // other open fails until the read ends.
            using (FileStream fs = new FileStream(_realFileName, FileMode.Open, FileAccess.Read, shareRead ? FileShare.Read : FileShare.None))
            {
                // Disposing the StreamReader also closes fs, and the outer using then disposes it
                // again without effect.
                AsyncTextReaderDelegate del = () =>
                                                  {
                                                      using (TextReader tr = new StreamReader(fs, encoding))
                                                      {
                                                          return tr.ReadToEnd();
                                                      }
                                                  };
                if (cancelToken.HasValue)
                {
                    // The delegate runs on a thread-pool thread; if the token fires first, the
                    // method throws without waiting for EndInvoke.
                    IAsyncResult aResult = del.BeginInvoke(null, null);
                    WaitHandle[] waitHandles = new WaitHandle[] { aResult.AsyncWaitHandle, cancelToken.Value.WaitHandle };
                    WaitHandle.WaitAny(waitHandles);
                    cancelToken.Value.ThrowIfCancellationRequested();
                    text = del.EndInvoke(aResult);
                }
                else
                {
                    text = del.Invoke();
                }
            }
            return text;
        }

        public override string Rename(string newFileName, System.Threading.CancellationToken? cancelToken)
        {
            if (IsLinkedFile(newFileName))
            {
                throw new RepositoryException(Resources.Msg_Librarian_CannotRenameLinkedFile, newFileName);
            }
            string currentDirectoryName = Path.GetDirectory(_realFileName);
            string newFileDirectoryName = Path.GetDirectory(newFileName);
            // A bare name is placed in the current folder, so renaming C:\labels\a.btw to b.btw
            // targets C:\labels\b.btw; a path in another folder, compared ignoring case, is
            // refused, so Rename never moves a file between folders.
            if (String.IsNullOrEmpty(newFileDirectoryName))
            {
                newFileName = Path.Combine(currentDirectoryName, newFileName);
            }
            else if (string.Compare(currentDirectoryName, newFileDirectoryName, true) != 0)
            {
                throw new RepositoryException(Resources.Msg_FileSystem_CannotRenameDifferentFolders, this._realFileName, newFileName);
            }
            // The move passes overwrite as false, and MoveTo itself calls ChangeName and Refresh
            // once the file has moved.
            this.MoveTo(newFileName, false, cancelToken);
            this.ChangeName(newFileName);
            this.Refresh();
            return this.FullName;
        }

        public override RepositoryFile CopyTo(string destination, bool overwrite, CancellationToken? cancelToken)
        {
            // A file: destination is turned into its local path, as RepositoryFile.FromPath does.
            if (Seagull.Repository.Path.HasFilePrefix(destination)) destination = new Uri(destination).LocalPath;
            if (IsLinkedFile(destination))
            {
                throw new RepositoryException(Resources.Msg_Librarian_CannotCopyToLinkedFile, destination);
            }

            // GetFullPath resolves against the process current directory, so the directory is
            // pointed at the source file's folder during the call and restored in finally; from
            // C:\labels, a destination of ..\backup\a.btw becomes C:\backup\a.btw.
            string currentDir = System.IO.Directory.GetCurrentDirectory();

            System.IO.Directory.SetCurrentDirectory(System.IO.Path.GetDirectoryName(_realFileName));
            try
            {
                destination = System.IO.Path.GetFullPath(destination);
                if (!FileUtility.CopyFileEx(_realFileName, destination, overwrite, cancelToken))
                {
                    // Only a nonzero last Win32 error code raises an exception here.
                    ThrowIfWin32Error();
                }
            }
            finally
            {
                // Restore current directory
                System.IO.Directory.SetCurrentDirectory(currentDir);
            }

            // The returned object for the copy has its names set but no file info read yet.
            return new FileSystem_File(destination, this.Settings);
        }

        public override void MoveTo(string destination, bool overwrite, CancellationToken? cancelToken)
        {
            // A file: destination is turned into its local path, as RepositoryFile.FromPath does.
            if (Seagull.Repository.Path.HasFilePrefix(destination)) destination = new Uri(destination).LocalPath;
            if (IsLinkedFile(destination))
            {
                throw new RepositoryException(Resources.Msg_Librarian_CannotMoveToLinkedFile, destination);
            }
            string currentDir = System.IO.Directory.GetCurrentDirectory();
            // As in CopyTo, the current directory is the source file's folder for the duration of
            // the move.
            System.IO.Directory.SetCurrentDirectory(System.IO.Path.GetDirectoryName(_realFileName));
            try
            {
                if (!FileUtility.MoveFileEx(_realFileName, destination, overwrite, cancelToken))
                {
                    ThrowIfWin32Error();
                }
                // The name changes only after a successful move; the later Refresh runs after the
                // directory is restored and reads the file at its new path.
                ChangeName(destination);
            }
            finally
            {
                System.IO.Directory.SetCurrentDirectory(currentDir);
            }
            Refresh();
        }

        public override void Delete(System.Threading.CancellationToken? cancelToken)
        {
            // For a shortcut, the .lnk file at FullName is removed and its target is left in
            // place; other files are deleted through their resolved path.
            if (IsLinkedFile(FullName))
            {
                System.IO.File.Delete(FullName);
            }
            else
            {
                System.IO.File.Delete(_realFileName);
            }
        }

        public override bool Lock()
        {
            try
            {
                // Releasing any earlier handle first lets this object lock the same file again
                // instead of failing on its own handle.
                this.Unlock();
                // OpenOrCreate creates an empty file when none exists, and FileShare.None keeps
                // other opens out while the handle is held.
                _lockTokenFileStream = System.IO.File.Open(_realFileName, System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.Write, System.IO.FileShare.None);
            }
            catch
            {
                // File locked out, do nothing
            }

            // Any failure to open leaves the field null, so the result is false.
            return (_lockTokenFileStream != null);
        }

        public override void Unlock()
        {
            if (_lockTokenFileStream != null)
            {
                _lockTokenFileStream.Close();
                _lockTokenFileStream = null;
            }
        }

        private void SaveText(string data, Encoding encoding, CancellationToken? cancelToken, FileMode mode)
        {
            if (encoding == null)
            {
                throw new ArgumentNullException("encoding");
            }
            Action saveFunc = () =>
                                  {
                                      // FileShare.None keeps other handles out during the write;
                                      // Create truncates an existing file, Append writes at its
                                      // end, and either mode creates a missing file.
                                      using (FileStream fs = new FileStream(_realFileName, mode, FileAccess.Write, FileShare.None))
                                      {
                                          using (TextWriter tw = new StreamWriter(fs, encoding))
                                          {
                                              tw.Write(data);
                                          }
                                      }
                                  };
            // Same wait pattern as ReadAllText: a cancellation throws at once, without waiting for
            // the write to finish.
            if (cancelToken.HasValue)
            {
                IAsyncResult aResult = saveFunc.BeginInvoke(null, null);
                WaitHandle[] waitHandles = new WaitHandle[] { aResult.AsyncWaitHandle, cancelToken.Value.WaitHandle };
                WaitHandle.WaitAny(waitHandles);
                cancelToken.Value.ThrowIfCancellationRequested();
                saveFunc.EndInvoke(aResult);
            }
            else
            {
                saveFunc.Invoke();
            }
        }

        private void SaveBytes(byte[] data, CancellationToken? cancelToken, FileMode mode)
        {
            Action saveAction = () =>
                                    {
                                        using (FileStream fs = new FileStream(_realFileName, mode, FileAccess.Write,
                                                                              FileShare.None))
                                        {
                                            fs.Write(data, 0, data.Length);
                                        }
                                    };
            // Same cancellation handling as SaveText.
            if (cancelToken.HasValue)
            {
                IAsyncResult aResult = saveAction.BeginInvoke(null, null);
                WaitHandle[] waitHandles = new WaitHandle[] { aResult.AsyncWaitHandle, cancelToken.Value.WaitHandle };
                WaitHandle.WaitAny(waitHandles);
                cancelToken.Value.ThrowIfCancellationRequested();
                saveAction.EndInvoke(aResult);
            }
            else
            {
                saveAction.Invoke();
            }
        }

        public override void WriteAllText(string data, Encoding encoding, CancellationToken? token)
        {
            SaveText(data, encoding, token, FileMode.Create);
        }

        public override void WriteAllBytes(byte[] data, CancellationToken? token)
        {
            SaveBytes(data, token, FileMode.Create);
        }

        public override void AppendText(string data, Encoding encoding, CancellationToken? token)
        {
            SaveText(data, encoding, token, FileMode.Append);
        }

        public override void AppendBytes(byte[] data, CancellationToken? token)
        {
            SaveBytes(data, token, FileMode.Append);
        }

        public override string CreateNextSerializedSuffixFile(ref int serializedSuffix, CancellationToken? cancelToken)
        {
            string originalPath = _realFileName;
            string pathDirectory = System.IO.Path.GetDirectoryName(originalPath);
            string fileExtension = System.IO.Path.GetExtension(originalPath);
            string fileNameWithoutExtension = System.IO.Path.GetFileNameWithoutExtension(originalPath);
            string fileName = fileNameWithoutExtension;
            // Names are built with a backslash separator: for C:\labels\a.btw the first try is
            // that path itself, then a(1).btw, a(2).btw and so on.
            string fileTempName = string.Format("{0}\\{1}{2}", pathDirectory, fileName, fileExtension);
            FileStream outfile = null;
            try
            {
                do
                {
                    try
                    {
                        // CreateNew fails when the name is taken, so creating the file also serves
                        // as the existence test, with no gap between check and create.
                        outfile = new FileStream(fileTempName, FileMode.CreateNew, FileAccess.Write, FileShare.None);
                    }
                    catch (IOException ioException)
                    {
                        if (ioException.IsFileLockedOut() || ioException.FileExists())
                        {
                            // The counter is incremented before use and passed by ref: starting
                            // from 0 the first retry is a(1), starting from 4 it is a(5), and the
                            // caller gets back the last number tried.
                            fileName = string.Format("{0}({1})", fileNameWithoutExtension, ++serializedSuffix);
                            fileTempName = string.Format("{0}\\{1}{2}", pathDirectory, fileName, fileExtension);
                        }
                        else
                        {
                            // Any other IOException leaves the loop by being rethrown.
                            throw;
                        }
                    }

                    if (cancelToken.HasValue)
                    {
                        cancelToken.Value.ThrowIfCancellationRequested();
                    }
                } while (outfile == null);
                // The new empty file is closed in finally but stays on disk, reserving the
                // returned name.
                return outfile.Name;
            }
            finally
            {
                if (outfile != null) outfile.Close();
            }
        }

        private void ThrowIfWin32Error()
        {
            // Marshal.GetLastWin32Error returns the code saved by the last P/Invoke call made with
            // SetLastError on this thread; zero means none was recorded and nothing is thrown.
            int error = Marshal.GetLastWin32Error();
            if (error != 0)
            {
                throw new Win32Exception(error);
            }
        }

        private void ChangeName(string newFileName)
        {
            // FullName and Name keep the name as given, so a shortcut is listed under its .lnk
            // path while _realFileName points at its target.
            FullName = System.IO.Path.GetFullPath(newFileName);
            Name = System.IO.Path.GetFileName(newFileName);
            if (IsLinkedFile(newFileName))
            {
                _realFileName = SystemShortCut.GetRealFilePath(newFileName);
            }
            else
            {
                // Names that are not shortcuts pass through ResolveToUNC before GetFullPath, so
                // _realFileName can differ from FullName.
                _realFileName = System.IO.Path.GetFullPath(MappedDriveResolver.ResolveToUNC(newFileName));
            }
        }

        private static bool IsLinkedFile(string fileName)
        {
            // The comparison ignores case, so .LNK also counts; only the extension is checked,
            // never the file's contents.
            return string.Compare(System.IO.Path.GetExtension(fileName), ".lnk", true) == 0;
        }

        private static string RemoveFilePrefix(string path)
        {
            if (Path.HasFilePrefix(path))
                return path.Substring("file://".Length);
            return path;
        }
    }
}
