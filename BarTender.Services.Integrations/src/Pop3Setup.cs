using System.ComponentModel;
using System.Xml.Serialization;
using Seagull.Framework.Encryption;
using System;

namespace BarTender.Services.Integrations
{
	/// <summary>
	/// Settings for getting information from a POP3 email server.
	/// </summary>
	[Serializable]
	[XmlRoot("Pop3Setup")]
	public class Pop3Setup
	{
		/// <summary>
		/// Default Constructor.
		/// </summary>
		public Pop3Setup()
		{
			EmailAddress = string.Empty;
			MailServer = string.Empty;
			UserName = string.Empty;
			// Starts with an empty encrypted value, so ShouldSerializePassword is false and no
			// password element is written.
			Password = new EncryptedString();
			IncomingPort = 110; // 110 is the standard incoming POP3 port
		}


		/// <summary>
		/// The incoming email address to check.
		/// </summary>
		[XmlAttribute]
		[DefaultValue("")]
		public string EmailAddress { get; set; }


		/// <summary>
		/// The name of the POP3 email server.
		/// </summary>
		[XmlAttribute]
		[DefaultValue("")]
		public string MailServer { get; set; }


		/// <summary>
		/// The username of account at the email server.
		/// </summary>
		[XmlAttribute]
		[DefaultValue("")]
		public string UserName { get; set; }

		/// <summary>
		/// The password of the account on the email server.
		/// </summary>
		[XmlElement]
		[DefaultValue("")]
		public EncryptedString Password { get; set; }


        /// <summary>
        /// The incoming port of the POP3 account. 
        /// </summary>
        [XmlAttribute]
        [DefaultValue(110)]
        public int IncomingPort { get; set; }

        /// <summary>
        /// Whether to serialize the password.
        /// </summary>
        /// <returns></returns>
        public bool ShouldSerializePassword()
        {
            // Skips the element when no password is set; this reads Password.Value and fails if
            // Password is null.
            return false == string.IsNullOrEmpty(Password.Value);
        }
	}
}
