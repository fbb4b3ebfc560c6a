/*
 * Represents a request to run a group of actions, adding a format version, whether the caller
 * waits for a response, and a wait timeout to the base group. The base class calls the two
 * overridden hooks while reading and writing XML, and these hooks carry the three values as
 * attributes. The writer leaves out values equal to their defaults, and the reader fills the
 * version back in when it is absent.
 */
using System;
using System.ComponentModel;
using System.Xml;
using System.Xml.Serialization;
using Seagull.Framework.Serialization;

namespace BarTender.Services.Integrations
{
    /// <summary>
    /// Contains a request to perform actions.
    /// </summary>
    [XmlRootAttribute("IntegrationActionRequest")]
    [Serializable]
    public class IntegrationActionRequest : ActionGroup
    {

        #region Constructor
        public IntegrationActionRequest()
        {
            WaitForResponse = true;
            WaitForResponseTimeout = -1;
            Version = DefaultVersion;
        } 
        #endregion

        #region Properties
        
        [DefaultValue("1.0")]
        [XmlAttribute]
        public string Version { get; set; }

        [DefaultValue(true)]
        [XmlAttribute]
        public bool WaitForResponse { get; set; }

        [XmlAttribute]
        [DefaultValue(-1)]
        public int WaitForResponseTimeout { get; set; }

        #endregion

        #region Overridden methods

        /// <summary>
        /// Deserializes the object from XML.
        /// </summary>
        /// <param name="xml">XML string to deserialize.</param>
        /// <returns>The deserialized object.</returns>
        static public IntegrationActionRequest FromXML(string xml)
        {
            if (String.IsNullOrEmpty(xml))
            {
                throw new ArgumentException("The xml string must not be empty or null.");
            }
            return (IntegrationActionRequest)Seagull.Framework.Serialization.Serializer.FromString<IntegrationActionRequest>(xml);
        }
        /// <summary>
        /// Reads only the attributes this class adds. A missing Version becomes the default, while
        /// a missing WaitForResponse or WaitForResponseTimeout leaves the current property value
        /// unchanged.
        /// </summary>
        protected override void OnSerializeReadDerivedXmlAttributes(XmlReader reader)
        {
            Version = reader.GetAttribute("Version");
            if (Version == null)
            {
                Version = DefaultVersion;
            }

            string waitForResponse = reader.GetAttribute("WaitForResponse");
            if (waitForResponse != null)
            {
                try
                {
                    WaitForResponse = Boolean.Parse(waitForResponse);
                }
                catch
                {
                    WaitForResponse = true; // error parsing value
                }
            }

            string waitForResponseTimeout = reader.GetAttribute("WaitForResponseTimeout");
            if (waitForResponseTimeout != null)
            {
                try
                {
                    WaitForResponseTimeout = Int32.Parse(waitForResponseTimeout);
                }
                catch
                {
                    // A bad timeout falls back to 0, not to the -1 default, so the text "abc" is
                    // read as 0 and is then written back out as WaitForResponseTimeout="0".
                    WaitForResponseTimeout = 0; // error parsing value
                }
            }
        }

        /// <summary>
        /// Writes each attribute only when it differs from its default; for example, a Version of
        /// "1.0", WaitForResponse true and a timeout of -1 produce no attributes at all.
        /// </summary>
        protected override void OnSerializeWriteDerivedXmlAttributes(XmlWriter writer)
        {
            if (!String.IsNullOrEmpty(this.Version) && this.Version != DefaultVersion)
            {
                writer.WriteAttributeString("Version", this.Version);
            }
            if (!WaitForResponse)
            {
                // This line runs only when the value is false, so it always writes "false".
                writer.WriteAttributeString("WaitForResponse", WaitForResponse ? "true" : "false");
            }
            if (WaitForResponseTimeout != -1)
            {
                writer.WriteAttributeString("WaitForResponseTimeout", WaitForResponseTimeout.ToString());
            }

        }

        #endregion

        /// <summary>
        /// The constructor, the reader and the writer all use this as the version when none is
        /// given.
        /// </summary>
        private static readonly string DefaultVersion = "1.0";
    }
}
