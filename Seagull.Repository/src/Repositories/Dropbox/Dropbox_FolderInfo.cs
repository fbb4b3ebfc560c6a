using System;
using SBDropboxDataStorage;

namespace Seagull.Repository.Repositories.Dropbox
{
    /// <summary>
    /// Folder entry of a Dropbox folder object.
    /// </summary>
    internal class Dropbox_FolderInfo : RepositoryFolderInfo
    {
        private readonly TElDropboxDataStorageObject _obj;

        public Dropbox_FolderInfo(TElDropboxDataStorageObject obj, string accountName)
        {
            _obj = obj;
            FullName = string.Format("dropbox://{0}{1}", accountName, obj.Path);
            Name = obj.Name;
        }

        public override DateTime LastWriteTime
        {
            get { return _obj.Modified; }
            set { throw new NotSupportedException(); }
        }
    }
}
