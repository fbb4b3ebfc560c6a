/*
 * Turns the JSON posted from a data-entry form into a map from field name to the value to use when
 * printing. Word-processor HTML is converted to RTF, and image-capture paths are replaced by the
 * Base64 bytes of a file under the application root. For the current user, it can also store
 * chosen values as form defaults or autocomplete entries, saving settings once after all fields
 * are processed. IsWithinApplicationRoot and IsImageData guard the image file read.
 */
using Seagull.Web.BarTender.Database;
using System;
using System.Collections.Generic;
using System.IO;
using System.Web;
using System.Web.Script.Serialization;

namespace Seagull.Web.BarTender.PrintPortal.DataEntry
{
    public class DataEntryData
    {
        /// <summary>
        /// Gets the data entry values.
        /// </summary>
        /// <value>
        /// The data entry values.
        /// </value>
        public Dictionary<String, String> DataEntryValues { get; private set; }
        /// <summary>
        /// Gets the document id.
        /// </summary>
        /// <value>
        /// The document id.
        /// </value>
        public Guid DocumentID { get; set; }
        /// <summary>
        /// Identifies the form whose saved defaults and autocomplete values are updated; Guid.Empty
        /// when not supplied.
        /// </summary>
        public Guid DataEntryFormID { get; set; }
        /// <summary>
        /// Minimum constructor
        /// </summary>
        public DataEntryData()
        {
            // A fresh random document id with no form, and DataEntryValues left unset.
            this.DocumentID = Guid.NewGuid();
            this.DataEntryFormID = Guid.Empty;
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="DataEntryData"/> class.
        /// </summary>
        /// <param name="documentID">The document ID.</param>
        /// <param name="jsonData">The json data.</param>
        public DataEntryData(Guid documentID, Guid dataEntryFormID, String jsonData)
        {
            this.DocumentID = documentID;
            this.DataEntryFormID = dataEntryFormID;

            // An empty document id is only logged; building the values continues.
            if (this.DocumentID == Guid.Empty) { Log.Error("Did not provide a valid document id"); }

            // With no JSON, the result is an empty map and no user or settings lookup happens.
            if (String.IsNullOrEmpty(jsonData))
            {
                this.DataEntryValues = new Dictionary<string, string>();
                return;
            }

            UserProvider upUserProvider = new UserProvider();

            User User = upUserProvider.CurrentUser;
            // Without a signed-in user, settings go into a throwaway object that is never
            // saved.
            UserSetting Settings = (User != null) ? User.Settings : new UserSetting();

            this.DataEntryValues = new Dictionary<string, string>();

            // Expected shape: each field name maps to an object with the keys ControlValue,
            // ControlType, UpdateDefaultValue and StoreAutocompleteUserValue, e.g.
            // {"Qty":{"ControlValue":"5","ControlType":"TextBox","UpdateDefaultValue":"true","StoreAutocompleteUserValue":"false"}}.
            Dictionary<string, Dictionary<string, string>> jsonValues = new JavaScriptSerializer().Deserialize<Dictionary<string, Dictionary<string, string>>>(jsonData);
            if (jsonValues != null)
            {
                Boolean save = false;
                foreach (String propertyName in jsonValues.Keys)
                {
                    Dictionary<String, String> property = jsonValues[propertyName];

                    // Fields without a ControlValue key are left out of DataEntryValues entirely.
                    if (property.ContainsKey("ControlValue"))
                    {
                        // A JSON null becomes an empty string, so the conversions and settings
                        // below never see null.
                        if (property["ControlValue"] == null)
                        {
                            property["ControlValue"] = String.Empty;
                        }

                        //is the current control type a word processor input control? if so we should transform the html into RTF
                        switch (property["ControlType"].ToLowerInvariant())
                        {
                            case "dataentrywordprocessorinputcontrol":
                                String wordHtml = property["ControlValue"];
                                String rtf = DataEntryWordProcessorInputControl.ConvertHtmlToRTF(wordHtml);
                                this.DataEntryValues[propertyName] = rtf;
                                break;
                            case "dataentryimagecapturecontrol":
                                String dataEntryControlValue = property["ControlValue"];
                                String imagePath = String.Empty;
                                Byte[] imageData;
                                String serverImagePath;
                                // An empty value means no capture was made, so the bundled default
                                // image is used instead.
                                if (String.IsNullOrEmpty(dataEntryControlValue))
                                {
                                    serverImagePath = HttpContext.Current.Server.MapPath("~/Content/Images/image-capture-default.png");
                                }
                                else
                                {
                                    serverImagePath = HttpContext.Current.Server.MapPath(dataEntryControlValue);
                                }
                                // Any failure here (outside the root, unreadable file, not an
                                // image) is only logged, and the field gets an empty string.
                                try
                                {
                                    if (!IsWithinApplicationRoot(serverImagePath))
                                    {
                                        throw new UnauthorizedAccessException("Image path is outside of the application folder.");
                                    }
                                    imageData = File.ReadAllBytes(serverImagePath);
                                    if (!IsImageData(imageData))
                                    {
                                        throw new InvalidDataException("File does not contain image data.");
                                    }
                                    // The field holds the image bytes as Base64 text, not a path.
                                    imagePath = Convert.ToBase64String(imageData);
                                }
                                catch (Exception ex)
                                {
                                    Log.Exception(ex, "Failed to read image data from path {0}", serverImagePath);
                                }
                                DataEntryValues[propertyName] = imagePath;
                                break;
                            default:
                                this.DataEntryValues[propertyName] = property["ControlValue"];
                                break;
                        }

                        Boolean updateDefault = false;
                        // TryParse accepts "true" in any letter case; any other text leaves the
                        // flag false. The key itself must be present.
                        Boolean.TryParse(property["UpdateDefaultValue"], out updateDefault);
                        if (updateDefault)
                        {
                            // Stores the value after conversion, so an image field saves Base64
                            // text and a word-processor field saves RTF.
                            Settings.UpdateDefaultDataEntryFormValue(this.DataEntryFormID, propertyName, this.DataEntryValues[propertyName]);
                            save = true;
                        }

                        Boolean storeValue = false;
                        Boolean.TryParse(property["StoreAutocompleteUserValue"], out storeValue);
                        if (storeValue)
                        {
                            Settings.UpdateDataEntryAutoCompleteValue(this.DataEntryFormID, propertyName, this.DataEntryValues[propertyName]);
                            save = true;
                        }
                    }
                }

                // Settings are written once for all fields; without a user the throwaway settings
                // object is simply dropped.
                if (save && User != null)
                {
                    Boolean success = upUserProvider.SaveCurrentUserSettings(Settings.ExportToXML(), User.UserName);
                    if (!success)
                    {
                        Log.Error("Failed to update default data entry data for user {0}", User.UserName);
                        return;
                    }
                }
            }
            else
            {
                // Reached when the deserializer returns null, e.g. for the JSON text "null"; the
                // result is an empty map.
                Log.Error("Failed to parse data entry JSON data.");
                this.DataEntryValues = new Dictionary<string, string>();
            }
        }

        /// <summary>
        /// Compares full paths after GetFullPath resolves any ".." segments, ignoring case.
        /// </summary>
        private static Boolean IsWithinApplicationRoot(String path)
        {
            String root = Path.GetFullPath(HttpRuntime.AppDomainAppPath);
            // The trailing separator stops a sibling folder from matching, e.g. root "C:\app\"
            // rejects "C:\app2\x.png" that a bare "C:\app" prefix would accept.
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                root += Path.DirectorySeparatorChar;
            }
            String fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Asks System.Drawing to decode the bytes with validation on, then disposes the image
        /// right away.
        /// </summary>
        private static Boolean IsImageData(Byte[] data)
        {
            try
            {
                using (MemoryStream stream = new MemoryStream(data))
                using (System.Drawing.Image.FromStream(stream, false, true))
                {
                    return true;
                }
            }
            catch (ArgumentException)
            {
                // Only ArgumentException, raised for an unrecognised format, means "not an image";
                // other exceptions reach the caller's catch.
                return false;
            }
        }
    }
}
