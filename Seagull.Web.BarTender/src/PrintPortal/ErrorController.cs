/*
 * Two anonymous actions render the shared ErrorView with a message taken from TempData, logging it
 * first. The ordinary error offers an OK button and a return link, while the fatal one offers
 * neither.
 */
using System;
using System.Web.Mvc;

namespace Seagull.Web.BarTender.PrintPortal
{
    public class ErrorController : BarTenderController
    {
        [AllowAnonymous]
        public ActionResult Default(string redirectURL)
        {
            ViewBag.ShowOKButton = true;
            // A missing message becomes an empty string, so the view and the log always receive a
            // string.
            if (TempData["ErrorMessage"] != null)
                ViewBag.ErrorMessage = (string)TempData["ErrorMessage"];
            else
                ViewBag.ErrorMessage = String.Empty;
            // Only a non-empty URL that Url.IsLocalUrl accepts is kept; any other value, such as
            // an absolute link to another host, is replaced by the home Index action with an empty
            // SearchString.
            if (!String.IsNullOrEmpty(redirectURL) && Url.IsLocalUrl(redirectURL))
                ViewBag.RedirectURL = redirectURL;
            else
                ViewBag.RedirectURL = Url.Action("Index", "Home", new { SearchString = "" });
            Log.Error("An error occurred: {0}", ViewBag.ErrorMessage);
            return View("ErrorView");
        }

        [AllowAnonymous]
        public ActionResult FatalError()
        {
            // Fatal errors clear the return link and hide the OK button.
            ViewBag.RedirectURL = String.Empty;
            ViewBag.ShowOKButton = false;
            if (TempData["ErrorMessage"] != null)
                ViewBag.ErrorMessage = (string)TempData["ErrorMessage"];
            else
                ViewBag.ErrorMessage = String.Empty;
            Log.Error("A fatal error occurred: {0}", ViewBag.ErrorMessage);
            return View("ErrorView");
        }
    }
}
