/*
 * Describes a resource, such as an image, that an alternate mail view links to, and turns it into
 * a System.Net.Mail LinkedResource. The content comes from the bytes of its data source. The link
 * URI is used as given when it is absolute, and otherwise resolved against the parent view's base
 * URI.
 */
using System;
using System.IO;
using System.Net.Mail;
using System.Xml;
using System.Xml.Serialization;
using System.ComponentModel;

namespace Seagull.Integrations.Actions
{
    [Serializable]
    [XmlRoot("MailLinkedResource")]
    public class MailLinkedResource
    {
        // A linked resource represents a resource, such as an image, that is linked to an alternate view
        public MailLinkedResource()
        {
            Source = new DataTarget { DataSystem = new FileDataSystem() };
            ContentType = MailContentType.TextPlain;
            ContentLinkUri = string.Empty;
            ContentId = string.Empty;
        }

        [XmlElement()]
        public DataTarget Source { get; set; }

        [XmlElement()]
        [DefaultValue(MailContentType.TextPlain)]
        public MailContentType ContentType { get; set; }

        [XmlElement()]
        [DefaultValue("")]
        public string ContentLinkUri { get; set; }

        [XmlElement()]
        [DefaultValue("")]
        public string ContentId { get; set; }

        internal LinkedResource ToLinkedResource(MailAlternateBody parentAlternateBody)
        {
            // The whole source is read into memory as bytes and wrapped in a MemoryStream that the
            // LinkedResource takes.
            return new LinkedResource(new MemoryStream(Source.ValueBytes), ContentType.ToSystemContentType())
            {
                ContentLink = GetLegalUri(parentAlternateBody),
                ContentId = ContentId
            };
        }

        internal Uri GetLegalUri(MailAlternateBody parentAlternateBody)
        {
            // An empty or null link yields a null ContentLink rather than an exception.
            if (string.IsNullOrEmpty(ContentLinkUri))
                return null;
            try
            {
                return new Uri(ContentLinkUri);
            }
            catch
            {
                return new Uri(new Uri(parentAlternateBody.BaseUri), ContentLinkUri);
            }
        }
    }
}
