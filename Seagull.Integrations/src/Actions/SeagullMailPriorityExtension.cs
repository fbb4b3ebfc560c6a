/*
 * Maps the Seagull MailPriority to System.Net.Mail.MailPriority by numeric cast, and returns
 * Normal when anything inside the try block throws.
 */
using Seagull.Framework.Extensions;

namespace Seagull.Integrations.Actions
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
