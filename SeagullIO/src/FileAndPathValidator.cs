using System;
using System.IO;

namespace Seagull.IO
{
    /// <summary>
    /// Checks file names the user types before they are used.
    /// </summary>
    public class FileAndPathValidator
    {
        /// <summary>
        /// True when the name has a file part and neither the folder nor the file part holds a character the file
        /// system does not allow.
        /// </summary>
        public bool ValidateFilePathAndName(string fileName)
        {
            if (string.IsNullOrWhiteSpace(fileName))
                return false;
            try
            {
                string name = Path.GetFileName(fileName);
                string folder = Path.GetDirectoryName(fileName) ?? string.Empty;
                return !string.IsNullOrWhiteSpace(name)
                       && name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0
                       && folder.IndexOfAny(Path.GetInvalidPathChars()) < 0
                       && Path.GetFullPath(fileName) != null;
            }
            catch (Exception ex) when (ex is ArgumentException || ex is NotSupportedException || ex is PathTooLongException)
            {
                return false;
            }
        }

        /// <summary>
        /// True when the file exists and can be written, or when it can be created in its folder (the trial file is
        /// removed again).
        /// </summary>
        public bool ValidateFileIsCreatable(string fileName)
        {
            if (!ValidateFilePathAndName(fileName))
                return false;
            try
            {
                bool existed = File.Exists(fileName);
                using (new FileStream(fileName, FileMode.OpenOrCreate, FileAccess.Write, FileShare.ReadWrite))
                {
                }
                if (!existed)
                    File.Delete(fileName);
                return true;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is System.Security.SecurityException)
            {
                return false;
            }
        }
    }
}
