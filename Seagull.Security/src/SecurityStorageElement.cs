/*
 * Holds where security settings are stored, how storage errors are handled, and the path used for
 * file storage, with XML reading and writing.
 */
using System;
using System.Xml;

namespace Seagull.Security
{
    public class SecurityStorageElement
    {
        #region Enums

        public enum ErrorHandlingOption { Deny, Cache }

        public enum MethodOption { Unspecified, Local, File, Database }

        #endregion

        #region Methods & Constructor
        public SecurityStorageElement() { }
        public SecurityStorageElement(XmlNode elementNode)
        {
            XmlAttribute methodAtt = elementNode.Attributes["Method"];

            // Method names parse case-insensitively. A missing or unrecognized value gives
            // Unspecified, whereas a default-constructed element starts at Local.
            if ((methodAtt == null) || !Enum.TryParse<MethodOption>(methodAtt.Value, true, out Method))
            {
                Method = MethodOption.Unspecified;
            }
            methodAtt = elementNode.Attributes["ErrorHandling"];
            // A missing or unrecognized value falls back to Deny, which is also the field's
            // default.
            if ((methodAtt == null) || !Enum.TryParse<ErrorHandlingOption>(methodAtt.Value, true, out ErrorHandling))
            {
                ErrorHandling = ErrorHandlingOption.Deny;
            }

            // by setting FileName initially to empty string, if the Method isn't file, FileName doesn't change
            // the value passed to this attribute only matters if the method is file.
            XmlAttribute attribute = elementNode.Attributes["File"];
            if (attribute != null)
            {
                FileName = attribute.Value;
            }
        }

        public XmlElement ToXml(XmlDocument doc)
        {
            XmlElement securityStorage = doc.CreateElement("SecurityStorage");

            securityStorage.SetAttribute("Method", this.Method.ToString());
            // The File attribute is written only for the File method, so a path set alongside any
            // other method is lost when the XML is written out and read back.
            if (Method == MethodOption.File)
                securityStorage.SetAttribute("File", this.FileName);
            securityStorage.SetAttribute("ErrorHandling", this.ErrorHandling.ToString());

            return securityStorage;
        }
        #endregion

        #region variables
        public ErrorHandlingOption ErrorHandling;
        public MethodOption       Method = MethodOption.Local;
        public String             FileName = String.Empty;
        #endregion
    }
}
