/*
 * Serializable print message holding text, a numeric ID, a severity and a category. Text is
 * written as an XML element and the rest as attributes; ToString returns the text alone.
 */
using System;
using System.Xml.Serialization;

namespace Seagull.Integrations
{
    [Serializable]
    [XmlRoot("PrintMessage")]
    public class PrintMessage
    {
        [XmlElement]
        public string Text { get; set; }
        [XmlAttribute]
        public int ID { get; set; }
        [XmlAttribute]
        public PrintMessageSeverity Severity { get; set; }
        [XmlAttribute]
        public string Category { get; set; }

        public override string ToString()
        {
            return Text;
        }
    }   
}
