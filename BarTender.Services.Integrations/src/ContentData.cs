/*
 * Holds the serializable settings for how a socket action treats its data: the content type,
 * unstructured by default, and whether the data is carried inside a SOAP message, off by default.
 */
using System;
using System.Net.Sockets;
using System.Xml;
using System.Xml.Serialization;
using System.ComponentModel;

namespace BarTender.Services.Integrations
{
    /// <summary>
    /// Defines data for a socket action
    /// </summary>
    [XmlRoot("ContentData")]
    [Serializable]
    public class ContentData
    {
        public ContentData()
        {
            InitializeProperties_ContentData();
        }

        /// <summary>
        /// Keep these defaults in step with the DefaultValue attributes, because the XML serializer
        /// omits a value equal to its declared default.
        /// </summary>
        public void InitializeProperties_ContentData()
        {
            ContentDataType = ContentDataType.Unstructured;
            DataInSoapMessage = false;
        }

        [XmlAttribute]
        [DefaultValue(ContentDataType.Unstructured)]
        public ContentDataType ContentDataType { get; set; }

        [XmlAttribute]
        [DefaultValue(false)]
        public bool DataInSoapMessage { get; set; }
    }
}
