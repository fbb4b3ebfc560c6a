using System;
using System.Text.RegularExpressions;
using System.Timers;
using Seagull.Framework.Extensions;
using Seagull.Framework.Logging;
using Seagull.Repository;
using Seagull.Repository.FileTargets;

namespace Seagull.Integrations.Integrations
{
    /// <summary>
    /// This class raise a file system change event for a specific folder.
    /// The event instances are create based on either polling or file system watcher
    /// depending on the settings.
    /// </summary>
    internal class ScanFolderEventSource : IDisposable
    {
        private static Seagull.Framework.Logging.Log _log = new Seagull.Framework.Logging.Log();

        public event EventHandler ScanFolderEventHandler;

        public event EventHandler<ScanFolderErrorEventArgs> ScanFolderError;

        private FolderTarget _scanFolder;

        private DetectionMethod _detectionMethod;

        private Regex _filter;

        private bool _includeSubFolders;

        private int _pollingInterval;

        private bool _scanFolderAvailable = true;

        private Object _lockObj = new Object();

        private RepositoryWatcher _triggerEventFileWatcher = null;

        private RepositoryWatcher _scanFolderWatcher = null;

        private Timer _pollingTimer = null;

        private Timer _scanFolderAvailabilityCheckTimer = null;

        /// <summary>
        /// Create an instance of this class.
        /// </summary>
        /// <param name="scanFolder">The folder to watch.</param>
        /// <param name="defaultDetectionMethod">The method used to detect changes in the folder.</param>
        /// <param name="filter">The filter that file names must match to raise the event.</param>
        /// <param name="includeSubFolders">Whether sub folders are watched as well.</param>
        /// <param name="pollingInterval">The polling interval in milliseconds.</param>
        public ScanFolderEventSource(FolderTarget scanFolder, DetectionMethod defaultDetectionMethod, Regex filter, bool includeSubFolders, int pollingInterval)
        {
            this._scanFolder = scanFolder;
            this._detectionMethod = defaultDetectionMethod;
            this._filter = filter;
            this._includeSubFolders = includeSubFolders; 
            this._pollingInterval = pollingInterval;

            // A second watcher on the parent folder, filtered to the scan folder's own name, is
            // what reports the scan folder being deleted, created or renamed.
            String parentFolderPath = Seagull.Repository.Path.GetParentDirectory(this._scanFolder.Path);
            // A root path has no parent or name, so no folder watcher is made and only the 3
            // second availability check tracks the folder.
            if (!String.IsNullOrEmpty(parentFolderPath))
            {
                String scanFolderName = Seagull.Repository.Path.GetDirectoryName(this._scanFolder.Path);
                if (!String.IsNullOrEmpty(scanFolderName))
                {
                    _scanFolderWatcher = RepositoryWatcher.CreateInstance(parentFolderPath, _scanFolder.FileSystem.Settings);
                    _scanFolderWatcher.CancelToken = this._scanFolder.CancelToken;
                    _scanFolderWatcher.Filter = scanFolderName;
                    _scanFolderWatcher.NotifyFilter = System.IO.NotifyFilters.DirectoryName;
                    _scanFolderWatcher.Deleted += new Seagull.Repository.RepositoryWatcherEventHandler(ScanFolder_Deleted);
                    _scanFolderWatcher.Created += new Seagull.Repository.RepositoryWatcherEventHandler(ScanFolder_Created);
                    _scanFolderWatcher.Renamed += new Seagull.Repository.RepositoryWatcherRenamedEventHandler(ScanFolder_Renamed);
                    _scanFolderWatcher.Error += new Seagull.Repository.RepositoryWatcherErrorEventHandler(ScanFolderWatcher_Error);
                    _scanFolderWatcher.EnableRaisingEvents = true;
                }
            }

            // Called before the availability timer exists, so the first tick cannot race this
            // setup.
            EnableRaisingScanEvent(true);

            this._scanFolderAvailabilityCheckTimer = new Timer();
            this._scanFolderAvailabilityCheckTimer.Elapsed += new ElapsedEventHandler(CheckScanFolderAvailability);
            this._scanFolderAvailabilityCheckTimer.Interval = 3000;
            this._scanFolderAvailabilityCheckTimer.Start();
            this._scanFolderAvailabilityCheckTimer.Enabled = true;
        }

        private void CheckScanFolderAvailability(Object sender, ElapsedEventArgs e)
        {
            // TryEnter skips this tick when another thread holds the lock, for example
            // EnableRaisingScanEvent, instead of queuing ticks behind it.
            if (System.Threading.Monitor.TryEnter(_lockObj))
            {
                try
                {
                    // The timer is turned off while Exists() runs, so a slow or remote folder
                    // check cannot overlap the next 3000 ms tick.
                    _scanFolderAvailabilityCheckTimer.Enabled = false;


                    bool available = _scanFolder.Exists();


                    // If the scan folder runs from available to unavailable or vice versa,
                    // it needs to update the private variable as well as setting event raising.
                    if (_scanFolderAvailable != available)
                    {
                        _scanFolderAvailable = available;

                        EnableRaisingScanEvent(available);
                    }

                    // If Exists() throws, this line is skipped and the catch turns the timer
                    // back on, so availability checks go on.
                    _scanFolderAvailabilityCheckTimer.Enabled = true;
                }
                catch
                {
                    try { _scanFolderAvailabilityCheckTimer.Enabled = true; } catch { }
                }
                finally
                {
                    System.Threading.Monitor.Exit(_lockObj);
                }
            }
        }


        /// <summary>
        /// This allows to have event fired after a while as it is often useful for the listeners to follow this class such as
        /// event class to detect a file with the certain name of pattern. If it tries to find the file right away, it is likely to fail
        /// because the file has been just been created (thus, it is zero length). So, if the event can fire after a bit longer period,
        /// say 30 seconds, it will be very helpful.
        /// </summary>
        /// <param name="waitForMs"></param>
        public void FireScanEventAfter(double waitForMs)
        {
            Timer timer = new Timer();

            // The timer disposes itself after its single run, so a caller never has to keep or
            // dispose it. Each call starts its own independent timer.
            timer.Elapsed += new ElapsedEventHandler((sender, eventargs) =>
            {
                if (ScanFolderEventHandler != null)
                {
                    ScanFolderEventHandler(this, null);
                }

                timer.Dispose();
            });

            // With AutoReset off the event fires only once, for example once after 30000 ms when
            // waitForMs is 30000.
            timer.AutoReset = false;

            timer.Interval = waitForMs;

            timer.Enabled = true;
        }


        private void EnableRaisingScanEvent(bool bEnable)
        {
            // The folder watcher, the availability timer and the error path can all call this from
            // different threads. The lock keeps a watcher or timer from being created twice or
            // disposed while it is being created.
            lock (_lockObj)
            {
                _log.Trace("EnableRaisingScanEvent: {0}", bEnable);
                if (!bEnable)
                {
                    DisposeAndSetNull(ref _triggerEventFileWatcher);
                    DisposeAndSetNull(ref _pollingTimer);
                }
                else
                {
                    // The null checks make enabling idempotent, so a repeated Created or Renamed
                    // event does not stack a second watcher or timer.
                    if ((_detectionMethod == DetectionMethod.FileSystemWatcher) && (_triggerEventFileWatcher == null))
                    {
                        _triggerEventFileWatcher = RepositoryWatcher.CreateInstance(_scanFolder.Path, _scanFolder.FileSystem.Settings);
                        _triggerEventFileWatcher.IncludeSubdirectories = _includeSubFolders;
                        _triggerEventFileWatcher.Created += new Seagull.Repository.RepositoryWatcherEventHandler(FileInScanFolderChanged);
                        _triggerEventFileWatcher.Changed += new Seagull.Repository.RepositoryWatcherEventHandler(FileInScanFolderChanged);
                        _triggerEventFileWatcher.NotifyFilter = System.IO.NotifyFilters.FileName | System.IO.NotifyFilters.Attributes | System.IO.NotifyFilters.Size |
                            System.IO.NotifyFilters.LastWrite | System.IO.NotifyFilters.LastAccess | System.IO.NotifyFilters.CreationTime | System.IO.NotifyFilters.Security;
                        _triggerEventFileWatcher.EnableRaisingEvents = true;

                        // Check if there is any existing file and process them if there is any.
                        if (ScanFolderEventHandler != null)
                        {
                            ScanFolderEventHandler(this, null);
                        }
                    }

                    if ((_detectionMethod == DetectionMethod.Polling) && (_pollingTimer == null))
                    {
                        _pollingTimer = new Timer();
                        _pollingTimer.Elapsed += new ElapsedEventHandler(PollingTimerEvent);
                        _pollingTimer.Interval = _pollingInterval;
                        _pollingTimer.Start();
                        _pollingTimer.Enabled = true;
                    }
                }
            }
        }

        void FileInScanFolderChanged(Object sender, RepositoryWatcherEventArgs e)
        {
            // Only names matching _filter raise the event. Polling mode has no name to test, so it
            // fires on every tick.
            if (_filter.IsMatch(e.Name))
            {
                _log.Trace("File system changed event fired.");

                if (ScanFolderEventHandler != null)
                {
                    ScanFolderEventHandler(this, null);
                }
            }
        }

        private void PollingTimerEvent(System.Object source, ElapsedEventArgs e)
        {
            _log.Trace("Timer event for checking file system change fired.");

            if (ScanFolderEventHandler != null)
            {
                ScanFolderEventHandler(this, null);
            }
        }


        /// <summary>
        /// Watchers on a deleted folder would fail or report nothing, so they are dropped until the
        /// folder is seen again.
        /// </summary>
        private void ScanFolder_Deleted(System.Object sender, RepositoryWatcherEventArgs e)
        {
            _log.Trace("Scan folder is deleted.");

            EnableRaisingScanEvent(false);
        }

        private void ScanFolder_Created(System.Object sender, RepositoryWatcherEventArgs e)
        {
            _log.Trace("Scan folder is re-created.");

            EnableRaisingScanEvent(true);
        }

        private void ScanFolder_Renamed(System.Object sender, RepositoryRenameEventArgs e)
        {
            _log.Trace("Scan folder is renamed.");

            // If the scan folder is renamed back to the original folder (possible in Windows environment), 
            // it raises the event again.
            EnableRaisingScanEvent(_scanFolder.Exists());
        }

        void ScanFolderWatcher_Error(object sender, Seagull.Repository.RepositoryWatcherErrorEventArgs e)
        {
            String error = String.Format(Properties.Resources.Msg_ScanFolderEventSource_WatcherError, _scanFolder.Path, e.Exception.FlattenMessage());
            _log.Error(error);

            // Scanning is stopped here. _scanFolderAvailable is cleared as well, so the
            // availability timer turns scanning back on at its next check if the folder exists.
            lock (_lockObj)
            {
                EnableRaisingScanEvent(false);
                _scanFolderAvailable = false;
            }

            // The handler is copied to a local so a listener unsubscribing on another thread
            // cannot make it null between the check and the call.
            var handler = ScanFolderError;
            if (handler != null)
            {
                handler(this, new ScanFolderErrorEventArgs(error));
            }
        }

        private void DisposeAndSetNull(ref RepositoryWatcher watcher)
        {
            if (watcher != null)
            {
                watcher.Dispose();
                watcher = null;
            }
        }

        private void DisposeAndSetNull(ref Timer timer)
        {
            if (timer != null)
            {
                timer.Dispose();
                timer = null;
            }
        }

        /// <summary>
        /// The availability timer is disposed last. A tick already running may still call
        /// EnableRaisingScanEvent and recreate a watcher or polling timer after they were disposed.
        /// </summary>
        public void Dispose()
        {
            DisposeAndSetNull(ref _triggerEventFileWatcher);
            DisposeAndSetNull(ref _scanFolderWatcher);
            DisposeAndSetNull(ref _pollingTimer);
            DisposeAndSetNull(ref _scanFolderAvailabilityCheckTimer);
        }

        public class ScanFolderErrorEventArgs : EventArgs
        {
            public ScanFolderErrorEventArgs(String message)
            {
                Message = message;
            }

            public String Message { get; set; }
        }
    }
}
