using System;
using System.Drawing;
using System.IO;
using System.Text;
using System.Threading;
using Seagull.CloudStorage;
using Seagull.Framework.Utility;
using Seagull.Repository.Exceptions;
using Seagull.Repository.Helpers;
using Seagull.Repository.Properties;
using SBDropboxDataStorage;

namespace Seagull.Repository.Repositories.Dropbox
{
    /// <summary>
    /// A file in a Dropbox account (dropbox://account/path); the account's client is shared with the folder
    /// or watcher that lists it.
    /// </summary>
    internal class Dropbox_File : RepositoryFile
    {
        private readonly SeagullDropboxClient _dropboxClient;
        private Dropbox_FileInfo _fileInfo;
        private string _absolutePath;

        public Dropbox_File(string path, RepositorySettings settings)
            : this(path, settings, new SeagullDropboxClient { AccountName = SeagullDropboxClient.GetAccountNameFromUriString(path) })
        {
        }

        public Dropbox_File(string path, RepositorySettings settings, SeagullDropboxClient client)
            : base(path, settings)
        {
            _dropboxClient = client;
            if (string.IsNullOrWhiteSpace(_dropboxClient.AccountName))
            {
                throw new ArgumentException(Resources.Msg_DropboxAccount_NoAccountName);
            }
            if (Settings == null)
            {
                Settings = new RepositorySettings();
            }
            Settings.Authorization = new AuthorizationSettings { UserName = _dropboxClient.AccountName };
            UpdateName(path);
        }

        private void UpdateName(string path)
        {
            FullName = path;
            _absolutePath = new Uri(path).LocalPath;
            Name = System.IO.Path.GetFileName(_absolutePath);
        }

        /// <summary>The destination's path in this account; another account throws.</summary>
        private string Destination(string destination)
        {
            if (!Path.HasDropboxPrefix(destination))
            {
                return System.IO.Path.GetDirectoryName(_absolutePath).Replace('\\', '/').TrimEnd('/') + "/" + destination;
            }
            if (SeagullDropboxClient.GetAccountNameFromUriString(destination) != _dropboxClient.AccountName)
            {
                throw new RepositoryException("Can not move to another account.");
            }
            return new Uri(destination).LocalPath;
        }

        private TElDropboxDataStorageObject Acquire()
        {
            var item = _dropboxClient.ObjectExists(_absolutePath) ? _dropboxClient.AcquireObject(_absolutePath) : null;
            if (item == null || item.IsDeleted || item.Directory)
            {
                throw new RepositoryFileNotFoundException(Resources.Msg_FileSystem_FileNotFound, FullName);
            }
            return item;
        }

        public override string Comment
        {
            get { return string.Empty; }
        }

        public override RepositoryFileInfo FileInfo
        {
            get
            {
                if (_fileInfo == null)
                {
                    Refresh(null);
                }
                return _fileInfo;
            }
            internal set { _fileInfo = value as Dropbox_FileInfo; }
        }

        public override bool Hidden
        {
            get { return false; }
            internal set { throw new NotSupportedException(); }
        }

        public override string TargetName
        {
            get { return FullName; }
        }

        public override void Refresh(CancellationToken? cancelToken)
        {
            _fileInfo = AsyncTaskHelper.RunFuncAsync(() => new Dropbox_FileInfo(Acquire(), _dropboxClient.AccountName), cancelToken);
        }

        public override byte[] ReadAllBytes(CancellationToken? cancelToken)
        {
            return AsyncTaskHelper.RunFuncAsync(() =>
            {
                using (var data = new MemoryStream())
                {
                    Acquire().Read(data);
                    return data.ToArray();
                }
            }, cancelToken);
        }

        public override string ReadAllText(Encoding encoding, CancellationToken? cancelToken, bool shareRead = true)
        {
            return encoding.GetString(ReadAllBytes(cancelToken));
        }

        public override void WriteAllText(string data, Encoding encoding, CancellationToken? cancelToken)
        {
            WriteAllBytes(encoding.GetBytes(data), cancelToken);
        }

        public override void WriteAllBytes(byte[] data, CancellationToken? cancelToken)
        {
            AsyncTaskHelper.RunActionAsync(() => _dropboxClient.WriteObject(_absolutePath, new MemoryStream(data)), cancelToken);
            _fileInfo = null;
        }

        public override void AppendText(string data, Encoding encoding, CancellationToken? cancelToken)
        {
            AppendBytes(encoding.GetBytes(data), cancelToken);
        }

        /// <summary>Dropbox has no append: the file is read, extended and written back.</summary>
        public override void AppendBytes(byte[] data, CancellationToken? cancelToken)
        {
            byte[] current = Exists(cancelToken) ? ReadAllBytes(cancelToken) : new byte[0];
            byte[] all = new byte[current.Length + data.Length];
            Buffer.BlockCopy(current, 0, all, 0, current.Length);
            Buffer.BlockCopy(data, 0, all, current.Length, data.Length);
            WriteAllBytes(all, cancelToken);
        }

        public override string CreateNextSerializedSuffixFile(ref int serializedSuffix, CancellationToken? cancelToken)
        {
            throw new NotSupportedException();
        }

        public override string Rename(string newFileName, CancellationToken? cancelToken)
        {
            MoveTo(newFileName, false, cancelToken);
            return FullName;
        }

        public override RepositoryFile CopyTo(string destination, bool overwrite, CancellationToken? cancelToken)
        {
            string target = Destination(destination);
            if (!overwrite && _dropboxClient.ObjectExists(target))
            {
                throw new RepositoryFileAlreadyExistsException(Resources.Msg_FileSystem_FileExists, destination);
            }
            byte[] data = ReadAllBytes(cancelToken);
            AsyncTaskHelper.RunActionAsync(() => _dropboxClient.WriteObject(target, new MemoryStream(data)), cancelToken);
            return new Dropbox_File(string.Format("dropbox://{0}{1}", _dropboxClient.AccountName, target), Settings, _dropboxClient);
        }

        public override void MoveTo(string destination, bool overwrite, CancellationToken? cancelToken)
        {
            string target = Destination(destination);
            CopyTo(destination, overwrite, cancelToken);
            Delete(cancelToken);
            UpdateName(string.Format("dropbox://{0}{1}", _dropboxClient.AccountName, target));
            _fileInfo = null;
        }

        public override void Delete(CancellationToken? cancelToken)
        {
            AsyncTaskHelper.RunActionAsync(() => _dropboxClient.DeleteObject(_absolutePath), cancelToken);
        }

        public override bool Lock()
        {
            throw new NotSupportedException();
        }

        public override void Unlock()
        {
            throw new NotSupportedException();
        }

        public override bool Exists(CancellationToken? cancelToken)
        {
            return AsyncTaskHelper.RunFuncAsync(() => _dropboxClient.ObjectExists(_absolutePath) && !_dropboxClient.FolderExists(_absolutePath), cancelToken);
        }

        /// <summary>The account's token grants reading and writing all of its files.</summary>
        public override RepositoryItemPermissions GetPermissions(CancellationToken? cancelToken)
        {
            return Exists(cancelToken) ? RepositoryItemPermissions.Read | RepositoryItemPermissions.Write : RepositoryItemPermissions.None;
        }

        public override void CleanUp()
        {
        }

        public override Image GetPreview(Size thumbnailSize, Color backgroundColor)
        {
            Icon icon = FileUtility.GetFileIcon(Name, true, false);
            return icon == null ? null : ImageUtility.ResizeImage(icon.ToBitmap(), thumbnailSize, true, new SolidBrush(backgroundColor));
        }
    }
}
