using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Seagull.Integrations.Integrations
{
    /// <summary>
    /// This class is used to deal with the node of LastFieldValues in print job.
    /// </summary>
    [Serializable]
    public class LastFieldValueItem
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LastFieldValueItem"/> class.
        /// </summary>
        public LastFieldValueItem() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="LastFieldValueItem"/> class.
        /// </summary>
        /// <param name="variable">An instance of System.String.</param>
        /// <param name="field">An instance of System.String.</param>
        /// <param name="defaultValue">An instance of System.String.</param>
        public LastFieldValueItem(string variable, string field, string defaultValue)
        {
            VariableName = variable;
            FieldName = field;
            DefaultValue = defaultValue;
        }

        /// <summary>
        /// Gets or sets a variable name.
        /// </summary>
        [XmlAttribute]
        [DefaultValue("")]
        public string VariableName { get; set; }

        /// <summary>
        /// Gets or sets a field name.
        /// </summary>
        [DefaultValue("")]
        [XmlAttribute]
        public string FieldName { get; set; }

        /// <summary>
        /// The value used for the field when no last value is known; as with the other attributes,
        /// an empty string is not written to XML.
        /// </summary>
        [DefaultValue("")]
        [XmlAttribute]
        public string DefaultValue { get; set; }
    }
}
