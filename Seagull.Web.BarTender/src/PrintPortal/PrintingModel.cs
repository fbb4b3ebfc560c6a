/*
 * Runs the print portal's printing, print-preview, PDF and thumbnail work for a single PrintData,
 * and keeps the outcome on the model for a controller to read. The constructor builds the printer
 * list and the thumbnail. Each print method (Print, ClientPrint, ZatarPrint, PrintPDF) changes the
 * print-to-file and license fields on the shared PrintData and runs an XmlPrintTask. It then
 * stores a PrintResponse and sets HasPrinted. PrintPreview and PrintPDF export pages into a new
 * folder under ~/Content/Cache/PrintPreview, and UpdatePreviewImage writes a per-session PNG under
 * ~/Content/Cache/Preview. Every cache path comes from HttpContext.Current, so these methods need
 * a live request.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Mvc;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using Seagull.IO.Zatar;
using Seagull.Services.PrintScheduler;
using Seagull.Web.BarTender.Database;
using Seagull.Web.BarTender.Properties;
using Seagull.Web.Client;

namespace Seagull.Web.BarTender.PrintPortal
{

    /// <summary>
    /// Model used to print report and provide controller with common methods for printing
    /// </summary>
    public class PrintingModel
    {
        /// <summary>
        /// Both are empty until UpdatePreviewImage runs. The absolute one is the PNG's disk path,
        /// and the relative one is the app URL to the same file with a random query value added.
        /// </summary>
        public string RelativePreviewFilename { get; private set; }
        public string AbsolutePreviewFilename { get; private set; }
        public PrintData PrintData { get; private set; }
        public PrinterManagerData PrinterManagerData { get; private set; }
        public ClientPrintModuleType ClientPrintType { get; private set; }
        public List<PrintPortalPrintMessage> DefaultMessages { get; private set; }
        /// <summary>
        /// Set to true by every path that stores a result, including most error paths. PrintPDF
        /// sets it back to false when the folder, export or merge step fails, so read it together
        /// with PrintResponse.
        /// </summary>
        public bool HasPrinted { get; private set; }
        public bool HasPrintPreviewed { get; private set; }
        /// <summary>
        /// Replaced as a whole by each print method. ZatarPrint and PrintPDF also change fields on
        /// it after building it, so it is only final once the method returns.
        /// </summary>
        public PrintResponse PrintResponse { get; private set; }
        public PrintPreviewResponse PrintPreviewResponse { get; private set; }

        /// <summary>
        /// Constructor to create printing model
        /// </summary>
        /// <param name="printData"></param>
        public PrintingModel(PrintData printData, ClientPrintModuleType clientPrintType, bool initalize)
        {
            // PrintData is used without a null check here and in every method except Print.
            PrintData = printData;
            ClientPrintType = clientPrintType;
            // The printer manager gets its settings, user ID and admin flag from PrintData, so
            // printData must be non-null before this line.
            PrinterManagerData = new PrinterManagerData(PrintData.AdminSettings, PrintData.UserSettings, PrintData.CurrentUserID, clientPrintType, PrintData.IsUserAdmin);

            DefaultMessages = new List<PrintPortalPrintMessage>();

            RelativePreviewFilename = string.Empty;
            AbsolutePreviewFilename = string.Empty;

            HasPrinted = false;
            HasPrintPreviewed = false;

            // DefaultMessages always starts with exactly one entry, built from a null argument.
            DefaultMessages.Add(new PrintPortalPrintMessage(null));

            // The thumbnail and the server printer and port list are built only when the caller
            // asks for it and PrintData reports itself valid. Otherwise both preview filenames
            // stay empty.
            if (initalize && PrintData.IsValid)
            {
                UpdatePreviewImage();
                PrinterManagerData.InitalizeServerPrintersAndPortsList();
            }
        }

        public void Print()
        {
            // Print is the only method that returns early on a null PrintData. It then stores no
            // response and leaves HasPrinted false.
            if (PrintData == null)
                return;

            // ClientPrint, ZatarPrint and PrintPDF set these three fields on the same PrintData,
            // so they are reset here. Without this, a server print after one of those would still
            // go to a cache file with their license.
            PrintData.PrintToFile = false;
            PrintData.PrintToFileName = string.Empty;
            PrintData.PrintLicense = string.Empty;        

            Log.Info("Printing {0} to printer {1}", PrintData.Filename, PrintData.SelectedPrinter.PrinterName);

            // The task takes its printer, copies and serial numbers from PrintData. The response
            // status is logged before the result is wrapped.
            XmlPrintTask xmlTask = new XmlPrintTask(PrintData);
            xmlTask.CloseDocumentAfterCompletion = PrintData.CloseDocumentAfterCompletion;
            XMLTaskResponse response = xmlTask.ExecuteRequest();

            Log.Info("Printed {0} to printer {1}. Status={2}. Copies={3}. SerialNumbers={4}", PrintData.Filename, PrintData.SelectedPrinter.PrinterName, response.Status.ToString(), PrintData.Copies, PrintData.SerialNumbers);

            HasPrinted = true;
            // The task and its raw response go into a PrintResponse tagged as a server print.
            // Callers read the result there, not from this method.
            PrintResponse = new PrintResponse(xmlTask, response, PrintResponse.PrintTypes.Server, PrintData.AdminSettings);
        }

        public void ClientPrint()
        {
            // Client printing renders to a file on the server instead of a device, using the
            // server printer named on the selected printer.
            PrintData.PrintToFile = true;
            // The output file is in ~/Content/Cache and is named by the MD5 of the document
            // filename. Every print of the same document therefore writes to the same path.
            PrintData.PrintToFileName = System.IO.Path.Combine(HttpContext.Current.Server.MapPath("~/Content/Cache/"), Utility.MD5Sum(PrintData.Filename));

            Log.Info("Client Printing {0} using server printer printer {1}", PrintData.Filename, PrintData.SelectedPrinter.ServerPrinterName);

            XmlPrintTask xmlTask = new XmlPrintTask(PrintData);
            xmlTask.CloseDocumentAfterCompletion = PrintData.CloseDocumentAfterCompletion;
            XMLTaskResponse response = xmlTask.ExecuteRequest();

            Log.Info("Client printing {0} using Server printer {1}. Status={2}. Copies={3}. SerialNumbers={4}", PrintData.Filename, PrintData.SelectedPrinter.ServerPrinterName, response.Status.ToString(), PrintData.Copies, PrintData.SerialNumbers);

            HasPrinted = true;
            PrintResponse = new PrintResponse(xmlTask, response, PrintResponse.PrintTypes.Client, PrintData.AdminSettings);
        }

        public void ZatarPrint()
        {
            // found is set only when a configuration is matched. zatarConfig is only used after
            // the found check below.
            bool found = false;
            ZatarPrinterConfiguration zatarConfig = null;
            
            Guid zatarGuid = Guid.Empty;
            // The selected printer's PortValue must parse as a non-empty GUID, which is the key
            // into both configuration dictionaries. A port value that does not parse goes straight
            // to the not-found error.
            if (Guid.TryParse(PrintData.SelectedPrinter.PortValue, out zatarGuid) && zatarGuid != Guid.Empty)
            {
                AdminSettingsFactory adminFactory = new AdminSettingsFactory();
                AdminSettings settings = adminFactory.CurrentSettings;
                // Settings are read fresh from AdminSettingsFactory here, not from
                // PrintData.AdminSettings. When authentication is off, no current user is loaded,
                // so a user-defined printer cannot be found.
                bool getUserSettings = settings.AuthenticationType != AuthenticationType.NoAuthentication;
                // A user-defined printer is looked up only in the current user's configurations.
                // Any other printer is looked up only in the admin configurations. There is no
                // fallback between the two.
                if (PrintData.SelectedPrinter.UserDefined)
                {
                    UserProvider userProvider = new UserProvider();
                    User user = getUserSettings ? userProvider.CurrentUser : null;
                    if (user != null && user.Settings.ZatarPrinterConfigurations.ContainsKey(zatarGuid))
                    {
                        zatarConfig = user.Settings.ZatarPrinterConfigurations[zatarGuid];
                        found = true;
                    }
                }
                else if (settings.ZatarPrinterConfigurations.ContainsKey(zatarGuid))
                {
                    zatarConfig = settings.ZatarPrinterConfigurations[zatarGuid];
                    found = true;
                }
            }

            // When no configuration is found, HasPrinted is still set and the response carries
            // only the resource error message. No print task runs.
            if (!found)
            {
                HasPrinted = true;
                PrintResponse = new PrintResponse(Resources.ZatarErrorCannotFindConfiguration);
                return;
            }
            
            // The job is rendered to the same MD5-named cache file that ClientPrint uses. It is
            // not sent to a local device.
            PrintData.PrintToFile = true;
            PrintData.PrintToFileName = System.IO.Path.Combine(
                HttpContext.Current.Server.MapPath("~/Content/Cache/"), 
                Utility.MD5Sum(PrintData.Filename)
            );

            // Create License
            License id = new License(false);
            // The license is created for the "Zatar" key and the server printer's model name. The
            // same pair is used in CheckLicenseAndDecrypt below to read the job the print task
            // returns.
            LicenseProperties lp = id.CreateLicense("Zatar", PrintData.SelectedPrinter.ServerPrinterModelName);
            PrintData.PrintLicense = lp.License;

            // Create print job
            Log.Info("Zatar Printing {0} using server printer printer {1}", PrintData.Filename, PrintData.SelectedPrinter.ServerPrinterName);

            XmlPrintTask xmlTask = new XmlPrintTask(PrintData);
            xmlTask.CloseDocumentAfterCompletion = PrintData.CloseDocumentAfterCompletion;
            XMLTaskResponse response = xmlTask.ExecuteRequest();
            
            Log.Info("Zatar printing {0} using Server printer {1}. Status={2}. Copies={3}. SerialNumbers={4}", PrintData.Filename, PrintData.SelectedPrinter.ServerPrinterName, response.Status.ToString(), PrintData.Copies, PrintData.SerialNumbers);

            HasPrinted = true;
            PrintResponse = new PrintResponse(xmlTask, response, PrintResponse.PrintTypes.Zatar, PrintData.AdminSettings);

            // Send job to Zatar Printer
            if (PrintResponse.Success && !PrintResponse.DataEntryRequired && !string.IsNullOrEmpty(PrintResponse.ClientPrintCode))
            {
                // The print code is decrypted only when the print succeeded, needs no data entry
                // and returned a non-empty ClientPrintCode. If any of these fails, the server
                // print response is kept and nothing is sent on.
                lp = id.CheckLicenseAndDecrypt("Zatar", PrintData.SelectedPrinter.ServerPrinterModelName, PrintResponse.ClientPrintCode);
                if (!lp.Success)
                {
                    PrintResponse = new PrintResponse(string.Format("{0} {1}", Resources.ZatarPrintError, Resources.ErrorPrintLicenseNotValid));
                    Log.Error("Cannot print to Zatar printer. License is not valid.", lp.ErrorMessage);
                    return;
                }

                // The decrypted bytes are read as UTF-8, and every CRLF pair is removed before the
                // text is sent as the job payload.
                string printCode = Encoding.UTF8.GetString(lp.DecryptedPrintCode);
                // Only the two-character "\r\n" pair is removed. A lone "\r" or "\n" stays in the
                // text.
                printCode = printCode.Replace("\r\n", string.Empty);

                // Need to remove license information
                PrintResponse.ClientPrintCode = string.Empty;


                // The stored account email and password are used for authentication on each print.
                // An invalid login replaces the response with an authentication error and ends the
                // method.
                ZatarPrintingSupport zatarPrinter = ZatarPrintingSupport.FromEmailAndPassword(zatarConfig.ZatarEmailAddress, zatarConfig.ZatarPassword);
                if (!zatarPrinter.IsValid)
                {
                    PrintResponse = new PrintResponse(string.Format("{0} {1}", Resources.ZatarAuthenticationError, zatarPrinter.ErrorMessage));
                    Log.Error("Failed to authenticate Zatar account. ", zatarPrinter.ErrorMessage);
                    return;
                }

                // The configuration exports its printer description, and the job goes out under
                // the print response's job GUID so the two can be matched.
                ZatarPrintResponse result = zatarPrinter.Print(zatarConfig.ExportToZatarPrinter(), PrintResponse.PrintJobGuid, printCode);
                if (result.Success)
                {
                    Log.Info("Successfully printed to Zatar printer {0}", zatarConfig.DeviceName);

                    // Add Custom status based on results
                    if (result.LastJobStatus != null)
                    {
                        // When the service returns a last job status, its message, error flag and
                        // job ID are copied onto the response so the page can show and track it.
                        PrintResponse.ZatarPrintJobInitialStatusMessage = result.LastJobStatus.UserMessage;
                        PrintResponse.ZatarPrintJobInitialStatusIsError = result.LastJobStatus.IsError;
                        PrintResponse.ZatarPrintJobStatusTrackingID = result.LastJobStatus.ZatarPrintJobID;
                    }
                    else
                    {
                        // When there is no status to track, an information message naming the
                        // device is put in front of the other messages instead.
                        ActionMessage message = new ActionMessage();
                        message.Category = "Zatar Printing";
                        message.ID = 10000;
                        message.Severity = ActionMessage.MessageSeverity.Information;
                        message.Text = String.Format(Resources.ZatarSuccessPrintNoStatusTrackingMessage, zatarConfig.DeviceName);
                        PrintResponse.PrependMessage(message);
                    }
                }
                else
                {
                    // A failed send replaces the whole response with an error. The earlier server
                    // print details and messages are dropped.
                    PrintResponse = new PrintResponse(string.Format("{0} {1}", Resources.ZatarPrintError, zatarPrinter.ErrorMessage));
                    Log.Error("Failed to print to Zatar printer. ", zatarPrinter.ErrorMessage);
                }
            }
        }

        public void PrintPreview()
        {
            // The source check is case-insensitive. A "pdf" source with PDF printing turned off by
            // the admin produces an error-only preview response, and HasPrintPreviewed is true.
            if (PrintData.SelectedPrinter.Source.ToLowerInvariant() == "pdf" && !PrintData.AdminSettings.AllowPDFPrinting)
            {
                HasPrintPreviewed = true;

                ActionMessage message = new ActionMessage();
                message.Category = Resources.BarTenderPrintPortal;
                message.ID = 10000;
                message.Severity = ActionMessage.MessageSeverity.Error;
                message.Text = Resources.PDFPrintDisabledMessage;

                PrintPreviewResponse = new PrintPreviewResponse(new List<ActionMessage>{ message });
                return;
            }

            // All previews share this root, and each call gets its own subfolder below it.
            string preview_path = HttpContext.Current.Server.MapPath(@"~/Content/Cache/PrintPreview/");

            if (!Directory.Exists(preview_path))
            {
                try
                {
                    Directory.CreateDirectory(preview_path);
                }
                catch(Exception ex)
                {
                    Log.Exception(ex, "Couldn't create print preview directory {0}.", preview_path);

                    // If the root folder cannot be created, HasPrintPreviewed is false and the
                    // response is built with no arguments.
                    HasPrintPreviewed = false;
                    PrintPreviewResponse = new PrintPreviewResponse();
                    return;
                }
            }

            // Old entries under the preview root are cleaned up before this call's own folder is
            // made.
            Utility.CleanupTempDirectory(preview_path, 60);

            //Create new folder with date stamp
            string folderName = Utility.FormatTempDirectoryPath();
            string path = Path.Combine(preview_path, folderName);

            Log.Trace("Creating print preview folder {0}", path);
            Directory.CreateDirectory(path);
            
            // Pages are exported as PNGs named by the %PageNumber% token. The DPI is chosen so
            // that one page fits inside a 600 by 440 pixel box, on a white background.
            XMLExportPreviewTask xmlTask = new XMLExportPreviewTask(PrintData, path, "%PageNumber%", "PNG", CalculatePrintPreviewDPIForPixelSize(new System.Drawing.Size(600, 440)), System.Drawing.Color.White);
            // Error messages from the export do not fail the task. Pages that render are still
            // listed, and the messages travel in the response.
            xmlTask.TreatErrorMessagesAsFailures = false;
            xmlTask.CloseDocumentAfterCompletion = PrintData.CloseDocumentAfterCompletion;

            Log.Trace("Generating print preview images for {0}. Max Pages ={1}", PrintData.Filename, PrintData.AdminSettings.MaxNumberOfPrintPreviewImages);
            XMLTaskResponse response = xmlTask.ExecuteRequest();
            Log.Trace("Done generating print preview images for {0}.", PrintData.Filename);

            // This is the digit count of the admin page limit, used for zero padding. For example,
            // a limit of 100 gives floor(2 + 1) = 3 digits.
            int maxDigits = (int)Math.Floor(Math.Log10(PrintData.AdminSettings.MaxNumberOfPrintPreviewImages) + 1);

            // numPages counts every file in the folder, including ones whose name does not parse
            // and is left as it is.
            int numPages = 0;
            foreach (var file in Directory.GetFiles(path))
            {
                numPages++;
                int pageNum = 0;
                // Only files whose whole name is an integer in the invariant culture are renamed.
                // This matches the bare %PageNumber% names the export writes.
                if (!Int32.TryParse(Path.GetFileName(file), System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out pageNum))
                {
                    Log.Info("Couldn't parse {0} into page number.", file);
                    continue;
                }

                // Page 7 with 3 digits becomes "007.png". Padding keeps the order the same whether
                // names are sorted as text or as numbers.
                string copyFile = pageNum.ToString(new string('0', maxDigits)) + ".png";
                File.Move(file, Path.Combine(path, copyFile));
            }

            // The response gets the app-relative folder path, not the disk path, so the page can
            // build image URLs from it.
            HasPrintPreviewed = true;
            PrintPreviewResponse = new PrintPreviewResponse(xmlTask, response, numPages, "~/Content/Cache/PrintPreview/" + folderName, PrintData.AdminSettings);
        }

        public void PrintPDF()
        {
            // The current handler must be an MvcHandler, or this cast throws. The UrlHelper is
            // used at the end to build the download link.
            MvcHandler handler = (MvcHandler)HttpContext.Current.Handler;
            UrlHelper url = new UrlHelper(handler.RequestContext);

            // Don't print
            if (!PrintData.AdminSettings.AllowPDFPrinting) 
            {
                // With PDF printing disabled, the response is error-only, tagged as a PDF print,
                // and HasPrinted is true.
                HasPrinted = true;

                ActionMessage disabledMessage = new ActionMessage();
                disabledMessage.Category = Resources.BarTenderPrintPortal;
                disabledMessage.ID = 10000;
                disabledMessage.Severity = ActionMessage.MessageSeverity.Error;
                disabledMessage.Text = Resources.PDFPrintDisabledMessage;

                PrintResponse = new PrintResponse(new List<ActionMessage>{ disabledMessage });
                PrintResponse.PrintType = PrintResponse.PrintTypes.PDF;
                return;
            }

            // The PDF reuses the print preview cache root and its cleanup. The per-page files and
            // the merged file share one new subfolder.
            string pdf_path = HttpContext.Current.Server.MapPath(@"~/Content/Cache/PrintPreview/");

            //Create new folder with date stamp
            if (!Directory.Exists(pdf_path))
            {
                try
                {
                    Directory.CreateDirectory(pdf_path);
                }
                catch(Exception ex)
                {
                    Log.Exception(ex, "Couldn't create print preview directory {0}.", pdf_path);

                    // A folder creation failure gives an empty PDF-typed response and leaves
                    // HasPrinted false.
                    HasPrinted = false;
                    PrintResponse = new PrintResponse();
                    PrintResponse.PrintType = PrintResponse.PrintTypes.PDF;
                    
                    return;
                }
            }

            Utility.CleanupTempDirectory(pdf_path, 60);

            string folderName = Utility.FormatTempDirectoryPath(); 
            string path = Path.Combine(pdf_path, folderName);
            
            Log.Trace("Creating PDF folder {0}", path);
            Directory.CreateDirectory(path);

            // Export PDF for page to temp directory
            XMLExportPreviewTask xmlTask = new XMLExportPreviewTask(PrintData, path, "%PageNumber%", "PDF", 1, System.Drawing.Color.Transparent);
            // Error messages do not fail the export by themselves. Only a status other than
            // succeeded stops the method below.
            xmlTask.TreatErrorMessagesAsFailures = false;
            xmlTask.CloseDocumentAfterCompletion = PrintData.CloseDocumentAfterCompletion;

            Log.Trace("Generating PDF for {0}.", PrintData.Filename);

            XMLTaskResponse response = xmlTask.ExecuteRequest();
            
            // An export that does not succeed leaves HasPrinted false and returns only the generic
            // PDF failure message.
            if (response.Status != ActionStatus.ActionSucceeded)
            {
                Log.Error("Failed to generate PDF for {0}", PrintData.Filename);

                HasPrinted = false;

                ActionMessage failureMessage = new ActionMessage();
                failureMessage.Category = Resources.BarTenderPrintPortal;
                failureMessage.ID = 10000;
                failureMessage.Severity = ActionMessage.MessageSeverity.Error;
                failureMessage.Text = Resources.PDFPrintFailureMessage;

                PrintResponse = new PrintResponse(new List<ActionMessage>{ failureMessage });
                
                return;
            }

            Log.Trace("Done generating PDF pages for {0}.", PrintData.Filename);

            // The export's messages are kept here and sent out with the final link message, so
            // warnings from page generation still reach the user.
            List<ActionMessage> allMessages = new List<ActionMessage>();
            foreach (var actionMessage in response.ActionMessages)
                allMessages.Add(actionMessage);

            // If the document needs data entry, no PDF is merged. The data-entry response is
            // returned, tagged as a print task, so the form can be filled in and the request sent
            // again.
            if (response.DataEntryResponse != null && response.DataEntryResponse.DataEntryRequired)
            {
                HasPrinted = true;
                // The data-entry response is marked as a print task here so the follow-up request
                // is treated as a print.
                response.DataEntryResponse.TaskType = TaskTypes.Print;
                this.PrintResponse = new PrintResponse(null, response, PrintResponse.PrintTypes.PDF, this.PrintData.AdminSettings);
                return;
            }
            
            // Concatenate PDF files
            Dictionary<int, string> filenameToPageMap = new Dictionary<int, string>();

            // pdf_count is the number of files in the folder. It sets the upper bound of the merge
            // loop, which looks up pages 1 to pdf_count in the map.
            int pdf_count = 0;
            foreach (var file in Directory.GetFiles(path))
            {
                pdf_count++;
                int pageNum = 0;
                // Only files whose whole name is an integer are mapped. If two files parse to the
                // same number, the later one wins.
                if (!Int32.TryParse(Path.GetFileName(file), System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out pageNum))
                {
                    Log.Info("Couldn't parse {0} into page number.", file);
                    continue;
                }

                // Page number to file path. Keys are expected to run from 1 to pdf_count without
                // gaps, because the merge loop reads each of them by index.
                filenameToPageMap[pageNum] = file;
            }

            string output_filename;
            try
            {
                // PdfSharp builds the merged document in memory. Page order comes from the loop
                // index, not from the order in which the directory lists the files.
                using (PdfDocument outputDocument = new PdfDocument())
                {
                    outputDocument.Info.Title = PrintData.DisplayName;

                    // Only the first page of each per-page file is imported, and empty files are
                    // skipped.
                    for (int i = 1; i <= pdf_count; i++)
                    {
                        // Import mode lets pages be copied into another document. Each input is
                        // disposed right after its page is added.
                        using (PdfDocument inputDocument = PdfReader.Open(filenameToPageMap[i], PdfDocumentOpenMode.Import))
                        {
                            if (inputDocument.Pages.Count > 0)
                            {
                                outputDocument.AddPage(inputDocument.Pages[0]);
                            }
                        }
                    }

                    // The merged file is named after the document's display name and saved next to
                    // the per-page files. The download link below points at this name.
                    output_filename = Path.Combine(path, PrintData.DisplayName + ".pdf");
                    outputDocument.Save(output_filename);

                    Log.Trace("Concatenated PDF pages for {0} into output document {1}", PrintData.Filename, output_filename);
                }
            }
            catch (Exception ex)
            {
                // Any error while opening, merging or saving, including a missing page key, ends
                // here with HasPrinted false and the generic failure message.
                Log.Exception(ex, "Failed to concatenate PDF pages into output document");

                HasPrinted = false;

                ActionMessage failureMessage = new ActionMessage();
                failureMessage.Category = Resources.BarTenderPrintPortal;
                failureMessage.ID = 10000;
                failureMessage.Severity = ActionMessage.MessageSeverity.Error;
                failureMessage.Text = Resources.PDFPrintFailureMessage;

                PrintResponse = new PrintResponse(new List<ActionMessage>{ failureMessage });

                return;
            }

            //Save document to file
            License id = new License(false);
            // The license is created for the document's current server printer, not the selected
            // printer, because the selected source is the PDF export.
            LicenseProperties lp = id.CreateLicense(PrintData.GetDocumentsCurrentServerPrinterName());
            string btwLicense = lp.License;

            // After the PDF is built, the document is also printed to the MD5-named cache file
            // with that license. The status of this print decides whether the link message is
            // shown as success or as failure.
            PrintData.PrintToFile = true;            
            PrintData.PrintLicense = btwLicense;
            PrintData.PrintToFileName =  System.IO.Path.Combine(HttpContext.Current.Server.MapPath("~/Content/Cache/"), Utility.MD5Sum(PrintData.Filename));

            // response now holds this print task's result. The export response above is no longer
            // needed.
            XmlPrintTask printTask = new XmlPrintTask(PrintData);
            printTask.CloseDocumentAfterCompletion = PrintData.CloseDocumentAfterCompletion;
            response = printTask.ExecuteRequest();

            // Generate a new PDF Link
            Guid link_id = Guid.NewGuid();
            // The virtual path uses the same folder name and display name as the saved file, so
            // the link points at the merged PDF.
            string virtualFilename = PrintData.DisplayName + ".pdf";
            string virtualPath = string.Format("~/Content/Cache/PrintPreview/{0}/{1}", folderName, virtualFilename);

            // The success resource is formatted with an opening anchor as {0} and "</a>" as {1}.
            // The anchor has a new GUID id, the content URL, a new-tab target and a download
            // attribute with the file name.
            string success_text = string.Format(Resources.PDFPrintSuccessMessage,
                "<a id=\"" + link_id.ToString() + "\" href=\"" + url.Content(virtualPath) + "\" target=\"_blank\" type=\"application/octet-stream\" download=\"" + virtualFilename + "\" >",
                "</a>"
            );

            ActionMessage message = new ActionMessage();
            message.Category = Resources.BarTenderPrintPortal;
            message.ID = 10000;
            // Severity and text both follow the print status. On failure, the generic failure
            // message replaces the link text.
            message.Severity = response.Status == ActionStatus.ActionSucceeded ? ActionMessage.MessageSeverity.Information : ActionMessage.MessageSeverity.Error;
            message.Text = response.Status == ActionStatus.ActionSucceeded ? success_text : Resources.PDFPrintFailureMessage;

            allMessages.Add(message);        

            // Return results
            HasPrinted = true;
            // This overload takes the gathered message list, which holds the export messages and
            // the link message.
            PrintResponse = new PrintResponse(printTask, response, PrintResponse.PrintTypes.PDF, allMessages, PrintData.AdminSettings);

            // The path and link ID are set after construction so the page can find or trigger the
            // download anchor by its id.
            PrintResponse.PDFPath = virtualPath;
            PrintResponse.PDFLinkID = link_id;
        }
        
        /// <summary>
        /// Updates the preview image for the model
        /// </summary>
        public void UpdatePreviewImage()
        {
            // All sessions share this folder. The cleanup below can remove any file in it, not
            // just this session's.
            string previewPath = HttpContext.Current.Server.MapPath(@"~/Content/Cache/Preview/");

            UrlHelper url = new UrlHelper(HttpContext.Current.Request.RequestContext);

            // The name is the session ID, a dash, the MD5 of the document filename, and ".png".
            // One session gets one thumbnail per document, and later calls overwrite it.
            StringBuilder previewFilename = new StringBuilder(HttpContext.Current.Session.SessionID);
            previewFilename.Append(@"-");
            previewFilename.Append(Utility.MD5Sum(PrintData.Filename));
            previewFilename.Append(@".png");

            string file = previewFilename.ToString();
            AbsolutePreviewFilename = Path.Combine(previewPath, file);
            // A random number from GetRandom(0, 10000) is appended as a query value, so each call
            // gives a new URL and browsers load the image again instead of using an old copy.
            RelativePreviewFilename = url.Content(@"~/Content/Cache/Preview/" + file) + "?rand=" + Utility.GetRandom(0, 10000);

            Log.Trace("Preview image for {0}. Full path: {1}, Relative Path: {2}", PrintData.Filename, AbsolutePreviewFilename, RelativePreviewFilename);

            Log.Trace("Cleaning old preview images");
            // Any PNG in the folder not written for more than 60 minutes is deleted. A failed
            // delete is logged and the loop goes on.
            foreach (string preview in Directory.GetFiles(Path.GetDirectoryName(AbsolutePreviewFilename)))
            {
                DateTime lastWriteTime = File.GetLastWriteTimeUtc(preview);
                TimeSpan elapsedTime = DateTime.UtcNow.Subtract(lastWriteTime);

                if (elapsedTime.TotalMinutes > 60.0)
                {
                    try
                    {
                        File.Delete(preview);
                    }
                    catch (Exception ex)
                    {
                        Log.Exception(ex, "Failed to remove preview image {0}", preview);
                    }
                }
            }
            Log.Trace("Done cleaning old preview images");

            // Since printing to printer does not update thumbnail, the Printing Model
            // is the perfect location to determine if image preview for file exists.
            ExportDocumentToImageAction exportDocumentAction = new ExportDocumentToImageAction(PrintData.Filename, AbsolutePreviewFilename);
            // A password is set on the action only when the document has one.
            if (!string.IsNullOrEmpty(PrintData.DocumentPassword))
            {
                exportDocumentAction.DocumentPassword = PrintData.DocumentPassword;
            }
            // Sets the polling interval for the synchronous run to 50 ms. The same value is used
            // in the document query further down.
            exportDocumentAction.PollingSleepTime = new TimeSpan(0, 0, 0, 0, 50);
            exportDocumentAction.CloseDocumentAfterCompletion = PrintData.CloseDocumentAfterCompletion;
            exportDocumentAction.TreatErrorMessagesAsFailure = false;

            exportDocumentAction.Image.ImageType = Seagull.Services.PrintScheduler.ExportImage.ExportImageType.PNG;
            exportDocumentAction.Image.ColorDepth = Seagull.Services.PrintScheduler.ExportImage.ExportColorDepth.PNG24bit;
            // Sets the export image resolution to 250 by 500. The image is a 24-bit PNG, and any
            // existing file at the path is overwritten.
            exportDocumentAction.Image.ImageResolution = new Seagull.Services.PrintScheduler.ExportImage.Resolution(250, 500);
            exportDocumentAction.OverwriteOption = Seagull.Services.PrintScheduler.Contracts.OverwriteOptions.Overwrite;
            // For a "pdf" source, the document is rendered through its own current server printer.
            // Otherwise it uses the selected server printer, matching the DPI calculation.
            exportDocumentAction.Document.PrintSetup.Printer = 
                PrintData.SelectedPrinter.Source.ToLowerInvariant() != "pdf" ? PrintData.SelectedPrinter.ServerPrinterName : PrintData.GetDocumentsCurrentServerPrinterName();

            // RunSynchronous blocks the request until the export finishes.
            ExportDocumentToImageResult exportDocumentResult = exportDocumentAction.RunSynchronous();

            if (exportDocumentResult.Status == ActionStatus.ActionSucceeded)
            {
                if (File.Exists(AbsolutePreviewFilename))
                {
                    // On success, the write time is set to now, so the 60 minute cleanup counts
                    // from this call even if the file was not changed.
                    File.SetLastWriteTimeUtc(AbsolutePreviewFilename, DateTime.UtcNow);
                }
                else
                {
                    Log.Error("Export Image task succeeded, but preview filename does not exist {0}", AbsolutePreviewFilename);
                }
            }
            else
            {
                // On failure, the status, any exception and every message are logged at matching
                // levels. Then a fallback icon is copied in.
                Log.Error("Unable to export preview image. Status = {0}", exportDocumentResult.Status.ToString());

                if(exportDocumentResult.Exception != null)
                {
                    Log.Exception(exportDocumentResult.Exception, "Exception occurred exporting preview image");
                }

                foreach (var message in exportDocumentResult.Messages)
                {
                    switch (message.Severity)
                    {
                        case Seagull.Services.PrintScheduler.ActionMessage.MessageSeverity.Information:
                            Log.Info(message.Text);
                            break;
                        case Seagull.Services.PrintScheduler.ActionMessage.MessageSeverity.Warning:
                            Log.Warning(message.Text);
                            break;
                        case Seagull.Services.PrintScheduler.ActionMessage.MessageSeverity.Error:
                            Log.Error(message.Text);
                            break;
                    }
                }

                // The fallback is the app's btw.png icon. If it is missing, no thumbnail file is
                // written, and the relative URL points at a file that does not exist.
                string filename = System.Web.HttpContext.Current.Server.MapPath(@"~/Content/Images/btw.png");
                if (File.Exists(System.Web.HttpContext.Current.Server.MapPath(@"~/Content/Images/btw.png")))
                {
                    try
                    {
                        // Copy icon to use
                        File.Copy(filename, AbsolutePreviewFilename, true);

                        // The copy can carry the source's read-only flag. Clearing it lets the
                        // cleanup loop's File.Delete remove the thumbnail later.
                        FileInfo newFile = new FileInfo(AbsolutePreviewFilename);
                        // Set this so it can get removed from temporary folder
                        newFile.IsReadOnly = false;
                        newFile.Refresh();

                        // Setting the write time gives the copied icon the full 60 minutes before
                        // cleanup.
                        File.SetLastWriteTimeUtc(AbsolutePreviewFilename, DateTime.UtcNow);
                    }
                    catch (Exception ex2)
                    {
                        Log.Exception(ex2, "Failed to copy btw icon to thumbnail for document {0}", PrintData.Filename);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the DPI that fits one page of the document inside the given pixel box while
        /// keeping its shape. It returns 0 for an empty size and 96 when the page size cannot be
        /// read.
        /// </summary>
        private int CalculatePrintPreviewDPIForPixelSize(System.Drawing.Size size)
        {
            // A zero or empty box returns 0. The caller passes that value to the export unchanged.
            if (size.IsEmpty || size.Width == 0 || size.Height == 0)
            {
                Log.Error("Could not calculate print preview DPI. Either a document or size was not specified");
                return 0;
            }

            // The printer is chosen the same way as in UpdatePreviewImage, because the page size
            // can depend on the printer the document is queried against.
            string printerName = string.Empty;
            if (PrintData.SelectedPrinter.Source.ToLowerInvariant() != "pdf")
            {
                printerName = PrintData.SelectedPrinter.ServerPrinterName;
            }
            else
            {
                //pdf - get the selected documents's printer
                printerName = PrintData.GetDocumentsCurrentServerPrinterName();
            }

            // Get Updated and Additional Information for the selected 
            QueryDocumentAction action = new QueryDocumentAction();
            // The query asks for paper width and height in inches with the chosen printer set, so
            // the values below convert to pixels at 96 per inch.
            action.DocumentName = PrintData.Filename;
            if (!string.IsNullOrEmpty(PrintData.DocumentPassword))
            {
                action.DocumentPassword = PrintData.DocumentPassword;
            }

            action.CloseDocumentAfterPrint = PrintData.CloseDocumentAfterCompletion;
            action.TreatErrorMessagesAsFailure = false;
            action.PollingSleepTime = new TimeSpan(0, 0, 0, 0, 50); //  50ms
            action.RequestParameters.Add("PrintSetup.PrinterName", printerName);
            action.RequestParameters.Add("PageSetup.Units", "Inches");
            action.RequestParameters.Add("PageSetup.PaperHeight");
            action.RequestParameters.Add("PageSetup.PaperWidth");
           
            QueryDocumentResult queryDocumentResult = action.RunSynchronous();

            if (queryDocumentResult.Status != ActionStatus.ActionSucceeded)
            {
                Log.Error("Failed to get updated document {0}. Status={1}", PrintData.Filename, queryDocumentResult.Status.ToString());
                // 96 DPI renders each inch as 96 pixels, the same rate used to turn inches into
                // pixels below.
                return 96; // The height and width will be the same as size in pixels
            }

            // The casts assume both parameters come back as boxed floats.
            float width = (float)queryDocumentResult.Parameters["PageSetup.PaperWidth"];
            float height = (float)queryDocumentResult.Parameters["PageSetup.PaperHeight"];

            // Paper size in pixels at 96 DPI. A 4 by 3 inch label becomes 384 by 288.
            float pixel_width = width * 96;
            float pixel_height = height * 96;
            
            // Each ratio is how many times the page exceeds the box on one side. For a 600 by 440
            // box, 384/600 = 0.64 and 288/440 ≈ 0.6545.
            float widthRatio = pixel_width / size.Width;
            float heightRatio = pixel_height / size.Height;

            // Dividing by the larger ratio makes the tighter side fill the box exactly. With
            // 0.6545, the result is 586.7 by 440. A page smaller than the box is scaled up the
            // same way.
            float newWidth = (widthRatio > heightRatio) ? pixel_width / widthRatio : pixel_width / heightRatio;
            float newHeight = (widthRatio > heightRatio) ? pixel_height / widthRatio : pixel_height / heightRatio;

            // newHeight*newWidth*width/height equals newWidth squared, so this is newWidth divided
            // by the width in inches. In the example, 586.7 / 4 ≈ 146.7, which truncates to 146
            // DPI.
            return (int)(Math.Sqrt(newHeight * newWidth * width/height)/width);
        }
    }
}
