using System;
using System.Drawing;
using System.IO;
using System.Text;
using System.Threading;
using Renci.SshNet;
using Seagull.Framework.Utility;
using Seagull.Repository.Exceptions;
using Seagull.Repository.Helpers;
using Seagull.Repository.Properties;
using SBSftpCommon;

namespace Seagull.Repository.Repositories.SFTP
{
    /// <summary>
    /// A remote file on an SFTP server (sftp://[user@]host[:port]/path); each operation runs in its own session.
    /// </summary>
    internal class SFTP_File : RepositoryFile
    {
        private Uri _uri;
        private SFTP_FileInfo _fileInfo;

        public SFTP_File(string uriPath, RepositorySettings settings)
            : base(uriPath, settings)
        {
            if (settings == null)
            {
                Settings = RepositorySettings.FromUri(new Uri(uriPath));
            }
            ChangeName(uriPath);
        }

        private void ChangeName(string uriPath)
        {
            _uri = new Uri(uriPath);
            FullName = _uri.ToString();
            Name = System.IO.Path.GetFileName(SFTP_Connection.RemotePath(_uri));
        }

        private string RemotePath
        {
            get { return SFTP_Connection.RemotePath(_uri); }
        }

        private T Run<T>(Func<SftpClient, T> operation, CancellationToken? cancelToken)
        {
            return AsyncTaskHelper.RunFuncAsync(() =>
            {
                using (var client = SFTP_Connection.Open(_uri, Settings))
                {
                    try
                    {
                        return operation(client);
                    }
                    catch (Renci.SshNet.Common.SftpPathNotFoundException)
                    {
                        throw new RepositoryFileNotFoundException(Resources.Msg_FileSystem_FileNotFound, FullName);
                    }
                }
            }, cancelToken);
        }

        private void Run(Action<SftpClient> operation, CancellationToken? cancelToken)
        {
            Run(client => { operation(client); return true; }, cancelToken);
        }

        /// <summary>The destination as an address on this server; a bare name stays in this file's folder.</summary>
        private Uri Destination(string destination)
        {
            Uri target;
            if (!Uri.TryCreate(destination, UriKind.Absolute, out target))
            {
                target = new Uri(_uri, destination);
            }
            if (!string.Equals(target.Host, _uri.Host, StringComparison.OrdinalIgnoreCase) || target.Port != _uri.Port)
            {
                throw new RepositoryException("Can not move to another host.");
            }
            return target;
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
            internal set { _fileInfo = value as SFTP_FileInfo; }
        }

        public override bool Hidden
        {
            get { return Name.StartsWith("."); }
            internal set { throw new NotSupportedException(); }
        }

        public override string TargetName
        {
            get { return FullName; }
        }

        public override void Refresh(CancellationToken? cancelToken)
        {
            var attributes = Run(client => SFTP_Connection.ToAttributes(client.Get(RemotePath)), cancelToken);
            _fileInfo = new SFTP_FileInfo(FullName, attributes, this);
        }

        internal void SetAttribute(TElSftpFileAttributes attributes)
        {
            Run(client => SFTP_Connection.SetAttributes(client, RemotePath, attributes), null);
        }

        public override byte[] ReadAllBytes(CancellationToken? cancelToken)
        {
            return Run(client => client.ReadAllBytes(RemotePath), cancelToken);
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
            Run(client => client.WriteAllBytes(RemotePath, data), cancelToken);
            _fileInfo = null;
        }

        public override void AppendText(string data, Encoding encoding, CancellationToken? cancelToken)
        {
            AppendBytes(encoding.GetBytes(data), cancelToken);
        }

        public override void AppendBytes(byte[] data, CancellationToken? cancelToken)
        {
            Run(client =>
            {
                using (var stream = client.Open(RemotePath, FileMode.Append, FileAccess.Write))
                {
                    stream.Write(data, 0, data.Length);
                }
            }, cancelToken);
            _fileInfo = null;
        }

        public override string CreateNextSerializedSuffixFile(ref int serializedSuffix, CancellationToken? cancelToken)
        {
            throw new NotSupportedException("SFTP_File doesn't support CreateNextSerializedSuffixFile()");
        }

        public override string Rename(string newFileName, CancellationToken? cancelToken)
        {
            MoveTo(newFileName, false, cancelToken);
            return FullName;
        }

        public override RepositoryFile CopyTo(string destination, bool overwrite, CancellationToken? cancelToken)
        {
            Uri target = Destination(destination);
            string targetPath = SFTP_Connection.RemotePath(target);
            Run(client =>
            {
                if (!overwrite && client.Exists(targetPath))
                {
                    throw new RepositoryFileAlreadyExistsException(Resources.Msg_FileSystem_FileExists, target.ToString());
                }
                client.WriteAllBytes(targetPath, client.ReadAllBytes(RemotePath));
            }, cancelToken);
            return new SFTP_File(target.ToString(), Settings);
        }

        public override void MoveTo(string destination, bool overwrite, CancellationToken? cancelToken)
        {
            Uri target = Destination(destination);
            string targetPath = SFTP_Connection.RemotePath(target);
            Run(client =>
            {
                if (client.Exists(targetPath))
                {
                    if (!overwrite)
                    {
                        throw new RepositoryFileAlreadyExistsException(Resources.Msg_FileSystem_FileExists, target.ToString());
                    }
                    client.DeleteFile(targetPath);
                }
                client.RenameFile(RemotePath, targetPath);
            }, cancelToken);
            ChangeName(target.ToString());
            _fileInfo = null;
        }

        public override void Delete(CancellationToken? cancelToken)
        {
            Run(client => client.DeleteFile(RemotePath), cancelToken);
        }

        public override bool Lock()
        {
            throw new NotSupportedException("SFTP_File doesn't support Lock()");
        }

        public override void Unlock()
        {
            throw new NotSupportedException("SFTP_File doesn't support Unlock()");
        }

        public override bool Exists(CancellationToken? cancelToken)
        {
            return Run(client => client.Exists(RemotePath) && !client.Get(RemotePath).IsDirectory, cancelToken);
        }

        /// <summary>Read from the owner/group/other read bits that apply to the login; write likewise.</summary>
        public override RepositoryItemPermissions GetPermissions(CancellationToken? cancelToken)
        {
            return Run(client =>
            {
                var perms = RepositoryItemPermissions.None;
                try
                {
                    using (client.Open(RemotePath, FileMode.Open, FileAccess.Read))
                    {
                        perms |= RepositoryItemPermissions.Read;
                    }
                }
                catch (Renci.SshNet.Common.SftpPermissionDeniedException)
                {
                }
                try
                {
                    using (client.Open(RemotePath, FileMode.Open, FileAccess.Write))
                    {
                        perms |= RepositoryItemPermissions.Write;
                    }
                }
                catch (Renci.SshNet.Common.SftpPermissionDeniedException)
                {
                }
                return perms;
            }, cancelToken);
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
