/*
 * Describes an action that creates a folder, as an XML-serializable settings object whose
 * constructor gives it an empty folder target and a default name, then derives TypeName from that
 * name.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

using BarTender.Services.Integrations.Properties;

namespace BarTender.Services.Integrations.Actions
{
    /// <summary>
    /// CreateFolderAction
    /// </summary>
    [Serializable]
    [XmlRoot("CreateFolderAction")]
    public class CreateFolderAction : IntegrationAction
    {
        public CreateFolderAction()
        {
            InitializeProperties_CreateFolderAction();
        }

        public void InitializeProperties_CreateFolderAction()
        {
            // Folder starts non-null, so a document without a Folder element still yields a
            // non-null Folder after deserialization.
            this.Folder = new FolderTarget();
            this.Name = Resources.DefaultValue_CreateFolderAction_Name;
            this.TypeName = MakeActionTypeName(Name);
        }

        [XmlElement]
        public FolderTarget Folder { get; set; }
    }
}
