/*
 * Describes one user, group or computer entry in the security settings: its name, SID, domain,
 * caption, and a dictionary with one ApplicationRightElement per application in
 * SecurityManager.ApplicationNames. An entry starts with either zero masks or default allow masks
 * for every application, or is read from an XML element whose children replace the matching
 * entries. ToXml writes the element back out with one child per dictionary entry.
 */
using System.Collections.Generic;
using System.Xml;

namespace Seagull.Security
{
    public class UserRightElement
    {
        private AccountType _type;

        private string _name = string.Empty;

        private string _domain = string.Empty;

        private string _sid = string.Empty;

        private string _caption = string.Empty;

        private Dictionary<SecurityApplication, ApplicationRightElement> _applicationRights = new Dictionary<SecurityApplication, ApplicationRightElement>();

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
            }
        }

        public string Domain
        {
            get
            {
                // Returns an empty string in place of null, so callers never get null from Domain.
                return _domain ?? string.Empty;
            }
            set
            {
                _domain = value;
            }
        }

        public string SID
        {
            get
            {
                return _sid;
            }
            set
            {
                _sid = value;
            }
        }

        public string Caption
        {
            get
            {
                return _caption;
            }
            set
            {
                _caption = value;
            }
        }

        public AccountType AccountType
        {
            get
            {
                return _type;
            }
            set
            {
                _type = value;
            }
        }

        /// <summary>
        /// The dictionary itself is returned, so callers change the masks in place.
        /// </summary>
        public Dictionary<SecurityApplication, ApplicationRightElement> Application
        {
            get
            {
                return _applicationRights;
            }
        }

        /// <summary>
        /// Every application starts with zero allow and zero deny masks.
        /// </summary>
        public UserRightElement()
        {
            InitializeApplicationRights();
        }

        /// <summary>
        /// Unlike the parameterless constructor, each application starts with its default allow
        /// mask and nothing denied.
        /// </summary>
        public UserRightElement(string name, string domain, string caption, string sid, AccountType accountType)
        {
            Name = name;
            Domain = domain;
            Caption = caption;
            SID = sid;
            AccountType = accountType;
            foreach (SecurityApplication key in SecurityManager.ApplicationNames.Keys)
            {
                InitializeDefaultApplicationPermissions(key);
            }
        }

        private void InitializeDefaultApplicationPermissions(SecurityApplication application)
        {
            uint defaultApplicationPermissions = SecurityManager.PermissionInfo.GetDefaultApplicationPermissions(application);
            ApplicationRightElement value = new ApplicationRightElement
            {
                Application = application,
                Allow = defaultApplicationPermissions,
                Deny = 0u
            };
            // Add throws if the application already has an entry; each constructor fills the
            // dictionary only once.
            _applicationRights.Add(application, value);
        }

        private void InitializeApplicationRights()
        {
            ApplicationRightElement value;
            foreach (SecurityApplication key in SecurityManager.ApplicationNames.Keys)
            {
                value = new ApplicationRightElement();
                value.Application = key;
                _applicationRights.Add(key, value);
            }
        }

        /// <summary>
        /// Name and SID attributes are required; Domain and Caption are optional. Every application
        /// first gets a zero entry. Each child node then replaces the entry for its application, or
        /// adds one if the application is not in ApplicationNames. A child whose Application value
        /// is 0 is ignored.
        /// </summary>
        public UserRightElement(XmlNode elementNode, AccountType type)
        {
            _name = elementNode.Attributes["Name"].Value;
            _sid = elementNode.Attributes["SID"].Value;
            _type = type;
            XmlAttribute xmlAttribute = elementNode.Attributes["Domain"];
            if (xmlAttribute != null)
            {
                _domain = xmlAttribute.Value;
            }
            xmlAttribute = elementNode.Attributes["Caption"];
            if (xmlAttribute != null)
            {
                _caption = xmlAttribute.Value;
            }
            InitializeApplicationRights();
            if (elementNode.HasChildNodes)
            {
                ApplicationRightElement applicationRightElement;
                foreach (XmlNode childNode in elementNode.ChildNodes)
                {
                    applicationRightElement = new ApplicationRightElement(childNode);
                    if (applicationRightElement.Application != 0)
                    {
                        _applicationRights[applicationRightElement.Application] = applicationRightElement;
                    }
                }
            }
        }

        /// <summary>
        /// The element name follows the account type. Any other type returns null, so callers must
        /// handle a missing element. Domain is always written, as an empty string when it is unset.
        /// </summary>
        public XmlElement ToXml(XmlDocument doc)
        {
            XmlElement xmlElement = null;
            switch (_type)
            {
                case AccountType.Group:
                    xmlElement = doc.CreateElement("Group");
                    break;
                case AccountType.User:
                    xmlElement = doc.CreateElement("User");
                    break;
                case AccountType.Computer:
                    xmlElement = doc.CreateElement("Computer");
                    break;
                default:
                    return null;
            }
            xmlElement.SetAttribute("Name", _name);
            xmlElement.SetAttribute("SID", _sid);
            if (Domain != null)
            {
                xmlElement.SetAttribute("Domain", _domain);
            }
            if (Caption != null)
            {
                xmlElement.SetAttribute("Caption", _caption);
            }
            foreach (ApplicationRightElement value in _applicationRights.Values)
            {
                xmlElement.AppendChild(value.ToXml(doc));
            }
            return xmlElement;
        }
    }
}
