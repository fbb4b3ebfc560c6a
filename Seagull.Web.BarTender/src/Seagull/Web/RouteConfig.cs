using System.Web.Mvc;
using System.Web.Routing;

namespace Seagull.Web
{
    public class RouteConfig
    {
        public static void RegisterRoutes(RouteCollection routes)
        {
            // Keeps .axd and .ashx requests out of MVC routing so their own handlers serve them.
            // This must precede the catch-all Default route.
            routes.IgnoreRoute("{resource}.axd/{*pathInfo}");
            routes.IgnoreRoute("{resource}.ashx/{*pathInfo}");

            routes.MapRoute(
                "ViewSwitcher", "ViewSwitcher/SwitchView",
                new { Controller = "ViewSwitcher", Action = "SwitchView",
                     mobile = UrlParameter.Optional, device = UrlParameter.Optional }, new string[] {"Seagull.Web.BarTender"}
            );

            // The empty default lets "API/GetPrinterStatus" match, with printerName bound as "".
            routes.MapRoute(
                "API-GetPrinterStatus", "API/GetPrinterStatus/{printerName}",
                new { Controller = "API", Action = "GetPrinterStatus",
                     printerName = string.Empty }, new string[] { "Seagull.Web.BarTender" }
            );
            // The catch-all keeps slashes: "API/Integration/a/b" gives targetURL "a/b".
            routes.MapRoute(
                "API-IntegrationService", "API/Integration/{*targetURL}",
                new
                {
                    Controller = "API",
                    Action = "IntegrationServicePassthrough",
                    targetURL = string.Empty
                }, new string[] { "Seagull.Web.BarTender" }
            );



            // Default must stay last. It matches any path of up to three segments, so a route
            // added after it is never reached for those paths.
            routes.MapRoute(
                "Unauthorized", "Account/Unauthorized",
                new { Controller = "Account", Action = "Unauthorized" }, new string[] { "Seagull.Web.BarTender.Controllers" }
            );

            // This is the default mapping format for mapping routes to controller / action methods
            // It may be tempting to try changing it but it is used by the framework to strongly type 
            // the route collection mappings that are performed.
            routes.MapRoute(
                "Default", "{controller}/{action}/{id}",
                new { controller = "Home", action = "Index",
                     id = UrlParameter.Optional }, new string[] { "Seagull.Web.BarTender.Controllers" }
            );
        }
    }
}
