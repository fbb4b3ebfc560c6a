using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO.Compression;
using System.Web;
using System.Web.Mvc;
using Seagull.IO.Zatar;
using Seagull.Security;
using Seagull.Web.BarTender.Database;
using Seagull.Web.BarTender.PrintPortal;
using System.Data.SqlClient;
using System.Linq;
using Seagull.Web.BarTender.Properties;
using System.Web.Security;
using System.Security.Principal;
using System.Security.AccessControl;
using Seagull.Framework;
using Newtonsoft.Json;

namespace Seagull.Web.BarTender.Admin
{
    /// <summary>
    /// This controller controls the administrative settings.
    /// </summary>
    public class SettingsController : BarTenderController
    {
        private bool _explicitHttpRedirect;

        /// <summary>
        /// This method is the default action for the administrative controller.  Performance note: 
        /// Only the first time the method is called the runtime engine will compile this method 
        /// and the return view.
        /// </summary>
        /// <returns>Returns the Admin Page</returns>
        [AuthorizeUser(AccessLevel = SecurityPermission.AdminUsersRead)]
        [HttpGet]
        public ActionResult Default()
        {
            return this.Page(string.Empty);
        }

        [HttpGet]
        [AuthorizeUser(AccessLevel = SecurityPermission.AdminUsersRead)]
        public ActionResult Page(string pageName)
        {
            // Test to see for a license that initialize the static library for this page
            ActionResult licenseResult = AbortIfNotLicensed();
            if (licenseResult != null)
                return licenseResult;

            // Setup access to the administrative database
            ActionResult result = TestSystemDatabaseAccess();
            if (result != null)
                return result;

            SignOutIfOnDefaultAccountAndAuthenticationRequired();

            // Check that there are available Server printers
            if (Utility.FindDefaultPrinter() == null || (Utility.GetServerPrintersList(false)).Count == 0)
            {
                TempData["ErrorMessage"] = Resources.NoServerPrintersUnfilteredErrorMessage;
                return RedirectToAction("FatalError", "Error", new { area = "PrintPortal", errorSource = "PrintPortal" });
            }

            // Set the current view to the initial setting based upon the incoming parameter
            if (!string.IsNullOrEmpty(pageName))
                ViewBag.PageName = pageName;

            var model = new SettingsViewModel();
            model.ClientPrintModule = WebPrintServiceSupport.GetClientPrintType(model.AdminSettings);
            model.InitializePrinterManagerData();

            // Create a random GUID used for AuthenticationType verification
            model.AuthenticationTypeSettings.AuthenticationVerificationClientID = Guid.NewGuid();

            return View("Default", model);
        }

        [HttpPost]
        [ValidateInput(false)]
        [AuthorizeUser(AccessLevel = SecurityPermission.AdminUsersRead)]
        public ActionResult Default(SettingsViewModel model)
        {
            if (ServerSettings.DemoMode)
            {
            ViewBag.SaveSuccess = true;
                return RedirectToAction("Index", "Home", new { area = "", CurrentPageName = "" });
            }

            var result = false;
            var result1 = false;

            if (model != null)
            {
            model.ClientPrintModule = WebPrintServiceSupport.GetClientPrintType(model.AdminSettings);
                model.InitializePrinterManagerData();
            }

            if (ModelState.IsValid)
            {
                UpdatePrinterBlackListFromRequest(model, string.Empty);

                result = UpdateRepositories() ;
                result1 = UpdateAdminSettings(model);
            }
            else
            {
                // Log all of the model exceptions that occurred.
                foreach (ModelState modelState in ViewData.ModelState.Values)
                {
                    foreach (ModelError modelError in modelState.Errors)
                    {
                        if (modelError.Exception != null)
                            Log.Exception(modelError.Exception, @"Model exception has occurred.");
                        else
                            Log.Error(modelError.ErrorMessage, @"Model error has occurred.");
                    }
                }
            }

            ViewBag.SaveSuccess = result && result1;

            if (ViewBag.SaveSuccess)
            {
                Log.Info(@"Setting changes have been saved successfully");
                return RedirectToAction("Index", "Home", new { area = "", CurrentPageName = "" });
            }

            return View("Default", model);
        }

        #region Root Folder Management Methods

        [HttpPost]
        [AuthorizeUser(AccessLevel = SecurityPermission.AdminUsersRead)]
        public JsonResult ValidateRootFolders(List<DocumentLibrary> libraries)
        {
            List<ValidationMessage> messages = new List<ValidationMessage>();

            if (ServerSettings.DemoMode)
            {
                return Json((new System.Web.Script.Serialization.JavaScriptSerializer()).Serialize(messages), JsonRequestBehavior.AllowGet);
            }

            int index = 0;

            if (libraries == null)
                libraries = new List<DocumentLibrary>();

            bool currentUserHasLibrarianAccess = SettingsViewModel.DoesCurrentUserHaveLibrarianAccess();

            DocumentLibraryManager libraryManager = new DocumentLibraryManager();

            foreach (var library in libraries)
            {
                library.UpdateLibraryRelativePathAndLocation();

                if (!library.ValidateName())
                    messages.Add(new ValidationMessage(library.Id, 
                        string.Format(Resources.ValidationRootFolderHiddenSegmentName, 
                            library.LibraryDisplayName), index));

                DocumentLibrary existingLibrary = libraryManager.GetLibraryById(library.Id);
                bool pathChanged = existingLibrary == null || existingLibrary.Location != library.Location;
                if (pathChanged)
                {
                    string errorMessage;
                    if (!library.ValidatePath(currentUserHasLibrarianAccess, out errorMessage))
                        messages.Add(new ValidationMessage(library.Id, errorMessage, index));
                }

                index++;
            }
            
            return Json((new System.Web.Script.Serialization.JavaScriptSerializer()).Serialize(messages), JsonRequestBehavior.AllowGet);
        }

        #endregion

        #region HTTP HTTPS Authentication Verification

        // Keep track of the unique VerifiedClientIDs
        private static ConcurrentBag<System.Guid> _workingHTTPAuthenticationClientIDs = new ConcurrentBag<Guid>();
        private static ConcurrentBag<System.Guid> _workingHTTPSAuthenticationClientIDs = new ConcurrentBag<Guid>();

        // Removes the given client ID from the collection, leaving all other IDs in place
        private static bool TryTakeClientID(ConcurrentBag<System.Guid> clientIDs, System.Guid clientID)
        {
            var otherIDs = new List<System.Guid>();
            System.Guid takenID;
            bool found = false;
            while (!found && clientIDs.TryTake(out takenID))
            {
                if (takenID == clientID)
                    found = true;
                else
                    otherIDs.Add(takenID);
            }
            foreach (var otherID in otherIDs)
                clientIDs.Add(otherID);
            return found;
        }

        /// <summary>
        /// This method is the default action for the Authentication Verification window.  Performance note: 
        /// Only the first time the method is called the runtime engine will compile this method 
        /// and the return view.
        /// </summary>
        /// <returns>Returns the Authentication Verification view</returns>
        [AllowAnonymous]
        [HttpGet]
        public ActionResult AuthenticationVerification(Guid authenticationVerificationClientID)
        {
            var model = new SettingsViewModel();
            model.AuthenticationTypeSettings.AuthenticationVerificationClientID = authenticationVerificationClientID;
            return View("AuthenticationVerificationPartialView", model.AuthenticationTypeSettings);
        }

        /// <summary>
        /// This method is the post method for the Authentication Verification popup window.
        /// </summary>
        /// <returns>Returns the Authentication Verification view</returns>
        [AllowAnonymous]
        [HttpPost]
        public ActionResult AuthenticationVerification(AuthenticationTypeLogon model)
        {
            if (model.AuthenticationVerificationClientID == Guid.Empty)
            {
                Log.Error("Could not obtain the AuthenticationVerificationClientID from model");
                model.Authenticated = true;
                return View("AuthenticationVerificationPartialView", model);
            }

            model.Authenticated = false;
            string error = string.Empty;
            if (model.CanAuthenticateAndHasPermission(out error))
            {
                if (!Request.IsSecureConnection)
                {
                    // It was this computer made a successful HTTP authentication to another server, keep track of the unique one
                    _workingHTTPAuthenticationClientIDs.Add(model.AuthenticationVerificationClientID);
                }
                else
                {
                    // It was this computer made a successful HTTPS authentication to another server, keep track of the unique one
                    _workingHTTPSAuthenticationClientIDs.Add(model.AuthenticationVerificationClientID);
                }

                model.Authenticated = true;
            }
            else
            {
                if (String.IsNullOrEmpty(error))
                    ModelState.AddModelError("Password", Seagull.Web.BarTender.Properties.Resources.UnknownError);
                else
                    ModelState.AddModelError("Password", error);
            }

            return View("AuthenticationVerificationPartialView", model);
        }

        /// <summary>
        /// This method is the ajax call that determines if the current computer is HTTP/HTTPS verified.
        /// </summary>
        /// <returns>Returns whether the verification succeeded</returns>
        [AllowAnonymous]
        [HttpGet]
        public ActionResult AuthenticationVerificationCheckResult(Guid authenticationVerificationClientID, bool? httpsRequested)
        {
            // Keep track of the unique VerifiedClientIDs
            bool verified = false;
            Guid successfulAuthenticationClientID = authenticationVerificationClientID;

            // Determine HTTP or HTTPS evaluate for VerifiedClientIDs
            // It may be tempting to do some combined version of this function but in order to 
            // manage the threading correctly we have to iterate a little differently
            // against the HTTP or HTTPS ID collections.  We'd need a double pass otherwise.
            if (httpsRequested != null && (bool)httpsRequested)
            {
                // Determine if the current computer has been HTTPS verified
                if (TryTakeClientID(_workingHTTPSAuthenticationClientIDs, authenticationVerificationClientID))
                {
                    // The authenticationVerificationClientID was found in the _workingHTTPSAuthenticationClientIDs collection
                    verified = (successfulAuthenticationClientID != System.Guid.Empty);
                }
                else
                {
                    // The authenticationVerificationClientID was not found in the _workingHTTPSAuthenticationClientIDs
                    Log.Error("The authenticationVerificationClientID {0} could not be found in the _workingHTTPSAuthenticationClientIDs collection", authenticationVerificationClientID);
                }
            }
            else
            {
                // Determine if the current computer has been HTTP verified
                if (TryTakeClientID(_workingHTTPAuthenticationClientIDs, authenticationVerificationClientID))
                {
                    // The authenticationVerificationClientID was found in the _workingHTTPAuthenticationClientIDs collection
                    verified = (successfulAuthenticationClientID != System.Guid.Empty);
                }
                else
                {
                    // The authenticationVerificationClientID was not found in the _workingHTTPAuthenticationClientIDs
                    Log.Error("The authenticationVerificationClientID {0} could not be found in the " +
                        "_workingHTTPAuthenticationClientIDs collection", authenticationVerificationClientID);
                }
            }

            return Json(verified, JsonRequestBehavior.AllowGet);
        }

        #endregion

        #region User Account Management

        [HttpPost]
        [AuthorizeUser(AccessLevel = SecurityPermission.AdminUsersRead)]
        public ActionResult AccountAddPopupCallback(UserAccountBrowser userAccountBrowser)
        {
            if (userAccountBrowser == null)
                userAccountBrowser = new UserAccountBrowser();

            userAccountBrowser.InitializeUserAccountsList();
            return PartialView("AccountAddPopupPartialView", userAccountBrowser);
        }

        [HttpPost]
        [AuthorizeUser(AccessLevel = SecurityPermission.AdminUsersRead)]
        public ActionResult AccountAddCallback(UserAccountBrowser userAccountBrowser)
        {
            if (userAccountBrowser == null)
                userAccountBrowser = new UserAccountBrowser();

            userAccountBrowser.InitializeUserAccountsList();
            return PartialView("AccountAddListboxCallbackPanelPartialView", userAccountBrowser);
        }

        #endregion

        #region Root Folder Browsing Methods

        [HttpPost]
        [AuthorizeUser(AccessLevel = SecurityPermission.AdminUsersRead)]
        public ActionResult RootFolderBrowseTreeviewCallback()
        {
            return PartialView("RootFolderBrowserPartialView");
        }

        #endregion

        #region Update Methods

        [HttpPost]
        [AuthorizeUser(AccessLevel = SecurityPermission.AdminUsersRead)]
        public ActionResult MobileBlacklistAddCallback(SettingsViewModel model)
        {
            string newPrinterAdded = Request.Params["NewBlackListItem"];
            if (!String.IsNullOrEmpty(newPrinterAdded))
            {
                UpdatePrinterBlackListFromRequest(model, newPrinterAdded.Trim());
            }

            return PartialView("SettingsPrintBlacklistPartialView", model);
        }

        private void UpdatePrinterBlackListFromRequest(SettingsViewModel model, string newPrinterAdded)
        {
            if (ServerSettings.DemoMode)
            {
                return;
            }

            if (!String.IsNullOrEmpty(newPrinterAdded) && !model.AdminSettings.PrinterModelsBlackList.Contains(newPrinterAdded))
            {
                model.AdminSettings.PrinterModelsBlackList.Add(newPrinterAdded);
            }
        }

        /// <summary>
        /// This method reads the root folder definitions posted with the request and saves them.
        /// </summary>
        private bool UpdateRepositories()
        {
            //prevent edits on DEMO site
            if (ServerSettings.DemoMode)
            {
                return true;
            }

            string repositoriesJSON = Request.Params["RepositoriesJSON"];
            if (string.IsNullOrEmpty(repositoriesJSON))
            {
                Log.Error("Did not find RepositoriesJSON parameter.");
                return false;
            }

            try
            {
                List<DocumentLibrary> documentLibraryList = (new System.Web.Script.Serialization.JavaScriptSerializer()).Deserialize<List<DocumentLibrary>>(repositoriesJSON);

                foreach (var documentLibrary in documentLibraryList)
                {
                    documentLibrary.UpdateLibraryRelativePathAndLocation();
                    if (documentLibrary.Id == Guid.Empty)
                        documentLibrary.Id = Guid.NewGuid();

                    documentLibrary.IsPublicRootFolder = (documentLibrary.ValidVisibleGroups == null || 
                        documentLibrary.ValidVisibleGroups.Count == 0);

                    documentLibrary.UpdateValue();
                }

                DocumentLibraryManager libraryManager = new DocumentLibraryManager();
                return libraryManager.WriteConfig(documentLibraryList);
            }
            catch (Exception ex)
            {
                Log.Exception(ex, @"Error updating document libraries.");
            }

            return false;
        }

        /// <summary>
        /// Helper method for updating the admin settings
        /// </summary>
        private bool UpdateAdminSettings(SettingsViewModel model)
        {
            //prevent edits on DEMO site
            if (ServerSettings.DemoMode)
            {
                return true;
            }

            bool result = false; //don't assume save success

            try
            {

                string[] compatibleModelsPJSON = Newtonsoft.Json.JsonConvert.DeserializeObject<string[]>(model.CompatiblePrinterModelsJSON);

                List<ClientPrintCompatibleModelDefinition> compatibleModelDefinitionList = new List<ClientPrintCompatibleModelDefinition>();
                foreach (string cmJSON in compatibleModelsPJSON)
                {
                    ClientPrintCompatibleModelDefinition cpmd = new ClientPrintCompatibleModelDefinition(cmJSON);
                    compatibleModelDefinitionList.Add(cpmd);
                }

                model.AdminSettings.CompatibleModelsList = compatibleModelDefinitionList;

                var adminFactory = new AdminSettingsFactory();
                var adminCurrentSettings = adminFactory.CurrentSettings;
                AuthenticationType oldAuthenticationType = adminCurrentSettings.AuthenticationType;

                bool authenticationTypeChanged = (oldAuthenticationType != model.AdminSettings.AuthenticationType);
                _explicitHttpRedirect = (authenticationTypeChanged && (model.AdminSettings.AuthenticationType != AuthenticationType.AuthenticationOverHTTPS));

                result = adminFactory.Save(model.AdminSettings);
                if (result)
                {
                    // The authentication type changed, sign out to prevent user context issues
                    if (authenticationTypeChanged)
                    {
                        FormsAuthentication.SignOut();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex, @"Error saving admin settings to database.");
            }

            // Return if the update to the database succeeded
            return result;
        }
        #endregion
    }
}
