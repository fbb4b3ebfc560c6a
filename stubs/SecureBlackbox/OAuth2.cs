// Stand-in for SecureBlackbox's OAuth2 redirect receiver (SBOAuth2): an HttpListener on the redirect address that
// takes the authorization code from the browser's redirect and answers with the response page.
using System;
using System.Net;
using System.Text;

namespace SBOAuth2
{
	public class EElOAuth2Error : Exception { public EElOAuth2Error ( string message ) : base ( message ) { } }
	public class EElOAuth2ServerError : EElOAuth2Error { public EElOAuth2ServerError ( string message ) : base ( message ) { } }

	public class TElOAuth2ResponsePage { public string Text { get; set; } }

	public class TElOAuth2RedirectReceiver
	{
		private HttpListener _listener;
		private IAsyncResult _pending;

		public TElOAuth2ResponsePage ResponsePage { get; } = new TElOAuth2ResponsePage ( );
		public bool Active { get; private set; }
		public string AuthorizationCode { get; private set; }

		public void Activate ( string redirectUrl )
		{
			_listener = new HttpListener ( );
			_listener.Prefixes.Add ( redirectUrl.EndsWith ( "/" ) ? redirectUrl : redirectUrl + "/" );
			_listener.Start ( );
			_pending = _listener.BeginGetContext ( null, null );
			Active = true;
		}

		/// <summary>Handles the redirect if it has come; returns at once otherwise.</summary>
		public void Receive ( )
		{
			if ( !Active || !_pending.IsCompleted )
				return;
			var context = _listener.EndGetContext ( _pending );
			AuthorizationCode = context.Request.QueryString [ "code" ];
			byte [ ] page = Encoding.UTF8.GetBytes ( ResponsePage.Text ?? string.Empty );
			context.Response.ContentType = "text/html; charset=utf-8";
			context.Response.OutputStream.Write ( page, 0, page.Length );
			context.Response.Close ( );
			if ( AuthorizationCode == null )
				throw new EElOAuth2Error ( context.Request.QueryString [ "error" ] ?? "no authorization code" );
			Deactivate ( );
		}

		public void Deactivate ( )
		{
			Active = false;
			_listener?.Close ( );
		}
	}
}
