using System;
using System.Xml.Serialization;

namespace Seagull.Integrations.Integrations
{
    /// <summary>
    /// The MailContentSource enum sets the values that indicate where the email content is obtained from.
    /// </summary>
    [Serializable]
    public enum MailContentSource
    {
        /// <summary>Body.</summary>
        [XmlEnum]
        Body,

        /// <summary>Attachments.</summary>
        [XmlEnum]
        Attachments
    }
}
