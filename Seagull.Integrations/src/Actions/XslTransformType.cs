using System;
using System.Xml.Serialization;

namespace Seagull.Integrations.Actions
{
    /// <summary>
    /// The XslTransform enum sets values that indicates the type of xls transform.
    /// </summary>
    [Serializable]
    public enum XslTransformType
    {
        /// <summary>A custom xsl transform file.</summary>
        [XmlEnum]
        Custom,

        /// <summary>A BarTender XML file into an IBM WebSphere Barcode Agent controller properties file.</summary>
        [XmlEnum]
        BTXML_To_IBMWebSphere,

        /// <summary>An IBM WebSphere Barcode Agent controller properties file into a BarTender XML file.</summary>
        [XmlEnum]
        IBMWebSphere_To_BTXML,

        /// <summary>An IBM WebSphere Barcode Agent controller properties file into a BarTender XML file with print status at both the begining and end of the print job.</summary>
        [XmlEnum]
        IBMWebSphere_To_BTXMLWithPrintStatus,

        /// <summary>An Oracle WMS Client Server XML file into BarTender XML file. </summary>
        [XmlEnum]
        OracleWMS_To_BTXML,

        /// <summary>An SAP IDoc XML file into a BarTender XML file</summary>
        [XmlEnum]
        SAP_To_BTXML
    }
}
