using System;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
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
    /// A remote folder on an SFTP server (sftp://[user@]host[:port]/path); each operation runs in its own session.
    /// </summary>
    internal class SFTP_Folder : RepositoryFolder
    {
        private Uri _uri;
        private SFTP_FolderInfo _directoryInfo;

        public SFTP_Folder(string uriPath, RepositorySettings settings)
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
            _uri = new Uri(uriPath.EndsWith("/") ? uriPath : uriPath + "/");
            FullName = _uri.ToString();
            Name = System.IO.Path.GetFileName(RemotePath);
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
                        throw new RepositoryFolderNotFoundException(Resources.Msg_Repository_FolderNotFound, FullName);
                    }
                }
            }, cancelToken);
        }

        private void Run(Action<SftpClient> operation, CancellationToken? cancelToken)
        {
            Run(client => { operation(client); return true; }, cancelToken);
        }

        private System.Collections.Generic.List<Renci.SshNet.Sftp.ISftpFile> List(CancellationToken? cancelToken)
        {
            return Run(client => client.ListDirectory(RemotePath).Where(f => f.Name != "." && f.Name != "..").ToList(), cancelToken);
        }

        public override RepositoryFolderCollection GetFolders(CancellationToken? cancelToken)
        {
            var folders = new RepositoryFolderCollection();
            foreach (var item in List(cancelToken).Where(f => f.IsDirectory))
            {
                folders.Add(new SFTP_Folder(new Uri(_uri, Uri.EscapeDataString(item.Name)).ToString(), Settings));
            }
            return folders;
        }

        public override RepositoryFileCollection GetFiles(CancellationToken? cancelToken)
        {
            return GetFiles((IRepositoryFilter)null, cancelToken);
        }

        public override RepositoryFileCollection GetFiles(IRepositoryFilter filter, CancellationToken? cancelToken)
        {
            var files = new RepositoryFileCollection();
            foreach (var item in List(cancelToken).Where(f => !f.IsDirectory))
            {
                var file = new SFTP_File(new Uri(_uri, Uri.EscapeDataString(item.Name)).ToString(), Settings);
                file.FileInfo = new SFTP_FileInfo(file.FullName, SFTP_Connection.ToAttributes(item), file);
                if (filter == null || filter.IsMatch(file))
                {
                    files.Add(file);
                }
            }
            return files;
        }

        public override RepositoryFileCollection GetFiles(string searchPattern, CancellationToken? cancelToken)
        {
            if (string.IsNullOrEmpty(searchPattern))
            {
                return GetFiles(cancelToken);
            }
            var pattern = new Regex(StringUtility.WildcardToRegexPattern(searchPattern), RegexOptions.IgnoreCase);
            var files = new RepositoryFileCollection();
            files.AddRange(GetFiles(cancelToken).Where(f => pattern.IsMatch(f.Name)));
            return files;
        }

        public override RepositoryFolderInfo DirectoryInfo
        {
            get
            {
                if (_directoryInfo == null)
                {
                    var attributes = Run(client => SFTP_Connection.ToAttributes(client.Get(RemotePath)), null);
                    _directoryInfo = new SFTP_FolderInfo(FullName, attributes, this);
                }
                return _directoryInfo;
            }
            internal set { _directoryInfo = value as SFTP_FolderInfo; }
        }

        internal void SetAttribute(TElSftpFileAttributes attributes)
        {
            Run(client => SFTP_Connection.SetAttributes(client, RemotePath, attributes), null);
        }

        /// <summary>Creates the folder and any missing parents; an existing folder is left as it is.</summary>
        public override void Create()
        {
            Run(client =>
            {
                string path = string.Empty;
                foreach (string segment in RemotePath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    path += "/" + segment;
                    if (!client.Exists(path))
                    {
                        client.CreateDirectory(path);
                    }
                }
            }, null);
        }

        public override void MoveTo(string destination, bool overwrite, CancellationToken? cancelToken)
        {
            Uri target;
            if (!Uri.TryCreate(destination, UriKind.Absolute, out target))
            {
                target = new Uri(new Uri(_uri, ".."), destination);
            }
            if (!string.Equals(target.Host, _uri.Host, StringComparison.OrdinalIgnoreCase) || target.Port != _uri.Port)
            {
                throw new RepositoryException("Can not move to another host.");
            }
            string targetPath = SFTP_Connection.RemotePath(target);
            Run(client =>
            {
                if (client.Exists(targetPath))
                {
                    throw new RepositoryFolderAlreadyExistsException(Resources.Msg_Repository_FolderExists, target.ToString());
                }
                client.RenameFile(RemotePath, targetPath);
            }, cancelToken);
            ChangeName(target.ToString());
            _directoryInfo = null;
        }

        public override void Delete(bool recursive)
        {
            Run(client => Delete(client, RemotePath, recursive), null);
        }

        private static void Delete(SftpClient client, string path, bool recursive)
        {
            if (recursive)
            {
                foreach (var item in client.ListDirectory(path).Where(f => f.Name != "." && f.Name != ".."))
                {
                    if (item.IsDirectory)
                        Delete(client, item.FullName, true);
                    else
                        client.DeleteFile(item.FullName);
                }
            }
            client.DeleteDirectory(path);
        }

        public override bool Exists(CancellationToken? cancelToken)
        {
            return Run(client => client.Exists(RemotePath) && client.Get(RemotePath).IsDirectory, cancelToken);
        }

        /// <summary>Read when the folder can be listed; write when a probe file can be made and removed in it.</summary>
        public override RepositoryItemPermissions GetPermissions(CancellationToken? cancelToken)
        {
            return Run(client =>
            {
                var perms = RepositoryItemPermissions.None;
                try
                {
                    client.ListDirectory(RemotePath);
                    perms |= RepositoryItemPermissions.Read;
                }
                catch (Renci.SshNet.Common.SftpPermissionDeniedException)
                {
                }
                string probe = RemotePath.TrimEnd('/') + "/" + System.IO.Path.GetRandomFileName();
                try
                {
                    client.WriteAllBytes(probe, new byte[] { 0 });
                    perms |= RepositoryItemPermissions.Write;
                    client.DeleteFile(probe);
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
            return ImageUtility.ResizeImage(ImageUtility.GetSpecialFolderLargeIcon(Environment.SpecialFolder.MyDocuments).ToBitmap(),
                thumbnailSize, true, new SolidBrush(backgroundColor));
        }
    }
}
