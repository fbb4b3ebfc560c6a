using System;
using System.IO;

namespace Seagull.Repository.Helpers
{
    /// <summary>
    /// The current user's effective rights on a file, found by opening it for reading and for writing
    /// (without changing it), so access rules, shares and the read-only attribute all count.
    /// </summary>
    internal class FileSecurityRights
    {
        private readonly string _path;

        public FileSecurityRights(string path)
        {
            _path = path;
        }

        public bool CanRead()
        {
            return CanOpen(FileAccess.Read);
        }

        public bool CanWrite()
        {
            return CanOpen(FileAccess.Write);
        }

        private bool CanOpen(FileAccess access)
        {
            try
            {
                using (new FileStream(_path, FileMode.Open, access, FileShare.ReadWrite | FileShare.Delete))
                {
                    return true;
                }
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
            catch (IOException)
            {
                return false;
            }
        }
    }
}
