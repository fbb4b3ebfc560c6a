/*
 * Holds a user account's display name, SID and domain, read from or written to a UserAccountInfo
 * XML element. The parser's child names match those ExportToXml writes, so an exported element
 * reads back to the same values. IsValid records whether parsing accepted the element.
 */
using System.Xml.Linq;

namespace Seagull.Web.BarTender.PrintPortal
{
    public class UserAccountInfo
    {
        public string DisplayName { get; set; }
        public string SID { get; set; }
        public string Domain { get; set; }
        public bool IsValid { get; private set; }
        /// <summary>
        /// Joins domain and name with a backslash; for example, Domain LAB and DisplayName Operator
        /// give LAB\Operator.
        /// </summary>
        public string VisibleUsersListboxDisplayName { get { return Domain + "\\" + DisplayName; } }

        public UserAccountInfo()
        {
            Initalize();
            IsValid = true;
        }

        /// <summary>
        /// Element and child names are matched case-insensitively. A null or wrongly named root
        /// leaves IsValid false with every field empty. Unknown children are logged and skipped and
        /// missing ones keep their empty default, so an element with no children is still valid.
        /// </summary>
        public UserAccountInfo(XElement userAccountInfoElement)
        {
            Initalize();
            if (userAccountInfoElement == null ||
                userAccountInfoElement.Name.ToString().ToLowerInvariant() != "useraccountinfo")
            {
                IsValid = false;
                return;
            }
            foreach (var element in userAccountInfoElement.Elements())
            {
                switch (element.Name.ToString().ToLowerInvariant())
                {
                    case "displayname":
                        DisplayName = GetElementValue(element);
                        break;
                    case "sid":
                        SID = GetElementValue(element);
                        break;
                    case "domain":
                        Domain = GetElementValue(element);
                        break;
                    default:
                        Log.Error("Unrecognized element{0}", element);
                        break;
                }
            }
            IsValid = true;
        }

        /// <summary>
        /// Sets every field to empty and IsValid to false; both constructors call it first, so no
        /// string property is left null.
        /// </summary>
        private void Initalize()
        {
            DisplayName = string.Empty;
            SID = string.Empty;
            Domain = string.Empty;
            IsValid = false;
        }

        private string GetElementValue(XElement element)
        {
            if (element == null)
            {
                return string.Empty;
            }
            var result = element.Value;
            return result ?? string.Empty;
        }

        public XElement ExportToXml()
        {
            return new XElement("UserAccountInfo",
                                new XElement("DisplayName", DisplayName),
                                new XElement("SID", SID),
                                new XElement("Domain", Domain));
        }
    }
}
