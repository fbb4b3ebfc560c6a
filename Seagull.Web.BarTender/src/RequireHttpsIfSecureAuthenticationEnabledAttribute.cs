/*
 * Authorization filter that enforces HTTPS only when the admin settings choose authentication over
 * HTTPS; with any other authentication type, plain HTTP requests pass through unchecked.
 */
using System;
using System.Web.Mvc;
using Seagull.Web.BarTender.Database;

namespace Seagull.Web.BarTender
{
	public class RequireHttpsIfSecureAuthenticationEnabledAttribute : RequireHttpsAttribute
	{
		public override void OnAuthorization(AuthorizationContext filterContext)
		{
			if (filterContext == null)
			{
				throw new ArgumentNullException("filterContext");
			}

			var adminSettingsFactory = new AdminSettingsFactory();
			var currentAdminSettings = adminSettingsFactory.CurrentSettings;
			if (currentAdminSettings != null)
			{
				if (currentAdminSettings.AuthenticationType == AuthenticationType.AuthenticationOverHTTPS)
				{
					// Only in this case does the request go through RequireHttpsAttribute's own
					// check for a non-secure connection.
					base.OnAuthorization(filterContext);
				}
			}
			else
			{
				Log.Error("Could not get current admin settings");
			}
		}
	}
}
