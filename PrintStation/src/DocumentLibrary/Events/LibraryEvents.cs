using System;
using PrintStation.Support;
using Seagull.Repository;

namespace PrintStation.DocumentLibrary.Events
{
    public enum LibraryChangeAction
    {
        Add,
        Delete,
    }

    public delegate void FilesChangedEventHandler(object sender, FilesChangedEventArgs e);

    public delegate void FoldersChangedEventHandler(object sender, FoldersChangedEventArgs e);

    /// <summary>
    /// A file added to or removed from a site: the file, or only its name when removed by name.
    /// </summary>
    public class FilesChangedEventArgs : EventArgs
    {
        public FilesChangedEventArgs(LibraryChangeAction action, RepositoryFile file)
        {
            Action = action;
            File = file;
            Name = file != null ? file.Name : null;
        }

        public FilesChangedEventArgs(LibraryChangeAction action, string name)
        {
            Action = action;
            Name = name;
        }

        public LibraryChangeAction Action { get; private set; }

        public RepositoryFile File { get; private set; }

        public string Name { get; private set; }
    }

    /// <summary>
    /// A folder added to or removed from a site: its location, or only its name when removed by name.
    /// </summary>
    public class FoldersChangedEventArgs : EventArgs
    {
        public FoldersChangedEventArgs(LibraryChangeAction action, LocationData location)
        {
            Action = action;
            Location = location;
            Name = location != null && location.Folder != null ? location.Folder.Name : null;
        }

        public FoldersChangedEventArgs(LibraryChangeAction action, string name)
        {
            Action = action;
            Name = name;
        }

        public LibraryChangeAction Action { get; private set; }

        public LocationData Location { get; private set; }

        public string Name { get; private set; }
    }
}
