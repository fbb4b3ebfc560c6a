using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Seagull.Repository;
using Seagull.Repository.FileTargets;
using Seagull.Integrations.Serialization;
using Seagull.Integrations.Properties;

namespace Seagull.Integrations.Actions
{
    /// <summary>
    /// Represents a single 'RenameFile' action definition in a file.
    /// </summary>
    [Serializable]
    [XmlRoot("RenameFileAction")] // serializer's tag
    public class RenameFileAction : IntegrationAction
    {
        #region Constructors

        //-------------------------------------------------------------
        /// <summary>
        /// Initializes a new instance of the <see cref="RenameFileAction"/> class.
        /// </summary>
        //-------------------------------------------------------------
        public RenameFileAction()
            : base()
        {
            // initialize each property here
            this.InitializeProperties_RenameFileAction();
        }

        #endregion // Constructors

        #region Methods

        // OnRun
        //-------------------------------------------------------------
        /// <summary>
        /// Rungs the specified action properties.
        /// </summary>
        /// <param name="actionContext">The action context.</param>
        /// <param name="actionProperties">The action properties.</param>
        //-------------------------------------------------------------
        protected override ActionContext OnRun(ActionContext actionContext, IntegrationAction actionProperties)
        {
            // actionProperties must be a RenameFileAction. Any other type gives null here, and the
            // next line then throws NullReferenceException.
            RenameFileAction renameFileTask = actionProperties as RenameFileAction;

            // Resolve parameters
            // Depends on which one of source and destination properties is used
            string sourceFilePath = actionContext.Variables.Substitute(renameFileTask.SourceFile.Path);
            // Both paths are substituted before they are compared. Equality below is therefore
            // judged on resolved text.
            string destinationFilePath = actionContext.Variables.Substitute(renameFileTask.DestinationFile.Path);
            // This overwrites the path on the passed action. Afterwards its SourceFile holds the
            // substituted path instead of the text with variables.
            renameFileTask.SourceFile.Path = sourceFilePath;

            // The file system is resolved from the already substituted path, so placeholders in it
            // are filled in from the same variables.
            FileTarget sourceFile = renameFileTask.SourceFile.ResolveFileSystem(actionContext.Variables);
            sourceFile.CancelToken = this.CancelToken;

            // Trying the rename the file
            if ((sourceFilePath == destinationFilePath) && sourceFile.Exists)
            {
                // Same resolved source and destination with an existing source means nothing is
                // renamed, and only an informational message is written. The comparison is ordinal
                // and case-sensitive, so paths differing only in case still go to Rename. If the
                // source is missing, the code falls through to Rename.
                WriteMessage(actionContext, ActionMessageLevel.Info, Seagull.Integrations.Properties.Resources.Msg_MoveFileAction_MoveTheSameFileName, this.Name);
            }
            else
            {
                try
                {
                    // The destination is passed exactly as substituted. No file system resolution
                    // is applied to it here. With Overwrite, an existing destination in the source's
                    // folder (or a bare name, which Rename places there) is replaced; the move removes
                    // that file first, so it runs only when the source exists. Any other folder goes
                    // to Rename, which refuses it.
                    string sourceFolder = Path.GetDirectory(sourceFilePath);
                    string destinationFolder = Path.GetDirectory(destinationFilePath);
                    if (renameFileTask.Overwrite && sourceFile.Exists && (string.IsNullOrEmpty(destinationFolder) || destinationFolder == sourceFolder))
                        sourceFile.File.MoveTo(Path.Combine(sourceFolder, Path.GetFileName(destinationFilePath)), true, this.CancelToken);
                    else
                        sourceFile.Rename(destinationFilePath);
                    WriteMessage(actionContext, ActionMessageLevel.Info, Seagull.Integrations.Properties.Resources.Msg_RenameFileAction_RenameFileMessage, sourceFilePath, destinationFilePath);
                }
                catch (Exception e)
                {
                    // The failure is logged at Error with both paths. It is then rethrown
                    // unchanged, keeping its original type and stack.
                    WriteMessage(actionContext, ActionMessageLevel.Error, Seagull.Integrations.Properties.Resources.Msg_RenameFileAction_FailedToRenameFile, sourceFilePath, destinationFilePath, e.Message);
                    throw;
                }
            }

            // Progress reporting
            return base.OnRun(actionContext, actionProperties);
        }

        //-------------------------------------------------------------
        /// <summary>
        /// Validates the specified action.
        /// </summary>
        //-------------------------------------------------------------
        protected override void OnValidate()
        {
            // Base validation runs first, so its errors are reported before the path checks.
            base.OnValidate();

            // All paramaters are required
            if (FileTarget.IsPathNullOrWhiteSpace(this.SourceFile))
            {
                throw new InvalidIntegrationActionException(Seagull.Integrations.Properties.Resources.Msg_RenameFileAction_SourceFileNameIsEmpty,
                                                            DisplayName);
            }
            // The source is checked before the destination, so only the first empty path is
            // reported.
            if (FileTarget.IsPathNullOrWhiteSpace(this.DestinationFile))
            {
                throw new InvalidIntegrationActionException(Seagull.Integrations.Properties.Resources.Msg_RenameFileAction_DestinationFileNameIsEmpty,
                                                            DisplayName);
            }
        }

        // OnRunException
        //-------------------------------------------------------------
        /// <param name="exception">The exception that was throw</param>
        /// <param name="actionContext">The action context.</param>
        //-------------------------------------------------------------
        protected override void OnRunException(Exception exception, ActionContext actionContext)
        {
            // No need to do anthing special.
        }

        #endregion // Methods

        #region Class property initialization

        //-------------------------------------------------------------
        /// <summary>
        /// Initializes the default property values in this instance
        /// </summary>
        /// <remarks>
        /// This method is required in the element to support for element versioning.
        /// This includes initializing a property when it's value gets changed in the UI
        /// The initialization includes the element as a whole and it's properties.
        /// </remarks>
        //-------------------------------------------------------------
        public void InitializeProperties_RenameFileAction()
        {
            // Both targets are non-null after initialization, which OnRun relies on when it reads
            // their Path.
            this.SourceFile = new FileTarget();
            this.DestinationFile = new FileTarget();

            // This matches the DefaultValue(false) attribute, so XmlSerializer omits the attribute
            // while it stays false.
            this.Overwrite = false;

            this.Name = Seagull.Integrations.Properties.Resources.DefaultValue_RenameFileAction_Name;
            // TypeName is derived from Name, so Name must be assigned first.
            this.TypeName = MakeActionTypeName(this.Name);
        }

        #endregion // Class property initialization

        #region Action properties

        //-------------------------------------------------------------
        /// <summary>
        /// Gets or sets the source file.
        /// </summary>
        /// <value>The source file.</value>
        //-------------------------------------------------------------
        [XmlElement()]
        public FileTarget SourceFile
        {
            get;
            set;
        }

        //-------------------------------------------------------------
        /// <summary>
        /// Gets or sets the destination file.
        /// </summary>
        /// <value>The destination file.</value>
        //-------------------------------------------------------------
        [XmlElement()]
        public FileTarget DestinationFile
        {
            get;
            set;
        }

        //-------------------------------------------------------------
        /// <summary>
        /// Gets or sets a value indicating whether to overwrite.
        /// </summary>
        /// <value><c>true</c> if the to overwrite the file; otherwise, <c>false</c>.</value>
        //-------------------------------------------------------------
        [DefaultValue(false)]
        [XmlAttribute()]
        public bool Overwrite
        {
            get;
            set;
        }

        #endregion // Action properties
    }
}
