using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.ApplicationServices;
using System.Web.Routing;
using System.Web.Script.Serialization;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Drawing;
using System.Globalization;
using Seagull.Framework.Security.Principal;
using Seagull.Web.BarTender.Library;
using Seagull.Forms.Controls.WindowsForms.ImageCapture;
using Seagull.Web.BarTender.PrintPortal.DataEntry;
using Seagull.Web.BarTender.Database;
using Seagull.Web.BarTender.Runtime;
using Seagull.Web.BarTender.PrintPortal.Branding;
using System.Collections.Concurrent;
using DevExpress.Web;
using DevExpress.Web.Mvc;
using DevExpress.Web.ASPxHtmlEditor;
using Seagull.IO.Zatar;


namespace Seagull.Web.BarTender.PrintPortal
{
	/// <summary>
	/// MVC controller for the print portal's print area. Licensing and database checks, the Log
	/// object and GetRequestFormValue come from BarTenderController, and the actions here call them
	/// as needed.
	/// </summary>
	public class PrintController : BarTenderController
	{		
        #region Print
		/// <summary>
		/// Displays the print portal page
		/// </summary>
		/// <param name="printData">Information on what file to print and which printer to use</param>
		/// <returns></returns>
        [ExitHttpsIfNotRequired]
		[AuthorizeUser(AccessLevel = Seagull.Security.SecurityPermission.AdministerPrinting | Seagull.Security.SecurityPermission.CanPreview | Seagull.Security.SecurityPermission.CanPrint | Seagull.Security.SecurityPermission.CanBrowse |
            Seagull.Security.SecurityPermission.CanSelect | Seagull.Security.SecurityPermission.CanSearch | Seagull.Security.SecurityPermission.CanHostedBrowse |
            Seagull.Security.SecurityPermission.CanHostedDataEntryPreview | Seagull.Security.SecurityPermission.CanHostedDataEntryPrint | Seagull.Security.SecurityPermission.CanHostedBrowseActivity |
            Seagull.Security.SecurityPermission.CanHostedBrowseCommunications | Seagull.Security.SecurityPermission.CanHostedBrowseMailMerge)]
		public ActionResult Print(PrintData printData)
		{
            // A non-null result from a pre-check is the response to return at once. Licensing is
            // checked before the system database, and both are checked before the print data is
            // touched.
            ActionResult result = AbortIfNotLicensed();
            if (result != null)
            {
                return result;
            }

            // Runs only once licensing has passed, so an unlicensed request never reaches the
            // database.
            result = TestSystemDatabaseAccess();
            if (result != null)
            {
                return result;
            }

            // Called before any print data work, so a request on the default account is signed out
            // before a page is built for it.
            SignOutIfOnDefaultAccountAndAuthenticationRequired();

            // To get here without a fatal error print data must not be null
            if (printData == null)
            {
                // HandleInvalidPrintData accepts null: it clears the error message and redirects
                // with the browse-root cancel URL.
                Log.Error("Print data is null. Redirecting to main browse page.");
                return HandleInvalidPrintData(printData);
            }

            // Make sure print data is all set up ready to go
            printData.Initialize();

            // IsValid is read only after Initialize, because the validity flags are filled in
            // during initialization.
            if (!printData.IsValid)
            {
                return HandleInvalidPrintData(printData);
            }            

            // make sure to load document and initial data entry before other things
            if (!printData.LoadInitialDocumentProperties())
            {
                // The initial document load can fail because the document is protected. In that
                // case a password prompt page is shown instead of the error redirect. After the
                // prompt, OK reloads this exact URL and Cancel goes back to the nearest valid
                // browse folder.
                if (printData.PasswordNeeded)
                {
                    // The full current URL, query string included, is stored so that a successful
                    // password entry returns to the same print request.
                    printData.PasswordOkURL = Request.Url.AbsoluteUri;
                    printData.PasswordCancelURL = GetCancelRedirectURL(printData);
                    return View("DocumentPasswordNeededView", printData);
                }

                return HandleInvalidPrintData(printData);
            }

            // update query values - for browsing only
            printData.GetQueryStringDataEntryValues();

            // The final argument is true only here, for the first page load. PrintCallback and
            // PreviewImageCallback build the model with false.
            PrintingModel printingModel = new PrintingModel(printData, WebPrintServiceSupport.GetClientPrintType(printData.AdminSettings), true);
            Log.Trace("Returning print page for document {0}", printData.Filename);

            // Read from the per-user view-settings cookie. It defaults to true unless the cookie
            // explicitly says "false".
            ViewBag.ShowDocumentExtensions = ShowDocumentExtensions();

            // Setup window title
            string windowTitle = printData.DisplayName;

            // For example, a DisplayName of "Shipping" with FileExtension ".btw" gives the title
            // text "Shipping.btw" when extensions are shown, and "Shipping" otherwise.
            if (ViewBag.ShowDocumentExtensions)
            {
                windowTitle += printData.FileExtension;
            }
            
            // The browser title is the product resource string and the document title, joined by "
            // - ".
            ViewBag.Title = string.Format("{0} - {1}", Seagull.Web.BarTender.Properties.Resources.BarTenderPrintPortal, windowTitle);

			// The full print view, rendered from the model built above.
			return View("PrintView", printingModel);
		}
		
		/// <summary>
		/// A callback for the print ajax call
		/// </summary>
		/// <param name="printData"></param>
		/// <returns></returns>
		[AuthorizeUser(AccessLevel = Seagull.Security.SecurityPermission.AdministerPrinting | Seagull.Security.SecurityPermission.CanPreview | Seagull.Security.SecurityPermission.CanPrint | Seagull.Security.SecurityPermission.CanBrowse |
            Seagull.Security.SecurityPermission.CanSelect | Seagull.Security.SecurityPermission.CanSearch | Seagull.Security.SecurityPermission.CanHostedBrowse |
            Seagull.Security.SecurityPermission.CanHostedDataEntryPreview | Seagull.Security.SecurityPermission.CanHostedDataEntryPrint | Seagull.Security.SecurityPermission.CanHostedBrowseActivity |
            Seagull.Security.SecurityPermission.CanHostedBrowseCommunications | Seagull.Security.SecurityPermission.CanHostedBrowseMailMerge)]
        [ExitHttpsIfNotRequired]
        [ValidateInput(false)]
		[HttpPost]
		public ActionResult PrintCallback(PrintData printData)
		{
            // AJAX endpoint for print and preview requests. It repeats the null, Initialize and
            // IsValid checks of Print, but skips licensing, database and document-password
            // handling.
            Log.Trace("Entering PrintCallback on server.");

			if (printData == null)
			{
                Log.Error("Print data is null. Redirecting to main browse page.");
                return HandleInvalidPrintData(printData);
			}

            // Make sure print data is all set up ready to go
            Log.Trace("Beginning initialization of print data.");
			printData.Initialize();
            Log.Trace("Done initialization of print data.");
			
			// An invalid callback still gets a redirect result rather than a partial view, so the
			// client receives the error-page redirect.
			if (!printData.IsValid)
			{
                Log.Trace("Print data is not valid. Redirecting to error.");
                return HandleInvalidPrintData(printData);
			}

			// Update query values
            printData.DeserializeQueryStringDataEntryValues();
            // Query prompt values come as a single request parameter that may be in the form or
            // the query string, since Request.Params searches query string, form, cookies and
            // server variables.
            printData.DeserializeQueryPromptValues(Request.Params["PRINTPORTAL_DATAENTRY_QUERYPROMPT_VALUES"]);

            Log.Trace("Creating print model.");
            PrintingModel printingModel = new PrintingModel(printData, WebPrintServiceSupport.GetClientPrintType(printData.AdminSettings), false);
            Log.Trace("Done creating print model.");
			
			// Check for printing properties requiring special prompts
            Log.Trace("Determining if prompt for starting position is required.");
			// The starting-position check runs before any printing or previewing. If a prompt is
			// needed, neither the print nor the preview happens on this call.
			if (printData.DoPrint || printData.DoPrintPreview)
			{
				if (!printData.HasSetStartingPosition)
				{
                    // When UpdateStartingPositionParameters reports that a prompt is required, the
                    // partial view is returned with the prompt. The client is expected to call
                    // again once HasSetStartingPosition is true.
                    if (printData.UpdateStartingPositionParameters())
					{
                        // DO update data entry control values in print model
                        Log.Trace("Starting position prompt required. Returning starting position prompt.");
                        // Returns the same partial view used for normal completion, so the client
                        // renders the prompt through the same path.
                        return this.PartialView("PrintCallbackPartialView", printingModel);
					}
				}
			}
            Log.Trace("Done determining if prompt for starting position is required.");
            
			// Printing
			if (printData.DoPrint)
			{
                Log.Trace("Handling print request for {0}", printData.Filename);

				if (printData.SelectedPrinter != null && !string.IsNullOrEmpty(printData.SelectedPrinter.Source))
				{
                    // The source is compared in lower case, so "Server", "SERVER" and "server" all
                    // take the server branch. A null printer or empty source skips printing
                    // entirely.
                    string printingSource = printData.SelectedPrinter.Source.ToLowerInvariant();
					switch(printingSource)
					{
						case "server":
                            printingModel.Print();
							break;

						case "client":
                            printingModel.ClientPrint();
							break;

						case "pdf":
                            printingModel.PrintPDF();
							break;
							
						case "zatar":
                            printingModel.ZatarPrint();
							break;

						// An unknown source is only logged. The method still goes on to the
						// preview step and returns the normal partial view.
						default:
                            Log.Error("Unrecognized printing source {0}", printingSource);
							break;
					}
				}

                Log.Trace("Done handling print request for {0}", printData.Filename);
			}
			
			// Preview
			if (printData.DoPrintPreview)
			{
                // Preview is independent of printing. When both DoPrint and DoPrintPreview are
                // set, the print runs first, then the preview is generated from the same model.
                Log.Trace("Generating print preview for {0}.", printData.Filename);
                printingModel.PrintPreview();
                Log.Trace("Done generating print preview for {0}.", printData.Filename);
			}

            ViewBag.ShowDocumentExtensions = ShowDocumentExtensions();

            Log.Trace("Exiting PrintCallback on server.");
			// The partial view is built from the model after any print or preview has updated it.
			return this.PartialView("PrintCallbackPartialView", printingModel);
		}

        #endregion

        #region Preview

		/// <summary>
		/// A Json API method to get preview image HTML
		/// </summary>
		/// <param name="printData"></param>
		/// <returns></returns>
		[HttpPost]
        [ExitHttpsIfNotRequired]
		[AuthorizeUser(AccessLevel = Seagull.Security.SecurityPermission.AdministerPrinting | Seagull.Security.SecurityPermission.CanPreview | Seagull.Security.SecurityPermission.CanPrint | Seagull.Security.SecurityPermission.CanBrowse |
            Seagull.Security.SecurityPermission.CanSelect | Seagull.Security.SecurityPermission.CanSearch | Seagull.Security.SecurityPermission.CanHostedBrowse |
            Seagull.Security.SecurityPermission.CanHostedDataEntryPreview | Seagull.Security.SecurityPermission.CanHostedDataEntryPrint | Seagull.Security.SecurityPermission.CanHostedBrowseActivity |
            Seagull.Security.SecurityPermission.CanHostedBrowseCommunications | Seagull.Security.SecurityPermission.CanHostedBrowseMailMerge)]
		public ActionResult PreviewImageCallback(PrintData printData)
		{
            // AJAX endpoint that only refreshes the preview image. It does not deserialize query
            // values or query prompt values, unlike PrintCallback.
            Log.Trace("Entering Preview Image Callback.");
			if (printData == null)
			{
                Log.Error("Print data is null. Redirecting to main browse page.");
                return HandleInvalidPrintData(printData);
			}
            
            // Make sure print data is all set up ready to go
            Log.Trace("Initializing print data now.");
			printData.Initialize();
            Log.Trace("Done initializing print data now.");
			
			if (!printData.IsValid)
			{
                Log.Trace("Print data is not valid. Redirecting...");
                return HandleInvalidPrintData(printData);
			}

            Log.Trace("Creating print model now.");
            // Built with the same false flag as PrintCallback, then UpdatePreviewImage fills in
            // the image the partial view renders.
            PrintingModel printingModel = new PrintingModel(printData, WebPrintServiceSupport.GetClientPrintType(printData.AdminSettings), false);
            Log.Trace("Done creating print model.");
			Log.Trace("Updating preview image now.");
            printingModel.UpdatePreviewImage();
            Log.Trace("Done updating preview image.");

            ViewBag.ShowDocumentExtensions = ShowDocumentExtensions();

            Log.Trace("Exiting preview image callback.");
            return this.PartialView("PreviewImageCallbackPartialView", printingModel);
		}
		
        #endregion

        #region Printers

		/// <summary>
		/// Processes a printers list response from the client
		/// </summary>
		/// <param name="printersList"></param>
		/// <param name="IncludeUserPrinters"></param>
		/// <returns></returns>
		[AuthorizeUser(AccessLevel = Seagull.Security.SecurityPermission.AdministerPrinting | Seagull.Security.SecurityPermission.CanPreview | Seagull.Security.SecurityPermission.CanPrint | Seagull.Security.SecurityPermission.CanBrowse |
            Seagull.Security.SecurityPermission.CanSelect | Seagull.Security.SecurityPermission.CanSearch | Seagull.Security.SecurityPermission.CanHostedBrowse |
            Seagull.Security.SecurityPermission.CanHostedDataEntryPreview | Seagull.Security.SecurityPermission.CanHostedDataEntryPrint | Seagull.Security.SecurityPermission.CanHostedBrowseActivity |
            Seagull.Security.SecurityPermission.CanHostedBrowseCommunications | Seagull.Security.SecurityPermission.CanHostedBrowseMailMerge)]
		public ActionResult UpdatePrintersList(List<PrinterInfo> printersList, bool IncludeUserPrinters)
		{
			// In demo mode nothing is saved, yet the client is still told the save succeeded.
			if (ServerSettings.DemoMode)
			{
				return Json(new { Success = true }, JsonRequestBehavior.AllowGet);
			}

			// A missing list is treated as empty. With authentication and IncludeUserPrinters, an
			// empty list clears the user's printer names and stored list (the stored list only
			// when user-defined configurations are allowed). An admin or an unauthenticated caller
			// also clears the system printer list.
			if (printersList == null)
			{
				printersList = new List<PrinterInfo>();
			}

			// Each printer's value and client name are refreshed before the printers are split
			// into system and user-defined groups, so both saved lists hold the updated entries.
			foreach (PrinterInfo printerInfo in printersList)
			{
				printerInfo.UpdateValueAndClientName();
			}
			
			// The current admin settings are loaded once here. The same object gets the new lists
			// and is saved at the end.
			AdminSettings currentSettings = new AdminSettingsFactory().CurrentSettings;
			bool authenticationRequired = currentSettings.AuthenticationType != AuthenticationType.NoAuthentication;

			User user = null;
			UserProvider provider = new UserProvider();
			
			// From here on, when authentication is required, user is never null, because a missing
			// user returns Success = false right away. The later IsAdmin call depends on that.
			if (authenticationRequired)
			{
				user = provider.CurrentUser;
				if (user == null)
				{
                    Log.Error("Failed to find current user. Unable to save printers list.");
                    return Json(new { Success = false }, JsonRequestBehavior.AllowGet);
				}
			}
			
			List<PrinterInfo> systemPrinters = new List<PrinterInfo>();
			List<PrinterInfo> userPrinters = new List<PrinterInfo>();
			
			if (IncludeUserPrinters)
			{
				if (authenticationRequired)
				{
					// The user's printer name list is replaced with a new empty list rather than
					// appended to, so names of printers no longer sent by the client are dropped.
					currentSettings.UserPrinterConfigurationNames[user.UserId] = new List<string>();
				}
			}

			foreach (PrinterInfo printerInfo in printersList)
			{
				if (printerInfo.UserDefined)
				{
					userPrinters.Add(printerInfo);
					
					// Each display name is added to the user's list at most once. For example,
					// user-defined printers named "Label", "Label" and "Tag" give the names
					// "Label" and "Tag", while userPrinters still holds all three entries.
					if (IncludeUserPrinters && authenticationRequired)
					{
						// Add the printer name to the user specific printers list
						if (!currentSettings.UserPrinterConfigurationNames[user.UserId].Contains(printerInfo.DisplayName))
						{
							currentSettings.UserPrinterConfigurationNames[user.UserId].Add(printerInfo.DisplayName);
						}
					}
				}
				else
				{
					systemPrinters.Add(printerInfo);
				}
			}
			
			// The system printer list is replaced only when there is no authentication or the
			// caller is an admin. For any other signed-in user the system printers sent by the
			// client are discarded.
			if (!authenticationRequired || user.IsAdmin())
			{
				currentSettings.PrintersList = systemPrinters;
			}
			
			if (IncludeUserPrinters)
			{
				if (authenticationRequired && user != null)
				{
					if (currentSettings.AllowUserDefinedPrinterConfigurations)
					{
						// The user's printer list is stored only when admins allow user-defined
						// printer configurations, even though the name list above was already
						// rebuilt.
						user.Settings.UserPrintersList = userPrinters;
					}					
				}
			}
			
			// Starts as true, so with no authentication only the admin settings save decides the
			// result.
			bool userSuccess = true;
			
			if (authenticationRequired && user != null)
			{
				string settingsXML = user.Settings.ExportToXML();
				userSuccess = provider.SaveCurrentUserSettings(settingsXML, user.UserName);
				if (!userSuccess)
				{
                    Log.Error("Failed to save user printers list for user {0}", user.UserName);
				}
			}
			
			// Admin settings are saved on every non-demo call, including when PrintersList was
			// left unchanged, because the user printer name dictionary may have changed.
			bool adminSettingsSuccess = new AdminSettingsFactory().Save(currentSettings);
			if (!adminSettingsSuccess)
			{
                Log.Error("Failed to save administrative printers list");
			}
			
            // Success is true only if every attempted save succeeded. For example, a good user
            // save and a failed admin save give Success = false. AllowGet lets the JSON be
            // returned to GET requests too.
            return Json(new { Success = (userSuccess && adminSettingsSuccess) }, JsonRequestBehavior.AllowGet);
		}
        
        #endregion

        #region Data Entry

        #region HTML Editor

        /// <summary>
        /// Invokes the loading of their word proccesor control
        /// </summary>
        /// <param name="controlID"></param>
        /// <returns></returns>
        public ActionResult DataEntryHtmlEditorCallback(string controlID)
        {
            // Callback that renders the word-processor HTML editor partial. The serialized control
            // state is read from Request.Params, so it may come from the form or the query string.
            if (Request.Params["PRINTPORTAL_HTML_EDITOR_MODELSTATE"] != null &&
                !String.IsNullOrEmpty(Request.Params["PRINTPORTAL_HTML_EDITOR_MODELSTATE"]))
            {
                string modelState = Request.Params["PRINTPORTAL_HTML_EDITOR_MODELSTATE"];

                JavaScriptSerializer serializer = new JavaScriptSerializer();
                // The JSON state is turned back into a word-processor control.
                // ConvertPropertiesExpandoAfterDeserialization must run right after, before the
                // control is used.
                DataEntryWordProcessorInputControl wordProcessorControl = serializer.Deserialize<DataEntryWordProcessorInputControl>(modelState);
                wordProcessorControl.ConvertPropertiesExpandoAfterDeserialization();
                // The view reads the control from ViewBag rather than from a model argument.
                ViewBag.WordProcessorModelState = wordProcessorControl;

                Log.Trace("HTML editor callback for {0}", controlID);
            }
            else
            {
                Log.Error("HTML editor callback for {0}, but model state could not be found", controlID);
            }

            // The editor partial is rendered whether or not state was found. With no state,
            // ViewBag.WordProcessorModelState is simply not set.
            return PartialView("~/Areas/PrintPortal/Views/Print/DataEntry/DataEntryWordProcessorHtmlEditorPartialView.cshtml");
        }

        /// <summary>
        /// Handles image upload for the word processor control
        /// </summary>
        /// <param name="controlID"></param>
        /// <returns></returns>
        public ActionResult DataEntryHtmlEditorImageUploadCallback(string controlID)
        {
            // In demo mode uploads are ignored. Like every path of this method, it returns null
            // and leaves the response to the upload extension.
            if (ServerSettings.DemoMode)
            {
                return null;
            }

            // Only common image extensions are accepted, with a size limit of 4,000,000 bytes.
            UploadControlValidationSettings settings = new UploadControlValidationSettings
            {
                AllowedFileExtensions = new string[] { ".jpg", ".jpeg", ".jpe", ".gif", ".png" },
                MaxFileSize = 4000000
            };

            // The state key is built from the control ID. For example, controlID "ctl3" reads the
            // form field "WordProcessor_ctl3_modelState", and the upload itself is read under the
            // name "WordProcessor_ctl3".
            string serverDataKey = "WordProcessor_" + controlID + "_modelState";

            try
            {
                if (Request.Form[serverDataKey] != null && !String.IsNullOrEmpty(Request.Form[serverDataKey]))
                {
                    string modelState = Request.Form[serverDataKey];

                    JavaScriptSerializer serializer = new JavaScriptSerializer();
                    DataEntryWordProcessorInputControl wordProcessorControl = serializer.Deserialize<DataEntryWordProcessorInputControl>(modelState);
                    wordProcessorControl.ConvertPropertiesExpandoAfterDeserialization();

                    // The control's temporary folder is created if needed before SaveUploadedFile
                    // writes into the control's relative temporary path.
                    if (!Directory.Exists(wordProcessorControl.TempFilesPath))
                    {
                        Directory.CreateDirectory(wordProcessorControl.TempFilesPath);
                    }

                    HtmlEditorExtension.SaveUploadedFile("WordProcessor_" + controlID, settings, wordProcessorControl.GetRelativeTempPath());
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex, "Failed to upload image for word processor control {0}", controlID);
            }

            // Failures are only logged. The caller gets the same null result for success, failure
            // and a missing state field.
            return null;
        }

        #endregion

        #region Image Capture

        /// <summary>
        /// Handles image upload for the image capture control
        /// </summary>
        /// <param name="controlID"></param>
        /// <returns></returns>
        public ActionResult DataEntryImageCaptureUploadCallback(string controlID)
        {
            // Handles an image-capture upload in the same way as the HTML editor upload. The file
            // itself is processed in ImageCaptureFileUploadCompleteEventHandler.
            if (ServerSettings.DemoMode)
            {
                return null;
            }

            UploadControlValidationSettings settings = new UploadControlValidationSettings()
            {
                MaxFileSize = 4000000
            };

            // Requests whose user agent contains the Android application marker get no extension
            // filter; the handler later names their file as .jpg. All other clients are limited to
            // jpg, jpeg, jpe, gif and png. The 4,000,000-byte limit applies to both.
            if (!Request.UserAgent.ToLowerInvariant().Contains(WebPrintServiceSupport.ANDROID_APPLICATION_USERAGENT_ID))
            {
                settings.AllowedFileExtensions = new string[] { ".jpg", ".jpeg", ".jpe", ".gif", ".png" };
            }

            // For example, controlID "cam1" reads the state from the form field
            // "ImageCapture_cam1_modelState".
            string serverDataKey = "ImageCapture_" + controlID + "_modelState";

            try
            {
                if (Request.Form[serverDataKey] != null && !String.IsNullOrEmpty(Request.Form[serverDataKey]))
                {
                    string modelState = Request.Form[serverDataKey];

                    JavaScriptSerializer serializer = new JavaScriptSerializer();
                    DataEntryImageCaptureControl imageCaptureControl = serializer.Deserialize<DataEntryImageCaptureControl>(modelState);
                    imageCaptureControl.ConvertPropertiesExpandoAfterDeserialization();

                    // The handler has no parameter for the control, so it is passed through this
                    // instance field. The field must be set before GetUploadedFiles, which invokes
                    // the handler.
                    _captureControl = imageCaptureControl;

                    // The upload extension validates the file against the settings and then calls
                    // the completion handler with the result.
                    UploadControlExtension.GetUploadedFiles("ImageCapture_" + controlID, settings, ImageCaptureFileUploadCompleteEventHandler);
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex, "Failed to upload image for image capture control {0}", controlID);
            }

            return null;
        }

        /// <summary>
        /// Holds the image-capture control for the current upload, between
        /// DataEntryImageCaptureUploadCallback and the completion handler. It is null until an
        /// upload with valid state is processed on this controller instance.
        /// </summary>
        Seagull.Web.BarTender.PrintPortal.DataEntry.DataEntryImageCaptureControl _captureControl;

        /// <summary>
        /// Does any needed processing when a new image for a capture control is uploaded
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void ImageCaptureFileUploadCompleteEventHandler(object sender, FileUploadCompleteEventArgs e)
        {
            // Saves the uploaded capture image, updates the control's paths and crop state,
            // optionally runs face-detection cropping, and sends the control back to the client as
            // JSON in CallbackData.
            Seagull.Web.BarTender.PrintPortal.DataEntry.DataEntryImageCaptureControl captureControl = _captureControl;

            // With an invalid upload or no control set, the handler leaves CallbackData unset, so
            // the client gets only the upload control's own error.
            if (!e.IsValid || _captureControl == null)
            {
                // Return immediately if the upload is not valid, keeping the error message for the UploadControl to handle natively.
                return;
            }

            // Successfull upload initiate a call to the server to update the capture control.
            bool successfullyUploadedImage = true;

            // One fixed name per control ID, so a later upload for the same control replaces the
            // earlier file (SaveAs is called with overwrite set to true). For example, control ID
            // 7 with an upload named photo.png gives "imagecapture-original-7.png".
            string fileName = String.Format("imagecapture-original-{0}", captureControl.ID.ToString());

            // Android application uploads always get a .jpg name, whatever the uploaded file name
            // says. Other clients keep the extension of the uploaded file.
            if (Request.UserAgent.ToLowerInvariant().Contains(WebPrintServiceSupport.ANDROID_APPLICATION_USERAGENT_ID))
            {
                // Always use jpeg
                fileName += ".jpg";
            }
            else
            {
                fileName += Path.GetExtension(e.UploadedFile.FileName);
            }

            // The image is saved in the control's own temporary folder, which is created below if
            // it does not exist.
            string uploadedImagePath = Path.Combine(captureControl.TempFilesPath, fileName);

            try
            {
                if (!Directory.Exists(captureControl.TempFilesPath))
                {
                    Directory.CreateDirectory(captureControl.TempFilesPath);
                }

                // A save failure marks the upload invalid with a user-facing message. The handler
                // still goes on to clear the paths and crop values and return the control as JSON.
                e.UploadedFile.SaveAs(uploadedImagePath, true);

                Log.Info("Uploaded image {0} successfully saved", uploadedImagePath);
            }
            catch (Exception ex)
            {
                Log.Exception(ex, "Failed to save image for image capture control {0}", captureControl.ID);
                e.IsValid = false;
                e.ErrorText = "An error occurred while saving the image. Please try again.";
                successfullyUploadedImage = false;
            }

            if (successfullyUploadedImage)
            {
                // Converts the absolute file path into an app-relative URL. For example, a site
                // root of "D:\site\" is trimmed to "D:\site", so
                // "D:\site\Temp\imagecapture-original-7.jpg" becomes
                // "~\Temp\imagecapture-original-7.jpg" and then
                // "~/Temp/imagecapture-original-7.jpg".
                string serverRoot = HttpContext.Server.MapPath("~").TrimEnd(new char[] { '/' });
                serverRoot = serverRoot.TrimEnd(new char[] { '\\' });
                string relativePath = uploadedImagePath.Replace(serverRoot, "~");
                relativePath = relativePath.Replace('\\', '/');

                captureControl.ImagePath = relativePath;
            }
            else
            {
                captureControl.ImagePath = String.Empty;
            }

            if (successfullyUploadedImage)
            {
                // EXIF orientation is handled only for paths ending in jpg or jpeg, in any letter
                // case. PNG and GIF files are left as saved.
                if (uploadedImagePath.EndsWith("jpg", true, CultureInfo.InvariantCulture) || uploadedImagePath.EndsWith("jpeg", true, CultureInfo.InvariantCulture))
                {
                    captureControl.HandleEXIFOrientation();
                }
            }

            // Any earlier crop is discarded on every upload, failed ones included, so the new
            // image starts uncropped.
            captureControl.CroppedImagePath = String.Empty;
            captureControl.CropX = 0;
            captureControl.CropY = 0;
            captureControl.CropWidth = 0;
            captureControl.CropHeight = 0;

            // Face-detection cropping runs only after the crop fields were reset, so its result is
            // the only crop on the new image.
            if (successfullyUploadedImage && captureControl.EnableFaceDetection)
            {
                captureControl.DoAutomaticFaceDetectionCrop();
            }

            // The client receives the updated control, including ImagePath and any crop, as JSON
            // in the upload callback data.
            e.CallbackData = captureControl.ExportToJson();
        }

        /// <summary>
        /// Gets updated image capture HTML after doing some stuff
        /// </summary>
        /// <param name="control"></param>
        /// <returns></returns>
        public ActionResult GetImageCaptureControlAfterCallback(Seagull.Web.BarTender.PrintPortal.DataEntry.DataEntryImageCaptureControl control)
        {            
            // Re-renders an image-capture control posted from the client. BackColor is rebuilt
            // from the separate A, R, G and B fields, or set to Transparent when BackColorAuto is
            // set.
            control.BackColor = control.BackColorAuto ? Color.Transparent : Color.FromArgb(control.BackColorA, control.BackColorR, control.BackColorG, control.BackColorB);
            Log.Trace("Image capture control {0} callback", control.ID);
            return PartialView("~/Areas/PrintPortal/Views/Print/DataEntry/DataEntryImageCaptureControlPartialView.cshtml", control);
        }

        /// <summary>
        /// Processes a crop request
        /// </summary>
        /// <param name="control"></param>
        /// <returns></returns>
        public ActionResult CropImageCapture(Seagull.Web.BarTender.PrintPortal.DataEntry.DataEntryImageCaptureControl control)
        {
            control.BackColor = control.BackColorAuto ? Color.Transparent : Color.FromArgb(control.BackColorA, control.BackColorR, control.BackColorG, control.BackColorB); 
            bool success = true;

            Log.Trace("Cropping image capture control {0}. X={1},Y={2},Width={3},Height={4}", control.ID, control.CropX, control.CropY, control.CropWidth, control.CropHeight);

            // The crop runs only when both width and height are non-zero. Otherwise the control is
            // rendered back as posted.
            if (control.CropWidth == 0 || control.CropHeight == 0)
            {
                success = false;
            }

            if (success)
            {
                // The rectangle is built directly from the posted CropX, CropY, CropWidth and
                // CropHeight. For example, 10, 20, 100, 50 selects a 100×50 area whose top-left
                // corner is at (10, 20).
                Rectangle cropRectangle = new Rectangle(control.CropX, control.CropY, control.CropWidth, control.CropHeight);
                control.Crop(cropRectangle);
            }

            return PartialView("~/Areas/PrintPortal/Views/Print/DataEntry/DataEntryImageCaptureControlPartialView.cshtml", control);
        }

        #endregion

        #region Record Picker

        /// <summary>
        /// Record picker callback. Request validation is turned off so the JSON model state can
        /// arrive in the form unchanged. The state comes from the form or, failing that, from the
        /// copy kept in session by the previous call.
        /// </summary>
        [ValidateInput(false)]
        public ActionResult DataEntryRecordPickerCallback(string controlID)
        {
            try
            {
                // A form value wins over session. Session is used only when the form field is
                // empty or missing.
                string modelState = GetRequestFormValue("PRINTPORTAL_RECORD_PICKER_MODELSTATE", string.Empty);
                if (String.IsNullOrEmpty(modelState) && Session["PRINTPORTAL_RECORD_PICKER_MODELSTATE"] != null)
                {
                    modelState = (string)Session["PRINTPORTAL_RECORD_PICKER_MODELSTATE"];
                }

                if (String.IsNullOrEmpty(modelState))
                {
                    Log.Error("Record picker callback. Failed to rebuild model state as no form value or session data was available.");
                    return null;
                }
                
                // The model state is checked before deserialization, because TypeNameHandling.All
                // below makes the serializer create whatever type each "$type" property names.
                // ContainsOnlyKnownTypeNames limits those to the types IsKnownType accepts.
                if (!ContainsOnlyKnownTypeNames(modelState))
                {
                    Log.Error("Record picker callback. Model state for control ID {0} names an unexpected type.", controlID);
                    return null;
                }

                Newtonsoft.Json.JsonSerializerSettings settings = new Newtonsoft.Json.JsonSerializerSettings();
                // All type names written into the state must be honored so the control's nested
                // members come back as their concrete types.
                settings.TypeNameHandling = Newtonsoft.Json.TypeNameHandling.All;

                DataEntryRecordPickerControl recordPickerControl = Newtonsoft.Json.JsonConvert.DeserializeObject<DataEntryRecordPickerControl>(modelState, settings);
                recordPickerControl.ConvertPropertiesExpandoAfterDeserialization();

                // Query prompt values
                string queryPromptValuesJSON = GetRequestFormValue("PRINTPORTAL_RECORD_PICKER_QUERYPROMPT_VALUES", string.Empty);
                // Query prompt values follow the same rule: the form value first, then the session
                // copy. A null result from deserializing leaves the control's own values in place.
                if (string.IsNullOrEmpty(queryPromptValuesJSON) && Session["PRINTPORTAL_RECORD_PICKER_QUERYPROMPT_VALUES"] != null)
                {
                    queryPromptValuesJSON = (string)Session["PRINTPORTAL_RECORD_PICKER_QUERYPROMPT_VALUES"];
                }
                if (!string.IsNullOrEmpty(queryPromptValuesJSON))
                {
                    Dictionary<string, string> queryPromptValues = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, string>>(queryPromptValuesJSON);
                    if (queryPromptValues != null)
                    {
                        recordPickerControl.QueryPromptValues = queryPromptValues;
                    }
                }
                
                // The record set is initialized only after the query prompt values are assigned,
                // so the query uses them.
                recordPickerControl.InitializeRecordSet();
                
                // An empty command string is passed when no context menu item was clicked.
                recordPickerControl.HandleContextMenuItemClick(GetRequestFormValue("PRINTPORTAL_RECORD_PICKER_CONTEXT_MENU_COMMAND", string.Empty));

                // Both values are written back to session after a successful rebuild, so a later
                // callback without form values can use them. An empty prompt string is stored too.
                Session["PRINTPORTAL_RECORD_PICKER_MODELSTATE"] = modelState;
                Session["PRINTPORTAL_RECORD_PICKER_QUERYPROMPT_VALUES"] = queryPromptValuesJSON;

                string fromCallbackPanel = GetRequestFormValue("PRINTPORTAL_RECORD_PICKER_FROM_CALLBACK_PANEL", string.Empty);

                // "true" is compared case-insensitively. Any other value, including a missing
                // field (read as empty), renders the full control partial instead of the callback
                // panel.
                if (fromCallbackPanel.ToLowerInvariant() == "true")
                {
                    return PartialView("~/Areas/PrintPortal/Views/Print/DataEntry/DataEntryRecordPickerControlCallbackPanelPartialView.cshtml", recordPickerControl);
                }
                else
                {
                    return PartialView("~/Areas/PrintPortal/Views/Print/DataEntry/DataEntryRecordPickerControlPartialView.cshtml", recordPickerControl);
                }
            }
            catch (Exception ex)
            {
                // Any exception, including invalid JSON or a failed type check inside the
                // deserializer, is logged, and the method returns null.
                Log.Exception(ex, "Failed to process record picker control callback for control ID {0}", controlID);
            }

            return null;
        }  

        #endregion

		/// <summary>
		/// Runs an interactive BarTender update to get the current values of database-bound
		/// data-entry controls. It returns them as JSON Key/Value pairs, or Success = false when
		/// nothing can be returned.
		/// </summary>
		[HttpPost]
        [ValidateInput(false)]
        public ActionResult DataEntryUpdateDatabaseBoundValues(PrintData printData)
		{
            Log.Trace("Entering DataEntryUpdateDatabaseBoundValues on server.");

			if (printData == null)
			{
				Log.Error("Print data is null.");
                return Json(new { Success = false }, JsonRequestBehavior.AllowGet);
			}
			
            // Make sure print data is all set up ready to go
            Log.Trace("Beginning initialization of print data.");
			printData.Initialize();
            Log.Trace("Done initialization of print data.");

			if (!printData.IsValid)
            {
                Log.Trace("Print data is not valid.");
                return Json(new { Success = false }, JsonRequestBehavior.AllowGet);
			}

			// Update query values
            printData.DeserializeQueryStringDataEntryValues();
            printData.DeserializeQueryPromptValues(Request.Params["PRINTPORTAL_DATAENTRY_QUERYPROMPT_VALUES"]);

			// Printing
			if (printData.DoPrint || printData.DoPrintPreview)
			{
				// Perform an interactive update
                XmlPrintTask printTask = new XmlPrintTask(printData);
				// With DoInteractiveUpdate set, the task is expected to return data-entry control
				// values in DataEntryResponse. They are read from there below.
				printTask.DoInteractiveUpdate = true;
				XMLTaskResponse printResult = printTask.ExecuteRequest();
				
				if (printResult.DataEntryResponse != null && printResult.DataEntryResponse.DataEntryControls != null)
				{					
					// For example, two controls with IDs "A" and "B" give Values = [{Key: "A",
					// Value: ...}, {Key: "B", Value: ...}].
					List<object> responseValues = new List<object>();
					
					foreach (DataEntryControl dataEntryControl in printResult.DataEntryResponse.DataEntryControls)
					{
                        responseValues.Add(new { Key = dataEntryControl.ID, Value = dataEntryControl.Value });
					}
					
					return Json(new { Success = true, Values = responseValues }, JsonRequestBehavior.AllowGet);
				}
			}
			
			// Reached when neither DoPrint nor DoPrintPreview is set, or when the response has no
			// data-entry controls.
			return Json(new { Success = false }, JsonRequestBehavior.AllowGet);
		}

        #endregion

        #region Zatar

        /// <summary>
        /// Sees if Zatar credentials are valid
        /// </summary>
        /// <param name="authenticationInformation"></param>
        /// <returns></returns>
        [HttpPost]
        public ActionResult ValidateZatarAccount(ZatarAuthenticationInformation authenticationInformation)
        {
            // Signs in to Zatar with an email and password. On success it returns the
            // authentication token and resource ID, which GetZatarWorlds and GetZatarPrinters take
            // instead of credentials. Every response has the same four fields; they are empty on
            // failure.
            if (authenticationInformation == null || String.IsNullOrEmpty(authenticationInformation.ZatarEmail) || String.IsNullOrEmpty(authenticationInformation.ZatarPassword))
            {
                return Json(new { Success = false, ErrorMessage = Properties.Resources.ZatarNoAuthenticationError, AuthenticationToken = string.Empty, AuthenticationTokenResourceID = string.Empty }, JsonRequestBehavior.AllowGet);
            }

            // Demo mode is checked only after the input check, so empty credentials report the
            // missing-authentication error even in demo mode.
            if (ServerSettings.DemoMode)
            {
                return Json(new { Success = false, ErrorMessage = Properties.Resources.ZatarDemoModeError, AuthenticationToken = string.Empty, AuthenticationTokenResourceID = string.Empty }, JsonRequestBehavior.AllowGet);
            }

            ZatarPrintingSupport zatarPrintingSupport = new ZatarPrintingSupport();

            // The token fields come from the support object's AuthenticationInformation, filled in
            // by a successful Authenticate.
            if (zatarPrintingSupport.Authenticate(authenticationInformation.ZatarEmail, authenticationInformation.ZatarPassword))
            {
                return Json(new { Success = true, ErrorMessage = string.Empty, AuthenticationToken = zatarPrintingSupport.AuthenticationInformation.AuthenticationToken, AuthenticationTokenResourceID = zatarPrintingSupport.AuthenticationInformation.AuthenticationTokenResourceID }, JsonRequestBehavior.AllowGet); 	
            }
            
            // On failure, the last failure time of this session is looked up. If it was under 3
            // minutes ago, the request thread is held for 15 seconds before answering. For
            // example, a second failure 2 minutes after the first waits 15 seconds; one 4 minutes
            // later does not.
            DateTime lastFailedAttempt;
            if (_lastFailedZatarAuthenticationTimes.TryGetValue(Session.SessionID, out lastFailedAttempt))
            {
                if (DateTime.UtcNow.Subtract(lastFailedAttempt).TotalMinutes < 3)
                {
                    // to deter loop attack wait
                    System.Threading.Thread.Sleep(15000);
                }
            }

            // The failure time is recorded or overwritten after any wait. A session that keeps
            // failing within 3 minutes is therefore delayed on every attempt.
            _lastFailedZatarAuthenticationTimes.AddOrUpdate(Session.SessionID, DateTime.UtcNow, (key, value) => value = DateTime.UtcNow);

            return Json(new { Success = false, ErrorMessage = zatarPrintingSupport.ErrorMessage, AuthenticationToken = string.Empty, AuthenticationTokenResourceID = string.Empty }, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Last failed Zatar sign-in time for each session ID, in UTC. It is static, so all
        /// requests share it, and concurrent so parallel requests can update it. Entries are never
        /// removed here.
        /// </summary>
        private static ConcurrentDictionary<string, DateTime> _lastFailedZatarAuthenticationTimes = new ConcurrentDictionary<string, DateTime>();

        /// <summary>
        /// Gets worlds for a given Zatar Printer Cloud account
        /// </summary>
        /// <param name="authenticationInformation"></param>
        /// <returns></returns>
        [HttpPost]
        public ActionResult GetZatarWorlds(ZatarAuthenticationInformation authenticationInformation)
        {
            if (authenticationInformation == null || String.IsNullOrEmpty(authenticationInformation.AuthenticationToken) || String.IsNullOrEmpty(authenticationInformation.AuthenticationTokenResourceID))
            {
                return Json(new { Success = false, ErrorMessage = Properties.Resources.ZatarNoAuthenticationError }, JsonRequestBehavior.AllowGet);
            }

            // The support object is rebuilt from the token pair returned by ValidateZatarAccount.
            // IsValid must be checked before any call, and ErrorMessage explains a failure.
            ZatarPrintingSupport zatarPrintingSupport = ZatarPrintingSupport.FromAuthenticationCode(authenticationInformation.AuthenticationToken, authenticationInformation.AuthenticationTokenResourceID);

            if (!zatarPrintingSupport.IsValid)
            {
                return Json(new { Success = false, ErrorMessage = zatarPrintingSupport.ErrorMessage }, JsonRequestBehavior.AllowGet);	
            }

            List<ZatarWorld> worlds;

            // The worlds list is returned only when GetWorlds reports success. Otherwise the
            // support object's error message is sent.
            if (zatarPrintingSupport.GetWorlds(out worlds))
            {
                return Json(new { Success = true, ErrorMessage = string.Empty, Worlds = worlds }, JsonRequestBehavior.AllowGet); 
            }

            return Json(new { Success = false, ErrorMessage = zatarPrintingSupport.ErrorMessage }, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Gets printers registered to a world
        /// </summary>
        /// <param name="authenticationInformation"></param>
        /// <param name="worldID"></param>
        /// <returns></returns>
        [HttpPost]
        public ActionResult GetZatarPrinters(ZatarAuthenticationInformation authenticationInformation, string worldID)
        {
            if (authenticationInformation == null || String.IsNullOrEmpty(authenticationInformation.AuthenticationToken) || String.IsNullOrEmpty(authenticationInformation.AuthenticationTokenResourceID))
            {
                return Json(new { Success = false, ErrorMessage = Properties.Resources.ZatarNoAuthenticationError }, JsonRequestBehavior.AllowGet);
            }

            // A world ID is required in addition to the token pair, and is checked before any
            // contact with Zatar.
            if (string.IsNullOrEmpty(worldID))
            {
                return Json(new { Success = false, ErrorMessage = Properties.Resources.ZatarNoWorldError }, JsonRequestBehavior.AllowGet);
            }

            // Same rebuild-and-validate steps as GetZatarWorlds, then the printers of the given
            // world are listed.
            ZatarPrintingSupport zatarPrintingSupport = ZatarPrintingSupport.FromAuthenticationCode(authenticationInformation.AuthenticationToken, authenticationInformation.AuthenticationTokenResourceID);

            if (!zatarPrintingSupport.IsValid)
            {
                return Json(new { Success = false, ErrorMessage = zatarPrintingSupport.ErrorMessage }, JsonRequestBehavior.AllowGet);	
            }

            List<ZatarPrinter> printers;

            if (zatarPrintingSupport.GetPrinters(worldID, out printers))
            {
                return Json(new { Success = true, ErrorMessage = string.Empty, Printers = printers }, JsonRequestBehavior.AllowGet); 
            }

            return Json(new { Success = false, ErrorMessage = zatarPrintingSupport.ErrorMessage }, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Adds a Zatar printer configuration
        /// </summary>
        /// <param name="printerConfiguration"></param>
        /// <returns></returns>
        [HttpPost]
        public ActionResult UpdateZatarPrinterConfiguration(ZatarPrinterConfiguration printerConfiguration)
        {
            if (printerConfiguration == null)
            {
                return Json(new { Success = false, ErrorMessage = Properties.Resources.ZatarNoConfigurationError }, JsonRequestBehavior.AllowGet);	
            }

            if (ServerSettings.DemoMode)
            {
                return Json(new { Success = false, ErrorMessage = Properties.Resources.ZatarDemoModeError }, JsonRequestBehavior.AllowGet);
            }

            // A configuration posted without an ID gets a new one, so it is added. One with an
            // existing ID replaces the stored entry of that ID.
            if (printerConfiguration.PrinterConfigurationID == Guid.Empty)
            {
                printerConfiguration.PrinterConfigurationID = Guid.NewGuid();
            }
            
            AdminSettingsFactory adminSettingsFactory = new AdminSettingsFactory();
            AdminSettings adminSettings = adminSettingsFactory.CurrentSettings;
            // Authentication decides whose settings may change: with no authentication the user
            // stays null, and only shared (non-user-specific) configurations can be saved.
            bool usingAuthentication = adminSettings.AuthenticationType != AuthenticationType.NoAuthentication;

            UserProvider provider = new UserProvider();
            User currentUser = usingAuthentication ? provider.CurrentUser : null;
            // After this check, currentUser is non-null whenever authentication is used. The
            // IsAdmin call below depends on that.
            if (usingAuthentication && currentUser == null)
            {
                Log.Error("Failed to find current user. Unable to save Zatar printer configuration.");
                return Json(new { Success = false, ErrorMessage = Properties.Resources.ErrorCannotFindCurrentUserSettings }, JsonRequestBehavior.AllowGet);
            }

            // A user-specific configuration is saved only when authentication is in use and admins
            // allow user-defined configurations. Otherwise it falls through to the permission
            // error at the end, not to the shared branch.
            if (printerConfiguration.UserSpecific)
            {
                if (usingAuthentication && currentUser != null && adminSettings.AllowUserDefinedPrinterConfigurations)
                {
                    currentUser.Settings.ZatarPrinterConfigurations[printerConfiguration.PrinterConfigurationID] = printerConfiguration;
                    string settingsXML = currentUser.Settings.ExportToXML();
                    if (!provider.SaveCurrentUserSettings(settingsXML, currentUser.UserName))
                    {
                        Log.Error("Failed to save Zatar printer configuration for user {0}", currentUser.UserName);
                        return Json(new { Success = false, ErrorMessage = Properties.Resources.ZatarSavePrinterConfigError }, JsonRequestBehavior.AllowGet);	
                    }

                    return Json(new { Success = true, PrinterConfigurationID = printerConfiguration.PrinterConfigurationID }, JsonRequestBehavior.AllowGet);	
                }    
            }
            else if (!usingAuthentication || ( usingAuthentication && currentUser.IsAdmin()))
            {
                // Shared configurations are saved into the admin settings, and only when there is
                // no authentication or the caller is an admin.
                adminSettings.ZatarPrinterConfigurations[printerConfiguration.PrinterConfigurationID] = printerConfiguration;
                if (adminSettingsFactory.Save(adminSettings))
                {
                    return Json(new { Success = true, PrinterConfigurationID = printerConfiguration.PrinterConfigurationID }, JsonRequestBehavior.AllowGet);	  
                }

                Log.Error("Failed to save Zatar printer configuration");
                return Json(new { Success = false, ErrorMessage = Properties.Resources.ZatarSavePrinterConfigError }, JsonRequestBehavior.AllowGet);	
            }
            
            // Reached for a user-specific configuration that is not allowed, and for a shared one
            // from a signed-in non-admin.
            return Json(new { Success = false, ErrorMessage = Properties.Resources.ZatarErrorSavePermission }, JsonRequestBehavior.AllowGet);	
        }

        /// <summary>
        /// Gets the current status of a print job
        /// </summary>
        /// <param name="zatarPrinterConfigurationID"></param>
        /// <param name="btPrintJobGuid"></param>
        /// <param name="userDefinedPrinter"></param>
        /// <param name="zatarPrintJobID"></param>
        /// <returns></returns>
        [HttpPost]
        public ActionResult GetCurrentZatarPrintJobStatus(Guid zatarPrinterConfigurationID, Guid btPrintJobGuid, bool userDefinedPrinter, string zatarPrintJobID)
        {
            // Finds the stored printer configuration by ID, in the current user's settings or in
            // the admin settings. It then signs in with the stored credentials and returns the
            // latest status of a print job along with its full history.
            bool found = false;
            ZatarPrinterConfiguration printerConfiguration = null;

            AdminSettingsFactory adminSettingsFactory = new AdminSettingsFactory();
            AdminSettings adminSettings = adminSettingsFactory.CurrentSettings;
            bool usingAuthentication = adminSettings.AuthenticationType != AuthenticationType.NoAuthentication;

            if (userDefinedPrinter)
            {   
                UserProvider provider = new UserProvider();
                // With no authentication the user is null, so a user-defined configuration can
                // never be found and the call returns the not-found error.
                User currentUser = usingAuthentication ? provider.CurrentUser : null;

                if (currentUser != null && currentUser.Settings.ZatarPrinterConfigurations.ContainsKey(zatarPrinterConfigurationID))
                {
                    printerConfiguration = currentUser.Settings.ZatarPrinterConfigurations[zatarPrinterConfigurationID];
                    found = true;
                }
            }
            else
            {
                if (adminSettings.ZatarPrinterConfigurations.ContainsKey(zatarPrinterConfigurationID))
                {
                    printerConfiguration = adminSettings.ZatarPrinterConfigurations[zatarPrinterConfigurationID];
                    found = true;
                }                
            }

            if (!found)
            {
                return Json(new { Success = false, ErrorMessage = Properties.Resources.ZatarPrinterConfigurationNotFound }, JsonRequestBehavior.AllowGet);
            }

            // Unlike the other Zatar actions, this one signs in with the email and password stored
            // in the configuration, not with a client token.
            ZatarPrintingSupport zatarPrintingSupport = ZatarPrintingSupport.FromEmailAndPassword(printerConfiguration.ZatarEmailAddress, printerConfiguration.ZatarPassword);
            if (!zatarPrintingSupport.IsValid)
            {
                return Json(new { Success = false, ErrorMessage = Properties.Resources.ZatarAuthenticationError }, JsonRequestBehavior.AllowGet);
            }

            // The stored configuration is converted into the printer object the status query
            // needs.
            ZatarPrinter zatarPrinter = printerConfiguration.ExportToZatarPrinter();

            List<ZatarPrintJobStatus> printJobStatusHistory = zatarPrintingSupport.GetJobStatusHistory(zatarPrinter, btPrintJobGuid, zatarPrintJobID);

            if (printJobStatusHistory == null || printJobStatusHistory.Count == 0)
            {
                return Json(new { Success = false, ErrorMessage = Properties.Resources.ZatarNoPrintJobStatuses }, JsonRequestBehavior.AllowGet);
            }

            // The last entry of the history is treated as the latest status. For example, with
            // three statuses the one at index 2 decides IsError and IsFinal.
            ZatarPrintJobStatus latestStatus = printJobStatusHistory[printJobStatusHistory.Count - 1];

            // The latest status's user message goes out in the ErrorMessage field even on success.
            // The whole history is included for display.
            return Json(new { Success = true, ErrorMessage = latestStatus.UserMessage, IsError = latestStatus.IsError, IsFinal = latestStatus.IsFinalEvent, PrintJobStatusHistory = printJobStatusHistory }, JsonRequestBehavior.AllowGet);
        }

        #endregion

        #region Helper Methods
		
		/// <summary>
		/// Stores the user-facing error message in TempData for the error page, then redirects to
		/// the PrintPortal error page. The cancel URL is passed as url. Every branch returns that
		/// same redirect, and only the log messages differ.
		/// </summary>
		private ActionResult HandleInvalidPrintData(PrintData printData)
		{
            // The message is set before the redirect, so the error page reads it on the next
            // request. For null print data it is empty.
            TempData["ErrorMessage"] = printData == null ? string.Empty : printData.UserFacingErrorMessage;
            string cancelRedirectURL = GetCancelRedirectURL(printData);

			// Also reached when this method is called with print data that is valid, such as when
			// a document fails to load.
			if (printData == null || printData.IsValid)
			{
                Log.Error("Printing data is either null or valid");
                return RedirectToAction("Default", "Error", new { area = "PrintPortal", url = cancelRedirectURL });
			}

            Log.Error("Printing data is not valid. RootFolderName={0}, Relative Path={1}", printData.RootFolderName, printData.RelativePath);

			// Check if the parent path is valid
			if (printData.ContainingFolderRelativePathValid && !string.IsNullOrEmpty(printData.ContainingFolderRelativePath))
			{
				// The branches below follow the same order as GetCancelRedirectURL: parent folder,
				// then repository root, then the browse root.
				Log.Info("Parent path appears valid, redirecting to browse page. RootFolderName={0}. Parent path={1}", printData.RootFolderName, printData.ContainingFolderRelativePath);
                return RedirectToAction("Default", "Error", new { area = "PrintPortal", url = cancelRedirectURL });
			}
            
			if (printData.LibraryValid)
            {
                Log.Info("Repository id is valid but path is not. Redirecting to main browse page for repository {0}.", printData.RootFolderName);
                return RedirectToAction("Default", "Error", new { area = "PrintPortal", url = cancelRedirectURL });
			}
			
			Log.Error("Print data is not valid. redirecting to main browse page.");
            return RedirectToAction("Default", "Error", new { area = "PrintPortal", url = cancelRedirectURL });
		}

        /// <summary>
        /// Builds the browse URL used when leaving a print page. It picks the closest valid
        /// location: the containing folder, then the repository root, then the browse root.
        /// </summary>
        private string GetCancelRedirectURL(PrintData printData)
        {
            // For null print data the URL names no repository and no path, which points at the top
            // browse page.
            if (printData == null)
            {
                return this.Url.Action("Default", "Browse", new { area = "PrintPortal", rootFolderName = "", relativePath = "" });
            }

            // Check if the parent path is valid
            if (printData.ContainingFolderRelativePathValid && !string.IsNullOrEmpty(printData.ContainingFolderRelativePath))
            {
                // For example, a document under "Labels/Shipping" in repository "Main" whose
                // containing folder is valid gives Browse/Default with rootFolderName "Main" and
                // relativePath "Labels/Shipping".
                return this.Url.Action("Default", "Browse", new { area = "PrintPortal", rootFolderName = printData.RootFolderName, relativePath = printData.ContainingFolderRelativePath });
            }

            if (printData.LibraryValid)
            {
                return this.Url.Action("Default", "Browse", new { area = "PrintPortal", rootFolderName = printData.RootFolderName, relativePath = ""});
            }

            return this.Url.Action("Default", "Browse", new { area = "PrintPortal", rootFolderName = "", relativePath = ""});
        }

        /// <summary>
        /// Checks every "$type" property at any depth of a JSON document, and returns false at the
        /// first one whose value is not a string, cannot be resolved to a type, or is not accepted
        /// by IsKnownType.
        /// </summary>
        private static bool ContainsOnlyKnownTypeNames(string json)
        {
            // JToken.Parse throws on malformed JSON, and the record picker catches that. A
            // top-level value that is not an object or array, such as a bare string, has no
            // properties and is accepted.
            Newtonsoft.Json.Linq.JContainer root = Newtonsoft.Json.Linq.JToken.Parse(json) as Newtonsoft.Json.Linq.JContainer;
            if (root == null)
            {
                return true;
            }

            // DescendantsAndSelf walks the whole tree, so "$type" entries inside nested objects
            // and arrays are checked as well as the top level.
            foreach (Newtonsoft.Json.Linq.JProperty property in root.DescendantsAndSelf().OfType<Newtonsoft.Json.Linq.JProperty>().Where(p => p.Name == "$type"))
            {
                if (property.Value.Type != Newtonsoft.Json.Linq.JTokenType.String)
                {
                    return false;
                }

                // With throwOnError set to false, a name that does not resolve gives null instead
                // of an exception. A name without an assembly part resolves only to types of the
                // calling assembly or the core library.
                Type type = Type.GetType((string)property.Value, false);
                if (type == null || !IsKnownType(type))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Decides recursively whether a type may be created from record picker model state. Arrays
        /// and closed generic types are accepted only if every part is accepted.
        /// </summary>
        private static bool IsKnownType(Type type)
        {
            // For example, string[] is accepted because string is, and an array of any type that
            // is not accepted is refused.
            if (type.IsArray)
            {
                return IsKnownType(type.GetElementType());
            }

            // For example, List<string> is accepted: its definition List<> is in the core
            // library's System.Collections.Generic namespace, and its argument string is accepted.
            // A Dictionary<string, T> is refused if T is not accepted.
            if (type.IsGenericType && !type.IsGenericTypeDefinition)
            {
                return IsKnownType(type.GetGenericTypeDefinition()) && type.GetGenericArguments().All(IsKnownType);
            }

            // the record picker's own model state also names its column list and its properties' types
            if (type.Assembly == typeof(PrintController).Assembly || type.Assembly == typeof(DataEntryRecordPickerControl).Assembly ||
                type == typeof(System.Collections.Specialized.OrderedDictionary) || type == typeof(System.Dynamic.ExpandoObject))
            {
                return true;
            }

            // Other core-library types are accepted only if they are primitive, an enum, string,
            // decimal, DateTime, Guid, or in System.Collections.Generic. Types from any other
            // assembly are refused.
            return type.Assembly == typeof(object).Assembly &&
                (type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime) || type == typeof(Guid) || type.Namespace == "System.Collections.Generic");
        }

        /// <summary>
        /// Reads the show-extensions setting from a per-user cookie. Extensions are hidden only
        /// when the cookie exists and its showDocumentExtensions value is exactly "false".
        /// </summary>
        private bool ShowDocumentExtensions()
        {
            string user = new DocumentBrowseViewModel().CurrentUserName;
            // The user name is appended to the cookie name so each user keeps separate view
            // settings. For example, user "admin" reads "PrintPortal_View_settingsadmin", and no
            // user name reads "PrintPortal_View_settings".
            string cookieName = string.IsNullOrEmpty(user) ? "PrintPortal_View_settings" : "PrintPortal_View_settings" + user;
            if (Request.Cookies[cookieName] != null)
            {
                string showFileExtensions = Request.Cookies[cookieName]["showDocumentExtensions"];
                // The comparison is case-sensitive, so "False" or any other value leaves
                // extensions shown.
                if (showFileExtensions == "false")
                {
                    return false;
                }
            }
            return true;
        }
        #endregion

    }
}
