/*
 * Describes a WebDAV hosted file system with a secure-connection flag and CRL and OCSP certificate
 * revocation check flags. It defaults to port 80 with both checks on.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace BarTender.Services.Integrations
{
	[Serializable]
	public class WebDavFileSystem : HostedFileSystem
	{
		private const int DefaultWebDavPort = 80;

		public WebDavFileSystem()
		{
			UseSecureConnection = false;

			Port = DefaultWebDavPort;

			CheckCRL = true;
			
			CheckOCSP = true;
		}

		[DefaultValue(false)]
		[XmlAttribute]
		public bool UseSecureConnection
		{
			get;
			set;
		}

		[XmlAttribute]
		[DefaultValue(true)]
		public bool CheckOCSP
		{
			get;
			set;
		}

		[XmlAttribute]
		[DefaultValue(true)]
		public bool CheckCRL
		{
			get;
			set;
		}

		/// <summary>
		/// Outputs the web dav uri.
		/// </summary>
		/// <returns>the webdav uri as a string.</returns>
		public override string ToString()
		{
			return string.Format("webdav://{0}/", this.Host);
		}
	}
}
