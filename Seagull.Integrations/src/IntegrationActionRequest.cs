/*
 * Represents an XML-serializable request that extends ActionGroup with three attributes: a version
 * string, a wait-for-response flag and a wait timeout. The constructor sets each property to its
 * default. FromXML builds an instance from an XML string through the framework serializer. The two
 * attribute overrides are the read and write hooks for these attributes: writing leaves out any
 * attribute that holds its default, and reading puts the default back when an attribute is
 * missing.
 */
using System;
using System.ComponentModel;
using System.Xml;
using System.Xml.Serialization;
using Seagull.Framework.Serialization;
using BaseSerializer = Seagull.Framework.Serialization.Serializer;

namespace Seagull.Integrations
{
    /// <summary>
    /// The class providing the ability to perform an action using Integration Toolkit.
    /// </summary>
    [Serializable]
    [XmlRoot("IntegrationActionRequest")]
    public class IntegrationActionRequest : ActionGroup
    {
        /// <summary>Initializes the <see cref="IntegrationActionRequest"/> class.</summary>
        public IntegrationActionRequest()
        {
            // These defaults match the DefaultValue attributes, so an attribute that writing
            // leaves out reads back as the same value.
            WaitForResponse = true;
            WaitForResponseTimeout = -1;
            Version = DefaultVersion;
        }

        /// <include file="IntegrationActionRequest.xml" path='IntegrationActionRequest/Version[@type="P"]' />
        [XmlAttribute]
        [DefaultValue("1.0")]
        public string Version
        {
            get;
            set;
        }
        
        /// <include file="IntegrationActionRequest.xml" path='IntegrationActionRequest/WaitForResponse[@type="P"]' />
        [DefaultValue(true)]
        [XmlAttribute]
        public bool WaitForResponse
        {
            get;
            set;
        }

        /// <include file="IntegrationActionRequest.xml" path='IntegrationActionRequest/WaitForResponseTimeout[@type="P"]' />
        [XmlAttribute]
        [DefaultValue(-1)]
        public int WaitForResponseTimeout
        {
            get;
            set;
        }

        /// <include file="IntegrationActionRequest.xml" path='IntegrationActionRequest/FromXML[@type="M"]' />
        public static IntegrationActionRequest FromXML(string xml)
        {
            // Null or empty input is rejected here, before the serializer sees it.
            if (string.IsNullOrEmpty(xml))
            {
                throw new ArgumentException("The xml string must not be empty or null.");
            }

            return BaseSerializer.FromString<IntegrationActionRequest>(xml);
        }

        /// <summary>
        /// Reads the derived object's XML attributes.
        /// </summary>
        /// <param name="reader">The reader to read the XML from.</param>
        protected override void OnSerializeReadDerivedXmlAttributes(XmlReader reader)
        {
            // A missing Version attribute reads back as "1.0".
            Version = reader.GetAttribute("Version");
            if (Version == null)
            {
                Version = DefaultVersion;
            }

            string readValue = reader.GetAttribute("WaitForResponse");
            // A missing attribute leaves the constructor default of true in place. A value that
            // bool.Parse rejects, such as "yes", also falls back to true.
            if (readValue != null)
            {
                try
                {
                    WaitForResponse = bool.Parse(readValue);
                }
                catch
                {
                    WaitForResponse = true;
                }
            }

            readValue = reader.GetAttribute("WaitForResponseTimeout");
            // A missing attribute keeps -1, but an unparsable value such as "abc" becomes 0 rather
            // than -1.
            if (readValue != null)
            {
                try
                {
                    WaitForResponseTimeout = int.Parse(readValue);
                }
                catch
                {
                    WaitForResponseTimeout = 0;
                }
            }
        }

        /// <summary>
        /// Writes the derived object's XML attributes.
        /// </summary>
        /// <param name="writer">The writer to write the XML to.</param>
        protected override void OnSerializeWriteDerivedXmlAttributes(XmlWriter writer)
        {
            // Version is written only when it is non-empty and differs from "1.0". An empty
            // Version is therefore also left out and reads back as "1.0".
            if (!string.IsNullOrEmpty(Version) && Version != DefaultVersion)
            {
                writer.WriteAttributeString("Version", Version);
            }

            // True is the default, so this attribute is only ever written with the value "false".
            if (!WaitForResponse)
            {
                writer.WriteAttributeString("WaitForResponse", WaitForResponse ? "true" : "false");
            }

            // The default of -1 is left out. Any other value, for example 0, is written as its
            // decimal text.
            if (WaitForResponseTimeout != -1)
            {
                writer.WriteAttributeString("WaitForResponseTimeout", WaitForResponseTimeout.ToString());
            }
        }

        /// <summary>
        /// This single value is shared by the constructor, the reader and the writer.
        /// </summary>
        private static readonly string DefaultVersion = "1.0";
    }
}
