using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.ComponentModel.DataAnnotations;
using System.Web.Script.Serialization;
using Seagull.Forms;
using Seagull.Security;
using Seagull.Web.BarTender.PrintPortal;

namespace Seagull.Web.BarTender.Database
{
    /// <summary>
    /// Administrator settings stored as one XML string in SettingsXML; the typed properties are
    /// filled from that XML and written back by ExportToXML.
    /// </summary>
    public class AdminSettings : ICloneable
    {
        #region Construction

        /// <summary>
        /// Creates AdminSettings object using default settings.
        /// </summary>
        public AdminSettings()
        {
            Initialize();
        }

        /// <summary>
        /// Creates AdminSettings object using settings read from an the specified <see cref="System.Xml.Linq.XElement"/>.
        /// </summary>
        /// <param name="settingsElement">
        /// An <see cref="System.Xml.Linq.XElement"/> object representing an Xml fragment
        /// that was previously written using <see cref="ExportToXML"/> method.
        /// </param>
        public AdminSettings(XElement settingsElement)
        {
            // Defaults are set first so any element or attribute absent from the XML keeps its
            // default value.
            Initialize();
            LoadSettings(settingsElement);
        }

        #endregion

        #region Database fields

        /// <summary>
        /// Database ID of this object
        /// </summary>
        [Key]
        public int SettingsID { get; set; }

        /// <summary>
        ///  The admin settings as XML
        /// </summary>
        public string SettingsXML { get; set; }

        #endregion

        #region Application Settings

        /// <summary>
        /// Indicates whether documents should be printed immediately after selection, with
        /// printing options and print quantity specified in the document's <see cref="PrintSettings"/> file.
        /// The default is <b>False</b>
        /// </summary>
        public bool ImmediatelyPrint { get; set; }

        /// <summary>
        /// Indicates whether documents should be saved after printing.  The default is <b>True</b>
        /// </summary>
        public bool SaveAfterPrint { get; set; }

        /// <summary>
        /// Indicates the conditions under which documents should be saved after printing.
        /// The default value is <see cref="DocumentSaveConditions">DocumentSaveConditions.IfModified</see>
        /// </summary>
        public DocumentSaveConditions SaveAfterPrintCondition { get; set; }


        /// <summary>
        /// Specifies the maximum number of document images that will be retrieved for print
        /// preview display.  Documents with a greater number of pages, will display a "reduced" set
        /// of preview images, based on this setting.   The default is 100
        /// </summary>
        public int MaxNumberOfPrintPreviewImages { get; set; }


        /// <summary>
        /// Contains the list of printer models that should not be shown to the user when choosing 
        /// a printer.   Printers with this model will be filtered out in the "Select Printer"
        /// popup window.
        /// </summary>
        public List<string> PrinterModelsBlackList { get; set; }

        #endregion

        #region Print Options Defined via Administer Settings

        /// <summary>
        /// Controls whether selecting "Print" also offers the capability to save in PDF format
        /// </summary>
        public bool AllowPDFPrinting { get; set; }

        /// <summary>
        /// Controls whether server-side printing is allowed
        /// </summary>
        public bool AllowServerPrinting { get; set; }

        /// <summary>
        /// Controls whether client printing via the Seagull PrintClient service is allowed
        /// </summary>
        public bool AllowClientPrinting { get; set; }

        /// <summary>
        /// Controls whether printing to Zatar printers is allowed
        /// </summary>
        public bool AllowZatarPrinting { get; set; }

        /// <summary>
        /// Determines whether the user can use "Select printer" and create their own Zatar
        /// printer configurations. If False, the user is limited to printers and configurations
        /// that are defined here.
        /// </summary>
        public bool AllowUserDefinedPrinterConfigurations { get; set; }

        /// <summary>
        /// Determines whether WebPrintService should be used, if not force to use Java Applet
        /// </summary>
        public bool EnableWebPrintService { get; set; }

        /// <summary>
        /// Controls whether the Java Applet is available as a fallback if WebPrintService is
        /// unavailable
        /// </summary>
        public bool EnableJavaApplet { get; set; }

        /// <summary>
        /// Indicates what print messages should be shown when a document is printed.
        /// The default value is <see cref="PrintMessagesType">PrintMessagesType.ErrorsAndWarnings</see>
        /// </summary>
        public PrintMessagesType PrintMessagesToShow { get; set; }

        #endregion

        #region Advanced Settings

        /// <summary>
        /// Gets or sets the authentication type.  The default is <see cref="AuthenticationType">AuthenticationType.NoAuthentication</see>
        /// </summary>
        public AuthenticationType AuthenticationType { get; set; }

        /// <summary>
        /// If OverrideDefaultInstructionalText is set to True, then the custom instructional text
        /// is shown.  Otherwise the default text will be shown.
        /// </summary>
        public bool OverrideDefaultInstructionalText { get; set; }

        /// <summary>
        /// Instructional text shown when OverrideDefaultInstructionalText is set to True.
        /// </summary>
        public string CustomInstructionalText { get; set; }

        /// <summary>
        /// List of selected printers.
        /// </summary>
        public List<PrinterInfo> PrintersList { get; set; }

        /// <summary>
        /// If True then user cannot change the printer selecion.
        /// </summary>
        public bool DisablePrinterSelection { get; set; }

        public bool DisablePrintQuantity { get; set; }
        public bool DisableDocumentSearch { get; set; }
        public bool DisablePrintPreview { get; set; }
        public bool DisableChangingViewOptions { get; set; }

        public bool ShowFoldersInBrowser { get; set; }
        public bool ShowFolderNavigator { get; set; }
        public bool ShowFolderIconsInFolderNavigator { get; set; }
        public bool ShowTooltipsOnBrowserItems { get; set; }
        public bool IncludeCommentsInTooltips { get; set; }
        public bool IncludeFileInformationInTooltips { get; set; }

        public List<ClientPrintCompatibleModelDefinition> CompatibleModelsList { get; set; }

        public Dictionary<Guid, ZatarPrinterConfiguration> ZatarPrinterConfigurations { get; set; }

        public Dictionary<Guid, List<string>> UserPrinterConfigurationNames { get; set; }


        #endregion


        #region Private Methods

        /// <summary>
        /// Initializes settings to default values.
        /// </summary>
        private void Initialize()
        {
            // Application Settings
            ImmediatelyPrint = false;
            SaveAfterPrint = true;
            SaveAfterPrintCondition = DocumentSaveConditions.IfModified;
            // Upper limit of preview images; documents with more pages show a reduced set.
            MaxNumberOfPrintPreviewImages = 100;

            // Printing Settings
            AllowServerPrinting = true;
            AllowPDFPrinting = false;
            AllowClientPrinting = true;
            AllowZatarPrinting = true;
            AllowUserDefinedPrinterConfigurations = true;
            EnableWebPrintService = true;
            EnableJavaApplet = true;
            PrintMessagesToShow = PrintMessagesType.ErrorsAndWarnings;

            // Advanced Settings
            AuthenticationType = AuthenticationType.NoAuthentication;
            OverrideDefaultInstructionalText = false;
            CustomInstructionalText = String.Empty;
            PrintersList = new List<PrinterInfo>();

            DisablePrinterSelection = false;
            DisablePrintQuantity = false;
            DisableDocumentSearch = false;
            DisablePrintPreview = false;
            DisableChangingViewOptions = false;
            
            ShowFoldersInBrowser = true;
            ShowFolderNavigator = true;
            ShowFolderIconsInFolderNavigator = true;
            ShowTooltipsOnBrowserItems = true;
            IncludeCommentsInTooltips = true;
            IncludeFileInformationInTooltips = true;

            CompatibleModelsList = new List<ClientPrintCompatibleModelDefinition>();

            ZatarPrinterConfigurations = new Dictionary<Guid, ZatarPrinterConfiguration>();
            UserPrinterConfigurationNames = new Dictionary<Guid, List<string>>();

            // These two models are hidden by default, but once a PrintSettings element exists the
            // list is replaced by what the XML holds, even if that is empty.
            PrinterModelsBlackList = new List<string>()
              {
                 "Microsoft XPS Document Writer",
                 "Microsoft Shared Fax Driver"
              };
        }

        /// <summary>
        /// Loads this object with settings values read from an XElement fragment
        /// </summary>
        /// <param name="settingsElement"></param>
        private void LoadSettings(XElement settingsElement)
        {
            // A null element leaves every default in place.
            if (settingsElement == null)
            {
                return;
            }

            // Load general settings if present
            XElement generalSettings = settingsElement.Element("GeneralSettings");
            if (generalSettings != null)
            {
                ImmediatelyPrint = generalSettings.AttributeAsBool("ImmediatelyPrint", ImmediatelyPrint);

                // Values are matched case-insensitively; an unrecognized value leaves the current
                // setting unchanged.
                switch (generalSettings.AttributeAsString("PrintMessagesToShow", "ErrorsAndWarnings").ToLowerInvariant())
                {
                    case "errors":
                        PrintMessagesToShow = PrintMessagesType.Errors;
                        break;

                    case "errorsandwarnings":
                        PrintMessagesToShow = PrintMessagesType.ErrorsAndWarnings;
                        break;

                    case "errorswarningsandinfo":
                        PrintMessagesToShow = PrintMessagesType.ErrorsWarningsAndInfo;
                        break;
                }

                ShowFoldersInBrowser = generalSettings.AttributeAsBool("ShowFoldersInBrowser", ShowFoldersInBrowser);
                ShowFolderNavigator = generalSettings.AttributeAsBool("ShowFolderNavigator", ShowFolderNavigator);
                ShowFolderIconsInFolderNavigator = generalSettings.AttributeAsBool("ShowFolderIconsInFolderNavigator", ShowFolderIconsInFolderNavigator);
                ShowTooltipsOnBrowserItems = generalSettings.AttributeAsBool("ShowTooltipsOnBrowserItems", ShowTooltipsOnBrowserItems);
                IncludeCommentsInTooltips = generalSettings.AttributeAsBool("IncludeCommentsInTooltips", IncludeCommentsInTooltips);
                IncludeFileInformationInTooltips = generalSettings.AttributeAsBool("IncludeFileInformationInTooltips", IncludeFileInformationInTooltips);

                OverrideDefaultInstructionalText = generalSettings.AttributeAsBool("OverrideDefaultInstructionalText", OverrideDefaultInstructionalText);
                CustomInstructionalText = generalSettings.AttributeAsString("CustomInstructionalText", CustomInstructionalText);
            }

            XElement securitySettings = settingsElement.Element("SecuritySettings");
            if (securitySettings != null)
            {
                // If in demo mode, force no authentication
                if (ServerSettings.DemoMode)
                {
                    AuthenticationType = AuthenticationType.NoAuthentication;
                }

                else switch (securitySettings.AttributeAsString("AuthenticationType", "AuthenticationOverHTTP").ToLowerInvariant())
                {
                    case "authenticationoverhttp":
                        AuthenticationType = AuthenticationType.AuthenticationOverHTTP;
                        break;

                    case "authenticationoverhttps":
                        AuthenticationType = AuthenticationType.AuthenticationOverHTTPS;
                        break;

                    case "noauthentication":
                        AuthenticationType = AuthenticationType.NoAuthentication;
                        break;
                }

                DisablePrinterSelection = securitySettings.AttributeAsBool("DisablePrinterSelection", DisablePrinterSelection);
                DisablePrintQuantity = securitySettings.AttributeAsBool("DisablePrintQuantity", DisablePrintQuantity);
                DisableDocumentSearch = securitySettings.AttributeAsBool("DisableDocumentSearch", DisableDocumentSearch);
                DisablePrintPreview = securitySettings.AttributeAsBool("DisablePrintPreview", DisablePrintPreview);
                DisableChangingViewOptions = securitySettings.AttributeAsBool("DisableChangingViewOptions", DisableChangingViewOptions);
            }

            XElement printSettings = settingsElement.Element("PrintSettings");
            if (printSettings != null)
            {
                AllowServerPrinting = printSettings.AttributeAsBool("AllowServerPrinting", AllowServerPrinting);
                AllowClientPrinting = printSettings.AttributeAsBool("AllowClientPrinting", AllowClientPrinting);
                AllowPDFPrinting = printSettings.AttributeAsBool("AllowPDFPrinting", AllowPDFPrinting);
                AllowZatarPrinting = printSettings.AttributeAsBool("AllowZatarPrinting", AllowZatarPrinting);
                AllowUserDefinedPrinterConfigurations = printSettings.AttributeAsBool("AllowUserDefinedPrinterConfigurations", AllowUserDefinedPrinterConfigurations);
                EnableJavaApplet = printSettings.AttributeAsBool("EnableJavaApplet", EnableJavaApplet);
                EnableWebPrintService = printSettings.AttributeAsBool("EnableWebPrintService", EnableWebPrintService);

                // Load in the printer model blacklist
                PrinterModelsBlackList = new List<string>();

                XElement blackListElement = printSettings.Element("PrinterModelsBlackList");
                if (blackListElement != null)
                {
                    foreach (XElement printerEelment in blackListElement.Elements("Printer"))
                    {
                        // Each Printer element must carry a model attribute; without one this
                        // throws, and that exception is not caught here.
                        PrinterModelsBlackList.Add(printerEelment.Attribute("model").Value);
                    }
                }

                // Load in the printers list
                PrintersList = new List<PrinterInfo>();
                // Each Printer element holds a JSON PrinterInfo; one bad entry stops the loop,
                // keeping the printers read so far and skipping the rest.
                JavaScriptSerializer serializer = new JavaScriptSerializer();
                try
                {
                    XElement printersListElement = printSettings.Element("PrintersList");
                    if (printersListElement != null)
                    {
                        foreach (XElement printerChoice in printersListElement.Elements("Printer"))
                        {
                            PrinterInfo info = serializer.Deserialize<PrinterInfo>(printerChoice.Value);
                            if (info != null)
                            {
                                // Refreshes derived fields after deserialization, before the
                                // printer is added to the list.
                                info.UpdateValueAndClientName();
                                PrintersList.Add(info);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Exception(ex, "Error de-serializing printer info list");
                }

                // Load in the Zatar printer configurations
                XElement printerConfigurationsElement = printSettings.Element("ZatarPrinterConfigurations");
                if (printerConfigurationsElement != null)
                {
                    foreach (XElement printerConfigElement in printerConfigurationsElement.Elements("ZatarPrinterConfiguration"))
                    {
                        ZatarPrinterConfiguration config = new ZatarPrinterConfiguration(printerConfigElement);
                        // Keyed by configuration ID, so a later duplicate ID replaces the earlier
                        // one instead of throwing.
                        ZatarPrinterConfigurations[config.PrinterConfigurationID] = config;
                    }
                }

                // Load in ClientPrint compatible models (used to create zatar printer configuraitons from print wizards)
                CompatibleModelsList = new List<ClientPrintCompatibleModelDefinition>();

                XElement compatibileModelDefinitions = printSettings.Element("ClientPrintCompatibleModels");
                if (compatibileModelDefinitions != null)
                {
                    // The element name is matched exactly as written here and must stay in step
                    // with what ClientPrintCompatibleModelDefinition.ExportToXml writes.
                    foreach (XElement modelElement in compatibileModelDefinitions.Elements("CompatibileModelDefinition"))
                        {
                            ClientPrintCompatibleModelDefinition modelDef = new ClientPrintCompatibleModelDefinition(modelElement);
                            CompatibleModelsList.Add(modelDef);
                        }
                }

                // Load in the user printer configuration lists
                UserPrinterConfigurationNames = new Dictionary<Guid,List<string>>();

                XElement userPrinterConfigurationNames = printSettings.Element("UserPrinterConfigurationNames");
                if (userPrinterConfigurationNames != null)
                {
                    foreach (XElement userElement in userPrinterConfigurationNames.Elements("User"))
                    {
                        // Users whose ID is missing or unparsable are skipped; a duplicate ID
                        // replaces the earlier user's list.
                        Guid userID = userElement.AttributeAsGuid("ID", Guid.Empty);
                        if (userID != Guid.Empty)
                        {
                            UserPrinterConfigurationNames[userID] = new List<string>();
                            foreach (XElement configElement in userElement.Elements("Printer"))
                            {
                                // Entries with no Name or an empty Name are dropped.
                                string configName = configElement.AttributeAsString("Name", null);
                                if (!string.IsNullOrEmpty(configName))
                                    UserPrinterConfigurationNames[userID].Add(configName);
                            }
                        }
                    }
                }
            }

            // Advanced Settings
            XElement advancedSettings = settingsElement.Element("AdvancedSettings");
            if (advancedSettings != null)
            {
                // Read as written, with no range check, so a zero or negative value passes
                // through.
                MaxNumberOfPrintPreviewImages = advancedSettings.AttributeAsInt("MaxNumberOfPrintPreviewImages", MaxNumberOfPrintPreviewImages);
                SaveAfterPrint = advancedSettings.AttributeAsBool("SaveAfterPrint", SaveAfterPrint);

                // Case-insensitive; an unknown value keeps the current condition.
                switch (advancedSettings.AttributeAsString("SaveAfterPrintCondition", "IfModified").ToLowerInvariant())
                {
                    case "always":
                        SaveAfterPrintCondition = DocumentSaveConditions.Always;
                        break;

                    case "ifmodified":
                        SaveAfterPrintCondition = DocumentSaveConditions.IfModified;
                        break;

                    case "ifserialized":
                        SaveAfterPrintCondition = DocumentSaveConditions.IfSerialized;
                        break;
                }
            }
        }
        #endregion
       
        #region Public Methods

        /// <summary>
        /// Exports the PrintPortal settings to an XML formatted object and returns
        /// the resulting string
        /// </summary>
        public string ExportToXML()
        {
            JavaScriptSerializer serializer = new JavaScriptSerializer();
        
            // Save the printers list
            XElement printersListElement = new XElement("PrintersList");
            if (PrintersList != null)
            {
                foreach (PrinterInfo info in PrintersList)
                {
                    XElement printerElement = new XElement("Printer");
                    // Writes info.Value, which LoadSettings reads back as PrinterInfo JSON, so
                    // Value must hold that serialized form.
                    printerElement.Value = info.Value;
                    printersListElement.Add(printerElement);
                }
            }

            // Save the printer blacklist
            XElement blackListXML = new XElement("PrinterModelsBlackList");

            // Assumes the blacklist, model list and dictionaries are non-null, as Initialize and
            // LoadSettings always leave them.
            foreach (string printerModel in PrinterModelsBlackList)
            {
                XElement printerElement = new XElement("Printer",
                    new XAttribute("model", printerModel));
                blackListXML.Add(printerElement);
            }


            XElement compatibilityXML = new XElement("ClientPrintCompatibleModels");

            foreach (ClientPrintCompatibleModelDefinition modelDef in CompatibleModelsList)
            {
                XElement modelXML = modelDef.ExportToXml();
                compatibilityXML.Add(modelXML);
            }

            XElement configurationsXML = new XElement("ZatarPrinterConfigurations");

            foreach (Guid configID in ZatarPrinterConfigurations.Keys)
            {
                configurationsXML.Add(ZatarPrinterConfigurations[configID].ExportToXML());
            }

            XElement userPrinterNamesXML = new XElement("UserPrinterConfigurationNames");

            foreach (Guid userID in UserPrinterConfigurationNames.Keys)
            {
                XElement userElement = new XElement("User",
                    new XAttribute("ID", userID));
                foreach (string name in UserPrinterConfigurationNames[userID])
                {
                    XElement nameElement = new XElement("Printer",
                        new XAttribute("Name", name));
                    userElement.Add(nameElement);
                }
                userPrinterNamesXML.Add(userElement);
            }

            // General document setting
            XDocument doc = new XDocument(
                new XElement("BarTenderPrintPortalSettings",
                    new XElement("GeneralSettings",
                        new XAttribute("ImmediatelyPrint", ImmediatelyPrint),
                        new XAttribute("PrintMessagesToShow", PrintMessagesToShow.ToString()),
                        new XAttribute("ShowFoldersInBrowser", ShowFoldersInBrowser),
                        new XAttribute("ShowFolderNavigator", ShowFolderNavigator),
                        new XAttribute("ShowFolderIconsInFolderNavigator", ShowFolderIconsInFolderNavigator),
                        new XAttribute("ShowTooltipsOnBrowserItems", ShowTooltipsOnBrowserItems),
                        new XAttribute("IncludeCommentsInTooltips", IncludeCommentsInTooltips),
                        new XAttribute("IncludeFileInformationInTooltips", IncludeFileInformationInTooltips),
                        new XAttribute("OverrideDefaultInstructionalText", OverrideDefaultInstructionalText),
                        new XAttribute("CustomInstructionalText", CustomInstructionalText)
                    ),
                    new XElement("SecuritySettings",
                        new XAttribute("AuthenticationType", AuthenticationType.ToString()),
                        new XAttribute("DisablePrinterSelection", DisablePrinterSelection),
                        new XAttribute("DisablePrintQuantity", DisablePrintQuantity),
                        new XAttribute("DisableDocumentSearch", DisableDocumentSearch),
                        new XAttribute("DisablePrintPreview", DisablePrintPreview),
                        new XAttribute("DisableChangingViewOptions", DisableChangingViewOptions)
                    ),
                    new XElement("PrintSettings",
                        new XAttribute("AllowServerPrinting", AllowServerPrinting),
                        new XAttribute("AllowClientPrinting", AllowClientPrinting),
                        new XAttribute("AllowPDFPrinting", AllowPDFPrinting),
                        new XAttribute("AllowZatarPrinting", AllowZatarPrinting),
                        new XAttribute("AllowUserDefinedPrinterConfigurations", AllowUserDefinedPrinterConfigurations),
                        new XAttribute("EnableJavaApplet", EnableJavaApplet),
                        new XAttribute("EnableWebPrintService", EnableWebPrintService),
                        printersListElement,
                        blackListXML,
                        compatibilityXML,
                        configurationsXML,
                        userPrinterNamesXML
                    ),
                    new XElement("AdvancedSettings",
                        new XAttribute("SaveAfterPrint", SaveAfterPrint),
                        new XAttribute("SaveAfterPrintCondition", this.SaveAfterPrintCondition.ToString()),
                        new XAttribute("MaxNumberOfPrintPreviewImages", MaxNumberOfPrintPreviewImages)
                    )
                )
            );

            // Produces an indented document whose root holds the elements LoadSettings looks for
            // under the same names.
            return doc.ToString(SaveOptions.None);
        }
        #endregion

        #region ICloneable implentation

        public object Clone()
        {
            // Implements a "deep copy" by explicitly cloning each object member, including member objects.

            AdminSettings clonedSettings = (AdminSettings)this.MemberwiseClone();

            // Deep copy List<string>
            List<string> clonedList = new List<string>();
            foreach (string listItem in this.PrinterModelsBlackList)
                clonedList.Add(listItem);
            clonedSettings.PrinterModelsBlackList = clonedList;

            // Deep copy List<PrinterInfo>
            List<PrinterInfo> clonedPrintersList = new List<PrinterInfo>();
            foreach (PrinterInfo info in this.PrintersList) {
                // Element copies depend on PrinterInfo.Clone; the same applies to the model and
                // Zatar configuration Clone calls below.
                PrinterInfo clonedInfo = (PrinterInfo)info.Clone();
                clonedPrintersList.Add(clonedInfo);
            }
            clonedSettings.PrintersList = clonedPrintersList;

            // Deep copy List<ClientPrintCompatibleModelDefinition>

            List<ClientPrintCompatibleModelDefinition> clonedCompatibleModelsList = new List<ClientPrintCompatibleModelDefinition>();
            foreach (ClientPrintCompatibleModelDefinition clientPrintModelDefintion in this.CompatibleModelsList)
            {
                ClientPrintCompatibleModelDefinition clonedClientPrintModelDefintion = (ClientPrintCompatibleModelDefinition)clientPrintModelDefintion.Clone();
                clonedCompatibleModelsList.Add(clonedClientPrintModelDefintion);
            }
            clonedSettings.CompatibleModelsList = clonedCompatibleModelsList;

            // Deep copy ZatarConfigDictionary
            Dictionary<Guid, ZatarPrinterConfiguration> clonedZatarPrinterConfigurations = new Dictionary<Guid, ZatarPrinterConfiguration>();
            foreach (Guid zatarConfigID in this.ZatarPrinterConfigurations.Keys)
            {
                clonedZatarPrinterConfigurations[zatarConfigID] = (ZatarPrinterConfiguration)(this.ZatarPrinterConfigurations[zatarConfigID].Clone());
            }
            clonedSettings.ZatarPrinterConfigurations = clonedZatarPrinterConfigurations;

            // Deep copy UserPrinterConfigurationNames 
            Dictionary<Guid, List<string>> clonedUserPrinterConfigurationNames = new Dictionary<Guid, List<string>>();
            foreach (Guid userPrinterName in this.UserPrinterConfigurationNames.Keys)
            {
                // Strings are immutable, so copying the references gives each user a list of its
                // own.
                clonedUserPrinterConfigurationNames[userPrinterName] = new List<string>();
                foreach (string configName in this.UserPrinterConfigurationNames[userPrinterName])
                {
                    clonedUserPrinterConfigurationNames[userPrinterName].Add(configName);
                }
            }
            clonedSettings.UserPrinterConfigurationNames = clonedUserPrinterConfigurationNames;

            return clonedSettings;
        }
        #endregion
    }
}
