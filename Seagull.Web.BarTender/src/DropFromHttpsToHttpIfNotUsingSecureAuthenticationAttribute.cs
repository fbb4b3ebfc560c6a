using System;
using System.Web.Mvc;
using Seagull.Web.BarTender.Database;

namespace Seagull.Web.BarTender
{
	/// <summary>
	/// A filter designed to decide whether the https connection should be dropped if not using
	/// secure authentication.
	/// </summary>
	public class DropFromHttpsToHttpIfNotUsingSecureAuthenticationAttribute : ActionFilterAttribute
	{
		public override void OnActionExecuting(ActionExecutingContext filterContext)
		{
			if (filterContext == null)
			{
				throw new ArgumentNullException("filterContext");
			}

			// Only requests that came in over HTTPS are considered. Plain HTTP passes through
			// untouched.
			if (filterContext.HttpContext.Request.IsSecureConnection)
			{
				// If our connection is secure check authentication settings to see
				// if the connection should be redirected to http
				var adminSettingsFactory = new AdminSettingsFactory();
				var currentAdminSettings = adminSettingsFactory.CurrentSettings;
				if (currentAdminSettings != null)
				{
					// Any mode other than AuthenticationOverHTTPS, including NoAuthentication,
					// sends the client back to HTTP.
					if (currentAdminSettings.AuthenticationType !=
						AuthenticationType.AuthenticationOverHTTPS)
					{
						// Every "https:" in the URL string is replaced, not only the scheme.
						filterContext.Result = new RedirectResult(
							filterContext.HttpContext.Request.Url.ToString().Replace(
							"https:", "http:"));
						// Executes the redirect at once, writing it to the response before the
						// base filter runs.
						filterContext.Result.ExecuteResult(filterContext);
					}
				}
			}

			base.OnActionExecuting(filterContext);
		}
	}
}
