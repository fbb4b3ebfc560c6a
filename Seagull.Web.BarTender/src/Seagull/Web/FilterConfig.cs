/*
 * Applies error handling to every MVC action and requires an authenticated user for actions not
 * marked AllowAnonymous.
 */
using System.Web.Mvc;

namespace Seagull.Web
{
    public class FilterConfig
    {
        public static void RegisterGlobalFilters(GlobalFilterCollection filters)
        {
            filters.Add(new HandleErrorAttribute());
            filters.Add(new AuthorizeAttribute());
        }
    }
}
