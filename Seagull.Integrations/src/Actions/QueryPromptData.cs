/*
 * Holds one named prompt as four XML attribute strings: name, value, the text shown to the user,
 * and a default reply.
 */
namespace Seagull.Integrations.Actions
{
    [System.Serializable]
    public class QueryPromptData 
    {
        /// <summary>
        /// XmlSerializer skips writing this attribute when the value is empty. The attribute does
        /// not set the property, so a new instance starts with null.
        /// </summary>
        [System.ComponentModel.DefaultValue("")]
        [System.Xml.Serialization.XmlAttribute]
        public string Name { get; set; }

        [System.Xml.Serialization.XmlAttribute]
        [System.ComponentModel.DefaultValue("")]
        public string Value { get; set; }

        [System.ComponentModel.DefaultValue("")]
        [System.Xml.Serialization.XmlAttribute]
        public string UserPrompt { get; set; }

        [System.ComponentModel.DefaultValue("")]
        [System.Xml.Serialization.XmlAttribute]
        public string DefaultReply { get; set; }
    }
}
