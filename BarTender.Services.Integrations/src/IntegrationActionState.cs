/*
 * Holds an action's property XML with two variable dictionaries, Fields and State, and round-trips
 * the whole object through the framework Serializer as an XML string.
 */
using System;
using System.Xml.Serialization;
using Seagull.Framework.Serialization;

namespace BarTender.Services.Integrations
{
    [XmlRoot("IntegrationActionState")]
    [Serializable]
    public class IntegrationActionState
    {
        public IntegrationActionState()
        {
            Fields = new VariableDictionary();
            State = new VariableDictionary();
        }

        [XmlElement]
        public SerializableString IntegrationActionPropertiesXml { get; set; }

        [XmlElement]
        public VariableDictionary Fields { get; set; }

        [XmlElement]
        public VariableDictionary State { get; set; }

        public string ToXml()
        {
            return Serializer.ToString(this);
        }

        /// <summary>
        /// Throws ArgumentException on null or empty input before the text reaches Serializer; T
        /// needs a public parameterless constructor.
        /// </summary>
        public static T FromXML<T>(string xml) where T : new()
        {
            if (string.IsNullOrEmpty(xml))
                throw new ArgumentException("The xml string must not be empty or null.");

            return Serializer.FromString<T>(xml);
        }
    }
}
