using System;
using System.Configuration;
using System.Linq;
using Seagull.Security;

namespace Seagull.Librarian.Core
{
    /// <summary>
    /// What a directory listing leaves out. The second set of names (Files, Directories, Exclude...) is what
    /// the repository layer calls the same flags.
    /// </summary>
    [Flags]
    public enum ListingFlags
    {
        None = 0,
        HideFiles = 1,
        HideFolders = 2,
        HideDeleted = 4,
        HideUnpublished = 8,
        HideUnopenable = 16,
        Recursive = 32,
        DefaultEditCentric = HideDeleted,
        Directories = HideFiles,
        Files = HideFolders,
        ExcludeDeleted = HideDeleted,
        ExcludeUnpublished = HideUnpublished
    }

    public enum ChildType
    {
        FilesAndDirectories,
        Files,
        Directories
    }

    [Flags]
    public enum PutFlags
    {
        None = 0,
        KeepLocked = 1
    }

    [Flags]
    public enum DeleteFlags
    {
        None = 0,
        Recursive = 1
    }

    /// <summary>The access a caller asks for on a library path.</summary>
    public enum FileSystemPermission
    {
        None,
        ListDirectory,
        Read,
        Write,
        CreateChildren,
        ViewDeletedRevisions
    }

    /// <summary>Access bits of a library item's access rules (and of FileSecurityQuery.requested/allowed).</summary>
    [Flags]
    public enum FileSecurityFlags : uint
    {
        None = 0,
        ListDirectory = 1,
        Write = 2,
        CreateChildren = 4,
        Read = 8,
        ViewDeletedRevisions = 16,
        ChangePermissions = 32
    }

    public class VaultException : Exception
    {
        public enum Code
        {
            Unknown,
            RevisionNotFound,
            PermissionDenied,
            NotFound,
            AlreadyExists
        }

        public VaultException(string message, Code code)
            : base(message)
        {
            ErrorCode = code;
        }

        public VaultException(string message, Code code, Exception innerException)
            : base(message, innerException)
        {
            ErrorCode = code;
        }

        public Code ErrorCode { get; private set; }
    }

    public class VaultSecurityException : VaultException
    {
        public VaultSecurityException(string message)
            : base(message, Code.PermissionDenied)
        {
        }
    }

    /// <summary>
    /// A library path (lib://folder/file) as the store keys it, with an optional ";r=N" (revision) or
    /// ";t=N" (transaction) suffix.
    /// </summary>
    public class VString
    {
        public enum VStringOptionType
        {
            None,
            Revision,
            Transaction
        }

        public VString(string path)
        {
            int option = path.IndexOf(';');
            if (option >= 0)
            {
                string suffix = path.Substring(option + 1);
                OptionType = suffix.StartsWith("t=") ? VStringOptionType.Transaction : suffix.StartsWith("r=") ? VStringOptionType.Revision : VStringOptionType.None;
                int value;
                int.TryParse(suffix.Substring(Math.Min(2, suffix.Length)), out value);
                OptionValue = value;
                path = path.Substring(0, option);
            }
            Path = new NodeString(path).Path;
        }

        public string Path { get; private set; }
        public VStringOptionType OptionType { get; private set; }
        public int OptionValue { get; private set; }

        public override string ToString()
        {
            return Path;
        }
    }

    /// <summary>A library path split into its segments below lib://.</summary>
    public class NodeString
    {
        public const string RootNodePath = "lib://";
        private readonly System.Collections.Generic.List<string> _segments;

        public NodeString(string path)
        {
            string rest = path ?? string.Empty;
            if (rest.StartsWith(RootNodePath, StringComparison.OrdinalIgnoreCase))
                rest = rest.Substring(RootNodePath.Length);
            _segments = rest.Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries).ToList();
        }

        public static bool IsRoot(string path)
        {
            return new NodeString(path).IsRoot();
        }

        public bool IsRoot()
        {
            return _segments.Count == 0;
        }

        public int Segments
        {
            get { return _segments.Count; }
        }

        /// <summary>Drops the last segment (moves to the parent).</summary>
        public void Remove()
        {
            if (_segments.Count > 0)
                _segments.RemoveAt(_segments.Count - 1);
        }

        public string Path
        {
            get { return RootNodePath + string.Join("/", _segments); }
        }

        public override string ToString()
        {
            return Path;
        }
    }

    /// <summary>Library settings from the application configuration.</summary>
    public class Settings
    {
        /// <summary>App setting LibrarianShowExceptionMessages: show errors in a message box as well.</summary>
        public bool ShowExceptionMessages
        {
            get { return string.Equals(ConfigurationManager.AppSettings["LibrarianShowExceptionMessages"], "true", StringComparison.OrdinalIgnoreCase); }
        }
    }

    /// <summary>The library's file workflow.</summary>
    public class Workflow
    {
        /// <summary>True when some library item carries a published workflow state.</summary>
        public bool HasPublishedWorkflowState
        {
            get { return Repository.HasPublishedItems(); }
        }
    }

    /// <summary>The run-permission check an SDK caller may switch off.</summary>
    public static class SecuritySupport
    {
        public static bool ValidationEnabled { get; set; } = true;

        public static void ValidatePermission(SecurityPermission permission)
        {
            if (ValidationEnabled && !SecurityManager.Instance.HasPermission(permission))
                throw new VaultSecurityException(SecurityManager.SecurityPermissionText(permission));
        }
    }

    /// <summary>While in scope, permission checks on this thread show no override prompt.</summary>
    public class SuppressSecurityUI : IDisposable
    {
        [ThreadStatic]
        private static int _depth;
        private bool _disposed;

        public SuppressSecurityUI()
        {
            _depth++;
        }

        public static bool Active
        {
            get { return _depth > 0; }
        }

        public void Dispose()
        {
            if (!_disposed)
            {
                _depth--;
                _disposed = true;
            }
        }
    }

    /// <summary>
    /// A library call made on behalf of a non-interactive caller (a repository, a service): no security prompts
    /// while in scope.
    /// </summary>
    public class ScopedSecurityContext : SuppressSecurityUI
    {
    }
}
