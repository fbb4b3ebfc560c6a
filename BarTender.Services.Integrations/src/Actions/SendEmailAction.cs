namespace BarTender.Services.Integrations.Actions
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Net.Mime;
    using System.Text;
    using System.Xml.Serialization;

    /// <summary>
    ///     Allows the user to send email messages.
    /// </summary>
    [Serializable]
    [XmlRoot("SendEmailAction")]
    public class SendEmailAction : IntegrationAction
    {
        /// <summary>
        ///     Default text encoding.
        /// </summary>
        internal static readonly Encoding DefaultEncoding = Encoding.UTF8;

        /// <summary>
        ///     Default transfer encoding.
        /// </summary>
        internal static readonly TransferEncoding DefaultTransferEncoding = TransferEncoding.Base64;

        /// <summary>
        ///     Initializes a new instance of the <see cref="SendEmailAction" /> class.
        /// </summary>
        public SendEmailAction()
        {
            // This runs for both code-built and deserialized instances, so the lists and nested
            // objects are never null before the XML is applied.
            this.InitializeProperties_SendEmailAction();
        }

        /// <summary>
        ///     Initializes the instance properties.
        /// </summary>
        public void InitializeProperties_SendEmailAction()
        {
            // The address fields start as empty strings rather than null, which matches their
            // DefaultValue of "" so unset addresses are not written out.
            this.To = string.Empty;
            this.From = string.Empty;
            this.Sender = string.Empty;
            this.CC = string.Empty;
            this.BCC = string.Empty;
            // Body and MailSetup are created here so callers can set their members without a null
            // check on a new action.
            this.Body = new DataTarget();
            // Both encodings default to UTF-8 and must stay in step with the DefaultValue
            // attributes. The enum value is the code page, 65001.
            this.BodyEncoding = ActionTextEncoding.UnicodeUTF8;
            this.BodyIsHtml = false;
            this.Subject = string.Empty;
            this.SubjectEncoding = ActionTextEncoding.UnicodeUTF8;
            this.EnableSSL = false;
            // None has the value 0, so it also matches the zero state of the flags-style option
            // values.
            this.DeliveryNotificationOptions = MailDeliveryNotificationOptions.None;
            this.Priority = MailPriority.Normal;
            this.MailSetup = new MailSetup();
            // Empty lists are created up front. When the XML has no Attachments or AlternateViews
            // element, these stay empty and are not left null.
            this.Attachments = new List<MailAttachment>();
            this.AlternateViews = new List<MailAlternateBody>();

            // Update base _variables to default values.
            this.Name = Properties.Resources.DefaultValue_SendEmailAction_Name;
            // TypeName is derived from Name, so this must run after Name is assigned on the line
            // above.
            this.TypeName = this.MakeActionTypeName(this.Name);
        }

        /// <summary>
        ///     The to email addresses. If multiple email are used they must be separated by a semi-colon.
        /// </summary>
        [XmlElement]
        [DefaultValue("")]
        public string To { get; set; }

        /// <summary>
        ///     Address from whom the mail message is being sent.
        /// </summary>
        [XmlElement]
        [DefaultValue("")]
        public string From { get; set; }

        /// <summary>
        ///     The sender of the message.
        /// </summary>
        [XmlElement]
        [DefaultValue("")]
        public string Sender { get; set; }

        /// <summary>
        ///     The carbon copy email addresses. If multiple email are used they must be separated by a semi-colon.
        /// </summary>
        [XmlElement]
        [DefaultValue("")]
        public string CC { get; set; }

        /// <summary>
        ///     The blind carbon copy email addresses. If multiple email are used they must be separated by a semi-colon.
        /// </summary>
        [XmlElement]
        [DefaultValue("")]
        public string BCC { get; set; }

        /// <summary>
        ///     Content of the message.
        /// </summary>
        [XmlElement]
        public DataTarget Body { get; set; }

        /// <summary>
        ///     Encoding of the mail message body.
        /// </summary>
        [XmlAttribute]
        [DefaultValue(ActionTextEncoding.UnicodeUTF8)]
        public ActionTextEncoding BodyEncoding { get; set; }

        /// <summary>
        ///     Indicates whether the mail message is in HTML format or not. True indicates it is (use HTML tagging). False
        ///     indicates it is not.
        /// </summary>
        [XmlAttribute]
        [DefaultValue(false)]
        public bool BodyIsHtml { get; set; }

        /// <summary>
        ///     Subject of the message.
        /// </summary>
        [XmlElement]
        [DefaultValue("")]
        public string Subject { get; set; }

        /// <summary>
        ///     Encoding of the subject message.
        /// </summary>
        [XmlAttribute]
        [DefaultValue(ActionTextEncoding.UnicodeUTF8)]
        public ActionTextEncoding SubjectEncoding { get; set; }

        /// <summary>
        ///     Indicates whether SSL is used to encrypt the connection. True indicates its is. False indicates it is not.
        /// </summary>
        [XmlAttribute]
        [DefaultValue(false)]
        public bool EnableSSL { get; set; }

        /// <summary>
        ///     Delivery notification options.
        /// </summary>
        [XmlAttribute]
        [DefaultValue(MailDeliveryNotificationOptions.None)]
        public MailDeliveryNotificationOptions DeliveryNotificationOptions { get; set; }

        /// <summary>
        ///     Message priority.
        /// </summary>
        [XmlAttribute]
        [DefaultValue(MailPriority.Normal)]
        public MailPriority Priority { get; set; }

        /// <summary>
        ///     Mail setup variables that will connect us to our mail server through SMTP.
        /// </summary>
        [XmlElement]
        public MailSetup MailSetup { get; set; }

        /// <summary>
        ///     Mail attachments.
        /// </summary>
        [XmlArray("Attachments")]
        [XmlArrayItem("MailAttachment")]
        public List<MailAttachment> Attachments { get; set; }

        /// <summary>
        ///     Mail alternate bodies.
        /// </summary>
        [XmlArray("AlternateViews")]
        [XmlArrayItem("MailAlternateBody")]
        public List<MailAlternateBody> AlternateViews { get; set; }
    }
}
