using System;
using System.Xml.Serialization;

namespace Seagull.Integrations.Actions
{
    /// <summary>
    /// The WebRequestMethod enum sets allowed method values for an HTTP request.
    /// </summary>
    [Serializable]
    public enum WebRequestMethod
    {
        /// <summary>Specifies an HTTP GET request.</summary>
        [XmlEnum]
        GET,

        /// <summary>Specifies an HTTP HEAD request.</summary>
        [XmlEnum]
        HEAD,

        /// <summary>Specifies an HTTP POST request.</summary>
        [XmlEnum]
        POST,

        /// <summary>Specifies an HTTP PUT request.</summary>
        [XmlEnum]
        PUT,

        /// <summary>Specifies an HTTP DELETE request.</summary>
        [XmlEnum]
        DELETE,
    }
}
