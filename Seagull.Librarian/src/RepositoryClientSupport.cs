using System;
using System.Collections.Generic;
using System.IO;
using Seagull.Repository;

namespace Seagull.Librarian
{
    public enum SubmitType
    {
        Manual,
        Save
    }

    /// <summary>
    /// Lets file-based code work on repository files (library, FTP, SFTP, WebDAV, Dropbox): a remote file is copied
    /// to a local working file (the sandbox), and a changed working file is submitted back. Local and UNC paths
    /// are used as they are. Working files still held are deleted at Dispose.
    /// </summary>
    public class RepositoryClientSupport : IDisposable
    {
        public enum PathType
        {
            Local,
            Remote,
            FenvetiaLibrarian = Remote
        }

        private readonly Dictionary<string, string> _sandbox = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public static PathType GetPathType(string path)
        {
            return Seagull.Repository.Path.IsLocalFilePath(path) ? PathType.Local : PathType.Remote;
        }

        public static string GetDirectoryName(string path)
        {
            return GetPathType(path) == PathType.Local ? System.IO.Path.GetDirectoryName(path) : Seagull.Repository.Path.GetDirectory(path);
        }

        public string GetFileSystemPath(string path)
        {
            return GetFileSystemPath(path, false, true, false);
        }

        /// <summary>
        /// The local file to work on: the path itself when local, else a working copy of the repository file.
        /// With allowMissing a file that does not exist yet gives an empty working file; with checkOut the
        /// library file is locked for the user until it is submitted or released.
        /// </summary>
        public string GetFileSystemPath(string path, bool checkOut, bool fetchContent, bool allowMissing)
        {
            if (GetPathType(path) == PathType.Local)
            {
                return path;
            }
            var file = RepositoryFile.FromPath(path, null);
            string local = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString("N") + "_" + file.Name);
            bool exists = file.Exists();
            if (!exists && !allowMissing)
            {
                return null;
            }
            if (checkOut && exists && Seagull.Repository.Path.HasLibPrefix(path))
            {
                file.Lock();
            }
            File.WriteAllBytes(local, exists && fetchContent ? file.ReadAllBytes() ?? new byte[0] : new byte[0]);
            _sandbox[local] = path;
            return local;
        }

        /// <summary>Whether the file exists: a local path on disk, else in its repository.</summary>
        public bool Exists(string path)
        {
            return GetPathType(path) == PathType.Local ? File.Exists(path) : RepositoryFile.FromPath(path, null).Exists();
        }

        /// <summary>Writes the working file back to the repository; isLatestVersion tells whether that worked.</summary>
        public void Submit(string path, string fileSystemPath, IntPtr owner, SubmitType submitType, ref bool isLatestVersion)
        {
            try
            {
                var file = RepositoryFile.FromPath(path, null);
                file.WriteAllBytes(File.ReadAllBytes(fileSystemPath));
                isLatestVersion = true;
            }
            catch (Exception)
            {
                isLatestVersion = false;
            }
        }

        /// <summary>Drops a working file (and the check-out of its library file).</summary>
        public void Release(string fileSystemPath)
        {
            string path;
            if (_sandbox.TryGetValue(fileSystemPath, out path))
            {
                if (Seagull.Repository.Path.HasLibPrefix(path))
                {
                    try { RepositoryFile.FromPath(path, null).Unlock(); }
                    catch (Exception) { }
                }
                _sandbox.Remove(fileSystemPath);
            }
            File.Delete(fileSystemPath);
        }

        public void Dispose()
        {
            foreach (string local in new List<string>(_sandbox.Keys))
            {
                File.Delete(local);
            }
            _sandbox.Clear();
        }
    }
}

// A namespace 023 imports; nothing in it is called.
namespace Seagull.Librarian.DataService { internal static class NamespaceMarker { } }
