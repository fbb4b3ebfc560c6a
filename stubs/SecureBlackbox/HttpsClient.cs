// Stand-in for SecureBlackbox's HTTPS client (SBHTTPSClient, SBSSLCommon): an HttpClient with the proxy settings
// and the certificate-validation event the callers set.
using System;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;

namespace SBSSLCommon
{
	public delegate void TSBCertificateValidateEvent ( object Sender, SBX509.TElX509Certificate X509Certificate, ref bool Validate );
}

namespace SBHTTPSClient
{
	public class TElHTTPSClient
	{
		public event SBSSLCommon.TSBCertificateValidateEvent OnCertificateValidate;
		public string RemoteHost { get; private set; }
		public string RemoteIP { get; private set; }
		public bool UseHTTPProxy { get; set; }
		public string HTTPProxyHost { get; set; }
		public int HTTPProxyPort { get; set; }
		public string HTTPProxyUsername { get; set; }
		public string HTTPProxyPassword { get; set; }

		/// <summary>Sends a request; a server certificate goes to OnCertificateValidate when one is hooked.</summary>
		public HttpResponseMessage Send ( HttpRequestMessage request )
		{
			RemoteHost = request.RequestUri.Host;
			var handler = new HttpClientHandler ( );
			if ( UseHTTPProxy && !string.IsNullOrEmpty ( HTTPProxyHost ) )
			{
				handler.Proxy = new WebProxy ( HTTPProxyHost, HTTPProxyPort ) { Credentials = new NetworkCredential ( HTTPProxyUsername, HTTPProxyPassword ) };
				handler.UseProxy = true;
			}
			if ( OnCertificateValidate != null )
				handler.ServerCertificateCustomValidationCallback = ( message, certificate, chain, errors ) =>
				{
					bool validate = true;
					OnCertificateValidate ( this, new SBX509.TElX509Certificate ( new X509Certificate2 ( certificate ), chain == null ? null : new SBX509.TElX509CertificateChain ( chain ) ), ref validate );
					return validate;
				};
			using ( var client = new HttpClient ( handler ) )
			{
				var response = client.SendAsync ( request ).GetAwaiter ( ).GetResult ( );
				response.Content.LoadIntoBufferAsync ( ).GetAwaiter ( ).GetResult ( );
				return response;
			}
		}
	}
}
