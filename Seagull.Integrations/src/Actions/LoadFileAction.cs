/*
 * Loads one file into context variables for an integration run. OnRun resolves variables in the
 * path and file system, or runs the embedded WaitForFileAction and takes the path from its
 * "FileName" result variable. It then reads the file as text or bytes and stores the content both
 * as variables and as response properties. Read errors that are not in a fixed list are logged and
 * retried every LockedFileTimeout milliseconds until the read succeeds or the action is canceled.
 * OnValidate checks the settings ahead of the run and leaves the file check to run time while the
 * path still has unresolved variables.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Security;
using System.Text;
using System.Threading;
using System.Xml.Serialization;
using Seagull.Framework;
using Seagull.Framework.Collections;
using Seagull.Framework.Serialization;
using Seagull.Integrations.Properties;
using Seagull.Librarian.Core;
using Seagull.Repository.Exceptions;
using Seagull.Repository.FileTargets;


namespace Seagull.Integrations.Actions
{
    [Serializable]
    [XmlRoot("LoadFileAction")]
    public class LoadFileAction : IntegrationAction
    {
        /// <summary>
        /// Sets the defaults, which match the DefaultValue attributes below, so an unchanged value
        /// equals its declared default when serialized. TypeName is derived from the Name resource.
        /// </summary>
        public void InitializeProperties_LoadFileAction()
        {
            File = new FileTarget();
            LockedFileTimeout = 3000;
            Encoding = ActionTextEncoding.WindowsDefault;

            WaitForFileAction = null;
            ContentData = new ContentData();

            FileContentsVariableName = "EventData";
            FileContentsBytesVariableName = "FileContentsBytes";

            Name = Resources.DefaultValue_LoadFileToVariablesAction_Name;
            TypeName = MakeActionTypeName(Name);
        }

        [XmlElement]
        public FileTarget File { get; set; }


        /// <summary>
        /// Milliseconds to wait between read retries in ReadFileContents; OnValidate rejects zero
        /// or negative values.
        /// </summary>
        [DefaultValue(3000)]
        [XmlAttribute]
        public int LockedFileTimeout { get; set; }


        [XmlAttribute]
        [DefaultValue(ActionTextEncoding.WindowsDefault)]
        public ActionTextEncoding Encoding { get; set; }


        /// <summary>
        /// When set, the file it reports at run time replaces File.Path, and File.Path is no longer
        /// required by OnValidate.
        /// </summary>
        [XmlElement]
        [DefaultValue((string)null)]
        public WaitForFileAction WaitForFileAction { get; set; }


        [XmlElement]
        public ContentData ContentData { get; set; }


        [XmlElement]
        [DefaultValue("EventData")]
        public SerializableString FileContentsVariableName { get; set; }


        [XmlElement]
        [DefaultValue("FileContentsBytes")]
        public SerializableString FileContentsBytesVariableName { get; set; }

        
        public LoadFileAction()
        {
            InitializeProperties_LoadFileAction();
        }


        protected override ActionContext OnRun(ActionContext actionContext, IntegrationAction actionProperties)
        {
            // Every setting is read from actionProperties, while CancelToken and messages come
            // from this instance.
            var action = actionProperties as LoadFileAction;
            ThrowIfCanceled();

            // Must run before the read so the path and file system no longer hold placeholders.
            OnRunVariableSubstituteAndValidate(action, actionContext);

            // Lets file operations on the target observe cancellation of this run.
            action.File.CancelToken = CancelToken;
            // Starts as the configured target; GetFileFromWaitForFileAction may replace it through
            // the ref parameter.
            var waitFileTarget   = action.File;
            if (action.WaitForFileAction != null)
            {
                GetFileFromWaitForFileAction(action, actionContext, ref waitFileTarget);
            }

            var loadedFile = ReadFileContents(waitFileTarget, action.Encoding, action.LockedFileTimeout, actionContext);
            SetContextVariable(action, actionContext, loadedFile);

            return base.OnRun(actionContext, actionProperties);
        }


        protected override void OnValidate()
        {
            base.OnValidate();

            // The value is the retry wait interval, so a non-positive value is rejected.
            if (LockedFileTimeout <= 0)
            {
                throw new InvalidIntegrationActionException(Resources.Msg_LoadFileAction_InvalidLockedFileTimeout, DisplayName);
            }

            if (WaitForFileAction == null)
            {
                if (FileTarget.IsPathNullOrWhiteSpace(File))
                {
                    throw new InvalidIntegrationActionException(Resources.Msg_LoadFileAction_EmptyFile, DisplayName);
                }
                // Existence is checked here only when the path and file system are already
                // resolved; otherwise OnRunVariableSubstituteAndValidate checks it after
                // substitution.
                if (!DynamicConcurrentDictionary.HasUnresolvedVariables(File.Path) && !File.FileSystem.IsUnresolvedFileSystem)
                {
                    ValidateFile(File);
                }
            }

            try
            {
                // Binary has no text encoding. For the other values the conversion is called only
                // to see whether it throws, for example for an unknown code page, and its result
                // is discarded.
                if (Encoding != ActionTextEncoding.Binary)
                {
                    Encoding.ToSystemTextEncoding();
                }
            }
            catch (Exception e)
            {
                throw new InvalidIntegrationActionException(Resources.Msg_LoadFileAction_InvalidCodePage, DisplayName, Encoding, e.Message);
            }
        }

 
        /// <summary>
        /// Returns output variable metadata list for variable explorer and conditional resolving.
        /// </summary>
        public override List<VariableInfo> GetOutputVariableInfoList(bool unconditional)
        {
            // The base list is always requested with false, whatever unconditional is.
            List<VariableInfo> result = base.GetOutputVariableInfoList(false);
            // The content variable is typed byte[] for Binary and string otherwise, while the
            // bytes variable is always byte[].
            result.Add(new VariableInfo((string)FileContentsVariableName,
                Encoding == ActionTextEncoding.Binary ? typeof(byte[]) : typeof(string)));
            result.Add(new VariableInfo((string)FileContentsBytesVariableName, typeof(byte[])));

            result.Sort(delegate(VariableInfo info1, VariableInfo info2)
                        { return info1.VariableName.CompareTo(info2.VariableName); });
            return result;
        }


        /// <summary>
        /// Returns a string for text encodings or a byte[] for Binary.
        /// </summary>
        private object ReadFileContents(FileTarget fileTarget, ActionTextEncoding encoding, int lockedFileTimeout, ActionContext actionContext)
        {
            // Existence is checked once before the loop, so a missing file fails at once instead
            // of being retried.
            bool fileExists = fileTarget.File.Exists(CancelToken);
            if (!fileExists)
            {
                throw new InvalidIntegrationActionException(Resources.Msg_LoadFileAction_FileCannotAccess, fileTarget.Path);
            }

            // The loop ends only by a return or a throw. An IOException, such as a sharing
            // violation on a locked file, is not in the list below and so is retried.
            while (true)
            {
                ThrowIfCanceled();
                try
                {
                    if (encoding != ActionTextEncoding.Binary)
                    {
                        return fileTarget.ReadString(encoding.ToSystemTextEncoding(), true);
                    }

                    return fileTarget.ReadBytes();
                }
                catch (OutOfMemoryException)
                {
                    // Running out of memory while reading is reported as a file that is too big,
                    // without a retry.
                    throw new InvalidIntegrationActionException(Resources.Msg_LoadFileAction_FileTooBig, fileTarget.Path);
                }
                catch (Exception exc)
                {
                    // These exception types are not retried and end the action with a read-failure
                    // error.
                    if (exc is ArgumentException ||
                        exc is NotSupportedException ||
                        exc is UnauthorizedAccessException ||
                        exc is SecurityException ||
                        exc is InvalidOperationException ||
                        exc is ArgumentOutOfRangeException ||
                        exc is AbandonedMutexException ||
                        exc is RepositoryFileNotFoundException ||
                        exc is RepositoryException ||
                        exc is VaultException)
                    {
                        throw new InvalidIntegrationActionException(Resources.Msg_LoadFileAction_FileFailToRead, fileTarget.Path, exc.Message);
                    }

                    // Each failed attempt is logged as an error before waiting.
                    WriteMessage(actionContext, ActionMessageLevel.Error, Resources.Msg_LoadFileAction_FileFailToRead, fileTarget.Path, exc.Message);
                    // Waits up to lockedFileTimeout (3000 ms by default) but returns early on
                    // cancellation, after which ThrowIfCanceled at the top of the loop stops the
                    // retries.
                    CancelToken.WaitHandle.WaitOne(lockedFileTimeout);
                }
            }
        }


        private void GetFileFromWaitForFileAction(LoadFileAction action, ActionContext actionContext, ref FileTarget fileTarget)
        {
            // The watcher gets its own context seeded from the current one, so its run sees the
            // current variables.
            ActionContext fileWatcherActionContext = new ActionContext();
            fileWatcherActionContext.MergeFrom(actionContext);

            action.WaitForFileAction.Run(CancelToken, fileWatcherActionContext, true);
            // Blocks until the watcher finishes, so the status checked below is final.
            action.WaitForFileAction.Wait();

            // Cancellation during the wait takes precedence over the watcher's status.
            ThrowIfCanceled();

            // Any status other than RanToCompletion ends the action with an error.
            if (action.WaitForFileAction.Status == IntegrationActionStatus.RanToCompletion)
            {
                //File Name is contained in the variables of the result from the WaitForFileAction
                action.File.Path = action.WaitForFileAction.Result.Variables["FileName"];
                // The new target keeps the configured file system. action.File.Path is also
                // updated, so the success message shows the file that was found.
                fileTarget = new FileTarget()
                {
                    Path = action.File.Path,
                    CancelToken = CancelToken,
                    FileSystem = action.File.FileSystem
                };
            }
            else
            {
                throw new InvalidIntegrationActionException(
                    Resources.Msg_LoadFileAction_FaultedWaitForFileAction, DisplayName);
            }
        }


        /// <summary>
        /// Substitutes only when placeholders remain. The path comes from the context variables,
        /// and the file system from the action's own Variables.
        /// </summary>
        private void OnRunVariableSubstituteAndValidate(LoadFileAction action, ActionContext actionContext)
        {
            if (DynamicConcurrentDictionary.HasUnresolvedVariables(action.File.Path) ||
                action.File.FileSystem.IsUnresolvedFileSystem)
            {
                action.File.Path = ((VariableDictionary)actionContext.Variables).SubstituteTwice(action.File.Path);
                action.File.FileSystem = action.File.FileSystem.Substitute(action.Variables);
                // Fails if placeholders survive substitution or if the resolved file does not
                // exist.
                ValidateFile(action.File);
            }
        }


        private void ValidateFile(FileTarget fileTarget)
        {
            // Checked first, because a path with placeholders cannot be tested for existence.
            if (DynamicConcurrentDictionary.HasUnresolvedVariables(fileTarget.Path))
            {
                throw new InvalidIntegrationActionException(Resources.Msg_LoadFileAction_FileHasUnresolvedVariables, DisplayName, fileTarget.Path);
            }

            try
            {
                if (!fileTarget.File.Exists(CancelToken))
                {
                    throw new InvalidIntegrationActionException(Resources.Msg_LoadFileAction_FileCannotAccess, DisplayName, fileTarget.Path);
                }
            }
            catch (PathTooLongException)
            {
                // The message includes the maximum path and directory lengths from
                // FileDetectionUtility.
                throw new InvalidIntegrationActionException(Resources.Msg_LoadFileAction_PathTooLong, DisplayName, fileTarget.Path,
                    FileDetectionUtility.MaxPathLength, FileDetectionUtility.MaxDirectoryLength);
            }
        }


        /// <summary>
        /// A string result goes through ContentData and is then re-encoded into the bytes variable;
        /// a byte[] result goes straight into the bytes variable.
        /// </summary>
        private void SetContextVariable(LoadFileAction action, ActionContext actionContext, object fileContent)
        {
            if (fileContent == null)
            {
                return; // Don't create null variable.
            }

            string message = string.Empty;

            if (fileContent is string)
            {
                // ContentData decides how the text is written under FileContentsVariableName.
                action.ContentData.SaveToVariables((string)fileContent, actionContext.Variables, action.FileContentsVariableName);

                if (!string.IsNullOrWhiteSpace(action.FileContentsVariableName))
                {
                    // The bytes are rebuilt from the value stored in the variable, using the
                    // action's encoding; an empty or missing value stores null instead.
                    if (!string.IsNullOrEmpty(actionContext.Variables[action.FileContentsVariableName]))
                    {
                        actionContext.Variables[action.FileContentsBytesVariableName] =
                            action.Encoding.ToSystemTextEncoding().GetBytes(actionContext.Variables[action.FileContentsVariableName]);
                    }
                    else
                    {
                        actionContext.Variables[action.FileContentsBytesVariableName] = null;
                    }

                    // message holds the name of the variable that was filled, not the content.
                    message = action.FileContentsVariableName;
                }
            }
            else
            {
                if (!string.IsNullOrWhiteSpace(action.FileContentsBytesVariableName))
                {
                    message = action.FileContentsBytesVariableName;
                    actionContext.Variables[action.FileContentsBytesVariableName] = fileContent;
                }
            }

            // An empty message means no variable name was configured for this kind of content, so
            // a warning is logged instead.
            if (!string.IsNullOrEmpty(message))
            {
                WriteMessage(actionContext, ActionMessageLevel.Info, Resources.Msg_LoadFileAction_LoadSucceeded, DisplayName, action.File.Path, message);
            }
            else
            {
                WriteMessage(actionContext, ActionMessageLevel.Warning, Resources.Msg_LoadFileAction_LoadNothing, DisplayName);
            }

            // Also set response properties.

            if (!string.IsNullOrWhiteSpace(action.FileContentsVariableName))
            {
                // The response properties mirror the variables under the same names.
                actionContext.Response.Result.Properties[action.FileContentsVariableName] = actionContext.Variables[action.FileContentsVariableName];
            }
            if (!string.IsNullOrWhiteSpace(action.FileContentsBytesVariableName))
            {
                actionContext.Response.Result.Properties[action.FileContentsBytesVariableName] = actionContext.Variables[action.FileContentsBytesVariableName];
            }
        }
    }
}
