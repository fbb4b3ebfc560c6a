/*
 * Wraps a DirectoryInfo so its UTC creation, access and write times can be read and set through
 * the local-folder interface. Only the constructor that receives a DirectoryInfo marks the wrapper
 * as supported and makes it its own Local view. UpdateDirectoryInfo can later point the wrapper at
 * a different DirectoryInfo.
 */
using System;
using System.IO;

using Seagull.Repository.Interfaces;

namespace Seagull.Repository.Repositories.FileSystem
{
    internal class FileSystem_DirectoryInfo : RepositoryFolderInfo, ILocalFile_FolderInfo
    {
        DirectoryInfo _info;
        /// <summary>
        /// Becomes true only through the DirectoryInfo constructor; the parameterless constructor
        /// leaves _info null and this false.
        /// </summary>
        bool _supported = false;

        public FileSystem_DirectoryInfo()
            : base()
        {
        }

        public FileSystem_DirectoryInfo(DirectoryInfo dirInfo)
            : base()
        {
            if (dirInfo == null)
            {
                throw new ArgumentNullException();
            }
            _info = dirInfo;
            _supported = true;

            // The wrapper acts as its own local-folder view.
            this.Local = this;

        }

        /// <summary>
        /// A null argument is ignored, so an existing _info is kept and Supported does not change.
        /// </summary>
        internal void UpdateDirectoryInfo(DirectoryInfo info)
        {
            if (info != null)
            {
                _info = info;
            }
        }

        #region ILocalFile_FolderInfo Members

        bool ILocalFile_FolderInfo.Supported
        {
            get
            {
                return _supported;
            }
        }

        /// <summary>
        /// These timestamps go straight to the wrapped DirectoryInfo, so setting one changes the
        /// directory itself; with _info null they throw, which is why Supported should be checked
        /// first.
        /// </summary>
        DateTime ILocalFile_FolderInfo.CreationTimeUtc
        {
            get
            {
                return _info.CreationTimeUtc;
            }
            set
            {
                _info.CreationTimeUtc = value;
            }
        }

        DateTime ILocalFile_FolderInfo.LastAccessTimeUtc
        {
            get
            {
                return _info.LastAccessTimeUtc;
            }
            set
            {
                _info.LastAccessTimeUtc = value;
            }
        }

        DateTime ILocalFile_FolderInfo.LastWriteTimeUtc
        {
            get
            {
                return _info.LastWriteTimeUtc;
            }
            set
            {
                _info.LastWriteTimeUtc = value;
            }
        }

        #endregion
    }
}
