using System;
using System.Xml.Serialization;
using Seagull.Framework.Extensions;

namespace Seagull.Integrations.Actions
{
    /// <summary>
    /// The MailContentType specifies the MIME (Multipurpose Internet Mail Extension) type of mail content.
    /// </summary>
    [Serializable]
    public enum MailContentType
    {
        /// <summary>Specifies a binary file that is not interpreted.</summary>
        [XmlEnum]
        [UserString("application/octet-stream")]
        ApplicationOctet,

        /// <summary>Specifies a PDF file.</summary>
        [XmlEnum]
        [UserString("application/pdf")]
        ApplicationPdf,

        /// <summary>Specifies a Rich Text Format (RTF) file.</summary>
        [XmlEnum]
        [UserString("application/rtf")]
        ApplicationRtf,

        /// <summary>Specifies a SOAP message.</summary>
        [XmlEnum]
        [UserString("application/soap+xml")]
        ApplicationSoap,

        /// <summary>Specifies a Zip file.</summary>
        [XmlEnum]
        [UserString("application/zip")]
        ApplicationZip,

        /// <summary>Specifies a Hypertext Markup Language (HTML) file.</summary>
        [XmlEnum]
        [UserString("text/html")]
        TextHtml,

        /// <summary>Specifies plain text with no accents or diacritics.</summary>
        [XmlEnum]
        [UserString("text/plain")]
        TextPlain,

        /// <summary>Specifies a text file with Rich Text Format (RTF).</summary>
        [XmlEnum]
        [UserString("text/richtext")]
        TextRichText,

        /// <summary>Specifies retrieval of an XML message.</summary>
        [XmlEnum]
        [UserString("text/xml")]
        TextXml,

        /// <summary>Specifies the Graphics Interchange Format (GIF) file.</summary>
        [XmlEnum]
        [UserString("image/gif")]
        ImageGif,

        /// <summary>Specifies the JPEG Interchange Format (JIFF) file.</summary>
        [XmlEnum]
        [UserString("image/jpeg")]
        ImageJpeg,

        /// <summary>Specifies the Tagged Image File Format (TIFF) file.</summary>
        [XmlEnum]
        [UserString("image/tiff")]
        ImageTiff
    }
}
