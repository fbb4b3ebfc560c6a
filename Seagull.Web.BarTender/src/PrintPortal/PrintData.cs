using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.SessionState;
using Seagull.Framework;
using System.Windows.Forms;
using System.Diagnostics;
using System.ComponentModel;
using DevExpress.Web.ASPxEditors;
using System.IO;
using System.Web.Script.Serialization;
using DevExpress.Web.ASPxUploadControl;
using Seagull.Repository;
using Seagull.Services.PrintScheduler;
using PrintClient;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using PdfSharp.Drawing;
using System.Management;
using Seagull.Librarian.Core;
using Seagull.Web.BarTender.Properties;

namespace Seagull.Web.BarTender.PrintPortal
{
    /// <summary>
    /// Stores information about the current print job.
    /// This data is passed through to the print.aspx
    /// page via query string variables and keeps
    /// a record of the state of the print job. It automatically
    /// resolves the path to the document, gets its supported
    /// print settings, etc.
    /// </summary>
    public class PrintData
    {
        #region Public Fields
        /// <summary>
        /// Database ID of the currently loaded data entry form
        /// </summary>
        public Guid DataEntryGuid { get; set; }

        /// <summary>
        /// The ID of the data entry form used to submit these values
        /// </summary>
        public Guid DataEntryFormID { get; set; }

        /// <summary>
        /// The current values of all the data entry fields the user
        /// entered, including GUIDs, field names, and the values that were entered.
        /// </summary>
        public string DataEntryData { get; set; }

        /// <summary>
        /// Whether or not the user wants to specify the number of copies
        /// for the current template
        /// </summary>
        public bool SpecifyCopies { get; set; }

        /// <summary>
        /// Number of copies of the identical label that the user wants to print
        /// </summary>
        public int Copies { get; set; }

        /// <summary>
        /// Whether or not the user wants to specify the number of serial numbers
        /// for the current template
        /// </summary>
        public bool SpecifySerialNumbers { get; set; }

        /// <summary>
        /// Number of serialized labels that the user wants to print
        /// </summary>
        public int SerialNumbers { get; set; }

        /// <summary>
        /// Whether or not the user wants to actually print (false means just preview)
        /// </summary>
        public bool DoPrint { get; set; }

        /// <summary>
        /// Whether or not the user wants to preview or print
        /// </summary>
        public bool DoPrintPreview { get; set; }

        /// <summary>
        /// Print license key. This is optional for 100 category traditional printers
        /// but seems to be required for serialization, printing through the ICL
        /// and 400 category printers.
        /// </summary>
        public string PrintLicense { get; set; }

        /// <summary>
        /// Starting position for a document that supports specifying a custom
        /// starting position.
        /// </summary>
        public int StartingPosition { get; set; }

        /// <summary>
        /// Whether or not StartingPosition has been set by the user
        /// </summary>
        public bool HasSetStartingPosition { get; set; }
        #endregion

        #region Public Properties

        /// <summary>
        /// Whether or not all the properties are valid
        /// </summary>
        public bool IsValid { get; private set; }

        /// <summary>
        /// A message that will be shown to the user if this class is not
        /// valid. This could be, for example, If the library can't be found.
        /// </summary>
        public string UserFacingErrorMessage { get; private set; }
        
        /// <summary>
        /// The filename (e.g. .btw) of the document to print
        /// </summary>
        public string Filename { get; private set; }

        /// <summary>
        /// The access path to the document (/LibraryName/ItemName).
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// The extension of the document
        /// </summary>
        public string FileExtension { get; set; }

        /// <summary>
        /// "The document path to the document. This is used for things
        /// like writing to the event log that need to tell the user
        /// which document we were using
        /// </summary>
        public string DocumentPath { get; private set; }

        /// <summary>
        /// A data tabled row that holds all the one, unique set of
        /// data entry values that were submitted.
        /// </summary>
        public DataEntry.DataEntryData SubmittedDataEntryData { get; private set; }

        /// <summary>
        /// The selected printer
        /// </summary>
        public PrinterInfo SelectedPrinter { get; private set; }

        /// <summary>
        /// Whether or not the data was valid
        /// </summary>
        public bool LibraryValid { get; private set; }

        /// <summary>
        /// Path to the current folder (this is used to return the user to the
        /// correct folder if authentication is necessary to access files)
        /// </summary>
        public string ContainingFolderRelativePath { get; private set; }

        /// <summary>
        /// Whether or not we found the containing folder
        /// based on the path the user specified
        /// </summary>
        public bool ContainingFolderRelativePathValid { get; private set; }

        /// <summary>
        /// The global admin settings
        /// </summary>
        public Database.AdminSettings AdminSettings { get; private set; }

        /// <summary>
        /// The current user's settings
        /// </summary>
        public Database.UserSetting UserSettings { get; private set; }

        /// <summary>
        /// Current user's GUID. Guid.Empty if this is an anonymous user.
        /// Currently, there will be no way for a user to be logged
        /// in and be a database user. This implementation will be
        /// ready for it once the project moves that way.
        /// </summary>
        public Guid CurrentUserID { get; private set; }

        /// <summary>
        /// A combined list of printers based on the current
        /// user's settings and the administrator's settings
        /// </summary>
        public List<PrinterInfo> CombinedPrintersList { get; private set; }

        /// <summary>
        /// Whether or not the current user is an administrator
        /// </summary>
        public bool IsUserAdmin { get; private set; }

        /// <summary>
        /// When the document (e.g. .btw file) is opened, we lookup
        /// the printer it was saved for and pull the settings from that printer.
        /// Number of columns this template has
        /// </summary>
        public int NumberOfColumns { get; private set; }

        /// <summary>
        /// Number of rows this template has
        /// </summary>
        public int NumberOfRows { get; private set; }

        /// <summary>
        /// Page dimensions and margins
        /// </summary>
        public float PaperWidth { get; private set; }
        public float PaperHeight { get; private set; }
        public float MarginTop { get; private set; }
        public float MarginBottom { get; private set; }
        public float MarginLeft { get; private set; }
        public float MarginRight { get; private set; }
        public string LabelShape { get; private set; }
        public string LabelCorners { get; private set; }
        
        /// <summary>
        /// Number of labels this page supports (NumberOfColumns * NumberOfRows)
        /// </summary>
        public int TotalNumberOfLabelsPerPage { get; private set; }

        /// <summary>
        /// For templates with multiple columns/rows, where the user wants to start printing
        /// </summary>
        public StartingCorners StartingCorner { get; private set; }

        /// <summary>
        /// Whether to print across each row first, then on the next row (horizontal) or
        /// go down a column printing all labels before moving to the next column (vertical)
        /// </summary>
        public StartingPositionDirections StartingPositionDirection { get; private set; }

        /// <summary>
        /// Flag that instructs the application to prompt the user for a starting position
        /// because the current template supports it and the user hasnt already picked
        /// </summary>
        public bool PromptForStartingPosition { get; private set; }
        #endregion

        #region Encrypted Document Support

        /// <summary>
        /// Password specified for the current document
        /// </summary>
        public string DocumentPassword { get; set; }

        /// <summary>
        /// An optional hint from the document/template creator
        /// </summary>
        public string PasswordHint { get; private set; }

        /// <summary>
        /// Whether or not we were able to open the document this page references. In the
        /// event the document requires a password and the user hasn't specified one,
        /// it can't be opened.
        /// </summary>
        public bool PasswordNeeded { get; set; }

        /// <summary>
        /// Where to send the user after they successfully submit a correct open password
        /// </summary>
        public string PasswordOkURL { get; set; }

        /// <summary>
        /// Where to send the user after they cancel entering their password
        /// </summary>
        public string PasswordCancelURL { get; set; }

        #endregion

        #region URL Data
        /// <summary>
        /// The name of the Library that the document lives in
        /// This value is from a URL parameter
        /// </summary>
        public string RootFolderName { get; set; }

        /// <summary>
        /// The relative path to the document to print. This could be
        /// a simple name like file.btw, or if other content types
        /// are supported, it could include some more.
        /// This value is from a URL parameter and could either be
        /// an absolute or a relative path, which is why we need to
        /// normalize it when the page loads.
        ///    e.g. Thing.btw
        ///         LabelsOnTheNetwork/Thing.btw
        ///         C:\LabelsOnTheNetwork\Thing.btw
        ///         \\labelFileServer\labelsonthenetwork\Thing.btw
        /// </summary>
        public string RelativePath { get; set; }

        /// <summary>
        /// Gets or sets the selected printer info.
        /// This is serialized as a JSON string by the JS code client-side
        /// and passed here via query string.
        /// </summary>
        public string SelectedPrinterInfo { get; set; }

        /// <summary>
        /// Identitifies the printer to print to.
        /// This value is from a URL parameter
        /// </summary>
        public string Printer { get; set; }

        /// <summary>
        /// A specialized string that describes what task should be performed
        /// after data entry is complete.
        /// </summary>
        public string Task { get; set; }

        /// <summary>
        /// Whether or not to return after the Task is completed.
        /// </summary>
        public bool ReturnAfterCompletion { get; set; }

        public bool FoundCustomPrinterName { get; private set; }

        #endregion

        /// <summary>
        /// Contains key value pairs for any form fields in the URL
        /// query string. This is used to auto-populate data entry values.
        /// </summary>
        public Dictionary<string, string> QueryStringDataEntryData { get; set; }

        /// <summary>
        /// All the URL query string values serialized to a JSON string.
        /// Note that the JavaScript serializer will convert the query string
        /// strings into escaped UTF-8 strings so they can be passed around.
        /// This needs to be kept in mind when you go to parse the query string data.
        /// </summary>
        public string QueryStringDataEntryDataJSON { get; set; }

        /// <summary>
        /// Contains key/value pairs for any user-entered data entry fields that
        /// would have causes a manual labels placeholder prompt (e.g.
        /// &lt; Prompt:Some Label:5:&gt; )
        /// </summary>
        public Dictionary<string, string> DataEntryQueryPromptValues { get; set; }


        /// <summary>
        /// Whether or not we should print to a file
        /// </summary>
        public bool PrintToFile { get; set; }

        /// <summary>
        /// Name of the file to print to
        /// </summary>
        public string PrintToFileName { get; set; }

        /// <summary>
        /// Whether or not the document handle should be closed by the Print
        /// Engine right after a print job is completed. If document caching
        /// is enabled through the Control Panel we will get a document handle
        /// for the current document so any data we submit between now and when
        /// we send a PrintJobAction happens on the same instance of the document.
        /// This is also required for encrypted documents and specifying the starting
        /// position because instead of serializing an entire naked document (.e.g. no
        /// reference to actual encrypted file/element positions) to prompt for encryption,
        /// we can just close the print job, have them re-submit the password, and then pick
        /// a new starting position, at which point it's too late to serialize the document
        /// because it's encrypted and we don't have the password anymore, so we prevent
        /// document caching for these documents.
        /// </summary>
        public bool CloseDocumentAfterCompletion
        {
            // Any one of these conditions forces the engine to close the document after each
            // action. Caching is kept only when none of them applies. Password-protected documents
            // and starting-position prompts must reopen the document, because a cached handle
            // would outlive the password needed to reopen it.
            get
            {
                if (!Utility.IsDocumentCachingEnabled())
                    return true;

                if (!string.IsNullOrEmpty(DocumentPassword))
                {
                    return true;
                }

                // This reads PromptForStartingPosition, which is only set by
                // UpdateStartingPositionParameters. The value returned can change after that query
                // runs.
                if (PromptForStartingPosition || HasSetStartingPosition)
                {
                    return true;
                }

                // If AdminSettings has not been loaded yet (before Initialize), this check is
                // skipped, so the result can depend on whether Initialize has run.
                if (AdminSettings != null && !AdminSettings.SaveAfterPrint)
                {
                    return true;
                }

                return false;
            }
        }
        #region Constructor
        /// <summary>
        /// Constructor to set default values
        /// </summary>
        public PrintData()
        {
            // -1 means the count was not supplied. LoadInitialDocumentProperties replaces -1 with
            // the document's own count. Any other value is treated as a request from the user.
            Copies = -1;
            SerialNumbers = -1;
            Task = string.Empty;
            Printer = string.Empty;
            FoundCustomPrinterName = false;            
            HasSetStartingPosition = false;
            PromptForStartingPosition = false;
        }
        #endregion

        #region Initialize Function

        /// <summary>
        /// Initializes the data from the query string. This is because
        /// the PrintData object instance is created by the ASP.NET framework
        /// and this code is run after the object is created with its default
        /// constructor.
        /// </summary>
        public void Initialize()
        {
            //Assume success, try to prove the opposite
            IsValid = true;

            #region Load current user from database & check for admin
            Database.UserProvider up = new Database.UserProvider();
            Database.User currentUser = up.CurrentUser;
            if (currentUser != null)
            {
                UserSettings = currentUser.Settings;
                CurrentUserID = currentUser.UserId;
                IsUserAdmin = currentUser.IsAdmin();
                Log.Trace("Initializing with current user {0}. IsAdmin={1}", currentUser.UserName, IsUserAdmin);
            }
            else
            {
                //If the user hasn't logged into the web app yet, the database record doesn't exist
                //which is fine. In that case, we just want a default UserSetting object. This
                //does NOT get saved to the database until the user logs in, so if the
                //user logs in later we can replace the settings with their actual values.
                UserSettings = new Database.UserSetting();
                CurrentUserID = Guid.Empty;
                IsUserAdmin = false;
                Log.Trace("Couldn't find current user, initializing with default values");
            }
            #endregion

            QueryStringDataEntryData = new Dictionary<string, string>();
            DataEntryQueryPromptValues = new Dictionary<string, string>();

            #region Load Admin Settings From Database
            Database.AdminSettingsFactory asf = new Database.AdminSettingsFactory();

            // AdminSettings is dereferenced without a null check below. The printer list and PDF
            // option depend on it being loaded here.
            AdminSettings = asf.CurrentSettings;
            #endregion            

            #region Try to find a server printer for sanity checking
            // This only marks the job invalid and goes on, so the printer list and library checks
            // still run. A later library error replaces this message.
            if (Utility.FindDefaultPrinter() == null || Utility.GetServerPrintersList(true).Count == 0)
            {
                IsValid = false;
                UserFacingErrorMessage = Resources.NoServerPrintersErrorMessage;
            }
            #endregion

            #region Build combined Admin/User printer list
            this.CombinedPrintersList = new List<PrinterInfo>();

            #region Add admin printers
            // Admin printers are filtered by source. Server printers are checked against
            // ModelName. Client printers are checked against both ModelName and
            // ServerPrinterModelName. "zatar" printers are checked against ServerPrinterModelName
            // only. Sources that match none of these pass through unfiltered. Source must not be
            // null, because ToLowerInvariant is called on it.
            foreach (PrinterInfo info in AdminSettings.PrintersList)
            {
                //Type check because the user settings sync below will only run when the admin setting
                //lets users define their own printers, but we need to do this check up top because
                //if there are no user printers defined, the user printer list below wouldnt run.
                if (info.Source.ToLowerInvariant() == "server")
                {
                    bool modelInBlackList = AdminSettings.PrinterModelsBlackList.Contains(info.ModelName);

                    if (!AdminSettings.AllowServerPrinting || (modelInBlackList))
                    {
                        Log.Trace("Filtering out printer Name={0}. Model={1}. AllowServerPrinting={2}. InBlacklist={3}",
                            info.DisplayName, info.ModelName, AdminSettings.AllowServerPrinting, modelInBlackList);
                        continue; //Skip this one, it's not allowed in this configuration
                    }
                }

                if (info.Source.ToLowerInvariant() == "client")
                {                  
                    bool modelInBlackList = AdminSettings.PrinterModelsBlackList.Contains(info.ModelName);
                    bool serverModelInBlackList = AdminSettings.PrinterModelsBlackList.Contains(info.ServerPrinterModelName);

                    
                    if (!AdminSettings.AllowClientPrinting || (modelInBlackList || serverModelInBlackList))
                    {
                        Log.Trace("Filtering out client printer Name={0}. Model={1}. ServerModel={2}. AllowClientPrinting={3}. ClientModelInBlacklist={4}, ServerModelInBlacklist={5}",
                            info.DisplayName, info.ModelName, info.ServerPrinterModelName, AdminSettings.AllowClientPrinting, modelInBlackList, serverModelInBlackList);
                        continue; //Skip this one, it's not allowed in this configuration
                    }
                }

                //Check to see if it's a Zatar printer, if so don't allow it to be added unless AllowZatarPrinting
                if (info.Source.ToLowerInvariant() == "zatar")
                {
                    bool serverModelInBlackList = AdminSettings.PrinterModelsBlackList.Contains(info.ServerPrinterModelName);

                    if (!AdminSettings.AllowZatarPrinting  || (serverModelInBlackList))
                    {
                        Log.Trace("Filtering out Zatar printer Name={0}. ServerModel={1}. AllowZatarPrinting={2}. ServerModelInBlacklist={3}",
                            info.DisplayName, info.ServerPrinterModelName, AdminSettings.AllowZatarPrinting, serverModelInBlackList);
                        continue; //Skip this one, it's not allowed in this configuration
                    }
                }

                this.CombinedPrintersList.Add(info);
            }
            #endregion

            #region Add user printers
            // User printers go through exactly the same filters as admin printers. They are
            // included only when the admin allows user-defined configurations, and they follow the
            // admin entries in the list.
            if (AdminSettings.AllowUserDefinedPrinterConfigurations)
            {
                foreach (PrinterInfo info in UserSettings.UserPrintersList)
                {
                    //Type check because the user settings sync below will only run when the admin setting
                    //lets users define their own printers, but we need to do this check up top because
                    //if there are no user printers defined, the user printer list below wouldnt run.
                    if (info.Source.ToLowerInvariant() == "server")
                    {
                        bool modelInBlackList = AdminSettings.PrinterModelsBlackList.Contains(info.ModelName);

                        if (!AdminSettings.AllowServerPrinting || (modelInBlackList))
                        {
                            Log.Trace("Filtering out printer Name={0}. Model={1}. AllowServerPrinting={2}. InBlacklist={3}",
                                info.DisplayName, info.ModelName, AdminSettings.AllowServerPrinting, modelInBlackList);

                            continue; //Skip this one, it's not allowed in this configuration
                        }
                    }

                    if (info.Source.ToLowerInvariant() == "client")
                    {
                        bool modelInBlackList = AdminSettings.PrinterModelsBlackList.Contains(info.ModelName);
                        bool serverModelInBlackList = AdminSettings.PrinterModelsBlackList.Contains(info.ServerPrinterModelName);

                        if (!AdminSettings.AllowClientPrinting || (modelInBlackList || serverModelInBlackList))
                        {
                            Log.Trace("Filtering out client printer Name={0}. Model={1}. ServerModel={2}. AllowClientPrinting={3}. ClientModelInBlacklist={4}, ServerModelInBlacklist={5}",
                                info.DisplayName, info.ModelName, info.ServerPrinterModelName, AdminSettings.AllowClientPrinting, modelInBlackList, serverModelInBlackList);
                            continue; //Skip this one, it's not allowed in this configuration
                        }
                    }

                    //Check to see if it's a Zatar printer, if so don't allow it to be added unless AllowZatarPrinting
                    if (info.Source.ToLowerInvariant() == "zatar")
                    {
                        bool serverModelInBlackList = AdminSettings.PrinterModelsBlackList.Contains(info.ServerPrinterModelName);

                        if (!AdminSettings.AllowZatarPrinting || (serverModelInBlackList))
                        {
                            Log.Trace("Filtering out Zatar printer Name={0}. ServerModel={1}. AllowZatarPrinting={2}. ServerModelInBlacklist={3}",
                                info.DisplayName, info.ServerPrinterModelName, AdminSettings.AllowZatarPrinting, serverModelInBlackList);
                            continue; //Skip this one, it's not allowed in this configuration
                        }
                    }

                    this.CombinedPrintersList.Add(info);
                }
            }
            #endregion
            #endregion

            #region Add a PDF printer
            if (AdminSettings.AllowPDFPrinting)
            {
                // A synthetic PDF target is added last. Its Source of "pdf" is what
                // UpdateStartingPositionParameters checks in order to fall back on the document's
                // own printer.
                PrinterInfo pdfPrinter = new PrinterInfo();
                pdfPrinter.Source = "pdf";
                pdfPrinter.ServerPrinterName = "pdf";
                pdfPrinter.PrinterName = "pdf";
                pdfPrinter.DisplayName = "PDF";
                // The name fields above are set before this call, so any value derived from them
                // is computed from "pdf".
                pdfPrinter.UpdateValueAndClientName();

                CombinedPrintersList.Add(pdfPrinter);
            }
            #endregion

            #region Selected Printer
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            try
            {
                // A missing value leaves SelectedPrinter null. Malformed JSON replaces it with an
                // empty PrinterInfo, so after a parse error it is never null.
                if (SelectedPrinterInfo != null)
                    this.SelectedPrinter = serializer.Deserialize<PrinterInfo>(this.SelectedPrinterInfo);
            }
            catch (Exception ex)
            {
                Log.Exception(ex, "Failed to initialize printer data");
                this.SelectedPrinter = new PrinterInfo();
            }
            #endregion

            if (this.SelectedPrinter != null)
                this.SelectedPrinter.UpdateValueAndClientName();

            #region Data Entry Values
            // Guid.Empty means no data entry form was submitted. In that case an empty
            // DataEntryData is used, so later code never sees null here.
            if (DataEntryGuid != Guid.Empty)
            {
                this.SubmittedDataEntryData = new DataEntry.DataEntryData(DataEntryGuid, DataEntryFormID, DataEntryData);
            }
            else
            {
                this.SubmittedDataEntryData = new DataEntry.DataEntryData();
            }
            #endregion

            #region Validate Library Name            
            DocumentLibraryManager manager = new DocumentLibraryManager();
            DocumentLibrary currentLib = manager.GetLibraryByName(this.RootFolderName);

            // If the library is not found, the code carries on with LibraryValid false. The checks
            // below are all gated on LibraryValid or IsValid, so currentLib is never dereferenced
            // while it is null.
            if (currentLib == null)
            {
                Log.Error("Root folder {0} could not be found.", this.RootFolderName );
                this.UserFacingErrorMessage = Resources.ErrorLibraryNotFound;
                this.LibraryValid = false;
                this.IsValid = false;
            }
            else
            {               
                this.LibraryValid = true;
            }

            //Make sure we have a value for RelativePath here, but only if LibraryValid is still true. We cant
            //check for a value up above because RelativePath is not yet validated
            if (this.LibraryValid)
            {
                // This return skips the document and folder checks. Filename, DisplayName and
                // DocumentPath stay unset.
                if (String.IsNullOrEmpty(this.RelativePath))
                {
                    Log.Error("Library {0} is valid but a file path was not specified.", currentLib.Name );
                    this.UserFacingErrorMessage = Resources.ErrorFileNotSpecified;
                    this.IsValid = false;
                    return;
                }
            }
            #endregion
            #region Validate Document Name            
            // Because IsValid is checked, an earlier "no server printers" failure also skips the
            // file lookup. Filename then stays null, even when the library is valid.
            if(this.IsValid)
            {
                // The library root is sanitized with visableOnly true, and the relative path with
                // visableOnly false. The combined result is sanitized again with true, so the
                // final Filename is always run through the visible-only form.
                string rootLibraryAbsolutePath = Utility.SanitizeRepositoryPathString(currentLib.Location, isFullPath: true);
                this.Filename = Utility.SanitizeRepositoryPathString(Seagull.Repository.Path.Combine(rootLibraryAbsolutePath, Utility.SanitizeRepositoryPathString(this.RelativePath, isFullPath: false)), isFullPath: true);
                bool fileExists = false;                
                // The existence check runs inside ScopedSecurityContext and ends when the using
                // block is disposed. Later file access does not run under that context.
                using (var ssc = new ScopedSecurityContext())
                {
                    var file = Seagull.Repository.RepositoryFile.FromPath(Filename);
                    fileExists = file.Exists();
                }

                if (!fileExists)
                {
                    Log.Error("File does not exist {0}", Filename);
                    this.UserFacingErrorMessage = String.Format(Resources.ErrorFileDoesntExist, this.Filename);
                    this.IsValid = false;
                    return;
                }

                // Split up the filename into its components for display purposes
                String normalizedFilename = Filename.Replace('\\', '/');
                // LastIndexOf returns -1 when there is no separator, so +1 makes sep 0 and the
                // whole string is used. For "a/b/Thing.btw", sep is 4.
                int sep = normalizedFilename.LastIndexOf('/') + 1;
                int ext = normalizedFilename.LastIndexOf('.');

                // A dot only in a folder name (ext < sep) would make the length negative and make
                // Substring throw. For "a/b/Thing.btw", sep is 4 and ext is 9, so the name is
                // "Thing".
                this.DisplayName = ext > -1 ? normalizedFilename.Substring(sep, ext - sep): normalizedFilename.Substring(sep);
                this.FileExtension = ext > -1 ? normalizedFilename.Substring(ext) : string.Empty;
                // Built from the raw URL values, not from the sanitized Filename, so it shows the
                // path exactly as requested.
                this.DocumentPath = this.RootFolderName + "/" + this.RelativePath;

                this.LibraryValid = true;
                
                this.ContainingFolderRelativePath = string.Empty;
                // These defaults are replaced by the folder block below whenever LibraryValid
                // holds.
                this.ContainingFolderRelativePathValid = true;                
            }
            #endregion
            #region Validate Folder Name
            // This runs even when IsValid went false before the file check. For a relative path
            // with no '/', the folder counts as not found, even though the document sits at the
            // library root.
            if(this.LibraryValid)
            {
                if (!String.IsNullOrEmpty(this.RelativePath) && this.RelativePath.Contains('/'))
                {
                    // Only '/' separators are recognized, so a backslash path is treated as having
                    // no folder. For "A/B/Thing.btw", the folder is "A/B".
                    this.ContainingFolderRelativePath = Utility.SanitizeRepositoryPathString(this.RelativePath.Substring(0, this.RelativePath.LastIndexOf('/')), false);

                    string absoluteFolderPath = Seagull.Repository.Path.Combine(currentLib.Location, this.ContainingFolderRelativePath);
                    // Unlike the file check above, this existence check runs outside
                    // ScopedSecurityContext.
                    var folder = Seagull.Repository.RepositoryFolder.FromPath(absoluteFolderPath);
                    this.ContainingFolderRelativePathValid = folder.Exists();
                }
                else
                {
                    this.ContainingFolderRelativePath = string.Empty;
                    this.ContainingFolderRelativePathValid = false;
                }
            }
            #endregion
        }

        #endregion


        /// <summary>
        /// Sync with BarTender Print Engine to get some initial values
        /// about this document. Should only be called after validating
        /// that all ofthe required query string args are present and that the
        /// document exists.
        /// </summary>
        public bool LoadInitialDocumentProperties()
        {
            QueryDocumentAction queryAction = new QueryDocumentAction();
            queryAction.DocumentName = this.Filename;
            
            if (!String.IsNullOrEmpty(this.DocumentPassword))
            {
                queryAction.DocumentPassword = this.DocumentPassword;
            }

            // The engine is polled every 50 ms until the synchronous query finishes.
            queryAction.PollingSleepTime = new TimeSpan(0, 0, 0, 0, 50);

            //Close the document after querying it unless it should stay cached.
            queryAction.CloseDocumentAfterPrint = this.CloseDocumentAfterCompletion;

            //Dont throw errors in ExecuteSynchronous() for things that dont really matter
            //for the purposes of what were trying to accomplish here.
            queryAction.TreatErrorMessagesAsFailure = false;

            //Retrieve initial values that we want to use to initialize the page
            queryAction.RequestParameters.Add("PrintSetup.PrinterName");
            queryAction.RequestParameters.Add("PrintSetup.SupportsIdenticalCopies");
            queryAction.RequestParameters.Add("PrintSetup.IdenticalCopiesOfLabel");
            queryAction.RequestParameters.Add("PrintSetup.SupportsSerializedLabels");
            queryAction.RequestParameters.Add("PrintSetup.NumberOfSerializedLabels");
            queryAction.RequestParameters.Add("PasswordProtections.OpenDocument");
            queryAction.RequestParameters.Add("PasswordProtections.Print");
            queryAction.RequestParameters.Add("PasswordProtections.SaveDocument");
            queryAction.RequestParameters.Add("PasswordProtections.ModifyPrintDialogOptions");
            queryAction.RequestParameters.Add("PasswordProtections.PasswordHint");
            
            Log.Trace("Loading initial document properties for {0}", this.Filename);
            QueryDocumentResult results = queryAction.RunSynchronous();
            Log.Trace("Done loading initial document properties for {0}", this.Filename);

            //See if the document requires a password to open
            if (results.Status == ActionStatus.Failure &&
                results.Exception != null &&
                results.Exception is Seagull.Services.PrintScheduler.ActionException)
            {
                Seagull.Services.PrintScheduler.ActionException ae = results.Exception as Seagull.Services.PrintScheduler.ActionException;

                if (ae.ErrorCode == ActionException.PrintEngineExceptionErrorCode.IncorrectDocumentPassword ||
                    ae.ErrorCode == ActionException.PrintEngineExceptionErrorCode.DocumentPasswordRequired)
                {
                    Log.Trace("Password needed to open {0}", this.Filename);
                    this.PasswordNeeded = true;

                    // The hint is whatever follows the last "Password Hint: " in the engine
                    // message. If the marker is absent, PasswordHint is left unchanged.
                    string hintText = "Password Hint: ";
                    if (ae.Message.Contains(hintText))
                    {
                        this.PasswordHint = ae.Message.Substring(ae.Message.LastIndexOf(hintText) + hintText.Length);
                    }


                    return false;
                }
            }

            if (results.Status != Seagull.Services.PrintScheduler.ActionStatus.Success)
            {
                Log.Error("Failed to load document properties for {0}. Status={1}", this.Filename, results.Status.ToString());
                if (results.Exception != null)
                {
                    Log.Exception(results.Exception);
                }

                if (results.Messages != null)
                {
                    foreach (Seagull.Services.PrintScheduler.ActionMessage msg in results.Messages)
                    {
                        switch (msg.Severity)
                        {
                            case Seagull.Services.PrintScheduler.ActionMessage.MessageSeverity.Error:
                                Log.Error(msg.Text);
                                break;
                            case Seagull.Services.PrintScheduler.ActionMessage.MessageSeverity.Warning:
                                Log.Warning(msg.Text);
                                break;
                            case Seagull.Services.PrintScheduler.ActionMessage.MessageSeverity.Information:
                                Log.Info(msg.Text);
                                break;                            
                        }
                    }
                }

                this.IsValid = false;
                // The message comes from GetUserErrorMessage, which returns an empty string for a
                // non-Failure, non-Timeout status. IsValid can then be false with no message.
                UserFacingErrorMessage = GetUserErrorMessage(results);

                return false;
            }

            // These casts assume the engine returned every requested key with the expected type. A
            // missing key or a different type throws here instead of failing softly.
            this.PasswordHint = (string)results.Parameters["PasswordProtections.PasswordHint"];
            
                        
            bool openDocPasswordRequired = (bool)results.Parameters["PasswordProtections.OpenDocument"];
            bool printPasswordRequired = (bool)results.Parameters["PasswordProtections.Print"];
            bool savePasswordRequired = (bool)results.Parameters["PasswordProtections.SaveDocument"];
            bool printDialogPassword = (bool)results.Parameters["PasswordProtections.ModifyPrintDialogOptions"];

            // Any one of the four protections counts, not just the open password. A document with
            // only a print password also needs one.
            this.PasswordNeeded = openDocPasswordRequired || printPasswordRequired || savePasswordRequired || printDialogPassword;

            // Returns false without clearing IsValid, so callers must check PasswordNeeded to tell
            // this apart from a failure.
            if (this.PasswordNeeded && string.IsNullOrEmpty(this.DocumentPassword))
                return false;

            #region Update which Printer to use for this document
            this.FoundCustomPrinterName = false;

            // The URL printer is matched only against CombinedPrintersList by DisplayName, so the
            // model details always come from the filtered list and never from the client JSON.
            // When printer selection is disabled, the URL value is ignored.
            if (!AdminSettings.DisablePrinterSelection)
            {
                //There was a printer parameter in the URL, see if we can find it in the list of printers so we can
                //load the correct printer model information into the selected printer info. This is to prevent attacks
                //like just passing a valid server printer name in but spoofing the printer model ID, which could allow
                //some users to get access to printers they shouldn't have (zatars, system provider abilities, etc.)
                if (!String.IsNullOrEmpty(this.Printer))
                {
                    foreach (PrinterInfo printerInfo in this.CombinedPrintersList)
                    {
                        if (printerInfo.DisplayName == this.Printer)
                        {
                            this.SelectedPrinter = printerInfo;
                            this.FoundCustomPrinterName = true;
                            Log.Trace("Found custom printer from URL. Name={0}", SelectedPrinter.DisplayName);
                            break;
                        }
                    }
                }
            }

            if (!FoundCustomPrinterName)
            {
                //Try to figure out the right printer if no user-friendly name in the URL, fall
                //back to the binary printer name if we cant. This also updates the selected
                //printer info that printer editor is using now that we've found a new printer
                if (String.IsNullOrEmpty((String)results.Parameters["PrintSetup.PrinterName"]))
                {
                    PrinterInfo defaultPrinter = Utility.FindDefaultPrinter();

                    if (defaultPrinter != null)
                    {
                        Log.Error("Document {0} does not appear to have a printer defined. Using value from DefaultServerPrinter {1}", Filename, defaultPrinter.PrinterName);
                        SelectedPrinter = defaultPrinter;
                    }                        
                }
                else
                {
                    // A printer name stored in the document is always treated as a server printer.
                    SelectedPrinter = new PrinterInfo((String)results.Parameters["PrintSetup.PrinterName"], PrinterSource.Server);
                    Log.Trace("Selected printer is {0}", SelectedPrinter.PrinterName);
                }
            }

            #endregion

            #region Copies, Serial, Starting Position
            this.SpecifyCopies = (bool)results.Parameters["PrintSetup.SupportsIdenticalCopies"];
            if (this.SpecifyCopies)
            {
                // The document's own count is used when the user gave none (-1) or when admins
                // have disabled changing quantities. In that case any value from the URL is
                // ignored.
                if(this.Copies == -1 || AdminSettings.DisablePrintQuantity)
                {
                    this.Copies = (int)results.Parameters["PrintSetup.IdenticalCopiesOfLabel"];
                }
            }
            else
            {
                // Documents that do not support identical copies always print one, whatever was
                // requested.
                this.Copies = 1;
            }

            this.SpecifySerialNumbers = (bool)results.Parameters["PrintSetup.SupportsSerializedLabels"];
            if (this.SpecifySerialNumbers)
            {
                if(this.SerialNumbers == -1 || AdminSettings.DisablePrintQuantity)
                {
                    this.SerialNumbers = (int)results.Parameters["PrintSetup.NumberOfSerializedLabels"];
                }
            }
            else
            {
                this.SerialNumbers = 1;
            }
            // Runs only after SelectedPrinter has been settled, because the page-layout query
            // depends on its printer. Its false return only means no prompt is needed, so it does
            // not affect this method's result.
            this.UpdateStartingPositionParameters();
            #endregion

            return true;
        }

        /// <summary>
        /// Perform another query on the document to get data about its starting position
        /// attributes.
        /// </summary>
        /// <returns></returns>
        public bool UpdateStartingPositionParameters()
        {
            //Now that we have the printer name, change the action so we're querying about the correct printer
            QueryDocumentAction queryAction = new QueryDocumentAction();
            queryAction.DocumentName = this.Filename;

            if (!String.IsNullOrEmpty(this.DocumentPassword))
            {
                queryAction.DocumentPassword = this.DocumentPassword;
            }

            queryAction.PollingSleepTime = new TimeSpan(0, 0, 0, 0, 50);
            queryAction.CloseDocumentAfterPrint = this.CloseDocumentAfterCompletion;
            queryAction.TreatErrorMessagesAsFailure = false;

            string printerName = string.Empty;
            // The PDF target has no real server printer, so the layout is queried against the
            // document's own printer. Otherwise the rows, columns and margins would have no device
            // to describe.
            if (SelectedPrinter.Source.ToLowerInvariant() != "pdf")
            {
                //If we're not printing to a pdf use the selected printer's value
                printerName = SelectedPrinter.ServerPrinterName;
            }
            else
            {
                //If we are printing to a pdf, use the document's existing printer name value
                printerName = this.GetDocumentsCurrentServerPrinterName();                
            }
            Log.Trace("Getting starting position parameters. Printer is {0}", printerName);

            // Supplying a value here queries the document as if it were set to this printer, so
            // the layout reflects the printer that will be used.
            queryAction.RequestParameters.Add("PrintSetup.PrinterName", printerName);

            //Add parameters regarding the starting position
            queryAction.RequestParameters.Add("PrintSetup.StartingPosition");

            queryAction.RequestParameters.Add("PageSetup.LabelRows");
            queryAction.RequestParameters.Add("PageSetup.LabelColumns");
            queryAction.RequestParameters.Add("PageSetup.StartingCorner");
            queryAction.RequestParameters.Add("PageSetup.StartingPositionDirection");

            queryAction.RequestParameters.Add("PageSetup.PaperWidth");
            queryAction.RequestParameters.Add("PageSetup.PaperHeight");
            queryAction.RequestParameters.Add("PageSetup.MarginTop");
            queryAction.RequestParameters.Add("PageSetup.MarginBottom");
            queryAction.RequestParameters.Add("PageSetup.MarginLeft");
            queryAction.RequestParameters.Add("PageSetup.MarginRight");
            queryAction.RequestParameters.Add("PageSetup.LabelShape");
            queryAction.RequestParameters.Add("PageSetup.LabelCorners");

            Log.Trace("Getting starting position parameters for {0}", this.Filename);
            var results = queryAction.RunSynchronous();
            Log.Trace("Done getting starting position parameters for {0}", this.Filename);

            if (results.Status != Seagull.Services.PrintScheduler.ActionStatus.Success)
            {
                Log.Error("Failed to query document {0} to find out if starting position prompt is required. Status={1}", this.Filename, results.Status.ToString());
                if (results.Exception != null)
                {
                    Log.Exception(results.Exception);
                }

                if (results.Messages != null)
                {
                    foreach (Seagull.Services.PrintScheduler.ActionMessage msg in results.Messages)
                    {
                        switch (msg.Severity)
                        {
                            case Seagull.Services.PrintScheduler.ActionMessage.MessageSeverity.Error:
                                Log.Error(msg.Text);
                                break;
                            case Seagull.Services.PrintScheduler.ActionMessage.MessageSeverity.Warning:
                                Log.Warning(msg.Text);
                                break;
                            case Seagull.Services.PrintScheduler.ActionMessage.MessageSeverity.Information:
                                Log.Info(msg.Text);
                                break;
                        }
                    }
                }

                return false;
            }

            //Set starting position info
            this.StartingPosition = (int)results.Parameters["PrintSetup.StartingPosition"];

            //Set page dimensions and margins
            this.NumberOfColumns = (int)results.Parameters["PageSetup.LabelColumns"];
            this.NumberOfRows = (int)results.Parameters["PageSetup.LabelRows"];
            // For example, 3 rows by 4 columns gives 12 labels per page. A single-label page gives
            // 1, which turns off the prompt below.
            this.TotalNumberOfLabelsPerPage = this.NumberOfColumns * this.NumberOfRows;

            string startingCorner = results.Parameters["PageSetup.StartingCorner"].ToString();
            string startingDirection = results.Parameters["PageSetup.StartingPositionDirection"].ToString();
            // If the engine value is not recognized, the switch leaves the previous value. That
            // starts as TopLeft for the corner and Horizontal for the direction.
            switch (startingCorner.ToLowerInvariant())
            {
                case "topleft":
                    this.StartingCorner = StartingCorners.TopLeft;
                    break;
                case "topright":
                    this.StartingCorner = StartingCorners.TopRight;
                    break;
                case "bottomleft":
                    this.StartingCorner = StartingCorners.BottomLeft;
                    break;
                case "bottomright":
                    this.StartingCorner = StartingCorners.BottomRight;
                    break;
            }

            switch (startingDirection.ToLowerInvariant())
            {
                case "horizontal":
                    this.StartingPositionDirection = StartingPositionDirections.Horizontal;
                    break;
                case "vertical":
                    this.StartingPositionDirection = StartingPositionDirections.Vertical;
                    break;
            }


            this.PaperWidth = (float)results.Parameters["PageSetup.PaperWidth"];
            this.PaperHeight = (float)results.Parameters["PageSetup.PaperHeight"];
            this.MarginTop = (float)results.Parameters["PageSetup.MarginTop"];
            this.MarginBottom = (float)results.Parameters["PageSetup.MarginBottom"];
            this.MarginLeft = (float)results.Parameters["PageSetup.MarginLeft"];
            this.MarginRight = (float)results.Parameters["PageSetup.MarginRight"];
            this.LabelShape = results.Parameters["PageSetup.LabelShape"].ToString();
            this.LabelCorners = results.Parameters["PageSetup.LabelCorners"].ToString();            

            //If theres only one label we don't need to set a starting position
            this.PromptForStartingPosition = (this.StartingPosition != 0 && this.TotalNumberOfLabelsPerPage > 1);
            Log.Trace("PromptForStartingPosition={0}", this.PromptForStartingPosition);
            return this.PromptForStartingPosition;
        }

        

        /// <summary>
        /// Get the printer the document is currently set for. In some cases (%Printer property in queries)
        /// the value needs to be replaced with the server-friendly printer name rather than the client-friendly
        /// %Printer name.
        /// </summary>
        public string GetDocumentsCurrentServerPrinterName()
        {
            //Now that we have the printer name, change the action so we're querying about the correct printer
            QueryDocumentAction queryAction = new QueryDocumentAction();
            queryAction.DocumentName = this.Filename;

            if (!String.IsNullOrEmpty(this.DocumentPassword))
            {
                queryAction.DocumentPassword = this.DocumentPassword;
            }

            queryAction.PollingSleepTime = new TimeSpan(0, 0, 0, 0, 50);
            queryAction.CloseDocumentAfterPrint = this.CloseDocumentAfterCompletion;
            queryAction.TreatErrorMessagesAsFailure = false;

            queryAction.RequestParameters.Add("PrintSetup.PrinterName");

            Log.Trace("Getting selected printer name for {0}", this.Filename);
            var results = queryAction.RunSynchronous();
            Log.Trace("Done selected printer name for {0}", this.Filename);
            
            if (results.Status != Seagull.Services.PrintScheduler.ActionStatus.Success)
            {
                Log.Error("Failed to current printer name for {0}. Status={1}", this.Filename, results.Status.ToString());
                if (results.Exception != null)
                {
                    Log.Exception(results.Exception);
                }

                if (results.Messages != null)
                {
                    foreach (Seagull.Services.PrintScheduler.ActionMessage msg in results.Messages)
                    {
                        switch (msg.Severity)
                        {
                            case Seagull.Services.PrintScheduler.ActionMessage.MessageSeverity.Error:
                                Log.Error(msg.Text);
                                break;
                            case Seagull.Services.PrintScheduler.ActionMessage.MessageSeverity.Warning:
                                Log.Warning(msg.Text);
                                break;
                            case Seagull.Services.PrintScheduler.ActionMessage.MessageSeverity.Information:
                                Log.Info(msg.Text);
                                break;
                        }
                    }
                }
                
                UserFacingErrorMessage = GetUserErrorMessage(results);
                return string.Empty;
            }

            string printerNameResult = (string)results.Parameters["PrintSetup.PrinterName"];
            if (!String.IsNullOrEmpty(printerNameResult))
            {
                Log.Trace("Selected printer for {0} is {1}", Filename, printerNameResult);
                return printerNameResult;
            }
            else
            {
                //Grab the server's default printer
                PrinterInfo defaultPrinter = Utility.FindDefaultPrinter();
                // An empty string is returned only if the document has no printer and no server
                // default exists. The caller then queries with an empty printer name.
                if (defaultPrinter != null)
                {
                    Log.Trace("Using default printer for {0}. Name={1}", Filename, defaultPrinter.ServerPrinterName);
                    return defaultPrinter.ServerPrinterName;
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Retrieve an friendlier more understandable error message to show the user that has more
        /// meaning for the reader than "OK"
        /// </summary>
        /// <param name="results"></param>
        /// <returns></returns>
        private string GetUserErrorMessage(PrintSchedulerResults results)
        {
            //If there are no results at all, default to the most generic message
            if (results == null)
            {
                return string.Format(Resources.ErrorFailedToInitializeDocument, this.Filename);
            }

            #region Specific case message-parsing based on major event type

            //Check for a timeout, since our document is probably really bad!
            if (results.Status == ActionStatus.Timeout)
            {
                Log.Error("A timeout occurred querying document properties for {0}", this.Filename);
                return string.Format(Resources.ErrorFailedToInitializeDocumentTimeout, this.Filename);
            }

            //The action status was not a failure, so there is no message to show
            if (results.Status != ActionStatus.Failure)
            {
                Log.Error("An error occurred querying document properties for {0}, but the action status was not a failure", this.Filename);
                return string.Empty;
            }

            //If the exception type is EndpointNotFoundException, that means the print scheduler service is probably not running or did not start
            if (results.Exception != null && results.Exception.GetType().ToString() == "System.ServiceModel.EndpointNotFoundException")
            {
                Log.Exception(results.Exception, "Print scheduler service is either not running or couldn't be contacted.");
                return Resources.ErrorPrintSchedulerServiceConnectionFailure;
            }
            #endregion


            //Now look for specific messages we recognize that we want to show the user
            if (results.Messages != null && results.Messages.Count > 0)
            {
                foreach (Seagull.Services.PrintScheduler.ActionMessage msg in results.Messages)
                {
                    if (msg.Severity == Seagull.Services.PrintScheduler.ActionMessage.MessageSeverity.Error)
                    {
                        Log.Error("Failed to query document properties for {0}. Error: {1}", this.Filename, msg.Text);
                        return string.Format(Resources.ErrorFailedToInitializeDocumentWithReason, this.Filename, msg.Text);
                    }
                }                
            }

            //Fall back on the exception if it exists, and use it's messages
            if ((results.Exception) != null)
            {
                Log.Exception(results.Exception, "Failed to query document properties for {0}", this.Filename);
                return string.Format(Resources.ErrorFailedToInitializeDocumentWithReason, this.Filename, results.Exception.Message);
            }

            //Fall back on some other type of susbsystem message. There can be many of these so
            //we dont need to show all of them, just the first one if there are some.
            if (results.Messages != null && results.Messages.Count > 0)
            {
                Log.Error("Failed to query document properties for {0}. Message: {1}", this.Filename, results.Messages[0].Text);
                return String.Format(Resources.ErrorFailedToInitializeDocumentWithReason, this.Filename, results.Messages[0].Text);

            }

            //Final fallback: "Unable to initialize the document.<NEWLINE>Document: <DOCUMENT NAME>"
            Log.Error("Failed to query document properties for {0}", this.Filename);
            return String.Format(Resources.ErrorFailedToInitializeDocument, this.Filename);
        }

        #region Label Position Code
        /// <summary>
        /// Converts a zero-based grid cell (row, col) into the one-based label number it has under
        /// the current starting corner and direction. On a 3-row by 4-column page starting TopLeft
        /// and Horizontal, cell (1, 2) is label 2 + 1 + 1*4 = 7. Any combination that matches no
        /// case returns 1. The result is only meaningful after UpdateStartingPositionParameters has
        /// filled in the row and column counts.
        /// </summary>
        public int GetStartingPositionLabelNumber(int row, int col)
        {
            int totalColumns = this.NumberOfColumns;
            int totalRows = this.NumberOfRows;
            int startingCorner = (int)this.StartingCorner;
            int direction = (int)this.StartingPositionDirection;
            int startingPositionLabelNumber = 1;
            
            // Each corner/direction pair gets a unique key because the corner value (0-3) is
            // doubled and the direction (0-1) added, giving 0-7. This only works while
            // StartingCorners stays 0-3 and StartingPositionDirections stays 0-1. If an enum value
            // changes, two cases can collide or stop matching.
            switch (startingCorner * 2 + direction)
            {
                
                #region TopLeft
                case (int)StartingCorners.TopLeft * 2 + (int)StartingPositionDirections.Horizontal:
                    startingPositionLabelNumber = col + 1 + (row * totalColumns);
                    break;
                case (int)StartingCorners.TopLeft * 2 + (int)StartingPositionDirections.Vertical:
                    startingPositionLabelNumber = row + 1 + (col * totalRows);
                    break;
                
                #endregion
                #region TopRight
                case (int)StartingCorners.TopRight * 2 + (int)StartingPositionDirections.Horizontal:
                    // Columns are counted from the right. With 4 columns, col 3 maps to position 1
                    // and col 0 maps to position 4. Whole rows above the cell each add
                    // totalColumns.
                    startingPositionLabelNumber = ((totalColumns - (col + 1)) + 1) + ((row) * totalColumns);
                    break;
                case (int)StartingCorners.TopRight * 2 + (int)StartingPositionDirections.Vertical:
                    // Columns to the right of the cell are already full, so each adds totalRows.
                    // With 3 rows and 4 columns, cell (0, 3) is 1 and cell (0, 2) is 4.
                    startingPositionLabelNumber = row + 1 + ((totalColumns - (col + 1)) * totalRows);
                    break;
                #endregion
                #region BottomLeft
                case (int)StartingCorners.BottomLeft * 2 + (int)StartingPositionDirections.Horizontal:
                    // Rows are counted from the bottom. With 3 rows and 4 columns, cell (2, 0) is
                    // 1 and cell (1, 0) is 5.
                    startingPositionLabelNumber = col + 1 + ((totalRows - (row + 1)) * totalColumns);
                    break;
                case (int)StartingCorners.BottomLeft * 2 + (int)StartingPositionDirections.Vertical:
                    // totalRows - row equals (totalRows - (row + 1)) + 1, so the bottom row of
                    // each column is the first label in it. With 3 rows, cell (2, 0) is 1, cell
                    // (0, 0) is 3, and cell (2, 1) is 4.
                    startingPositionLabelNumber = (totalRows - row) + ((col) * totalRows);
                    break;

                #endregion
                #region BottomRight
                case (int)StartingCorners.BottomRight * 2 + (int)StartingPositionDirections.Horizontal:
                    // Counts from both the right and the bottom. With 3 rows and 4 columns, cell
                    // (2, 3) is 1 and cell (0, 0) is 12, the last label on the page.
                    startingPositionLabelNumber = ((totalColumns - (col + 1)) + 1) + ((totalRows - (row + 1)) * totalColumns);
                    break;
                case (int)StartingCorners.BottomRight * 2 + (int)StartingPositionDirections.Vertical:
                    // Same as the BottomLeft vertical case, but columns are mirrored. With 3 rows
                    // and 4 columns, cell (2, 3) is 1 and cell (2, 2) is 4.
                    startingPositionLabelNumber = ((totalRows - (row + 1)) + 1) + (totalRows * (totalColumns - (col + 1)));
                    break;


                #endregion


            }
            return startingPositionLabelNumber;
        }

        /// <summary>
        /// The numeric values are part of the case keys in GetStartingPositionLabelNumber and must
        /// stay in the range 0-3.
        /// </summary>
        public enum StartingCorners
        {
            TopLeft = 0,
            TopRight = 1, 
            BottomLeft = 2,
            BottomRight = 3
        }

        /// <summary>
        /// The numeric values are added to the doubled corner value in
        /// GetStartingPositionLabelNumber and must stay 0 or 1.
        /// </summary>
        public enum StartingPositionDirections
        {
            Horizontal = 0,
            Vertical = 1
        }

        #endregion

        #region Prompt on print values

        /// <summary>
        /// Takes any query string variables that point to data entry fields and copies
        /// them to an observable collection that we can serialize to other
        /// data entry fields on the print page as it loads, in case the user has
        /// specified a fieldname that they want to auto-fill when the page
        /// loads.
        /// </summary>
        public void GetQueryStringDataEntryValues()
        {
            // Every query string key is copied, not only form field names, so routing values such
            // as the printer and path are included too. Repeated keys keep the last assignment.
            foreach (string key in HttpContext.Current.Request.QueryString.AllKeys)
            {
                QueryStringDataEntryData[key] = HttpContext.Current.Request.QueryString[key];
            }

            QueryStringDataEntryDataJSON = new JavaScriptSerializer().Serialize(QueryStringDataEntryData);
        }

        /// <summary>
        /// Copies the data entry values serialized into JSON back into the
        /// actual query string data entry values, but the original query
        /// string values were urlencoded, so doesnt copy if we can't copy it.
        /// </summary>
        public void DeserializeQueryStringDataEntryValues()
        {
            try
            {
                // An empty or malformed JSON string keeps the current dictionary, so what
                // Initialize or GetQueryStringDataEntryValues set stays in place.
                if (!string.IsNullOrEmpty(this.QueryStringDataEntryDataJSON))
                    QueryStringDataEntryData = new JavaScriptSerializer().Deserialize<Dictionary<string, string>>(QueryStringDataEntryDataJSON);
            }
            catch (Exception ex)
            {
                #region Log exception
                Log.Exception(ex, "Error deserializing query string data entry data");
                #endregion

            }
        }


        /// <summary>
        /// Serialize query-prompt data to pass through to server so it can't be spoofed
        /// </summary>
        /// <returns></returns>
        public string SerializeQueryPromptValues()
        {
            // Uses Newtonsoft.Json, while the query string data uses JavaScriptSerializer. Each
            // pair must be read back with the same serializer that wrote it.
            return Newtonsoft.Json.JsonConvert.SerializeObject(DataEntryQueryPromptValues);
        }

        /// <summary>
        /// Deserialize the dictionary of query prompt values that were actually specified by the user
        /// </summary>
        /// <param name="jsonString"></param>
        public void DeserializeQueryPromptValues(string jsonString)
        {
            try
            {
                // A JSON "null" deserializes to null and replaces the dictionary that Initialize
                // created.
                if (!string.IsNullOrEmpty(jsonString))
                    DataEntryQueryPromptValues = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, string>>(jsonString);
            }
            catch (Exception ex)
            {
                #region Log exception
                Log.Exception(ex, "Error deserializing query prompt values");
                #endregion
            }
        }

        #endregion
    }
}
