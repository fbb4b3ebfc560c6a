/*
 * A serializable record that ties a variable name to a field name with a default value. Each is
 * written as an XML attribute and omitted when it equals the empty string.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace BarTender.Services.Integrations.Integrations
{
    [Serializable]
    public class LastFieldValueItem
    {
        public LastFieldValueItem()
        {
        }

        /// <summary>
        /// The arguments map in order to VariableName, FieldName and DefaultValue.
        /// </summary>
        public LastFieldValueItem(string variable, string field, string defaultValue)
        {
            VariableName = variable;
            FieldName = field;
            DefaultValue = defaultValue;
        }

        [XmlAttribute, DefaultValue("")]
        public string VariableName { get; set; }

        [XmlAttribute, DefaultValue("")]
        public string FieldName { get; set; }

        [XmlAttribute, DefaultValue("")]
        public string DefaultValue { get; set; }
    }
}
