using System;
using Seagull.Repository;

namespace PrintStation.DocumentLibrary.FileTypes
{
    /// <summary>
    /// The kind of a command file of the library, kept in its file information's custom values under "FileType":
    /// an XML script (.btxml) is a FileTypeBase, a batch (.btbat) a FileTypeBtBatch.
    /// </summary>
    public class FileTypeBase
    {
        /// <summary>
        /// Records the type of a command file; returns false (and records nothing) for any other file.
        /// </summary>
        public static bool SetFileType(RepositoryFile file)
        {
            string extension = System.IO.Path.GetExtension(file.Name);
            FileTypeBase type = string.Equals(extension, ".btbat", StringComparison.OrdinalIgnoreCase) ? new FileTypeBtBatch()
                : string.Equals(extension, ".btxml", StringComparison.OrdinalIgnoreCase) ? new FileTypeBase() : null;
            if (type == null || file.FileInfo == null)
            {
                return false;
            }
            file.FileInfo.Custom["FileType"] = type;
            return true;
        }
    }

    public class FileTypeBtBatch : FileTypeBase
    {
    }

    /// <summary>
    /// Lets folders and command files through.
    /// </summary>
    public class CommandFileFilter : IRepositoryFilter
    {
        public bool IsMatch(RepositoryItem item)
        {
            var file = item as RepositoryFile;
            return file == null || FileTypeBase.SetFileType(file);
        }
    }
}
