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
    /// Represents a single create folder action definition in a file.
    /// </summary>
    [Serializable]
    [XmlRoot("CreateFolderAction")] // serializer's tag
    public class CreateFolderAction : IntegrationAction
    {
        #region Constructors

        //-------------------------------------------------------------
        /// <summary>
        /// Initializes a new instance of the <see cref="CreateFolderAction"/> class.
        /// </summary>
        //-------------------------------------------------------------
        public CreateFolderAction()
            : base()
        {
            // initialize each property here
            this.InitializeProperties_CreateFolderAction();
        }

        #endregion // Constructors

        #region Methods

        // Exists
        //-----------------------------------------------------------------------
        private bool Exists(RepositoryFolder folder, System.Threading.CancellationToken cancelToken)
        {
            // Any failure other than cancellation counts as "does not exist". The caller then
            // tries to create the folder, and a failure there is reported with its own message.
            try
            {
                // May throw an exception if the path is invalid
                // For example, if it contains an unresolved variable name
                return folder.Exists(cancelToken);
            }
            catch (Exception e)
            {
                // Cancellation must propagate unchanged so the run stops, rather than being read
                // as a missing folder.
                if (e is OperationCanceledException)
                {
                    throw;
                }

                return false;
            }
        }

        // ValidateRepositoryFolder
        //-------------------------------------------------------------
        private void ValidateRepositoryFolder(FolderTarget folderTarget)
        {
            try
            {
                // The value is discarded. Reading Folder is done only because the getter throws
                // when the path cannot be turned into a folder.
                var repositoryFolder = folderTarget.Folder;
            }
            catch (Exception e)
            {
                // The path is invalid.
                throw new InvalidIntegrationActionException(Seagull.Integrations.Properties.Resources.Msg_CreateFolderAction_InvalidFolderPath,
                    DisplayName,
                    Folder.Path,
                    e.Message);
            }
        }

        //-------------------------------------------------------------
        /// <summary>
        /// Validates the specified action.
        /// </summary>
        //-------------------------------------------------------------
        protected override void OnValidate()
        {
            base.OnValidate();
            
            // The null check comes first so Folder.Path is never read on a null target. A path of
            // only whitespace is rejected as empty.
            if (Folder == null || string.IsNullOrWhiteSpace(Folder.Path))
            {
                throw new InvalidIntegrationActionException(Seagull.Integrations.Properties.Resources.Msg_CreateFolderAction_FolderIsEmpty,
                                                            DisplayName);
            }
            
            // Do not validate if it contains an unresolved variable or unresolved file system placeholder
            // Unresolved variables will be resolved at run-time.
            if (!Framework.Collections.DynamicConcurrentDictionary.HasUnresolvedVariables(Folder.Path) && !Folder.FileSystem.IsUnresolvedFileSystem)
            {
                // Only fully resolved paths are checked at design time. Paths with variables or a
                // file system placeholder are checked again in OnRun after substitution.
                ValidateRepositoryFolder(Folder);
            }
        }

        // OnRun
        //-------------------------------------------------------------
        /// <summary>
        /// Run the action
        /// </summary>
        /// <param name="actionContext">The action context.</param>
        /// <param name="taskProperties">The action properties.</param>
        /// <returns></returns>
        //-------------------------------------------------------------
        protected override ActionContext OnRun(ActionContext actionContext, IntegrationAction taskProperties)
        {
            // taskProperties must be a CreateFolderAction. Any other type gives null here, and the
            // next line then throws NullReferenceException.
            CreateFolderAction createFolderAction = taskProperties as CreateFolderAction;

            // Resolve variables
            FolderTarget taskFolder = createFolderAction.Folder.ResolveFileSystem(actionContext.Variables);
            
            // If after resolving varaiables and file system placeholders, the path is still unresolved..
            if (Framework.Collections.DynamicConcurrentDictionary.HasUnresolvedVariables(taskFolder.Path))
            {
                // Final resolution
                taskFolder.Path = ((VariableDictionary)actionContext.Variables).SubstituteTwice(taskFolder.Path);

                // Validate it again
                // This throws an exception if the path is still invalid
                ValidateRepositoryFolder(taskFolder);
            }

            // The same token is also passed to Exists below, so both the existence check and the
            // target can observe cancellation.
            taskFolder.CancelToken = this.CancelToken;

            // Create the folder
            try
            {
                // An existing folder is only a warning, not a failure. The run still goes on to
                // progress reporting in the base method.
                if (Exists(taskFolder.Folder, this.CancelToken) )
                {
                    WriteMessage(actionContext, ActionMessageLevel.Warning, Seagull.Integrations.Properties.Resources.Msg_CreateFolderAction_FolderPathAlreadyExists, taskFolder.Path, this.DisplayName);
                }
                else
                {
                    // The folder is created with the settings of the resolved file system, not
                    // those of the unresolved Folder property.
                    RepositoryFolder.NewFolder(taskFolder.Path, taskFolder.FileSystem.Settings);
                    WriteMessage(actionContext, ActionMessageLevel.Info, Seagull.Integrations.Properties.Resources.Msg_CreateFolderAction_CreateFolderMessage, taskFolder.Path);
                }
            }
            catch (Exception e)
            {
                // exceptions will be logged in the base method
                if (e is OperationCanceledException)
                {
                    // Cancellation is rethrown unchanged. Every other failure is wrapped with the
                    // action name and path. TrimEnd drops trailing whitespace or line breaks from
                    // the inner message before it is formatted into the text.
                    throw;
                }

                throw new InvalidIntegrationActionException(Seagull.Integrations.Properties.Resources.Msg_CreateFolderAction_FolderPathCreationFailed,
                                                            this.DisplayName,
                                                            taskFolder.Path,
                                                            e.Message.TrimEnd());
            }

            // Progress reporting
            return base.OnRun(actionContext, taskProperties);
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
        public void InitializeProperties_CreateFolderAction()
        {
            // Every instance starts with a non-null Folder. This holds both after construction and
            // when this method is called again for versioning.
            this.Folder = new FolderTarget();
            this.Name = Seagull.Integrations.Properties.Resources.DefaultValue_CreateFolderAction_Name;
            // TypeName is derived from Name, so Name must be assigned first.
            this.TypeName = MakeActionTypeName(this.Name);
        }

        #endregion // Class property initialization

        #region Action properties

        //-------------------------------------------------------------
        /// <summary>
        /// Gets or sets the folder.
        /// </summary>
        /// <value>The folder.</value>
        //-------------------------------------------------------------
        [XmlElement()]
        public FolderTarget Folder
        {
            get;
            set;
        }

        #endregion // Action properties
    }
}
