/*
 * Maps Web API requests of the form api/{controller}/{id}. The id is optional, so both "api/x" and
 * "api/x/5" match.
 */
using System.Web.Http;

namespace Seagull.Web
{
    public static class WebApiConfig
    {
        public static void Register(HttpConfiguration config)
        {
            // Web API configuration and services

            // Web API routes
            config.Routes.MapHttpRoute(
                name: "DefaultApi",
                routeTemplate: "api/{controller}/{id}",
                defaults: new { id = RouteParameter.Optional }
            );
        }
    }
}
