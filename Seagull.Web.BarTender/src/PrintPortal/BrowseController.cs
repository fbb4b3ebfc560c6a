/*
 * Serves the print portal's document browser: Default renders the full page, DataViewScroll and
 * SearchCallback return partial views of the same listing, and FolderBrowsePartial returns the
 * folder navigator. The three model-taking browse actions follow one sequence: replace null model
 * values with empty strings, attach user and admin settings, resolve the named root folder to a
 * DocumentLibrary, and build a RepositoryProvider that supplies the items. An unknown root folder
 * or an invalid provider sends the user to the Error controller, with the message passed through
 * TempData and a return URL to the portal's top level. View options such as zoom and view mode are
 * read last from a per-user cookie by LoadViewOptionsCookieIntoModel.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Web;
using System.Web.Mvc;
using System.Web.Script.Serialization;
using Seagull.Security;
using Seagull.Web.BarTender.Database;
using Seagull.Web.BarTender.Properties;

namespace Seagull.Web.BarTender.PrintPortal
{
    public class BrowseController : BarTenderController
    {
        [AuthorizeUser(AccessLevel = SecurityPermission.PrintPortalNormal)]
        [HttpGet]
        public ActionResult Default(DocumentBrowseViewModel viewModel)
        {
            ActionResult result;

            // Confirm we're good to browse
            result = AbortIfNotLicensed();
            if (null != result) return result;

            // The license check runs before this database check, and either one returns a non-null
            // result that ends the request before any model work is done.
            result = TestSystemDatabaseAccess();
            if (null != result) return result;

            SignOutIfOnDefaultAccountAndAuthenticationRequired();

            // The model binder can hand over null, so an empty model is used instead and later
            // property reads cannot throw.
            if (viewModel == null)
            {
                viewModel = new DocumentBrowseViewModel();
            }

            // An empty RootFolderName means no library is looked up, and empty RootFolderName plus
            // empty RelativePath together mark the initial page load tested further down.
            if (null == viewModel.RootFolderName)
            {
                viewModel.RootFolderName = String.Empty;
            }
            if (null == viewModel.RelativePath)
            {
                viewModel.RelativePath = String.Empty;
            }

            // Never null, because GetCurrentUserSettings falls back to a new UserSetting.
            viewModel.UserSettings = GetCurrentUserSettings();

            AdminSettingsFactory asf = new AdminSettingsFactory();
            viewModel.AdminSettings = asf.CurrentSettings;

            DocumentLibraryManager manager = new DocumentLibraryManager();
            DocumentLibrary library = null;

            // With no root folder, library stays null and is passed to RepositoryProvider that
            // way, and the title carries no library suffix.
            if (!String.IsNullOrEmpty(viewModel.RootFolderName))
            {
                library = manager.GetLibraryByName(viewModel.RootFolderName);

                // Invalid name specified. Redirect to the error page.
                if (null == library)
                {
                    Log.Error("Root folder {0} did not found. Redirecting to main page.", viewModel.RootFolderName);
                    TempData["ErrorMessage"] = String.Format(Resources.ErrorRootFolderNotFound, viewModel.RootFolderName);

                    //The target of the original action call is used for Cancel buttons and so on
                    string redirectUrl = Url.Action("Default", "Browse", new { controller = "PrintPortal", rootFolderName = string.Empty, path = string.Empty });
                    // redirectUrl points back to this action with an empty folder and path, so the
                    // Error page's Cancel button returns to the portal's top level and not to the
                    // failing folder.
                    return RedirectToAction("Default", "Error", new { errorController = "PrintPortal", redirectUrl = redirectUrl });
                }

                // For example, with library display name "Shipping" the title reads "<portal
                // title> - Shipping".
                ViewBag.Title = String.Format("{0} - {1}", Resources.BarTenderPrintPortal, library.LibraryDisplayName);
            }
            else
            {
                ViewBag.Title = Resources.BarTenderPrintPortal;
            }

            // The provider is built from the possibly null library and the relative path; when it
            // reports invalid, its own UserFacingErrorMessage is shown instead of a resource
            // string.
            RepositoryProvider repositoryProvider = new RepositoryProvider(library, viewModel.RelativePath, viewModel.AdminSettings, viewModel.UserSettings);
            if (!repositoryProvider.IsValid)
            {
                Log.Error("Repository provider is not valid. Redirecting to main page. Root folder Name={0}, Path={1}", viewModel.RootFolderName, viewModel.RelativePath);
                TempData["ErrorMessage"] = repositoryProvider.UserFacingErrorMessage;

                //The target of the original action call is used for Cancel buttons and so on
                string redirectUrl = Url.Action("Default", "Browse", new { controller = "PrintPortal", rootFolderName = string.Empty, path = string.Empty });
                return RedirectToAction("Default", "Error", new { errorController = "PrintPortal", redirectUrl = redirectUrl });
            }

            // SearchText filters the items, and folders are included only when
            // ShowFoldersInBrowser is set.
            List<RepositoryBrowserItem> items = repositoryProvider.GetBrowserItems(viewModel.SearchText, viewModel.AdminSettings.ShowFoldersInBrowser);

            // All five conditions must hold: no folder, no path, folder navigator enabled, at
            // least one item, and not a phone. The redirect names the first item's RootFolderName,
            // so the next request has a non-empty folder and does not meet this test again, as
            // long as that name is not empty.
            if (string.IsNullOrEmpty(viewModel.RootFolderName)               && 
                string.IsNullOrEmpty(viewModel.RelativePath )                && 
                viewModel.AdminSettings.ShowFolderNavigator                  && 
                items.Count > 0                                              && 
                !MobileSupport.IsMobilePhone())
            {
                //On the initial page load, redirect to the first folder when the settings mean only the browser is shown
                RepositoryBrowserItem firstItem = items[0];
                return RedirectToAction("Default", "Browse", new { controller = "PrintPortal", rootFolderName = firstItem.RootFolderName, path = string.Empty });
            }


            // RootFolderCount and the breadcrumb list are filled only here; the partial-view
            // actions leave them unset.
            viewModel.RootFolderCount = manager.Count;
            viewModel.BrowserItems = items;
            viewModel.BreadCrumbList = repositoryProvider.GetBreadcrumbDirectoryList();

            // This runs after the model is filled and sets the zoom, view mode and extension
            // options unconditionally, so any values bound from the request are replaced.
            LoadViewOptionsCookieIntoModel(viewModel);

            return View(viewModel);
        }

        /// <summary>
        /// Repeats Default's model setup and error redirects but skips the license and database
        /// checks, the title and the first-folder redirect, and renders only
        /// DocumentBrowserPartialView.
        /// </summary>
        [AuthorizeUser(AccessLevel = SecurityPermission.PrintPortalNormal)]
        [HttpPost]
        public ActionResult DataViewScroll(DocumentBrowseViewModel viewModel)
        {
            if (viewModel == null)
            {
                viewModel = new DocumentBrowseViewModel();
            }

            if (null == viewModel.RootFolderName)
            {
                viewModel.RootFolderName = String.Empty;
            }
            if (null == viewModel.RelativePath)
            {
                viewModel.RelativePath = String.Empty;
            }

            viewModel.UserSettings = GetCurrentUserSettings();

            AdminSettingsFactory asf = new AdminSettingsFactory();
            viewModel.AdminSettings = asf.CurrentSettings;

            DocumentLibraryManager manager = new DocumentLibraryManager();
            DocumentLibrary library = null;

            if (!String.IsNullOrEmpty(viewModel.RootFolderName))
            {
                library = manager.GetLibraryByName(viewModel.RootFolderName);

                // Invalid name specified. Redirect to the error page.
                if (null == library)
                {
                    Log.Error("Root folder {0} not found. Redirecting to main page.", viewModel.RootFolderName);
                    TempData["ErrorMessage"] = String.Format(Resources.ErrorRootFolderNotFound, viewModel.RootFolderName);

                    //The target of the original action call is used for Cancel buttons and so on
                    string redirectUrl = Url.Action("Default", "Browse", new { controller = "PrintPortal", rootFolderName = string.Empty, path = string.Empty });
                    return RedirectToAction("Default", "Error", new { errorController = "PrintPortal", redirectUrl = redirectUrl });
                }
            }

            RepositoryProvider repositoryProvider = new RepositoryProvider(library, viewModel.RelativePath, viewModel.AdminSettings, viewModel.UserSettings);
            if (!repositoryProvider.IsValid)
            {
                Log.Error("Repository provider is not valid. Redirecting to main page. RootFolderName={0}, Path={1}", viewModel.RootFolderName, viewModel.RelativePath);
                TempData["ErrorMessage"] = repositoryProvider.UserFacingErrorMessage;

                //The target of the original action call is used for Cancel buttons and so on
                string redirectUrl = Url.Action("Default", "Browse", new { controller = "PrintPortal", rootFolderName = string.Empty, path = string.Empty });
                return RedirectToAction("Default", "Error", new { errorController = "PrintPortal", redirectUrl = redirectUrl });
            }

            viewModel.BrowserItems = repositoryProvider.GetBrowserItems(viewModel.SearchText, viewModel.AdminSettings.ShowFoldersInBrowser);

            LoadViewOptionsCookieIntoModel(viewModel);
            return PartialView("DocumentBrowserPartialView", viewModel);
        }

        [AuthorizeUser(AccessLevel = SecurityPermission.PrintPortalNormal)]
        [HttpGet]
        public ActionResult LanguageSelect(DocumentBrowseViewModel viewModel)
        {
            // This will show the page with select language drop down list
            return View("LanguageSelect", LanguageSupport.GetSupportedLanguages());
        }

        /// <summary>
        /// ValidateInput(false) turns off ASP.NET request validation for this action, so search
        /// text that contains markup-like characters reaches the model instead of being rejected.
        /// </summary>
        [AuthorizeUser(AccessLevel = SecurityPermission.PrintPortalNormal)]
        [HttpPost]
        [ValidateInput(false)]
        public ActionResult SearchCallback(DocumentBrowseViewModel viewModel)
        {
            if (viewModel == null)
            {
                viewModel = new DocumentBrowseViewModel();
            }

            if (null == viewModel.RootFolderName)
            {
                viewModel.RootFolderName = String.Empty;
            }
            if (null == viewModel.RelativePath)
            {
                viewModel.RelativePath = String.Empty;
            }

            viewModel.UserSettings = GetCurrentUserSettings();

            AdminSettingsFactory asf = new AdminSettingsFactory();
            viewModel.AdminSettings = asf.CurrentSettings;

            DocumentLibraryManager manager = new DocumentLibraryManager();
            DocumentLibrary library = null;

            if (!String.IsNullOrEmpty(viewModel.RootFolderName))
            {
                library = manager.GetLibraryByName(viewModel.RootFolderName);

                // Invalid name specified. Redirect to the error page.
                if (null == library)
                {
                    Log.Error("Root folder {0} not found. Redirecting to main page.", viewModel.RootFolderName);
                    TempData["ErrorMessage"] = String.Format(Resources.ErrorRootFolderNotFound, viewModel.RootFolderName);

                    //The target of the original action call is used for Cancel buttons and so on
                    string redirectUrl = Url.Action("Default", "Browse", new { controller = "PrintPortal", rootFolderName = string.Empty, path = string.Empty });
                    return RedirectToAction("Default", "Error", new { errorController = "PrintPortal", redirectUrl = redirectUrl });
                }
            }

            RepositoryProvider repositoryProvider = new RepositoryProvider(library, viewModel.RelativePath, viewModel.AdminSettings, viewModel.UserSettings);
            if (!repositoryProvider.IsValid)
            {
                Log.Error("Repository provider is not valid. Redirecting to main page. RootFolderName={0}, Path={1}", viewModel.RootFolderName, viewModel.RelativePath);
                TempData["ErrorMessage"] = repositoryProvider.UserFacingErrorMessage;

                //The target of the original action call is used for Cancel buttons and so on
                string redirectUrl = Url.Action("Default", "Browse", new { controller = "PrintPortal", rootFolderName = string.Empty, path = string.Empty });
                return RedirectToAction("Default", "Error", new { errorController = "PrintPortal", redirectUrl = redirectUrl });
            }

            // Here the view options are loaded before the items are fetched; the result is
            // DocumentsPartialView, the document list without the surrounding browser.
            LoadViewOptionsCookieIntoModel(viewModel);
            viewModel.BrowserItems = repositoryProvider.GetBrowserItems(viewModel.SearchText, viewModel.AdminSettings.ShowFoldersInBrowser);

            // This will show the page only with the requested part //
            return PartialView("DocumentsPartialView", viewModel);
        }

        /// <summary>
        /// Takes no model; the partial view receives only the ShowFolderIconsInFolderNavigator flag
        /// as a bool.
        /// </summary>
        [AuthorizeUser(AccessLevel = SecurityPermission.PrintPortalNormal)]
        [HttpPost]
        public ActionResult FolderBrowsePartial()
        {
            AdminSettingsFactory asf = new AdminSettingsFactory();
            AdminSettings currentSettings = asf.CurrentSettings;

            bool model = currentSettings.ShowFolderIconsInFolderNavigator;
            return PartialView("FolderBrowserPartialView", model);
        }

        #region Private Methods

        /// <summary>
        /// Always starts from defaults (zoom 50, Detail view, extensions shown) and lets the cookie
        /// override each setting one by one, so a missing cookie or missing value leaves that
        /// default in place.
        /// </summary>
        private void LoadViewOptionsCookieIntoModel(DocumentBrowseViewModel model)
        {
            if (model == null)
            {
                return;
            }

            // Initial default value
            model.ZoomSliderPosition = 50;    // 1-99. 50 is mid. 1 is thumbs. 99 is max size
            model.ViewMode = ViewMode.Detail; // Detail or Icons
            model.ShowDocumentExtensions = true;

            // The cookie name is per user: CurrentUserName "user1" gives
            // "PrintPortal_View_settings_user1", and an empty or null name gives the bare
            // "PrintPortal_View_settings".
            string userPart = model.CurrentUserName;
            string prefix = (string.IsNullOrEmpty(userPart)) ? "PrintPortal_View_settings" : "PrintPortal_View_settings_" + model.CurrentUserName;

            //Get cookie if it exists
            if (Request.Cookies[prefix] != null)
            {
                //View mode
                string sViewMode = Request.Cookies[prefix]["mode"];
                // A cookie without a "mode" value gives null here, which is treated as empty.
                // The same applies to showDocumentExtensions below.
                switch ((sViewMode ?? String.Empty).ToLowerInvariant())             // Detail or Icons
                {
                    // The cookie spells this value "details" while the enum member is Detail;
                    // matching is case-insensitive because of ToLowerInvariant.
                    case "details":
                        break; //model.ViewMode is already set to the default

                    case "icons":
                        model.ViewMode = ViewMode.Icons;
                        break;

                    // Any unrecognized mode, including an empty one, falls back to Detail.
                    default:
                        model.ViewMode = ViewMode.Detail;
                        break;
                }

                //Extension
                string sShowExtension = Request.Cookies[prefix]["showDocumentExtensions"];
                // Only the literal "false", in any case, hides extensions; "0", "no" or a missing
                // value leave them shown.
                if ((sShowExtension ?? String.Empty).ToLowerInvariant() == "false")
                {
                    model.ShowDocumentExtensions = false;
                }

                //Zoom
                string sZoomSliderPosition = Request.Cookies[prefix]["zoomSliderPosition"];
                // TryParse writes 0 to the out variable on failure, but the model is updated only
                // on success, so a bad value keeps the default. NumberStyles.Number also accepts
                // "1,000" as 1000 and "50.0" as 50, while "50.5" fails. After parsing, zero or
                // negative values are reset to 50, but nothing caps the top, so a cookie value of
                // 150 passes through.
                int zoomSliderPosition = model.ZoomSliderPosition;
                if (Int32.TryParse(sZoomSliderPosition, NumberStyles.Number, CultureInfo.InvariantCulture, out zoomSliderPosition))
                {
                    model.ZoomSliderPosition = zoomSliderPosition;
                }

                //Check for bogus values
                model.ZoomSliderPosition = (model.ZoomSliderPosition > 0) ? model.ZoomSliderPosition : 50;

                // The prefix is joined without spaces around it, so the logged text runs into the
                // cookie name, for example "fromPrintPortal_View_settingscookie".
                Log.Trace("Using view settings from" + prefix + "cookie. Viewmode={0}, ZoomSlider={1}, ShowDocExtensions={2}", model.ViewMode.ToString(), model.ZoomSliderPosition, model.ShowDocumentExtensions);
            }
            else
            {
                Log.Trace(prefix + "cookie not found. Using default view options. Viewmode={0}, ZoomSlider={1}, ShowDocExtensions={2}", model.ViewMode.ToString(), model.ZoomSliderPosition, model.ShowDocumentExtensions);
            }
        }

        /// <summary>
        /// Gets the current user settings from the users table, or a default one if either the current user or settings can't be loaded
        /// </summary>
        /// <returns></returns>
        private UserSetting GetCurrentUserSettings()
        {
            // Falls back to a fresh UserSetting both when there is no current user and when that
            // user has no settings, so callers never receive null.
            UserSetting result = null;

            UserProvider up = new UserProvider();
            User user = up.CurrentUser;
            if (null != user)
            {
                result = user.Settings;
            }

            if (null == result)
            {
                result = new UserSetting();
            }

            return result;
        }

        #endregion
    }
}
