using System;
using System.IO;

namespace Seagull.Librarian.LocationSetup
{
    /// <summary>
    /// Resolves a configured location: environment variables are expanded and a relative path is taken from
    /// the current folder. Repository paths (lib://, ftp://, ...) are returned as they are.
    /// </summary>
    public class LocationResolution
    {
        public string GetFullPath(string path)
        {
            string expanded = Environment.ExpandEnvironmentVariables(path);
            return expanded.Contains("://") ? expanded : Path.GetFullPath(expanded);
        }
    }
}
