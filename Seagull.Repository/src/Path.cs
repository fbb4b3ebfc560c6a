using System;
using System.IO;
using Seagull.Repository.Exceptions;
namespace Seagull.Repository{
    /// <summary>
    /// Represents a repository path file or folder 
    /// </summary>
    public class Path{
        public const String SYSTEM_FILE_URI_PREFIX = "file://", LIBRARIAN_URI_PREFIX = "lib://", FTP_URI_PREFIX = "ftp://", SFTP_URI_PREFIX = "sftp://", DROPBOX_URI_PREFIX="dropbox://", WEBDAV_URI_PREFIX = "webdav://";


        char[] _separator;
        string[] _pathParts;

        String _originalPath = String.Empty;

        /// <summary>
        /// Creates a new instance of the <see cref="Path"/> class
        /// </summary>
        /// <param name="path"></param>
        public  Path(String path){
            if (String.IsNullOrEmpty(path)){
                throw new ArgumentNullException();
            }
            _originalPath = path;
            _separator = new Char[1];
            // Library, FTP, SFTP, file, Dropbox and WebDAV paths are split on '/'. Every other path
            // is split on the platform directory separator.
            if (HasLibPrefix(path) || HasFTPPrefix(path) || HasSFTPPrefix(path) || HasFilePrefix(path) || HasDropboxPrefix(path) || HasWebDavPrefix(path)){
                _separator[0]= System.IO.Path.AltDirectorySeparatorChar;
            } else {
                _separator[0]= System.IO.Path.DirectorySeparatorChar;
            }
            ProcessPath(path);
        }

        /// <summary>
        /// Returns the number of elements in the path
        /// </summary>
        public int Length{
            get{
                return _pathParts.Length;
            }
        }

        private void ProcessPath(String path){
            _pathParts = path.Split(_separator, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Returns a <see cref="string"/> that represents the current <see cref="Path"/>
        /// </summary>
        /// <returns></returns>
        public override string ToString() {
            return _originalPath;
        }

        /// <summary>
        /// Determines whether a specific path is a parent path of the current path
        /// </summary>
        /// <param name="possibleParentPath"></param>
        /// <returns></returns>
        public bool Contains(Path possibleParentPath){
            // A longer path can never be a parent. An equal-length path matches only when it names
            // the same path.
            if(possibleParentPath.Length > Length){
                return false;
            }
            for (int i = 0; i < possibleParentPath.Length; i++)
            {
                if(!possibleParentPath._pathParts[i].Equals(_pathParts[i], StringComparison.CurrentCultureIgnoreCase)){
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Determines whether the current <see cref="Path"/> is the same path as the specified <see cref="Path"/>. 
        /// </summary>
        /// <param name="pathA"></param>
        /// <returns></returns>
        public bool Equals(Path pathA) {
            if (pathA == null) return false;
            return String.Equals(_originalPath, pathA._originalPath);
        }

        /// <summary>
        /// Determines whether the current <see cref="Path"/> is the same path as the specified <see cref="Path"/>. 
        /// </summary>
        /// <param name="pathA"></param>
        /// <param name="comparisonType"></param>
        /// <returns></returns>
        public bool Equals(Path pathA, StringComparison comparisonType) {
            if (pathA == null) return false;
            return String.Equals(_originalPath, pathA._originalPath, comparisonType);
        }

        /// <summary>
        /// Determines whether the current <see cref="Path"/> is the same path as the specified string path. 
        /// </summary>
        /// <param name="pathA"></param>
        /// <returns></returns>
        public bool Equals(String pathA) {
            // A null or empty string is never equal, because the constructor rejects empty paths.
            if (String.IsNullOrEmpty(pathA)) return false;
            return String.Equals(_originalPath, pathA);
        }

        /// <summary>
        /// Determines whether the current <see cref="Path"/> is the same path as the specified string path. 
        /// </summary>
        /// <param name="pathA"></param>
        /// <param name="comparisonType"></param>
        /// <returns></returns>
        public bool Equals(String pathA, StringComparison comparisonType) {
            if (String.IsNullOrEmpty(pathA)) return false;
            return String.Equals(_originalPath, pathA, comparisonType);
        }

        /// <summary>
        /// Gets the parent directory of this path
        /// </summary>
        public Path ParentDirectory {
            get {
                var  parentPath = Path.GetDirectory(_originalPath);
                // Null is returned only when GetDirectory yields null or empty. A local drive root
                // such as "C:\" returns itself, so walking ParentDirectory up from a drive root
                // never reaches null.
                if(!String.IsNullOrEmpty(parentPath) ){
                    return new Path(parentPath);
                }
                return null;
            }
        }

        /// <summary>
        /// Returns the parent directory path
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static String GetDirectory( string path ) {
            if ( HasLibPrefix( path ) ) {
                if ( path.Length == LIBRARIAN_URI_PREFIX.Length ) return path; // There is no parent path
                int pos = path.LastIndexOf('/');
                if( pos < LIBRARIAN_URI_PREFIX.Length) return LIBRARIAN_URI_PREFIX;
                return path.Substring(0, pos);

            } else if (HasFTPPrefix(path)) {
                Uri uri = null;
                try {
                    uri = new Uri(path);
                }  catch(UriFormatException e) {
                    throw new InvalidRepositoryPathException(String.Format("Malformed Repository path '{0}'", path), e);
                }
                // The result is rebuilt from Authority, which is host and port only. User info,
                // query and fragment from the input are not carried into the returned path.
                if(String.IsNullOrWhiteSpace(uri.AbsolutePath)) return String.Format("{0}{1}/", FTP_URI_PREFIX, uri.Authority); // There is no parent directory    
                int pos = uri.AbsolutePath.LastIndexOf('/');
                if (pos > 0) {
                    return String.Format("{0}{1}{2}", FTP_URI_PREFIX, uri.Authority, uri.AbsolutePath.Substring(0, pos));
                }
                return String.Format("{0}{1}/", FTP_URI_PREFIX, uri.Authority);
            } else if (HasSFTPPrefix(path)) {
                // Unlike the FTP branch, a UriFormatException here is not wrapped and reaches the
                // caller as is.
                var uri = new Uri(path);
                if (String.IsNullOrWhiteSpace(uri.Authority)) {
                    throw new InvalidRepositoryPathException(String.Format("Malformed Repository path '{0}'", path));  
                }
                if(String.IsNullOrWhiteSpace(uri.AbsolutePath)) return String.Format("{0}{1}/", SFTP_URI_PREFIX, uri.Authority); // There is no parent directory    
                int pos = uri.AbsolutePath.LastIndexOf('/');
                if (pos > 0) {
                    return String.Format("{0}{1}{2}", SFTP_URI_PREFIX, uri.Authority, uri.AbsolutePath.Substring(0, pos));
                }
                return String.Format("{0}{1}/", SFTP_URI_PREFIX, uri.Authority);
            } else if(HasDropboxPrefix(path)) {
                Uri uri = null;
                try {
                    uri = new Uri(path);
                }  catch(UriFormatException e) {
                    throw new InvalidRepositoryPathException(string.Format("Malformed Repository path '{0}'",path), e);
                }
                // The Dropbox account name comes from the helper rather than from Uri.Authority,
                // and it is used as the root of every result.
                String accountName= Seagull.CloudStorage.SeagullDropboxClient.GetAccountNameFromUriString( path );
                if(String.IsNullOrWhiteSpace(uri.AbsolutePath)) return String.Format("{0}{1}/", DROPBOX_URI_PREFIX, accountName); // There is no parent directory    
                int pos = uri.AbsolutePath.LastIndexOf('/');
                if (pos > 0) {
                    return String.Format("{0}{1}{2}", DROPBOX_URI_PREFIX, accountName, uri.AbsolutePath.Substring(0, pos));
                }
                return String.Format("{0}{1}/", DROPBOX_URI_PREFIX, accountName);
            } else if (HasWebDavPrefix(path)) {
                // WebDAV parents are found by plain string slicing, with the same rules as the
                // library branch.
                if (path.Length == WEBDAV_URI_PREFIX.Length) return path; // There is no parent directory
                int pos = path.LastIndexOf('/');
                if (pos < WEBDAV_URI_PREFIX.Length) return WEBDAV_URI_PREFIX;
                return path.Substring(0, pos);
            } else if ( HasFilePrefix( path ) ) {
                Uri fileUri = new Uri(path);
                String fileName = fileUri.LocalPath;
                return System.IO.Path.GetDirectoryName(fileName);
            } else {
                // A drive root such as "C:\" is returned unchanged, so callers that climb parents
                // stop at the drive.
                foreach ( System.IO.DriveInfo di in System.IO.DriveInfo.GetDrives() ) {
                    if(String.Compare(di.Name, path, true) == 0) return path;
                } 
                return System.IO.Path.GetDirectoryName(path);
            }
        }

        /// <summary>
        /// Returns the parent directory path
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static String GetParentDirectory(String path) {
            try {
                if (HasLibPrefix(path)) {
                    if (path.Length == LIBRARIAN_URI_PREFIX.Length) return null; // There is no parent directory
                    return Path.GetDirectory(path.TrimEnd(new Char[] { '/' }));
                } else if (HasFTPPrefix(path) || HasSFTPPrefix(path)) {
                    if (path.Length == FTP_URI_PREFIX.Length) return null; // There is no parent directory
                    if (path.Length == SFTP_URI_PREFIX.Length) return null; // There is no parent directory
                    return Path.GetDirectory(path.TrimEnd(new Char[] { '/' }));
                } else if (HasFilePrefix(path)) {
                    // A drive root like "C:\" has no parent. Other paths lose their trailing
                    // backslashes first, so "C:\a\b\" gives "C:\a".
                    return path.EndsWith(":\\") ? null : Path.GetDirectory(path.TrimEnd(new Char[]{System.IO.Path.DirectorySeparatorChar}));
                } else if (HasDropboxPrefix(path) || HasWebDavPrefix(path)) {
                    return Path.GetDirectory(path.TrimEnd(new Char[] { '/' }));
                } else return path.EndsWith(":\\") ? null : Path.GetDirectory(path.TrimEnd(new Char[]{System.IO.Path.DirectorySeparatorChar}));
            } catch {
                // Any failure, such as a malformed URI, is reported as "no parent" rather than
                // thrown.
                return null;
            }
        }

        /// <summary>
        /// Returns the last element in the path
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static String GetDirectoryName(string path) {
            try {
                if ( HasLibPrefix( path ) || HasFTPPrefix(path) || HasSFTPPrefix(path) || HasDropboxPrefix( path ) ) {
                    return Path.GetFileName(path.TrimEnd(new Char[] { '/' }));
                } else {
                    // A drive root has no folder name and gives an empty string. A URI whose path
                    // is only slashes gives null instead.
                    if ( path.EndsWith( ":\\" ) ) return String.Empty;
                    Uri uri = new Uri(path);
                    if(uri.IsAbsoluteUri) {
                        string uriPath = uri.AbsolutePath;
                        uriPath = uriPath.TrimEnd(new Char[] { '/' });
                        uriPath = uriPath.Trim(new Char[] { '\\' });
                        if ( uriPath.Length == 0 ) return null;
                        return Path.GetFileName( uriPath );
                    }
                    return Path.GetFileName( path.TrimEnd( new Char[] { '\\' } ) );        
                }
            } catch {
                // Failures, including text that cannot be parsed as a URI, return null.
                return null;
            }
        }

        /// <summary>
        /// Returns the file name from the specified path
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static String GetFileName( String path) {
            if ( HasLibPrefix( path ) ) {
                if ( path.Length == LIBRARIAN_URI_PREFIX.Length ) return String.Empty;
                int pos = path.LastIndexOf('/');
                if(pos > (LIBRARIAN_URI_PREFIX.Length - 2) ) return path.Substring(pos+1);
                return string.Empty;
            } else if (HasFTPPrefix(path) || HasSFTPPrefix(path)) {
                var uri = new Uri(path);
                // Only the URI path is used, so host, port and query never appear in the name.
                return System.IO.Path.GetFileName(uri.AbsolutePath);
            } else if (HasDropboxPrefix(path)) {
                var uri = new Uri(path);
                return System.IO.Path.GetFileName(uri.LocalPath);
            } else if ( HasFilePrefix( path ) ) {
                Uri fileUri = new Uri(path);
                String fileName = fileUri.LocalPath;
                return System.IO.Path.GetFileName(fileName);
            } else {
                return System.IO.Path.GetFileName(path);
            }
        }

        /// <summary>
        /// Returns the root path for a specified path
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static String GetPathRoot(String path) {
            if (HasLibPrefix(path)) {
                return LIBRARIAN_URI_PREFIX;
            } else if (HasFTPPrefix(path) || HasSFTPPrefix(path)) {
                try {
                    var uri = new Uri(path);
                    if(String.IsNullOrWhiteSpace(uri.Authority)) return String.Empty;
                    return uri.GetLeftPart(UriPartial.Authority) + "/";
                } catch(UriFormatException e) {
                    throw new InvalidRepositoryPathException(String.Format("Malformed Repository path '{0}'",path), e);
                } catch {
                    return String.Empty;
                }
            } else if (HasDropboxPrefix(path)) {
                return DROPBOX_URI_PREFIX + Seagull.CloudStorage.SeagullDropboxClient.GetAccountNameFromUriString(path)+"/";
            } else if ( HasFilePrefix( path ) ) {
                    Uri fileUri = new Uri(path);
                    String fileName = fileUri.LocalPath;
                    return System.IO.Path.GetPathRoot(fileName);
            } else {
                return System.IO.Path.GetPathRoot(path);
            }
        }

        /// <summary>
        /// Concatenates two paths
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="child"></param>
        /// <returns></returns>
        public static String Combine(String parent, String child) {
            if ( HasLibPrefix( parent ) || HasFTPPrefix(parent) || HasSFTPPrefix(parent) || HasDropboxPrefix(parent) || HasWebDavPrefix(parent)) {
                if ( !parent.Equals(LIBRARIAN_URI_PREFIX) && parent.EndsWith("/") )
                {
                    parent = parent.TrimEnd(new Char[] { '/' });
                }
                if (parent.Equals(LIBRARIAN_URI_PREFIX))
                {
                    return String.Format("{0}{1}", parent, child.TrimStart(new Char[] { '/' }));
                }
                if(child.StartsWith("/")) {
                    return String.Format("{0}{1}", parent, child);
                }
                return String.Format("{0}/{1}", parent, child);
            } else if ( HasFilePrefix( parent ) ) {
                // The leading backslash is removed because System.IO.Path.Combine returns a rooted
                // child alone and discards the parent.
                child = child.TrimStart(new Char[] { '\\' });
                Uri fileUri = new Uri(parent);
                String fileName = fileUri.LocalPath;
                return System.IO.Path.Combine(fileName, child);
            } else {
                child = child.TrimStart(new Char[]{'\\'});
                return System.IO.Path.Combine(parent, child);
            }
        }

        /// <summary>
        /// Appends the correct directory separator character at the end of a given path
        /// </summary>
        /// <returns></returns>
        public static String AppendDirectorySeparator(String path) {
            if (HasFTPPrefix(path) || HasSFTPPrefix(path) || HasDropboxPrefix(path) || HasWebDavPrefix(path)) {
                return path.TrimEnd(new Char[] { '/' }) + '/';
            } else if (HasLibPrefix(path)) {
                // The library root already ends in a separator and is returned unchanged.
                if (path.Equals(LIBRARIAN_URI_PREFIX)) return path;
                return path.TrimEnd(new Char[] { '/' }) + '/';
            } else if (HasFilePrefix(path)) {
                // File-prefixed paths get a backslash here, while URI-style paths above get '/'.
                return path.TrimEnd(new Char[] { '\\' }) + '\\';
            } else return path.TrimEnd(new Char[] { '\\' }) + '\\';
        }

        /// <summary>
        /// Returns true if path has Librarian prefix
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static bool HasLibPrefix( String path ) {
            return path.StartsWith( LIBRARIAN_URI_PREFIX, StringComparison.InvariantCultureIgnoreCase );
        }

        /// <summary>
        /// Returns true if path has FTP prefix
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static bool HasFTPPrefix( String path ) {
            return path.StartsWith( FTP_URI_PREFIX, StringComparison.InvariantCultureIgnoreCase );
        }

        /// <summary>
        /// Returns true if path has file prefix
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static bool HasFilePrefix( String path ) {
            return path.StartsWith( SYSTEM_FILE_URI_PREFIX, StringComparison.InvariantCultureIgnoreCase );
        }

        /// <summary>
        /// Returns true if path has SFTP prefix
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static bool HasSFTPPrefix( String path ) {
            return path.StartsWith( SFTP_URI_PREFIX, StringComparison.InvariantCultureIgnoreCase );
        }

        /// <summary>
        /// Returns true if path has Dropbox prefix
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static bool HasDropboxPrefix( String path ) {
            return path.StartsWith( DROPBOX_URI_PREFIX, StringComparison.InvariantCultureIgnoreCase );
        }

        /// <summary>
        /// Returns true if path has WebDav prefix
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static bool HasWebDavPrefix(String path) {
            return path.StartsWith(WEBDAV_URI_PREFIX, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Returns true if path has the file prefix or no URI prefix at all
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static bool IsLocalFilePath(string path) {
            // Any text containing "://" other than a file URI counts as non-local, including
            // unknown schemes.
            return Path.HasFilePrefix(path) || path.IndexOf("://") == -1;
        }

        /// <summary>
        /// Returns true if path has one of the following known URI prefixes: libary, file, ftp, sftp, dropbox, webdav, or is a rooted drive or UNC path :: false otherwise
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static bool IsValidPath(string path) {
            bool hasKnownURIPrefix= Path.HasDropboxPrefix(path)
                || Path.HasFilePrefix(path)
                || Path.HasFTPPrefix(path)
                || Path.HasLibPrefix(path)
                || Path.HasSFTPPrefix(path)
                || Path.HasWebDavPrefix(path);
            if( hasKnownURIPrefix ) return true;

            // The first alternative accepts a drive letter followed by a backslash, such as
            // "C:\x". The second accepts text containing a double backslash, as in a UNC path.
            System.Text.RegularExpressions.Match match = System.Text.RegularExpressions.Regex.Match(path, @"^([a-zA-Z]:\\.*)|(\\\\.+)",
            System.Text.RegularExpressions.RegexOptions.CultureInvariant | System.Text.RegularExpressions.RegexOptions.IgnoreCase);

            // A rooted local path of this host (e.g. "/srv/in" where "/" is the separator) is accepted too.
            if (!match.Success && !(System.IO.Path.DirectorySeparatorChar == '/' && path.StartsWith("/"))) {
                return false;
            }
            // Even after a regex match, the path must also be rooted by System.IO rules.
            if (!System.IO.Path.IsPathRooted( path ) ) {
                return false;
            }
            return true;
        }
    }
}
