using System;
using System.ComponentModel;
using System.IO;
using System.Security.Principal;
using System.Xml;
using System.Xml.Serialization;

using Seagull.Framework.Utilities;

using BarTender.Services.Integrations.Properties;

namespace BarTender.Services.Integrations.Actions
{
    /// <summary>
    /// SaveFileAction
    /// </summary>
    [Serializable]
    [XmlRoot("SaveFileAction")]
    public class SaveFileAction : IntegrationAction
    {
        public SaveFileAction()
        {
            InitializeProperties_SaveFileAction();
        }

        public void InitializeProperties_SaveFileAction()
        {
            this.Name = Resources.DefaultValue_SaveFileAction_Name;
            this.Source = new DataTarget();
            this.TextEncoding = ActionTextEncoding.UnicodeUTF8;
            this.SaveMode = FileActionSaveMethod.SerializedSuffix;
            this.File = new FileTarget();
			// Milliseconds: 30000 is 30 seconds.
			this.LockedFileTimeout = 30000;
            // The Name assignment above has to stay before this line, because the type name is
            // built from it.
            this.TypeName = MakeActionTypeName(Name);
        }

        [XmlElement]
        public DataTarget Source { get; set; }

        [XmlAttribute]
        [DefaultValue(ActionTextEncoding.UnicodeUTF8)]
        public ActionTextEncoding TextEncoding { get; set; }

        /// <summary>
        /// When file already exists a file number must be appended to the  
        /// base file name to perform a unique save.
        /// </summary>
        [XmlAttribute]
        [DefaultValue(FileActionSaveMethod.SerializedSuffix)]
        public FileActionSaveMethod SaveMode { get; set; }

        [XmlElement]
        public FileTarget File { get; set; }
		
        /// <summary>
        /// Gets or sets the locked file timeout.
        /// </summary>
        /// <value>The locked file timeout.</value>
	    [XmlAttribute, DefaultValue(30000)]
	    public int LockedFileTimeout { get; set; }

        /// <summary>
        /// No value is set in the initializer, so this stays null. Null is not equal to the ""
        /// default, so the serializer leaves it out.
        /// </summary>
        [XmlAttribute]
        [DefaultValue("")]
        public string PathVariableName { get; set; }
    }
}
