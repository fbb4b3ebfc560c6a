using System.Net.Mime;
using Seagull.Framework.Extensions;

namespace Seagull.Integrations.Actions
{
    /// <summary>
    /// Extention class for MailContentType.
    /// </summary>
    static class MailContentTypeExtension
    {
        /// <summary>
        /// Builds the MIME type from the enum's user string, so that string must parse as a content
        /// type or the constructor throws.
        /// </summary>
        internal static ContentType ToSystemContentType(this MailContentType mailContentType)
        {
            return new ContentType(mailContentType.ToUserString());
        }

        /// <summary>
        /// Determine if the mail content type is text or not except XML.
        /// <para>MailContentType.Xml is XML files, so it is not a text.</para>
        /// </summary>
        internal static bool IsText(this MailContentType mailContentType)
        {
            // TextXml counts as text here; the XML file type in the summary is a separate member
            // and returns false.
            if (mailContentType == MailContentType.TextHtml
                || mailContentType == MailContentType.TextPlain
                || mailContentType == MailContentType.TextRichText
                || mailContentType == MailContentType.TextXml)
                return true;
            else
                return false;
        }
    }
}
