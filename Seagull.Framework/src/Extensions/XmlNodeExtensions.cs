namespace Seagull.Framework.Extensions
{
    #region Usings

    using System.Globalization;
using System;
    using System.Xml;

    #endregion

    /// <summary>
    /// Provides extensions functions for XmlNode class.
    /// </summary>
    public static class XmlNodeExtensions
    {
        /// <summary>
        /// Extracts a string value from a XmlNode object.
        /// </summary>
        /// <param name="node">Target XmlNode.</param>
        /// <returns>The string representation of value embodied by the node in parameters.</returns>
        public static string ValueString(this XmlNode node)
        {
            // Elements and documents have no Value of their own, so the first child's value is
            // read. <a>5</a> gives "5", while <a/> gives null and <a><b/></a> gives the null Value
            // of the child element. The node itself must not be null.
            if (node.NodeType == XmlNodeType.Element ||
                 node.NodeType == XmlNodeType.Document)
            {
                node = node.FirstChild;
            }
            if (node == null)
            {
                return null;
            }
            return node.Value;
        }
        /// <summary>
        /// Extracts a <c>T</c> value from a XmlNode object.
        /// </summary>
        /// <typeparam name="T">Representation of object.</typeparam>
        /// <param name="node">An XmlNode object.</param>
        /// <param name="languageID">Indicate alternate culture must be employed in case of string representation.</param>
        /// <returns>a <c>T</c> representation of value embodied by the node in parameters.</returns>
        public static T GetValue<T>(this XmlNode node, string languageID = "en-US")
        {
            // Convert.ChangeType parses with the given culture, en-US by default, so "1.5" reads
            // as one and a half. A null text throws for value types and gives null for reference
            // types.
            return (T)Convert.ChangeType(node.ValueString(), typeof(T),CultureInfo.GetCultureInfoByIetfLanguageTag(languageID));
        }
        /// <summary>
        /// Extracts a <c>T</c> value from a XmlNode object.
        /// </summary>
        /// <typeparam name="T">Representation of object.</typeparam>
        /// <param name="node">An XmlNode object.</param>
        /// <param name="attributeName">The attribute name containing the node value.</param>
        /// <param name="languageID">Indicate alternate culture must be employed in case of string representation.</param>
        /// <returns>a <c>T</c> representation of value embodied by the node in parameters.</returns>
        public static T GetAttributeValue<T>(this XmlNode node, string attributeName, string languageID = "en-US")
        {
            // Attributes is only set on element nodes. A missing attribute converts null,
            // following the same rules as GetValue.
            XmlNode nav = node.Attributes.GetNamedItem(attributeName);
            return (T)Convert.ChangeType(nav != null ? nav.ValueString() : null, typeof(T), CultureInfo.GetCultureInfoByIetfLanguageTag(languageID));
        }
    }
}
