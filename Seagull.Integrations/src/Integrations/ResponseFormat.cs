using System;
using System.Xml.Serialization;
using Seagull.Framework.Extensions;

namespace Seagull.Integrations.Integrations
{
    /// <summary>
    /// The ResponseFormat enum sets the response content types using for the HttpTriggerIntegration web server.
    /// </summary>
    /// <remarks>
    /// The names of the values in this enum are the Internet media type designations used for setting the 
    /// Content-Type fields in HTTP headers.
    /// </remarks>
    [Serializable]
    public enum ResponseFormat
    {
        /// <summary>javascript object notation (JSON). application/json.</summary>
        [XmlEnum]
        [UserString("application/json")]
        Json,

        /// <summary>Text/XML.</summary>
        [XmlEnum]
        [UserString("text/xml")] 
        Xml,

        /// <summary>SOAP+XML.</summary>
        [XmlEnum]
        [UserString("application/soap+xml")]
        Soap,

        /// <summary>Text sent in the message body. Normally used for debugging.</summary>
        [XmlEnum]
        [UserString("text/plain")]
        PlainText
    }
}
