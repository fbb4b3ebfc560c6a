/*
 * Converts the integration's delivery-notification setting to the System.Net.Mail flags by casting
 * its value directly, and falls back to None if either step throws.
 */
using Seagull.Framework.Extensions;

namespace Seagull.Integrations.Actions {
    internal static class MailDeliveryNotificationOptionsExtension {

        internal static System.Net.Mail.DeliveryNotificationOptions ToDeliveryNotificationOptions(this MailDeliveryNotificationOptions mailDeliveryNotificationOptions) {
            try {
                // Any exception raised here or by the cast is caught below and yields None, so
                // callers never see a failure.
                mailDeliveryNotificationOptions.ThrowIfNotDefined();
                return (System.Net.Mail.DeliveryNotificationOptions)mailDeliveryNotificationOptions;
            }
            catch {
                return System.Net.Mail.DeliveryNotificationOptions.None;
            }
        }
    }
}
