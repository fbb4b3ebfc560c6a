/*
 * Holds the user name, domain and encrypted password an action logs in with. It is serialized as a
 * Credentials element, with the names as attributes and the password as a child element. An
 * extension method decides whether a credential set is usable.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Seagull;
using Seagull.Framework.Encryption;

namespace BarTender.Services.Integrations
{
	[System.Serializable]
	[XmlRoot("Credentials")]
	public class ActionCredentials
	{
		public ActionCredentials()
		{
			UserName = string.Empty;
			Password = new EncryptedString();
			Domain = string.Empty;
		}

		#region Properties

        [XmlAttribute]
		[DefaultValue("")]
		public string Domain
        {
            get;
            set;
        }

        [XmlAttribute]
        [DefaultValue("")]
		public string UserName
        {
            get;
            set;
        }

        [XmlElement]
		public EncryptedString Password
        {
            get;
            set;
        }

		public string FullUserName
		{
			get
			{
				string fullUserName;
				
				if (!string.IsNullOrEmpty(Domain))
				{
					fullUserName =  Domain + "\\";
				}
				else
				{
					fullUserName = System.Environment.MachineName + "\\";
				}
				
				fullUserName += UserName;
				
				return fullUserName;
			}
		}
		#endregion

		/// <summary>
		/// XmlSerializer finds this method by its ShouldSerialize prefix, so an empty password
		/// element is left out of the XML.
		/// </summary>
		public bool ShouldSerializePassword()
		{
			return !string.IsNullOrEmpty(this.Password.Value);
		}
	}

	public static class ActionCredentialsExtension
	{
		/// <summary>
		/// Null credentials, or a blank or whitespace user name, count as invalid; the password is
		/// not looked at.
		/// </summary>
		public static bool IsValid(this ActionCredentials credentials)
		{
			return credentials != null && !string.IsNullOrWhiteSpace(credentials.UserName);
		}
	}
}
