/*
 * Read-only file metadata for one Dropbox object, taken from a wrapped TElDropboxDataStorageObject
 * plus the account name it belongs to. FullName is built from the account and the object's path,
 * Name is derived from FullName, and Length and LastWriteTime read straight from the wrapped
 * object. Every setter here throws NotSupportedException, so changes must go through the storage
 * object itself.
 */
using System;
using SBDropboxDataStorage;

namespace Seagull.Repository.Repositories.Dropbox
{
    internal class Dropbox_FileInfo : RepositoryFileInfo,Interfaces.IDropbox_FileInfo
    {
        TElDropboxDataStorageObject _obj;

        public Dropbox_FileInfo(TElDropboxDataStorageObject obj,String accountName)
        {
            _obj = obj;
            Supported = true;
            AccountName = accountName;
            // Points the inherited Dropbox member at this same instance.
            Dropbox = this;
        }

        public Dropbox_FileInfo()
        {
        }

        public TElDropboxDataStorageObject RawObject
        {
            get
            {
                return _obj;
            }
        }

        public override string FullName
        {
            get
            {
                return String.Format("dropbox://{0}{1}", this.AccountName, _obj.Path);
            }
            protected set
            {
                throw new NotSupportedException();
            }
        }

        public override string Name
        {
            get
            {
                // Derived from FullName rather than from the wrapped object, so it follows the
                // same account-plus-path address.
                return Path.GetFileName(this.FullName);
            }
            protected set
            {
                throw new NotSupportedException();
            }
        }

        public override long Length
        {
            get
            {
                return _obj.Size;
            }
        }

        public override DateTime LastWriteTime
        {
            get
            {
                return _obj.Modified;
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        public bool Supported { get;private set; }

        public String AccountName
        {
            get;
            private set;
        }
    }
}
