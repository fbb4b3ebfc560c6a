using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Threading;
using Seagull.Drawing.Imaging;
using Seagull.Librarian.Core;
using Seagull.Repository.Exceptions;
using Seagull.Repository.Helpers;
using Seagull.Repository.Properties;
using Seagull.Security;

namespace Seagull.Repository.Repositories.Librarian
{
    /// <summary>
    /// A file in the library (lib://folder/file) reached through the vault; writes check in a new revision with
    /// the comment from the settings.
    /// </summary>
    internal class Librarian_File : RepositoryFile
    {
        private Librarian_FileInfo _fileInfo;
        private Image _preview;

        public Librarian_File(VaultItem vaultItem, RepositorySettings settings)
            : base(vaultItem.Name, settings)
        {
            FullName = vaultItem.Path;
            _fileInfo = new Librarian_FileInfo(vaultItem);
        }

        public Librarian_File(string uriString, RepositorySettings settings)
            : base(uriString, settings)
        {
            Name = Path.GetFileName(uriString);
        }

        private string TransactionComment
        {
            get { return Settings != null && Settings.Librarian != null ? Settings.Librarian.Comment : string.Empty; }
        }

        private VaultItem Transaction(byte[] data)
        {
            var item = new VaultItem { Comment = TransactionComment };
            if (data != null)
            {
                item.FileData = data;
            }
            return item;
        }

        /// <summary>A match template: a file that is not deleted, and published unless the settings allow drafts.</summary>
        private VaultItem Criteria
        {
            get
            {
                var criteria = new VaultItem { IsDirectory = false, IsDeleted = false };
                if (Settings == null || Settings.Librarian == null || !Settings.Librarian.AllowUnpublishedFiles)
                {
                    criteria.IsPublished = true;
                }
                return criteria;
            }
        }

        private static void Rethrow(Exception e)
        {
            if (e is VaultSecurityException)
                throw new RepositoryException(e.Message, e);
            if (e is VaultException)
                throw new RepositoryException(e.Message, e);
        }

        public override string Comment
        {
            get { return ((Interfaces.ILibrarian_FileInfo)FileInfo).Comment; }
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
            internal set { _fileInfo = value as Librarian_FileInfo; }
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
            AsyncTaskHelper.RunActionAsync(() =>
            {
                using (new ScopedSecurityContext())
                {
                    VaultItem item = Vault.Get(FullName, (VaultItem.Property[])Enum.GetValues(typeof(VaultItem.Property)), Criteria);
                    if (item == null)
                    {
                        throw new RepositoryFileNotFoundException(Resources.Msg_FileSystem_FileNotFound, FullName);
                    }
                    _fileInfo = new Librarian_FileInfo(item);
                }
            }, cancelToken);
        }

        public override byte[] ReadAllBytes(CancellationToken? cancelToken)
        {
            return AsyncTaskHelper.RunFuncAsync(() =>
            {
                using (new ScopedSecurityContext())
                {
                    VaultItem item = Vault.Get(FullName, new[] { VaultItem.Property.Path, VaultItem.Property.Bytes, VaultItem.Property.Size }, Criteria);
                    if (item == null)
                    {
                        throw new RepositoryFileNotFoundException(Resources.Msg_FileSystem_FileNotFound, FullName);
                    }
                    return item.FileData ?? new byte[0];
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
            AsyncTaskHelper.RunActionAsync(() =>
            {
                using (new ScopedSecurityContext())
                {
                    if (Vault.Put(FullName, Transaction(data), PutFlags.None, null) == null)
                    {
                        throw new RepositoryException(Resources.Msg_FileSystem_FileNotFound, FullName);
                    }
                }
            }, cancelToken);
            _fileInfo = null;
        }

        public override void AppendText(string data, Encoding encoding, CancellationToken? cancelToken)
        {
            AppendBytes(encoding.GetBytes(data), cancelToken);
        }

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
            string target = Path.HasLibPrefix(newFileName) ? newFileName : Path.Combine(Path.GetDirectory(FullName), newFileName);
            if (!Path.IsValidPath(target))
            {
                throw new RepositoryException(Resources.Msg_Librarian_CannotRenameInvalidPath, newFileName);
            }
            MoveTo(target, false, cancelToken);
            return FullName;
        }

        public override RepositoryFile CopyTo(string destination, bool overwrite, CancellationToken? cancelToken)
        {
            if (!Path.HasLibPrefix(destination) || !Path.IsValidPath(destination))
            {
                throw new RepositoryException(Resources.Msg_Librarian_CannotCopyInvalidPath, destination);
            }
            var target = new Librarian_File(destination, Settings);
            if (!overwrite && target.Exists(cancelToken))
            {
                throw new RepositoryFileAlreadyExistsException(Resources.Msg_FileSystem_FileExists, destination);
            }
            target.WriteAllBytes(ReadAllBytes(cancelToken), cancelToken);
            return target;
        }

        public override void MoveTo(string destination, bool overwrite, CancellationToken? cancelToken)
        {
            if (!Path.HasLibPrefix(destination) || !Path.IsValidPath(destination))
            {
                throw new RepositoryException(Resources.Msg_Librarian_CannotMoveInvalidPath, destination);
            }
            AsyncTaskHelper.RunActionAsync(() =>
            {
                using (new ScopedSecurityContext())
                {
                    try
                    {
                        if (overwrite && Vault.Exists(destination))
                        {
                            Vault.Delete(destination, TransactionComment);
                            Vault.Purge(destination);
                        }
                        Vault.Rename(FullName, destination, TransactionComment);
                    }
                    catch (VaultException e)
                    {
                        Rethrow(e);
                    }
                }
            }, cancelToken);
            FullName = destination;
            Name = Path.GetFileName(destination);
            _fileInfo = null;
        }

        public override void Delete(CancellationToken? cancelToken)
        {
            AsyncTaskHelper.RunActionAsync(() =>
            {
                using (new ScopedSecurityContext())
                {
                    try
                    {
                        Vault.Delete(FullName, TransactionComment);
                    }
                    catch (VaultException e)
                    {
                        Rethrow(e);
                    }
                }
            }, cancelToken);
        }

        /// <summary>Checks the file out to the current user.</summary>
        public override bool Lock()
        {
            try
            {
                using (new ScopedSecurityContext())
                {
                    Vault.Lock(FullName);
                }
                return true;
            }
            catch (VaultException)
            {
                return false;
            }
        }

        public override void Unlock()
        {
            using (new ScopedSecurityContext())
            {
                Vault.Unlock(FullName);
            }
        }

        public override bool Exists(CancellationToken? cancelToken)
        {
            return AsyncTaskHelper.RunFuncAsync(() =>
            {
                using (new ScopedSecurityContext())
                {
                    return Vault.Exists(FullName, Criteria);
                }
            }, cancelToken);
        }

        /// <summary>Read and write as the item's access rules grant them (bits 8 and 2 of the allowed mask).</summary>
        public override RepositoryItemPermissions GetPermissions(CancellationToken? cancelToken)
        {
            if (!Exists(cancelToken))
            {
                throw new RepositoryFileNotFoundException(Resources.Msg_FileSystem_FileNotFound, FullName);
            }
            var queryList = new List<SecurityManager.FileSecurityQuery> { new SecurityManager.FileSecurityQuery(FullName, (uint)(FileSecurityFlags.Write | FileSecurityFlags.Read)) };
            VaultSecurityNoOverride.Instance.HasPermissions(null, FileSystemPermission.None, PlotterSecurityNames.None, queryList, null, null, false);
            return ((queryList[0].allowed & (uint)FileSecurityFlags.Write) != 0 ? RepositoryItemPermissions.Write : RepositoryItemPermissions.None)
                | ((queryList[0].allowed & (uint)FileSecurityFlags.Read) != 0 ? RepositoryItemPermissions.Read : RepositoryItemPermissions.None);
        }

        public override void CleanUp()
        {
            if (_preview != null)
            {
                _preview.Dispose();
                _preview = null;
            }
        }

        /// <summary>The document's thumbnail (036) or an image's, made from a local copy of the current revision.</summary>
        public override Image GetPreview(Size thumbnailSize, Color backgroundColor)
        {
            CleanUp();
            string copy = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.IO.Path.GetRandomFileName() + System.IO.Path.GetExtension(Name));
            try
            {
                File.WriteAllBytes(copy, ReadAllBytes(null));
                string extension = System.IO.Path.GetExtension(Name).ToLowerInvariant();
                if (extension == ".btw" || extension == ".btbat" || extension == ".btxml")
                {
                    var type = extension == ".btbat" ? Thumbnail.FileType.BarTenderBatch : extension == ".btxml" ? Thumbnail.FileType.BarTenderDataExport : Thumbnail.FileType.BTW;
                    _preview = Thumbnail.Create(copy, type, backgroundColor, thumbnailSize, new RepositoryThumbnailGenerator());
                }
                else
                {
                    _preview = new ThumbnailCreator { DesiredSize = thumbnailSize }.GetThumbnail(copy);
                }
                return _preview;
            }
            finally
            {
                File.Delete(copy);
            }
        }
    }
}
