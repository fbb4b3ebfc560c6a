/*
 * Watches an FTP folder by polling, since FTP has no change notifications. A one-shot timer runs
 * TimerCallback, which lists the folder with LIST, splits the entries into file and folder
 * dictionaries keyed by name, and diffs them against the snapshot saved from the last complete
 * listing. The diff raises Created, Deleted, Renamed and Changed events. A rename is inferred when
 * exactly one new entry has the same size and timestamp as a vanished file, or the same timestamp
 * for a folder. With IncludeSubdirectories set, each subfolder gets a child watcher, stored in its
 * folder info under WatcherItem and polled recursively from the parent's callback.
 */
using System.Security.Permissions;

namespace Seagull.Repository.Repositories.Ftp
{
  using System;
  using System.Collections.Generic;
  using System.Diagnostics;
  using System.IO;
  using System.Linq;
  using System.Text.RegularExpressions;
  using System.Threading;
  using Seagull.Framework.Utility;
  using Seagull.Repository.Exceptions;
  using Seagull.Repository.Interfaces;

  internal class Ftp_Watcher : RepositoryWatcher
  {
    /// <summary>
    /// Milliseconds between polls: 3000 means 3 seconds.
    /// </summary>
    private const int DefaultPollingInterval = 3000;
    /// <summary>
    /// Key under which a subfolder's child watcher is stored in that folder info's Custom
    /// collection.
    /// </summary>
    private static readonly string WatcherItem = "WATCHER";
    private int _pollingInterval = DefaultPollingInterval;

    private bool _isDisposed;

    private Ftp_Folder _rootFolder;

    /// <summary>
    /// Started with no period and rearmed by hand after each poll, so the next poll starts only
    /// after the previous one has finished.
    /// </summary>
    private Timer _timer;

    #region Methods

    #region Control

    /// <summary>
    /// Replaces any existing timer. A dueTime of 0 makes the first poll run right away on a
    /// thread-pool thread.
    /// </summary>
    private void StartPolling(int dueTime = 0, int interval = DefaultPollingInterval)
    {
      if (_timer != null)
      {
        _timer.Dispose();
      }

      _pollingInterval = interval;
      _timer = new Timer(TimerCallback);
      _timer.Change(dueTime, Timeout.Infinite);
    }

    /// <summary>
    /// The EnableRaisingEvents setter clears the flag before calling this, and TimerCallback checks
    /// that flag before rearming.
    /// </summary>
    private void StopPolling()
    {
      if (_timer != null)
      {
        _timer.Dispose();
        _timer = null;
      }
    }

    #endregion

    #region Support

    #region CompareProperties

    /// <summary>
    /// Starts at 0, and PollingFolderStatus does nothing while it is 0, so a filter has to be set
    /// before any events can appear.
    /// </summary>
    private NotifyFilters _notifyFilter;
    public static NotifyFilters ValidNotifyFilters
    {
      get
      {
        return NotifyFilters.FileName | NotifyFilters.DirectoryName
            | NotifyFilters.Size | NotifyFilters.LastWrite;
      }
    }

    /// <summary>
    /// Snapshots from the last complete listing, keyed by entry name. They are null until the first
    /// poll, which therefore only records a baseline and raises no events.
    /// </summary>
    private Dictionary<string, RepositoryFileInfo> _savedFileCollection;
    private Dictionary<string, RepositoryFolderInfo> _savedDirectoryCollection;
    
    private bool _enableRaisingEvents;

    #endregion

    #endregion

    #endregion

    #region Properties

    /// <summary>
    /// The getter needs Path to have been set first. The setter keeps the current folder when the
    /// name is unchanged; otherwise it builds a new Ftp_Folder from RepositorySettings, so those
    /// settings must be assigned before Path.
    /// </summary>
    public override string Path
    {
      get
      {
        return _rootFolder.FullName;
      }
      set
      {
        if (string.IsNullOrEmpty(value))
        {
          throw new RepositoryException(Properties.Resources.Msg_Repository_Watcher_PathNullOrEmpty);
        }

        if (_rootFolder == null || _rootFolder.FullName != value)
        {
          _rootFolder = new Ftp_Folder(value, RepositorySettings);
        }
      }
    }

    /// <summary>
    /// Example: Attributes | FileName is stored as FileName. A value with none of the four
    /// supported flags stores 0, which turns polling into a no-op.
    /// </summary>
    public override NotifyFilters NotifyFilter
    {
      get
      {
        return _notifyFilter;
      }
      set
      {
        // Filter out invalid flags
        _notifyFilter = value & ValidNotifyFilters;
      }
    }

    /// <summary>
    /// Only a real change has an effect. true starts an immediate poll and false disposes the
    /// timer.
    /// </summary>
    public override bool EnableRaisingEvents
    {
      get
      {
        return _enableRaisingEvents;
      }
      set
      {
        if (_enableRaisingEvents != value)
        {
          _enableRaisingEvents = value;

          if (value)
          {
            StartPolling();
          }
          else
          {
            StopPolling();
          }
        }
      }
    }

    #endregion

    #region Methods

    protected override void Dispose(bool disposing)
    {
      if (!_isDisposed)
      {
        if (disposing)
        {
          // A poll running now sees the cleared flag and neither polls again nor rearms the timer.
          _enableRaisingEvents = false;
          if (_timer != null)
          {
            _timer.Dispose();
          }
        }

        _isDisposed = true;
      }
    }

    #region Compare Directory & File Difference

    #region Support

    /// <summary>
    /// Returns the values of setA whose keys are missing from setB, in setA's key order. Example:
    /// A{a,b} and B{b,c} give [A[a]]. Keys are compared with setB's comparer, which is
    /// case-sensitive for these dictionaries.
    /// </summary>
    private static List<_ValueType> SetDifference<_KeyType, _ValueType>(
      Dictionary<_KeyType, _ValueType> setA, Dictionary<_KeyType, _ValueType> setB)
    {
      List<_ValueType> list = new List<_ValueType>();

      foreach (_KeyType key in setA.Keys)
      {
        if (!setB.ContainsKey(key))
        {
          list.Add(setA[key]);
        }
      }

      return list;
    }

    private string GetFullPath(string fileName)
    {
      return Seagull.Repository.Path.Combine(Path, fileName);
    }


    #endregion

    /// <summary>
    /// Each vanished file is matched against the remaining new files by equal Length and
    /// LastWriteTime. Exactly one match raises Renamed and removes that entry, so it can neither be
    /// claimed again nor reported as Created. Zero or several matches raise Deleted. Example: a.txt
    /// disappears and b.txt and c.txt appear, all 10 bytes at 12:00; this gives Deleted a.txt, then
    /// Created b.txt and c.txt.
    /// </summary>
    private void CompareFileNames(Dictionary<string, RepositoryFileInfo> fileCollection)
    {
      if (_savedFileCollection == null)
      {
        return;
      }

      List<RepositoryFileInfo> oldItems = SetDifference(_savedFileCollection, fileCollection);
      List<RepositoryFileInfo> newItems = SetDifference(fileCollection, _savedFileCollection);
      foreach (var oldItem in oldItems)
      {
        ThrowIfCanceled();
        
        DateTime modifiedTime = oldItem.LastWriteTime;
        long size = oldItem.Length;
        string movedFrom = oldItem.Name;

        List<RepositoryFileInfo> matched = newItems.FindAll(item => item.Length == size && item.LastWriteTime == modifiedTime);
        if (matched.Count == 1)
        {
          newItems.Remove(matched[0]);
          string movedTo = matched[0].Name;

          var repositoryItem = new Ftp_File(matched[0].FullName, _rootFolder.Settings);
          OnRenamed(new RepositoryRenameEventArgs(WatcherChangeTypes.Renamed
            , GetFullPath(movedTo), movedTo, GetFullPath(movedFrom), movedFrom, repositoryItem));
        }
        else
        {
          var repositoryItem = new Ftp_File(oldItem.FullName, _rootFolder.Settings);
          OnDeleted(new RepositoryWatcherEventArgs(WatcherChangeTypes.Deleted
            , GetFullPath(movedFrom), movedFrom, repositoryItem));
        }
      }

      foreach (var newItem in newItems)
      {
        ThrowIfCanceled();
        
        string newItemName = newItem.Name;
        if (!string.IsNullOrEmpty(newItemName))
        {
          var repositoryItem = new Ftp_File(newItem.FullName, _rootFolder.Settings);
          OnCreated(new RepositoryWatcherEventArgs(WatcherChangeTypes.Created
            , GetFullPath(newItemName), newItemName, repositoryItem));
        }
      }
    }

    /// <summary>
    /// Only names present in both snapshots are checked, so renamed or new files are skipped. Each
    /// enabled check raises its own Changed event, which means a file whose time and size both
    /// changed raises two.
    /// </summary>
    private void CompareFileChange(Dictionary<string, RepositoryFileInfo> fileCollection)
    {
      bool needLastWriteTimeCheck = (_notifyFilter & NotifyFilters.LastWrite) != 0;
      bool needFileLengthCheck = (_notifyFilter & NotifyFilters.Size) != 0;

      if (_savedFileCollection == null || !needLastWriteTimeCheck && !needFileLengthCheck)
      {
        return;
      }

      foreach (string originalFileName in _savedFileCollection.Keys)
      {
        ThrowIfCanceled();
        
        if (fileCollection.ContainsKey(originalFileName))
        {
          if (needLastWriteTimeCheck)
          {
            DateTime originalLastWrite = _savedFileCollection[originalFileName].LastWriteTime;
            DateTime newLastWrite = fileCollection[originalFileName].LastWriteTime;
            if (newLastWrite != originalLastWrite)
            {
              var repositoryItem = new Ftp_File(fileCollection[originalFileName].FullName, _rootFolder.Settings);
              OnChanged(new RepositoryWatcherEventArgs(WatcherChangeTypes.Changed
                , GetFullPath(originalFileName), originalFileName, repositoryItem));
            }
          }

          if (needFileLengthCheck)
          {
            if (_savedFileCollection[originalFileName].Length != fileCollection[originalFileName].Length)
            {
              var repositoryItem = new Ftp_File(fileCollection[originalFileName].FullName, _rootFolder.Settings);
              OnChanged(new RepositoryWatcherEventArgs(WatcherChangeTypes.Changed
                , GetFullPath(originalFileName), originalFileName, repositoryItem));
            }
          }
        }
      }
    }

    /// <summary>
    /// Works like CompareFileNames, but folders are paired by LastWriteTime alone, because no size
    /// is compared.
    /// </summary>
    private void CompareDirectoryNames(Dictionary<string, RepositoryFolderInfo> folderCollection)
    {
      if (_savedDirectoryCollection == null)
      {
        return;
      }

      List<RepositoryFolderInfo> oldItems = SetDifference(_savedDirectoryCollection, folderCollection);
      List<RepositoryFolderInfo> newItems = SetDifference(folderCollection, _savedDirectoryCollection);
      foreach (var oldItem in oldItems)
      {
        ThrowIfCanceled();
        
        DateTime timestamp = oldItem.LastWriteTime;
        string movedFrom = oldItem.Name;

        List<RepositoryFolderInfo> matched = newItems.FindAll(item => item.LastWriteTime == timestamp);
        if (matched.Count == 1)
        {
          string movedTo = matched[0].Name;
          newItems.Remove(matched[0]);

          var repositoryItem = new Ftp_Folder(matched[0].FullName, _rootFolder.Settings);
          OnRenamed(new RepositoryRenameEventArgs(WatcherChangeTypes.Renamed
            , GetFullPath(movedTo), movedTo, GetFullPath(movedFrom), movedFrom, repositoryItem));
        }
        else
        {
          var repositoryItem = new Ftp_Folder(oldItem.FullName, _rootFolder.Settings);
          OnDeleted(new RepositoryWatcherEventArgs(WatcherChangeTypes.Deleted
            , GetFullPath(movedFrom), movedFrom, repositoryItem));
        }
      }

      foreach (var newItem in newItems)
      {
        ThrowIfCanceled();
        
        string newItemName = newItem.Name;
        if (!string.IsNullOrEmpty(newItemName))
        {
          var repositoryItem = new Ftp_Folder(newItem.FullName, _rootFolder.Settings);
          OnCreated(new RepositoryWatcherEventArgs(WatcherChangeTypes.Created
            , GetFullPath(newItemName), newItemName, repositoryItem));
        }
      }
    }

    /// <summary>
    /// The child watcher stored in the previous snapshot is reused, so it keeps its own baseline. A
    /// new child copies this watcher's settings, filters and event handlers, and always watches its
    /// own subfolders too. RepositorySettings is assigned before Path because the Path setter
    /// builds the folder from those settings.
    /// </summary>
    private Ftp_Watcher FindSubfolderWatcher(RepositoryFolderInfo subFolderInfo)
    {
      string subFolderName = subFolderInfo.Name;
      Ftp_Watcher result = null;

      if (_savedDirectoryCollection != null && _savedDirectoryCollection.ContainsKey(subFolderName))
      {
        result = _savedDirectoryCollection[subFolderName].Custom.GetPropertyValue<Ftp_Watcher>(WatcherItem);
        if (result != null)
        {
          return result;
        }
      }

      var subFolder = new Ftp_Folder(GetFullPath(subFolderInfo.Name), RepositorySettings);
      result = new Ftp_Watcher();
      result.RepositorySettings = RepositorySettings;
      result.Path = subFolder.FullName;
      result.IncludeSubdirectories = true;
      result.NotifyFilter = NotifyFilter;
      result.Filter = Filter;
      // The event state is copied without starting the child's own timer; the child is polled
      // only by the parent below.
      result._enableRaisingEvents = EnableRaisingEvents;
      ChainEventsTo(result);

      return result;
    }

    /// <summary>
    /// Lists the folder, builds new snapshots, raises events from the comparison and then polls the
    /// child watchers. A failure other than cancellation becomes an Error event, raised only while
    /// enabled.
    /// </summary>
    private void PollingFolderStatus()
    {
      if (_notifyFilter == 0)
        return;

      var newFileCollection = new Dictionary<string, RepositoryFileInfo>();
      var newDirectoryCollection = new Dictionary<string, RepositoryFolderInfo>();
      bool listingComplete = false;

      try
      {
        // The wildcard filter is matched case-insensitively, and an empty pattern disables
        // filtering. It applies only to files; folders are always collected.
        string regexFilter = StringUtility.WildcardToRegexPattern(Filter);
        Regex filterRegex = !string.IsNullOrEmpty(regexFilter) 
          ? new Regex(regexFilter, RegexOptions.IgnoreCase) 
          : null;

        StringReader reader = new StringReader(_rootFolder.GetDirectoryDetails(Path, CancelToken));

        string line = reader.ReadLine();
        // Reading stops at the first empty line, which then counts as the end of the listing.
        while (!string.IsNullOrEmpty(line))
        {
          Ftp_FileInfo fileInfo = null;
          // Each line is parsed as a file first and as a folder otherwise. A line that is neither
          // is dropped.
          if ((fileInfo = new Ftp_FileInfo(line)).Ftp.Supported)
          {
            string fileName = fileInfo.Name;
            if (filterRegex == null || filterRegex.IsMatch(fileName))
            {
              string newFileName = fileInfo.Name;
              fileInfo.SetFullName(GetFullPath(newFileName));
              // Assigning through the indexer means that, for a duplicate name, the later line
              // wins.
              newFileCollection[newFileName] = fileInfo;
            }
          }
          else
          {
            // For subfolder
            Ftp_FolderInfo folderInfo = new Ftp_FolderInfo(line);
            if (((IFtp_FolderInfo)folderInfo).Supported)
            {
              folderInfo.FullName_Internal = GetFullPath(folderInfo.Name);
              newDirectoryCollection[folderInfo.Name] = folderInfo;
              if (IncludeSubdirectories)
              {
                newDirectoryCollection[folderInfo.Name].Custom.Add(WatcherItem, FindSubfolderWatcher(folderInfo));
              }
            }
          }

          line = reader.ReadLine();
        }  // end of while (!string.IsNullOrEmpty(line))
        listingComplete = true;

        // While events are disabled the comparisons are skipped, but the finally still saves the
        // new snapshots.
        if (EnableRaisingEvents)
        {
          if ((_notifyFilter & NotifyFilters.FileName) != 0)
          {
            CompareFileNames(newFileCollection);
          }

          if ((_notifyFilter & NotifyFilters.DirectoryName) != 0)
          {
            CompareDirectoryNames(newDirectoryCollection);
          }

          if ((_notifyFilter & NotifyFilters.LastWrite) != 0 || (_notifyFilter & NotifyFilters.Size) != 0)
          {
            CompareFileChange(newFileCollection);
          }

          if (IncludeSubdirectories)
          {
            foreach (var repositoryItemInfo in newDirectoryCollection.Values)
            {
              Ftp_Watcher subWatcher = repositoryItemInfo.Custom.GetPropertyValue<Ftp_Watcher>(WatcherItem);
              if (subWatcher != null)
              {
                // Children are polled inside this same callback and have no timer of their own.
                // Each one catches its own errors, except cancellation.
                subWatcher.PollingFolderStatus();
              }
            }
          }
        }
      }
      catch (Exception ex)
      {
        if (ex is OperationCanceledException)
        {
          throw;
        }

        if (EnableRaisingEvents)
        {
          OnError(new RepositoryWatcherErrorEventArgs(ex));
        }
      }
      finally
      {
        // The new listings are saved only once the whole listing was read, so a failed listing
        // keeps the previous baseline for the next comparison.
        if (listingComplete)
        {
          _savedFileCollection = newFileCollection;
          _savedDirectoryCollection = newDirectoryCollection;
        }
      }
    }

    private void ThrowIfCanceled()
    {
      CancelToken.ThrowIfCancellationRequested();
    }

    /// <summary>
    /// When a poll takes longer than the interval, the next poll runs immediately without the
    /// timer. Example: with an interval of 3000, a 1200 ms poll rearms after 1800 ms, while a 3500
    /// ms poll gives -500 and loops straight away.
    /// </summary>
    private void TimerCallback(object state)
    {
      if (_rootFolder == null)
      {
        return;
      }

      Stopwatch sw = new Stopwatch();
      int dueTime = 0;
      var token = CancelToken;
      if (token.IsCancellationRequested)
      {
        // Clearing the flag through the property also disposes the timer.
        EnableRaisingEvents = false;
        return;
      }

      try
      {
        do
        {
          sw.Restart();
          PollingFolderStatus();
          sw.Stop();

          dueTime = Math.Min(_pollingInterval - (int)sw.Elapsed.TotalMilliseconds, _pollingInterval);
          if (CancelToken.IsCancellationRequested)
          {
            EnableRaisingEvents = false;
          }

        } while (dueTime <= 0 && _enableRaisingEvents);

        // continue to watch the directory status
        if (_enableRaisingEvents)
        {
          _timer.Change(dueTime, Timeout.Infinite);
        }
      }
      catch (Exception ex)
      {
        // Any exception reaching this point, cancellation from a poll included, stops polling and
        // is reported once through OnError.
        EnableRaisingEvents = false;
        OnError(new RepositoryWatcherErrorEventArgs(ex));
      }
    }
    #endregion

    #endregion
  }
}
