namespace Seagull.Integrations
{
    using Seagull.Framework.Serialization;
    using System;
    using System.Xml.Serialization;

    /// <summary>
    /// Stores the properties, public variables and private state of an IntegrationAction.
    /// </summary>
    [Serializable]
    [XmlRoot("IntegrationActionState")]
    public class IntegrationActionState
    {
 
        /// <summary>
        /// Initializes a new instance of the IntegrationActionState class.
        /// </summary>
        public IntegrationActionState()
        {
            // Both dictionaries start empty so serialization and callers never meet null.
            this.Fields = new VariableDictionary();
            this.State = new VariableDictionary();
        }

        /// <summary>
        /// Gets or sets the xml text that represents an IntegrationAction instance.
        /// </summary>
        [XmlElement]
        public SerializableString IntegrationActionPropertiesXml { get; set; }

        /// <summary>
        /// Gets or sets the public variables registered by the IntegrationAction.
        /// </summary>
        [XmlElement]
        public VariableDictionary Fields { get; set; }

        /// <summary>
        /// Gets or sets the private state stored by the IntegrationAction on each of its invocations.
        /// </summary>
        [XmlElement]
        public VariableDictionary State { get; set; }

        /// <summary>
        /// Serializes the IntegrationActionState instance to an xml string.
        /// </summary>
        /// <returns>The xml data.</returns>
        public string ToXml()
        {
            return Serializer.ToString(this);
        }

        /// <summary>
        /// Deserializes an xml string to the specified type.
        /// </summary>
        /// <typeparam name="T">The type of object to create.</typeparam>
        /// <param name="xml">The xml to deserialize.</param>
        /// <returns>The newly created object.</returns>
        public static T FromXML<T>(string xml) where T : new()
        {
            // Empty input is rejected before reaching the serializer so the caller gets a clear
            // argument error.
            if (String.IsNullOrEmpty(xml))
            {
                throw new ArgumentException("The xml string must not be empty or null.");
            }

            return Serializer.FromString<T>(xml);
        }
    }
}
