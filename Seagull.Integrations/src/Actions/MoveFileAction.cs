using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.ComponentModel;
using Seagull.Integrations.Properties;
using Seagull.Repository.FileTargets;
using Seagull.Framework.Utility.Diagnostics;
using Seagull.Framework.Utility.Diagnostics.LogMessages;

namespace Seagull.Integrations.Actions
{
    [Serializable()]
    [XmlRoot("MoveFileAction")]
    public class MoveFileAction : IntegrationAction
    {
        /// <summary>
        /// Initializes this instance.
        /// </summary>
        public void InitializeProperties_MoveFileAction()
        {   
            SourceFile = new FileTarget();
            DestinationFile = new FileTarget();              
            Overwrite = false;

            Name = Resources.DefaultValue_MoveFileAction_Name;
            TypeName = MakeActionTypeName(Name);
        }

        /// <summary>
        /// Gets or sets the name of the source file.
        /// </summary>
        /// <value>The name of the source file.</value>
        [XmlElement]
        public FileTarget SourceFile { get; set; }

        /// <summary>
        /// Gets or sets the name of the destination file.
        /// </summary>
        /// <value>The name of the destination file.</value>
        [XmlElement]
        public FileTarget DestinationFile { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to overwrite existing files.
        /// </summary>
        /// <value><c>true</c> if the file is to be over written; otherwise, <c>false</c>.</value>
        [XmlAttribute]
        [DefaultValue(false)]
        public bool Overwrite { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="MoveFileAction" /> class.
        /// </summary>
        public MoveFileAction()
            : base()
        {
            InitializeProperties_MoveFileAction();
        }

        /// <summary>
        /// Called when [run].
        /// </summary>
        /// <param name="actionContext">The current action context.</param>
        /// <param name="actionProperties">The action properties.</param>
        /// <returns>The context being passed by the calling routine.</returns>
        protected override ActionContext OnRun(ActionContext actionContext, IntegrationAction actionProperties)
        {
            var action = actionProperties as MoveFileAction;

            FileTarget sourceFileRepo = action.SourceFile.ResolveFileSystem(actionContext.Variables);
            FileTarget destinationFileRepo = action.DestinationFile.ResolveFileSystem(actionContext.Variables);

            sourceFileRepo.Path = actionContext.Variables.Substitute(action.SourceFile.Path);
            destinationFileRepo.Path = actionContext.Variables.Substitute(action.DestinationFile.Path);

            // Go and set the proper destination file.
            CopyFileAction.RectifyDestinationPath(sourceFileRepo, destinationFileRepo, CancelToken);

            // Set the cancel token
            sourceFileRepo.CancelToken = CancelToken;

            // Check to see if the files are the same.
            if (sourceFileRepo.Path == destinationFileRepo.Path && sourceFileRepo.Exists)
            {
                WriteMessage(actionContext, ActionMessageLevel.Info, Resources.Msg_MoveFileAction_MoveTheSameFileName,
                    this.Name);
            }
            else
            {
                try
                {
                    FileTarget.Move(sourceFileRepo, destinationFileRepo, action.Overwrite, CancelToken);

                    WriteMessage(
                        actionContext, ActionMessageLevel.Info,
                        Resources.Msg_MoveFileAction_MoveFileMessage,
                        sourceFileRepo.Path, destinationFileRepo.Path);
                }
                catch (Exception exception)
                {
                    WriteMessage(
                        actionContext, ActionMessageLevel.Error,
                        Resources.Msg_MoveFileAction_FailedToMoveFile,
                        sourceFileRepo.Path, destinationFileRepo.Path, exception.Message);

                    // Rethrow
                    throw;
                }
            }

            return base.OnRun(actionContext, actionProperties);
        }

        /// <summary>
        /// Called when [validate].
        /// </summary>
        protected override void OnValidate()
        {
            // The base validation
            base.OnValidate();

            // Check the inputs
            if (FileTarget.IsPathNullOrWhiteSpace(SourceFile))
            {
                throw new InvalidIntegrationActionException(Resources.Msg_MoveFileAction_SourceFileNameIsEmpty,
                    DisplayName);
            }
            else if (FileTarget.IsPathNullOrWhiteSpace(DestinationFile))
            {
                throw new InvalidIntegrationActionException(Resources.Msg_MoveFileAction_DestinationFileNameIsEmpty,
                    DisplayName);
            }
        }

        /// <summary>
        /// Handle exceptions thrown by the Action when OnRun is invoked.
        /// </summary>
        /// <param name="exception">The exception.</param>
        /// <param name="actionContext">The current action context.</param>
        protected override void OnRunException(Exception exception, ActionContext actionContext)
        {
        }

    }
}
