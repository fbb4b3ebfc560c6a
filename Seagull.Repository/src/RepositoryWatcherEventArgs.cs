/*
 * Carries one watcher notification: the kind of change, the full path and name, and the
 * RepositoryItem it concerns. It is built either from direct values or by copying a
 * FileSystemEventArgs and adding the item.
 */
using System.IO;

namespace Seagull.Repository
{
  using System;

  public class RepositoryWatcherEventArgs : EventArgs
  {
    public RepositoryWatcherEventArgs(WatcherChangeTypes changeTypes, string fullPath, string name, RepositoryItem item)
    {
      ChangeType = changeTypes;
      FullPath = fullPath;
      Name = name;
      RepositoryItem = item;
    }

    public RepositoryWatcherEventArgs(FileSystemEventArgs args, RepositoryItem item)
    {
      ChangeType = args.ChangeType;
      FullPath = args.FullPath;
      Name = args.Name;
      RepositoryItem = item;
    }

    public WatcherChangeTypes ChangeType { get; private set; }
    public string FullPath { get; private set; }
    public string Name { get; private set; }
    public RepositoryItem RepositoryItem { get; private set; }
  }
}
