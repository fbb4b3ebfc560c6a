using System;
using System.Web.Mvc;

namespace Seagull.Web.BarTender.PrintPortal
{
    /// <summary>
    /// This class is a helper class to exit https.  If an action in a controller has REQUIRED secure https access, you have
    /// to specifically allow http access to exit https, or have https require attribute. This class does not work that way.
    /// Instead, place this attribute on a class and it checks to see if the class exits in https mode and exits
    /// https mode into http mode unless the action specifically as the RequireHttps attribute on it
    /// </summary>
    public class ExitHttpsIfNotRequiredAttribute : FilterAttribute, IAuthorizationFilter
    {
        public void OnAuthorization(AuthorizationContext filterContext)
        {
            if (!filterContext.HttpContext.Request.IsSecureConnection)
            {
                return;
            }

            // If the controller has a RequireHttpsAttribute, we're fine and we should not do anything
            if (filterContext.ActionDescriptor.ControllerDescriptor
                    .GetCustomAttributes(typeof(RequireHttpsAttribute), true).Length > 0)
            {
                return;
            }

            // If the action has a RequireHttpsAttribute we're fine and we should not do anything
            if (filterContext.ActionDescriptor
                    .GetCustomAttributes(typeof(RequireHttpsAttribute), true).Length > 0)
            {
                return;
            }


            // If the request is not GET, we are probably dealing with a model posted to the server. If we redirected the
            // client to the other site, that redirect would droped the post data. So, we do not do anything.
            if (!string.Equals(filterContext.HttpContext.Request.HttpMethod, "GET", StringComparison.OrdinalIgnoreCase))
            {
                return;
            }


            // Redirect to non-https
            string url = "http://" + filterContext.HttpContext.Request.Url.Host
                                   + filterContext.HttpContext.Request.RawUrl;
            filterContext.Result = new RedirectResult(url);
            return;
        }
    }
}
