/*
 * Stores Print Portal users in the BarTender system database and keeps each user's personal
 * settings as an XML string beside the account. UserProvider opens a new
 * BarTenderSystemDatabaseContext for every call to find, create or update a user. FindUser then
 * turns the stored SettingsXML into a UserSetting object, and SaveCurrentUserSettings writes a
 * settings string back without checking its content. Passwords are stored encrypted with
 * StringEncryptor and PASSKEY, and User.HasPermission decrypts them to ask SecurityManager whether
 * the account holds a permission. UserSetting holds the printer list, Zatar printer configurations
 * and per-form data entry defaults and autocomplete values, and reads and writes them under the
 * same element names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.Mvc;
using System.Web.Script.Serialization;
using Seagull.BarTender.Print;
using Seagull.BarTender.Print.Database;
using System.Xml;
using System.Management;
using System.Windows.Forms;
using System.Data;
using System.Data.SqlClient;
using Seagull.Security;
using Seagull.Framework;
using Seagull.Forms;

namespace Seagull.Web.BarTender.Database
{
    /// <summary>
    /// Database entity for one Print Portal account, read from and written to the PrintPortalUsers
    /// set. Settings is filled from SettingsXML by UserProvider.FindUser after loading, not by the
    /// database.
    /// </summary>
    public class User
    {
        /// <summary>
        /// The database generates the key as an identity value, so CreateUser never assigns UserId
        /// and the value is known only after SaveChanges.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Key]
        [System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedAttribute(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.Identity)]
        public Guid UserId { get; set; }
        public string UserName { get; set; }
        /// <summary>
        /// Holds the password as text returned by StringEncryptor.Encrypt with
        /// UserProvider.PASSKEY, never as plain text. HasPermission decrypts it with the same key.
        /// </summary>
        public string Password { get; set; }
        /// <summary>
        /// Persisted form of Settings. An empty value makes FindUser create default settings
        /// instead of parsing XML.
        /// </summary>
        public string SettingsXML { get; set; }

        /// <summary>
        /// Not stored in the database. It stays null until one of the InitialzeUserSettings
        /// overloads runs, and if parsing SettingsXML throws in FindUser it stays null on the
        /// returned user.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public UserSetting Settings { get; set; }        

        /// <summary>
        /// True when the account holds PrintBarTenderFormat, or when authentication is turned off,
        /// as HasPermission decides.
        /// </summary>
        public bool CanRun()
        {
            return HasPermission(SecurityPermission.PrintBarTenderFormat);
        }

        /// <summary>
        /// True when the account holds ConfigureBarTenderFormat, or when authentication is turned
        /// off, as HasPermission decides.
        /// </summary>
        public bool IsAdmin()
        {
            return HasPermission(SecurityPermission.ConfigureBarTenderFormat);
        }

        public void InitialzeUserSettings()
        {
            Settings = new UserSetting();
        }

        /// <summary>
        /// Expects the root element of the settings document, whose child sections UserSetting
        /// looks up by name.
        /// </summary>
        public void InitialzeUserSettings(System.Xml.Linq.XElement userSettingsElement)
        {
            Settings = new UserSetting(userSettingsElement);
        }

        /// <summary>
        /// Split the user and domain name and if the domain name is empty, set it to the machine name.
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="splitUserName"></param>
        /// <param name="splitDomainName"></param>
        public static void SplitUserAndDomainName(string userName, out string splitUserName, out string splitDomainName)
        {
            // The defaults apply when there is no backslash: "alice" gives user "alice" and the
            // local machine name as domain.
            splitUserName = userName;
            splitDomainName = Environment.MachineName;
            try
            {
                if (userName.IndexOf("\\") != -1)
                {
                    string[] nameParts = userName.Split(new char[] { '\\' });
                    // A name with more than one backslash, such as "a\b\c", gives three parts. It
                    // is logged and the outputs keep the whole name and the machine name.
                    if (nameParts.Length == 2)
                    {
                        splitDomainName = nameParts[0];
                        splitUserName = nameParts[1];
                    }
                    else
                    {
                        Log.Error("Could not Split user name and domain name from {0}", userName);
                    }
                }
            }
            catch (Exception ex)
            {
                // A null userName throws from IndexOf and lands here, leaving splitUserName null
                // and the domain set to the machine name.
                Log.Exception(ex, "Could not Split user name and domain name");
            }
        }

        /// <summary>
        /// Will test whether this user has the specified permission in the Windows security manager.
        /// </summary>
        private bool HasPermission(SecurityPermission permission)
        {
            // Settings are read again on every check, so a change to the authentication type
            // affects the next call without a restart.
            AdminSettingsFactory settingsFactory = new AdminSettingsFactory();
            AdminSettings settings = settingsFactory.CurrentSettings;

            if (settings.AuthenticationType == AuthenticationType.None)
            {
                //The application is configured to not do authentication so we will just return true.
                return true;
            }

            try
            {
                string splitUserName;
                string splitDomainName;
                //Split the user name and domain name
                SplitUserAndDomainName(this.UserName, out splitUserName, out splitDomainName);
                string callingUser = String.Empty;
                //Get the calling user (user running Print Portal).
                using (CurrentUserImpersonator i = new CurrentUserImpersonator())
                {
                    // The identity of the process user is captured as a string inside the
                    // impersonation scope. SecurityManager receives it as the calling user while
                    // it impersonates the stored account.
                    callingUser = i.Identity.User.ToString();
                }

                // Decrypts the stored password with the same PASSKEY used when it was written. A
                // password encrypted under another key makes this fail or throw, and any throw is
                // caught below and gives false.
                return SecurityManager.Instance.ImpersonateUserHasEffectivePermission(callingUser, splitUserName, StringEncryptor.Decrypt(Password, UserProvider.PASSKEY), splitDomainName, permission); 
            }
            catch (Exception ex)
            {
                Log.Exception(ex, "Failed to check permission for user {0}", UserName);
            }
            // Reached only after an exception, so a failed lookup, impersonation or decryption
            // denies the permission.
            return false;
        }
    }

    public class UserProvider
    {
        public static readonly string UNAUTHENTICATEDUSER = "DefaultPrintPortalUser";
        public static readonly string UNAUTHENTICATEDPASSWORD = "DefaultPassword";
        /// <summary>
        /// The same key is used by CreateUser and UpdateUserPassword to encrypt and by
        /// User.HasPermission to decrypt. Passwords already stored can only be read back with the
        /// key they were written with.
        /// </summary>
        public const string PASSKEY = "PASSKEY_PLACEHOLDER";

        public UserProvider ()
        {

        }

        /// <summary>
        /// Needs an active HTTP request, since it reads HttpContext.Current. An anonymous request
        /// has an empty name, so FindUser returns null.
        /// </summary>
        public User CurrentUser
        {
            get 
            {
                return FindUser(HttpContext.Current.User.Identity.Name);
            }
        }

        /// <summary>
        /// Returns null for an empty name, for an unknown name and for any database error. If only
        /// the settings step fails, the user is still returned, but its Settings may be null.
        /// </summary>
        public User FindUser(string userName)
        {
            User user = null;
            if (String.IsNullOrEmpty(userName))
            {
                return null;
            }

            try
            {
                using(BarTenderSystemDatabaseContext barTenderSystemDatabaseContext = new BarTenderSystemDatabaseContext())
                {
                    // The lookup runs twice: Count checks for a match, then First loads it.
                    // Duplicate user names yield the first row the query returns.
                    if (barTenderSystemDatabaseContext.PrintPortalUsers.Where(t => t.UserName == userName).Count() > 0)
                    {
                        user = barTenderSystemDatabaseContext.PrintPortalUsers.Where(t => t.UserName == userName).First();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex, "Error finding user {0} in database", userName);
                return null;
            }
            try
            {
                if (user != null)
                {
                    if (string.IsNullOrEmpty(user.SettingsXML))
                    {
                        user.InitialzeUserSettings();
                    }
                    else
                    {
                        // The whole SettingsXML string is parsed as one element and handed to
                        // UserSetting. Malformed XML throws here and is logged by the handler
                        // below.
                        user.InitialzeUserSettings(System.Xml.Linq.XElement.Parse(user.SettingsXML));
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex, "Error finding user {0} in database", userName);
            }

            return user;
        }

        /// <summary>
        /// Returns false when the name already exists or the database throws, and true after the
        /// row is saved. User names are compared with whatever equality the database applies.
        /// </summary>
        public bool CreateUser(string userName, string password)
        {
            try
            {
                User user = new User();
                user.UserName = userName;
                // The password is encrypted before the duplicate check, so the check costs one
                // encryption even when it rejects the name.
                user.Password = StringEncryptor.Encrypt(password, PASSKEY);
                // New users start with an empty SettingsXML, which FindUser later turns into
                // default settings.
                user.SettingsXML = string.Empty;
                user.Settings = new UserSetting();

                using (BarTenderSystemDatabaseContext barTenderSystemDatabaseContext = new BarTenderSystemDatabaseContext())
                {
                    //Test that user does not exist.
                    if (barTenderSystemDatabaseContext.PrintPortalUsers.Where(t => t.UserName == userName).Count() > 0)
                    {
                        return false;
                    }

                    //Save.
                    barTenderSystemDatabaseContext.PrintPortalUsers.Add(user);
                    barTenderSystemDatabaseContext.SaveChanges();
                    return true;
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex, "Error creating user {0} in database", userName);
                return false;
            }
        }

        public bool UpdateUserPassword(string userName, string password)
        {
            try
            {
                User user = null;
                using (BarTenderSystemDatabaseContext barTenderSystemDatabaseContext = new BarTenderSystemDatabaseContext())
                {
                    // Loaded inside the same context that saves it, so change tracking picks up
                    // the new Password on SaveChanges.
                    user = barTenderSystemDatabaseContext.PrintPortalUsers.Where(t => t.UserName == userName).FirstOrDefault();
                    if (user != null)
                    {
                        user.Password = StringEncryptor.Encrypt(password, PASSKEY);
                        barTenderSystemDatabaseContext.SaveChanges();
                    }
                    else
                    {
                        Log.Error("User {0} cound not be found in database.", userName);
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex, "Error updating password for user {0}.", userName);
                return false;
            }

            // True only when a matching user was found and the save did not throw.
            return true;
        }

        /// <summary>
        /// The user is chosen by the userName argument, not by the request's identity. settingsXML
        /// is stored exactly as given and is only parsed on the next FindUser.
        /// </summary>
        public bool SaveCurrentUserSettings(string settingsXML, string userName)
        {
            try
            {
                User user = null;
                using (BarTenderSystemDatabaseContext barTenderSystemDatabaseContext = new BarTenderSystemDatabaseContext())
                {
                    user = barTenderSystemDatabaseContext.PrintPortalUsers.Where(t => t.UserName == userName).FirstOrDefault();
                    if (user != null)
                    {
                        user.SettingsXML = settingsXML;
                        barTenderSystemDatabaseContext.SaveChanges();
                    }
                    else
                    {
                        Log.Error("User {0} cound not be found in database.", userName);
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex, "Error saving settings for user {0}.", userName);
                return false;
            }

            return true;
        }
    }

    public class UserSetting
    {
        /// <summary>
        /// Per-form default values, keyed by form ID and then by control name. Initialize fills it,
        /// ExportToXML writes it, and the two DefaultDataEntry methods read and change it.
        /// </summary>
        Dictionary<Guid, Dictionary<string, string>> _dataEntryFormDefaultValues;
        /// <summary>
        /// Per-form autocomplete history, keyed by form ID and then by control name, each holding a
        /// list of distinct values in the order they were added.
        /// </summary>
        Dictionary<Guid, Dictionary<string, List<string>>> _dataEntryAutoCompleteValues;

        public List<PrintPortal.PrinterInfo> UserPrintersList { get; set; }
        public Dictionary<Guid, PrintPortal.ZatarPrinterConfiguration> ZatarPrinterConfigurations { get; set; }

        public UserSetting()
        {
            UserPrintersList = new List<PrintPortal.PrinterInfo>();
            _dataEntryFormDefaultValues = new Dictionary<Guid, Dictionary<string, string>>();
            _dataEntryAutoCompleteValues = new Dictionary<Guid, Dictionary<string, List<string>>>();
            ZatarPrinterConfigurations = new Dictionary<Guid, PrintPortal.ZatarPrinterConfiguration>();
        }

        /// <summary>
        /// UserPrintersList is not created here because Initialize always creates it first.
        /// </summary>
        public UserSetting(System.Xml.Linq.XElement settingElement)
        {
            _dataEntryFormDefaultValues = new Dictionary<Guid, Dictionary<string, string>>();
            _dataEntryAutoCompleteValues = new Dictionary<Guid, Dictionary<string, List<string>>>();
            ZatarPrinterConfigurations = new Dictionary<Guid, PrintPortal.ZatarPrinterConfiguration>();

            Initialize(settingElement);
        }

        private void Initialize(System.Xml.Linq.XElement settingsElement)
        {
            JavaScriptSerializer jsSerializer = new JavaScriptSerializer();
            // Created before the try, so it exists even if printer parsing fails partway.
            UserPrintersList = new List<PrintPortal.PrinterInfo>();
            // Only the printer section is guarded. An exception in a later section, such as a bad
            // GUID, propagates to the caller, and FindUser catches it.
            try
            {
                System.Xml.Linq.XElement userPrintersElement = settingsElement.Element("UserPrinters");
                if (userPrintersElement != null)
                {
                    foreach (System.Xml.Linq.XElement printerElement in userPrintersElement.Elements("Printer"))
                    {
                        // Each Printer element's text is read as JSON. If one fails, the loop
                        // stops: printers already added are kept, and the remaining ones are
                        // skipped.
                        PrintPortal.PrinterInfo printer = jsSerializer.Deserialize<PrintPortal.PrinterInfo>(printerElement.Value);
                        if (printer != null)
                        {
                            printer.UpdateValueAndClientName();
                            UserPrintersList.Add(printer);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex, "Error deserializing user's printer list");
            }

            PrintPortal.ZatarPrinterConfiguration zatarConfiguration;
            Guid formId;
            Dictionary<string, string> controlValues;
            string controlName;
            string controlValue;
            Guid autoCompleteFormId;
            Dictionary<string, List<string>> autoCompleteControlValues;
            string autoCompleteControlName;
            List<string> autoCompleteValues;

            System.Xml.Linq.XElement zatarPrinterConfigurationsElement = settingsElement.Element("ZatarPrinterConfigurations");
            if (zatarPrinterConfigurationsElement != null)
            {
                foreach (System.Xml.Linq.XElement zatarConfigurationFormElement in zatarPrinterConfigurationsElement.Elements("ZatarPrinterConfiguration"))
                {
                    zatarConfiguration = new PrintPortal.ZatarPrinterConfiguration(zatarConfigurationFormElement);
                    // Keyed by the configuration's own PrinterConfigurationID. A later element
                    // with the same ID replaces an earlier one.
                    ZatarPrinterConfigurations[zatarConfiguration.PrinterConfigurationID] = zatarConfiguration;
                }
            }

            System.Xml.Linq.XElement dataEntryDefaultValuesElement = settingsElement.Element("DataEntryDefaultValues");
            if (dataEntryDefaultValuesElement != null)
            {
                foreach (System.Xml.Linq.XElement dataEntryValueFormElement in dataEntryDefaultValuesElement.Elements("Form"))
                {
                    // A Form without an ID attribute is stored under Guid.Empty, the default
                    // passed here. Two such forms, or two with the same ID, leave only the last
                    // one.
                    formId = dataEntryValueFormElement.AttributeAsGuid("ID", Guid.Empty);
                    controlValues = new Dictionary<string, string>();
                    foreach (System.Xml.Linq.XElement dataEntryValueControlElement in dataEntryValueFormElement.Elements("Control"))
                    {
                        controlName = dataEntryValueControlElement.AttributeAsString("Name", string.Empty);
                        controlValue = dataEntryValueControlElement.AttributeAsString("Value", string.Empty);
                        // A Control without Name or Value is stored under or with an empty string.
                        // A repeated name keeps the last value.
                        controlValues[controlName] = controlValue;
                    }
                    _dataEntryFormDefaultValues[formId] = controlValues;
                }
            }

            System.Xml.Linq.XElement dataEntryAutoCompleteValuesElement = settingsElement.Element("DataEntryAutoCompleteValues");
            if (dataEntryAutoCompleteValuesElement != null)
            {
                foreach (System.Xml.Linq.XElement dataEntryAutoCompleteValueFormElement in dataEntryAutoCompleteValuesElement.Elements("Form"))
                {
                    autoCompleteFormId = dataEntryAutoCompleteValueFormElement.AttributeAsGuid("ID", Guid.Empty);
                    autoCompleteControlValues = new Dictionary<string, List<string>>();
                    foreach (System.Xml.Linq.XElement dataEntryAutoCompleteValueControlElement in dataEntryAutoCompleteValueFormElement.Elements("Control"))
                    {
                        autoCompleteControlName = dataEntryAutoCompleteValueControlElement.AttributeAsString("Name", string.Empty);
                        autoCompleteValues = new List<string>();

                        foreach (System.Xml.Linq.XElement valueElement in dataEntryAutoCompleteValueControlElement.Elements("Value"))
                        {
                            // Each Value element's text becomes one entry, in document order.
                            // Duplicates in the XML are kept here, unlike in
                            // UpdateDataEntryAutoCompleteValue.
                            autoCompleteValues.Add(valueElement.Value);
                        }
                        autoCompleteControlValues[autoCompleteControlName] = autoCompleteValues;
                    }
                    _dataEntryAutoCompleteValues[autoCompleteFormId] = autoCompleteControlValues;
                }
            }
        }

        /// <summary>
        /// Builds the document that FindUser later parses. The root UserSettings element always has
        /// all four sections, each possibly empty, so Initialize finds every section it looks for.
        /// </summary>
        public string ExportToXML()
        {
            System.Xml.Linq.XElement userPrintersElement = new System.Xml.Linq.XElement("UserPrinters");
            System.Xml.Linq.XElement printerElement;
            if (UserPrintersList != null)
            {
                foreach (PrintPortal.PrinterInfo printer in UserPrintersList)
                {
                    printerElement = new System.Xml.Linq.XElement("Printer");
                    // Writes printer.Value as the element text. On reload, Initialize reads that
                    // text as JSON for a PrinterInfo, so a printer survives the round trip only if
                    // Value holds such JSON.
                    printerElement.Value = printer.Value;
                    userPrintersElement.Add(printerElement);
                }
            }

            System.Xml.Linq.XElement zatarPrinterConfigurationsElement = new System.Xml.Linq.XElement("ZatarPrinterConfigurations");
            // The loop variable holds a PrinterConfigurationID, not a form ID. Each configuration
            // writes its own element.
            foreach (Guid formId in ZatarPrinterConfigurations.Keys)
            {
                zatarPrinterConfigurationsElement.Add(ZatarPrinterConfigurations[formId].ExportToXML());
            }

            System.Xml.Linq.XElement dataEntryDefaultValuesElement = new System.Xml.Linq.XElement("DataEntryDefaultValues");
            System.Xml.Linq.XElement dataEntryDefaultValueFormElement;
            Dictionary<string, string> controlValues;
            System.Xml.Linq.XElement dataEntryDefaultValueControlElement;
            foreach (Guid formId in _dataEntryFormDefaultValues.Keys)
            {
                // The GUID becomes the ID attribute text, which Initialize reads back with
                // AttributeAsGuid.
                dataEntryDefaultValueFormElement = new System.Xml.Linq.XElement("Form", new System.Xml.Linq.XAttribute("ID", formId));
                controlValues = _dataEntryFormDefaultValues[formId];
                if (controlValues != null)
                {
                    foreach (string controlName in controlValues.Keys)
                    {
                        // XAttribute does not accept a null value, so a null default stored by
                        // UpdateDefaultDataEntryFormValue makes this throw.
                        dataEntryDefaultValueControlElement = new System.Xml.Linq.XElement("Control", new System.Xml.Linq.XAttribute("Name", controlName), new System.Xml.Linq.XAttribute("Value", controlValues[controlName]));
                        dataEntryDefaultValueFormElement.Add(dataEntryDefaultValueControlElement);
                    }
                }
                dataEntryDefaultValuesElement.Add(dataEntryDefaultValueFormElement);
            }

            System.Xml.Linq.XElement dataEntryAutoCompleteValuesElement = new System.Xml.Linq.XElement("DataEntryAutoCompleteValues");
            System.Xml.Linq.XElement dataEntryAutoCompleteValueFormElement;
            Dictionary<string, List<string>> autoCompleteControlValues;
            System.Xml.Linq.XElement dataEntryAutoCompleteValueControlElement;
            foreach (Guid formId in _dataEntryAutoCompleteValues.Keys)
            {
                dataEntryAutoCompleteValueFormElement = new System.Xml.Linq.XElement("Form", new System.Xml.Linq.XAttribute("ID", formId));
                autoCompleteControlValues = _dataEntryAutoCompleteValues[formId];
                if (autoCompleteControlValues != null)
                {
                    foreach (string controlName in autoCompleteControlValues.Keys)
                    {
                        dataEntryAutoCompleteValueControlElement = new System.Xml.Linq.XElement("Control", new System.Xml.Linq.XAttribute("Name", controlName));
                        List<string> values = autoCompleteControlValues[controlName];
                        if (values != null)
                        {
                            foreach (string value in values)
                            {
                                dataEntryAutoCompleteValueControlElement.Add(new System.Xml.Linq.XElement("Value", value));
                            }
                        }
                        dataEntryAutoCompleteValueFormElement.Add(dataEntryAutoCompleteValueControlElement);
                    }
                }
                dataEntryAutoCompleteValuesElement.Add(dataEntryAutoCompleteValueFormElement);
            }

            System.Xml.Linq.XDocument userSettings = new System.Xml.Linq.XDocument(
                new System.Xml.Linq.XElement("UserSettings",
                    userPrintersElement,
                    zatarPrinterConfigurationsElement,
                    dataEntryDefaultValuesElement,
                    dataEntryAutoCompleteValuesElement));
            // SaveOptions.None produces indented output. The string has no XML declaration, so it
            // can go straight into SettingsXML.
            return userSettings.ToString(System.Xml.Linq.SaveOptions.None);
        }

        /// <summary>
        /// Returns null when the form or control has no entry, and string.Empty when an entry
        /// exists but is null or empty. Callers can tell "never set" from "set to blank": a control
        /// saved with "" gives "", an unknown control gives null.
        /// </summary>
        public string GetDefaultDataEntryFormValue(Guid formID, string controlName)
        {
            if (!_dataEntryFormDefaultValues.ContainsKey(formID))
            {
                return null;
            }

            Dictionary<string, string> controlDataEntryValues = _dataEntryFormDefaultValues[formID];
            if (controlDataEntryValues == null)
            {
                return null;
            }

            if (!controlDataEntryValues.ContainsKey(controlName))
            {
                return null;
            }

            string dataEntryValue = controlDataEntryValues[controlName];
            if (string.IsNullOrEmpty(dataEntryValue))
            {
                return string.Empty;
            }

            return dataEntryValue;
        }

        public void UpdateDefaultDataEntryFormValue(Guid formID, string controlName, string value)
        {
            // Creates the form's control map on first use. The final assignment below is only
            // needed in that case, since an existing map is changed in place.
            Dictionary<string, string> controlDataEntryValues = _dataEntryFormDefaultValues.ContainsKey(formID) ? _dataEntryFormDefaultValues[formID] : new Dictionary<string, string>();
            // Overwrites any earlier value, and null is accepted.
            controlDataEntryValues[controlName] = value;
            _dataEntryFormDefaultValues[formID] = controlDataEntryValues;
        }

        /// <summary>
        /// Never returns null. A missing form, control or list gives a new empty list, and a stored
        /// list is returned itself, so a caller that changes it changes these settings.
        /// </summary>
        public List<string> GetDataEntryAutoCompleteValues(Guid formID, string controlName)
        {
            if (!_dataEntryAutoCompleteValues.ContainsKey(formID))
            {
                return new List<string>();
            }

            Dictionary<string, List<string>> controlDataEntryValues = _dataEntryAutoCompleteValues[formID];
            if (controlDataEntryValues == null)
            {
                return new List<string>();
            }

            if (!controlDataEntryValues.ContainsKey(controlName))
            {
                return new List<string>();
            }

            List<string> dataEntryValues = controlDataEntryValues[controlName];
            if (dataEntryValues == null)
            {
                return new List<string>();
            }

            return dataEntryValues;
        }

        /// <summary>
        /// Records a value once per form and control: adding "A", "B", "A" leaves ["A", "B"].
        /// Comparison is ordinal and case-sensitive, so "a" and "A" are both kept.
        /// </summary>
        public void UpdateDataEntryAutoCompleteValue(Guid formID, string controlName, string value)
        {
            Dictionary<string, List<string>> controlDataEntryValues = _dataEntryAutoCompleteValues.ContainsKey(formID) ? _dataEntryAutoCompleteValues[formID] : new Dictionary<string, List<string>>();
            if (!controlDataEntryValues.ContainsKey(controlName))
            {
                controlDataEntryValues[controlName] = new List<string>();
            }
            List<string> dataEntryValues = controlDataEntryValues[controlName];
            // The stored list is assumed non-null. Only this method and Initialize create lists,
            // and both create them non-null.
            if (!dataEntryValues.Contains(value))
            {
                dataEntryValues.Add(value);
            }
            // Needed when the form's map was created above. For an existing form it stores the
            // same map again.
            _dataEntryAutoCompleteValues[formID] = controlDataEntryValues;
        }
    }
}
