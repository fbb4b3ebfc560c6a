/*
 * Saves a data source to a file as an integration action. OnValidate checks the encoding, the
 * source and the path when the action is configured. OnRun works on the passed properties object
 * and changes its File.Path in order: it substitutes variables, sends a bare local file name to an
 * Export folder, checks that the file can be written and can swap in a serialized-suffix name. It
 * then writes bytes or text, depending on TextEncoding and what the source yields, and retries
 * every 300 ms while the file is locked out. The final path is published to context variables and
 * to the response.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using IO = System.IO;

using Seagull.Framework.Extensions;
using Seagull.Framework.Serialization;
using Seagull.Repository;
using Seagull.Repository.FileTargets;
using Seagull.Framework.Collections;

using Path = Seagull.Repository.Path;
using System.Threading;
using Seagull.Framework.Helpers;

namespace Seagull.Integrations.Actions
{
    /// <summary>
    /// Members carrying DefaultValue are left out of the XML when they equal that value, and the
    /// constructor sets the same defaults, so omitted values come back unchanged on load.
    /// </summary>
    [Serializable]
    [XmlRoot("SaveFileAction")]
    public class SaveFileAction : IntegrationAction
    {
        /// <summary>
        /// Passed by ref to CreateNextSerializedSuffixFile in OnRun, so its value stays on this
        /// instance from one run to the next.
        /// </summary>
        private int _serializedSuffix;

        /// <summary>
        /// All defaults come from InitializeProperties_SaveFileAction, so a new or deserialized
        /// instance starts from the same values.
        /// </summary>
        public SaveFileAction()
        {
            InitializeProperties_SaveFileAction();
        }

        #region Static Methods

        /// <summary>
        /// A local file given without a folder is saved in an Export folder under the user's documents folder,
        /// under %SystemRoot% for the system account, or under the application base directory if the identity cannot be determined.
        /// </summary>
        /// <param name="file">File target. Paths that contain a folder or are not on the local file system are returned unchanged.</param>
        /// <param name="actionContext">If not null, %ApplicationName% from the action context is added as a subfolder. If null, %ApplicationName% is ignored.</param>
        private static string DetermineFolderLocation(FileTarget file, ActionContext actionContext)
        {
            // If not local file system, it's not handled here
            if (!file.IsLocalFileSystem())
            {
                return file.Path; ;
            }

            // A path with a folder part stays, so only a bare file name is redirected to the
            // Export folder (the test OnValidate uses).
            if (!(Path.GetDirectory(file.Path) == string.Empty))
            {
                return file.Path;
            }

            string applicationNameLevel = string.Empty;
            // The application level stays empty unless the context defines %ApplicationName%. For
            // example, ApplicationName "Orders" and file "a.txt" for a normal user give
            // "<Documents>\Orders\Export\a.txt".
            if (actionContext != null && actionContext.Variables.Dictionary.ContainsKey("%ApplicationName%"))
            {
                applicationNameLevel = string.Format("{0}\\", actionContext.Variables.Substitute("%ApplicationName%"));
            }

            string fileName = file.Path;

            string folderLocation;
            // WindowsIdentity.GetCurrent and IsSystem decide the root folder. An
            // InvalidOperationException from them drops to the application base directory instead.
            try
            {
                WindowsIdentity wid = WindowsIdentity.GetCurrent();
                if (!wid.IsSystem)
                {
                    folderLocation = string.Format("{0}\\{1}Export\\{2}", Environment.GetFolderPath(Environment.SpecialFolder.Personal), applicationNameLevel, fileName);
                }
                else
                {
                    // The system account has no personal documents folder, so the expanded
                    // %SystemRoot% is used as the root.
                    folderLocation = string.Format("{0}\\{1}Export\\{2}", Environment.ExpandEnvironmentVariables("%SystemRoot%"), applicationNameLevel, fileName);
                }
            }
            catch (InvalidOperationException)
            {
                folderLocation = string.Format("{0}\\{1}Export\\{2}", AppDomain.CurrentDomain.BaseDirectory, applicationNameLevel, fileName);
            }

            return folderLocation;

        }

        /// <summary>
        /// Runs three checks in order, and each failure becomes an
        /// InvalidIntegrationActionException naming displayName: an empty file name, a path that
        /// cannot be resolved to a file, and a file that cannot be written. From ValidateWritable,
        /// an InvalidIntegrationActionException is reported as unwritable and any other exception
        /// as an invalid path.
        /// </summary>
        private static void ValidateWritableRepositoryFile(FileTarget fileTarget, string displayName)
        {
            if (Path.GetFileName(fileTarget.Path)==string.Empty)
            {
                throw new InvalidIntegrationActionException(Properties.Resources.Msg_SaveFileAction_EmptyFileName, displayName);
            }
            try
            {
                // The value is discarded; reading the File property only lets a bad path throw
                // here, so it can be reported as an invalid path.
                var file = fileTarget.File;
            }
            catch (Exception e)
            {
                throw new InvalidIntegrationActionException(Properties.Resources.Msg_SaveFileAction_InvalidFilePath, displayName, fileTarget.Path, e.Message);
            }
            try
            {
                fileTarget.ValidateWritable();
            }
            catch (InvalidIntegrationActionException e)
            {
                throw new InvalidIntegrationActionException(Properties.Resources.Msg_SaveFileAction_Unwritable, displayName, fileTarget.Path, e.Message);
            }
            catch (Exception e)
            {
                throw new InvalidIntegrationActionException(Properties.Resources.Msg_SaveFileAction_InvalidFilePath, displayName, fileTarget.Path, e.Message);
            }
        }

        /// <summary>
        /// SetLastError is set so that Marshal.GetHRForLastWin32Error can read the Win32 error
        /// after a failed call.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        static extern Boolean GetTokenInformation(IntPtr tokenHandle, Int32 tokenInformationClass, IntPtr tokenInformation, Int32 tokenInformationLength, out Int32 returnLength);

        // Checks whether the UAC is enabled.
        private static bool IsUACEnabled()
        {
            // Throws InvalidOperationException when there is no identity, when a non-administrator
            // runs on a platform older than NT 6, or when the token query fails.
            WindowsIdentity identity = WindowsIdentity.GetCurrent();
            if (identity == null) throw new InvalidOperationException();

            // Administrators are reported as UAC enabled.
            var principal = new WindowsPrincipal(identity);
            if (principal.IsInRole(WindowsBuiltInRole.Administrator)) return true;

            // Token elevation information exists only on Windows NT 6 and later, so older or
            // non-NT platforms are rejected before the native call.
            if (System.Environment.OSVersion.Platform != PlatformID.Win32NT || System.Environment.OSVersion.Version.Major < 6)
                throw new InvalidOperationException();

            // The unmanaged int buffer is freed in the finally block, which also runs when the
            // switch returns.
            int elevationResultSize = Marshal.SizeOf(typeof(int));
            IntPtr elevationTypePointer = Marshal.AllocHGlobal(elevationResultSize);

            TokenElevationType tokenElevationType;
            IntPtr tokenHandle;
            bool success;
            const Int32 TOKEN_INFORMATION_CLASS_TOKEN_ELEVATION_TYPE = 18;

            try
            {
                tokenHandle = identity.Token;
                success = GetTokenInformation(tokenHandle, TOKEN_INFORMATION_CLASS_TOKEN_ELEVATION_TYPE, elevationTypePointer, elevationResultSize, out elevationResultSize);
                if (!success)
                {
                    Marshal.GetExceptionForHR(Marshal.GetHRForLastWin32Error());
                    throw new InvalidOperationException();
                }

                // Elevation type 1 (Default) gives false, while 2 (Full) and 3 (Limited) give
                // true. Any value outside the enum gives false.
                tokenElevationType = (TokenElevationType)Marshal.ReadInt32(elevationTypePointer);
                switch (tokenElevationType)
                {
                    case TokenElevationType.TokenElevationTypeDefault: return false;
                    case TokenElevationType.TokenElevationTypeFull: return true;
                    case TokenElevationType.TokenElevationTypeLimited: return true;
                    default: return false;
                }
            }
            finally
            {
                if (elevationTypePointer != IntPtr.Zero)
                    Marshal.FreeHGlobal(elevationTypePointer);
            }
        }

        #endregion

        #region Overridden Methods

        /// <summary>
        /// After the base checks, the order is: code page, source, non-blank path, then
        /// writability. Writability is tested only when the path has no unresolved variables and is
        /// not a bare local file name. OnRun resolves variables and redirects bare names before it
        /// checks again.
        /// </summary>
        protected override void OnValidate()
        {
            base.OnValidate();

            // Binary is left out of the code-page check. The error reports the numeric value of
            // TextEncoding.
            if (TextEncoding != ActionTextEncoding.Binary)
            {
                try
                {
                    TextEncoding.ToSystemTextEncoding();
                }
                catch (Exception e)
                {
                    throw new InvalidIntegrationActionException(Properties.Resources.Msg_SaveFileAction_InvalidCodePage, DisplayName, (int) TextEncoding);
                }
            }

            try
            {
                // A missing source surfaces as ArgumentNullException and gets its own empty-source
                // message. Every other failure is reported with the inner message.
                DataTarget.Validate(Source);
            }
            catch (ArgumentNullException e)
            {
                throw new InvalidIntegrationActionException(Properties.Resources.Msg_SaveFileAction_SourceIsEmpty, DisplayName);
            }
            catch (Exception e)
            {
                throw new InvalidIntegrationActionException(Properties.Resources.Msg_SaveFileAction_InvalidSource, DisplayName, e.Message);
            }

            if (FileTarget.IsPathNullOrWhiteSpace(File))
            {
                throw new InvalidIntegrationActionException(Properties.Resources.Msg_SaveFileAction_FilePathEmpty, DisplayName);
            }

            // A path that still holds variables can only be checked after OnRun substitutes them.
            if (DynamicConcurrentDictionary.HasUnresolvedVariables(File.Path)==false)
            {
                if (!(File.IsLocalFileSystem() && Path.GetDirectory(File.Path) == string.Empty))
                {
                    ValidateWritableRepositoryFile(File, DisplayName);
                }
            }
        }

        /// <summary>
        /// Reads and changes the properties object, not this instance. The path steps must stay in
        /// order, because each works on the result of the one before and the write uses the final
        /// path.
        /// </summary>
        protected override ActionContext OnRun(ActionContext actionContext, IntegrationAction actionProperties)
        {
            var saveFileActionProperty = actionProperties as SaveFileAction;
            // Variables are substituted before the folder is decided, so a variable that expands
            // to a path with a folder keeps that folder and is not redirected.
            saveFileActionProperty.File.Path = actionContext.Variables.SubstituteTwice(saveFileActionProperty.File.Path);

            {
                saveFileActionProperty.File.Path = DetermineFolderLocation(saveFileActionProperty.File, actionContext);
            }

            // Checks the resolved, possibly redirected path again, covering the cases OnValidate
            // skipped.
            ValidateWritableRepositoryFile(saveFileActionProperty.File, saveFileActionProperty.DisplayName);

            if (saveFileActionProperty.SaveMode == FileActionSaveMethod.SerializedSuffix)
            {
                // The path is replaced by the one CreateNextSerializedSuffixFile returns, so every
                // write and every published value use the suffixed name.
                saveFileActionProperty.File.Path = saveFileActionProperty.File.File.CreateNextSerializedSuffixFile(ref _serializedSuffix, CancelToken);
            }

            // Only when this action's internal flag variable exists and is true, the file name,
            // the name without extension, the full path and the folder are copied into the
            // context. The folder gets a separator appended by AppendDirectorySeparator.
            if (Variables.Contains("%__internal_save_trigger_event_file_info__%") && Variables["%__internal_save_trigger_event_file_info__%"])
            {
                actionContext.Variables["FileName"] = System.IO.Path.GetFileName(saveFileActionProperty.File.Path);
                actionContext.Variables["FileNameWithoutExtension"] = System.IO.Path.GetFileNameWithoutExtension(Seagull.Repository.Path.GetFileName(saveFileActionProperty.File.Path));
                actionContext.Variables["FilePath"] = saveFileActionProperty.File.Path;
                actionContext.Variables["FileFolder"] = Seagull.Repository.Path.AppendDirectorySeparator(Seagull.Repository.Path.GetDirectory(saveFileActionProperty.File.Path));
            }

            // Measures the total time spent on locked-out retries, compared against
            // LockedFileTimeout in milliseconds.
            var stopWatch = new System.Diagnostics.Stopwatch();
            stopWatch.Start();

            // Each pass reads the source again and writes again. A successful pass breaks out, an
            // IOException that is not a lock-out propagates, and a lock-out goes on to the timeout
            // checks below.
            while (true)
            {
                try
                {
                    // A non-text source is read straight as bytes. A text source is first checked
                    // to see whether its raw text is one %name% reference to a byte[] variable,
                    // and only if not is it read as a substituted string.
                    byte[] dataBytes = saveFileActionProperty.Source.IsText ? null : saveFileActionProperty.Source.ToValueBytes(actionContext.Variables, CancelToken);
                    string dataString = null;

                    if (saveFileActionProperty.Source.IsText)
                    {
                        string sourceText = saveFileActionProperty.Source.DataSystem.ToStringValue(actionContext.Variables, 0, CancelToken);

                        dataBytes = SubstituteToBinaryData(actionContext.Variables, sourceText);

                        if (dataBytes == null)
                            dataString = saveFileActionProperty.Source.ToStringValue(actionContext.Variables, CancelToken);
                    }

                    // 1 : write data bytes
                    if (saveFileActionProperty.TextEncoding == ActionTextEncoding.Binary)
                    {
                        // In Binary mode, bytes are written unchanged. A string is written as text
                        // in the source file's own encoding when the source is a FileDataSystem,
                        // otherwise in UTF-16.
                        if (dataBytes != null)
                        {
                            saveFileActionProperty.WriteBinaryFile(dataBytes, saveFileActionProperty.SaveMode, CancelToken);
                        }
                        else if (dataString != null)
                        {
                            if (saveFileActionProperty.Source.DataSystem is FileDataSystem)
                                saveFileActionProperty.WriteTextFile(dataString, ((FileDataSystem)saveFileActionProperty.Source.DataSystem).Encoding, saveFileActionProperty.SaveMode, CancelToken);
                            else
                                saveFileActionProperty.WriteTextFile(dataString, ActionTextEncoding.UnicodeUTF16, saveFileActionProperty.SaveMode, CancelToken);
                        }
                    }
                    // 2 : write data string
                    else if (dataString != null)
                    {
                        // A string with a text encoding is written in the configured encoding.
                        saveFileActionProperty.WriteTextFile(dataString, saveFileActionProperty.TextEncoding, saveFileActionProperty.SaveMode, CancelToken);
                    }
                    // 4 : convert from binary to text and save
                    else if (dataBytes != null)
                    {
                        // Bytes with a text encoding are decoded with that encoding and written as
                        // text. On a failure that is not a lock-out, the raw bytes are still
                        // written and then a conversion error naming the code page and path is
                        // thrown, so the file holds the bytes while the action fails.
                        try
                        {
                            var system_encoding = saveFileActionProperty.TextEncoding.ToSystemTextEncoding();
                            var string_text = system_encoding.GetString(dataBytes);
                            saveFileActionProperty.WriteTextFile(string_text, saveFileActionProperty.TextEncoding, saveFileActionProperty.SaveMode, CancelToken);
                        }
                        catch (Exception e)
                        {
                            // A locked-out file goes to the retry loop instead of the fallback.
                            if (e is System.IO.IOException && ((System.IO.IOException)e).IsFileLockedOut())
                                throw;
                            // A cancelled run throws here rather than writing the binary fallback.
                            CancelToken.ThrowIfCancellationRequested();
                            saveFileActionProperty.WriteBinaryFile(dataBytes, saveFileActionProperty.SaveMode, CancelToken);
                            throw new InvalidIntegrationActionException(Properties.Resources.Msg_SaveFileAction_BinaryToTextEncoding_ConverstionFailure, saveFileActionProperty.TextEncoding.ToCodePage(), saveFileActionProperty.File.Path);
                        }
                    }

                    // Reached also when both dataBytes and dataString are null; then nothing is
                    // written and the loop ends normally.
                    break;
                }
                catch (System.IO.IOException exception)
                {
                    // Only locked-out IOExceptions are swallowed so the loop can retry. Every
                    // other IOException ends the action.
                    if (!exception.IsFileLockedOut())
                        throw;
                }

                // With SerializedSuffix a locked-out write is not retried: the action fails with
                // the locked-out error, since nothing was written.
                if (saveFileActionProperty.SaveMode == FileActionSaveMethod.SerializedSuffix)
                    throw new Exception(string.Format(Properties.Resources.Msg_SaveFileAction_TimeoutLockedOutFile, saveFileActionProperty.File.Path));

                // With the default 30000 ms and 300 ms waits, this allows roughly 100 attempts,
                // fewer when writes themselves take time.
                if (stopWatch.ElapsedMilliseconds > saveFileActionProperty.LockedFileTimeout)
                    throw new Exception(string.Format(Properties.Resources.Msg_SaveFileAction_TimeoutLockedOutFile, saveFileActionProperty.File.Path));

                // Waits up to 300 ms and returns early if the cancel token is signalled.
                CancelToken.WaitHandle.WaitOne(300);
            }

            // Publishing happens after the loop, so the values reflect the final redirected and
            // suffixed path. The user-named variable is set only when PathVariableName is not
            // blank.
            if (!string.IsNullOrWhiteSpace(saveFileActionProperty.PathVariableName))
            {
                actionContext.Variables[saveFileActionProperty.PathVariableName] = saveFileActionProperty.File.Path;
            }
            actionContext.Variables.SavedFilePath = saveFileActionProperty.File.Path;
            actionContext.Response.Result.Properties.SavedFilePath = saveFileActionProperty.File.Path;

            WriteMessage(actionContext, ActionMessageLevel.Info, Properties.Resources.Msg_SaveFileAction_Save, saveFileActionProperty.DisplayName, saveFileActionProperty.File.Path);

            // The base handler runs last, after the file is written and the variables are set.
            return base.OnRun(actionContext, actionProperties);
        }

        #endregion

        #region Public and Override Methods

        /// <summary>
        /// Starts from the base list, adds PathVariableName when set, and always adds FilePath with
        /// the current path (null when File is null). The list is then sorted by VariableName using
        /// string.CompareTo.
        /// </summary>
        public override List<VariableInfo> GetOutputVariableInfoList(bool unconditional)
        {
            var variableInfoList = base.GetOutputVariableInfoList(false);

            if (!string.IsNullOrWhiteSpace(PathVariableName))
                variableInfoList.Add(new VariableInfo(PathVariableName, typeof(string), null));

            variableInfoList.Add(new VariableInfo("FilePath", typeof(string), File != null ? File.Path : null));

            variableInfoList.Sort((VariableInfo info1, VariableInfo info2) => { return info1.VariableName.CompareTo(info2.VariableName); });

            return variableInfoList;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Append adds bytes to the end of the file, and any other mode replaces the content. The
        /// branch reads this instance's SaveMode; OnRun calls it on the same object whose SaveMode
        /// it passes, so both match.
        /// </summary>
        private void WriteBinaryFile(byte[] dataBytes, FileActionSaveMethod saveMode, CancellationToken cancelToken)
        {
            if (SaveMode == FileActionSaveMethod.Append)
            {
                File.File.AppendBytes(dataBytes, cancelToken);
            }
            else
            {
                File.File.WriteAllBytes(dataBytes, cancelToken);
            }
        }

        /// <summary>
        /// The encoding is converted before the file is touched, so an encoding with no system
        /// equivalent throws before anything is written. Append adds to the file; other modes
        /// overwrite it.
        /// </summary>
        private void WriteTextFile(string dataString, ActionTextEncoding actionTextEncoding, FileActionSaveMethod saveMode, CancellationToken cancelToken)
        {
            var systemEncoding = actionTextEncoding.ToSystemTextEncoding();

            if (SaveMode == FileActionSaveMethod.Append)
            {
                File.File.AppendText(dataString, systemEncoding, CancelToken);
            }
            else
            {
                File.File.WriteAllText(dataString, systemEncoding, CancelToken);
            }
        }

        /// <summary>
        /// Returns bytes only when the text is exactly one %name% whose variable holds a byte[],
        /// following string values through further levels. For example, "%Img%" where Img is
        /// "%Raw%" and Raw is a byte[] returns Raw's bytes at level 1. A third string hop reaches
        /// level 0 and returns null. Any exception also returns null, which makes the caller use
        /// the text path.
        /// </summary>
        private byte[] SubstituteToBinaryData(VariableDictionary variables, string variableName, int variableSubstituteLevel = 2)
        {
            // if specified variable substitution level is reached, return null value;
            if (variableSubstituteLevel <= 0)
                return null;

            if (string.IsNullOrWhiteSpace(variableName))
                return null;


            try
            {
                // The pattern needs the whole text to be a single name between two percent signs:
                // "%A%" matches, while "x%A%" and "%A%%B%" do not.
                var regex = new Regex("^(%)([^%]+)(%)$");
                if (!regex.IsMatch(variableName))
                    return null;

                // Keeps only the captured name, so the lookup uses it without the percent signs.
                variableName = regex.Replace(variableName, "$2");
                var variableValue = variables[variableName];

                if (variableValue != null)
                {
                    if (variableValue is byte[])
                        return variableValue as byte[];

                    if ((variableValue is string) || (variableValue is SerializableString))
                        return SubstituteToBinaryData(variables, variableValue.ToString(), variableSubstituteLevel - 1);
                }
            }
            catch { }

            return null;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Name is set before TypeName because TypeName is built from it. The other values match
        /// the DefaultValue attributes below.
        /// </summary>
        public void InitializeProperties_SaveFileAction()
        {
            {
                Name = Properties.Resources.DefaultValue_SaveFileAction_Name;
                Source = new DataTarget();
                TextEncoding = ActionTextEncoding.UnicodeUTF8;
                SaveMode = FileActionSaveMethod.SerializedSuffix;
                File = new FileTarget();

                // Milliseconds, compared against the stopwatch's ElapsedMilliseconds in OnRun's
                // retry loop.
                LockedFileTimeout = 30000;

                TypeName = MakeActionTypeName(Name);
            }
        }

        /// <summary>
        /// Its IsText flag decides whether OnRun reads bytes directly or text that may resolve to
        /// bytes.
        /// </summary>
        [XmlElement]
        public DataTarget Source { get; set; }

        /// <summary>
        /// Default value of TextEncoding is ActionTextEncoding.UnicodeUTF8;
        /// </summary>
        [XmlAttribute]
        [DefaultValue(ActionTextEncoding.UnicodeUTF8)]
        public ActionTextEncoding TextEncoding { get; set; }

        /// <summary>
        /// The default value of SaveMode is FileActionSaveMethod.SerializedSuffix
        /// </summary>
        [DefaultValue(FileActionSaveMethod.SerializedSuffix)]
        [XmlAttribute]
        public FileActionSaveMethod SaveMode { get; set; }

        /// <summary>
        /// Output File
        /// </summary>
        [XmlElement]
        public FileTarget File { get; set; }

        /// <summary>
        /// LockedFileTimeout : Default value = 30000
        /// </summary>
        [XmlAttribute]
        [DefaultValue(30000)]
        public int LockedFileTimeout { get; set; }

        /// <summary>
        /// Bound to variable name of resulting file. Resulting file could be different from File.FileName if SaveMode is SerializedSuffix.
        /// </summary>
        [XmlAttribute]
        [DefaultValue("")]
        public string PathVariableName { get; set; }
        #endregion

        #region nested type(s): TokenElevationType
        /// <summary>
        /// Values start at 1, so Full is 2 and Limited is 3, matching the int that IsUACEnabled
        /// reads from the token.
        /// </summary>
        private enum TokenElevationType : int
        {
            TokenElevationTypeDefault = 1,
            TokenElevationTypeFull,
            TokenElevationTypeLimited
        }
        #endregion
    }
}
