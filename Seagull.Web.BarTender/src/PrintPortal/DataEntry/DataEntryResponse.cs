/*
 * Builds a server-side model of a data entry form from an XML print-task response, for a web print
 * portal. The constructor calls ParseResponse, which finds the Print or ExportPrintPreviewToImage
 * node and its DataEntry element. It opens the archive file named there, parses the archive's
 * DataEntryForms.xml and DataSources.xml, and returns the archived form definition whose name
 * matches the response. CreateControls then builds control objects from that definition in two
 * passes, so record pickers are created only after query-prompt values are recorded. It then links
 * controls to each other, assigns tab order and serializes a JSON map of the input controls.
 * Values come from the query string, the user's remembered settings, or the response's per-control
 * entries.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Script.Serialization;
using System.Xml.Linq;
using Seagull.Forms;
using Seagull.IO;
using Seagull.Web.BarTender.Database;

namespace Seagull.Web.BarTender.PrintPortal.DataEntry
{
    /// <summary>
    /// All work happens in the constructor; afterwards the instance is only read through its
    /// properties, and the helper methods depend on fields the constructor sets in order.
    /// </summary>
    public class DataEntryResponse
    {
        private PrintData _printData;
        /// <summary>
        /// Opened in ParseResponse from the path in the Forms element and passed to every control
        /// constructor so controls can read their resources; disposed in the constructor once
        /// CreateControls has finished.
        /// </summary>
        private XArchive _documentArchive;
        private XDocument _xmlResponse;
        /// <summary>
        /// Name taken from the response's DataEntryForm element and used to pick the matching form
        /// definition inside the archive.
        /// </summary>
        private string _currentDataEntryFormName;
        /// <summary>
        /// The response's DataEntryForm element, not the archived definition; its DataEntryControl
        /// children give the current configuration per control (Name, QueryPrompt, Value) and are
        /// scanned by GetCurrentValue, InitializeQueryPromptNameAndValues and the disable pass.
        /// </summary>
        private XElement _dataEntryFormElement;
        /// <summary>
        /// Source of remembered default values and autocomplete history; never null once the
        /// constructor has run.
        /// </summary>
        private UserSetting _userSettings;

        /// <summary>
        /// Set to true as soon as a DataEntry element is found, even if the archive file or form
        /// definition later turns out to be missing.
        /// </summary>
        public bool DataEntryRequired { get; private set; }
        public Guid DocumentID { get; set; }
        public XDocument DataEntryFormsXML { get; private set; }
        public XDocument DataSourcesXML { get; private set; }
        public TaskTypes TaskType { get; set; }
        /// <summary>
        /// JSON object keyed by control ID; stays null when control creation stops early or the
        /// form has no Controls element.
        /// </summary>
        public string InputControlMapJson { get; private set; }
        public DataEntryFormControl DataEntryForm { get; private set; }
        public List<DataEntryControl> DataEntryControls { get; private set; }
        /// <summary>
        /// Becomes true when any control that is written to the input control map references a
        /// database field.
        /// </summary>
        public bool FormContainsControlReferencingDatabaseField { get; private set; }

        public DataEntryResponse(TaskTypes taskType, XDocument xmlResponse, PrintData printData)
        {
            this._xmlResponse = xmlResponse;
            this.TaskType = taskType;
            this._printData = printData;

            // will be null when anonymous users are required to login
            var currentUser = new UserProvider().CurrentUser;
            // A fresh UserSetting stands in for a missing user, so later lookups need no null
            // check.
            _userSettings = currentUser != null ? currentUser.Settings : new UserSetting();

            DataEntryControls = new List<DataEntryControl>();

            // Returns the archived form definition, or null when the response has no data entry or
            // parsing failed.
            var dataEntryFormElement = ParseResponse();
            if (dataEntryFormElement != null && DataEntryRequired) {
                CreateControls(dataEntryFormElement);

                // Disposal waits until after CreateControls because every control constructor
                // reads from the archive.
                if (_documentArchive != null) {
                    _documentArchive.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns the archived DataEntryForm element matching the response's form name, filling
        /// DocumentID, the two XML properties and the form fields on the way; any exception inside
        /// the try is logged and turns into a null result.
        /// </summary>
        private XElement ParseResponse()
        {
            // Read before the try block, so this step is outside the method's own exception
            // handling.
            this.DocumentID = this._xmlResponse.Root.AttributeAsGuid("ID");

            try {
                // Takes the first matching descendant in document order, whichever of the two
                // command names it has.
                var taskNode = this._xmlResponse.Descendants().Where(nodes => (nodes.Name == "Print" || nodes.Name == "ExportPrintPreviewToImage")).FirstOrDefault();
                if (taskNode == null) {
                    Log.Error("Could not find Print or ExportPrintPreviewToImage command node in XML response");
                    return null;
                }

                var dataEntryElement = taskNode.Element("DataEntry");
                // No DataEntry element means the print needs no form; both XML properties are
                // cleared so callers see no stale data.
                if (dataEntryElement == null) {
                    this.DataEntryRequired = false;
                    this.DataEntryFormsXML = null;
                    this.DataSourcesXML = null;
                    return null;
                }

                // Set before the file checks, so a missing archive still reports DataEntryRequired
                // while returning null, and the constructor then skips control creation.
                this.DataEntryRequired = true;

                var forms = dataEntryElement.Element("Forms");
                // The Forms element's text is a file path; when the element is absent the empty
                // string fails File.Exists and the method logs and returns null.
                string fileName = forms == null ? string.Empty : forms.Value;

                if (!File.Exists(fileName)) {
                    Log.Error("File does not exist {0}", fileName);
                    return null;
                }

                this._documentArchive = new XArchive(fileName);
                // Both archive parts must extract and parse; a failure throws into the catch and
                // yields null.
                this.DataEntryFormsXML = XDocument.Parse(this._documentArchive.ExtractText("DataEntryForms.xml"));
                this.DataSourcesXML = XDocument.Parse(this._documentArchive.ExtractText("DataSources.xml"));

                this._dataEntryFormElement = dataEntryElement.Element("DataEntryForm");
                if (this._dataEntryFormElement == null) {
                    return null;
                }

                // This name is matched against the Name attribute of each DataEntryForm under
                // BarTenderDocument/DataEntryForms in the archive.
                this._currentDataEntryFormName = this._dataEntryFormElement.AttributeAsString("Name");

                XElement cachedFormControlsElement = this.DataEntryFormsXML.Element("BarTenderDocument");
                if (cachedFormControlsElement != null) {
                    var dataEntryFormsElement = cachedFormControlsElement.Element("DataEntryForms");
                    if (dataEntryFormsElement != null) {
                        // A missing Name attribute compares as empty string; with duplicate names
                        // the first matching definition wins.
                        var dataEntryFormElement = dataEntryFormsElement.Elements("DataEntryForm").Where(element => element.AttributeAsString("Name", string.Empty) == this._currentDataEntryFormName).FirstOrDefault();
                        if (dataEntryFormElement != null) {
                            return dataEntryFormElement;
                        }

                        Log.Error("Could not find DataEntryForm element for name {0}", this._currentDataEntryFormName);
                    }
                }
            }
            catch (Exception ex) {
                Log.Exception(ex, "Failed to parse data entry response");
            }

            return null;
        }

        /// <summary>
        /// Builds DataEntryForm and DataEntryControls from the archived definition, then resolves
        /// cross-control references, disables controls absent from the current configuration, sets
        /// tab order and produces InputControlMapJson. Needs a live HttpContext for MapPath, and
        /// needs ParseResponse to have set the archive, DataSourcesXML and _dataEntryFormElement.
        /// </summary>
        private void CreateControls(XElement dataEntryFormElement)
        {
            if (dataEntryFormElement == null) {
                Log.Error("Could not find DataEntryForm element");
                return;
            }

            // make sure older, possibly unused, temp directories are deleted before creating new ones
            Utility.CleanupTempDirectory(HttpContext.Current.Server.MapPath("~/Content/Cache/DataEntry/"), 60);

            // Each call gets its own subfolder under the cache path, into which controls can write
            // their files.
            string tempDirectoryName = Utility.FormatTempDirectoryPath();
            string tempDirectoryFullPath = Path.Combine(HttpContext.Current.Server.MapPath("~/Content/Cache/DataEntry/"), tempDirectoryName);

            if (!Directory.Exists(tempDirectoryFullPath)) {
                try {
                    Directory.CreateDirectory(tempDirectoryFullPath);
                }
                catch (Exception ex) {
                    Log.Exception(ex, "Could not create data entry temporary directory {0}", tempDirectoryFullPath);
                    // Returning here leaves DataEntryForm null, the control list empty and
                    // InputControlMapJson null.
                    return;
                }
            }

            // The form control is built first because every control constructor below reads its
            // DefaultReadingOrder.
            this.DataEntryForm = new DataEntryFormControl(this._documentArchive, dataEntryFormElement, tempDirectoryFullPath);

            var controlsElement = dataEntryFormElement.Element("Controls");
            if (controlsElement == null) {
                // A form with no Controls element keeps DataEntryForm but has no controls, no tab
                // order and a null InputControlMapJson.
                return;
            }

            // create a portable dictionary which maps control IDs to the control's default value
            Dictionary<string, object> inputControlMap = new Dictionary<string, object>();

            // Declared outside the loop so the catch block can log which control type failed.
            string controlTypeOxt;

            #region Create and initialize all other controls so validation rules can be set
            foreach (var controlElement in controlsElement.Elements()) {
                // Element names are lowercased, so type matching ignores case.
                controlTypeOxt = controlElement.Name.ToString().ToLowerInvariant();
                try {
                    DataEntryControl control = null;

                    // Display-only controls (text, line, images, group box) get no data source and
                    // no value; input controls get their data source element and an initial value
                    // from GetCurrentValue.
                    switch (controlTypeOxt) {
                        case "textcontrol": {
                                control = new DataEntryTextControl(_documentArchive, controlElement, DataEntryForm.DefaultReadingOrder, tempDirectoryFullPath);
                                DataEntryControls.Add(control);
                            }
                            break;
                        case "linecontrol": {
                                control = new DataEntryLineControl(this._documentArchive, controlElement, null, this.DataEntryForm.DefaultReadingOrder, tempDirectoryFullPath);
                                DataEntryControls.Add(control);
                            }
                            break;
                        case "staticimage":
                        case "dynamicimage": {
                                control = new DataEntryStaticImageControl(this._documentArchive, controlElement, null, this.DataEntryForm.DefaultReadingOrder, tempDirectoryFullPath);
                                DataEntryControls.Add(control);
                            }
                            break;
                        case "groupboxcontrol": {
                                control = new DataEntryGroupboxControl(_documentArchive, controlElement, null, DataEntryForm.DefaultReadingOrder, tempDirectoryFullPath);
                                DataEntryControls.Add(control);
                            }
                            break;
                        case "editcontrol": {
                                control = new DataEntryEditControl(_documentArchive, controlElement, GetDataSourceElement(controlElement), DataEntryForm.DefaultReadingOrder, tempDirectoryFullPath);
                                // The value is assigned after construction because GetCurrentValue
                                // inspects the built control's input and linked flags and
                                // properties.
                                control.Value = GetCurrentValue(control);
                                DataEntryControls.Add(control);
                            }
                            break;
                        case "listboxcontrol": {
                                control = new DataEntryListboxControl(this._documentArchive, controlElement, this.GetDataSourceElement(controlElement), this.DataEntryForm.DefaultReadingOrder, tempDirectoryFullPath);
                                control.Value = this.GetCurrentValue(control);
                                this.DataEntryControls.Add(control);
                            }
                            break;
                        case "dropdowncontrol": {
                                control = new DataEntryDropdownControl(this._documentArchive, controlElement, this.GetDataSourceElement(controlElement), this.DataEntryForm.DefaultReadingOrder, tempDirectoryFullPath);
                                control.Value = this.GetCurrentValue(control);
                                this.DataEntryControls.Add(control);
                            }
                            break;
                        case "checkboxcontrol": {
                                control = new DataEntryCheckboxControl(this._documentArchive, controlElement, this.GetDataSourceElement(controlElement), this.DataEntryForm.DefaultReadingOrder, tempDirectoryFullPath);
                                control.Value = this.GetCurrentValue(control);
                                this.DataEntryControls.Add(control);
                            }
                            break;
                        case "radiobuttoncontrol": {
                                control = new DataEntryRadioButtonControl(this._documentArchive, controlElement, this.GetDataSourceElement(controlElement), this.DataEntryForm.DefaultReadingOrder, tempDirectoryFullPath);
                                control.Value = this.GetCurrentValue(control);
                                this.DataEntryControls.Add(control);
                            }
                            break;
                        case "numbercontrol": {
                                control = new DataEntryNumberControl(this._documentArchive, controlElement, this.GetDataSourceElement(controlElement), this.DataEntryForm.DefaultReadingOrder, tempDirectoryFullPath);
                                control.Value = this.GetCurrentValue(control);
                                this.DataEntryControls.Add(control);
                            }
                            break;
                        case "dropdowntextinputcontrol": {
                                control = new DataEntryDropdownTextInputControl(this._documentArchive, controlElement, this.GetDataSourceElement(controlElement), this.DataEntryForm.DefaultReadingOrder, tempDirectoryFullPath);
                                control.Value = this.GetCurrentValue(control);
                                this.DataEntryControls.Add(control);
                            }
                            break;
                        case "wordprocessorinputcontrol": {
                                control = new DataEntryWordProcessorInputControl(this._documentArchive, controlElement, this.GetDataSourceElement(controlElement), this.DataEntryForm.DefaultReadingOrder, tempDirectoryFullPath);
                                control.Value = this.GetCurrentValue(control);
                                var control2 = control as DataEntryWordProcessorInputControl;
                                // The rich-text control converts its just-assigned initial value
                                // to HTML before it is added.
                                control2.ConvertValueToHtml();
                                this.DataEntryControls.Add(control);
                            }
                            break;
                        case "slidercontrol": {
                                control = new DataEntrySliderControl(_documentArchive, controlElement, GetDataSourceElement(controlElement), DataEntryForm.DefaultReadingOrder, tempDirectoryFullPath);
                                control.Value = GetCurrentValue(control);
                                DataEntryControls.Add(control);
                            }
                            break;
                        case "datepickercontrol": {
                                control = new DataEntryDatePickerControl(this._documentArchive, controlElement, this.GetDataSourceElement(controlElement), this.DataEntryForm.DefaultReadingOrder, tempDirectoryFullPath);
                                control.Value = this.GetCurrentValue(control);
                                var control2 = control as DataEntryDatePickerControl;
                                // Date, time and calendar controls hand the string value just
                                // assigned to their date-specific setter.
                                control2.SetDateTimeValue(control.Value);
                                this.DataEntryControls.Add(control);
                            }
                            break;
                        case "timepickercontrol": {
                                control = new DataEntryTimePickerControl(this._documentArchive, controlElement, this.GetDataSourceElement(controlElement), this.DataEntryForm.DefaultReadingOrder, tempDirectoryFullPath);
                                control.Value = this.GetCurrentValue(control);
                                var control2 = control as DataEntryTimePickerControl;
                                control2.SetDateTimeValue(control.Value);
                                this.DataEntryControls.Add(control);
                            }
                            break;
                        case "calendarcontrol": {
                                control = new DataEntryMonthCalendarControl(this._documentArchive, controlElement, this.GetDataSourceElement(controlElement), this.DataEntryForm.DefaultReadingOrder, tempDirectoryFullPath);
                                control.Value = this.GetCurrentValue(control);
                                var control2 = control as DataEntryMonthCalendarControl;
                                control2.SetDateTimeValue(control.Value);
                                this.DataEntryControls.Add(control);
                            }
                            break;
                        case "imagecapturecontrol": {
                                control = new DataEntryImageCaptureControl(_documentArchive, controlElement, GetDataSourceElement(controlElement), DataEntryForm.DefaultReadingOrder, tempDirectoryFullPath);
                                control.Value = GetCurrentValue(control);
                                DataEntryControls.Add(control);
                            }
                            break;

                        /* ignored control types */
                        case "buttoncontrol": {
                            }
                            break;
                        case "separatorcontrol": {
                            }
                            break;
                        case "recordpickercontrol":
                        case "dropdownrecordpickercontrol": {
                            }
                            break;
                        // Unknown types are logged and skipped, and the loop goes on.
                        default: {
                                Log.Error("Unrecognized data entry control type {0}", controlTypeOxt);
                            }
                            break;
                    }
                }
                catch (Exception ex) {
                    // Every case adds the control only after its setup succeeds, so a control
                    // whose constructor or value setup throws is left out while the other controls
                    // are still built.
                    Log.Exception(ex, "Failed to create control {0}", controlTypeOxt);
                }
            }
            #endregion

            // must initialize query prompt names and values prior to initialization of RecordPickerControl objects
            InitializeQueryPromptNameAndValues();

            // If several record pickers exist, the client ID of the last one built is kept.
            string recordPickerControlClientID = string.Empty;
            
            #region Create and initialize RecordPickerControl and subclass objects
            // The second pass handles only the two record picker types, after
            // InitializeQueryPromptNameAndValues has filled the query-prompt dictionary they
            // receive.
            foreach (var controlElement in controlsElement.Elements()) {
                controlTypeOxt = controlElement.Name.ToString().ToLowerInvariant();

                try {
                    DataEntryControl control = null;
                    switch (controlTypeOxt) {
                        case "recordpickercontrol":
                        case "dropdownrecordpickercontrol": {
                                // Receives _printData.DataEntryQueryPromptValues, which now holds
                                // each linked control's query prompt name mapped to its initial
                                // value.
                                control = new DataEntryRecordPickerControl(this._documentArchive, controlElement, this.GetDataSourceElement(controlElement), this.DataEntryForm.DefaultReadingOrder, tempDirectoryFullPath, _printData.DataEntryQueryPromptValues);
                                this.DataEntryControls.Add(control);
                                recordPickerControlClientID = control.GetInputControlClientID();
                            }
                            break;
                    }
                }
                catch (Exception ex) {
                    Log.Exception(ex, "Failed to create control {0}", controlTypeOxt);
                }
            }
            #endregion

            // tell any controls referencing QueryPrompt to use the record picker's client ID & don't use query string value
            if (!string.IsNullOrEmpty(recordPickerControlClientID)) {
                // The record pickers themselves also receive the ID, as well as every control
                // given a query prompt name.
                foreach (var control in DataEntryControls) {
                    if (control is DataEntryRecordPickerControl || !string.IsNullOrEmpty(control.QueryPromptName)) {
                        control.Properties.QueryPromptRecordPickerClientID = recordPickerControlClientID;
                    }
                }
            }

            // point input controls to other controls that are used to initialize the value
            #region Update control initialization references
            foreach (var control in DataEntryControls) {
                // A text control naming an input control gets that control's client ID; Find
                // returns the first control with that name, and an unmatched name leaves the text
                // control unchanged.
                if (control is DataEntryTextControl) {
                    var control2 = (DataEntryTextControl)control;
                    if (!string.IsNullOrEmpty(control2.InputControlName)) {
                        var inputControl = this.DataEntryControls.Find(controlObj => { return (controlObj.Name == control2.InputControlName); });
                        if (inputControl != null) {
                            control2.InputControlClientID = inputControl.GetInputControlClientID();
                        }
                    }
                }
            }
            #endregion

            // update the set of autocomplete items
            var controlsWithAutoCompleteList = DataEntryControls.Where(control => control is ControlItemsDataEntryControl);
            // The cast in the foreach cannot fail because the sequence was filtered to
            // ControlItemsDataEntryControl.
            foreach (ControlItemsDataEntryControl control in controlsWithAutoCompleteList) {
                if (control.Properties.Autocomplete) {
                    if (control.Properties.UsePreviousValues) {
                        // User history is merged only when both Autocomplete and UsePreviousValues
                        // are on, keyed by the form ID.
                        control.UpdateControlItemsFromUserAutoCompleteValues(this.DataEntryForm.ID, this._userSettings);
                    }
                }
            }

            // disable record pickers and reset linked controls which aren't in the form configuration
            #region Disable or remove controls based on configuration
            foreach (DataEntryControl control in DataEntryControls) {
                // Only linked input controls and record pickers are checked against the response's
                // DataEntryControl list; other controls are left as they are.
                if (control.IsInputControl()) {
                    if (control.IsLinkedControl || (control is DataEntryRecordPickerControl)) {
                        bool controlExists = false;

                        // Linear scan by Name; any match means the control is part of the current
                        // configuration.
                        foreach (var controlElement in this._dataEntryFormElement.Elements("DataEntryControl")) {
                            if (controlElement.AttributeAsString("Name") == control.Name) {
                                controlExists = true;
                                break;
                            }
                        }

                        if (!controlExists) {
                            // Absent record pickers stay in the list but are disabled; other
                            // absent controls lose linked status and turn grey (240,240,240),
                            // which also drops them from the tab order and the input control map
                            // below.
                            if (control is DataEntryRecordPickerControl) {
                                (control as DataEntryRecordPickerControl).IsControlEnabled = false;
                            }
                            else {
                                control.IsLinkedControl = false;
                                control.BackColor = System.Drawing.Color.FromArgb(240, 240, 240);
                            }
                        }
                    }
                }
            }
            #endregion

            // calculate and set the tab order
            this.SetControlTabOrder();

            #region Generate input control map
            // The map holds enabled record pickers and linked input controls, keyed by control ID.
            foreach (var control in DataEntryControls) {
                if (control.IsInputControl()) {
                    if (!(control is DataEntryRecordPickerControl) || (control as DataEntryRecordPickerControl).IsControlEnabled) {
                        if ((control is DataEntryRecordPickerControl) || control.IsLinkedControl) {
                            string controlType = control.GetType().ToString();
                            // Keeps the type name after the last dot, lowercased; for example a
                            // type ending in ".DataEntryEditControl" becomes
                            // "dataentryeditcontrol".
                            string controlTypeOxtNoPrefix = controlType.Substring(controlType.LastIndexOf('.') + 1).ToLowerInvariant();

                            // The value is flagged as required when the default comes from a
                            // specified value that the user may remember.
                            bool requiresCurrentValue = (control.Properties.DefaultValueSource.ToLowerInvariant() == "usespecifiedvalue" && control.Properties.RememberDefaultValue);
                            // The value is flagged to be remembered for controls with autocomplete
                            // based on previous values.
                            bool rememberCurrentValue = (control is ControlItemsDataEntryControl && control.Properties.Autocomplete && control.Properties.UsePreviousValues);

                            string currentValue = string.Empty;
                            // Only date and time controls get a CurrentValue, written in the ISO
                            // 8601 round-trip "o" format; all others send an empty string.
                            if (control is DateTimeDataEntryControl || control is DataEntryMonthCalendarControl) {
                                DateTime dt = control.Properties.ParsedDateValue;
                                currentValue = dt.ToString("o");
                            }

                            // The indexer assignment means a repeated control ID overwrites the
                            // earlier entry instead of throwing.
                            inputControlMap[control.ID.ToString()] = new {
                                Type = controlTypeOxtNoPrefix,
                                Name = control.Name,
                                TabIndex = control.TabIndex,
                                QueryStringClientID = control.GetValueControlClientID(),
                                DataType = control.GetDataType(),
                                RequiresValue = requiresCurrentValue,
                                RememberValue = rememberCurrentValue,
                                QueryPromptName = control.QueryPromptName,
                                DefaultValue = control.Value,
                                CurrentValue = currentValue
                            };

                            if (control.IsDatabaseFieldReferenced) {
                                FormContainsControlReferencingDatabaseField = true;
                            }
                        }
                    }
                }
            }

            // The anonymous objects serialize by their property names, e.g.
            // {"<id>":{"Type":"dataentryeditcontrol","Name":...}}.
            this.InputControlMapJson = new JavaScriptSerializer().Serialize(inputControlMap);
            #endregion
        }

        /// <summary>
        /// Picks a control's initial value in priority order: query string value by name, then for
        /// "UseSpecifiedValue" the user's remembered value or the design default, then the Value
        /// child of the response's matching DataEntryControl. Non-input or unlinked controls get
        /// "0" (slider, number) or empty; every other path goes through the character-limit filter.
        /// </summary>
        private string GetCurrentValue(DataEntryControl control)
        {
            // A null control also ends here; the type checks are false for null, so it gets an
            // empty string.
            if (control == null || !control.IsInputControl() || !control.IsLinkedControl) {
                if (control is DataEntrySliderControl || control is DataEntryNumberControl) {
                    return "0";
                }
                return string.Empty;
            }

            // Query string values win over every stored or designed default.
            if (_printData.QueryStringDataEntryData.ContainsKey(control.Name)) {
                return FilterInitialValueForMaxCharacterLimit(_printData.QueryStringDataEntryData[control.Name], control);
            }

            if (control.Properties.DefaultValueSource.ToLowerInvariant() == "usespecifiedvalue") {
                var defaultValue = _userSettings.GetDefaultDataEntryFormValue(this.DataEntryForm.ID, control.Name);
                // The remembered value is used only when remembering is enabled and the user
                // actually has a stored value for this form and control.
                bool useDefaultValue = control.Properties.RememberDefaultValue && defaultValue != null;

                string adjustedDefaultValue = useDefaultValue ? defaultValue : control.Properties.DefaultValue;

                return FilterInitialValueForMaxCharacterLimit(adjustedDefaultValue, control);
            }

            // The first DataEntryControl whose Name matches supplies the value; a match without a
            // Value child logs and returns empty.
            foreach (var controlElement in this._dataEntryFormElement.Elements("DataEntryControl")) {
                // use DefaultValue from DataEntryFormsXML if not "UseSpecifiedValue"
                string controlName = controlElement.AttributeAsString("Name");
                if (controlName == control.Name) {
                    var valueElement = controlElement.Element("Value");
                    if (valueElement != null) {
                        return FilterInitialValueForMaxCharacterLimit(valueElement.Value, control);
                    }

                    Log.Error("Could not find Value element for control name {0}", control.Name);
                    return string.Empty;
                }
            }

            Log.Error("Unable to find value for control {0}", control.Name);
            return string.Empty;
        }

        /// <summary>
        /// For each linked input control whose response entry has a QueryPrompt attribute, records
        /// the prompt name on the control and seeds the shared query-prompt dictionary with the
        /// control's current value. Must run after values are assigned in the first pass and before
        /// record pickers are built; a prompt name used by two controls keeps the later control's
        /// value.
        /// </summary>
        private void InitializeQueryPromptNameAndValues()
        {
            string queryPromptName;
            string previousValue;
            foreach (var control in this.DataEntryControls) {
                if (control.IsInputControl() && control.IsLinkedControl) {
                    queryPromptName = string.Empty;

                    foreach (var controlElement in this._dataEntryFormElement.Elements("DataEntryControl")) {
                        if (controlElement.AttributeAsString("Name") == control.Name) {
                            // The first matching entry decides; a missing attribute yields empty,
                            // and the control is skipped.
                            queryPromptName = controlElement.AttributeAsString("QueryPrompt", string.Empty);
                            break;
                        }
                    }

                    if (!string.IsNullOrEmpty(queryPromptName)) {
                        // A null value is stored as empty string so the dictionary never holds
                        // null.
                        previousValue = control.Value == null ? string.Empty : control.Value;

                        control.QueryPromptName = queryPromptName;
                        _printData.DataEntryQueryPromptValues[queryPromptName] = previousValue;
                    }
                }
            }
        }


        /// <summary>
        /// Trims an initial value to the control's MaximumCharacterLimit, where -1 means no limit;
        /// for example a limit of 5 turns "ABCDEFGH" into "ABCDE". Empty input returns "0" for
        /// sliders and empty for all other controls.
        /// </summary>
        private string FilterInitialValueForMaxCharacterLimit(string value, DataEntryControl control)
        {
            if (control == null) {
                return string.Empty;
            }

            if (string.IsNullOrEmpty(value) && control is DataEntrySliderControl) {
                return "0";
            }

            if (string.IsNullOrEmpty(value)) {
                return string.Empty;
            }

            // A value exactly at the limit is returned unchanged.
            if (control.Properties.MaximumCharacterLimit == -1 || control.Properties.MaximumCharacterLimit >= value.Length) {
                return value;
            }

            // Remove(n) drops everything from index n, keeping the first n characters.
            return value.Remove(control.Properties.MaximumCharacterLimit);
        }

        /// <summary>
        /// Resolves a control's DataSourceGUID attribute to the matching child of
        /// BarTenderDocument/DataSources in DataSourcesXML, returning null when any piece is
        /// missing. DataSourcesXML must already be parsed, which holds whenever CreateControls
        /// runs.
        /// </summary>
        public XElement GetDataSourceElement(XElement controlElement)
        {
            if (controlElement == null) {
                return null;
            }

            Guid dataSourceGuid = controlElement.AttributeAsGuid("DataSourceGUID", Guid.Empty);
            // Guid.Empty means the control has no data source; this returns null without logging,
            // unlike the lookup failures below.
            if (dataSourceGuid == Guid.Empty) {
                return null;
            }

            XDocument dataSourcesXml = DataSourcesXML;

            var rootElement = dataSourcesXml.Element("BarTenderDocument");
            if (rootElement == null) {
                Log.Error("Could not find BarTenderDocument element");
                return null;
            }

            var dataSourcesElement = rootElement.Element("DataSources");
            if (dataSourcesElement == null) {
                Log.Error("Could not find DataSources element");
                return null;
            }

            // The first data source whose ID matches is returned; the element name of the data
            // source is not checked.
            foreach (var dataSourceObject in dataSourcesElement.Elements()) {
                if (dataSourceObject.AttributeAsGuid("ID") == dataSourceGuid) {
                    return dataSourceObject;
                }
            }

            Log.Error("Could not find data source element for ID {0}", dataSourceGuid);
            return null;
        }

        #region Tab Order

        /// <summary>
        /// Gives each tab-stop control among the linked input controls and record pickers a tab
        /// index in the form's configured order; every other control gets -1. In Manual mode
        /// tab-stop controls keep their existing TabIndex.
        /// </summary>
        private void SetControlTabOrder()
        {
            List<DataEntryControl> tapStopControlCollection = new List<DataEntryControl>();

            // create a collection of all controls that DataEntryForms.xml mentions
            foreach (DataEntryControl control in DataEntryControls) {
                if (control.IsInputControl()) {
                    if (control.IsLinkedControl || (control is DataEntryRecordPickerControl)) {
                        if (control.TapStop) {
                            tapStopControlCollection.Add(control);
                            continue;
                        }
                    }
                }

                // Runs before the style check, so even in Manual mode non-tab-stop controls are
                // set to -1.
                control.TabIndex = -1;
            }

            // get the tab order style
            DataEntryFormControl.TabOrderStyle style = DataEntryForm.Properties.TabOrder;
            if (style == DataEntryFormControl.TabOrderStyle.Manual) {
                return;
            }

            // sort the collection of controls
            switch (style) {
                case DataEntryFormControl.TabOrderStyle.LeftToRightTopToBottom: {
                        // List.Sort is not stable, so controls at identical positions may end up
                        // in either order.
                        tapStopControlCollection.Sort(this.TabOrderLeftToRightTopToBottom);
                    }
                    break;
                case DataEntryFormControl.TabOrderStyle.TopToBottomLeftToRight: {
                        tapStopControlCollection.Sort(this.TabOrderTopToBottomLeftToRight);
                    }
                    break;
                case DataEntryFormControl.TabOrderStyle.RightToLeftTopToBottom: {
                        tapStopControlCollection.Sort(this.TabOrderRightToLeftTopToBottom);
                    }
                    break;
                case DataEntryFormControl.TabOrderStyle.TopToBottomRightToLeft: {
                        tapStopControlCollection.Sort(this.TabOrderTopToBottomRightToLeft);
                    }
                    break;
                default: {
                        Log.Error("Unrecognized tab order style {0}", style.ToString());
                        // An unknown style is logged, and the controls are still numbered in their
                        // DataEntryControls order.
                        break;
                    }
            }

            // assign the tab order to the collection
            int tabIndex = 1;
            // Indexes run 1, 6, 11 and so on for the first, second and third controls.
            foreach (var control in tapStopControlCollection) {
                control.TabIndex = tabIndex;
                // tab indexes will be increased by 5, this allows for additional tap stops to be
                // inserted into the tab order without needing to recalculate the entire tab order
                tabIndex += 5;
            }
        }

        /// <summary>
        /// Compares Top first, then Left, giving rows read left to right; e.g. A(Top 10, Left 50)
        /// and B(Top 10, Left 20) order as B then A.
        /// </summary>
        private int TabOrderLeftToRightTopToBottom(DataEntryControl a, DataEntryControl b)
        {
            int result = a.Top.CompareTo(b.Top);

            return result == 0 ? a.Left.CompareTo(b.Left) : result;
        }

        /// <summary>
        /// Compares Left first, then Top, giving columns read left to right, each column from top
        /// to bottom.
        /// </summary>
        private int TabOrderTopToBottomLeftToRight(DataEntryControl a, DataEntryControl b)
        {
            int result = a.Left.CompareTo(b.Left);

            return result == 0 ? a.Top.CompareTo(b.Top) : result;
        }

        /// <summary>
        /// Compares Top first, then Right in descending order, so within a row the control whose
        /// right edge is furthest right comes first.
        /// </summary>
        private int TabOrderRightToLeftTopToBottom(DataEntryControl a, DataEntryControl b)
        {
            int result = a.Top.CompareTo(b.Top);

            return result == 0 ? -a.Right.CompareTo(b.Right) : result;
        }

        /// <summary>
        /// Compares Right in descending order first, then Top, giving columns read from the right,
        /// each column from top to bottom.
        /// </summary>
        private int TabOrderTopToBottomRightToLeft(DataEntryControl a, DataEntryControl b)
        {
            int result = -a.Right.CompareTo(b.Right);

            return result == 0 ? a.Top.CompareTo(b.Top) : result;
        }

        #endregion Tab Order
    }
}
