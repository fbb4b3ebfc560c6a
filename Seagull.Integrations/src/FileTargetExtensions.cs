using System;
using System.Collections.Generic;
using Seagull.Integrations.Integrations;
using Seagull.Integrations.Properties;
using Seagull.Repository;
using Seagull.Repository.FileTargets;

namespace Seagull.Integrations
{
    /// <summary>
    /// What the actions ask of file and folder targets: resolving their file system, where they lie,
    /// whether they may be written.
    /// </summary>
    public static class FileTargetExtensions
    {
        public static bool HasReadWritePermissions(this FolderTarget folder)
        {
            var permissions = folder.Folder.GetPermissions(folder.CancelToken);
            return (permissions & (RepositoryItemPermissions.Read | RepositoryItemPermissions.Write)) == (RepositoryItemPermissions.Read | RepositoryItemPermissions.Write);
        }

        public static bool IsLocalFileSystem(this FileTarget file)
        {
            return file.FileSystem == null || file.FileSystem is LocalFileSystem;
        }

        /// <summary>Throws InvalidIntegrationActionException when the file (or, before it exists, its folder) may not be written.</summary>
        public static void ValidateWritable(this FileTarget file)
        {
            RepositoryFile repositoryFile = file.File;
            if (repositoryFile.Exists(file.CancelToken))
            {
                if ((repositoryFile.GetPermissions(file.CancelToken) & RepositoryItemPermissions.Write) == 0)
                    throw new InvalidIntegrationActionException(Resources.Msg_Action_InvalidFilePermissions, file.Path);
                return;
            }
            string folderPath = Path.GetDirectory(file.Path);
            if (string.IsNullOrEmpty(folderPath))
                return;
            RepositoryFolder folder = RepositoryFolder.FromPath(folderPath, file.FileSystem.Settings);
            if (folder.Exists(file.CancelToken) && (folder.GetPermissions(file.CancelToken) & RepositoryItemPermissions.Write) == 0)
                throw new InvalidIntegrationActionException(Resources.Msg_Action_FolderNotWritable, folderPath);
        }
    }

    /// <summary>
    /// Orders detected files by the sort items of a trigger: the first item decides, the next breaks ties.
    /// </summary>
    internal class FileInfoComparer : IComparer<RepositoryFile>
    {
        private readonly List<SortOrderItem> _sortOrderItems;

        public FileInfoComparer(List<SortOrderItem> sortOrderItems)
        {
            _sortOrderItems = sortOrderItems ?? new List<SortOrderItem>();
        }

        public int Compare(RepositoryFile x, RepositoryFile y)
        {
            foreach (SortOrderItem item in _sortOrderItems)
            {
                int result;
                switch (item.Field)
                {
                    case SortOrderField.CreationTime:
                        result = x.FileInfo.CreationTime.CompareTo(y.FileInfo.CreationTime);
                        break;
                    case SortOrderField.LastModifiedTime:
                        result = x.FileInfo.LastWriteTime.CompareTo(y.FileInfo.LastWriteTime);
                        break;
                    case SortOrderField.Size:
                        result = x.FileInfo.Length.CompareTo(y.FileInfo.Length);
                        break;
                    default:
                        result = string.Compare(x.Name, y.Name, StringComparison.OrdinalIgnoreCase);
                        break;
                }
                if (item.Direction == SortOrderDirection.Descending)
                    result = -result;
                if (result != 0)
                    return result;
            }
            return 0;
        }
    }
}
