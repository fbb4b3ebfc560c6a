/*
 * Converts the mail priority to System.Net.Mail.MailPriority by casting its numeric value; if the
 * defined-value check throws, Normal is returned.
 */
using Seagull.Framework.Extensions;

namespace BarTender.Services.Integrations.Actions
{
	internal static class SeagullMailPriorityExtension
    {
		internal static System.Net.Mail.MailPriority ToSystemMailPriority(this MailPriority mailPriority)
		{
			try
			{
				mailPriority.ThrowIfNotDefined();

				return (System.Net.Mail.MailPriority)mailPriority;
			}
			catch
			{
				return System.Net.Mail.MailPriority.Normal;
			}
		}
	}
}
