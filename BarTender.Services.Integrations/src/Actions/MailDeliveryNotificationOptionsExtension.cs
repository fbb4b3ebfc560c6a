/*
 * Converts the delivery-notification setting to System.Net.Mail.DeliveryNotificationOptions by a
 * numeric cast, so matching values must share numbers. If the defined-value check throws, None is
 * returned instead.
 */
using Seagull.Framework.Extensions;

namespace BarTender.Services.Integrations.Actions
{
	internal static class MailDeliveryNotificationOptionsExtension
    {
		internal static System.Net.Mail.DeliveryNotificationOptions ToDeliveryNotificationOptions(this MailDeliveryNotificationOptions mailDeliveryNotificationOptions)
		{
			try
			{
				mailDeliveryNotificationOptions.ThrowIfNotDefined();

				return (System.Net.Mail.DeliveryNotificationOptions)mailDeliveryNotificationOptions;
			}
			catch
			{
				return System.Net.Mail.DeliveryNotificationOptions.None;
			}
		}
	}
}
