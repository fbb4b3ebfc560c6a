// Stand-in for SecureBlackbox's WebDAV storage objects (SBWebDAVClient, SBWebDAVCommon): an item's properties as
// a PROPFIND reported them, and an exclusive LOCK / UNLOCK on it over HTTP.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;

namespace SBWebDAVCommon
{
	public enum TSBWebDavLockScope { wldsExclusive }
	public enum TSBWebDavDepth { wddDepth1, wddDepthInfinity }

	public class TElWebDAVLock
	{
		private readonly string _url;
		private readonly ICredentials _credentials;
		internal TElWebDAVLock ( string url, ICredentials credentials, string token ) { _url = url; _credentials = credentials; Token = token; }
		public string Token { get; private set; }

		public void Unlock ( )
		{
			var request = ( HttpWebRequest ) WebRequest.Create ( _url );
			request.Method = "UNLOCK";
			request.Credentials = _credentials;
			request.Headers [ "Lock-Token" ] = "<" + Token + ">";
			request.GetResponse ( ).Close ( );
		}
	}
}

namespace SBWebDAVClient
{
	using SBWebDAVCommon;

	public class TElWebDAVStorageObject
	{
		private readonly ICredentials _credentials;
		public TElWebDAVStorageObject ( string fullUrl, ICredentials credentials ) { FullURL = fullUrl; _credentials = credentials; URL = new Uri ( fullUrl ).AbsolutePath; }

		public string FullURL { get; private set; }
		public string URL { get; private set; }
		public long ContentLength { get; set; }
		public DateTime CreationDate { get; set; }
		public DateTime LastModified { get; set; }
		public bool Collection { get; set; }
		public string DisplayName { get; set; }

		public TElWebDAVLock Lock ( TSBWebDavLockScope scope, TSBWebDavDepth depth, int timeout )
		{
			var request = ( HttpWebRequest ) WebRequest.Create ( FullURL );
			request.Method = "LOCK";
			request.Credentials = _credentials;
			request.Headers [ "Depth" ] = depth == TSBWebDavDepth.wddDepthInfinity ? "infinity" : depth == TSBWebDavDepth.wddDepth1 ? "1" : "0";
			request.Headers [ "Timeout" ] = timeout > 0 ? "Second-" + timeout : "Infinite";
			request.ContentType = "application/xml";
			byte [ ] body = Encoding.UTF8.GetBytes ( "<?xml version=\"1.0\" encoding=\"utf-8\"?><D:lockinfo xmlns:D=\"DAV:\"><D:lockscope><D:"
				+ ( scope == TSBWebDavLockScope.wldsExclusive ? "exclusive" : "shared" ) + "/></D:lockscope><D:locktype><D:write/></D:locktype></D:lockinfo>" );
			request.ContentLength = body.Length;
			using ( var stream = request.GetRequestStream ( ) )
				stream.Write ( body, 0, body.Length );
			using ( var response = ( HttpWebResponse ) request.GetResponse ( ) )
			{
				string token = response.Headers [ "Lock-Token" ];
				if ( string.IsNullOrEmpty ( token ) )
				{
					var doc = new XmlDocument ( );
					doc.Load ( response.GetResponseStream ( ) );
					var ns = new XmlNamespaceManager ( doc.NameTable );
					ns.AddNamespace ( "D", "DAV:" );
					token = doc.SelectSingleNode ( "//D:locktoken/D:href", ns )?.InnerText;
				}
				return new TElWebDAVLock ( FullURL, _credentials, token?.Trim ( '<', '>', ' ' ) );
			}
		}
	}
}
