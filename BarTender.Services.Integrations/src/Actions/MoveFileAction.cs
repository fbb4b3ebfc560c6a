namespace BarTender.Services.Integrations.Actions
{
    using System;
    using System.ComponentModel;
    using System.Xml.Serialization;

    using BarTender.Services.Integrations.Properties;

    /// <summary>
    /// Represents a move file action.
    /// </summary>
    [Serializable]
    [XmlRoot("MoveFileAction")]
    public class MoveFileAction : IntegrationAction
    {
        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public MoveFileAction()
        {
            // The constructor delegates to the public initializer, which can be called again to
            // reset every property to its default.
            InitializeProperties_MoveFileAction();
        }
        #endregion Constructor

        #region Public Methods
        /// <summary>
        /// Initializes the properties.
        /// </summary>
        public void InitializeProperties_MoveFileAction()
        {
            // Both targets start as new instances so that they always serialize as elements and
            // are never null after construction.
            SourceFile = new FileTarget();
            DestinationFile = new FileTarget();
            Overwrite = false;
            // Name has to be set before TypeName, which is derived from it.
            Name= Resources.DefaultValue_MoveFileAction_Name;
            TypeName = MakeActionTypeName(Name);
        }
        #endregion Public Methods

        /// <summary>
        /// Specifies information about where the source to be moved is located.
        /// </summary>
        [XmlElement]
        public FileTarget SourceFile { get; set; }

        /// <summary>
        /// Specifies information about where the destination where the file should be moved to is located.
        /// </summary>
        [XmlElement]
        public FileTarget DestinationFile { get; set; }

        /// <summary>
        /// Gets and sets a value that indicates if existing files should be overwritten
        /// </summary>
        [XmlAttribute]
        [DefaultValue(false)]
        public bool Overwrite { get; set; }
    }
}
