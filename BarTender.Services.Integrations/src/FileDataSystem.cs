namespace BarTender.Services.Integrations
{
    using System;
    using System.ComponentModel;
    using System.Xml.Serialization;

    /// <summary>
    /// Specifies a data system whose content is read from or written to a file.
    /// </summary>
    [Serializable]
    public class FileDataSystem : DataSystem
    {
        #region Constructors
        /// <summary>
        /// Constructor
        /// </summary>
        public FileDataSystem()
        {
            // A new FileTarget is created so that File is never null after construction, and UTF-8
            // matches the DefaultValue.
            File = new FileTarget();
            Encoding = ActionTextEncoding.UnicodeUTF8;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="path">The path of the file.</param>
        /// <param name="encoding">The encoding used for the file's text.</param>
        public FileDataSystem(string path, ActionTextEncoding encoding = ActionTextEncoding.UnicodeUTF8)
        {
            // The path is stored without being checked, so null or empty paths are accepted.
            File = new FileTarget { Path = path };
            Encoding = encoding;
        }
        #endregion Constructors

        /// <summary>
        /// Gets and sets the file that holds the data.
        /// </summary>
        [XmlElement]
        public FileTarget File { get; set; }

        /// <summary>
        /// Gets and sets the ActionTextEncoding used when translating the file's data to a string.
        /// </summary>
        [XmlAttribute]
        [DefaultValue(ActionTextEncoding.UnicodeUTF8)]
        public ActionTextEncoding Encoding { get; set; }
    }
}
