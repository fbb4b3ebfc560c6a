using System.IO;

namespace Seagull.IO
{
    public static class TempFile
    {
        /// <summary>
        /// Creates a new empty file with a random name in the temp folder and returns its path.
        /// A null or empty extension gives ".tmp".
        /// </summary>
        public static string CreateRandomTempFile(string extension)
        {
            if (string.IsNullOrEmpty(extension))
                extension = ".tmp";
            else if (extension[0] != '.')
                extension = "." + extension;

            string path = Path.Combine(Path.GetTempPath(), Path.GetFileNameWithoutExtension(Path.GetRandomFileName()) + extension);
            using (File.Create(path)) { }
            return path;
        }
    }
}
