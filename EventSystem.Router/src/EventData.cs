using System;
using System.Text.RegularExpressions;
using System.Xml;
using Seagull.Framework.XML;

namespace EventSystem.Router
{
    /// <summary>
    ///   One routed event: the event XML built by the EventRouter (the context with its Category,
    ///   Severity and Message nodes) and the application that raised it.
    /// </summary>
    public class EventData
    {
        private XmlDocument _eventDocument = new SafeXmlDocument();

        public EventData(string eventXml)
        {
            // The router passes an empty string when the event XML could not be built.
            if (!String.IsNullOrEmpty(eventXml))
                _eventDocument.LoadXml(eventXml);
        }

        #region Public Properties

        public string Message
        {
            get { return GetProperty("Message"); }
        }

        public string Severity
        {
            get { return GetProperty("Severity"); }
        }

        public string ApplicationName { get; set; }
        public string ApplicationVersion { get; set; }
        public string ApplicationGuid { get; set; }
        public string ApplicationPid { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        ///   Returns a property of the event: "Element" gives the text of the first such element,
        ///   "Element.Attribute" that element's attribute (for example "Message.ID"), and
        ///   "Application.Name/Version/Guid/Pid" the raising application. Unknown names give "".
        /// </summary>
        public string GetProperty(string name)
        {
            string[] parts = name.Split('.');
            XmlNodeList nodes = _eventDocument.GetElementsByTagName(parts[0]);
            if (nodes.Count == 0)
            {
                switch (name)
                {
                    case "Application.Name": return ApplicationName ?? "";
                    case "Application.Version": return ApplicationVersion ?? "";
                    case "Application.Guid": return ApplicationGuid ?? "";
                    case "Application.Pid": return ApplicationPid ?? "";
                }
                return "";
            }
            if (parts.Length == 1)
                return nodes[0].InnerText;
            XmlAttribute attribute = nodes[0].Attributes[parts[1]];
            return attribute != null ? attribute.Value : "";
        }

        /// <summary>
        ///   Replaces every {Property} in the template by GetProperty(Property), for example
        ///   "{Message}" by the message text and "{Severity}" by the severity.
        /// </summary>
        public string Substitute(string template)
        {
            return Regex.Replace(template, @"\{([^{}]+)\}", match => GetProperty(match.Groups[1].Value));
        }

        #endregion
    }
}
