/*
 * Registers the routes of the "Admin" MVC area. Every route sends requests to the Settings
 * controller and looks only in the Seagull.Web.BarTender.Admin namespace. The framework calls
 * RegisterArea, which hands off to the private RegisterRoutes. Routes are tried in the order they
 * are added, so the specific page, verification and callback URLs come before the bare "Admin"
 * default.
 */
using System.Web.Mvc;

namespace Seagull.Web.BarTender.Admin
{
    /// <summary>
    /// Area registration is used to create routes that are associated with the administrative portions 
    /// of the application.
    /// </summary>
    public class AdminAreaRegistration : AreaRegistration
    {
        /// <summary>
        /// Gives the area name "Admin", which the routes below also use as their URL prefix.
        /// </summary>
        public override string AreaName 
        {
            get 
            {
                return "Admin";
            }
        }

        private void RegisterRoutes(AreaRegistrationContext context)
        {
            // Because pageName defaults to an empty string, plain "Admin/Page" also matches, and
            // Page then leaves ViewBag.PageName unset.
            context.MapRoute("Admin-Page", "Admin/Page/{pageName}",
                new { controller = "Settings", action = "Page", pageName = string.Empty }, new string[] { "Seagull.Web.BarTender.Admin" }
            );

            context.MapRoute(
                "Admin-Validation-Path", "Admin/ValidateRootFolders",
                new { controller = "Settings", action = "ValidateRootFolders" }, new string[] { "Seagull.Web.BarTender.Admin" }
            );

            // The Guid.Empty default lets the client ID segment be left out. The POST handler then
            // logs an error and reports the model as authenticated.
            context.MapRoute("Admin-Authentication-Verification", "Admin/AuthenticationVerification/{authenticationVerificationClientID}",
                new { controller = "Settings", action = "AuthenticationVerification", 
                    authenticationVerificationClientID = System.Guid.Empty }, new string[] { "Seagull.Web.BarTender.Admin" }
            );

            // If httpsRequested is missing, it binds as null and the HTTP ID set is checked. For
            // example, "…/{id}/true" checks the HTTPS set instead.
            context.MapRoute("Admin-Authentication-CheckResult", "Admin/AuthenticationVerificationCheckResult/{authenticationVerificationClientID}/{httpsRequested}",
                new { controller = "Settings", action = "AuthenticationVerificationCheckResult", 
                    authenticationVerificationClientID = System.Guid.Empty,
                    httpsRequested = UrlParameter.Optional }, new string[] { "Seagull.Web.BarTender.Admin" }
            );

            context.MapRoute(
                "Admin-AddUserPopup-Callback", "Admin/AccountAddPopupCallback",
                new { controller = "Settings", action = "AccountAddPopupCallback" }, new string[] { "Seagull.Web.BarTender.Admin" }
            );
            context.MapRoute(
                "Admin-AddUser-Callback", "Admin/AccountAddCallback",
                new { controller = "Settings", action = "AccountAddCallback" }, new string[] { "Seagull.Web.BarTender.Admin" }
            );
            context.MapRoute(
                "Admin-MobileBlacklist-Callback", "Admin/MobileBlacklistAddCallback",
                new { controller = "Settings", action = "MobileBlacklistAddCallback" }, new string[] { "Seagull.Web.BarTender.Admin" }
            );
            context.MapRoute(
                "Admin-BrowseRootFolder-Callback", "Admin/RootFolderBrowseTreeviewCallback",
                new { controller = "Settings", action = "RootFolderBrowseTreeviewCallback" }, new string[] { "Seagull.Web.BarTender.Admin" }
            );

            // Matches only the bare "Admin" URL, which goes to the Default action. Other Admin
            // paths need one of the routes above.
            context.MapRoute(
                // This is the default mapping format for mapping routes to controller / action methods
                // It may be tempting to try changing it but it is used by the framework to strongly type 
                // the route collection mappings that are performed.
                "Admin-Default", "Admin",
                new { controller = "Settings", action = "Default" }, new string[] { "Seagull.Web.BarTender.Admin" }
            );
        }

        public override void RegisterArea(AreaRegistrationContext context) 
        {
            RegisterRoutes(context);
        }
    }
}
