using System;
using System.Xml.Serialization;

namespace Seagull.Integrations.Integrations
{
    /// <summary>
    /// The WebRequestAuthenticationType enum sets allowed authentication types for Http requests.
    /// </summary>
    [Serializable]
    public enum WebRequestAuthenticationType
    {
        /// <summary>Anonymous Authenication.</summary>
        [XmlEnum]
        Anonymous,

        /// <summary>Basic Authentication.</summary>
        [XmlEnum]
        Basic,

        /// <summary>Windows Authentication.</summary>
        [XmlEnum]
        Windows
    }
}
