using Microsoft.Win32;
using Seagull.BarTender.Print;
using Seagull.BtSystem.Support;
using Seagull.Forms;
using Seagull.Framework;
using Seagull.Librarian.Core;
using Seagull.Librarian.Core.Data;
using Seagull.Security;
using Seagull.Web.BarTender.Database;
using Seagull.Web.BarTender.PrintPortal;
using System.Data.SqlClient;
using System.Web;
using System.Web.Mvc;
using System.Web.Security;
using System.Xml.XPath;
using Seagull.Web.BarTender.Properties;
using System.Management;
using Seagull.Web.BarTender.BarTender;

namespace Seagull.Web.BarTender
{
    public class BarTenderController : Controller
    {
        /// <summary>
        /// A method for testing database connections.
        /// </summary>
        /// <returns>Returns if ok to continue.</returns>
        protected ActionResult TestSystemDatabaseAccess()
        {
            var ok = true;

            // Test database settings
             if (string.IsNullOrEmpty(BarTenderSystemDatabaseContext.GetConnectionString()))
             {
                 TempData["ErrorMessage"] = Resources.ErrorSystemDatabaseNotSetup;
                 ok = false;
             }
             else
             {
                 // Ensure database is created
                 var error = BarTenderSystemDatabaseContext.TestSystemDatabaseAccess();
                 if (!string.IsNullOrWhiteSpace(error))
                 {
                     TempData["ErrorMessage"] = error;
                     ok = false;
                 }
             }

             if (!ok)
             {
                 // Setup has not been completed.  Redirect to the front page error
                 return RedirectToAction("FatalError", "Error",
                     new { area = "PrintPortal", errorSource = "PrintPortal" });
             }

             return null;
        }

        private static bool _isLicensed = false;
        /// <summary>
        /// A method to perform initial license check and determine if this should continue.
        /// </summary>
        /// <returns>Returns if ok to continue.</returns>
        protected ActionResult AbortIfNotLicensed()
        {
            // Test to see for a license that initialize the static library for this page
            if (_isLicensed)
                return null;

            _isLicensed = BarTenderLicensingRegistryInfo.IsEPSOrTrial();
            
            if (!_isLicensed)
            {
                TempData["ErrorMessage"] = Resources.ErrorBTNotLicensed;
                return RedirectToAction("FatalError", "Error", new { area = "PrintPortal", errorSource = "PrintPortal" });
            }
            
            return null;
        }

        protected void SignOutIfOnDefaultAccountAndAuthenticationRequired()
        {
            AdminSettings adminSettings = new AdminSettingsFactory().CurrentSettings;
            if ((adminSettings.AuthenticationType != AuthenticationType.Unknown) && (HttpContext.User != null) &&
                (HttpContext.User.Identity != null) && (HttpContext.User.Identity.Name == UserProvider.UNAUTHENTICATEDUSER))
            {
                FormsAuthentication.SignOut();
            }
        }

        protected string GetRequestFormValue(string name, string defaultValue)
        {
            if (Request == null || Request.Form == null || Request.Form[name] == null)
            {
                return defaultValue;
            }

            return Request.Form[name];
        }

        protected string GetHelpPath()
        {
            string helpPath = string.Format("~/Content/Help/{0}/PrintPortal.htm",
                LanguageSupport.GetHelpLanguage());

            return Url.Content(helpPath);
        }

        protected override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            // Set the help location for all bar tender views
            ViewBag.HelpPath = GetHelpPath();


            base.OnActionExecuting(filterContext);
        }
    }
}
