using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;
using Seagull.Framework.Encryption;
using SBWebDAVClient;

namespace Seagull.CloudStorage
{
	/// <summary>
	/// WebDAV client over HTTP(S): a missing item raises FileNotFoundException, a target that exists raises
	/// IOException, other server answers raise SeagullCloudException.
	/// </summary>
	public class WebDavClient
	{
		public WebDavClient ( )
		{
			Password = new EncryptedString ( );
		}

		public string Username { get; set; }
		public EncryptedString Password { get; set; }
		public bool CheckCRL { get; set; }
		public bool CheckOCSP { get; set; }

		/// <summary>Returns "scheme://host[:port]" of an absolute URL, or null when the URL is relative.</summary>
		public static string GetBaseURLFromURL ( string url )
		{
			Uri uri;
			if ( !Uri.TryCreate ( url, UriKind.Absolute, out uri ) || !uri.Scheme.StartsWith ( "http" ) )
			{
				return null;
			}
			return uri.GetLeftPart ( UriPartial.Authority );
		}

		private ICredentials Credentials
		{
			get { return string.IsNullOrEmpty ( Username ) ? null : new NetworkCredential ( Username, Password == null ? string.Empty : Password.Value ); }
		}

		private bool ValidateCertificate ( object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors )
		{
			if ( errors != SslPolicyErrors.None )
			{
				return false;
			}
			if ( !CheckCRL && !CheckOCSP )
			{
				return true;
			}
			var revocationChain = new X509Chain ( );
			revocationChain.ChainPolicy.RevocationMode = X509RevocationMode.Online;
			return revocationChain.Build ( new X509Certificate2 ( certificate ) );
		}

		private HttpWebResponse Send ( string method, string url, byte [ ] body, params string [ ] headers )
		{
			var request = ( HttpWebRequest ) WebRequest.Create ( url );
			request.Method = method;
			request.Credentials = Credentials;
			request.PreAuthenticate = true;
			request.ServerCertificateValidationCallback = ValidateCertificate;
			for ( int i = 0; i < headers.Length; i += 2 )
			{
				request.Headers [ headers [ i ] ] = headers [ i + 1 ];
			}
			try
			{
				if ( body != null )
				{
					request.ContentLength = body.Length;
					using ( var stream = request.GetRequestStream ( ) )
					{
						stream.Write ( body, 0, body.Length );
					}
				}
				return ( HttpWebResponse ) request.GetResponse ( );
			}
			catch ( WebException err )
			{
				var response = err.Response as HttpWebResponse;
				if ( response == null )
				{
					throw new SeagullCloudException ( err.Message, err );
				}
				var status = response.StatusCode;
				response.Close ( );
				if ( status == HttpStatusCode.NotFound || status == HttpStatusCode.Conflict && method != "MKCOL" )
				{
					throw new FileNotFoundException ( err.Message, url );
				}
				if ( status == HttpStatusCode.PreconditionFailed || status == HttpStatusCode.MethodNotAllowed && method == "MKCOL" )
				{
					throw new IOException ( err.Message, err );
				}
				throw new SeagullCloudException ( err.Message, err );
			}
		}

		private void Run ( string method, string url, byte [ ] body, params string [ ] headers )
		{
			Send ( method, url, body, headers ).Close ( );
		}

		/// <summary>PROPFIND with the given depth; the first entry is the item itself.</summary>
		private List<WebDavObject> PropFind ( string url, string depth )
		{
			var items = new List<WebDavObject> ( );
			var document = new XmlDocument ( );
			using ( var response = Send ( "PROPFIND", url, Encoding.UTF8.GetBytes ( "<?xml version=\"1.0\" encoding=\"utf-8\"?><D:propfind xmlns:D=\"DAV:\"><D:allprop/></D:propfind>" ), "Depth", depth ) )
			{
				document.Load ( response.GetResponseStream ( ) );
			}
			var ns = new XmlNamespaceManager ( document.NameTable );
			ns.AddNamespace ( "D", "DAV:" );
			Uri baseUri = new Uri ( url );
			foreach ( XmlNode node in document.SelectNodes ( "/D:multistatus/D:response", ns ) )
			{
				var href = node.SelectSingleNode ( "D:href", ns );
				var prop = node.SelectSingleNode ( "D:propstat/D:prop", ns );
				if ( href == null || prop == null )
				{
					continue;
				}
				var item = new TElWebDAVStorageObject ( new Uri ( baseUri, href.InnerText.Trim ( ) ).AbsoluteUri, Credentials );
				item.Collection = prop.SelectSingleNode ( "D:resourcetype/D:collection", ns ) != null;
				item.DisplayName = prop.SelectSingleNode ( "D:displayname", ns )?.InnerText;
				long length;
				long.TryParse ( prop.SelectSingleNode ( "D:getcontentlength", ns )?.InnerText, out length );
				item.ContentLength = length;
				item.LastModified = ParseDate ( prop.SelectSingleNode ( "D:getlastmodified", ns )?.InnerText );
				item.CreationDate = ParseDate ( prop.SelectSingleNode ( "D:creationdate", ns )?.InnerText );
				items.Add ( new WebDavObject ( item ) );
			}
			return items;
		}

		private static DateTime ParseDate ( string text )
		{
			DateTime value;
			return DateTime.TryParse ( text, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out value ) ? value : DateTime.MinValue;
		}

		public bool ObjectExists ( string url )
		{
			try
			{
				PropFind ( url, "0" );
				return true;
			}
			catch ( FileNotFoundException )
			{
				return false;
			}
		}

		public List<WebDavObject> ListFolder ( string url )
		{
			return PropFind ( url, "1" );
		}

		public WebDavObject GetFileObject ( string url )
		{
			return PropFind ( url, "0" ) [ 0 ];
		}

		public byte [ ] GetFile ( string url )
		{
			using ( var response = Send ( "GET", url, null ) )
			using ( var data = new MemoryStream ( ) )
			{
				response.GetResponseStream ( ).CopyTo ( data );
				return data.ToArray ( );
			}
		}

		public void UploadFile ( string url, byte [ ] data )
		{
			Run ( "PUT", url, data );
		}

		/// <summary>WebDAV has no append: the file is read, extended and written back.</summary>
		public void AppendData ( string url, byte [ ] data )
		{
			byte [ ] current = GetFile ( url );
			byte [ ] all = new byte [ current.Length + data.Length ];
			Buffer.BlockCopy ( current, 0, all, 0, current.Length );
			Buffer.BlockCopy ( data, 0, all, current.Length, data.Length );
			UploadFile ( url, all );
		}

		public void CopyFile ( string sourceUrl, string destinationUrl, bool overwrite )
		{
			Run ( "COPY", sourceUrl, null, "Destination", destinationUrl, "Overwrite", overwrite ? "T" : "F" );
		}

		public void MoveFile ( string sourceUrl, string destinationUrl, bool overwrite )
		{
			Run ( "MOVE", sourceUrl, null, "Destination", destinationUrl, "Overwrite", overwrite ? "T" : "F" );
		}

		public void Delete ( string url )
		{
			Run ( "DELETE", url, null );
		}

		public void CreateCollection ( string url )
		{
			Run ( "MKCOL", url, null );
		}
	}
}
