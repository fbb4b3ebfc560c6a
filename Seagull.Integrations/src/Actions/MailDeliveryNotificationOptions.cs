using System;
using System.Xml.Serialization;

namespace Seagull.Integrations.Actions
{
    /// <summary>
    /// The MailDeliveryNotificationOptions enum provides options for notification of mail delivery.
    /// </summary>
    [Serializable]
    public enum MailDeliveryNotificationOptions
    {
        /// <summary>
        /// Notification is sent only when there is a failure to deliver the mail.
        /// </summary>
        [XmlEnum]
        None = 0,

        /// <summary>
        /// Notification is sent when the mail is successfully delivered to the mailbox.
        /// </summary>
        [XmlEnum]
        Success = 1,

        /// <summary>
        /// Notification is sent when there is a failure to deliver the mail.
        /// </summary>
        [XmlEnum]
        Failure = 2,

        /// <summary>
        /// Notification is sent if the delivery of the mail is delayed.
        /// </summary>
        [XmlEnum]
        Delay = 4,

        /// <summary>
        /// No notification is sent.
        /// </summary>
        [XmlEnum]
        Never = 134217728,
    }
}
