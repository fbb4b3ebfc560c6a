/*
 * Defines the serializable settings for an action that loads a file into variables: which file to
 * read, how long to wait on a locked file, which text encoding to use, and which variable names
 * receive the text and byte contents. The constructor sets every property to its default, so a new
 * instance matches the DefaultValue attributes that XmlSerializer uses to leave unchanged values
 * out of the XML.
 */
using System;
using System.Xml.Serialization;
using System.IO;
using System.Text;
using System.ComponentModel;

using Seagull.Framework;
using Integrations = BarTender.Services.Integrations.Integrations;
using BarTender.Services.Integrations.Properties;
using Seagull.Framework.Serialization;

namespace BarTender.Services.Integrations.Actions
{
    [XmlRoot("LoadFileAction")]
    [Serializable]
    public class LoadFileAction : IntegrationAction
    {
        public LoadFileAction() :
            base()
        {
            InitializeProperties_LoadFileAction();
        }

        public void InitializeProperties_LoadFileAction()
        {
            File = new FileTarget();
            // This 3000 must stay equal to the DefaultValue below: a value equal to the attribute
            // is not written, and on reading the constructor's value fills the gap, so a mismatch
            // would change the value after a round trip.
            LockedFileTimeout = 3000;
            Encoding = ActionTextEncoding.WindowsDefault;
            WaitForFileAction = null;
            ContentData = new ContentData();
            FileContentsVariableName = (SerializableString)"EventData";
            FileContentsBytesVariableName = (SerializableString)"FileContentsBytes";
            Name = Resources.DefaultValue_LoadFileToVariablesAction_Name;
            // TypeName is built from the resource name set just above, so Name has to be assigned
            // first.
            TypeName = MakeActionTypeName(Name);
        }

        [XmlElement]
        public FileTarget File { get; set; }

        [XmlAttribute]
        [DefaultValue(3000)]
        public int LockedFileTimeout { get; set; }

        [XmlAttribute]
        [DefaultValue(ActionTextEncoding.WindowsDefault)]
        public ActionTextEncoding Encoding { get; set; }

        [XmlElement]
        [DefaultValue(null)]
        public WaitForFileAction WaitForFileAction { get; set; }

        [XmlElement]
        public ContentData ContentData { get; set; }

        [XmlElement]
        [DefaultValue("EventData")]
        public SerializableString FileContentsVariableName { get; set; }

        [XmlElement]
        [DefaultValue("FileContentsBytes")]
        public SerializableString FileContentsBytesVariableName { get; set; }
    }
}
