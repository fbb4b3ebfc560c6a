/*
 * Integration action that deletes one file target as a step of a run. The instance stores a
 * FileTarget that is serialized as an XML element. At run time, the properties object passed in is
 * resolved against the run's variables, its path is expanded, it is bound to the action's cancel
 * token, and it is deleted. An info or error message is written for the outcome, and validation
 * rejects a blank path before any run.
 */
using System;
using Seagull.Integrations.Actions;
using Seagull.Repository.FileTargets;
using Seagull.Integrations.Properties;
using System.Xml.Serialization;
using Seagull.Framework.Utils;


namespace Seagull.Integrations.Actions
{
    [Serializable]
    [XmlRoot("DeleteFileAction")]
    public class DeleteFileAction : IntegrationAction
    {
        ///<summary>
        /// Initializes a new instance of the DeleteFileAction class.
        ///</summary>
        public DeleteFileAction()
        {
            InitializeProperties_DeleteFileAction();
        }

        protected override ActionContext OnRun(ActionContext actionContext, IntegrationAction actionProperties)
        {
            // The file comes from the properties argument, not from this instance, so that object
            // must be a DeleteFileAction.
            DeleteFileAction fca = actionProperties as DeleteFileAction;
            FileTarget ft = ResolveFileSystem(fca.File, actionContext.Variables);
            // The path is expanded with the run's variables after resolving, so both the delete
            // and the messages use the final path.
            ft.Path = actionContext.Variables.Substitute(ft.Path);
            ft.CancelToken = CancelToken;
            try
            {
                ft.Delete();
                WriteMessage(actionContext, ActionMessageLevel.Info, Resources.Msg_DeleteFileAction_DeleteFileMessage, ft.Path);
            }
            catch (Exception e)
            {
                // The failure is logged with the path and the exception text and then rethrown, so
                // base.OnRun is skipped and the error reaches the caller.
                WriteMessage(actionContext, ActionMessageLevel.Error, Resources.Msg_DeleteFileAction_FailedToDeleteFile, ft.Path, e.Message);
                throw;
            }
            return base.OnRun(actionContext, actionProperties);
        }

        protected override void OnValidate()
        {
            base.OnValidate();
            if (FileTarget.IsPathNullOrWhiteSpace(this.File))
                throw new InvalidIntegrationActionException(Resources.Msg_DeleteFileAction_FileNameIsEmpty, this.DisplayName);
        }

        /// <summary>
        /// Empty override: this action does nothing extra when its run throws.
        /// </summary>
        protected override void OnRunException(Exception exception, ActionContext actionContext)
        {
            return;
        }

        [XmlElement]
        public FileTarget File { get; set; }

        public void InitializeProperties_DeleteFileAction()
        {
            File = new FileTarget();
            Name = Resources.DefaultValue_DeleteFileAction_Name;
            // TypeName is built from Name, so Name has to be assigned first.
            TypeName = IntegrationAction.MakeActionTypeName(this.Name);
        }

    }
}
