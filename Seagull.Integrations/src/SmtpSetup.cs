namespace Seagull.Integrations
{
    using System;
    using System.ComponentModel;
    using System.Xml.Serialization;
    using Seagull.Framework.Encryption;

    /// <summary>
    /// Data contract class for SmtpServer setup.
    /// </summary>
    [Serializable]
    [XmlRoot("SmtpSetup")]
    public class SmtpSetup
    {
        /// <summary>
        /// Each initial value matches its DefaultValue attribute, so a new instance serializes with
        /// none of those attributes written.
        /// </summary>
        public SmtpSetup()
        {
            this.MailServer = string.Empty;
            this.EmailAddressFrom = string.Empty;
            this.RequireAuthentication = false;
            this.UsePop3Setting = false;
            this.UserName = string.Empty;
            // Starts with an empty EncryptedString rather than null so ShouldSerializePassword can
            // read Password.Value.
            this.Password = new EncryptedString();
            // Port 25 matches the DefaultValue(25) attribute, so an unchanged port is left out of
            // the XML and reads back as 25.
            this.OutgoingPort = 25;
        }

        /// <summary>
        /// The hostname of the mail server used to send mails.
        /// </summary>
        [DefaultValue("")]
        [XmlAttribute]
        public string MailServer { get; set; }

        /// <summary>
        /// The email address where the email is coming from.
        /// </summary>
        [XmlAttribute]
        [DefaultValue("")]
        public string EmailAddressFrom { get; set; }

        /// <summary>
        /// Wether the mail server requires authentication.
        /// </summary>
        [XmlAttribute]
        [DefaultValue(false)]
        public bool RequireAuthentication { get; set; }

        /// <summary>
        /// Use Pop3 for outgoing server name.
        /// </summary>
        [XmlAttribute]
        [DefaultValue(false)]
        public bool UsePop3Setting { get; set; }

        /// <summary>
        /// Username used to authenticate, if required at the configured smtp mail server.
        /// </summary>
        [DefaultValue("")]
        [XmlAttribute]
        public string UserName { get; set; }

        /// <summary>
        /// Encrypted password used to authenticate, if required at the configured smtp mail server.
        /// </summary>
        [DefaultValue("")]
        [XmlElement]
        public EncryptedString Password { get; set; }

        /// <summary>
        /// Gets or sets the OutGoingPort used by SMTP.
        /// </summary>
        [DefaultValue(25)]
        [XmlAttribute]
        public int OutgoingPort { get; set; }

        /// <summary>
        /// Determines if the Password field should be serialized, this is required for a set of classes when
        /// Remote accees is used.
        /// </summary>
        /// <returns></returns>
        public bool ShouldSerializePassword()
        {
            // Password is written to XML only when its Value is non-empty, so an unset password
            // leaves no element. Because the constructor always assigns an EncryptedString, Value
            // can be read here without a null check on Password, unless a caller sets Password to
            // null.
            return !string.IsNullOrEmpty(this.Password.Value);
        }
    }
}
