/*
 * Describes an action that copies a source file target to a destination file target, as an
 * XML-serializable settings object. The constructor gives every property its starting value, and
 * TypeName is built from Name, so Name is assigned first.
 */
using System;
using System.ComponentModel;
using System.Xml;
using System.Xml.Serialization;

using BarTender.Services.Integrations.Properties;

namespace BarTender.Services.Integrations.Actions
{
    /// <summary>
    /// CopyFileAction
    /// </summary>
    [Serializable]
    [XmlRoot("CopyFileAction")]
    public class CopyFileAction : IntegrationAction
    {
        public CopyFileAction()
        {
            InitializeProperties_CopyFileAction();
        }

        public void InitializeProperties_CopyFileAction()
        {
            this.SourceFile = new FileTarget();
            this.DestinationFile = new FileTarget();
            // This matches DefaultValue(false). XmlSerializer writes no attribute for a value
            // equal to its default, so an omitted attribute reads back as this false.
            this.Overwrite = false;
            this.Name = Resources.DefaultValue_CopyFileAction_Name;
            this.TypeName = MakeActionTypeName(Name);
        }

        [XmlElement]
        public FileTarget SourceFile { get; set; }

        [XmlElement]
        public FileTarget DestinationFile { get; set; }

        [XmlAttribute]
        [DefaultValue(false)]
        public bool Overwrite { get; set; }
    }
}
