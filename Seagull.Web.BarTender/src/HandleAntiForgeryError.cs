/*
 * Exception filter that turns a failed anti-forgery token check into a redirect to the Account
 * controller's Login action; any other exception is left for other handlers.
 */
using System.Web.Mvc;
using System.Web.Routing;

namespace Seagull.Web.BarTender
{
	public class HandleAntiForgeryError : ActionFilterAttribute, IExceptionFilter
	{
		public void OnException(ExceptionContext filterContext)
		{
			var antiForgeryException = filterContext.Exception as HttpAntiForgeryException;

			if (antiForgeryException != null)
			{
				Log.Exception(antiForgeryException, 
					"Anti-forgery token error. Redirecting to logon form.");
					
				var routeValueDictionary = new RouteValueDictionary();
				routeValueDictionary["controller"] = "Account";
				routeValueDictionary["action"] = "Login";

				filterContext.Result = new RedirectToRouteResult(routeValueDictionary);
				// Marking the exception handled stops the framework from showing its error page
				// instead of this redirect.
				filterContext.ExceptionHandled = true;
			}
		}
	}
}
