using System;
using System.Xml;
using System.Linq;

namespace Seagull.Security
{
    /// <summary>
    /// Holds one Application entry of the config XML. Name is stored as the numeric application
    /// value in text form.
    /// </summary>
    public class ApplicationElement
    {
        private UInt32 _userDefinedPermissions;
        private string _application = string.Empty;

        public ApplicationElement(SecurityApplication application)
        {
            _application = ((int)application).ToString();
        }

        /// <remarks>
        /// If this constructor is not backwards compatible the product WILL fail catastrophically on the first upgrade.
        /// </remarks>
        public ApplicationElement(XmlNode elementNode)
        {
            // Name is required; a node without it throws here.
            _application = elementNode.Attributes["Name"].Value;
            
            // We cannot assume this attribute exists as older config files will not contain it.
            // (it was added in 10.4 when we added dynamic permissions support).
            if (elementNode.Attributes["UserDefinedPermissions"] != null)
            {
                string userPerm = elementNode.Attributes["UserDefinedPermissions"].Value;
                try
                {
                    // If the value fails to parse, _userDefinedPermissions keeps its default of 0.
                    _userDefinedPermissions = UInt32.Parse(userPerm);
                }
                catch
                {
                    // If an application.config file has an invalid value for this it means some type of custom
                    // deserializer happened. Could have been a script the user wrote, or this could have been
                    // configurable in a newer version of the security model. Either way, we want the default
                    // to be 0.
                }
            }
        }

        public UInt32 UserDefinedPermissions
        {
            get { return _userDefinedPermissions; }
            set { _userDefinedPermissions = value; }
        }

        public XmlElement ToXml(XmlDocument doc)
        {
            XmlElement element = doc.CreateElement("Application");
            // ID is always written as empty.
            element.SetAttribute("ID", "");
            element.SetAttribute("Name", _application);

            // due to how security is loaded from the database this is a never changing
            // immutable number, regardless of the naming of the application
            //
            // however, try and get a friendly name for our own applications.
            // this will come up as applications are added later 
            int applicationID;
            SecurityApplication application;
            // Enum.TryParse also accepts numeric text, so an unknown number still parses as a
            // SecurityApplication. In that case ToString gives the number itself.
            if (Enum.TryParse(_application, out application))
                element.SetAttribute("FriendlyName", application.ToString());
            else if (Int32.TryParse(_application, out applicationID))
                element.SetAttribute("FriendlyName", applicationID.ToString());

            // Zero is left out of the XML. Reading the element back gives 0 again through the
            // missing-attribute path.
            if (_userDefinedPermissions != 0)
                element.SetAttribute("UserDefinedPermissions", _userDefinedPermissions.ToString());
            return element;
        }
    }
}
