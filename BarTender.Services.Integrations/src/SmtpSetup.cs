/*
 * Holds the outgoing mail server settings, serialized to XML under a SmtpSetup root. The
 * constructor values match each DefaultValue, so omitted attributes read back unchanged.
 */
using System;
using System.Xml.Serialization;
using Seagull.Framework.Encryption;

namespace BarTender.Services.Integrations
{
    [Serializable]
    [XmlRoot("SmtpSetup")]
    public class SmtpSetup
    {
        public SmtpSetup()
        {
            MailServer = string.Empty;
            EmailAddressFrom = string.Empty;
            RequireAuthentication = false;
            UsePop3Setting = false;
            UserName = string.Empty;
            Password = new EncryptedString();
            // 25 is the standard SMTP port.
            OutgoingPort = 25;
        }

        [XmlAttribute]
        [System.ComponentModel.DefaultValue("")]
        public string MailServer { get; set; }

        [XmlAttribute]
        [System.ComponentModel.DefaultValue("")]
        public string EmailAddressFrom { get; set; }

        [XmlAttribute]
        [System.ComponentModel.DefaultValue(false)]
        public bool RequireAuthentication { get; set; }

        [XmlAttribute]
        [System.ComponentModel.DefaultValue(false)]
        public bool UsePop3Setting { get; set; }

        [XmlAttribute]
        [System.ComponentModel.DefaultValue("")]
        public string UserName { get; set; }

        [XmlElement]
        [System.ComponentModel.DefaultValue("")]
        public EncryptedString Password { get; set; }

        [XmlAttribute]
        [System.ComponentModel.DefaultValue(25)]
        public int OutgoingPort { get; set; }

        /// <summary>
        /// XmlSerializer calls this by naming convention and leaves the Password element out when
        /// its value is null or empty. It reads Password.Value directly, so Password itself must be
        /// non-null, which the constructor sets up.
        /// </summary>
        public bool ShouldSerializePassword()
        {
            return !string.IsNullOrEmpty(Password.Value);
        }
    }
}
