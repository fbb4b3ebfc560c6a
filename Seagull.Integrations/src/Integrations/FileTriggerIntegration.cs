using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Xml.Serialization;

using Seagull.Framework.Collections;
using Seagull.Framework.Extensions;
using Seagull.Framework.Scripting;
using Seagull.Repository;
using Seagull.Repository.FileTargets;

using Path = Seagull.Repository.Path;
using IOPath = System.IO.Path;
using DateTime = System.DateTime;

namespace Seagull.Integrations.Integrations
{
    /// <summary>
    /// XmlSerializer omits a property whose value equals its DefaultValue attribute and, when
    /// reading, leaves an absent one at whatever the constructor set, so the constructor's defaults
    /// and these attributes have to agree.
    /// </summary>
    [Serializable]
    [XmlRoot("FileTriggerIntegration")]    //Version support
    public class FileTriggerIntegration : Integration, IFileFolderOptions, IFileSourceOptions
    {
        /// <summary>
        /// Name of the lock file in the scan folder used when multiple scanning is on. The same
        /// name is handed to GetSortedFileList, and ValidateScanFolder removes any file or folder
        /// already bearing it.
        /// </summary>
        private static readonly string _tokenFileName = "___cmdrScan";

        #region Constructors

        /// <summary>
        /// XmlSerializer calls this parameterless constructor, so every property starts at the
        /// values below before any serialized attributes are applied.
        /// </summary>
        public FileTriggerIntegration()
        {
            InitializeProperties_FileTriggerIntegration();
        }
        
        /// <summary>
        /// Each value here equals the property's DefaultValue attribute. Name is assigned before
        /// TypeName because TypeName is built from it.
        /// </summary>
        public void InitializeProperties_FileTriggerIntegration()
        {
            DetectionMethod = DetectionMethod.Immediate;
            PollingInterval = 1000;
            ScanFolder = new FolderTarget();
            MultipleScanning = true;
            Filter = string.Empty;
            FilterType = Seagull.Integrations.Integrations.FilterType.Wildcard;
            DetectionAction = FileAction.Rename;
            DetectionActionFileOperation = FileOperation.Serialize;
            DetectionExtension = string.Empty;
            // Milliseconds: 180000 ms is three minutes, the time a file may stay locked before
            // UpdateLockedFileTimeStamp logs a warning.
            LockedFileTimeout = 180000;
            Encoding = ActionTextEncoding.WindowsDefault;
            IncludeSubFolders = false;
            MoveToFolder = null;
            DetectedFileSortOrderList = new List<SortOrderItem>();
            DetectedFileMinimumSize = 0;
            // With -1 the maximum is left out of OnValidate's min/max comparison, which runs only
            // when both values are above -1.
            DetectedFileMaximumSize = -1;
            DetectedFileAge = -1;
            FailureAction = FileAction.Rename;
            FailureActionFileOperation = FileOperation.Serialize;
            FailureMoveToFolder = null;
            // No leading dot: GetMoveActionNewEventFileTarget finds where to insert a counter by
            // searching for "." followed by this value.
            FailureRenameExtension = "failed";
            Name = Properties.Resources.DefaultValue_FileTriggerIntegration_Name;
            TypeName = MakeIntegrationTypeName(Name);
        }

        #endregion Constructors
        
        #region Properties
        
        /// <summary>
        /// Passed unchanged to ScanFolderEventSource; OnRun does not consult
        /// CanUseImmediateDetectionMethod.
        /// </summary>
        [XmlAttribute]
        [DefaultValue(DetectionMethod.Immediate)]
        public DetectionMethod DetectionMethod { get; set; }

        /// <summary>
        /// True only when a scan folder is set and its FileSystem is a LocalFileSystem; any other
        /// file system reads as false.
        /// </summary>
        [XmlIgnore]
        public bool CanUseImmediateDetectionMethod
        {
            get
            {
                return ScanFolder != null && ScanFolder.FileSystem is LocalFileSystem;
            }
        }

        /// <summary>
        /// Handed to ScanFolderEventSource. OnValidate rejects zero or negative values only when
        /// DetectionMethod is Polling, so other methods accept any number here.
        /// </summary>
        [DefaultValue(1000)]
        [XmlAttribute]
        public int PollingInterval { get; set; }

        /// <summary>
        /// The configured folder, possibly with variables in its path or file system. OnRun works
        /// on state.ScanFolder, which starts as this object and is replaced by the result of
        /// ResolveFileSystem when something needs resolving.
        /// </summary>
        [XmlElement]
        public FolderTarget ScanFolder { get; set; }

        /// <summary>
        /// Holds the value as set, independent of the scan folder, so the setting comes back if the
        /// folder later moves to a local file system.
        /// </summary>
        private bool _multipleScanning = true;

        [XmlIgnore]
        public bool CanUseMultipleScanning
        {
            get
            {
                return ScanFolder != null && ScanFolder.FileSystem is LocalFileSystem;
            }
        }

        /// <summary>
        /// Example: stored true with a non-local scan folder reads as false here, so OnRun builds
        /// no token file target and the file helpers skip the token lock.
        /// </summary>
        [DefaultValue(true)]
        [XmlAttribute]
        public bool MultipleScanning
        {
            get
            {
                return CanUseMultipleScanning && _multipleScanning;
            }
            set
            {
                _multipleScanning = value;
            }
        }

        /// <summary>
        /// May contain variables; OnRun resolves them into state.Filter, and FilterType selects how
        /// GetFilterRegex turns the text into a Regex.
        /// </summary>
        [DefaultValue(("")), XmlAttribute]
        public string Filter { get; set; } = string.Empty;

        [XmlAttribute]
        [DefaultValue(Seagull.Integrations.Integrations.FilterType.Wildcard)]
        public FilterType FilterType { get; set; }

        /// <summary>
        /// In PerformDetectionAction, None leaves the file, Delete removes it, Move sends it to
        /// MoveToFolder and every other value renames it in place; it runs after the file was read
        /// and before the actions.
        /// </summary>
        [DefaultValue(FileAction.Rename)]
        [XmlAttribute]
        public FileAction DetectionAction { get; set; }
        
        /// <summary>
        /// Collision rule when a move or rename target already exists: Overwrite deletes the
        /// existing file, Timestamp inserts a timestamp into the name, and a name still taken after
        /// that gets a "(n)" counter; Serialize goes straight to the counter.
        /// </summary>
        [XmlAttribute]
        [DefaultValue(FileOperation.Serialize)]
        public FileOperation DetectionActionFileOperation { get; set; }
        
        /// <summary>
        /// May contain variables; resolved and checked at run time only when DetectionAction is
        /// Rename or Move, the two actions that build a new name from it.
        /// </summary>
        [DefaultValue(("")), XmlAttribute]
        public string DetectionExtension { get; set; } = string.Empty;

        /// <summary>
        /// Milliseconds. A file that cannot be read because it is locked gets a rescan scheduled
        /// after this delay, and a warning once it has stayed locked longer than this. OnValidate
        /// rejects zero or negative values.
        /// </summary>
        [DefaultValue(180000)]
        [XmlAttribute]
        public int LockedFileTimeout { get; set; }

        /// <summary>
        /// OnRun converts it once per run with ToSystemTextEncoding; the same encoding reads
        /// trigger files and rewrites them when a deleted file is restored. OnValidate checks that
        /// the conversion does not throw.
        /// </summary>
        [XmlAttribute]
        [DefaultValue(ActionTextEncoding.WindowsDefault)]
        public ActionTextEncoding Encoding { get; set; }

        /// <summary>
        /// Passed both to ScanFolderEventSource and to GetSortedFileList. Renamed files stay in
        /// their own subfolder, because the rename folder is split from the file's full path.
        /// </summary>
        [XmlAttribute]
        [DefaultValue(false)]
        public bool IncludeSubFolders { get; set; }
        
        /// <summary>
        /// An empty or whitespace path means the scan folder is used, and the detection move is
        /// then neither resolved nor validated separately.
        /// </summary>
        [XmlElement]
        public FolderTarget MoveToFolder { get; set; }

        /// <summary>
        /// Handed to GetSortedFileList to order each scan's batch; the loop takes files from the
        /// front, so this order decides which file is processed first.
        /// </summary>
        [XmlArrayItem("SortOrderItem")]
        [XmlArray("DetectedFileSortOrderItems")]
        public List<SortOrderItem> DetectedFileSortOrderList { get; set; }

        /// <summary>
        /// Together with DetectedFileMaximumSize and DetectedFileAge, passed to
        /// FileDetectionUtility.CheckFileCondition; a file failing it is skipped and may be looked
        /// at again through FireScanEventAfter.
        /// </summary>
        [XmlAttribute]
        [DefaultValue(0)]
        public int DetectedFileMinimumSize { get; set; }

        [DefaultValue(-1)]
        [XmlAttribute]
        public int DetectedFileMaximumSize { get; set; }

        [DefaultValue(-1)]
        [XmlAttribute]
        public int DetectedFileAge { get; set; }

        /// <summary>
        /// Used when actions fault or the file text cannot be saved as event data: None puts the
        /// file back where it was found, Delete removes it, and other values give it
        /// FailureRenameExtension, in FailureMoveToFolder for Move or in its own folder for Rename.
        /// A Canceled action status uses the None behavior regardless of this setting.
        /// </summary>
        [XmlAttribute]
        [DefaultValue(Seagull.Integrations.Integrations.FileAction.Rename)]
        public FileAction FailureAction { get; set; }

        /// <summary>
        /// Collision rule for the failure name, applied as for DetectionActionFileOperation, but
        /// the target is built without the CancelToken and the file's current location counts as
        /// free.
        /// </summary>
        [XmlAttribute]
        [DefaultValue(FileOperation.Serialize)]
        public FileOperation FailureActionFileOperation { get; set; }

        /// <summary>
        /// An empty or whitespace path falls back to the scan folder.
        /// </summary>
        [XmlElement]
        public FolderTarget FailureMoveToFolder { get; set; }

        /// <summary>
        /// Extension given to failed files; resolved and checked at run time for Rename and Move
        /// only.
        /// </summary>
        [DefaultValue(("failed")), XmlAttribute]
        public string FailureRenameExtension { get; set; }

        #endregion Properties
        
        #region Methods
        
        /// <summary>
        /// Processes files until KeepRunning turns false, the event source reports an error, or
        /// cancellation throws, then returns base.OnRun with the context it was given. Exceptions
        /// while setting variables and running the actions for one file are caught and counted;
        /// they do not end the loop.
        /// </summary>
        protected override ActionContext OnRun(ActionContext actionContext, IntegrationAction actionProperties)
        {
            var properties = actionProperties as FileTriggerIntegration;
            // One state object per run; the helpers read resolved values from it rather than from
            // the configured properties.
            var state = new FileTriggerIntegrationState(properties);
            // Starts signaled so the first WaitForNextEvent returns at once and the folder is
            // scanned as soon as the run begins, without waiting for a notification.
            var scanEvent = new System.Threading.AutoResetEvent(true);
            // Set only by the ScanFolderError handler; once set, WaitForNextEvent returns false
            // and the loop ends.
            var errorEvent = new System.Threading.AutoResetEvent(false);

            ScanFolderEventSource eventSource = null;

            // The counter cache is read only when building a move or rename name, so it is created
            // only if the detection or failure action can need one.
            if (properties.DetectionAction == FileAction.Rename || properties.DetectionAction == FileAction.Move ||
                properties.FailureAction == FileAction.Rename || properties.FailureAction == FileAction.Move)
            {
                state.FileRenameIndexCache = new Cache<string, int>(100);
            }

            // Must run before the token target is built, because it may replace state.ScanFolder
            // with the resolved folder whose path the token file uses. A failed validation throws
            // here, ending the run before any scanning.
            OnRunVariableSubstituteAndValidate(state, actionContext);

            // Token file target directly in the resolved scan folder, built without the
            // CancelToken; null when multiple scanning is off, which switches the per-file lock
            // and the Safely helpers to their unlocked path.
            state.TokenFileTarget = properties.MultipleScanning ? ConvertToFileTarget(Path.Combine(state.ScanFolder.Path, _tokenFileName), state.ScanFolder.FileSystem, false) : null;

            // The folder object is taken once; every later listing in the loop runs against it.
            var scanFolder = state.ScanFolder.Folder;

            try
            {
                // Built from the resolved filter, so a filter containing variables matches what
                // those variables held when the run started.
                var filterRegex = FileDetectionUtility.GetFilterRegex(state.Filter, properties.FilterType);
                var systemTextEncoding = properties.Encoding.ToSystemTextEncoding();
                
                // Created after the regex so the watcher and GetSortedFileList are given the same
                // filter.
                eventSource = new ScanFolderEventSource(state.ScanFolder, properties.DetectionMethod, filterRegex, properties.IncludeSubFolders, properties.PollingInterval);

                // Every scan notification only sets scanEvent. Being an AutoResetEvent, several
                // Sets before the loop waits collapse into one wake-up, and a batch still in
                // progress skips the wait entirely.
                eventSource.ScanFolderEventHandler += delegate { scanEvent.Set(); };

                // Errors are logged against the run's context, then errorEvent ends the loop at
                // the next WaitForNextEvent.
                eventSource.ScanFolderError += delegate(object sender, ScanFolderEventSource.ScanFolderErrorEventArgs eventArgs)
                {
                    WriteMessage(actionContext, ActionMessageLevel.Error, eventArgs.Message);
                    errorEvent.Set();
                };
                
                // Null or empty means no batch is pending and the next iteration must wait and
                // rescan.
                List<string> fileList = null;

                // The batch is drained before waiting again. Example: a scan returns [a, b, c];
                // the next three iterations take a, b and c without waiting, and the fourth calls
                // WaitForNextEvent. A file put back because the token was busy keeps the list
                // non-empty, so it is retried without a wait.
                while (KeepRunning && ((fileList != null && fileList.Count > 0) || WaitForNextEvent(scanEvent, errorEvent)))
                {
                    ThrowIfCanceled();

                    // Each file's variables and messages go into a fresh clone of the run's
                    // context.
                    var sourceActionContext = actionContext.Clone();

                    if (fileList == null || fileList.Count == 0)
                    {
                        // A new listing is made only when the previous batch is used up; files
                        // that appear meanwhile wait for the next scan.
                        fileList = FileDetectionUtility.GetSortedFileList(sourceActionContext, scanFolder, filterRegex, properties.IncludeSubFolders, properties.DetectedFileSortOrderList, properties, CancelToken, _tokenFileName);

                        // With an empty listing, continue returns to the loop condition, which now
                        // calls WaitForNextEvent.
                        if (fileList == null || fileList.Count == 0)
                            continue;

                        // Drops locked-file timestamps for paths missing from this listing, so the
                        // dictionary only tracks files that are still listed.
                        RemoveUselessLockedFileTimeStamp(state, fileList);
                    }

                    // Files are taken from the front so the sort order decides processing order.
                    string fileFullPath = fileList[0];

                    fileList.RemoveAt(0);

                    // This target carries the run's CancelToken.
                    var eventFileTarget = ConvertToFileTarget(fileFullPath, state.ScanFolder.FileSystem, true);
                    // Files failing the size or age check are skipped without counting a trigger.
                    if (!OnRunCheckFileCondition(state, eventFileTarget, eventSource))
                        continue;

                    // A fresh Guid is marked for each file that passes the size and age check,
                    // before the token lock or the read.
                    MarkIntegrationEvent(Guid.NewGuid());

                    FileTarget newEventFileTarget = null;
                    string contents = null;

                    try
                    {
                        // The token lock is held only for reading the file and applying the
                        // detection action; the actions run after it is released.
                        if (state.TokenFileTarget != null)
                        {
                            state.TokenFileLock = AcquireTokenFileLock(state.TokenFileTarget);

                            // Another holder has the token: the file goes back to the front and
                            // the loop retries after 200 ms, or sooner if cancellation is
                            // signaled.
                            if (state.TokenFileLock == null)
                            {
                                fileList.Insert(0, fileFullPath);

                                CancelToken.WaitHandle.WaitOne(200);
                                continue;
                            }
                        }

                        // Null contents means the file was not read or the detection action
                        // failed; either way the file is skipped below.
                        contents = OnRunPerformDetectionAction(sourceActionContext, state, eventFileTarget, systemTextEncoding, eventSource, out newEventFileTarget);
                    }
                    finally
                    {
                        // Also runs for the continue above; releasing unlocks and deletes the
                        // token file and nulls state.TokenFileLock, and does nothing when no lock
                        // was taken.
                        ReleaseTokenFileLock(state.TokenFileTarget, ref state.TokenFileLock);
                    }

                    // The file was unreadable, locked or gone, or the detection action threw; no
                    // trigger is counted for it.
                    if (contents == null)
                    {
                        continue;
                    }
                    
                    // Set only after the actions finish; any exit before that counts the trigger
                    // as failed in the finally below.
                    var succeeded = false;

                    try
                    {
                        // Detected* variables get the original path and File* variables the path
                        // after the detection action. If the text cannot be saved as event data,
                        // the failure action runs, and the continue still passes through the
                        // finally, so the trigger counts as failed.
                        if (!SetContextVariables(sourceActionContext, properties, fileFullPath, newEventFileTarget?.Path, contents))
                        {
                            PerformFailureAction(sourceActionContext, state, contents, systemTextEncoding, eventFileTarget, newEventFileTarget);
                            continue;
                        }

                        // Handles Canceled and Faulted statuses itself by restoring the file or
                        // running the failure action.
                        OnRunRunActionGroup(state, sourceActionContext, contents, systemTextEncoding, eventFileTarget, newEventFileTarget);

                        // Actions.RunSuccessfully decides success, not the status the call above
                        // returns.
                        succeeded = Actions.RunSuccessfully;
                    }
                    catch (Exception e)
                    {
                        // OperationCanceledException is not logged but still counts as failed; no
                        // exception is rethrown, so the loop goes on to its next condition check.
                        // Other exceptions are logged, the full exception text only at Trace
                        // level.
                        if (!(e is OperationCanceledException))
                        {
                            WriteMessage(sourceActionContext, ActionMessageLevel.Error, Properties.Resources.Msg_FileTriggerIntegration_FailedToProcessTriggerEventFile, Path.GetFileName(fileFullPath));
                            WriteMessage(sourceActionContext, ActionMessageLevel.Trace, "Unexpected program failure. Exception:" + e);
                        }
                        succeeded = false;
                    }
                    finally
                    {
                        // Every file that reached this step is counted once, successful or not.
                        IncreaseTriggerCount(succeeded);
                    }
                }
            }
            finally
            {
                // Disposed on every exit from the loop, including exceptions thrown inside it.
                eventSource?.Dispose();
            }

            // Called with the original context, not a per-file clone.
            return base.OnRun(actionContext, actionProperties);
        }

        /// <summary>
        /// Returns false to skip the file. If the check also reports a positive pending interval, a
        /// scan is scheduled after it so the skipped file is looked at again without waiting for
        /// another change in the folder; NaN, zero or a negative value schedules nothing.
        /// </summary>
        private bool OnRunCheckFileCondition(FileTriggerIntegrationState state, FileTarget eventFileTarget, ScanFolderEventSource eventSource)
        {
            double pendingInterval = double.NaN;
            if (!FileDetectionUtility.CheckFileCondition(state.Properties.DetectedFileMinimumSize, state.Properties.DetectedFileMaximumSize, state.Properties.DetectedFileAge, eventFileTarget, CancelToken, out pendingInterval))
            {
                if (!double.IsNaN(pendingInterval) && pendingInterval > 0)
                {
                    eventSource.FireScanEventAfter(pendingInterval);
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads the file and, only when text came back, applies the detection action and clears
        /// the file's locked timestamp. Returns the text, or null when reading gave nothing or any
        /// step threw; exceptions, including those PerformDetectionAction rethrows after logging,
        /// are logged at Trace and become null.
        /// </summary>
        private string OnRunPerformDetectionAction(ActionContext actionContext, FileTriggerIntegrationState state, FileTarget oldEventFileTarget, Encoding encoding, ScanFolderEventSource eventSource, out FileTarget newEventFileTarget)
        {
            newEventFileTarget = null;
            var oldEventFileFullPath = oldEventFileTarget.Path;
            try
            {
                // Times are captured before reading, so RestoreDeletedFile can later recreate a
                // deleted file with its original creation, write and access times.
                GetFileDateTimes(oldEventFileTarget, ref state.TriggerEventFileCreationTime, ref state.TriggerEventFileLastWriteTime, ref state.TriggerEventFileLastAccessTime);
                string contents = ReadTriggerEventFileContents(actionContext, state, oldEventFileTarget, encoding, eventSource);
                if (contents != null)
                {
                    newEventFileTarget = PerformDetectionAction(actionContext, state, oldEventFileTarget);
                    // Passing false removes the entry, keyed by the same path
                    // ReadTriggerEventFileContents uses when the file is locked.
                    UpdateLockedFileTimeStamp(actionContext, state, oldEventFileFullPath, false, state.Properties.LockedFileTimeout);
                    return contents;
                }
            }
            catch(Exception e)
            {
                WriteMessage(actionContext, ActionMessageLevel.Trace, "Failed in processing '{0}', exception = '{1}'", oldEventFileTarget.Path, e);
            }
            return null;
        }

        /// <summary>
        /// Only Canceled and Faulted lead to file handling: Canceled restores the file to its
        /// detected place whatever FailureAction says, while Faulted logs and applies
        /// FailureAction. Any other status leaves the file as the detection action left it.
        /// </summary>
        private IntegrationActionStatus OnRunRunActionGroup(FileTriggerIntegrationState state, ActionContext actionContext, string eventData, Encoding encoding, FileTarget oldEventFileTarget, FileTarget newEventFileTarget)
        {
            // Created is only a placeholder; the value returned is Actions.Status read after
            // RunActions.
            var integrationActionStatus = IntegrationActionStatus.Created;
            RunActions(actionContext);
            integrationActionStatus = Actions.Status;
            string errorMessage;
            switch (integrationActionStatus)
            {
                case IntegrationActionStatus.Canceled:
                    PerformFailureActionNone(actionContext, state, eventData, encoding, oldEventFileTarget, newEventFileTarget);
                    break;
                case IntegrationActionStatus.Faulted:
                    errorMessage = string.Format(Properties.Resources.Msg_FileTriggerIntegration_FailedToProcessTriggerEventFile, Path.GetFileName(oldEventFileTarget.Path));
                    WriteMessage(actionContext, ActionMessageLevel.Error, errorMessage);
                    PerformFailureAction(actionContext, state, eventData, encoding, oldEventFileTarget, newEventFileTarget);
                    break;
            }
            return integrationActionStatus;
        }

        /// <summary>
        /// Builds the state's working values from the configured ones, substituting variables only
        /// where a value contains them and validating each substituted value, because OnValidate
        /// skips the checks for values that still hold variables. The validators throw
        /// InvalidIntegrationActionException, which ends OnRun before scanning starts.
        /// </summary>
        private void OnRunVariableSubstituteAndValidate(FileTriggerIntegrationState state, ActionContext actionContext)
        {
            var properties = state.Properties;
            //Resolve variable and validate Scan folder
            if (state.ScanFolder.Path.HasUnresolvedVariables() || state.ScanFolder.FileSystem.IsUnresolvedFileSystem)
            {
                // The resolved folder is validated here, which also removes a leftover token file
                // or folder inside it.
                state.ScanFolder = state.ScanFolder.ResolveFileSystem(actionContext.Variables);
                state.ScanFolder.Path = ((VariableDictionary)actionContext.Variables).SubstituteTwice(state.ScanFolder.Path);
                ValidateScanFolder(actionContext, state.ScanFolder, properties);
            }                      

            //Resolve variable and validate Filter
            state.Filter = properties.Filter;
            // A filter without variables is used as written and not validated again here.
            if (state.Filter.HasUnresolvedVariables())
            {
                state.Filter = ((VariableDictionary)actionContext.Variables).SubstituteTwice(state.Filter);
                FileDetectionUtility.ValidateFilter(state.Filter, properties);
            }

            //Resolve variable and validate Detection Extension
            state.DetectionExtension = properties.DetectionExtension;
            // The extension is resolved only for Rename and Move, the two actions that build a new
            // name from it.
            if ((properties.DetectionAction == FileAction.Rename || properties.DetectionAction == FileAction.Move))
            {
                if (state.DetectionExtension.HasUnresolvedVariables())
                {
                    state.DetectionExtension = ((VariableDictionary)actionContext.Variables).SubstituteTwice(state.DetectionExtension);
                    // Checked against the resolved filter, so a resolved extension that would make
                    // the renamed file match the filter again is rejected.
                    ValidateDetectionExtension(state.DetectionExtension, state.Filter, properties.FilterType, properties.DisplayName);
                }
            }

            //Resolve variable and validate Move To Folder
            state.MoveToFolder = FolderTarget.IsPathNullOrWhiteSpace(properties.MoveToFolder) ? state.ScanFolder : properties.MoveToFolder;

            // MoveToFolder was set to the scan folder when empty. It is resolved only when the
            // move goes elsewhere, comparing its configured path with the already resolved scan
            // folder path as strings.
            if (properties.DetectionAction == FileAction.Move && state.MoveToFolder.Path != state.ScanFolder.Path)
            {
                if (state.MoveToFolder.Path.HasUnresolvedVariables() || state.MoveToFolder.FileSystem.IsUnresolvedFileSystem)
                {
                    // This changes a copy, so properties.MoveToFolder keeps its variables for
                    // later runs.
                    state.MoveToFolder = new FolderTarget { Path = state.MoveToFolder.Path, FileSystem = state.MoveToFolder.FileSystem, CancelToken = state.MoveToFolder.CancelToken };
                    // Path and file system are substituted on the copy; ValidateMoveToFolder then
                    // creates the folder if it is missing and checks it can be read and written.
                    state.MoveToFolder.Path = ((VariableDictionary)actionContext.Variables).SubstituteTwice(state.MoveToFolder.Path);
                    state.MoveToFolder.FileSystem = state.MoveToFolder.FileSystem.Substitute(actionContext.Variables);
                    ValidateMoveToFolder(actionContext, state.MoveToFolder, properties.DisplayName, false);
                }
            }

            //Resolve variable and validate Failure Move To Folder
            state.FailureMoveToFolder = FolderTarget.IsPathNullOrWhiteSpace(properties.FailureMoveToFolder) ? state.ScanFolder : properties.FailureMoveToFolder;

            // Resolved for Rename as well as Move when the failure folder differs from the scan
            // folder; the same validation creates it if missing.
            if (properties.FailureAction == FileAction.Rename || properties.FailureAction == FileAction.Move)
            {
                if (state.FailureMoveToFolder.Path != state.ScanFolder.Path)
                {
                    if (state.FailureMoveToFolder.Path.HasUnresolvedVariables() || state.FailureMoveToFolder.FileSystem.IsUnresolvedFileSystem)
                    {
                        state.FailureMoveToFolder = new FolderTarget { Path = state.FailureMoveToFolder.Path, FileSystem = state.FailureMoveToFolder.FileSystem, CancelToken = state.FailureMoveToFolder.CancelToken };
                        state.FailureMoveToFolder.Path = ((VariableDictionary)actionContext.Variables).SubstituteTwice(state.FailureMoveToFolder.Path);
                        state.FailureMoveToFolder.FileSystem = state.FailureMoveToFolder.FileSystem.Substitute(actionContext.Variables);
                        ValidateMoveToFolder(actionContext, state.FailureMoveToFolder, properties.DisplayName, true);
                    }
                }
            }


            //Resolve variable and validate Failure Rename Extension
            state.FailureRenameExtension = properties.FailureRenameExtension;
            // The failure extension is resolved only when the failure action builds a new name.
            if (properties.FailureAction == FileAction.Rename || properties.FailureAction == FileAction.Move)
            {
                if (state.FailureRenameExtension.HasUnresolvedVariables())
                {
                    state.FailureRenameExtension = ((VariableDictionary)actionContext.Variables).SubstituteTwice(state.FailureRenameExtension);

                    ValidateFailureRenameExtension(state.FailureRenameExtension, properties.DisplayName);
                }
            }
        }

        /// <summary>
        /// Checks the configured values without a run context. Values that still contain variables
        /// are skipped here and checked after substitution at run time. Some checks touch the file
        /// system: ValidateScanFolder deletes a leftover token file or folder, and
        /// ValidateMoveToFolder can create folders.
        /// </summary>
        protected override void OnValidate()
        {
            base.OnValidate();

            // The interval matters only for polling, so other methods skip this check.
            if (DetectionMethod == DetectionMethod.Polling && PollingInterval <= 0)
                throw new InvalidIntegrationActionException(Properties.Resources.Msg_FileTriggerIntegration_InvalidPollingInterval, DisplayName, PollingInterval);

            // An unset scan folder is rejected before any check that reads its path.
            if (FolderTarget.IsPathNullOrWhiteSpace(ScanFolder))
                throw new InvalidIntegrationActionException(Properties.Resources.Msg_FileTriggerIntegration_ScanFolderNotFound, DisplayName, "");

            // A fresh cancellable target is built from the configured path and file system for the
            // check.
            if (!ScanFolder.Path.HasUnresolvedVariables() && !ScanFolder.FileSystem.IsUnresolvedFileSystem)
                ValidateScanFolder(null, ConvertToFolderTarget(ScanFolder.Path, ScanFolder.FileSystem, true), this);

            if (!Filter.HasUnresolvedVariables())
                FileDetectionUtility.ValidateFilter(Filter, this);

            //Validate Detection File Extension
            if (DetectionAction == FileAction.Rename || DetectionAction == FileAction.Move)
            {
                if (!DetectionExtension.HasUnresolvedVariables())
                {
                    ValidateDetectionExtension(DetectionExtension, Filter, FilterType, DisplayName);
                }
            }

            if (LockedFileTimeout <= 0)
                throw new InvalidIntegrationActionException(Properties.Resources.Msg_FileTriggerIntegration_InvalidLockedFileTimeout, DisplayName);

            try
            {
                // Called only to see whether the configured encoding converts; the result is
                // discarded and any exception becomes a validation error carrying its message.
                Encoding.ToSystemTextEncoding();
            }
            catch (Exception e)
            {
                throw new InvalidIntegrationActionException(Properties.Resources.Msg_FileTriggerIntegration_InvalidCodePage, DisplayName, Encoding, e.Message);
            }

            //Validate Move To Folder
            if (DetectionAction == FileAction.Move && !FolderTarget.IsPathNullOrWhiteSpace(MoveToFolder) && !MoveToFolder.Path.HasUnresolvedVariables() && !MoveToFolder.FileSystem.IsUnresolvedFileSystem)
                ValidateMoveToFolder(null, MoveToFolder, DisplayName, false);

            //Validate Failure Move To Folder
            if (FailureAction == FileAction.Move && !FolderTarget.IsPathNullOrWhiteSpace(FailureMoveToFolder) && !FailureMoveToFolder.Path.HasUnresolvedVariables() && !FailureMoveToFolder.FileSystem.IsUnresolvedFileSystem)
                ValidateMoveToFolder(null, FailureMoveToFolder, DisplayName, true);

            //Validate Failure Rename Extension
            if (FailureAction == FileAction.Rename || FailureAction == FileAction.Move)
            {
                // Skipped when the extension contains variables;
                // OnRunVariableSubstituteAndValidate checks it after substitution.
                if (!FailureRenameExtension.HasUnresolvedVariables())
                {
                    ValidateFailureRenameExtension(FailureRenameExtension, DisplayName);
                }
            }

            // -1 on either side leaves out the comparison. Example: minimum 100 and maximum 50 is
            // rejected; minimum 100 and maximum -1 is accepted.
            if (DetectedFileMaximumSize > -1 && DetectedFileMinimumSize > -1 &&
                DetectedFileMaximumSize < DetectedFileMinimumSize)
            {
                throw new InvalidIntegrationActionException(
                    Properties.Resources.Msg_FileTriggerIntegration_InvalidDetectedFileMaxMinSize, DisplayName);
            }
        }

        #region Internal Methods

        /// <summary>
        /// Exposes the base WriteMessage at internal access so other types in this assembly can log
        /// through the integration; "new" hides the inherited member.
        /// </summary>
        internal new void WriteMessage(ActionContext actionContext, ActionMessageLevel messageLevel, string message, params object[] args)
        {
            base.WriteMessage(actionContext, messageLevel, message, args);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Lists the variables actions can use, with example values computed from sample paths. The
        /// Detected* and File* names match those SetContextVariables assigns for each file, so a
        /// variable added there needs an entry here too.
        /// </summary>
        public override List<VariableInfo> GetBuiltInVariableInfoList()
        {
            var integrationVariableInfoList = base.GetBuiltInVariableInfoList();
            // Adds the event data variables for the configured content data type.
            integrationVariableInfoList.AddRange(GetBuiltInEventDataVariableInfoList(ContentData.ContentDataType));

            // default to Windows path conventions
            string exampleDetectedFilePath = @"c:\ScanFolder\EventFile.xml";
            string exampleFilePath = @"c:\NewFolder\EventFile.xml";

            // add trigger event information
            integrationVariableInfoList.Add(new VariableInfo("DetectedFileName", typeof(string), IOPath.GetFileName(exampleDetectedFilePath)));
            integrationVariableInfoList.Add(new VariableInfo("DetectedFileNameWithoutExtension", typeof(string), IOPath.GetFileNameWithoutExtension(exampleDetectedFilePath)));
            integrationVariableInfoList.Add(new VariableInfo("DetectedFilePath", typeof(string), exampleDetectedFilePath));
            // The folder value is built with the same GetDirectory and AppendDirectorySeparator
            // calls SetContextVariables uses at run time.
            integrationVariableInfoList.Add(new VariableInfo("DetectedFileFolder", typeof(string), Path.AppendDirectorySeparator(Path.GetDirectory(exampleDetectedFilePath))));

            // add event file information
            integrationVariableInfoList.Add(new VariableInfo("FileName", typeof(string), IOPath.GetFileName(exampleFilePath)));
            integrationVariableInfoList.Add(new VariableInfo("FileNameWithoutExtension", typeof(string), IOPath.GetFileNameWithoutExtension(exampleFilePath)));
            integrationVariableInfoList.Add(new VariableInfo("FilePath", typeof(string), exampleFilePath));
            integrationVariableInfoList.Add(new VariableInfo("FileFolder", typeof(string), Path.AppendDirectorySeparator(Path.GetDirectory(exampleFilePath))));
            // No example value is given for the file system variable; at run time it holds the
            // configured scan folder's file system.
            integrationVariableInfoList.Add(new VariableInfo("FileStorageSite", typeof(Repository.FileTargets.FileSystem), (Func<object>)null));

            // sort variables by name
            integrationVariableInfoList.Sort((info1, info2) => info1.VariableName.CompareTo(info2.VariableName));
            return integrationVariableInfoList;
        }
        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Builds the target path in newFolder from the file name with its extension changed to
        /// newExtension, then resolves collisions. A name counts as free when it does not exist or
        /// equals allowedNewFileTarget. Overwrite deletes the existing file and checks again;
        /// Timestamp inserts a timestamp before the extension; a name still taken gets "(n)" before
        /// the extension, starting from the cached counter for that name, and the counter that
        /// worked is cached. Example: report.done and report(1).done exist, Serialize, empty cache:
        /// (1) is taken, (2) is free, giving report(2).done and caching 2.
        /// </summary>
        private void GetMoveActionNewEventFileTarget(string oldEventFileTargetPath, FolderTarget newFolder, string newExtension, FileOperation collisionOperation, Cache<string, int> fileRenameIndexCache, bool cancellable, FileTarget allowedNewFileTarget, out FileTarget newFileTarget)
        {
            var fileName = Path.GetFileName(oldEventFileTargetPath);
            // Null is treated as an empty extension.
            newExtension = newExtension ?? string.Empty;
            var newFilePath = Path.Combine(newFolder.Path, IOPath.ChangeExtension(fileName, newExtension));
            newFileTarget = ConvertToFileTarget(newFilePath, newFolder.FileSystem, cancellable);

            // allowedNewFileTarget lets the failure path aim at the place where the file currently
            // sits, which would otherwise look like a collision with itself.
            if ((allowedNewFileTarget != null && FileTarget.IsSamePath(allowedNewFileTarget, newFileTarget)) || !newFileTarget.File.Exists(CancelToken))
                return;

            if (collisionOperation == FileOperation.Overwrite)
            {
                DeleteFileNoException(newFileTarget);

                if ((allowedNewFileTarget != null && FileTarget.IsSamePath(allowedNewFileTarget, newFileTarget)) || !newFileTarget.File.Exists(CancelToken))
                    return;
            }

            // The counter and timestamp go right before the last occurrence of "." plus the
            // extension. Example: "c:\out\a.done" with extension "done" gives the index of
            // ".done", so the counter produces "c:\out\a(1).done".
            int insertIndex = newFilePath.LastIndexOf("." + newExtension);

            if (collisionOperation == FileOperation.Timestamp)
            {
                // Local time as day.month.year hour.minutes.seconds.milliseconds in parentheses,
                // so names made within the same second still differ by their milliseconds.
                var timestamp = DateTime.Now.ToString("(d.M.yyyy H.mm.ss.fff)");
                newFilePath = newFilePath.Insert(insertIndex, timestamp);
                newFileTarget.Path = newFilePath;

                if ((allowedNewFileTarget != null && FileTarget.IsSamePath(allowedNewFileTarget, newFileTarget)) || !newFileTarget.File.Exists(CancelToken))
                    return;

                // Moves the insertion point past the timestamp, so a counter lands after it:
                // name(timestamp)(1).ext.
                insertIndex += timestamp.Length;
            }

            // The cache is keyed by the path before the counter, after any timestamp; a missing
            // entry starts at 1.
            int renameIndex = (int)(fileRenameIndexCache.Get(newFilePath) ?? 1);

            // Loops until a free name turns up; the counter has no upper bound.
            while (true)
            {
                newFileTarget.Path = newFilePath.Insert(insertIndex, "(" + renameIndex + ")");

                if ((allowedNewFileTarget != null && FileTarget.IsSamePath(allowedNewFileTarget, newFileTarget)) || !newFileTarget.File.Exists(CancelToken))
                {
                    // Stores the counter that was free; the next collision on this name starts
                    // testing from it.
                    fileRenameIndexCache.Set(newFilePath, renameIndex);
                    return;
                }

                renameIndex++;
            }
        }

        /// <summary>
        /// Renames in place: the folder is taken from the trimmed path itself, so files in
        /// subfolders stay there, and the move logic builds the new name on the scan folder's file
        /// system. If the file name cannot be found in the path, scanFolder is used as the folder
        /// instead.
        /// </summary>
        private void GetRenameActionNewEventFileTarget(string oldEventFileTargetPath, FolderTarget scanFolder, string newExtension, FileOperation collisionOperation, Cache<string, int> fileRenameIndexCache, bool cancellable, FileTarget allowedNewFileTarget, out FileTarget newFileTarget)
        {
            oldEventFileTargetPath = oldEventFileTargetPath.Trim();
            var fileName = Path.GetFileName(oldEventFileTargetPath).Trim();
            // Example: "c:\scan\sub\a.xml" gives the name "a.xml" and, from its last occurrence,
            // the folder "c:\scan\sub\" with the separator included.
            int fileNameIndex = oldEventFileTargetPath.LastIndexOf(fileName);

            if (fileNameIndex >= 0)
            {
                var eventFileFolder = new FolderTarget { Path = oldEventFileTargetPath.Substring(0, fileNameIndex), FileSystem = scanFolder.FileSystem };
                // The bare file name is passed as the path; GetMoveActionNewEventFileTarget takes
                // only its file-name part, so the folder comes from eventFileFolder.
                GetMoveActionNewEventFileTarget(fileName, eventFileFolder, newExtension, collisionOperation, fileRenameIndexCache, cancellable, allowedNewFileTarget, out newFileTarget);
                return;
            }

            GetMoveActionNewEventFileTarget(oldEventFileTargetPath, scanFolder, newExtension, collisionOperation, fileRenameIndexCache, cancellable, allowedNewFileTarget, out newFileTarget);
        }

        /// <summary>
        /// Probes by taking a lock: a file that exists but refuses Lock() counts as locked. A
        /// missing file or an exception from Lock counts as not locked, and the finally calls
        /// Unlock.
        /// </summary>
        private static bool IsFileLocked(FileTarget fileTarget)
        {
            if (fileTarget.File.Exists(fileTarget.CancelToken))
            {
                var file = fileTarget.File;
                try
                {
                    return !file.Lock();
                }
                catch
                {
                    return false;
                }
                finally
                {
                    file.Unlock();
                }
            }
            return false;
        }

        /// <summary>
        /// Writes the text read at detection back to fileTarget, then applies the times captured by
        /// GetFileDateTimes; the result reports only the write.
        /// </summary>
        private bool RestoreDeletedFile(FileTriggerIntegrationState state, FileTarget fileTarget, string contents, Encoding encoding)
        {
            var restored = WriteToFileSafely(fileTarget, contents, encoding, state.TokenFileTarget);
            SetFileDateTimes(fileTarget, state.TriggerEventFileCreationTime, state.TriggerEventFileLastWriteTime, state.TriggerEventFileLastAccessTime);
            return restored;
        }

        /// <summary>
        /// Without a token target, writes once and reports success. With one, up to 20 attempts
        /// each take the token lock, write and release; a missing lock or a write error sleeps 200
        /// to 499 ms before the next attempt. Worst case: 20 sleeps, about 4 to 10 seconds, then
        /// false.
        /// </summary>
        private static bool WriteToFileSafely(FileTarget fileFullPath, string contents, Encoding encoding, FileTarget tokenFileTarget)
        {
            if (tokenFileTarget == null)
            {
                try
                {
                    fileFullPath.Write(contents, encoding);
                    return true;
                }
                catch
                {
                    return false;
                }
            }

            for (int attempt = 0; attempt < 20; attempt++)
            {
                RepositoryFile tokenFileLock = null;
                try
                {
                    tokenFileLock = AcquireTokenFileLock(tokenFileTarget);
                    // Throwing sends a busy token into the same catch as a write error, so both
                    // get the sleep before retrying.
                    if (tokenFileLock == null)
                        throw new Exception();

                    fileFullPath.Write(contents, encoding);
                    return true;
                }
                catch
                {
                    // Random.Next(300) yields 0 to 299, spreading the retries between 200 and 499
                    // ms.
                    Thread.Sleep(200 + new Random().Next(300));
                }
                finally
                {
                    ReleaseTokenFileLock(tokenFileTarget, ref tokenFileLock);
                }
            }
            return false;
        }

        /// <summary>
        /// Same retry scheme as WriteToFileSafely. A move that returns false without throwing also
        /// retries, but without the sleep, because only the catch sleeps.
        /// </summary>
        private static bool MoveFileSafely(FileTarget fromFile, FileTarget toFile, FileTarget tokenFileTarget)
        {
            if (tokenFileTarget == null)
                return MoveFileNoException(fromFile, toFile);

            for (int attempt = 0; attempt < 20; attempt++)
            {
                RepositoryFile tokenFileLock = null;
                try
                {
                    tokenFileLock = AcquireTokenFileLock(tokenFileTarget);
                    if (tokenFileLock == null)
                        throw new Exception();

                    if (MoveFileNoException(fromFile, toFile))
                        return true;
                }
                catch
                {
                    Thread.Sleep(200 + new Random().Next(300));
                }
                finally
                {
                    ReleaseTokenFileLock(tokenFileTarget, ref tokenFileLock);
                }
            }
            return false;
        }

        /// <summary>
        /// As MoveFileSafely, for deletion: a failed delete retries at once, a busy token after a
        /// sleep.
        /// </summary>
        private static bool DeleteFileSafely(FileTarget fileTarget, FileTarget tokenFileTarget)
        {
            if (tokenFileTarget == null)
                return DeleteFileNoException(fileTarget);

            for (int attempt = 0; attempt < 20; attempt++)
            {
                RepositoryFile tokenFileLock = null;
                try
                {
                    tokenFileLock = AcquireTokenFileLock(tokenFileTarget);
                    if (tokenFileLock == null)
                        throw new Exception();

                    if (DeleteFileNoException(fileTarget))
                        return true;
                }
                catch
                {
                    Thread.Sleep(200 + new Random().Next(300));
                }
                finally
                {
                    ReleaseTokenFileLock(tokenFileTarget, ref tokenFileLock);
                }
            }
            return false;
        }

        /// <summary>
        /// Turns any exception from the move into false; callers decide whether to retry or report.
        /// </summary>
        private static bool MoveFileNoException(FileTarget fromFile, FileTarget toFile)
        {
            try
            {
                FileTarget.Move(fromFile, toFile, false, null);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Turns any exception from the delete into false.
        /// </summary>
        private static bool DeleteFileNoException(FileTarget fileTarget)
        {
            try
            {
                fileTarget.Delete();
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Tracks, per path, when a file was seen locked. With locked true: if an entry exists and
        /// is older than the timeout, a warning is logged and the entry restarts at now; if none
        /// exists, now is recorded. With locked false the entry is removed. Example: timeout 180000
        /// ms, first lock at T; still locked at T+100 s, nothing; at T+181 s, a warning citing 180
        /// seconds and a new entry at T+181 s.
        /// </summary>
        private void UpdateLockedFileTimeStamp(ActionContext actionContext, FileTriggerIntegrationState state, string fileName, bool bLocked, int lockedFileTimeOutMs)
        {
            if (bLocked)
            {
                bool timedOut = false;
                DateTime timeStamp;

                // Both sides are UTC, so elapsed time does not jump when local time shifts.
                if (state.LockedFileTimeStampDictionary.TryGetValue(fileName, out timeStamp))
                    timedOut = new TimeSpan(0, 0, 0, 0, lockedFileTimeOutMs) < DateTime.Now.ToUniversalTime() - timeStamp;

                if (timedOut)
                    WriteMessage(actionContext, ActionMessageLevel.Warning, Properties.Resources.Msg_FileTriggerIntegration_FileIsLocked, fileName, lockedFileTimeOutMs / 1000);

                if (!state.LockedFileTimeStampDictionary.ContainsKey(fileName) || timedOut)
                    state.LockedFileTimeStampDictionary[fileName] = DateTime.Now.ToUniversalTime();
            }
            else
            {
                state.LockedFileTimeStampDictionary.Remove(fileName);
            }
        }

        /// <summary>
        /// Collects first and removes afterwards because a Dictionary cannot be changed while its
        /// Keys are being enumerated. IndexOf compares whole strings, so an entry survives only if
        /// its path matches a listed path exactly.
        /// </summary>
        private void RemoveUselessLockedFileTimeStamp(FileTriggerIntegrationState state, List<string> fileNameList)
        {
            var uselessFileNames = new List<string>();

            foreach (var fileName in state.LockedFileTimeStampDictionary.Keys)
            {
                if (fileNameList.IndexOf(fileName) == -1)
                    uselessFileNames.Add(fileName);
            }

            if (uselessFileNames.Count > 0)
            {
                foreach (var fileName in uselessFileNames)
                    state.LockedFileTimeStampDictionary.Remove(fileName);
            }
        }

        /// <summary>
        /// Reads each time separately; a NotSupportedException for one leaves that one null. Other
        /// exceptions propagate to OnRunPerformDetectionAction, which logs them and skips the file.
        /// </summary>
        private static void GetFileDateTimes(FileTarget fileTarget, ref DateTime? fileCreationTime, ref DateTime? fileLastWriteTime, ref DateTime? fileLastAccessTime)
        {
            var file = fileTarget.File;

            try
            {
                fileCreationTime = file.FileInfo.CreationTime;
                // DateTime.MinValue is treated as no creation time, so SetFileDateTimes will not
                // write it back.
                if (fileCreationTime == DateTime.MinValue)
                    fileCreationTime = null;
            }
            catch (NotSupportedException)
            {
                fileCreationTime = null;
            }

            try
            {
                fileLastWriteTime = file.FileInfo.LastWriteTime;
            }
            catch (NotSupportedException)
            {
                fileLastWriteTime = null;
            }

            try
            {
                fileLastAccessTime = file.FileInfo.LastAccessTime;
            }
            catch (NotSupportedException)
            {
                fileLastAccessTime = null;
            }
        }

        /// <summary>
        /// Writes back only the times that were captured; a NotSupportedException for one is
        /// ignored and the rest are still attempted. Other exceptions reach the caller.
        /// </summary>
        private static void SetFileDateTimes(FileTarget fileTarget, DateTime? fileCreationTime, DateTime? fileLastWriteTime, DateTime? fileLastAccessTime)
        {
            var file = fileTarget.File;

            if (fileCreationTime.HasValue)
            {
                try
                {
                    file.FileInfo.CreationTime = fileCreationTime.Value;
                }
                catch (NotSupportedException)
                {
                }
            }

            if (fileLastWriteTime.HasValue)
            {
                try
                {
                    file.FileInfo.LastWriteTime = fileLastWriteTime.Value;
                }
                catch (NotSupportedException)
                {
                }
            }

            if (fileLastAccessTime.HasValue)
            {
                try
                {
                    file.FileInfo.LastAccessTime = fileLastAccessTime.Value;
                }
                catch (NotSupportedException)
                {
                }
            }
        }

        /// <summary>
        /// Returns the text or null. Too large to read (OutOfMemoryException): logged as an error
        /// and the file is deleted. Permission denied: warning, file left. Other errors while the
        /// file still exists and the run is not canceled: a locked file gets its timestamp updated
        /// and a rescan after LockedFileTimeout; an unlocked one is logged at Trace. A vanished
        /// file or cancellation returns null silently.
        /// </summary>
        private string ReadTriggerEventFileContents(ActionContext actionContext, FileTriggerIntegrationState state, FileTarget eventFileTarget, Encoding encoding, ScanFolderEventSource eventSource)
        {
            try
            {
                return eventFileTarget.ReadString(encoding, false);
            }
            catch (OutOfMemoryException)
            {
                WriteMessage(actionContext, ActionMessageLevel.Error, Properties.Resources.Msg_FileTriggerIntegration_TriggerEventFileTooBig, Path.GetFileName(eventFileTarget.Path));
                // Deleted so the next scan does not list it and try to read it again.
                DeleteFileNoException(eventFileTarget);
            }
            catch (UnauthorizedAccessException e)
            {
                WriteMessage(actionContext, ActionMessageLevel.Warning, Properties.Resources.Msg_FileTriggerIntegration_TriggerEventFileFailToRead_Permission, Path.GetFileName(eventFileTarget.Path), e.FlattenMessage());
            }
            catch (Exception e)
            {
                // Checks existence again, since the read may have failed because the file vanished
                // between listing and reading.
                if (!CancelToken.IsCancellationRequested && eventFileTarget.File.Exists(CancelToken))
                {
                    // The same call records or refreshes the timestamp when locked and removes it
                    // when not.
                    var locked = IsFileLocked(eventFileTarget);
                    UpdateLockedFileTimeStamp(actionContext, state, eventFileTarget.Path, locked, state.Properties.LockedFileTimeout);

                    if (locked)
                    {
                        // The file stays in the folder; the scheduled scan lists it again after
                        // the timeout.
                        eventSource.FireScanEventAfter(state.Properties.LockedFileTimeout);
                        return null;
                    }

                    if (eventFileTarget.File.Exists(CancelToken))
                        WriteMessage(actionContext, ActionMessageLevel.Trace, "Failed to read '{0}', exception = '{1}'", eventFileTarget.Path, e);
                }
            }
            return null;
        }

        /// <summary>
        /// Fills this file's variables: event date and time, the raw text, Detected* from the found
        /// path, File* from the path after the detection action, and finally the parsed event data
        /// through ContentData. A parse failure is logged and returns false, which makes OnRun run
        /// the failure action.
        /// </summary>
        private bool SetContextVariables(ActionContext actionContext, FileTriggerIntegration actionProperties, string oldEventFileFullPath, string newEventFileFullPath, string eventData)
        {
            // In .NET custom formats "/" and ":" stand for the current culture's date and time
            // separators, so EventDate and EventTime follow the machine's culture for those
            // characters; both use local time.
            actionContext.Variables["EventDate"] = DateTime.Now.ToString("M/d/yyyy");
            actionContext.Variables["EventTime"] = DateTime.Now.ToString("H:mm:ss");
            // The raw text before any parsing.
            actionContext.Variables["InitialEventData"] = eventData;

            actionContext.Variables["DetectedFileName"] = IOPath.GetFileName(oldEventFileFullPath);
            actionContext.Variables["DetectedFileNameWithoutExtension"] = IOPath.GetFileNameWithoutExtension(oldEventFileFullPath);
            actionContext.Variables["DetectedFilePath"] = oldEventFileFullPath;
            // Detected* describe the path the scan found, even after a move or rename.
            actionContext.Variables["DetectedFileFolder"] = Path.AppendDirectorySeparator(Path.GetDirectory(oldEventFileFullPath));

            var eventFileFullPath = oldEventFileFullPath;
            // For Move and Rename the File* variables describe the new location; for None and
            // Delete they repeat the detected path. Example: c:\scan\a.xml renamed with extension
            // done gives DetectedFileName a.xml and FileName a.done.
            if (actionProperties.DetectionAction == FileAction.Rename || actionProperties.DetectionAction == FileAction.Move)
                eventFileFullPath = newEventFileFullPath;

            actionContext.Variables["FileName"] = IOPath.GetFileName(eventFileFullPath);
            actionContext.Variables["FileNameWithoutExtension"] = IOPath.GetFileNameWithoutExtension(eventFileFullPath);
            actionContext.Variables["FilePath"] = eventFileFullPath;
            actionContext.Variables["FileFolder"] = Path.AppendDirectorySeparator(Path.GetDirectory(eventFileFullPath));
            actionContext.Variables["FileStorageSite"] = actionProperties.ScanFolder.FileSystem;

            // Parsing comes after every path variable is set; a parse error logs the file name,
            // the expected content type and the message.
            try
            {
                actionProperties.ContentData.SaveToVariables(eventData, actionContext.Variables, "EventData");
                return true;
            }
            catch (Exception e)
            {
                WriteMessage(actionContext, ActionMessageLevel.Error, Properties.Resources.Msg_FileTriggerIntegration_TriggerEventFileDataNotInCorrectFormat, Path.GetFileName(oldEventFileFullPath), actionProperties.ContentData.ContentDataType.ToUserString(), e.Message);
                return false;
            }
        }

        /// <summary>
        /// Returns the locked file, or null when Lock returns false or throws, so callers test only
        /// for null.
        /// </summary>
        private static RepositoryFile AcquireTokenFileLock(FileTarget tokenFileFileTarget)
        {
            try
            {
                var tokenFile = tokenFileFileTarget.File;
                if (tokenFile.Lock())
                    return tokenFile;
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Unlocks, deletes the token file and nulls the caller's reference through ref, so a
        /// second release is a no-op. OnRun's finally and the Safely helpers call it even when no
        /// lock was taken.
        /// </summary>
        private static void ReleaseTokenFileLock(FileTarget tokenFileTarget, ref RepositoryFile tokenFileLock)
        {
            if (tokenFileLock != null)
            {
                tokenFileLock.Unlock();
                DeleteFileNoException(tokenFileTarget);
                tokenFileLock = null;
            }
        }

        /// <summary>
        /// WaitAny returns the lowest signaled index, so cancellation wins over an error and an
        /// error wins over a scan. Index 0 calls ThrowIfCanceled, 1 returns false to end the loop,
        /// 2 returns true to scan. The AutoResetEvent that wins is reset by the wait.
        /// </summary>
        private bool WaitForNextEvent(AutoResetEvent autoResetEvent, AutoResetEvent errorEvent)
        {
            if (!KeepRunning)
                return false;

            // The order of this array fixes that priority; reordering it changes which signal wins
            // when several are set.
            switch (WaitHandle.WaitAny(new WaitHandle[] { CancelToken.WaitHandle, errorEvent, autoResetEvent }))
            {
                case 0:
                    ThrowIfCanceled();
                    break;
                case 1:
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Applies DetectionAction and returns the file's new target, or null when the file stays
        /// (None) or is gone (Delete). Failures are logged and rethrown;
        /// OnRunPerformDetectionAction catches them and skips the file.
        /// </summary>
        private FileTarget PerformDetectionAction(ActionContext actionContext, FileTriggerIntegrationState state, FileTarget oldEventFileTarget)
        {
            switch (state.Properties.DetectionAction)
            {
                case FileAction.None:
                    return null;

                case FileAction.Delete:
                    try
                    {
                        oldEventFileTarget.Delete();
                        WriteMessage(actionContext, ActionMessageLevel.Info, Properties.Resources.Msg_FileTriggerIntegration_TriggerEventFileDeleted, Path.GetFileName(oldEventFileTarget.Path));
                        return null;
                    }
                    catch (Exception e)
                    {
                        WriteMessage(actionContext, ActionMessageLevel.Error, Properties.Resources.Msg_FileTriggerIntegration_TriggerEventFileDeleted_Failure, Path.GetFileName(oldEventFileTarget.Path), e.Message);
                        throw;
                    }

                case FileAction.Move:
                    {
                        FileTarget movedEventFileTarget = null;
                        try
                        {
                            // Cancellable name search with no allowed target, so any existing file
                            // at the new name counts as a collision.
                            GetMoveActionNewEventFileTarget(oldEventFileTarget.Path, state.MoveToFolder, state.DetectionExtension, state.Properties.DetectionActionFileOperation, state.FileRenameIndexCache, true, null, out movedEventFileTarget);
                            oldEventFileTarget.Move(movedEventFileTarget, true);
                            WriteMessage(actionContext, ActionMessageLevel.Info, Properties.Resources.Msg_FileTriggerIntegration_TriggerEventFileMoved, Path.GetFileName(oldEventFileTarget.Path), movedEventFileTarget.Path);
                            return movedEventFileTarget;
                        }
                        catch (System.IO.PathTooLongException)
                        {
                            WriteMessage(actionContext, ActionMessageLevel.Error, Properties.Resources.Msg_FileTriggerIntegration_TriggerEventFileMove_NewNameTooLong, Path.GetFileName(oldEventFileTarget.Path), state.MoveToFolder.Path);
                            // When the new name is too long the original is deleted, and the
                            // exception still propagates to be logged.
                            DeleteFileNoException(oldEventFileTarget);
                            throw;
                        }
                        catch (Exception e)
                        {
                            WriteMessage(actionContext, ActionMessageLevel.Error, Properties.Resources.Msg_FileTriggerIntegration_TriggerEventFileMove_Failure, Path.GetFileName(oldEventFileTarget.Path), state.MoveToFolder.Path, e.Message);
                            throw;
                        }
                    }

                default:
                    {
                        FileTarget renamedEventFileTarget = null;
                        try
                        {
                            // The rename keeps the file's own folder, taken from its path, on the
                            // scan folder's file system.
                            GetRenameActionNewEventFileTarget(oldEventFileTarget.Path, state.ScanFolder, state.DetectionExtension, state.Properties.DetectionActionFileOperation, state.FileRenameIndexCache, true, null, out renamedEventFileTarget);
                            oldEventFileTarget.Move(renamedEventFileTarget, true);
                            WriteMessage(actionContext, ActionMessageLevel.Info, Properties.Resources.Msg_FileTriggerIntegration_TriggerEventFileRenamed, Path.GetFileName(oldEventFileTarget.Path), Path.GetFileName(renamedEventFileTarget.Path));
                            return renamedEventFileTarget;
                        }
                        catch (System.IO.PathTooLongException)
                        {
                            WriteMessage(actionContext, ActionMessageLevel.Error, Properties.Resources.Msg_FileTriggerIntegration_TriggerEventFileRename_NewNameTooLong, Path.GetFileName(oldEventFileTarget.Path), Path.GetFileName(renamedEventFileTarget.Path));
                            DeleteFileNoException(oldEventFileTarget);
                            throw;
                        }
                        catch (Exception e)
                        {
                            WriteMessage(actionContext, ActionMessageLevel.Error, Properties.Resources.Msg_FileTriggerIntegration_TriggerEventFileRename_Failure, Path.GetFileName(oldEventFileTarget.Path), Path.GetFileName(renamedEventFileTarget.Path), e.Message);
                            throw;
                        }
                    }
            }
        }

        /// <summary>
        /// Dispatches on FailureAction; Rename, Move and any other value share one handler.
        /// </summary>
        private void PerformFailureAction(ActionContext actionContext, FileTriggerIntegrationState state, string eventData, Encoding encoding, FileTarget oldEventFileTarget, FileTarget newEventFileTarget)
        {
            switch (state.Properties.FailureAction)
            {
                case FileAction.None:
                    PerformFailureActionNone(actionContext, state, eventData, encoding, oldEventFileTarget, newEventFileTarget);
                    break;
                case FileAction.Delete:
                    PerformFailureActionDelete(actionContext, state, oldEventFileTarget, newEventFileTarget);
                    break;
                default:
                    PerformFailureActionRenameMove(actionContext, state, eventData, encoding, oldEventFileTarget, newEventFileTarget);
                    break;
            }
        }

        /// <summary>
        /// Puts the file back at its detected path, depending on what detection did: for None it is
        /// recreated from the text only if it has disappeared, for Delete it is recreated,
        /// otherwise it is moved back from its new location. The message depends on whether that
        /// worked and whether the actions were canceled.
        /// </summary>
        private void PerformFailureActionNone(ActionContext actionContext, FileTriggerIntegrationState state, string eventData, Encoding encoding, FileTarget oldEventFileTarget, FileTarget newEventFileTarget)
        {
            // Built without the CancelToken, like the other targets used for restoring.
            var eventFileTarget = ConvertToFileTarget(oldEventFileTarget.Path, oldEventFileTarget.FileSystem, false);
            bool restored = true;

            switch (state.Properties.DetectionAction)
            {
                case FileAction.None:
                    restored = eventFileTarget.File.Exists(CancelToken) || RestoreDeletedFile(state, eventFileTarget, eventData, encoding);
                    break;
                case FileAction.Delete:
                    restored = RestoreDeletedFile(state, eventFileTarget, eventData, encoding);
                    break;
                default:
                    var currentEventFileTarget = ConvertToFileTarget(newEventFileTarget.Path, newEventFileTarget.FileSystem, false);
                    restored = MoveFileSafely(currentEventFileTarget, eventFileTarget, state.TokenFileTarget);
                    break;
            }

            if (restored)
            {
                // An info message only when the run was canceled and something actually had to be
                // undone.
                if (Actions.Status == IntegrationActionStatus.Canceled && state.Properties.DetectionAction != FileAction.None)
                    WriteMessage(actionContext, ActionMessageLevel.Info, Properties.Resources.Msg_FileTriggerIntegration_TriggerEventFileRestoreForCancel, Path.GetFileName(oldEventFileTarget.Path));
            }
            else if (Actions.Status == IntegrationActionStatus.Canceled)
            {
                WriteMessage(actionContext, ActionMessageLevel.Error, Properties.Resources.Msg_FileTriggerIntegration_TriggerEventFileFailToRestore, oldEventFileTarget.Path);
            }
            else
            {
                WriteMessage(actionContext, ActionMessageLevel.Error, Properties.Resources.Msg_FileTriggerIntegration_TriggerEventFileFailureActionNoneError, oldEventFileTarget.Path);
            }
        }

        /// <summary>
        /// Removes whichever copy exists: the original for None, the moved or renamed copy
        /// otherwise; for Delete nothing is left to remove.
        /// </summary>
        private void PerformFailureActionDelete(ActionContext actionContext, FileTriggerIntegrationState state, FileTarget oldEventFileTarget, FileTarget newEventFileTarget)
        {
            bool deleted = true;

            switch (state.Properties.DetectionAction)
            {
                case FileAction.None:
                    deleted = DeleteFileSafely(ConvertToFileTarget(oldEventFileTarget.Path, oldEventFileTarget.FileSystem, false), state.TokenFileTarget);
                    break;
                case FileAction.Delete:
                    deleted = true;
                    break;
                default:
                    deleted = DeleteFileSafely(ConvertToFileTarget(newEventFileTarget.Path, newEventFileTarget.FileSystem, false), state.TokenFileTarget);
                    break;
            }

            if (!deleted)
                WriteMessage(actionContext, ActionMessageLevel.Error, Properties.Resources.Msg_FileTriggerIntegration_TriggerEventFileFailureActionDeleteError, oldEventFileTarget.Path);
        }

        /// <summary>
        /// First builds the failure target, then relocates the file to it according to what
        /// detection did: None moves the original, Delete writes the text to the failure target,
        /// other actions move the file from its new location. A path too long for the failure name
        /// is logged and the file is left where it is. Example: detection renamed a.xml to a.done;
        /// failure Rename with extension failed gives a.failed in the same folder.
        /// </summary>
        private void PerformFailureActionRenameMove(ActionContext actionContext, FileTriggerIntegrationState state, string eventData, Encoding encoding, FileTarget oldEventFileTarget, FileTarget newEventFileTarget)
        {
            bool succeeded = true;
            FileTarget failedEventFileTarget = null;

            try
            {
                switch (state.Properties.FailureAction)
                {
                    case FileAction.Move:
                        // newEventFileTarget is passed as the allowed target, so a failure name
                        // equal to where the file now sits is not treated as a collision.
                        GetMoveActionNewEventFileTarget(oldEventFileTarget.Path, state.FailureMoveToFolder, state.FailureRenameExtension, state.Properties.FailureActionFileOperation, state.FileRenameIndexCache, false, newEventFileTarget, out failedEventFileTarget);
                        break;
                    case FileAction.Rename:
                        GetRenameActionNewEventFileTarget(oldEventFileTarget.Path, state.ScanFolder, state.FailureRenameExtension, state.Properties.FailureActionFileOperation, state.FileRenameIndexCache, false, newEventFileTarget, out failedEventFileTarget);
                        break;
                }
            }
            catch (System.IO.PathTooLongException)
            {
                switch (state.Properties.FailureAction)
                {
                    case FileAction.Move:
                        WriteMessage(actionContext, ActionMessageLevel.Error, Properties.Resources.Msg_FileTriggerIntegration_FailedTriggerEventFileMove_NewNameTooLong, Path.GetFileName(oldEventFileTarget.Path), state.FailureMoveToFolder.Path);
                        break;
                    case FileAction.Rename:
                        WriteMessage(actionContext, ActionMessageLevel.Error, Properties.Resources.Msg_FileTriggerIntegration_FailedTriggerEventFileRename_NewNameTooLong, Path.GetFileName(oldEventFileTarget.Path), Path.GetFileName(failedEventFileTarget.Path));
                        break;
                }
                return;
            }

            switch (state.Properties.DetectionAction)
            {
                case FileAction.None:
                    var eventFileTarget = ConvertToFileTarget(oldEventFileTarget.Path, oldEventFileTarget.FileSystem, false);
                    succeeded = MoveFileSafely(eventFileTarget, failedEventFileTarget, state.TokenFileTarget);
                    break;
                case FileAction.Delete:
                    // The file was deleted at detection, so it is recreated under the failure name
                    // with its captured times.
                    succeeded = RestoreDeletedFile(state, failedEventFileTarget, eventData, encoding);
                    break;
                default:
                    var currentEventFileTarget = ConvertToFileTarget(newEventFileTarget.Path, newEventFileTarget.FileSystem, false);
                    succeeded = MoveFileSafely(currentEventFileTarget, failedEventFileTarget, state.TokenFileTarget);
                    break;
            }

            if (!succeeded)
            {
                if (state.Properties.FailureAction == FileAction.Rename)
                    WriteMessage(actionContext, ActionMessageLevel.Error, Properties.Resources.Msg_FileTriggerIntegration_TriggerEventFileFailureActionRenameError, oldEventFileTarget, failedEventFileTarget.Path);
                else
                    WriteMessage(actionContext, ActionMessageLevel.Error, Properties.Resources.Msg_FileTriggerIntegration_TriggerEventFileFailureActionMoveError, oldEventFileTarget, failedEventFileTarget.Path);
            }
        }

        /// <summary>
        /// Rejects an extension that still contains variables, that would make a renamed file match
        /// a wildcard filter again, or that holds characters invalid in file names. The match test
        /// turns the filter into a sample name, '*' becoming 'a' and '?' becoming 'b', swaps in the
        /// new extension and tries the filter regex on it. Example: filter *.xml with extension xml
        /// gives a.xml, which matches and is rejected; extension done gives a.done, which is
        /// accepted. Regular-expression filters skip this test.
        /// </summary>
        private static void ValidateDetectionExtension(string detectionExtension, string filter, FilterType filterType, string displayName)
        {
            if (detectionExtension.HasUnresolvedVariables())
                throw new InvalidIntegrationActionException(Properties.Resources.Msg_FileTriggerIntegration_InvalidDetectionExtension_HasUnresolvedVariables, displayName, detectionExtension);

            if (filterType == Seagull.Integrations.Integrations.FilterType.Wildcard)
            {
                var sampleFileName = filter.Replace('*', 'a').Replace('?', 'b');
                sampleFileName = IOPath.ChangeExtension(sampleFileName, detectionExtension);
                var filterRegex = FileDetectionUtility.GetFilterRegex(filter, Seagull.Integrations.Integrations.FilterType.Wildcard);

                if (filterRegex.IsMatch(sampleFileName))
                    throw new InvalidIntegrationActionException(Properties.Resources.Msg_FileTriggerIntegration_InvalidDetectionExtensionMatchFilterAgain, displayName, detectionExtension, filter);
            }

            // An empty extension skips the character check.
            if (!string.IsNullOrEmpty(detectionExtension))
            {
                int invalidCharIndex = detectionExtension.IndexOfAny(IOPath.GetInvalidFileNameChars());
                if (invalidCharIndex >= 0)
                    throw new InvalidIntegrationActionException(Properties.Resources.Msg_FileTriggerIntegration_InvalidDetectionExtensionInvalidChars, displayName, detectionExtension, detectionExtension[invalidCharIndex]);
            }
        }

        /// <summary>
        /// Checks only for unresolved variables and invalid file-name characters; unlike the
        /// detection extension, it is not tested against the filter.
        /// </summary>
        private static void ValidateFailureRenameExtension(string failureRenameExtension, string displayName)
        {
            if (failureRenameExtension.HasUnresolvedVariables())
                throw new InvalidIntegrationActionException(Properties.Resources.Msg_FileTriggerIntegration_InvalidFailureExtension_HasUnresolvedVariables, displayName, failureRenameExtension);

            if (!string.IsNullOrEmpty(failureRenameExtension))
            {
                int invalidCharIndex = failureRenameExtension.IndexOfAny(IOPath.GetInvalidFileNameChars());
                if (invalidCharIndex > -1)
                    throw new InvalidIntegrationActionException(Properties.Resources.Msg_FileTriggerIntegration_InvalidFailureExtensionInvalidChars, displayName, failureRenameExtension, failureRenameExtension[invalidCharIndex]);
            }
        }

        /// <summary>
        /// After the shared checks, deletes a leftover token file and any folder with the token
        /// name; if such a folder still exists the scan folder is rejected, because the token lock
        /// needs that name for a file.
        /// </summary>
        private void ValidateScanFolder(ActionContext actionContext, FolderTarget scanFolder, FileTriggerIntegration fileTriggerIntegration)
        {
            FileDetectionUtility.ValidateScanFolder(actionContext, scanFolder, fileTriggerIntegration);

            var tokenFileTarget = ConvertToFileTarget(Path.Combine(scanFolder.Path, _tokenFileName), scanFolder.FileSystem, true);
            DeleteFileNoException(tokenFileTarget);

            var tokenFolderTarget = new FolderTarget { Path = Path.Combine(scanFolder.Path, _tokenFileName), FileSystem = scanFolder.FileSystem, CancelToken = CancelToken };
            if (tokenFolderTarget.Exists())
                tokenFolderTarget.Delete(true);

            if (tokenFolderTarget.Exists())
                throw new InvalidIntegrationActionException(Properties.Resources.Msg_FileTriggerIntegration_ScanFolderContainsTokenFile, fileTriggerIntegration.DisplayName, _tokenFileName, scanFolder.Path);
        }

        /// <summary>
        /// Rejects unresolved variables, creates a missing folder and logs it, turns a too-long
        /// path or other creation error into a validation error, checks again that the folder
        /// exists, and requires read and write permission. isFailureMoveTo only chooses the message
        /// text.
        /// </summary>
        private void ValidateMoveToFolder(ActionContext actionContext, FolderTarget moveToFolder, string displayName, bool isFailureMoveTo)
        {
            if (moveToFolder.Path.HasUnresolvedVariables())
            {
                if (isFailureMoveTo)
                    throw new InvalidIntegrationActionException(Properties.Resources.Msg_FileTriggerIntegration_FailureMoveToFolder_HasUnresolvedVariables, displayName, moveToFolder.Path);

                throw new InvalidIntegrationActionException(Properties.Resources.Msg_FileTriggerIntegration_MoveToFolder_HasUnresolvedVariables, displayName, moveToFolder.Path);
            }

            if (!moveToFolder.Folder.Exists(CancelToken))
            {
                try
                {
                    RepositoryFolder.NewFolder(moveToFolder.Path, moveToFolder.FileSystem.Settings);

                    if (isFailureMoveTo)
                        WriteMessage(actionContext, ActionMessageLevel.Info, Properties.Resources.Msg_FileTriggerIntegration_FailureMoveToFolderCreated, moveToFolder.Path);
                    else
                        WriteMessage(actionContext, ActionMessageLevel.Info, Properties.Resources.Msg_FileTriggerIntegration_MoveToFolderCreated, moveToFolder.Path);
                }
                catch (System.IO.PathTooLongException)
                {
                    // An exception thrown from this catch is not caught by the general catch
                    // below, since sibling catch clauses do not handle each other's exceptions.
                    if (isFailureMoveTo)
                        throw new InvalidIntegrationActionException(Properties.Resources.Msg_FileTriggerIntegration_FailureMoveToFolderTooLong, displayName, moveToFolder.Path, FileDetectionUtility.MaxDirectoryLength);

                    throw new InvalidIntegrationActionException(Properties.Resources.Msg_FileTriggerIntegration_MoveToFolderTooLong, displayName, moveToFolder.Path, FileDetectionUtility.MaxDirectoryLength);
                }
                catch (Exception e)
                {
                    if (isFailureMoveTo)
                        throw new InvalidIntegrationActionException(Properties.Resources.Msg_FileTriggerIntegration_FailureMoveToFolderCreationFailed, displayName, moveToFolder.Path, e.Message.TrimEnd());

                    throw new InvalidIntegrationActionException(Properties.Resources.Msg_FileTriggerIntegration_MoveToFolderCreationFailed, displayName, moveToFolder.Path, e.Message.TrimEnd());
                }
            }

            if (!moveToFolder.Folder.Exists(CancelToken))
            {
                if (isFailureMoveTo)
                    throw new InvalidIntegrationActionException(Properties.Resources.Msg_FileTriggerIntegration_FailureMoveToFolderNotFound, displayName, moveToFolder.Path);

                throw new InvalidIntegrationActionException(Properties.Resources.Msg_FileTriggerIntegration_MoveToFolderNotFound, displayName, moveToFolder.Path);
            }

            if (!FileDetectionUtility.CheckFolderHasReadWritePermission(moveToFolder))
            {
                if (isFailureMoveTo)
                    throw new InvalidIntegrationActionException(Properties.Resources.Msg_FileTriggerIntegration_FailureMoveToFolderNoReadWritePermission, displayName, moveToFolder.Path);

                throw new InvalidIntegrationActionException(Properties.Resources.Msg_FileTriggerIntegration_MoveToFolderNoReadWritePermission, displayName, moveToFolder.Path);
            }
        }

        /// <summary>
        /// With cancellable true the target carries the integration's CancelToken; false leaves it
        /// unset, as used for the token file and for restore and failure targets.
        /// </summary>
        private FileTarget ConvertToFileTarget(string path, Repository.FileTargets.FileSystem fileSystem, bool cancellable)
        {
            if (cancellable)
                return new FileTarget { Path = path, FileSystem = fileSystem, CancelToken = CancelToken };

            return new FileTarget { Path = path, FileSystem = fileSystem };
        }

        /// <summary>
        /// Folder counterpart of ConvertToFileTarget, with the same rule for the CancelToken.
        /// </summary>
        private FolderTarget ConvertToFolderTarget(string path, Repository.FileTargets.FileSystem fileSystem, bool cancellable)
        {
            if (cancellable)
                return new FolderTarget { Path = path, FileSystem = fileSystem, CancelToken = CancelToken };

            return new FolderTarget { Path = path, FileSystem = fileSystem };
        }

        #endregion Private Methods
        #endregion Methods
    }
}
