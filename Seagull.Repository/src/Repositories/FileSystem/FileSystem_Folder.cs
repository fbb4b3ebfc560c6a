using System;
using System.IO;
using System.Collections.Specialized;

using Seagull.Drawing.Imaging;

using System.Drawing;
using System.Threading;
using Seagull.Repository.Exceptions;

namespace Seagull.Repository.Repositories.FileSystem
{
    /// <summary>
    /// Provides FileSystem folder specific values and methods
    /// </summary>
    class FileSystem_Folder : RepositoryFolder
    {
        FileSystem_DirectoryInfo _directoryInfo;

        Image _preview;
        /// <summary>
        /// These are the default preview color and size. A null _preview forces generation on the
        /// first call regardless of them.
        /// </summary>
        Color _lastPreviewColor = Color.FromArgb(112,112,112);
        Size _lastPreviewSize = new Size(400,400);

        /// <summary>
        /// Initialize a new instance of FileSystem_Folder
        /// </summary>
        /// <param name="name">Absolute path or name of the folder</param>
        /// <param name="settings">Repository instance settings</param>
        public FileSystem_Folder(string name, RepositorySettings settings):  base(name, settings) { Refresh(name); }

        /// <summary>
        /// Returns a collection of subfolders on of the current folder
        /// </summary>
        /// <returns></returns>
        public override RepositoryFolderCollection GetFolders(CancellationToken? cancelToken) {
            RepositoryFolderCollection result = new RepositoryFolderCollection();
            // Subfolders whose construction throws, for example because they cannot be listed, are
            // skipped silently.
            foreach (string folder in Directory.GetDirectories(this.FullName)) {
              try {
                result.Add(new FileSystem_Folder(folder, Settings));
              }
              catch {}
            }

            return result;
        }
        /// <summary>
        /// Returns a collection of files on of the current folder
        /// </summary>
        /// <returns></returns>
        public override RepositoryFileCollection GetFiles(IRepositoryFilter filter, CancellationToken? cancelToken) {
            bool hasFilter = !(filter == null);
            RepositoryFileCollection result = new RepositoryFileCollection();
            FileSystem_File file;
            // Unlike the pattern overload, a failure to build a file object here is not caught and
            // ends the listing.
            foreach (string f in Directory.GetFiles(this.FullName)) {
                file = new FileSystem_File(f, Settings);
                if (hasFilter) {
                    //  Apply filter
                    if (filter.IsMatch(file)) result.Add(file);
                } else result.Add(file);
            }
            return result;
        }

        public override RepositoryFileCollection GetFiles(CancellationToken? cancelToken)  {
            return this.GetFiles( String.Empty, cancelToken );
        }
        public override RepositoryFileCollection GetFiles(string searchPattern, CancellationToken? cancelToken) {
            RepositoryFileCollection result = new RepositoryFileCollection();
            String[] fileNames;
            // An empty or null pattern lists every file.
            if( String.IsNullOrEmpty(searchPattern) ) fileNames = Directory.GetFiles(this.FullName);
            else fileNames = Directory.GetFiles(this.FullName, searchPattern);
            FileSystem_File file;
            foreach (string f in fileNames) {
                try {
                    file = new FileSystem_File(f, Settings);
                    result.Add(file);
                }
                catch {}
            }
            return result;
        }

        /// <summary>
        /// Returns true if folder exists, false otherwise
        /// </summary>
        /// <returns></returns>
        public override bool Exists(CancellationToken? cancelToken) {
            return Directory.Exists(this.FullName);
        }

        /// <summary>
        /// Gets the folder info 
        /// </summary>
        public override RepositoryFolderInfo DirectoryInfo {
            get {
                if (this._directoryInfo == null) {
                    // The folder info is loaded lazily. It stays null if the folder does not
                    // exist.
                    this.Refresh(this.FullName);
                }
                return _directoryInfo;
            }
            internal set {
                // Values of any other info type are ignored.
                if (value != null && value is FileSystem_DirectoryInfo) {
                    _directoryInfo = (value as FileSystem_DirectoryInfo);
                }
            }
        }

        /// <summary>
        /// Creates the folder
        /// </summary>
        public override void Create() {
            Directory.CreateDirectory(RemoveFilePrefix(this.FullName));
        }

        /// <summary>
        /// Moves the folder to anopther location overwriting if the destination folder exists
        /// </summary>
        /// <param name="destination"></param>
        /// <param name="overwrite">If true , overwrite any existing folder, if false then the move fails if the folder exists</param>
        /// <param name="cancelToken"></param>
        public override void MoveTo(string destination, bool overwrite, CancellationToken? cancelToken) {
            destination = RemoveFilePrefix( destination );

            // With overwrite set, the existing destination and all its contents are removed before
            // the move.
            if (overwrite && Directory.Exists(destination)) {
                Directory.Delete(destination, true);
            }

            Directory.Move(this.FullName, destination);

            // FullName, Name and the cached info now follow the new location.
            this.Refresh(destination);
        }

        /// <summary>
        /// Deletes the current folder (support recursive parameter)
        /// </summary>
        /// <param name="recursive"></param>
        public override void Delete(bool recursive) {
            // When recursive is false, deleting a folder that still has contents throws.
            Directory.Delete( RemoveFilePrefix( this.FullName ), recursive ); 
        }

        /// <summary>
        /// Returns the permission flags for the current folder (attempts to read and write the folder)
        /// </summary>
        /// <returns></returns>
        public override RepositoryItemPermissions GetPermissions(CancellationToken? cancelToken) {
            if (!Directory.Exists(this.FullName)) {
                throw new Seagull.Repository.Exceptions.RepositoryFolderNotFoundException(Properties.Resources.Msg_Repository_FolderNotFound, this.FullName);
            }

            RepositoryItemPermissions result = RepositoryItemPermissions.None;

            // A random name not currently present is used, so the probe does not overwrite a real
            // file.
            string tempFileName = GetTempFileName(RemoveFilePrefix(this.FullName));

            if (cancelToken.HasValue && cancelToken.Value.IsCancellationRequested) return RepositoryItemPermissions.None;

            FileStream fsTest = null;
            try {
                // CreateNew fails if the name appeared in the meantime, and that failure is
                // counted as no write access.
                fsTest = File.Open(tempFileName, FileMode.CreateNew, FileAccess.Write, FileShare.None);
                fsTest.WriteByte(0x7b);
                fsTest.Close();

                // Cancellation after a successful write still returns None, not partial results.
                if (cancelToken.HasValue && cancelToken.Value.IsCancellationRequested) return RepositoryItemPermissions.None;
                result |= RepositoryItemPermissions.Write;
            } catch {
            } finally {
                // The probe file is deleted only if the stream was opened. A failure to delete it
                // is ignored.
                if (fsTest != null) {
                    fsTest.Close();
                    try {
                        File.Delete(tempFileName);
                    } catch {}
                    fsTest = null;
                }
            }

            try {
                // Read access is taken to mean that the folder can be listed.
                Directory.GetFiles(this.FullName);

                if (cancelToken.HasValue && cancelToken.Value.IsCancellationRequested) return RepositoryItemPermissions.None;
                result |= RepositoryItemPermissions.Read;
            } catch {}

            return result;
        }

        /// <summary>
        /// Returns the preview for this folder
        /// </summary>
        /// <param name="thumbnailSize">Thumbnail size</param>
        /// <param name="backgroundColor">Thumbnail background color</param>
        /// <returns></returns>
        public override System.Drawing.Image GetPreview(System.Drawing.Size thumbnailSize, System.Drawing.Color backgroundColor) {
            //  Only re-generate the preview if the folder has changed or
            // the desired preview has a different size than the current preview
            if (_preview == null || _lastPreviewColor != backgroundColor || _lastPreviewSize != thumbnailSize) {
                // The old preview is disposed before the new one is built. If Create returns null,
                // this call returns null and the next call tries again.
                if (_preview != null) {
                    _preview.Dispose();
                    _preview = null;
                }
                // Only files matching "*.btw" are used, and at most the first three, in the order
                // the file system returns them.
                string[] pictures = Directory.GetFiles(this.FullName, "*.btw");
                StringCollection filesToThumbnail = new StringCollection();
                int i;
                //  Provide a up to three preview pictures
                for (i = 0; i < 3 && i < pictures.Length; i++) {
                    filesToThumbnail.Add(pictures[i]);
                }
                Image result = Thumbnail.Create(filesToThumbnail, backgroundColor, thumbnailSize, new RepositoryThumbnailGenerator());
                // Color and size are remembered only after a preview was actually produced.
                if (result != null) {
                    _preview = result;
                    _lastPreviewColor = backgroundColor;
                    _lastPreviewSize = thumbnailSize;
                }
            }
            return _preview;
        }
        /// <summary>
        /// Release managed resources
        /// </summary>
        public override void CleanUp() {
            if (_preview != null) {
                _preview.Dispose();
                _preview = null;
            }
        }

        void Refresh(string newFolderName) {
            // The cached preview belongs to the old folder state and is disposed first.
            this.CleanUp();
            this.FullName = System.IO.Path.GetFullPath(newFolderName);
            // A mapped drive letter is replaced by its UNC form, so FullName may differ from the
            // path that was passed in.
            this.FullName = Helpers.MappedDriveResolver.ResolveToUNC(this.FullName);
            if (Directory.Exists(this.FullName)) {
                DirectoryInfo info = new DirectoryInfo(this.FullName);
                info.Refresh();
                this.Name = info.Name;
                if (_directoryInfo == null) {
                    _directoryInfo = new FileSystem_DirectoryInfo(info);
                } else {
                    _directoryInfo.UpdateDirectoryInfo(info);
                }
                // The listing result is discarded. The call throws when the folder cannot be
                // listed, which makes construction fail for such folders.
                Directory.GetDirectories( this.FullName );
            }
        }

        static string GetTempFileName(string folderName) {
            string tempFileName;
            do {
                tempFileName =System.IO.Path.Combine(folderName, System.IO.Path.GetRandomFileName());
                // The name is cut to 259 characters to stay under the 260-character path limit,
                // and the loop repeats until the name is unused.
                if (tempFileName.Length >= 260) tempFileName = tempFileName.Substring(0, 259);
            } while (System.IO.File.Exists(tempFileName));
            return tempFileName;
        }

        /// <summary>
        /// Removes file prefix from path if present, the original string otherwise.
        /// </summary>
        /// <param name="path">The path to use</param>
        /// <returns>A copy of <paramref name="path"/> without the file prefix: <paramref name="path"/> otherwise</returns>
        static string RemoveFilePrefix(string path) {
            if ( path.StartsWith( "file://", StringComparison.InvariantCultureIgnoreCase ) )
                return path.Substring( Path.SYSTEM_FILE_URI_PREFIX.Length );
            else return path; 
        }
    }

}
