/*
 * Holds one application's allow and deny permission masks and converts them to and from an
 * ApplicationRights XML element. The masks are written as eight hex digits and the application as
 * its integer value.
 */
using System.Globalization;
using System.Xml;

namespace Seagull.Security
{
    public class ApplicationRightElement
    {
        private SecurityApplication _application;

        private uint _allow;

        private uint _deny;

        public SecurityApplication Application
        {
            get
            {
                return _application;
            }
            set
            {
                _application = value;
            }
        }

        public uint Allow
        {
            get
            {
                return _allow;
            }
            set
            {
                _allow = value;
            }
        }

        public uint Deny
        {
            get
            {
                return _deny;
            }
            set
            {
                _deny = value;
            }
        }

        public ApplicationRightElement()
        {
        }

        public ApplicationRightElement(XmlNode elementNode)
        {
            _application = SecurityXmlDoc.ParseSecurityApplication(elementNode, "Application");
            // Allow and Deny must both be present, as hex digits without a 0x prefix; "0000001F"
            // gives 31. A missing attribute or an invalid digit throws.
            _allow = uint.Parse(elementNode.Attributes["Allow"].Value, NumberStyles.AllowHexSpecifier);
            _deny = uint.Parse(elementNode.Attributes["Deny"].Value, NumberStyles.AllowHexSpecifier);
        }

        public ApplicationRightElement(SecurityApplication application)
        {
            _application = application;
            _allow = 0u;
            _deny = 0u;
        }

        public XmlElement ToXml(XmlDocument doc)
        {
            XmlElement xmlElement = doc.CreateElement("ApplicationRights");
            // The cast writes the application enum as its number rather than its name.
            xmlElement.SetAttribute("Application", ((int)_application).ToString());
            // X8 pads the value to eight uppercase hex digits, so 31 is written as 0000001F.
            xmlElement.SetAttribute("Allow", _allow.ToString("X8"));
            xmlElement.SetAttribute("Deny", _deny.ToString("X8"));
            return xmlElement;
        }
    }
}
