/*
 * Groups mail settings: a timeout attribute defaulting to 100000, plus POP3 and SMTP setups
 * written as Pop3Setup and SmtpSetup elements. The constructor creates both setups, so neither
 * starts as null.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace BarTender.Services.Integrations
{
	[System.Serializable]
	[XmlRoot("MailSetup")]
	public class MailSetup
	{
		public MailSetup()
		{
			this.Timeout = 100000;
			this.Pop3 = new Pop3Setup();
			this.Smtp = new SmtpSetup();
		}

		[XmlAttribute]
		[DefaultValue(100000)]
		public int Timeout
		{
			get;
			set;
		}

		[XmlElement(ElementName = "Pop3Setup")]
		public Pop3Setup Pop3
		{
			get;
			set;
		}

		[XmlElement(ElementName = "SmtpSetup")]
		public SmtpSetup Smtp
		{
			get;
			set;
		}
	}
}
