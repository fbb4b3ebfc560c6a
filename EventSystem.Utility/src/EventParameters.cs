using System.Xml;
using Seagull.Framework.XML;

namespace EventSystem.Utility
{
    /// <summary>
    ///   The context of an event, as the EventRouter takes it: an Event element whose child elements
    ///   carry the values the messages' {Element.Attribute} placeholders name.
    /// </summary>
    public class EventParameters
    {
        private XmlDocument _context = new SafeXmlDocument();

        public EventParameters()
        {
            _context.AppendChild(_context.CreateElement("Event"));
        }

        /// <summary>
        ///   Sets a value named "Element.Attribute", for example "Inventory.Location".
        /// </summary>
        public void Set(string name, string value)
        {
            string[] parts = name.Split('.');
            XmlElement element = _context.DocumentElement[parts[0]];
            if (element == null)
                element = (XmlElement)_context.DocumentElement.AppendChild(_context.CreateElement(parts[0]));
            element.SetAttribute(parts[1], value);
        }

        public string GetXml()
        {
            return _context.OuterXml;
        }
    }
}
