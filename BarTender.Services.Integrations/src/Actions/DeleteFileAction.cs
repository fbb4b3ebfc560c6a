namespace BarTender.Services.Integrations.Actions
{
    using System;
    using System.Xml.Serialization;

    /// <summary>
    ///     This action allows the user to delete a file.
    /// </summary>
    [Serializable]
    [XmlRoot("DeleteFileAction")]
    public class DeleteFileAction : IntegrationAction
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="DeleteFileAction" /> class.
        /// </summary>
        public DeleteFileAction()
        {
            // The FileTarget is created here so that a deserialized action without a File element
            // still has a non-null target.
            this.InitializeProperties_DeleteFileAction();
        }

        /// <summary>
        ///     Initializes the instance properties.
        /// </summary>
        public void InitializeProperties_DeleteFileAction()
        {
            this.File = new FileTarget();
            this.Name = Properties.Resources.DefaultValue_DeleteFileAction_Name;
            // TypeName comes from Name and so has to be set after it.
            this.TypeName = this.MakeActionTypeName(this.Name);
        }

        /// <summary>
        ///     The file to delete.
        /// </summary>
        [XmlElement]
        public FileTarget File { get; set; }
    }
}
