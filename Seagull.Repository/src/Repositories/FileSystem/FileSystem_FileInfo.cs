using System;
using System.IO;

namespace Seagull.Repository.Repositories.FileSystem
{
    /// <summary>
    /// File entry of a local or UNC file; setting a time stamp writes it to the file.
    /// </summary>
    internal class FileSystem_FileInfo : RepositoryFileInfo
    {
        private FileInfo _info;

        public FileSystem_FileInfo(FileInfo info)
        {
            UpdateFileInfo(info);
        }

        internal void UpdateFileInfo(FileInfo info)
        {
            if (info != null)
            {
                _info = info;
                Name = info.Name;
                FullName = info.FullName;
            }
        }

        public override long Length
        {
            get { return _info.Length; }
        }

        public override DateTime CreationTime
        {
            get { return _info.CreationTime; }
            set { _info.CreationTime = value; }
        }

        public override DateTime LastWriteTime
        {
            get { return _info.LastWriteTime; }
            set { _info.LastWriteTime = value; }
        }

        public override DateTime LastAccessTime
        {
            get { return _info.LastAccessTime; }
            set { _info.LastAccessTime = value; }
        }
    }
}
