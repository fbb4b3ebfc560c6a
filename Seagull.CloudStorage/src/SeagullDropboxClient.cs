/*
 * Serializes access to one Dropbox account through a single Dropbox storage object. Its HTTPS
 * client passes every server certificate to a BlackboxCertificateValidator, which is built lazily
 * from the CheckCLR and CheckOCSP values at that moment. Every storage call goes through
 * RawClient, which requires AccountName. While no access token is loaded, RawClient pulls one from
 * the account vault and confirms that Dropbox still accepts it. Authenticate runs the interactive
 * OAuth2 flow instead and returns the token; an empty string means it failed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.ServiceModel;

namespace Seagull.CloudStorage
{ 
	using Properties;

	public class SeagullDropboxClient : CloudClientBase
	{
		public const string DROPBOX_URI_PREFIX = @"dropbox://";

		private SBDropboxDataStorage.TElDropboxDataStorage _dropboxClient = null;
		private SBHTTPSClient.TElHTTPSClient _httpsClient = null;
		private BlackboxCertificateValidator _validator = null;
		private static string clientAuthEndPoint = @"http://localhost:8081/";

		private object _lock = new object();

		public SeagullDropboxClient ( )
		{
			InitClient ( );
		}
 
		private void InitClient ( )
		{
			// Starts with full revocation checking; GetAuthTokensForAccount replaces both flags
			// with the account's own settings.
			this.CheckCLR = true;
			this.CheckOCSP = true;

			_dropboxClient = new SBDropboxDataStorage.TElDropboxDataStorage ( );
			_httpsClient = new SBHTTPSClient.TElHTTPSClient ( );
			// Every server certificate the HTTPS client sees, including during token checks, is
			// judged by _httpsClient_OnCertificateValidate.
			_httpsClient.OnCertificateValidate += new SBSSLCommon.TSBCertificateValidateEvent ( _httpsClient_OnCertificateValidate );

			_dropboxClient.HTTPClient = _httpsClient;
			_dropboxClient.AppKey = @"YOUR_DROPBOX_APP_KEY";
			_dropboxClient.AppSecret = @"YOUR_DROPBOX_APP_SECRET";
			_dropboxClient.Root = @"dropbox";
		}

		private void _httpsClient_OnCertificateValidate ( object Sender, SBX509.TElX509Certificate X509Certificate, ref bool Validate )
		{
			// Built on the first certificate check, it keeps the flags copied then.
			// GetAuthTokensForAccount sets the flags before its first Dropbox request, so the
			// account's settings apply.
			if ( _validator == null )
			{
				_validator = new BlackboxCertificateValidator ( _httpsClient ); 
				_validator.CheckCLR = this.CheckCLR;
				_validator.CheckOCSP = this.CheckOCSP;
			}

			Validate = _validator.ValidateCertificate ( X509Certificate );
		}

		public string AccountName { get; set; }
		public string DisplayName { get; set; }

		public bool CheckOCSP { get; set; }
		public bool CheckCLR { get; set; }

		/// <summary>
		/// The token is loaded only while AccessToken is blank, so the vault is queried once and
		/// later calls reuse the token.
		/// </summary>
		private SBDropboxDataStorage.TElDropboxDataStorage RawClient
		{
			get
			{
				if ( string.IsNullOrWhiteSpace ( AccountName ) )
				{
					throw new SeagullCloudException ( "Account name has not be given.  Please set the AccountName property to a valid account name and try again." );
				}

				if ( string.IsNullOrWhiteSpace ( _dropboxClient.AccessToken ) )
				{
					GetAuthTokensForAccount ( AccountName );
				}
				return _dropboxClient;
			}
		}

		/// <summary>
		/// True only for a vault entry of type Dropbox; a missing account, another type or any
		/// exception gives false.
		/// </summary>
		public static bool AccountExists ( string accountName )
		{
			try
			{
				Seagull.Services.StorageSite.Client.CloudAccountVault vault = new Services.StorageSite.Client.CloudAccountVault ( );
				var account = vault.GetAccountInformation ( accountName ) as Services.StorageSite.Accounts.CloudStorageAccount;
				if ( account != null && account.Type == Services.StorageSite.Accounts.CloudStorageAccountType.Dropbox )
				{
					return true;
				}
				else
				{
					return false;
				}
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Either loads a verified token or throws SeagullCloudException: NotFound for a missing or
		/// non-Dropbox account or a missing authentication record, and NeedAuthorization for an
		/// unauthenticated account or an empty token.
		/// </summary>
		private void GetAuthTokensForAccount ( string accountName )
		{
			try
			{
				Seagull.Services.StorageSite.Client.CloudAccountVault vault = new Services.StorageSite.Client.CloudAccountVault ( );
				var account = vault.GetAccountInformation ( accountName ) as Services.StorageSite.Accounts.CloudStorageAccount;
				if ( account != null && account.Type == Services.StorageSite.Accounts.CloudStorageAccountType.Dropbox )
				{
					if ( !account.IsAuthenticated )
					{
						throw new SeagullCloudException ( string.Format ( Resources.Msg_DropboxAccount_NeedAuthorization, accountName ) );
					}
					this.CheckCLR = account.CheckCRL;
					this.CheckOCSP = account.CheckOCSP;
					account = vault.GetAuthenticationInformation ( accountName );
					if ( account != null )
					{
						if ( string.IsNullOrWhiteSpace ( account.AccessToken ) )
						{
							throw new SeagullCloudException ( string.Format ( Resources.Msg_DropboxAccount_NeedAuthorization, accountName ) );
						}
						this._dropboxClient.AccessToken = account.AccessToken;

						// check that we are still authorized
						string authurl = this._dropboxClient.StartAuthorization2 ( clientAuthEndPoint );
						// A non-empty authorization URL means the stored token no longer suffices,
						// so the vault marks the account unauthorized and the user must
						// authenticate again.
						if ( !string.IsNullOrWhiteSpace ( authurl ) )
						{
							vault.UnAuthorizeAccount ( accountName );
							throw new SeagullCloudException ( string.Format ( Resources.Msg_DropboxAccount_NeedAuthorization, accountName ) );
						}
						return;
					}
				}
				throw new SeagullCloudException ( string.Format ( Resources.Msg_DropboxAccount_NotFound, accountName ) );
			}
			catch ( EndpointNotFoundException )
			{
				// Raised when the vault service cannot be reached; it becomes the no-service
				// message.
				throw new SeagullCloudException ( string.Format ( Resources.Msg_Dropbox_NoServiceAvailable, accountName ) );
			}
			catch ( SeagullCloudException )
			{
				// Messages that are already specific pass through unchanged; other exceptions are
				// wrapped with the original kept as the inner exception.
				throw;
			}
			catch ( Exception err )
			{
				throw new SeagullCloudException ( err.Message, err );
			}
		}

		public string Authenticate ( string currentAccessToken )
		{
			// A fresh validator on each call, built from the current CheckCLR and CheckOCSP
			// values.
			_validator = new BlackboxCertificateValidator ( _httpsClient ); 

			this._dropboxClient.AccessToken = currentAccessToken;
			
			string redirectURL = @"http://localhost:8081/"; // points to localhost:8081
			var authorizationURL = this._dropboxClient.StartAuthorization2 ( redirectURL );
			// An empty URL means the supplied token is still accepted, so the browser step is
			// skipped.
			if ( !string.IsNullOrWhiteSpace ( authorizationURL ) )
			{
				SBOAuth2.TElOAuth2RedirectReceiver recevier = new SBOAuth2.TElOAuth2RedirectReceiver ( );
				recevier.ResponsePage.Text = Resources.Dropbox_Authentication_ResponseHTML;
				// The receiver listens before the browser opens, so the redirect carrying the code
				// cannot arrive unheard.
				recevier.Activate ( redirectURL );

				Process.Start ( authorizationURL );

				Stopwatch times = Stopwatch.StartNew ( );
				// Polls every 100 ms until the receiver goes inactive; after one minute, about 600
				// polls, it stops listening and returns empty.
				while ( recevier.Active )
				{
					recevier.Receive ( );
					if ( times.Elapsed > TimeSpan.FromMinutes ( 1 ) )
					{
						times.Stop ( );
						recevier.Deactivate ( );
						return string.Empty;
					}
					System.Threading.Thread.Sleep ( 100 );
				}

				try
				{
					// Exchanges the received code for an access token; OAuth2 server or protocol
					// errors return empty.
					_dropboxClient.CompleteAuthorization2 ( recevier.AuthorizationCode );
				}
				catch ( SBOAuth2.EElOAuth2ServerError )
				{
					return string.Empty;
				}
				catch ( SBOAuth2.EElOAuth2Error )
				{
					return string.Empty;
				}
			}
			SBDropboxDataStorage.TElDropboxAccountInfo res;
			try
			{
				// Fetching account info proves the token works and fills DisplayName; any failure
				// here returns empty instead of a token.
				res = _dropboxClient.GetAccountInfo ( );
				DisplayName = res.DisplayName;

				return _dropboxClient.AccessToken;
			}
			catch
			{ }
			return string.Empty;
		}

		public static string GetAccountNameFromUriString ( string uri )
		{
			var match = System.Text.RegularExpressions.Regex.Match ( uri, @"://([^/]*)/", System.Text.RegularExpressions.RegexOptions.CultureInvariant );
			if ( match.Success )
			{
				return match.Groups [ 1 ].Value;
			}
			return null;
		}

		public bool ObjectExists ( string path )
		{
			lock ( _lock )
			{
				if ( !RawClient.ObjectExists ( path ) )
				{
					return false;
				}

				// An entry can exist but be marked deleted, so the acquired object is checked as
				// well.
				var dropboxObject = RawClient.AcquireObject ( path );
				if ( dropboxObject == null )
				{
					return false;
				}
				return !dropboxObject.IsDeleted;
			}
		}

		public void List ( string Path, SBDataStorage.TElDataStorageObjectList obj )
		{
			lock ( _lock )
			{
				RawClient.List ( Path, obj );
			}
		}

		public SBDropboxDataStorage.TElDropboxDataStorageObject CreateObject ( string path )
		{
			lock ( _lock )
			{
				return RawClient.CreateObject ( path );
			}
		}

		public SBDataStorage.TElCustomDataStorageSecurityHandler SecurityHandler
		{
			get
			{
				return RawClient.SecurityHandler;
			}
		}

		public void CreateFolder ( string path )
		{
			lock ( _lock )
			{
				RawClient.CreateFolder ( path );
			}
		}

		public void DeleteObject ( string path )
		{
			lock ( _lock )
			{
				RawClient.DeleteObject ( path );
			}
		}

		public void ReleaseObject ( ref SBDataStorage.TElCustomDataStorageObject obj )
		{
			lock ( _lock )
			{
				RawClient.ReleaseObject ( ref obj );
			}
		}

		public SBDropboxDataStorage.TElDropboxDataStorageObject AcquireObject ( string path )
		{
			lock ( _lock )
			{
				return RawClient.AcquireObject ( path );
			}
		}

		public void RefreshObject ( SBDropboxDataStorage.TElDropboxDataStorageObject obj )
		{
			lock ( _lock )
			{
				RawClient.RefreshObject ( obj );
			}
		}

		public void WriteObject ( string path, Stream dataStream )
		{
			lock ( _lock )
			{
				// SecurityHandler goes through RawClient again while the lock is held; the lock is
				// re-entrant on the same thread, so this does not block.
				RawClient.WriteObject ( path, dataStream, SecurityHandler );
			}
		}

		public bool FolderExists ( string path )
		{
			lock ( _lock )
			{
				if ( !RawClient.ObjectExists ( path ) )
				{
					return false;
				}

				var dropboxObject = RawClient.AcquireObject ( path );
				if ( dropboxObject == null )
				{
					return false;
				}
				// Same checks as ObjectExists plus Directory, so a plain file gives false.
				return !dropboxObject.IsDeleted && dropboxObject.Directory;
			}
		}

		private bool HasDropboxPrefix ( string uriPath )
		{
			return uriPath.StartsWith ( DROPBOX_URI_PREFIX, StringComparison.InvariantCultureIgnoreCase );
		}
	}
}
