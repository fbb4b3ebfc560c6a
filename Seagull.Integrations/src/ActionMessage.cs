/*
 * Holds one action message (action name, level and text) that is written to XML under a Message
 * root. FromXML rejects a null or empty string before it passes the string to
 * Serializer.FromString.
 */
using System;
using Seagull.Framework.Serialization;
using System.Xml.Serialization;

namespace Seagull.Integrations
{
    [Serializable]
    [XmlRoot("Message")]
    public class ActionMessage
    {
        public ActionMessage()
        {
        }

        [XmlElement]
        public string ActionName { get; set; }

        [XmlElement]
        public ActionMessageLevel Level { get; set; }

        [XmlElement]
        public string Text { get; set; }

        public static ActionMessage FromXML(string xml)
        {
            if (string.IsNullOrEmpty(xml))
            {
                throw new ArgumentException("The xml string must not be empty or null.");
            }

            return Serializer.FromString<ActionMessage>(xml);
        }
    }
}
