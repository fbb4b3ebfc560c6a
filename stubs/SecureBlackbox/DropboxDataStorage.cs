// Stand-in for SecureBlackbox's cloud data-storage classes (SBDataStorage, SBDropboxDataStorage): calls the Dropbox
// HTTP API (v2) through TElHTTPSClient. The app settings DropboxApiUrl, DropboxContentUrl and DropboxAuthorizeUrl
// point it at another host (tests use a loopback peer).
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SBDataStorage
{
	public class TElCustomDataStorageSecurityHandler { }

	public abstract class TElCustomDataStorageObject
	{
		public abstract void Read ( Stream destination );
	}

	public class TElDataStorageObjectList
	{
		private readonly List<TElCustomDataStorageObject> _items = new List<TElCustomDataStorageObject> ( );
		public int Count { get { return _items.Count; } }
		public TElCustomDataStorageObject this [ int index ] { get { return _items [ index ]; } }
		public TElCustomDataStorageObject get_Objects ( int index ) { return _items [ index ]; }
		public void Add ( TElCustomDataStorageObject item ) { _items.Add ( item ); }
	}
}

namespace SBDropboxDataStorage
{
	using SBDataStorage;

	public class TElDropboxAccountInfo
	{
		public string DisplayName { get; internal set; }
	}

	public class TElDropboxDataStorageObject : TElCustomDataStorageObject
	{
		private readonly TElDropboxDataStorage _storage;
		internal TElDropboxDataStorageObject ( TElDropboxDataStorage storage, string path ) { _storage = storage; Path = path; Name = System.IO.Path.GetFileName ( path.TrimEnd ( '/' ) ); }

		public string Name { get; private set; }
		public string Path { get; private set; }
		public long Size { get; private set; }
		public DateTime Modified { get; private set; }
		public bool Directory { get; private set; }
		public bool IsDeleted { get; private set; }

		internal void Fill ( JObject metadata )
		{
			string tag = ( string ) metadata [ ".tag" ];
			Name = ( string ) metadata [ "name" ] ?? Name;
			Path = ( string ) metadata [ "path_display" ] ?? Path;
			Directory = tag == "folder";
			IsDeleted = tag == "deleted";
			Size = ( long? ) metadata [ "size" ] ?? 0;
			Modified = ( DateTime? ) metadata [ "server_modified" ] ?? DateTime.MinValue;
		}

		public void Delete ( ) { _storage.DeleteObject ( Path ); IsDeleted = true; }

		public void Rename ( string newName )
		{
			string target = Path.Substring ( 0, Path.LastIndexOf ( '/' ) + 1 ) + newName;
			Fill ( ( JObject ) _storage.Api ( "files/move_v2", new JObject { [ "from_path" ] = Path, [ "to_path" ] = target } ) [ "metadata" ] );
		}

		public override void Read ( Stream destination ) { _storage.Download ( Path, destination ); }
	}

	public class TElDropboxDataStorage
	{
		public SBHTTPSClient.TElHTTPSClient HTTPClient { get; set; }
		public string AppKey { get; set; }
		public string AppSecret { get; set; }
		public string Root { get; set; }
		public string AccessToken { get; set; }
		public TElCustomDataStorageSecurityHandler SecurityHandler { get; set; }

		private string _redirectUrl;
		private static string Setting ( string name, string fallback ) { return ConfigurationManager.AppSettings [ name ] ?? fallback; }
		private static string ApiUrl { get { return Setting ( "DropboxApiUrl", "https://api.dropboxapi.com/" ); } }
		private static string ContentUrl { get { return Setting ( "DropboxContentUrl", "https://content.dropboxapi.com/" ); } }
		private static string AuthorizeUrl { get { return Setting ( "DropboxAuthorizeUrl", "https://www.dropbox.com/oauth2/authorize" ); } }

		private static string ApiPath ( string path ) { return path == null || path == "/" ? string.Empty : path.TrimEnd ( '/' ); }

		private HttpResponseMessage Send ( HttpRequestMessage request )
		{
			if ( !string.IsNullOrEmpty ( AccessToken ) )
				request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue ( "Bearer", AccessToken );
			return ( HTTPClient ?? new SBHTTPSClient.TElHTTPSClient ( ) ).Send ( request );
		}

		/// <summary>Calls an RPC endpoint; a 409 (path not found and the like) comes back as null.</summary>
		internal JToken Api ( string endpoint, JObject body, bool nullOnConflict = false )
		{
			var request = new HttpRequestMessage ( HttpMethod.Post, ApiUrl + "2/" + endpoint )
			{ Content = new StringContent ( body == null ? "null" : body.ToString ( Formatting.None ), Encoding.UTF8, "application/json" ) };
			var response = Send ( request );
			string text = response.Content.ReadAsStringAsync ( ).GetAwaiter ( ).GetResult ( );
			if ( nullOnConflict && response.StatusCode == ( HttpStatusCode ) 409 )
				return null;
			if ( !response.IsSuccessStatusCode )
				throw new IOException ( string.Format ( "Dropbox {0}: {1} {2}", endpoint, ( int ) response.StatusCode, text ) );
			return JToken.Parse ( text );
		}

		internal void Download ( string path, Stream destination )
		{
			var request = new HttpRequestMessage ( HttpMethod.Post, ContentUrl + "2/files/download" );
			request.Headers.Add ( "Dropbox-API-Arg", new JObject { [ "path" ] = path }.ToString ( Formatting.None ) );
			var response = Send ( request );
			if ( !response.IsSuccessStatusCode )
				throw new FileNotFoundException ( path );
			response.Content.CopyToAsync ( destination ).GetAwaiter ( ).GetResult ( );
		}

		/// <summary>Returns an empty string while the access token still works, else the address where the user grants access.</summary>
		public string StartAuthorization2 ( string redirectUrl )
		{
			_redirectUrl = redirectUrl;
			if ( !string.IsNullOrEmpty ( AccessToken ) )
			{
				try { Api ( "users/get_current_account", null ); return string.Empty; }
				catch ( Exception ) { AccessToken = null; }
			}
			return string.Format ( "{0}?client_id={1}&response_type=code&redirect_uri={2}", AuthorizeUrl, Uri.EscapeDataString ( AppKey ), Uri.EscapeDataString ( redirectUrl ) );
		}

		public void CompleteAuthorization2 ( string authorizationCode )
		{
			var request = new HttpRequestMessage ( HttpMethod.Post, ApiUrl + "oauth2/token" )
			{
				Content = new FormUrlEncodedContent ( new Dictionary<string, string> {
					{ "code", authorizationCode }, { "grant_type", "authorization_code" }, { "client_id", AppKey },
					{ "client_secret", AppSecret }, { "redirect_uri", _redirectUrl } } )
			};
			var response = Send ( request );
			string text = response.Content.ReadAsStringAsync ( ).GetAwaiter ( ).GetResult ( );
			if ( !response.IsSuccessStatusCode )
				throw new SBOAuth2.EElOAuth2ServerError ( text );
			AccessToken = ( string ) JObject.Parse ( text ) [ "access_token" ];
		}

		public TElDropboxAccountInfo GetAccountInfo ( )
		{
			return new TElDropboxAccountInfo { DisplayName = ( string ) Api ( "users/get_current_account", null ) [ "name" ] [ "display_name" ] };
		}

		public bool ObjectExists ( string path )
		{
			return ApiPath ( path ).Length == 0 || Api ( "files/get_metadata", new JObject { [ "path" ] = ApiPath ( path ) }, true ) != null;
		}

		public TElDropboxDataStorageObject AcquireObject ( string path )
		{
			var item = new TElDropboxDataStorageObject ( this, path );
			return RefreshObject ( item ) ? item : null;
		}

		public bool RefreshObject ( TElDropboxDataStorageObject obj )
		{
			if ( ApiPath ( obj.Path ).Length == 0 )
			{
				obj.Fill ( new JObject { [ ".tag" ] = "folder", [ "name" ] = string.Empty, [ "path_display" ] = "/" } );
				return true;
			}
			var metadata = Api ( "files/get_metadata", new JObject { [ "path" ] = ApiPath ( obj.Path ), [ "include_deleted" ] = true }, true ) as JObject;
			if ( metadata != null )
				obj.Fill ( metadata );
			return metadata != null;
		}

		public void ReleaseObject ( ref TElCustomDataStorageObject obj ) { obj = null; }

		public void List ( string path, TElDataStorageObjectList list )
		{
			var page = Api ( "files/list_folder", new JObject { [ "path" ] = ApiPath ( path ) } );
			while ( true )
			{
				foreach ( JObject entry in page [ "entries" ] )
				{
					var item = new TElDropboxDataStorageObject ( this, ( string ) entry [ "path_display" ] );
					item.Fill ( entry );
					list.Add ( item );
				}
				if ( !( bool ) page [ "has_more" ] )
					break;
				page = Api ( "files/list_folder/continue", new JObject { [ "cursor" ] = page [ "cursor" ] } );
			}
		}

		public TElDropboxDataStorageObject CreateObject ( string path )
		{
			WriteObject ( path, new MemoryStream ( ), SecurityHandler );
			return AcquireObject ( path );
		}

		public void CreateFolder ( string path ) { Api ( "files/create_folder_v2", new JObject { [ "path" ] = ApiPath ( path ) } ); }

		public void DeleteObject ( string path ) { Api ( "files/delete_v2", new JObject { [ "path" ] = ApiPath ( path ) } ); }

		public void WriteObject ( string path, Stream data, TElCustomDataStorageSecurityHandler handler )
		{
			var request = new HttpRequestMessage ( HttpMethod.Post, ContentUrl + "2/files/upload" ) { Content = new StreamContent ( data ) };
			request.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue ( "application/octet-stream" );
			request.Headers.Add ( "Dropbox-API-Arg", new JObject { [ "path" ] = path, [ "mode" ] = "overwrite" }.ToString ( Formatting.None ) );
			var response = Send ( request );
			if ( !response.IsSuccessStatusCode )
				throw new IOException ( string.Format ( "Dropbox upload {0}: {1}", path, ( int ) response.StatusCode ) );
		}
	}
}
