/*
 * Holds one named query prompt as four strings that XmlSerializer writes as attributes of a single
 * element.
 */
namespace BarTender.Services.Integrations.Actions
{
    using System;
    using System.ComponentModel;

    /// <summary>
    /// Each DefaultValue("") makes XmlSerializer omit that attribute when its string is empty; no
    /// constructor sets the properties, so they start as null.
    /// </summary>
    [Serializable]
    public class QueryPromptData
    {
        [System.Xml.Serialization.XmlAttribute, DefaultValue("")]
        public string Name
        {
            get;
            set;
        }

        [DefaultValue("")]
        [System.Xml.Serialization.XmlAttribute]
        public string Value
        {
            get;
            set;
        }

        [DefaultValue("")]
        [System.Xml.Serialization.XmlAttribute]
        public string UserPrompt
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlAttribute, DefaultValue("")]
        public string DefaultReply
        {
            get;
            set;
        }
    }
}
