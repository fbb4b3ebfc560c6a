/*
 * Reads and writes the single AllowLoginOverride flag of a SecurityOptions XML element.
 */
using System;
using System.Xml;

namespace Seagull.Security
{
    public class SecurityOptionsElement
    {
        public Boolean AllowLoginOverride = false;
        public SecurityOptionsElement()
        {
        }

        public SecurityOptionsElement(XmlNode elementNode)
        {
            // The attribute is required, and only the exact text "True", as ToXml writes it, sets
            // the flag.
            AllowLoginOverride = elementNode.Attributes["AllowLoginOverride"].Value.Equals("True");
        }

        public XmlElement ToXml(XmlDocument doc)
        {
            XmlElement element = doc.CreateElement("SecurityOptions");
            element.SetAttribute("AllowLoginOverride", AllowLoginOverride.ToString());
            return element;
        }
    }
}
