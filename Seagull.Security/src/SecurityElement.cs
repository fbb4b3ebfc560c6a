/*
 * Reads and writes the Security XML element: whether security is enabled, the document version,
 * and an optional defer-to-local flag.
 */
using System;
using System.Xml;

namespace Seagull.Security
{
    public class SecurityElement
    {
        public SecurityElement()
        {
        }

        public SecurityElement(XmlNode elementNode)
        {
            // Enabled and Version are required, and a missing attribute throws. The comparison is
            // case-sensitive, so "true" reads as false.
            this.SecurityEnabled = elementNode.Attributes["Enabled"].Value.Equals("True");
            this.Version = elementNode.Attributes["Version"].Value;

            try
            {
                // Optional: when the attribute is absent, the exception is swallowed and the field
                // stays false.
                this.AlwaysDeferToLocalSecurity = elementNode.Attributes["DeferToLocalSecurity"].Value.Equals("True");
            }
            catch
            {
            }
        }

        public XmlElement ToXml(XmlDocument doc)
        {
            XmlElement security = doc.CreateElement("Security");

            security.SetAttribute("Enabled", this.SecurityEnabled.ToString());
            // Writes the fixed current version rather than the Version read in, so a re-saved
            // element always carries "11.0".
            security.SetAttribute("Version", this.CurrentVersion);
            if (AlwaysDeferToLocalSecurity)
            {
                security.SetAttribute("DeferToLocalSecurity", "True");
            }

            return security;
        }

        public bool SecurityEnabled;
        public bool AlwaysDeferToLocalSecurity;
        private String CurrentVersion = "11.0";
        public string Version = "11.0";
    }
}
