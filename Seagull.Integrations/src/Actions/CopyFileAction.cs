namespace Seagull.Integrations.Actions
{
    using Seagull.Repository.FileTargets;
    using System;
    using System.ComponentModel;
    using System.Threading;
    using System.Xml.Serialization;
    using Properties = Seagull.Integrations.Properties;
 
    /// <summary>
    /// An IntegrationAction that copies a file to a new location.
    /// </summary>
    [Serializable]
    [XmlRoot("CopyFileAction")]
    public class CopyFileAction : IntegrationAction
    {
        /// <summary>
        /// Initializes a new instance of the CopyFileAction class.
        /// </summary>
        public CopyFileAction()
        {
            this.InitializeProperties_CopyFileAction();
        }

        /// <summary>
        /// Gets or sets the source file to copy.
        /// </summary>
        [XmlElement]
        public FileTarget SourceFile { get; set; }

        /// <summary>
        /// Gets or sets the new location for the copy of the file.
        /// </summary>
        [XmlElement]
        public FileTarget DestinationFile { get; set; }

        /// <summary>
        /// Gets or sets a boolean value indicating whether to overwrite an existing file (if any).
        /// </summary>
        [XmlAttribute, DefaultValue(false)]
        public bool Overwrite { get; set; }

        /// <summary>
        /// Runs the CopyFileAction.
        /// </summary>
        /// <param name="actionContext">
        /// The ActionContext providing the context for the CopyFileAction operation.
        /// </param>
        /// <param name="actionProperties">
        /// An IntegrationAction that contains the properties for the CopyFileAction operation.
        /// </param>
        protected override ActionContext OnRun(ActionContext actionContext, IntegrationAction actionProperties)
        {
            // The properties come from actionProperties rather than this instance; a null cast
            // result surfaces as a NullReferenceException on the next line.
            var actionCopy = actionProperties as CopyFileAction;

            // ResolveFileSystem yields new targets whose Path is then replaced, so the stored
            // configuration keeps its unsubstituted paths for later runs.
            FileTarget sourceFile = actionCopy.SourceFile.ResolveFileSystem(actionContext.Variables);
            FileTarget destinationFile = actionCopy.DestinationFile.ResolveFileSystem(actionContext.Variables);

            // Substitute the variables in the file paths
            sourceFile.Path = actionContext.Variables.Substitute(actionCopy.SourceFile.Path);
            // Substitution must happen before RectifyDestinationPath, because the folder check and
            // trailing-separator test need the final path text.
            destinationFile.Path = actionContext.Variables.Substitute(actionCopy.DestinationFile.Path);

            // Setup the DestinationFile path if none was specified
            // Note: this is done after the Path Substitution step above
            RectifyDestinationPath(
                sourceFile: sourceFile,
                destinationFile: destinationFile,
                cancelToken: this.CancelToken);

            // Setup the target's cancellation token
            sourceFile.CancelToken = this.CancelToken;
            // Both targets share the action's token so a cancel during Copy stops reads and writes
            // alike.
            destinationFile.CancelToken = this.CancelToken;

            // copy the file
            try
            {
                // Copy the file and potentially overwrite destination
                FileTarget.Copy(sourceFile, destinationFile, actionCopy.Overwrite, this.CancelToken);

                // write the message for better debugging
                this.WriteMessage(
                    actionContext,
                    ActionMessageLevel.Info,
                    Properties.Resources.Msg_CopyFileAction_CopyFileMessage,
                    sourceFile.Path,
                    destinationFile.Path);
            }
            catch (Exception ex)
            {
                // The message records both resolved paths and the error text before rethrowing, so
                // the caller still sees the failure.
                this.WriteMessage(
                    actionContext,
                    ActionMessageLevel.Error,
                    Properties.Resources.Msg_CopyFileAction_FailedToCopyFile,
                    sourceFile.Path,
                    destinationFile.Path,
                    ex.Message);

                // A plain throw keeps the original stack trace.
                throw;
            }

            // The base run is reached only after a successful copy.
            return base.OnRun(actionContext, actionProperties);
        }

        /// <summary>
        /// Validates the specified IntegrationAction as a CopyFileAction.
        /// </summary>
        protected override void OnValidate()
        {
            // Base validation runs first so its errors take precedence over the path checks.
            base.OnValidate();

            // Paths are checked here in their unsubstituted form; an empty result after
            // substitution is not caught by this check.
            if (FileTarget.IsPathNullOrWhiteSpace(SourceFile)) {
                throw new InvalidIntegrationActionException(Properties.Resources.Msg_CopyFileAction_SourceFileNameIsEmpty, this.DisplayName);
            }

            if (FileTarget.IsPathNullOrWhiteSpace(DestinationFile)) {
                throw new InvalidIntegrationActionException(Properties.Resources.Msg_CopyFileAction_DestinationFileNameIsEmpty, this.DisplayName);
            }
        }

        /// <summary>
        /// A virtual method that handles a run exception and converts it to a different type, 
        /// or modifies/wraps it with additional context.
        /// </summary>
        /// <param name="exception">The run exception to process.</param>
        /// <param name="actionContext" >The ActionContext for the action.</param>
        protected override void OnRunException(Exception exception, ActionContext actionContext)
        {
        }

        /// <summary>
        /// Inspects the source and destination file targets and, if needed, adjust the destination with an appropriate path.
        /// </summary>
        public static void RectifyDestinationPath(
            FileTarget sourceFile,
            FileTarget destinationFile,
            CancellationToken cancelToken)
        {
            // Extract the file name of the source file
            string sourceFileName = global::Seagull.Repository.Path.GetFileName(sourceFile.Path);

            // If the source file is empty, bail out
            if (string.IsNullOrEmpty(sourceFileName))
            {
                // With no source file name there is nothing to append, so the destination is left
                // as given.
                return;
            }

            // get the path of the destination folder
            try
            {
                // The destination path is probed as a folder on the destination's own file system,
                // honouring cancellation.
                FolderTarget folder = new FolderTarget
                {
                    Path = destinationFile.Path,
                    FileSystem = destinationFile.FileSystem,
                    CancelToken = cancelToken,
                };

                // If the destination path is a folder, append the file name from the source
                if (folder.Exists())
                {
                    // An existing folder as destination receives the source name, e.g. "out" +
                    // "a.txt" gives "out\a.txt".
                    destinationFile.Path = global::Seagull.Repository.Path.Combine(destinationFile.Path, sourceFileName);
                    return;
                }

                // If the destination path has a trailing slash, it is considered a folder, and we remove the slash and append the file name.
                if (destinationFile.Path.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()) || destinationFile.Path.EndsWith(System.IO.Path.AltDirectorySeparatorChar.ToString()))
                {
                    // A path ending in a separator is treated as a folder even if it does not
                    // exist yet, e.g. "out\" becomes "out\a.txt".
                    destinationFile.Path = global::Seagull.Repository.Path.Combine(global::Seagull.Repository.Path.GetDirectory(destinationFile.Path), sourceFileName);
                    // Any other path is taken as a full file name; errors while probing are
                    // swallowed and leave the path unchanged.
                    return;
                }
            }
            catch
            {
            } // ignore errors
        }


        /// <summary>
        /// Initializes the properties of the CopyFileAction to their default values.
        /// </summary>
        public void InitializeProperties_CopyFileAction()
        {
            // Fresh FileTarget instances keep SourceFile and DestinationFile non-null for
            // validation and XML binding.
            this.SourceFile = new FileTarget();
            this.DestinationFile = new FileTarget();
            this.Overwrite = false;
            this.Name = Properties.Resources.DefaultValue_CopyFileAction_Name;
            // TypeName is derived from the default Name, so Name must be set first.
            this.TypeName = MakeActionTypeName(this.Name);
        }
    }
}
