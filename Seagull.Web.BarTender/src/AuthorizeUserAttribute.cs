/*
 * Restricts MVC actions by permission level. AuthorizeCore grants access in demo mode or when the
 * admin settings select no authentication. Otherwise it loads the current user and checks the
 * permission named by AccessLevel. Denied requests reach HandleUnauthorizedRequest, which
 * redirects to the route named "Unauthorized".
 */
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.SessionState;
using System.Web.Routing;
using Seagull.Web.BarTender.Database;
using Seagull.Security;

namespace Seagull.Web.BarTender
{
    /// <summary>
    /// Provide a filter that the user has permissions
    /// from http://codereview.stackexchange.com/questions/10370/discussion-requested-response-to-self-answer-on-authorize-role-based-actionfilt
    /// Modified from source using http://stackoverflow.com/questions/2235637/is-there-anything-wrong-with-using-this-redirecttoroute
    /// </summary>
    public class AuthorizeUserAttribute : AuthorizeAttribute
    {
        /// <summary>
        /// Set where the attribute is applied; only PrintPortalPrint and PrintPortalAdmin grant
        /// anything, and any other value denies access and logs an error.
        /// </summary>
        public SecurityPermission AccessLevel { get; set; }

        protected override bool AuthorizeCore(System.Web.HttpContextBase httpContext)
        {
            // No authorization in DemoMode
            if (ServerSettings.DemoMode)
            {
                return true;
            }

            // If AuthenticationType is NoAuthentication, no security
            AdminSettingsFactory asFactory = new AdminSettingsFactory();
            AdminSettings settings = asFactory.CurrentSettings;
            if (settings.AuthenticationType == AuthenticationType.NoAuthentication)
            {
                return true;
            }

            // Require run or admin.
            UserProvider userProvider = new UserProvider();
            User user = userProvider.CurrentUser;
            // A missing user denies access instead of throwing, so the request still ends at the
            // Unauthorized redirect.
            if (user == null)
            {
                Log.Error("Could not get current user while authorizing");
                return false;
            }

            switch (AccessLevel)
            {
                case SecurityPermission.PrintPortalPrint:
                    return user.CanRun();

                case SecurityPermission.PrintPortalAdmin:
                    return user.IsAdmin();

                default:
                    Log.Error("Unrecognized access request {0}", AccessLevel.ToString());
                    return false;
            }
        }

        protected override void HandleUnauthorizedRequest(AuthorizationContext filterContext)
        {
            // Replaces the base result with a redirect; the empty route values leave the named
            // route's defaults to pick the target.
            filterContext.Result = new RedirectToRouteResult("Unauthorized", new RouteValueDictionary());
        }
    }
}
