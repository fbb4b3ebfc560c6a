using Seagull.BarTender.Print;
using Seagull.Librarian.Core;
using Seagull.Repository;
using Seagull.Web.BarTender.Librarian;
using System;
using System.Drawing;
using System.Web;

namespace Seagull.Web.BarTender.PrintPortal
{
    /// <summary>
    /// One file or folder entry in the repository browser. It holds display data and builds or
    /// reuses cached thumbnail images.
    /// </summary>
    public class RepositoryBrowserItem
    {
        public String FileName { get; set; }
        public String DisplayName { get; set; }
        public String RootFolderName { get; set; }
        public String RelativePath { get; set; }
        public String FileSize { get; set; }
        public String Comments { get; set; }
        public bool IsFolder { get; set; }
        public bool IsRepositoryRoot { get; set; }
        public bool IsNetworkShare
        {
            get
            {
                // Leading spaces are trimmed so a UNC path with spaces in front still counts as a
                // network share.
                return !String.IsNullOrEmpty(FileName) && FileName.Trim().StartsWith(@"\\");
            }
        }
        public DateTime ModifiedDate { get; set; }
        public bool DateValid { get; set; }

        // Files and Folders
        public bool FileFolderCountValid { get; set; }
        public Int32 FileCount { get; set; }
        public Int32 FolderCount { get; set; }
        public String FileFolderCountTooltipString { get; set; }

        // These are to keep track of whether we've already calculated the thumbnail path or not
        private string _absoluteThumbnailFolder;
        private string _absoluteThumbnailPath;
        private string _relativeThumbnailFolder;
        private string _thumbnailFileName;

        // This is just so we can actually do stuff with files/folders/etc
        private RepositoryItem _repositoryItem;

        // Constructor from a RepositoryFolder
        public RepositoryBrowserItem(RepositoryFolder folder, string rootFolderName, Int32 fileCount, Int32 folderCount, string fullThumbnailFolder, string relativeThumbnailFolder)
        {
            _repositoryItem = folder;

            IsFolder = true;
            IsRepositoryRoot = false;
            RootFolderName = rootFolderName;
            FileName = folder.FullName;
            Comments = string.Empty;
            DisplayName = folder.Name;
            FileSize = string.Empty;
            // A count of zero files and zero folders is treated as unknown, so no tooltip is set
            // and the tooltip string stays null.
            FileFolderCountValid = (fileCount != 0 || folderCount != 0);
            FileCount = fileCount;
            FolderCount = folderCount;

            if (FileFolderCountValid)
            {
                if (fileCount > 0 && folderCount > 0)
                    FileFolderCountTooltipString = String.Format(Properties.Resources.Contents_FilesAndFolders, fileCount, folderCount);
                else if (fileCount > 0)
                    FileFolderCountTooltipString = String.Format(Properties.Resources.Contents_Files, fileCount);
                else if (folderCount > 0)
                    FileFolderCountTooltipString = String.Format(Properties.Resources.Contents_Folders, folderCount);
            }

            _absoluteThumbnailFolder = fullThumbnailFolder;
            _relativeThumbnailFolder = relativeThumbnailFolder;

            // Set the date modified
            if (folder.DirectoryInfo != null)
            {
                try
                {
                    // The local UTC time is converted to local time. When local access is not
                    // supported, the item's own LastWriteTime is used.
                    if (folder.DirectoryInfo.Local.Supported)
                        ModifiedDate = folder.DirectoryInfo.Local.LastWriteTimeUtc.ToLocalTime();
                    else
                        ModifiedDate = folder.DirectoryInfo.LastWriteTime;

                    DateValid = true;
                }
                catch (Exception ex)
                {
                    Log.Info("Could not get creation time on folder {0}. Error: {1}", FileName, ex.Message);
                    // When the date cannot be read, ModifiedDate is set to now and DateValid is
                    // false, so callers must check DateValid before showing it.
                    ModifiedDate = DateTime.Now;
                    DateValid = false;
                }
            }
            else
            {
                Log.Info("Could not get creation time on folder {0}", FileName);
                ModifiedDate = DateTime.Now;
                DateValid = false;
            }
        }

        // Constructor from a RepositoryFile
        public RepositoryBrowserItem(RepositoryFile file, string rootFolderName, string fullThumbnailFolder, string relativeThumbnailFolder)
        {
            _repositoryItem = file;

            IsFolder = false;
            RootFolderName = rootFolderName;
            IsRepositoryRoot = false;
            FileName = file.FullName;
            DisplayName = file.Name;
            FileFolderCountValid = false;
            FileFolderCountTooltipString = string.Empty;

            // This next part does a lot of work... pretty important to do it in the constructor.
            try
            {
                // Reading the comment can throw; a failure only leaves the comment empty.
                Comments = file.Comment;
            }
            catch (Exception ex)
            {
                Log.Info("Couldn't retrieve comments for {0}. Message: {1}", FileName, ex.Message);
                Comments = string.Empty;
            }

            _absoluteThumbnailFolder = fullThumbnailFolder;
            _relativeThumbnailFolder = relativeThumbnailFolder;

            // Set the date modified
            try
            {
                if (file.FileInfo != null)
                {
                    ModifiedDate = file.FileInfo.LastWriteTime;
                    DateValid = true;
                    FileSize = BytesToHumanReadable(file.FileInfo.Length);
                }
                else
                {
                    ModifiedDate = DateTime.Now;
                    DateValid = false;
                    FileSize = string.Empty;
                }
            }
            catch (Exception ex)
            {
                // If this throws before FileSize is set, FileSize stays null.
                Log.Info("Could not get modify time on file {0}. Message: {1}", FileName, ex.Message);
                ModifiedDate = DateTime.Now;
                DateValid = false;
            }
        }

        // This is the constructor for our "dummy" items at the root level of the repository.
        public RepositoryBrowserItem(String rootFolderName, String fullRepositoryPath, string fullThumbnailFolder, string relativeThumbnailFolder)
        {
            // Root entries have no repository item, so anything that reads _repositoryItem must
            // handle root entries as folders first.
            _repositoryItem = null;

            IsFolder = true;
            RootFolderName = rootFolderName;
            IsRepositoryRoot = true;
            RelativePath = string.Empty;
            FileName = fullRepositoryPath;
            Comments = string.Empty;
            DisplayName = rootFolderName;
            FileSize = string.Empty;
            DateValid = false;
            FileFolderCountValid = false;
            FileFolderCountTooltipString = string.Empty;

            _absoluteThumbnailFolder = fullThumbnailFolder;
            _relativeThumbnailFolder = relativeThumbnailFolder;
        }

        public String RelativeThumbnailPath
        {
            get
            {
                // Folders and roots never use the document preview path below.
                if (IsFolder || IsRepositoryRoot)
                    return GetFolderThumbnailPath();

                // This call also fills _absoluteThumbnailPath and _thumbnailFileName, which the
                // next line and the date check depend on, so it must run first.
                bool doesFileExist = System.IO.File.Exists(GetAbsoluteFileThumbnailPath());
                string relativeThumbnailPath = _relativeThumbnailFolder + _thumbnailFileName;


                // Only get the thumbnail new if it doesn't exist, or the file has been updated since the thumbnail was last updated
                DateTime thumbnailModifyDate = DateTime.Now;
                if (doesFileExist)
                {
                    try
                    {
                        thumbnailModifyDate = System.IO.File.GetLastWriteTime(_absoluteThumbnailPath);
                    }
                    catch (Exception ex)
                    {
                        Log.Exception(ex, "Failed to get last write time of thumbnail file {0} for document {1}", _absoluteThumbnailPath, FileName);
                    }
                }

                // A thumbnail is regenerated when it is missing or older than the document's
                // modified date. When DateValid is false, ModifiedDate is roughly now, so this
                // usually forces a regeneration.
                if (!doesFileExist || this.ModifiedDate > thumbnailModifyDate)
                {
                    try
                    {
                        RepositoryFile file = this._repositoryItem as RepositoryFile;
                        Image docImage = null;

                        // Library documents are read inside a scoped security context; file system
                        // documents are read without one.
                        if (file.FullName.ToLowerInvariant().StartsWith("lib://"))
                        {
                            using (var sc = new ScopedSecurityContext())
                            {
                                docImage = file.GetPreview(new Size(500, 500), System.Drawing.Color.Transparent);
                            }
                        }
                        else
                        {
                            docImage = file.GetPreview(new Size(500, 500), System.Drawing.Color.Transparent);
                        }

                        Log.Trace("Saving thumbnail for {0}. Filename={1}", this.FileName, this._absoluteThumbnailPath);
                        docImage.Save(_absoluteThumbnailPath, System.Drawing.Imaging.ImageFormat.Png);
                    }
                    catch (Exception ex)
                    {
                        Log.Info("Couldn't retrieve thumbnail for {0}. Message: {1}", this.FileName, ex.Message);
                        // Any failure, including a null preview image, falls back to the generic
                        // document icon, and nothing is cached.
                        return "~/Content/Images/btw.png";
                    }
                }

                return relativeThumbnailPath;
            }
        }

        /// <summary>
        /// Gets the file name and path for the thumbnail of this document
        /// Only calculates the thumbnail path once, then keeps returning what the thumbnail filename and path is    
        /// </summary>
        /// <returns></returns>
        private String GetAbsoluteFileThumbnailPath()
        {
            if (!String.IsNullOrEmpty(_absoluteThumbnailPath))
                return _absoluteThumbnailPath;
            // The cache file is named by a SHA-256 hash of the full item name, so the same
            // document always maps to the same PNG in the shared thumbnail folder.
            _thumbnailFileName = Utility.SHA256Encode(_repositoryItem.FullName) + ".png";
            _absoluteThumbnailPath = System.IO.Path.Combine(_absoluteThumbnailFolder, _thumbnailFileName);
            return _absoluteThumbnailPath;
        }

        // Returns an empty string if no image was found, and otherwise a repository link to the image
        private string FindMatchingCustomImage()
        {
            // Don't try to find custom-assigned images unless it's a folder or repository root
            if (!IsFolder && !IsRepositoryRoot)
                return string.Empty;

            // Don't waste the time trying to find a custom image for network folders. (We can't grab a repositoryfolder for them using this API), and
            // custom folders will be rejected anyway since they're not inside a standard documents folders.  Waste of time.
            if (IsNetworkShare)
                return string.Empty;

            // Custom images are matched without regard to case against the item's display name
            // with a png, jpg or gif extension; the first file found in that order wins.
            string baseFileName = DisplayName.ToLowerInvariant();
            string[] possibleFiles = { baseFileName + ".png", baseFileName + ".jpg", baseFileName + ".gif" };

            using (var sc = new ScopedSecurityContext())
            {
                // The lookup runs in the folder the item itself points to, so a folder named
                // Invoices looks for invoices.png inside itself.
                RepositoryFolder parentFolder = RepositoryFolder.FromPath(FileName, null);
                if (!parentFolder.Exists())
                    return string.Empty;

                foreach (RepositoryFile file in parentFolder.GetFiles())
                {
                    foreach (string fileName in possibleFiles)
                    {
                        if (file.Name.ToLowerInvariant() == fileName)
                        {
                            return file.FullName;
                        }
                    }
                }
            }

            return string.Empty;
        }

        // Repository thumbnail path - determine if the thumbnail already exists, and calculate it if it doesn't
        private String GetFolderThumbnailPath()
        {
            // Check to see if we've assigned a custom image
            String matchingImage = FindMatchingCustomImage();

            // If we haven't, use our default image
            if (String.IsNullOrEmpty(matchingImage))
            {
                String url = "~/Content/Images/Folder.png";
                // The default icon is not copied to the cache; the absolute path points at the
                // bundled image.
                _thumbnailFileName = "Folder.png";
                _absoluteThumbnailPath = System.Web.HttpContext.Current.Server.MapPath(url);
                return url;
            }

            // Retrieve the extension and thumbnail path
            string extension = matchingImage.Substring(matchingImage.LastIndexOf('.')).ToLowerInvariant();
            // Only the first lookup copies the image. The file name is a hash of the folder path
            // plus the image's extension, so a replaced custom image with the same extension is
            // not picked up again.
            _thumbnailFileName = Utility.SHA256Encode(FileName) + extension;
            _absoluteThumbnailPath = System.IO.Path.Combine(_absoluteThumbnailFolder, _thumbnailFileName);

            // If the thumbnail has already been saved, we don't need to do anything and can return the relative path.
            if (System.IO.File.Exists(_absoluteThumbnailPath))
                return _relativeThumbnailFolder + _thumbnailFileName;

            // Save off the thumbnail, and return the relative path as the response
            Seagull.BarTender.Librarian.Library library;
            Seagull.BarTender.Librarian.LibrarianFile libraryFile;
            try
            {
                if (!matchingImage.ToLowerInvariant().StartsWith("lib://"))
                {
                    System.IO.File.Copy(matchingImage, _absoluteThumbnailPath);
                }
                else
                {
                    using (var sc = new ScopedSecurityContext())
                    {
                        library = new Seagull.BarTender.Librarian.Library();
                        libraryFile = library.GetFile(matchingImage);
                        libraryFile.SaveToFile(_absoluteThumbnailPath);
                    }
                }
                return _relativeThumbnailFolder + _thumbnailFileName;
            }
            catch (Exception ex)
            {
                Log.Exception(ex, "Failed to copy custom folder image.");

                String url = "~/Content/Images/Folder.png";
                _thumbnailFileName = "Folder.png";
                // Clearing the relative folder keeps later joins of folder and file name pointing
                // at the bundled icon and not at the cache.
                _relativeThumbnailFolder = string.Empty;
                _absoluteThumbnailPath = System.Web.HttpContext.Current.Server.MapPath(url);
                return url;

            }
        }

        /// <summary>
        /// Returns a human-readable string.  i.e.
        /// 1024 is "1 KB"
        /// 1023 is "1023 B"
        /// 1121115256 is "1 GB"
        /// </summary>
        /// <param name="byteCount"></param>
        /// <returns></returns>
        private static string BytesToHumanReadable(long byteCount)
        {
            // Zero and negative sizes both show as "0 B", which also keeps Math.Log away from zero
            // and negative input.
            if (byteCount <= 0) return "0 B";
            string[] suf = { " B", " KB", " MB", " GB", " TB", " PB", " EB" };
            // The unit index is the floor of the base-1024 log. For example, 1536 gives place 1
            // and 1536 / 1024 = 1.5, so the result is "1.5 KB".
            int place = Convert.ToInt32(Math.Floor(Math.Log(byteCount, 1024)));
            double num = Math.Round(byteCount / Math.Pow(1024, place), 1);
            return (Math.Sign(byteCount) * num).ToString() + suf[place];
        }
    }
}
