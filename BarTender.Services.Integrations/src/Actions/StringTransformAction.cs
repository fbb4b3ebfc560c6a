namespace BarTender.Services.Integrations.Actions
{
    using System;
    using System.ComponentModel;
    using System.Xml.Serialization;
    using Seagull.Framework.Serialization;

    /// <summary>
    ///     This action is used to search for a string and replace it with another string or delete it.
    /// </summary>
    [Serializable]
    [XmlRoot("StringTransformAction")]
    public class StringTransformAction : IntegrationAction
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="StringTransformAction" /> class.
        /// </summary>
        public StringTransformAction()
        {
            // The constructor and the initializer set the same state, so an instance from the XML
            // serializer starts with the defaults below before any attribute or element overrides
            // them.
            this.InitializeProperties_StringTransformAction();
        }

        /// <summary>
        ///     Initializes the instance properties.
        /// </summary>
        public void InitializeProperties_StringTransformAction()
        {
            // Each value here matches its DefaultValue attribute, so the XML serializer leaves out
            // any property still at its default. Change both places together, or files written
            // with the old default will read back differently.
            this.Source = new DataTarget();
            this.Description = string.Empty;
            // An empty string is the default for both texts, and the ShouldSerialize methods below
            // leave empty texts out of the XML entirely.
            this.SearchText = (SerializableString)string.Empty;
            this.NewText = (SerializableString)string.Empty;
            this.Type = StringTransformType.Replace;
            this.SearchSyntax = StringTransformSearchSyntax.Wildcards;
            // 0 means there is no limit on replacements. A positive value such as 3 stops after
            // the third match.
            this.MaxOccurrences = 0;
            this.Name = Properties.Resources.DefaultValue_SearchAndReplaceAction_Name;
            this.AllowSearchTextVariables = true;
            this.AllowNewTextVariables = true;
            // The transformed result is written to this run-time variable unless a file names
            // another one.
            this.OutputVariableName = (SerializableString)"EventData";
        }

        /// <summary>
        ///     The source of the information to transform.
        /// </summary>
        [XmlElement]
        public DataTarget Source { get; set; }

        /// <summary>
        ///     The search text can be either a wildcards, regular expression or a plain text search. The matched text will then be replaced with the new text.
        /// </summary>
        [XmlElement]
        [DefaultValue("")]
        public SerializableString SearchText { get; set; }

        /// <summary>
        ///     The new text that will replace the matched search text.
        /// </summary>
        [XmlElement]
        [DefaultValue("")]
        public SerializableString NewText { get; set; }

        /// <summary>
        ///     Indicates the type of transforms applied. Options includes Replace or Delete.
        /// </summary>
        [XmlAttribute]
        [DefaultValue(StringTransformType.Replace)]
        public StringTransformType Type { get; set; }

        /// <summary>
        ///     Indicates the syntax used for the SearchText. Options include PlainText, Wildcards, or RegEx.
        /// </summary>
        [XmlAttribute]
        [DefaultValue(StringTransformSearchSyntax.Wildcards)]
        public StringTransformSearchSyntax SearchSyntax { get; set; }

        /// <summary>
        ///     Indicates the maximum number of times the string will be found and replaced. 0 means there is no maximum.
        /// </summary>
        [XmlAttribute]
        [DefaultValue(0)]
        public int MaxOccurrences { get; set; }

        /// <summary>
        ///     True if variables will be resolved from the {&lt;name&gt;} syntax in the search text.
        /// </summary>
        [XmlAttribute]
        [DefaultValue(true)]
        public bool AllowSearchTextVariables { get; set; }

        /// <summary>
        ///     True if variables will be resolved from the {&lt;name&gt;} syntax in the new text.
        /// </summary>
        [XmlAttribute]
        [DefaultValue(true)]
        public bool AllowNewTextVariables { get; set; }

        /// <summary>
        ///     The name of the run-time variable where output transformed data will be saved after the action occurs.
        /// </summary>
        [XmlElement]
        [DefaultValue("EventData")]
        public SerializableString OutputVariableName { get; set; }

        /// <summary>
        ///     Determines whether or not the SearchText tag needs to be serialized.
        /// </summary>
        /// <returns>True indicates the tag needs to be serialized. False indicates otherwise.</returns>
        public bool ShouldSerializeSearchText()
        {
            // A null or empty search text writes no SearchText element, so reading the file back
            // gives the empty default from the initializer.
            return !string.IsNullOrEmpty((string)this.SearchText);
        }

        /// <summary>
        ///     Determines whether or not the NewText tag needs to be serialized.
        /// </summary>
        /// <returns>True indicates the tag needs to be serialized. False indicates otherwise.</returns>
        public bool ShouldSerializeNewText()
        {
            // The same rule as SearchText applies here: an empty replacement writes no element and
            // reads back as empty.
            return !string.IsNullOrEmpty((string)this.NewText);
        }
    }
}
