using System.Net.Mime;
using BarTender.Services.Integrations.Actions;
using Seagull.Framework.Extensions;

namespace BarTender.Services.Integrations.Actions
{
	/// <summary>
	/// Extension methods for mail content type enum values
	/// </summary>
	internal static class MailContentTypeExtension
	{
		/// <summary>
		/// Converts the MailContentType enum value to a System.Net.Mime.ContentType.
		/// </summary>
		/// <param name="mailContentType">The MailContentType to extend.</param>
		/// <returns>The converted type</returns>
		internal static ContentType ToSystemContentType(this MailContentType mailContentType)
		{
			// Depends on ToUserString giving a valid MIME type string; the ContentType constructor
			// throws on a malformed one.
			return new ContentType(mailContentType.ToUserString());
		}

		/// <summary>
		/// Whether the content type is a text type
		/// </summary>
		/// <param name="mailContentType">The MailContentType to extend.</param>
		/// <returns>true if the content type is a text type</returns>
		internal static bool IsText(this MailContentType mailContentType)
		{
			// Only these four members count as text; any new text member of the enum has to be
			// added here.
			return mailContentType == MailContentType.TextHtml
					|| mailContentType == MailContentType.TextPlain
					|| mailContentType == MailContentType.TextRichText
					|| mailContentType == MailContentType.TextXml;
		}
	}
}
