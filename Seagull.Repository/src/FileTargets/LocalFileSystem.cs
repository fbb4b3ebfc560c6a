#region NS
using System;
using System.Xml.Serialization;
using System.IO;
#endregion

namespace Seagull.Repository.FileTargets {
    /// <summary>
    /// Represents local file system on windows
    /// </summary>
    [Serializable()]
    public class LocalFileSystem: FileSystem {
        /// <summary>
        /// Initializes a new instance of the LocalFileSystem class
        /// </summary>
        public LocalFileSystem() : base() { }

        /// <summary>
        /// Returns "file:"
        /// </summary>
        /// <returns></returns>
        public override string  ToString() { 
            return "file:";
        }

        /// <summary>
        /// Returns true if the specified URI is compatible with this repository typr
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public override bool IsCompatiblePath(string path) {
            // Only file URIs and text without "://" are accepted.
            return Path.IsLocalFilePath(path);
        }

        /// <summary>
        /// Gets the root path
        /// </summary>
        [XmlIgnore()]
        public override string RootPath {
            get { 
                // This is the drive holding the system folder, for example "C:\".
                return System.IO.Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.System));
            }
        }
    }
}
