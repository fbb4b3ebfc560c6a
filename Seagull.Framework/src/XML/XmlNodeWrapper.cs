namespace Seagull.Framework.XML
{
    using System.Globalization;
    using System.Xml;

    /// <summary>
    /// Read-only view of a property-bag node: the indexer selects a child by name or XPath and
    /// gives null when there is none; the explicit conversions read the node's text. Converting a
    /// missing node to string gives null, to int or bool it throws.
    /// </summary>
    public class XmlNodeWrapper
    {
        public XmlNodeWrapper(XmlNode node)
        {
            XmlNode = node;
        }

        public XmlNode XmlNode { get; private set; }

        public string ValueString
        {
            get { return XmlNode == null ? null : XmlNode.InnerText; }
        }

        public XmlNodeWrapper this[string path]
        {
            get
            {
                XmlNode child = XmlNode == null ? null : XmlNode.SelectSingleNode(path);
                return child == null ? null : new XmlNodeWrapper(child);
            }
        }

        public bool HasChild(string path)
        {
            return this[path] != null;
        }

        /// <summary>
        /// Wraps the whole document, so the root element is a child of the result.
        /// </summary>
        public static XmlNodeWrapper Parse(string xml)
        {
            XmlDocument document = new SafeXmlDocument();
            document.LoadXml(xml);
            return new XmlNodeWrapper(document);
        }

        public static explicit operator string(XmlNodeWrapper node)
        {
            return node == null ? null : node.ValueString;
        }

        /// <summary>
        /// Unsigned 32-bit values (such as a packed IPv4 address) keep their bits.
        /// </summary>
        public static explicit operator int(XmlNodeWrapper node)
        {
            return unchecked((int)long.Parse(node.ValueString, NumberStyles.Integer, CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Accepts "true"/"false" and numbers, where any non-zero number is true.
        /// </summary>
        public static explicit operator bool(XmlNodeWrapper node)
        {
            bool value;
            return bool.TryParse(node.ValueString.Trim(), out value) ? value : (int)node != 0;
        }
    }
}
