/*
 * XML-serializable settings for a POP3 mailbox: address, server, user name, encrypted password and
 * port. The strings start empty and the port starts at 110, the standard POP3 port. XmlSerializer
 * leaves out any value equal to its DefaultValue.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Seagull.Framework.Encryption;

namespace Seagull.Integrations {
    [Serializable]
    [XmlRoot("Pop3Setup")]
    public class Pop3Setup {

        public Pop3Setup() {
            this.EmailAddress = string.Empty;
            this.MailServer = string.Empty;
            this.UserName = string.Empty;
            this.Password = new EncryptedString();
            this.IncomingPort = 110;
        }

        /// <summary>
        /// Gets or sets the email address of the mailbox.
        /// </summary>
        [XmlAttribute]
        [DefaultValue("")]
        public string EmailAddress {
            get;
            set;
        }

        /// <summary>
        /// POP3 Mail server name. (DNS or IP address)
        /// </summary>
        [XmlAttribute]
        [DefaultValue("")]
        public string MailServer {
            get;
            set;
        }
        [XmlAttribute]
        [DefaultValue("")]
        public string UserName {
            get;
            set;
        }

        [XmlElement]
        [DefaultValue("")]
        public Seagull.Framework.Encryption.EncryptedString Password {
            get;
            set;
        }

        [XmlAttribute]
        [DefaultValue(110)]
        public Int32 IncomingPort {
            get;
            set;
        }

        #region Serialize Members
        /// <summary>
        /// XmlSerializer calls this by naming convention, and the password element is written only
        /// when its value is non-empty. It reads Password.Value without a null check, so Password
        /// must be non-null, as the constructor sets it.
        /// </summary>
        public Boolean ShouldSerializePassword() {
            return !string.IsNullOrEmpty(this.Password.Value);
        }
        #endregion
    }
}
