using System;
using System.Collections.Generic;
using System.Threading;
using System.Xml.Serialization;
using Seagull.Framework.Collections;
using Seagull.Repository.FileTargets;
using Seagull.Integrations.Integrations;

namespace Seagull.Integrations.Actions
{
    /// <summary>
    /// Wait for a new file to appear in specified ("scan") folder. 
    /// </summary>
    [Serializable]
    [XmlRoot("WaitForFileAction")]
    public class WaitForFileAction : IntegrationAction, IFileFolderOptions
    {
        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public WaitForFileAction()
        {
            InitializeProperties_WaitForFileAction();
        }

        #endregion

        #region Parameters

        /// <summary>
        /// Gets or sets whether to keep scanning for a file or scanning once during execution. (Scheduling handles continual poll)
        /// </summary>
        [XmlAttribute()]
        [System.ComponentModel.DefaultValue(DetectionMethod.Immediate)]
        public DetectionMethod DetectionMethod { get; set; }


        /// <summary>
        /// Immediate detection is offered only for local folders; other file systems need polling.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public bool CanUseImmediateDetectionMethod
        {
            get { return ScanFolder != null && ScanFolder.FileSystem is LocalFileSystem; }
        }
        /// <summary>
        /// Gets or sets time interval for polling in milliseconds.
        /// </summary>
        [XmlAttribute()]
        [System.ComponentModel.DefaultValue(1000)]
        public int PollingInterval { get; set; }

        /// <summary>
        /// Gets or sets information about the folder to be scanned.
        /// </summary>
        [XmlElement()]
        public FolderTarget ScanFolder { get; set; }

        /// <summary>
        /// Gets or sets filter value, which is interpreted based on FilterType the detected file has to meet.
        /// </summary>
        [XmlAttribute()]
        [System.ComponentModel.DefaultValue("")]
        public string Filter { get; set; }

        /// <summary>
        ///  Gets or sets FilterType, which controls interpretation of the Filter value.
        /// </summary>
        [XmlAttribute()]
        [System.ComponentModel.DefaultValue(FilterType.Wildcard)]
        public FilterType FilterType { get; set; }


        /// <summary>
        ///  Gets or sets whether to include sub folders or not.
        /// </summary>
        [XmlAttribute()]
        [System.ComponentModel.DefaultValue(false)]
        public bool IncludeSubFolders { get; set; }

        /// <summary>
        /// Gets or sets sorting order for the candidate files in the scan folder.
        /// </summary>
        [XmlArray("DetectedFileSortOrderItems")]
        [XmlArrayItem("SortOrderItem")]
        public List<SortOrderItem> DetectedFileSortOrderList { get; set; }

        /// <summary>
        /// Gets or sets minimum size for the file to be detected.
        /// Uses 0 as default value.
        /// </summary>
        [XmlAttribute()]
        [System.ComponentModel.DefaultValue(0)]
        public int DetectedFileMinimumSize { get; set; }

        /// <summary>
        /// Gets or sets maximum size for the file to be detected.
        /// Uses -1 as default value.
        /// </summary>
        [XmlAttribute()]
        [System.ComponentModel.DefaultValue(-1)]
        public int DetectedFileMaximumSize { get; set; }

        /// <summary>
        /// Gets or sets maximum age of file in milliseconds.
        /// Uses -1 as default value.
        /// </summary>
        [XmlAttribute()]
        [System.ComponentModel.DefaultValue(-1)]
        public int DetectedFileAge { get; set; }

        /// <summary>
        /// Gets or sets variable name to hold the result file name.
        /// </summary>
        [XmlElement()]
        [System.ComponentModel.DefaultValue("FileName")]
        public Framework.Serialization.SerializableString OutputVariableName { get; set; }

        #endregion
        #region Methods

        /// <summary>
        /// Run "Wait for File" action
        /// </summary>
        /// <returns>ActionContext what substituted the value.</returns>
        protected override ActionContext OnRun(ActionContext actionContext, IntegrationAction actionProperties)
        {
            // Get self
            var waitForFileAction = actionProperties as WaitForFileAction;
            // Checked before any folder access so a cancelled run does no work.
            ThrowIfCanceled();

            // Prepare a scanning event.
            var scanEvent = new AutoResetEvent(true);

            // Create a state from the properties of the action.
            var state = new WaitForFileActionState(waitForFileAction);

            // Initialize scan folder event source.
            ScanFolderEventSource scanFolderEventSource = null;

            // Variable which captures the result of scan operation.
            var resultFilePath = string.Empty;

            // Do variable substitution and validation.
            OnRunVariableSubstituteAndValidate(state, waitForFileAction, actionContext);

            try
            {
                // Create compiled regular expression for each scanning
                // Create regular expression for filter.
                var filterRegex = FileDetectionUtility.GetFilterRegex(state.Filter, waitForFileAction.FilterType);

                // Check scan folder path authentication.
                var folderTarget = state.ScanFolder.Folder;

                // Create scan folder event source.
                scanFolderEventSource = new ScanFolderEventSource(
                    state.ScanFolder,
                    waitForFileAction.DetectionMethod,
                    filterRegex,
                    waitForFileAction.IncludeSubFolders,
                    waitForFileAction.PollingInterval);

                // Bind scan event.
                scanFolderEventSource.ScanFolderEventHandler += (sender, eventargs) => scanEvent.Set();

                // Log start of waiting
                WriteMessage(actionContext, ActionMessageLevel.Info
                    , Properties.Resources.Msg_WaitForFileAction_Waiting, state.Filter, state.ScanFolder.Folder.FullName);

                // Holds the candidates from one scan; they are checked one by one and the folder
                // is scanned again only when the list is used up.
                var pathList = default(List<string>);

                // Main loop
                do
                {
                    // Throw exception if cancellation is instructed.
                    ThrowIfCanceled();

                    // If no file path in list.
                    if (pathList == null || pathList.Count == 0)
                    {
                        // Get sorted file list.
                        pathList = FileDetectionUtility.GetSortedFileList(
                            actionContext,
                            folderTarget,
                            filterRegex,
                            waitForFileAction.IncludeSubFolders,
                            waitForFileAction.DetectedFileSortOrderList,
                            waitForFileAction,
                            CancelToken);

                        // If the path list is still empty, wait for next event.
                        if (pathList == null || pathList.Count == 0)
                        {
                            // Starting signalled, scanEvent lets the first pass scan at once;
                            // later passes block until a folder event, a scheduled rescan or
                            // cancellation.
                            WaitHandle.WaitAny(new[] { CancelToken.WaitHandle, scanEvent });
                            // Loops back to the cancellation check, so a cancel wake-up ends the
                            // loop with an exception.
                            continue;
                        }
                    }

                    // Fetch first file path from the list.
                    var fileTarget = new FileTarget
                    {
                        Path = pathList[0],
                        FileSystem = state.ScanFolder.FileSystem,
                        CancelToken = CancelToken,
                    };

                    // CheckFileCondition sets this to the delay before the file could meet the age
                    // rule; NaN or a value at or below zero schedules no rescan.
                    var checkAge = double.NaN;

                    // Check the condition with the file.
                    if (FileDetectionUtility.CheckFileCondition(
                        waitForFileAction.DetectedFileMinimumSize,
                        waitForFileAction.DetectedFileMaximumSize,
                        waitForFileAction.DetectedFileAge,
                        fileTarget,
                        CancelToken,
                        out checkAge))
                    {
                        // Result path is set. (It is assumed that the file is accessible.)
                        resultFilePath = pathList[0];
                    }
                    else if (!double.IsNaN(checkAge) && 0 < checkAge)
                    {
                        // If the file age is not proper but is changing, re-scan after checkAge.
                        scanFolderEventSource.FireScanEventAfter(checkAge);
                    }

                    // Remove the first file from list.
                    pathList.RemoveAt(0);

                    // If the list is empty, wait until a next scan event, otherwise, re-compare the obtained list.
                    if (pathList.Count == 0 && !CancelToken.IsCancellationRequested && string.IsNullOrEmpty(resultFilePath))
                        WaitHandle.WaitAny(new[] { CancelToken.WaitHandle, scanEvent });
                }
                while (string.IsNullOrEmpty(resultFilePath));
            }
            finally
            {
                if (scanFolderEventSource != null)
                    scanFolderEventSource.Dispose();
            }

            // Log completion of waiting
            WriteMessage(actionContext, ActionMessageLevel.Info
                , Properties.Resources.Msg_WaitForFileAction_Succeeded, resultFilePath, state.ScanFolder.Folder.FullName);

            // Put variables
            SetContextVariables(actionContext, waitForFileAction.OutputVariableName, resultFilePath);

            // Variables are set before the base run, so later steps can read the file name.
            return base.OnRun(actionContext, actionProperties);
        }

        /// <summary>
        /// Validate this action.
        /// </summary>
        protected override void OnValidate()
        {
            base.OnValidate();
            // The polling interval matters only for polling; immediate detection accepts any
            // value.
            if (this.DetectionMethod == DetectionMethod.Polling && this.PollingInterval <= 0)
                throw new InvalidIntegrationActionException(Properties.Resources.Msg_WaitForFileAction_InvalidPollingInterval, DisplayName, PollingInterval);
            if (FolderTarget.IsPathNullOrWhiteSpace(ScanFolder))
                throw new InvalidIntegrationActionException(Properties.Resources.Msg_WaitForFileAction_ScanFolderNotFound, DisplayName, string.Empty);


            // Folder checks at design time are skipped when the path or file system still has
            // variables; OnRun checks again after substitution.
            if (!DynamicConcurrentDictionary.HasUnresolvedVariables(ScanFolder.Path) && !ScanFolder.FileSystem.IsUnresolvedFileSystem)
            {
                // Set the cancellation token.
                ScanFolder.CancelToken = CancelToken;
                FileDetectionUtility.ValidateScanFolder(null, ScanFolder, this);
            }

            if (!DynamicConcurrentDictionary.HasUnresolvedVariables(Filter))
            {
                FileDetectionUtility.ValidateFilter(Filter, this);
            }

            // Negative sizes mean no limit, so the min and max are compared only when both are 0
            // or more. For example, max 100 with min 200 fails.
            if (DetectedFileMaximumSize > -1 && DetectedFileMinimumSize > -1 && DetectedFileMaximumSize < DetectedFileMinimumSize)
                throw new InvalidIntegrationActionException(
                    Properties.Resources.Msg_WaitForFileAction_InvalidDetectedFileMaxMinSize,
                    DisplayName);
        }

        /// <summary>
        /// Write a message to log action.
        /// This method just overrides a visibility of private function <see cref="IntegrationAction.WriteMessage"/>.
        /// </summary>
        internal void WriteMessage(ActionContext actionContext, ActionMessageLevel messageLevel, string message, params object[] args)
        {
            base.WriteMessage(actionContext, messageLevel, message, args);
        }

        /// <summary>
        /// Get output variable information.
        /// </summary>
        /// <param name="unconditional">true if forceable, false if conditional.</param>
        /// <returns>List of VariableInfo.</returns>
        public override List<VariableInfo> GetOutputVariableInfoList(bool unconditional)
        {
            // Always passes false to the base whatever unconditional is, then adds the output
            // variable.
            var list = base.GetOutputVariableInfoList(false);

            if (!string.IsNullOrWhiteSpace(OutputVariableName))
            {
                list.Add(new VariableInfo(OutputVariableName, typeof(string)));
                // Sorted by name so the list order is stable once the output variable is added.
                list.Sort((info1, info2) => { return info1.VariableName.CompareTo(info2.VariableName); });
            }

            return list;
        }

        /// <summary>
        /// Set variables to action response and response.properties.
        /// </summary>
        /// <param name="actionContext">Action context itself.</param>
        /// <param name="variableName">Variable name.</param>
        /// <param name="waitForFileName">File name returned with the path.</param>
        private void SetContextVariables(ActionContext actionContext, string variableName, string waitForFileName)
        {
            // A blank variable name stores no result in the variables or the response properties.
            if (!String.IsNullOrWhiteSpace(variableName))
            {
                // Variable「WaitForFile」
                actionContext.Variables[variableName] = waitForFileName;

                // [Action Result] variable in VSM
                actionContext.Response.Result.Properties[variableName] = waitForFileName;
            }
        }

        /// <summary>
        /// Action run specific variable substitution and validation.
        /// </summary>
        private void OnRunVariableSubstituteAndValidate(WaitForFileActionState state, WaitForFileAction action, ActionContext actionContext)
        {
            // If substitutable variables are remaining in path...
            if (DynamicConcurrentDictionary.HasUnresolvedVariables(action.ScanFolder.Path) || action.ScanFolder.FileSystem.IsUnresolvedFileSystem)
            {
                // Run variable substitution.
                state.ScanFolder.Path = ((VariableDictionary)actionContext.Variables).SubstituteTwice(action.ScanFolder.Path);
                // Path and file system are resolved together, so a templated file system resolves
                // even when the path is fixed.
                state.ScanFolder.FileSystem = action.ScanFolder.FileSystem.Substitute(actionContext.Variables);

                // Run validation again.
                FileDetectionUtility.ValidateScanFolder(actionContext, state.ScanFolder, action);
            }

            // If substitutable variables are remaining in filter...
            if (DynamicConcurrentDictionary.HasUnresolvedVariables(action.Filter))
            {
                // Run variable substitution.
                state.Filter = ((VariableDictionary)actionContext.Variables).SubstituteTwice(action.Filter);

                // Run validation again.
                FileDetectionUtility.ValidateFilter(state.Filter, action);
            }
        }

        /// <summary>
        /// The values here must match the DefaultValue attributes, or XML that omits a default
        /// attribute would read back differently.
        /// </summary>
        public void InitializeProperties_WaitForFileAction()
        {
            this.DetectionMethod = DetectionMethod.Immediate;
            this.PollingInterval = 1000;
            this.ScanFolder = new FolderTarget();
            this.Filter = string.Empty;
            this.FilterType = FilterType.Wildcard;
            this.IncludeSubFolders = false;
            this.DetectedFileSortOrderList = new List<SortOrderItem>();
            this.DetectedFileMinimumSize = 0;
            this.DetectedFileMaximumSize = -1;
            this.DetectedFileAge = -1;
            this.OutputVariableName = "FileName";

            this.Name = Properties.Resources.DefaultValue_WaitForFileAction_Name;
            this.TypeName = MakeActionTypeName(this.Name);
        }
        #endregion Methods
    }
}
