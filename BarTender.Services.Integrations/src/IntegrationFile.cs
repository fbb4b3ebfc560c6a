namespace BarTender.Services.Integrations
{
    using System;
    using System.ComponentModel;
    using System.Xml.Serialization;

    /// <summary>
    ///     Integration Files are comprised of a number of basic actions executed in a sequential or parallel fashion.
    /// </summary>
    [Serializable]
    [XmlRoot("IntegrationFile")]
    public class IntegrationFile
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="IntegrationFile" /> class.
        /// </summary>
        public IntegrationFile()
        {
            // The defaults below are in place before the XML serializer fills in whatever the
            // document contains.
            this.InitializeProperties_IntegrationFile();
        }

        /// <summary>
        ///     Initializes the properties for this instance.
        /// </summary>
        public void InitializeProperties_IntegrationFile()
        {
            this.Name = string.Empty;
            this.Description = string.Empty;
            this.SourcePath = string.Empty;
            this.MessagingEnabled = false;
            // Actions and Metadata must be non-null, because ShouldSerializeActions and
            // ShouldSerializeMetadata read them without a null check.
            this.Actions = new ActionGroup();
            this.Metadata = new IntegrationFileMetadata();
            // A new file starts at version 1, which matches the DefaultValue so that version is
            // not written out.
            this.Version = 1;
        }

        /// <summary>
        ///     The display name for the integration file.
        /// </summary>
        [XmlAttribute]
        [DefaultValue("")]
        public string Name { get; set; }

        /// <summary>
        ///     A phrase or sentence indicating the purpose of the Integration File.
        /// </summary>
        [XmlElement]
        [DefaultValue("")]
        public string Description { get; set; }

        /// <summary>
        /// Indicates the version of the integration file.
        /// </summary>
        [XmlAttribute]
        [DefaultValue(1)]
        public int Version { get; set; }

        /// <summary>
        ///     A Global Unique Identifier
        /// </summary>
        [XmlAttribute("ID")]
        public Guid GUID { get; set; }

        /// <summary>
        /// Flag to enable messaging on the integration file and all sub actions.
        /// </summary>
        [XmlAttribute]
        [DefaultValue(false)]
        public bool MessagingEnabled { get; set; }

        /// <summary>
        ///     Indicates the way the integration file is deployed.
        /// </summary>
        [XmlAttribute]
        [DefaultValue(DeployMethod.Replace)]
        public DeployMethod DeployMethod { get; set; }

        /// <summary>
        /// Indicates whether the Integration File contains actions which should be run in the foreground.
        /// </summary>
        [XmlAttribute]
        [DefaultValue(false)]
        public bool IsInteractive { get; set; }

        /// <summary>
        ///     The root action.
        /// </summary>
        [XmlElement("ActionGroup")]
        public ActionGroup Actions { get; set; }

        /// <summary>
        ///     All of the metadata for the integration file.
        /// </summary>
        [XmlElement]
        public IntegrationFileMetadata Metadata { get; set; }

        /// <summary>
        ///     The source saved path of the integration file.
        /// </summary>
        [XmlElement]
        public string SourcePath { get; set; }

        /// <summary>
        ///     Converts a string xml to an Integration File.
        /// </summary>
        /// <param name="xml">The xml.</param>
        ///  <exception cref="System.ArgumentException">The xml string must not be empty or null.</exception>
        /// <returns>The integration file created from the xml.</returns>
        public static IntegrationFile FromXML(string xml)
        {
            // Null and empty input are both rejected before parsing, with an ArgumentException
            // rather than a serializer error.
            if (string.IsNullOrEmpty(xml))
            {
                throw new ArgumentException("The xml string must not be empty or null.");
            }

            var integration = Seagull.Framework.Serialization.Serializer.FromString<IntegrationFile>(xml);
            // The properties tag name is not part of the serialized data, so it is set again after
            // every load.
            integration.Metadata.PropertiesDictionary.VariableTagName = "Properties";
            return integration;
        }

        /// <summary>
        ///     Serializes this instance to XML.
        /// </summary>
        /// <returns>The integration file serialized to XML.</returns>
        public virtual string ToXML()
        {
            // The tag name is set before writing so the properties dictionary always serializes
            // its items under "Properties".
            this.Metadata.PropertiesDictionary.VariableTagName = "Properties";
            return Seagull.Framework.Serialization.Serializer.ToString(this);
        }

        /// <summary>
        ///     Indicates whether or not metadata information should be serialized.
        /// </summary>
        /// <returns>True indicates it should be serialized. False indicates otherwise.</returns>
        public bool ShouldSerializeMetadata()
        {
            // Metadata is written only when it holds at least one property. An empty dictionary
            // leaves the element out.
            return this.Metadata.PropertiesDictionary.Count >= 1;
        }

        /// <summary>
        ///     Indicates whether or not action information should be serialized.
        /// </summary>
        /// <returns>True indicates it should be serialized. False indicates otherwise.</returns>
        public bool ShouldSerializeActions()
        {
            // An empty root group writes no ActionGroup element, so on reading back the empty
            // group from the initializer is kept.
            return this.Actions.Count >= 1;
        }
    }
}
