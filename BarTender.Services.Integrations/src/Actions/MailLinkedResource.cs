using System;
using System.ComponentModel;
using System.IO;
using System.Net.Mail;
using System.Xml.Serialization;

namespace BarTender.Services.Integrations.Actions
{
    /// <summary>
    /// Inline mail resource built from Source bytes with a content type and ID.
    /// </summary>
    [XmlRoot("MailLinkedResource")]
    [Serializable]
    public class MailLinkedResource
    {
        public MailLinkedResource()
        {
            // Reads from a file data system by default.
            Source = new DataTarget() {DataSystem = new FileDataSystem()};
            ContentType = MailContentType.TextPlain;
            ContentLinkUri = string.Empty;
            ContentId = string.Empty;
        }

        /// <summary>
        /// Retrieves the data for the resource.
        /// </summary>
        [XmlElement]
        public DataTarget Source { get; set; }
        
        /// <summary>
        /// The type of the data in the stream.
        /// </summary>
        [XmlElement, DefaultValue(MailContentType.TextPlain)]
        public MailContentType ContentType { get; set; }

        /// <summary>
        /// The URI for accessing inline access point.
        /// </summary>
        [XmlElement, DefaultValue("")]
        public string ContentLinkUri { get; set; }

        /// <summary>
        /// The ContentID that is associated with this data.
        /// </summary>
        [XmlElement, DefaultValue("")]
        public string ContentId { get; set; }

        internal LinkedResource ToLinkedResource(MailAlternateBody parentAlternateBody)
        {
            // The stream belongs to the LinkedResource; Source.ValueBytes is read on each call.
            return new LinkedResource(new MemoryStream(Source.ValueBytes), this.ContentType.ToSystemContentType())
            {
                ContentLink = GetLegalUri(parentAlternateBody),
                ContentId = ContentId
            };
        }

        /// <summary>
        /// Returns null if ContentLinkUri is empty; uses it as is if it is absolute; otherwise it
        /// resolves it against the parent body's BaseUri.
        /// </summary>
        internal Uri GetLegalUri(MailAlternateBody parentAlternateBody)
        {
            if (string.IsNullOrEmpty(this.ContentLinkUri))
                return null;
            try
            {
                return new Uri(this.ContentLinkUri);
            }
            catch
            {
                // Still throws if BaseUri is not a valid absolute URI.
                return new Uri(new Uri(parentAlternateBody.BaseUri), this.ContentLinkUri);
            }
        }
    }
}
