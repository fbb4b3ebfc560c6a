/*
 * Edits one item definition row in a dialog with three tabs: item details with free-form
 * attributes, storeroom inventory, and usage tracking with low and critical level alerts. The Load
 * handler copies the row and its inventory rows from InventoryManager into the controls and
 * private working fields. It picks a single-quantity layout when only one location exists and a
 * per-location grid otherwise. While the dialog is open, edits change only the controls and
 * working fields such as the current tracking mode, estimated maximum and level fractions.
 * Receive, use and move dialogs work on a temporary NetworkDataSet copy whose result is shown back
 * in the grid or spin box. Nothing reaches the row until OK, when buttonOK_Click checks the
 * attributes and writes the item fields, then calls StoreUsageSettings and StoreInventorySettings,
 * the latter also routing inventory events.
 */
namespace Maestro.Application.Inventory
{
    using System;
    using System.Data;
    using System.Collections.Generic;
    using System.ComponentModel;
    using Seagull.Security;
    using Seagull.Framework.Controls;
    using System.Xml;
    using Seagull.Framework.XML;
    using Seagull.Framework.Utility;
    using System.Drawing;
    using System.Windows.Forms;
    using Maestro.Application.Controls;
    using Seagull.Framework.Filters;
    using Maestro.Library.Networking;
    using System.Drawing.Drawing2D;
    using Maestro.Library;
    using EventSystem.Utility;

    /// <summary>
    /// Properties form for item definition.
    /// </summary>
    public partial class ItemPropertiesForm : FrameworkForm
    {
        #region Private Members
        //
        // Private members
        //
        private const int columnLocation = 0;
        /// <summary>
        /// These indexes must match the order in which gridColumnLocation and gridColumnQuantity
        /// are added to gridInventory in InitializeComponent; every cell lookup on the inventory
        /// grid uses them.
        /// </summary>
        private const int columnQuantity = 1;

        /// <summary>
        /// Event message IDs handed to EventMessage when stock goes up (716) or down (717);
        /// AddUpdateItemInventoryRow reports one of them, and StoreInventorySettings picks the
        /// Inventory.QuantityReceived or Inventory.QuantityUsed parameter from it.
        /// </summary>
        private const int InventoryAddItemEventCode = 716;
        private const int InventoryUseItemEventCode = 717;

        /// <summary>
        /// Filled by CreateErrorIcon in the constructor before any control exists, and drawn by
        /// gridInventory_RowPostPaint beside inventory rows that carry error text.
        /// </summary>
        private Icon _errorIcon;            // Used to inform user of errors

        /// <summary>
        /// Type combo entry that carries the item category alongside the display and value strings,
        /// so buttonOK_Click can read the category of the chosen type straight from
        /// selectType.SelectedItem.
        /// </summary>
        private class ItemTypeComboBoxOptions : ComboBoxData
        {
            private string _category;  // This value is not displayed in the combo box

            public ItemTypeComboBoxOptions(string displayMember, string valueMember, string category)
                : base(displayMember, valueMember)
            {
                _category = category;
            }

            public string Category
            {
                get { return _category; }
            }
        }

        /// <summary>
        /// The row being edited. The caller must set it through Item before the form loads, because
        /// the Load handler reads it without a null check and buttonOK_Click writes into it in
        /// place.
        /// </summary>
        private NetworkDataSet.ItemDefinitionRow _row;
        /// <summary>
        /// When not null, this replaces the row's own part number in the part number box at load.
        /// </summary>
        private string _initialPartNumber;
        /// <summary>
        /// Row index under the mouse when a context menu opened, shared by the inventory and
        /// attribute menus; -1 means none. Each menu's Opening handler resets it, and that menu's
        /// Click handlers use it as their target row.
        /// </summary>
        private int _currentRowSelected = -1;

        /// <summary>
        /// Searched by editDescription_Validating and GetFirstUniqueDescription to keep item
        /// descriptions distinct.
        /// </summary>
        private List<string> _itemDescriptions = new List<string>();
        /// <summary>
        /// Maps each non-deleted item type to its category; filled by GetLists and turned into
        /// combo entries by PopulateTypes.
        /// </summary>
        private Dictionary<string, string> _itemTypes = new Dictionary<string, string>();
        /// <summary>
        /// Configured locations in the order InventoryManager returns them. Its count chooses
        /// single or multi-location mode, entry 0 is the only location in single mode, and
        /// StoreInventorySettings removes stored rows for locations not in it.
        /// </summary>
        private List<string> _itemLocations = new List<string>();
        /// <summary>
        /// Attribute names, filled from the row's XML at load and by gridAttributes_RowValidating,
        /// searched by GetFirstUniqueAttribute for default names.
        /// </summary>
        private List<string> _itemAttributes = new List<string>();
        /// <summary>
        /// Working copies of the usage alert flags. They start from the row in
        /// InitializeTrackingValues, follow the check boxes, and are written back by
        /// StoreUsageSettings only when the matching check box is enabled.
        /// </summary>
        private bool _enableUsageLevelYellow;
        private bool _enableUsageLevelRed;
        private bool _enableAlertReminder;
        /// <summary>
        /// Cleared in the Load handler when the row already has a description; while true, the
        /// receive, use and move actions stay disabled.
        /// </summary>
        private bool _newItem = true;
        /// <summary>
        /// Tracking mode as a value string such as None, Pages, Meters or Days; it drives unit
        /// conversion, the display-as choices, the unit family and the unit labels.
        /// </summary>
        private string _currentTracking = "None";
        /// <summary>
        /// Display mode of the level spin boxes: PercentageRemaining, LengthRemaining, LengthUsed,
        /// LifetimeRemaining or LifetimeUsed.
        /// </summary>
        private string _currentDisplayAs = "PercentageRemaining";
        /// <summary>
        /// Estimated maximum in base units, the form produced by ConvertToBaseUnits; both level
        /// fractions are fractions of this value.
        /// </summary>
        private double _currentUsageLevelMax;
        private double _currentAlertReminderInterval = 3600; // Default to every hour
        /// <summary>
        /// Fractions of the maximum still left when each alert level is reached, so 0.30 means the
        /// low level triggers with 30% remaining. The level handlers keep the red fraction at or
        /// below the yellow one.
        /// </summary>
        private double _currentUsageYellowPercent = 0.30;    // Default to 30%
        private double _currentUsageRedPercent = 0.10;       // Default to 10%
        /// <summary>
        /// Records the tracking value most recently applied, set at initialization and after each
        /// tracking change.
        /// </summary>
        private string _lastTrackingSelected;
        /// <summary>
        /// Set by the caller before Load; gates editing of type, description, notes, part number,
        /// attributes, the whole usage tab and the inventory alert controls.
        /// </summary>
        private bool _canModifyItem;
        private bool _canModifyStoreroomLevels;   // Also need to modify NetworkDataSet.ItemInventory
        /// <summary>
        /// Raised while a combo's data source or selection is set from code, so the tracking and
        /// display-as SelectedIndexChanged handlers ignore those programmatic changes.
        /// </summary>
        private bool _populatingTracking = false;
        private bool _populatingDisplayAs = false;
        /// <summary>
        /// Raised while code writes level, maximum and check box values, so their change handlers
        /// return early instead of recomputing the fractions from values that are only half
        /// updated.
        /// </summary>
        private bool _inUpdate = false;
        /// <summary>
        /// Set in textBox_KeyDown for a non-digit key and read in the KeyPress that follows to
        /// swallow that character.
        /// </summary>
        private bool _nonNumberEntered = false;

        /// <summary>
        /// Unit family of a tracking mode. Switching between modes of the same family, such as
        /// Meters to Feet, keeps the maximum and fractions, while a change of family resets them in
        /// ConvertTrackingValues.
        /// </summary>
        private enum TrackingUnits
        {
            Pages = 1,
            Seconds = 2,
            Millimeters = 3,
            None = 4,
        }
        /// <summary>
        /// Families of the current and of the previously applied tracking mode;
        /// comboBoxUsageTracking_SelectedIndexChanged compares them in ConvertTrackingValues before
        /// copying current into last.
        /// </summary>
        private TrackingUnits _currentTrackingUnits = TrackingUnits.None;
        private TrackingUnits _lastTrackingUnits = TrackingUnits.None;

        /// <summary>
        /// Backing lists bound as DataSource to the tracking, display-as and type combo boxes.
        /// </summary>
        List<ComboBoxData> _usageTracking = new List<ComboBoxData>();
        List<ComboBoxData> _displayAs = new List<ComboBoxData>();
        List<ItemTypeComboBoxOptions> _types = new List<ItemTypeComboBoxOptions>();
        #endregion

        #region Public Members

        /// <summary>
        /// Gets/Sets the item
        /// </summary>
        public NetworkDataSet.ItemDefinitionRow Item
        {
            get { return _row; }
            set { _row = value; }
        }

        /// <summary>
        /// Sets whether they can modify the item (name, type, printer attributes, etc.)
        /// </summary>
        public bool CanModifyItem
        {
            set { _canModifyItem = value; }
        }

        /// <summary>
        /// Sets whether they can modify the storeroom levels (inventory, pigments, usage tracking, etc.)
        /// </summary>
        public bool CanModifyStoreroomLevels
        {
            set { _canModifyStoreroomLevels = value; }
        }

        /// <summary>
        /// Sets the initial part number to display.
        /// </summary>
        public string InitialPartNumber
        {
            set { _initialPartNumber = value; }
        }

        /// <summary>
        /// Gets the part number the user selected.
        /// </summary>
        public string SelectedPartNumber
        {
            get { return editPartNumber.Text; }
        }

        #endregion

        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public ItemPropertiesForm()
        {
            // CreateErrorIcon runs before InitializeComponent because it touches no designer
            // control, only the cached icon that the inventory grid painting needs.
            CreateErrorIcon();
            InitializeComponent();

            // Restores the saved window position under the form's Name, which InitializeComponent
            // has just set; ItemPropertiesForm_FormClosing saves it under the same key.
            WindowUtility.LoadPosition(this, this.Name);
        }

        #endregion

        #region Event handlers
        private void ItemPropertiesForm_Load(object sender, EventArgs e)
        {
            //
            // Fill in the properties form with values
            //
            if (!_row.IsDescriptionNull() && !string.IsNullOrEmpty(_row.Description))
            {
                // An existing item shows its description in the title and is treated as not new; a
                // row with a null or empty description stays new.
                Text = _row.Description + " " + Properties.Resources.properties;
                _newItem = false;
            }

            //
            // Get the item descriptions, locations, and types from the network data set
            //
            GetLists();

            //
            // Setup the type combo box
            //
            PopulateTypes();

            // GetLists and PopulateTypes must run first so the combo has entries to match; a row
            // without a type falls back to the first entry of the list.
            if (!_row.IsTypeNull() && _row.Type.Length > 0)
                selectType.SelectedValue = _row.Type;
            else
                selectType.SelectedIndex = 0;

            //
            // Initialize the item description
            //
            if (!_row.IsDescriptionNull())
                editDescription.Text = _row.Description;
            else
                editDescription.Text = GetFirstUniqueDescription(Properties.Resources.itemNewItem);

            // An explicit initial part number takes precedence over the row's value; with neither,
            // the box keeps its designer text.
            if (_initialPartNumber != null)
                editPartNumber.Text = _initialPartNumber;
            else if (!_row.IsPartNumberNull())
                editPartNumber.Text = _row.PartNumber;

            if (!_row.IsNotesNull())
                editNotes.Text = _row.Notes;

            //
            // Set options for read only
            //
            selectType.Enabled = _canModifyItem;
            // ReadOnly leaves these text boxes focusable and their text selectable, unlike
            // selectType, which is disabled outright.
            editDescription.ReadOnly = !_canModifyItem;
            editNotes.ReadOnly = !_canModifyItem;
            editPartNumber.ReadOnly = !_canModifyItem;
            gridAttributes.ReadOnly = !_canModifyItem;
            // Each column's ReadOnly is set as well as the grid's own flag.
            foreach (DataGridViewColumn column in gridAttributes.Columns)
                column.ReadOnly = !_canModifyItem;

            //
            // Setup inventory controls, control enabling, and select the verbage for the inventory alert units
            //
            InitializeInventoryControls();

            //
            // Fill out locations and inventory quantities
            //
            NetworkDataSet.ItemInventoryRow[] itemInventorySet = InventoryManager.Instance.FindItemInventoryRows(_row.ItemGuid);

            // With more than one location, every location gets a grid row holding its stored
            // quantity, or an empty cell when no inventory row exists for it; an empty quantity
            // means that location is removed on save.
            if (_itemLocations.Count > 1)
            {
                //
                // Multiple location configured... show the storeroom grid
                //
                comboBoxDefaultLocation.Items.Clear();
                string locationQty;
                foreach (string location in _itemLocations)
                {
                    locationQty = null;
                    foreach (NetworkDataSet.ItemInventoryRow inventoryRow in itemInventorySet)
                    {
                        if (inventoryRow.Location.Equals(location))
                        {
                            locationQty = inventoryRow.Quantity.ToString();
                            break;
                        }
                    }

                    // Cells are given in columnLocation then columnQuantity order.
                    gridInventory.Rows.Add(new object[] { location, locationQty });
                    // The default-location combo lists the same locations in the same order, and
                    // the most recently used entry is appended after the loop.
                    comboBoxDefaultLocation.Items.Add(location);
                }

                //
                // Add a special value for "most recently used"
                //
                comboBoxDefaultLocation.Items.Add(Properties.Resources.locationMRU);

                // A null default location is shown as the most recently used entry;
                // StoreInventorySettings maps that entry back to null.
                if (!_row.IsDefaultLocationNull())
                    comboBoxDefaultLocation.Text = _row.DefaultLocation;
                else
                    comboBoxDefaultLocation.Text = Properties.Resources.locationMRU;

                //
                // Hide controls from single storeroom & show controls for multi-storeroom
                //
                labelInventory.Hide();
                numericUpDownInventory.Hide();
                inventoryButtonFlowLayoutPanel.Hide();
                buttonReceiveItem.Hide();
                buttonUseItem.Hide();
                // Row 0 holds groupInventory; giving it 100 percent lets the grid fill the page
                // while row 2 shrinks to its content.
                layoutInventoryPage.RowStyles[0].SizeType = System.Windows.Forms.SizeType.Percent;
                layoutInventoryPage.RowStyles[0].Height = 100;  // This is 100 relative to Percent (as opposed to absolute)
                layoutInventoryPage.RowStyles[2].SizeType = System.Windows.Forms.SizeType.AutoSize;
                gridInventory.Show();
                labelDefaultLocation.Show();
                comboBoxDefaultLocation.Show();

                // Grid editing follows the storeroom permission, which is separate from the item
                // permission.
                gridInventory.ReadOnly = !_canModifyStoreroomLevels;
                foreach (DataGridViewColumn column in gridInventory.Columns)
                    column.ReadOnly = !_canModifyStoreroomLevels;
            }
            else
            {
                //
                // Only one location is configured... show the storeroom field without ability to add locations
                //
                string locationQty = "0";
                foreach (NetworkDataSet.ItemInventoryRow inventoryRow in itemInventorySet)
                {
                    // Only the first location is looked up. The quantity starts as the string 0 so
                    // the int.Parse for buttonUseItem below always gets a number.
                    if (inventoryRow.Location.Equals(_itemLocations[0]))
                    {
                        locationQty = inventoryRow.Quantity.ToString();
                        break;
                    }
                }
                // Text, not Value, is set on the spin box; StoreInventorySettings and
                // FillInventorySet read the Text back with int.Parse.
                numericUpDownInventory.Text = locationQty;

                //
                // Show controls from single storeroom & hide controls for multi-storeroom
                //
                labelInventory.Show();
                numericUpDownInventory.Show();
                numericUpDownInventory.Enabled = _canModifyStoreroomLevels;
                inventoryButtonFlowLayoutPanel.Show();
                buttonReceiveItem.Show();
                buttonUseItem.Show();

                // Disable menu items that don't apply to a new ItemDefinition because the ItemGuid
                // value is not yet initialized.
                buttonReceiveItem.Enabled = !_newItem && _canModifyStoreroomLevels;
                // Using stock also needs stock on hand: a quantity of 0 disables the button
                // whatever the permissions are.
                buttonUseItem.Enabled = !_newItem && int.Parse(locationQty) > 0 && _canModifyStoreroomLevels;

                // Opposite of the multi-location layout: row 0 sizes to the spin box and buttons,
                // and row 2 takes the remaining height.
                layoutInventoryPage.RowStyles[0].SizeType = System.Windows.Forms.SizeType.AutoSize;
                layoutInventoryPage.RowStyles[2].SizeType = System.Windows.Forms.SizeType.Percent;
                layoutInventoryPage.RowStyles[2].Height = 100;  // This is 100 relative to Percent (as opposed to absolute)
                gridInventory.Hide();
                labelDefaultLocation.Hide();
                comboBoxDefaultLocation.Hide();

                // Alert units are set here only in the single-location branch;
                // selectType_SelectedIndexChanged also sets them whenever the type changes.
                SetInventoryAlertUnits();
            }

            // These run after InitializeInventoryControls and so decide the final enabled state of
            // the inventory alert controls, using the item permission.
            comboBoxDefaultLocation.Enabled = _canModifyItem;
            checkBoxInventoryAlert.Enabled = _canModifyItem;
            numericUpDownInventoryAlert.Enabled = checkBoxInventoryAlert.Checked && _canModifyItem;
            checkBoxInventoryRemind.Enabled = checkBoxInventoryAlert.Checked && _canModifyItem;
            numericUpDownInventoryRemind.Enabled = checkBoxInventoryRemind.Checked && _canModifyItem;

            //
            // Setup the usage tracking controls and select the verbage for the numeric units
            //
            InitializeTrackingValues();     // Called here for _currentTracking first in case it is item
                                            // who's tracking value is being modified.

            _usageTracking.Add(new ComboBoxData(Properties.Resources._None, "None"));
            // Value strings are the keys used by GetTrackingUnits, SetUnitLabels,
            // PopulateDisplayAs and the InventoryUtility conversions; the display strings are
            // localized resources.
            _usageTracking.Add(new ComboBoxData(Properties.Resources.byPages, "Pages"));
            _usageTracking.Add(new ComboBoxData(Properties.Resources.byMeters, "Meters"));
            _usageTracking.Add(new ComboBoxData(Properties.Resources.byCentimeters, "Centimeters"));
            _usageTracking.Add(new ComboBoxData(Properties.Resources.byInches, "Inches"));
            _usageTracking.Add(new ComboBoxData(Properties.Resources.byFeet, "Feet"));
            _usageTracking.Add(new ComboBoxData(Properties.Resources.byWeeks, "Weeks"));
            _usageTracking.Add(new ComboBoxData(Properties.Resources.byDays, "Days"));

            // Selects _currentTracking as loaded by InitializeTrackingValues; the populating flag
            // keeps the change handler from resetting the values just loaded.
            PopulateUsageTracking();

            // Must run before UpdateTrackingControlValues, which writes only to enabled controls
            // and needs the display-as list filled for the current mode.
            EnableTrackingControls();

            UpdateTrackingControlValues();     // Called here to validate values are positive.

            // Labels and decimal places depend on both tracking and display mode, so they are
            // refreshed after both are settled.
            SetUnitLabels();

            SetNumericUpDownAttrs();

            //
            // Setup the attributes for the printer
            //
            _itemAttributes.Clear();
            // Attributes are stored as XML whose Attribute elements hold Name and Value; each
            // becomes a grid row and its name is recorded for unique default naming. A null column
            // leaves the grid empty.
            if (!_row.IsAttributesNull())
            {
                XmlDocument attributes = new SafeXmlDocument();
                // LoadXml throws on malformed XML, which would end the Load handler at this point.
                attributes.LoadXml(_row.Attributes);

                XmlNodeList attributeNodes = attributes.GetElementsByTagName("Attribute");
                foreach (XmlElement attributeNode in attributeNodes)
                {
                    // GetAttribute returns an empty string for a missing attribute, so an element
                    // without Value yields an empty cell.
                    String name = attributeNode.GetAttribute("Name");
                    String value = attributeNode.GetAttribute("Value");
                    gridAttributes.Rows.Add(new object[] { name, value });
                    _itemAttributes.Add(name);
                }
            }

            // Disables the whole usage tab layout when the item cannot be modified, after all its
            // controls have been filled.
            tableLayoutPanel2.Enabled = _canModifyItem;
        }

        /// <summary>
        /// Validates the inventory grid and saves the information to the database.
        /// </summary>
        private void StoreInventorySettings()
        {
            //
            // Remove any inventory items that were deleted.
            //
            NetworkDataSet.ItemInventoryRow[] itemInventorySet = InventoryManager.Instance.FindItemInventoryRows(_row.ItemGuid);
            // First pass: any stored inventory row whose location is no longer configured is
            // removed, so stock for a dropped location does not remain.
            bool foundLocation;
            foreach (NetworkDataSet.ItemInventoryRow inventoryRow in itemInventorySet)
            {
                foundLocation = false;
                foreach (string location in _itemLocations)
                {
                    if (inventoryRow.Location == location)
                    {
                        foundLocation = true;
                        break;
                    }
                }

                if (!foundLocation)
                {
                    // Not found in the list, we mark it as deleted
                    InventoryManager.Instance.RemoveItemInventory(inventoryRow.ItemGuid, inventoryRow.Location);
                }
            }

            //
            // Edit/Add the inventory items.
            // 
            if (_itemLocations.Count > 1)
            {
                // Events are gathered in inventoryEvents and routed together after the loop.
                int changedQuantity;
                int eventMessageID;
                List<EventMessage> inventoryEvents = new List<EventMessage>();
                foreach (DataGridViewRow row in gridInventory.Rows)
                {
                    // We let the DataSet deal with the data validation so we continue to save
                    // settings and not lose data.
                    if (row.Cells[columnLocation].Value != null && string.IsNullOrEmpty(row.ErrorText))
                    {
                        string location = row.Cells[columnLocation].Value.ToString();

                        // An empty quantity cell drops the location: its inventory row is removed
                        // and, if it held stock, a use event records the whole amount, e.g. 5 on
                        // hand gives QuantityUsed 5 and Quantity 0.
                        if (row.Cells[columnQuantity].Value == null || string.IsNullOrEmpty(row.Cells[columnQuantity].Value.ToString()))
                        {
                            //
                            // No value for Quantity was specified so we delete this location
                            //
                            NetworkDataSet.ItemInventoryRow deleteRow = InventoryManager.Instance.FindItemInventoryRow(_row.ItemGuid, location);
                            // Skips locations that never had a row or whose row is already flagged
                            // deleted.
                            if (deleteRow != null && !deleteRow.Deleted)
                            {
                                int quantity = deleteRow.Quantity;
                                InventoryManager.Instance.RemoveItemInventory(_row.ItemGuid, location);
                                if (quantity > 0)
                                {
                                    //
                                    // Inventory event isn't created except when the Quantity > 0 because
                                    // Removing the inventory from the ItemInventory table when its Quantity = 0
                                    // isn't a real use behavior; there's nothing to remove.
                                    //
                                    int totalQuantity;
                                    // The total is fetched after the removal call and sent with
                                    // the event parameters.
                                    InventoryManager.Instance.GetTotalQuantityInInventory(_row.ItemGuid, out totalQuantity);
                                    EventParameters parameters = EventUtility.GetInventoryDefinitionEventParameters(_row, totalQuantity);
                                    parameters.Set("Inventory.Location", location);
                                    parameters.Set("Inventory.QuantityUsed", quantity.ToString());
                                    parameters.Set("Inventory.Quantity", "0");
                                    inventoryEvents.Add(new EventMessage(InventoryUseItemEventCode, parameters.GetXml()));
                                }
                            }
                        }
                        else
                        {
                            //
                            // Either add a new inventory row for this location or update an existing inventory row
                            //
                            int changedQty = int.Parse(row.Cells[columnQuantity].Value.ToString());
                            // The ref outputs are reset for each row so a value left from a
                            // previous row cannot reach this row's event.
                            changedQuantity = 0;
                            eventMessageID = 0;
                            // An event is queued only when a row was added or changed and the
                            // change is nonzero; a new row with quantity 0 is added but queues
                            // nothing.
                            if (AddUpdateItemInventoryRow(_row.ItemGuid, location, changedQty, ref changedQuantity, ref eventMessageID) && changedQuantity != 0)
                            {
                                // Queue up the event for this addition or modification to the inventory amount
                                if (eventMessageID == InventoryAddItemEventCode
                                        || eventMessageID == InventoryUseItemEventCode)
                                {
                                    string param;
                                    if (eventMessageID == InventoryAddItemEventCode)
                                        param = "Inventory.QuantityReceived";
                                    else
                                        param = "Inventory.QuantityUsed";
                                    int totalQuantity;
                                    InventoryManager.Instance.GetTotalQuantityInInventory(_row.ItemGuid, out totalQuantity);
                                    EventParameters parameters = EventUtility.GetInventoryDefinitionEventParameters(_row, totalQuantity);
                                    parameters.Set("Inventory.Location", location);
                                    parameters.Set(param, changedQuantity.ToString());
                                    // Inventory.Quantity carries the new quantity at this
                                    // location: going from 10 to 7 sends QuantityUsed 3 and
                                    // Quantity 7.
                                    parameters.Set("Inventory.Quantity", changedQty.ToString());
                                    inventoryEvents.Add(new EventMessage(eventMessageID, parameters.GetXml()));
                                }
                            }
                        }
                    }

                }

                // Route the events all at once.
                if (inventoryEvents.Count > 0)
                    EventUtility.RouteEvent(inventoryEvents);

                // The most recently used entry is stored as a null DefaultLocation; any other
                // entry is stored by its text.
                if (comboBoxDefaultLocation.Text == Properties.Resources.locationMRU)
                    _row.DefaultLocation = null;
                else
                    _row.DefaultLocation = comboBoxDefaultLocation.Text;
            }
            else
            {
                //
                // We're always gonna have at least 1 location.
                int quantity = 0;
                // Empty spin box text counts as 0.
                if (!string.IsNullOrEmpty(numericUpDownInventory.Text))
                    quantity = int.Parse(numericUpDownInventory.Text);
                int changedQty = 0;
                int eventMessageID = 0;
                // Single location: the same add-or-update, but the event is routed at once rather
                // than batched.
                if (AddUpdateItemInventoryRow(_row.ItemGuid, _itemLocations[0], quantity, ref changedQty, ref eventMessageID) && changedQty != 0)
                {
                    // Queue up the event for this addition or modification to the inventory amount
                    if (eventMessageID == InventoryAddItemEventCode
                            || eventMessageID == InventoryUseItemEventCode)
                    {
                        string param;
                        if (eventMessageID == InventoryAddItemEventCode)
                            param = "Inventory.QuantityReceived";
                        else
                            param = "Inventory.QuantityUsed";
                        int totalQuantity;
                        InventoryManager.Instance.GetTotalQuantityInInventory(_row.ItemGuid, out totalQuantity);
                        EventParameters parameters = EventUtility.GetInventoryDefinitionEventParameters(_row, totalQuantity);
                        parameters.Set("Inventory.Location", _itemLocations[0]);
                        parameters.Set(param, changedQty.ToString());
                        parameters.Set("Inventory.Quantity", quantity.ToString());
                        EventUtility.RouteEvent(eventMessageID, parameters.GetXml());
                    }
                }
            }
        }

        /// <summary>
        /// Creates or updates the inventory row for one location and reports the difference through
        /// the ref parameters. Returns false and leaves them untouched when the stored quantity
        /// already matches.
        /// </summary>
        private bool AddUpdateItemInventoryRow(string itemGuid, string location, int quantity, ref int changedQuantity, ref int eventMessageID)
        {
            bool updated = false;
            NetworkDataSet.ItemInventoryRow addUpdateRow = InventoryManager.Instance.FindItemInventoryRow(itemGuid, location);
            if (addUpdateRow == null)
            {
                // The new row takes its guid from _row.ItemGuid; both callers pass that same value
                // as itemGuid.
                addUpdateRow = InventoryManager.Instance.NewItemInventoryRow();
                addUpdateRow.ItemGuid = _row.ItemGuid;
                addUpdateRow.Location = location;
                addUpdateRow.Quantity = quantity;
                addUpdateRow.LastUpdatedTicks = DateTime.UtcNow.Ticks;

                // Add the new row
                InventoryManager.Instance.AddItemInventoryRow(addUpdateRow);

                updated = true;

                // The whole original quantity from this storeroom location is getting received, so that's what's
                // being sent in the event.
                changedQuantity = quantity;
                // With quantity 0 a new row is still added and true is returned, but
                // changedQuantity 0 makes the callers skip the event.
                eventMessageID = InventoryAddItemEventCode;
            }
            else if (addUpdateRow.Quantity != quantity)
            {
                // Determine the change in quantity for the event
                if (addUpdateRow.Quantity > quantity)
                {
                    // Decrease: stored 10 and requested 7 give changedQuantity 3 with the use
                    // event ID.
                    changedQuantity = addUpdateRow.Quantity - quantity;
                    eventMessageID = InventoryUseItemEventCode;
                }
                else
                {
                    // Increase: stored 10 and requested 15 give changedQuantity 5 with the receive
                    // event ID.
                    changedQuantity = quantity - addUpdateRow.Quantity;
                    eventMessageID = InventoryAddItemEventCode;
                }

                // Update the quantity
                addUpdateRow.Quantity = quantity;

                // In the rare case that we're restoring a previously deleted row, now we need to
                // undeleted it.
                if (addUpdateRow.Deleted)
                {
                    addUpdateRow.Deleted = false;
                }

                // Update the additional meta-data
                addUpdateRow.LastUpdatedTicks = DateTime.UtcNow.Ticks;

                updated = true;
            }

            return updated;
        }

        /// <summary>
        /// Writes the usage tab's working fields into the row, setting to null each value whose
        /// control is disabled, then writes the inventory alert settings from the inventory tab's
        /// controls.
        /// </summary>
        private void StoreUsageSettings()
        {
            _row.Tracking = _currentTracking;

            // Display-as keeps the row's previous value when the combo is disabled, unlike the
            // numeric values below, which are nulled.
            if (comboBoxDisplayAs.Enabled)
                _row.DisplayAs = comboBoxDisplayAs.SelectedValue as string;

            if (numericEstimatedMaximum.Enabled)
                _row.UsageLevelMaximum = _currentUsageLevelMax;
            else
                _row.SetUsageLevelMaximumNull();

            // Levels are stored as used amounts in base units, the inverse of
            // InitializeTrackingValues: maximum 1000 with yellow fraction 0.30 stores 1000 - 300 =
            // 700, and loading that back gives (1000 - 700) / 1000 = 0.30.
            if (numericLevelYellow.Enabled)
                _row.UsageLevelYellow = _currentUsageLevelMax - _currentUsageLevelMax * _currentUsageYellowPercent;
            else
                _row.SetUsageLevelYellowNull();

            if (numericLevelRed.Enabled)
                _row.UsageLevelRed = _currentUsageLevelMax - _currentUsageLevelMax * _currentUsageRedPercent;
            else
                _row.SetUsageLevelRedNull();

            // Alert flags are written as false rather than null when their check boxes are
            // disabled.
            if (checkBoxAlertYellow.Enabled)
                _row.UsageLevelYellowEnabled = _enableUsageLevelYellow;
            else
                _row.UsageLevelYellowEnabled = false;

            if (checkBoxAlertRed.Enabled)
                _row.UsageLevelRedEnabled = _enableUsageLevelRed;
            else
                _row.UsageLevelRedEnabled = false;

            if (checkBoxUsageRemind.Enabled)
                _row.UsageAlertReminderEnabled = _enableAlertReminder;
            else
                _row.UsageAlertReminderEnabled = false;

            // The interval is kept as a double of seconds and truncated to int here.
            if (numericUpDownUsageRemind.Enabled)
                _row.UsageAlertReminderInterval = (int)_currentAlertReminderInterval;
            else
                _row.SetUsageAlertReminderIntervalNull();

            //
            // Inventory Alert
            //
            _row.InventoryAlertEnabled = checkBoxInventoryAlert.Checked;

            // With the inventory alert on, the warning level and reminder flag come from the
            // controls. The reminder interval is converted from days to seconds, and a result of 0
            // or less is stored as null.
            if (checkBoxInventoryAlert.Checked)
            {
                _row.InventoryLevelWarning = (int)numericUpDownInventoryAlert.Value;
                _row.InventoryAlertReminderEnabled = checkBoxInventoryRemind.Checked;
                if (checkBoxInventoryRemind.Checked)
                {
                    int inventoryAlertReminderIntervalInSeconds = (int)InventoryUtility.DaysToSeconds((double)numericUpDownInventoryRemind.Value);
                    if (inventoryAlertReminderIntervalInSeconds > 0)
                    {
                        _row.InventoryAlertReminderInterval = inventoryAlertReminderIntervalInSeconds;
                    }
                    else
                    {
                        _row.SetInventoryAlertReminderIntervalNull();
                    }
                }
            }
            else
            {
                _row.SetInventoryAlertFlagsNull();
            }
        }

        /// <summary>
        /// Validates the printer tracking settings before committing them to the database.
        /// </summary>
        private void buttonOK_Click(object sender, EventArgs e)
        {
            // Duplicate attribute names keep the dialog open: DialogResult None overrides the OK
            // result set on buttonOK in the designer, and nothing has been written to the row yet.
            if (!ValidateAttributes())
            {
                DialogResult = DialogResult.None;
                return;
            }

            // The row stores the unlocalized type name derived from the shown text, and the
            // category from the selected entry, which is always an ItemTypeComboBoxOptions because
            // _types is the data source.
            _row.Type = InventoryUtility.GetUnlocalizedItemType(selectType.Text);
            _row.Category = ((ItemTypeComboBoxOptions)selectType.SelectedItem).Category;
            _row.Description = editDescription.Text;
            _row.PartNumber = editPartNumber.Text;
            _row.Notes = editNotes.Text;

            // Item fields are written before StoreInventorySettings because the inventory event
            // parameters are built from _row.
            StoreUsageSettings();

            StoreInventorySettings();

            // Attributes are rebuilt as XML from the grid. Rows with no name are skipped, a
            // missing value becomes empty, and if no named rows remain the column is set to null.
            if (gridAttributes.RowCount > 0)
            {
                XmlDocument attributesDoc = new SafeXmlDocument();
                XmlDeclaration declaration = attributesDoc.CreateXmlDeclaration("1.0", "utf-8", null);
                attributesDoc.AppendChild(declaration);

                XmlElement attributesRoot = attributesDoc.CreateElement("Attributes");
                attributesDoc.AppendChild(attributesRoot);

                foreach (DataGridViewRow row in gridAttributes.Rows)
                {
                    if (row.Cells[0].Value != null)
                    {
                        string name = row.Cells[0].Value.ToString();

                        if (!string.IsNullOrEmpty(name))
                        {
                            string value = "";
                            if (row.Cells[1].Value != null && !string.IsNullOrEmpty(row.Cells[1].Value.ToString()))
                                value = row.Cells[1].Value.ToString();

                            // Each named row becomes an Attribute element with Name and Value, the
                            // same shape the Load handler parses, in grid order.
                            XmlElement attribute = attributesDoc.CreateElement("Attribute");
                            attribute.SetAttribute("Name", name);
                            attribute.SetAttribute("Value", value);
                            attributesRoot.AppendChild(attribute);
                        }
                    }
                }

                if (attributesRoot.ChildNodes.Count > 0)
                    _row.Attributes = attributesDoc.OuterXml;
                else
                    _row.SetAttributesNull();
            }
            else
                _row.SetAttributesNull();

            // The row's timestamp is set last, in UTC ticks like the inventory rows.
            _row.LastUpdatedTicks = DateTime.UtcNow.Ticks;
        }

        /// <summary>
        /// Calls the Help OnHelpRequested method with the default help topic when the Help button is clicked.
        /// </summary>
        private void buttonHelp_Click(object sender, EventArgs e)
        {
            // Goes through the same HelpRequested path as F1; MousePosition is passed only because
            // HelpEventArgs needs a point.
            OnHelpRequested(new HelpEventArgs(MousePosition));
        }

        /// <summary>
        /// Displays the Items & Locations help topic.
        /// </summary>
        private void ItemPropertiesForm_HelpRequested(object sender, HelpEventArgs hlpevent)
        {
            Maestro.Application.HelpUtility.ShowTopic("ItemPropertiesForm.html");
            // Marking the event handled stops default help processing from also running.
            hlpevent.Handled = true;
        }

        /// <summary>
        /// Validates the Atributes for printers
        /// </summary>
        private bool ValidateAttributes()
        {
            // Compares each named row with every later row; empty names are ignored, and the
            // comparison is case-sensitive, so Speed and speed are both accepted.
            for (int i = 0; i < gridAttributes.RowCount; i++)
            {
                DataGridViewRow currentRow = gridAttributes.Rows[i];
                if (currentRow.Cells[0].Value != null)
                {
                    String attribute = currentRow.Cells[0].Value.ToString();
                    if (!string.IsNullOrEmpty(attribute))
                    {
                        for (int j = i + 1; j < gridAttributes.RowCount; j++)
                        {
                            DataGridViewRow rowToCompare = gridAttributes.Rows[j];
                            if (rowToCompare.Cells[0].Value != null)
                            {
                                String attributeToCompare = rowToCompare.Cells[0].Value.ToString();

                                if (!string.IsNullOrEmpty(attributeToCompare))
                                {
                                    if (attribute == attributeToCompare)
                                    {
                                        // Reports the first duplicate found and stops;
                                        // buttonOK_Click then keeps the dialog open.
                                        MessageUtility.Error(
                                            string.Format(Properties.Resources.duplicateAttributes, attribute));
                                        return false;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return true;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Gets the descriptions, types, and  locations lists.
        /// </summary>
        private void GetLists()
        {
            // Clears the working lists before refilling them, so repeated calls do not accumulate
            // entries.
            _itemDescriptions.Clear();
            _itemTypes.Clear();
            _itemLocations.Clear();

            NetworkDataSet.ItemTypeRow[] itemTypeSet = GetItemTypes();
            foreach (NetworkDataSet.ItemTypeRow itemTypeRow in itemTypeSet)
            {
                // Indexer assignment means a type listed twice keeps the category of its last row
                // rather than throwing.
                _itemTypes[itemTypeRow.Type] = itemTypeRow.Category;
            }

            // Location order follows GetItemLocations, so the first location returned is the one
            // used in single-location mode.
            foreach (NetworkDataSet.ItemLocationRow locationRow
                        in InventoryManager.Instance.GetItemLocations())
                _itemLocations.Add(locationRow.Location);

            _itemDescriptions.Sort();
        }

        private static NetworkDataSet.ItemTypeRow[] GetItemTypes()
        {
            // Apply sorting to the already-filtered set
            NetworkDataSet networkSet = InventoryManager.Instance.GetItemTypes();
            // Only types not flagged deleted, ordered by DisplayOrder; a null data set yields an
            // empty array so callers can test Length.
            if (networkSet != null)
            {
                return networkSet.ItemType.Select("Deleted = 'false'", "DisplayOrder ASC") as NetworkDataSet.ItemTypeRow[];
            }
            else
                return new NetworkDataSet.ItemTypeRow[0];
        }

		/// <summary>
		/// Gets a value indicating whether there are any item types.
		/// </summary>
		/// <returns>
		///		<see langword="true" /> if there are item types; otherwise, <see langword="false" />.
		/// </returns>
		public static bool HasItemTypes()
		{
			// Uses the same filter as the type combo, so false means the combo would have no
			// entries.
			NetworkDataSet.ItemTypeRow[] rows = GetItemTypes();
			return (rows.Length > 0);
		}

        /// <summary>
        /// Populates the types combo box
        /// </summary>
        private void PopulateTypes()
        {
            // Each entry shows the localized type name but keeps the unlocalized name as its
            // value, which SetInventoryAlertUnits switches on and the Load handler matches against
            // _row.Type.
            foreach (KeyValuePair<string, string> type in _itemTypes)
            {
                string valueMember = type.Key;
                string category = type.Value;
                _types.Add(new ItemTypeComboBoxOptions(InventoryUtility.GetLocalizedItemType(valueMember), valueMember, category));
            }

            // DisplayMember and ValueMember name the ComboBoxData properties that supply the shown
            // text and the value.
            selectType.DataSource = _types;
            selectType.DisplayMember = "DisplayMember";
            selectType.ValueMember = "ValueMember";
        }

        /// <summary>
        /// Updates the storeroom grid with items from the given NetworkDataSet.ItemInventoryDataTable
        /// </summary>
        /// <param name="inventorySet"></param>
        private void UpdateInventoryGrid(NetworkDataSet.ItemInventoryDataTable inventorySet)
        {
            // Rebuilds every grid row, in _itemLocations order, from the data set a child dialog
            // returned; a location without a row gets an empty quantity, meaning removal on OK.
            // Error states on old rows disappear with them.
            gridInventory.Rows.Clear();

            string locationQty;
            foreach (string location in _itemLocations)
            {
                locationQty = null;
                foreach (NetworkDataSet.ItemInventoryRow inventoryRow in inventorySet.Rows)
                {
                    if (inventoryRow.Location.Equals(location))
                    {
                        locationQty = inventoryRow.Quantity.ToString();
                        break;
                    }
                }

                gridInventory.Rows.Add(new object[] { location, locationQty });
            }
        }

        /// <summary>
        /// Fills an ItemInventory set with the modified or unmodified data from the form's
        /// inventory grid controls.
        /// </summary>
        /// <param name="inventorySet"></param>
        private void FillInventorySet(NetworkDataSet.ItemInventoryDataTable inventorySet)
        {
            // The grid holds rows only in multi-location mode, so its row count picks the branch.
            if (gridInventory.Rows.Count > 0)
            {
                string location;
                int quantity;
                NetworkDataSet.ItemInventoryRow inventoryRow;
                // Rows with an empty quantity or with error text are left out of the copy, so
                // child dialogs see no stock at those locations.
                foreach (DataGridViewRow row in gridInventory.Rows)
                {
                    // We let the DataSet deal with the data validation so we continue to save
                    // settings and not lose data.
                    if (row.Cells[columnLocation].Value != null
                            && row.Cells[columnQuantity].Value != null
                            && !string.IsNullOrEmpty(row.Cells[columnQuantity].Value.ToString())
                            && string.IsNullOrEmpty(row.ErrorText))
                    {
                        location = row.Cells[columnLocation].Value.ToString();

                        // int.Parse gets text that gridInventory_CellValidating accepted as a
                        // non-negative integer, since rows with error text are filtered out above.
                        quantity = int.Parse(row.Cells[columnQuantity].Value.ToString());

                        inventoryRow = inventorySet.NewItemInventoryRow();

                        inventoryRow.ItemGuid = _row.ItemGuid;
                        inventoryRow.Location = location;
                        inventoryRow.Quantity = quantity;
                        inventoryRow.LastUpdatedTicks = DateTime.UtcNow.Ticks;

                        inventorySet.AddItemInventoryRow(inventoryRow);
                    }
                }
            }
            else
            {
                // The quantity comes from the spin box, or from the stored inventory row (0 when
                // there is none) if the spin box is empty.
                int quantity = 0;
                NetworkDataSet.ItemInventoryRow[] itemInventorySet = InventoryManager.Instance.FindItemInventoryRows(_row.ItemGuid);
                foreach (NetworkDataSet.ItemInventoryRow inventoryRow in itemInventorySet)
                {
                    if (inventoryRow.Location.Equals(_itemLocations[0]))
                    {
                        quantity = inventoryRow.Quantity;
                        break;
                    }
                }

                if (!string.IsNullOrEmpty(numericUpDownInventory.Text))
                    quantity = int.Parse(numericUpDownInventory.Text);

                // Exactly one row is added in this branch, which buttonReceiveItem_Click and
                // buttonUseItem_Click read back as Rows[0].
                NetworkDataSet.ItemInventoryRow newitemInventory = inventorySet.NewItemInventoryRow();

                newitemInventory.ItemGuid = _row.ItemGuid;
                newitemInventory.Location = _itemLocations[0];
                newitemInventory.Quantity = quantity;
                newitemInventory.LastUpdatedTicks = DateTime.UtcNow.Ticks;

                inventorySet.AddItemInventoryRow(newitemInventory);
            }
        }
        #endregion

        #region Menu handlers
        private void InventoryMenu_Opening(object sender, CancelEventArgs e)
        {
            //
            // The context menu handler for receiving/moving/using inventory
            // determines whether items are enabled/disabled by where the mouse
            // is when the menu pops up (i.e. if they right-click on a row with
            // an item, the items are enabled, etc.)
            //
            _currentRowSelected = -1;

            //
            // Get the current mouse position and convert it into coordinates that the
            // inventory grid can use.
            //
            Point clientPoint = gridInventory.PointToClient(MousePosition);

            bool locationFilled = false;
            bool hitOk = false;

            //
            // Figure out which cell was hit and unselect everything.
            //
            DataGridView.HitTestInfo htinfo = gridInventory.HitTest(clientPoint.X, clientPoint.Y);

            // A hit outside any data row, such as the header or empty space, falls through to
            // cancelling the menu.
            if (htinfo != null && htinfo.RowIndex >= 0)
            {
                locationFilled = (gridInventory.Rows[htinfo.RowIndex].Cells[columnLocation].Value != null);
                int quantity = 0;
                // A quantity that is missing, not numeric or 0 leaves hitOk false, which disables
                // move and use.
                if (gridInventory.Rows[htinfo.RowIndex].Cells[columnQuantity].Value != null && Int32.TryParse(gridInventory.Rows[htinfo.RowIndex].Cells[columnQuantity].Value.ToString(), out quantity))
                {
                    hitOk = quantity > 0;
                }

                if (locationFilled)
                {
                    // The clicked row is selected so the user sees which location the menu acts
                    // on, and its index is kept for the Click handlers.
                    _currentRowSelected = htinfo.RowIndex;
                    gridInventory.ClearSelection();
                    gridInventory.Rows[_currentRowSelected].Selected = true;

                    //
                    // Update which menu items are enabled.
                    //
                    if (_newItem == false)
                    {
                        inventoryMenu_ReceiveItem.Enabled = true;
                        // Move and use both need at least two grid rows and stock on the clicked
                        // row; receive needs only an existing item.
                        inventoryMenu_MoveItem.Enabled = gridInventory.Rows.Count < 2 ? false : hitOk;
                        inventoryMenu_UseItem.Enabled = gridInventory.Rows.Count < 2 ? false : hitOk;
                    }
                    else
                    {
                        // Disable menu items that don't apply to a new ItemDefinition because the ItemGuid
                        // value is not yet initialized.
                        inventoryMenu_ReceiveItem.Enabled = false;
                        inventoryMenu_MoveItem.Enabled = false;
                        inventoryMenu_UseItem.Enabled = false;
                    }

                    return;
                }
            }

            // Reached when no row with a location was hit; cancelling stops the menu from opening.
            e.Cancel = true;
        }

        /// <summary>
        /// Process the context menu's adding inventory event
        /// </summary>
        private void inventoryMenu_AddInventory_Click(object sender, EventArgs e)
        {
            // Permission is checked at click time, apart from the grid's read-only state.
            if (MainForm.HasPermission(SecurityConstants.PermissionModifyInventory))
            {
                // Copy the current inventory out to an inventory set
                NetworkDataSet tempNetworkDataSet = new NetworkDataSet();

                // The child dialog works on a copy in a fresh NetworkDataSet, so cancelling it
                // leaves the grid and the stored inventory untouched.
                FillInventorySet(tempNetworkDataSet.ItemInventory);

                ReceiveItemForm receiveItemForm = new ReceiveItemForm();

                receiveItemForm.ItemGuid = _row.ItemGuid;

                receiveItemForm.Inventory = tempNetworkDataSet;

                //
                // Set the current row/location to what was selected in the context menu.
                //
                if (_currentRowSelected >= 0)
                    receiveItemForm.ItemLocation = gridInventory.Rows[_currentRowSelected].Cells[columnLocation].Value.ToString();

                //
                // If the user pressed OK then the data set has an updated inventory 
                // list and we copy it back to the form's working copy of inventory.
                //
                if (receiveItemForm.ShowDialog(this) == DialogResult.OK)
                {
                    // Only the grid is refreshed; the change reaches InventoryManager when OK on
                    // this form runs StoreInventorySettings, which also raises the inventory
                    // events.
                    UpdateInventoryGrid(tempNetworkDataSet.ItemInventory);
                }
            }
        }

        /// <summary>
        /// Process the context menu's moving inventory event
        /// </summary>
        private void inventoryMenu_MoveInventory_Click(object sender, EventArgs e)
        {
            // Same copy, dialog and refresh sequence as receiving, with the clicked location
            // preset as the source location.
            if (MainForm.HasPermission(SecurityConstants.PermissionModifyInventory))
            {
                // Copy the current inventory out to an inventory set
                NetworkDataSet tempNetworkDataSet = new NetworkDataSet();

                FillInventorySet(tempNetworkDataSet.ItemInventory);

                MoveItemForm moveItemForm = new MoveItemForm();

                moveItemForm.ItemGuid = _row.ItemGuid;

                moveItemForm.Inventory = tempNetworkDataSet;

                //
                // Set the current row/location to what was selected in the context menu.
                //
                if (_currentRowSelected >= 0)
                    moveItemForm.FromLocation = gridInventory.Rows[_currentRowSelected].Cells[columnLocation].Value.ToString();

                //
                // If the user pressed OK then the data set has an updated inventory 
                // list and we copy it back to the form's working copy of inventory.
                //
                if (moveItemForm.ShowDialog(this) == DialogResult.OK)
                {
                    UpdateInventoryGrid(tempNetworkDataSet.ItemInventory);
                }
            }
        }


        /// <summary>
        /// Process the context menu's removing inventory event
        /// </summary>
        private void inventoryMenu_RemoveInventory_Click(object sender, EventArgs e)
        {
            // Same sequence with UseItemForm, with the clicked location preset as the one to take
            // stock from.
            if (MainForm.HasPermission(SecurityConstants.PermissionModifyInventory))
            {
                // Copy the current inventory out to an inventory set
                NetworkDataSet tempNetworkDataSet = new NetworkDataSet();

                FillInventorySet(tempNetworkDataSet.ItemInventory);

                UseItemForm useItemForm = new UseItemForm();

                useItemForm.ItemGuid = _row.ItemGuid;

                useItemForm.Inventory = tempNetworkDataSet;

                //
                // Set the current row/location to what was selected in the context menu.
                //
                if (_currentRowSelected >= 0)
                    useItemForm.ItemLocation = gridInventory.Rows[_currentRowSelected].Cells[columnLocation].Value.ToString();

                //
                // If the user pressed OK then the data set has an updated inventory 
                // list and we copy it back to the form's working copy of inventory.
                //
                if (useItemForm.ShowDialog(this) == DialogResult.OK)
                {
                    UpdateInventoryGrid(tempNetworkDataSet.ItemInventory);
                }
            }
        }
        #endregion

        #region Inventory Tab Support Methods
        /// <summary>
        /// Sets initial values for the inventory tab's controls.
        /// </summary>
        private void InitializeInventoryControls()
        {
            // Controls that are disabled for users who have no access to change the Inventory Alert & Reminder settings
            checkBoxInventoryAlert.Checked = _row.InventoryAlertEnabled;
            numericUpDownInventoryAlert.Enabled = (_row.InventoryAlertEnabled && _canModifyStoreroomLevels);
            labelInventoryAlertUnits.Enabled = (_row.InventoryAlertEnabled && _canModifyStoreroomLevels);

            // A null warning level keeps the designer default of 0.
            if (!_row.IsInventoryLevelWarningNull())
                numericUpDownInventoryAlert.Value = _row.InventoryLevelWarning;

            if (!_row.IsInventoryAlertReminderIntervalNull())
            {
                // The reminder spin box has a minimum of 1, so a stored interval under one day is
                // raised to 1; NumericUpDown throws for a Value below its minimum.
                decimal days = (decimal)InventoryUtility.SecondsToDays((double)(_row.InventoryAlertReminderInterval));
                if (days < 1)
                {
                    days = 1;
                }
                numericUpDownInventoryRemind.Value = days;
            }

            // The reminder check box applies only while the alert is on; otherwise it is cleared
            // and disabled.
            if (checkBoxInventoryAlert.Checked)
            {
                checkBoxInventoryRemind.Checked = _row.InventoryAlertReminderEnabled;
                checkBoxInventoryRemind.Enabled = true;
                numericUpDownInventoryRemind.Enabled = (checkBoxInventoryRemind.Checked && _canModifyStoreroomLevels);
                labelInventoryReminderUnits.Enabled = (checkBoxInventoryRemind.Checked && _canModifyStoreroomLevels);
            }
            else
            {
                checkBoxInventoryRemind.Checked = false;
                checkBoxInventoryRemind.Enabled = false;
                numericUpDownInventoryRemind.Enabled = false;
                labelInventoryReminderUnits.Enabled = false;
            }
        }


        /// <summary>
        /// Sets the verbage for the units that show up beside the Inventory Alert controls.
        /// </summary>
        private void SetInventoryAlertUnits()
        {
            //
            // Set the inventory alert units verbage & hide/show them as deemed appropriate by item type.
            //
            string itemType = selectType.SelectedValue as string;
            // Switches on the unlocalized type value bound by PopulateTypes, not on the shown
            // text; any type not listed hides the unit label.
            switch (itemType)
            {
                case "Labels":
                case "Paper":
                case "Tags":
                    labelInventoryAlertUnits.Visible = true;
                    labelInventoryAlertUnits.Text = Properties.Resources.packagesOrRolls;
                    break;
                case "Ribbon":
                    labelInventoryAlertUnits.Visible = true;
                    labelInventoryAlertUnits.Text = Properties.Resources.rolls;
                    break;
                case "Ink":
                case "Dye":
                case "Toner":
                    labelInventoryAlertUnits.Visible = true;
                    labelInventoryAlertUnits.Text = Properties.Resources.cartridges;
                    break;
                case "Cards":
                case "Cutter":
                case "Font Card":
                case "Keyboard":
                case "Memory Card":
                case "Print Head":
                case "Rewinder":
                case "Stacker":
                    labelInventoryAlertUnits.Visible = true;
                    labelInventoryAlertUnits.Text = Properties.Resources.units;
                    break;
                default:
                    labelInventoryAlertUnits.Visible = false;    // Just hide the label altogether...
                    break;
            }
        }

        /// <summary>
        /// Displays the InventoryForm to allow the user to add items to the printer's inventory.
        /// </summary>
        private void buttonReceiveItem_Click(object sender, EventArgs e)
        {
            // Copy the current inventory out to an inventory set
            NetworkDataSet tempNetworkDataSet = new NetworkDataSet();

            // Single-location mode: the copy holds one row for the first location with the spin
            // box quantity.
            FillInventorySet(tempNetworkDataSet.ItemInventory);

            ReceiveItemForm receiveItemForm = new ReceiveItemForm();

            receiveItemForm.ItemGuid = _row.ItemGuid;

            receiveItemForm.Inventory = tempNetworkDataSet;

            //
            // If the user pressed OK then the data set has an updated inventory quantity
            // and we copy it back to the single textbox.
            //
            if (receiveItemForm.ShowDialog(this) == DialogResult.OK)
            {
                // Only the spin box text changes here; the stored row changes when OK runs
                // StoreInventorySettings.
                this.numericUpDownInventory.Text = (tempNetworkDataSet.ItemInventory.Rows[0] as NetworkDataSet.ItemInventoryRow).Quantity.ToString();
            }
        }

        /// <summary>
        /// Displays the InventoryForm to allow the user to remove items from the printer's inventory.
        /// </summary>
        private void buttonUseItem_Click(object sender, EventArgs e)
        {
            // Copy the current inventory out to an inventory set
            NetworkDataSet tempNetworkDataSet = new NetworkDataSet();

            // Same as receiving but with UseItemForm; neither button calls MainForm.HasPermission,
            // and their enabled state was set from _canModifyStoreroomLevels at load.
            FillInventorySet(tempNetworkDataSet.ItemInventory);

            UseItemForm useItemForm = new UseItemForm();

            useItemForm.ItemGuid = _row.ItemGuid;

            useItemForm.Inventory = tempNetworkDataSet;

            //
            // If the user pressed OK then the data set has an updated inventory quantity
            // and we copy it back to the single textbox.
            //
            if (useItemForm.ShowDialog(this) == DialogResult.OK)
            {
                this.numericUpDownInventory.Text = (tempNetworkDataSet.ItemInventory.Rows[0] as NetworkDataSet.ItemInventoryRow).Quantity.ToString();
            }
        }
        #endregion

        #region Usage Tab Support Methods
        //
        // Conversion of usage values
        //
        private double ConvertToBaseUnits(double value)
        {
            // Both conversions depend on _currentTracking, so it must already hold the new mode
            // before values are converted for that mode.
            return InventoryUtility.ConvertToBaseUnits(_currentTracking, value);
        }

        private double ConvertToTrackingUnits(double value)
        {
            return InventoryUtility.ConvertToTrackingUnits(_currentTracking, value);
        }

        //
        // Computation of level values
        //
        private decimal ComputeLevelValue(double levelPercent)
        {
            // Turns a remaining fraction into the number shown in a level spin box. With a maximum
            // of 1000 base units and 0.30: PercentageRemaining shows 30, the Used modes convert
            // the used 700 to tracking units, and the Remaining modes convert the remaining 300.
            switch (_currentDisplayAs)
            {
                case "PercentageRemaining":
                default:
                    // Capped at 100, the spin box maximum UpdateUsageLevels sets in percentage
                    // mode.
                    return Math.Min((decimal)(levelPercent * 100.0), 100);         // as percentage
                case "LengthUsed":
                case "LifetimeUsed":
                    double levelTrackingUnits = _currentUsageLevelMax - _currentUsageLevelMax * levelPercent;
                    decimal value = (decimal)ConvertToTrackingUnits(levelTrackingUnits);     // as remaining pages, inches, etc
                    return Math.Min(value, (decimal)_currentUsageLevelMax);
                case "LengthRemaining":
                case "LifetimeRemaining":
                    decimal temp = (decimal)ConvertToTrackingUnits(_currentUsageLevelMax * levelPercent);
                    // Floored at 0 so the value never falls below the spin box minimum.
                    return Math.Max(temp, (decimal)0);
            }
        }

        //
        // Computation of level percentages
        //
        private double ComputeLevelPercent(decimal level)
        {
            // Inverse of ComputeLevelValue: with maximum 1000 base units, LengthUsed with 700 used
            // gives (1000 - 700) / 1000 = 0.30, LengthRemaining with 250 gives 0.25, and
            // PercentageRemaining 30 gives 0.30.
            switch (_currentDisplayAs)
            {
                case "PercentageRemaining":
                default:
                    return (double)level / 100.0;
                case "LengthUsed":
                case "LifetimeUsed":
                    double usedTrackingUnits = ConvertToBaseUnits((double)level);
                    return (_currentUsageLevelMax - usedTrackingUnits) / _currentUsageLevelMax;
                case "LengthRemaining":
                case "LifetimeRemaining":
                    double remainingTrackingUnits = ConvertToBaseUnits((double)level);
                    return remainingTrackingUnits / _currentUsageLevelMax;
            }
        }

        //
        // Computation of tracking units
        //
        private TrackingUnits GetTrackingUnits()
        {
            // Maps the tracking value to its unit family; None and any unlisted value give
            // TrackingUnits.None.
            switch (_currentTracking)
            {
                case "Pages":
                    return TrackingUnits.Pages;
                case "Days":
                case "Weeks":
                    return TrackingUnits.Seconds;
                case "Meters":
                case "Centimeters":
                case "Feet":
                case "Inches":
                    return TrackingUnits.Millimeters;
            }

            return TrackingUnits.None;
        }

        //
        // Convert all tracking values to current units
        //
        private void ConvertTrackingValues()
        {
            // Turning tracking off restores the default fractions and the percentage display.
            if (_currentTracking == "None")
            {
                _currentUsageYellowPercent = 0.30;
                _currentUsageRedPercent = 0.10;
                _currentDisplayAs = "PercentageRemaining";
                UpdateUsageLevels();
                return;
            }

            // Within one unit family, such as Inches to Feet, nothing is reset: the maximum and
            // fractions stay in base units and are only redisplayed in the new units.
            if (_currentTrackingUnits != _lastTrackingUnits)
            {
                // If they're selecting the original tracking units, initialize the tracking values.
                // This will restore the description units and usage levels back to the ones being
                // tracked.
                if (!_row.IsTrackingNull() && _currentTracking == _row.Tracking)
                {
                    // Returning to the row's own tracking reloads its stored maximum, levels and
                    // display mode instead of defaults.
                    InitializeTrackingValues();
                    return;
                }
                else
                {
                    //
                    // First, check to see if what they're switching to would
                    // require a display as type they're not already using.
                    //
                    if (!comboBoxDisplayAs.Items.Contains(_currentDisplayAs))
                    {
                        //
                        // If that display as type doesn't exist in the new tracking scenario,
                        // default to percentages.
                        //
                        _currentDisplayAs = "PercentageRemaining";
                    }

                    //
                    // Next, convert and reset all of the tracking units & estimated max units back to the
                    // default for the new tracking units they just selected.
                    //
                    _currentUsageLevelMax = InventoryUtility.GetEstimatedMaximumDefault(_currentTracking);
                    _currentUsageYellowPercent = 0.30;  // Default to 30%
                    _currentUsageRedPercent = 0.10;     // Default to 10%
                }
            }
        }

        /// <summary>
        /// Loads the working usage fields from the row; the Load handler calls it first, and
        /// ConvertTrackingValues calls it again when the user returns to the row's stored tracking.
        /// </summary>
        private void InitializeTrackingValues()
        {
            //
            // First, initialize all controls back to defaults
            //
            if (!_row.IsTrackingNull())
                _currentTracking = _row.Tracking;

            _lastTrackingSelected = _currentTracking;

            // Yellow, red and maximum start as one tracking unit expressed in base units; stored
            // row values replace them below.
            double yellow = ConvertToBaseUnits(1.0);
            double red = ConvertToBaseUnits(1.0);
            _currentUsageLevelMax = ConvertToBaseUnits(1.0);

            //
            //  Next, see if they have any custom values they'd rather see over those.
            //
            if (!_row.IsDisplayAsNull())
                _currentDisplayAs = _row.DisplayAs;

            if (!_row.IsUsageLevelMaximumNull())
                _currentUsageLevelMax = _row.UsageLevelMaximum;

            // Stored levels are used amounts, so remaining = maximum - stored; e.g. maximum 500
            // and stored yellow 350 give 150 remaining, a fraction of 0.30.
            if (!_row.IsUsageLevelYellowNull())
                yellow = _currentUsageLevelMax - _row.UsageLevelYellow;

            if (!_row.IsUsageLevelRedNull())
                red = _currentUsageLevelMax - _row.UsageLevelRed;

            // Flags are loaded only when the row's alert flags are not null; otherwise the fields
            // keep their values, false on a fresh form.
            if (!_row.IsUsageAlertFlagsNull())
            {
                _enableUsageLevelYellow = _row.UsageLevelYellowEnabled;
                _enableUsageLevelRed = _row.UsageLevelRedEnabled;
                _enableAlertReminder = _row.UsageAlertReminderEnabled;
            }

            if (!_row.IsUsageAlertReminderIntervalNull())
                _currentAlertReminderInterval = _row.UsageAlertReminderInterval;

            _currentTrackingUnits = GetTrackingUnits();

            // Recording current as last lets a later tracking change detect whether the unit
            // family differs.
            _lastTrackingUnits = _currentTrackingUnits;
            // A zero maximum or a non-positive level keeps the field's current fraction, 0.30 and
            // 0.10 on a fresh form, and avoids dividing by zero.
            if (_currentUsageLevelMax > 0 && yellow > 0)
                _currentUsageYellowPercent = yellow / _currentUsageLevelMax;

            if (_currentUsageLevelMax > 0 && red > 0)
                _currentUsageRedPercent = red / _currentUsageLevelMax;
        }

        //
        // Sets NumericUpDown values
        //
        private void SetNumericUpDownAttrs()
        {
            // Decimal places come from InventoryUtility per tracking mode and, for the levels, per
            // display mode; callers run this after any change to either.
            numericEstimatedMaximum.DecimalPlaces = InventoryUtility.GetDecimalPlacesForTotal(_currentTracking);
            numericLevelYellow.DecimalPlaces = InventoryUtility.GetDecimalPlacesForLevel(_currentTracking, _currentDisplayAs);
            numericLevelRed.DecimalPlaces = InventoryUtility.GetDecimalPlacesForLevel(_currentTracking, _currentDisplayAs);
        }

        private void SetUnitLabels()
        {
            // The maximum label always shows the tracking unit; the level labels show percent in
            // PercentageRemaining mode and the tracking unit otherwise. With tracking None no case
            // matches and all three labels are emptied.
            string estimatedUnits = "";
            string warnUnits = "";

            if (_currentDisplayAs == "PercentageRemaining")
                warnUnits = Properties.Resources._percent;

            switch (_currentTracking)
            {
                case "Pages":
                    estimatedUnits = Properties.Resources.measurementAbbrevPages;
                    if (warnUnits.Length == 0)
                        warnUnits = Properties.Resources.measurementAbbrevPages;
                    break;

                case "Meters":
                    estimatedUnits = Properties.Resources.measurementAbbrevMeters;
                    if (warnUnits.Length == 0)
                        warnUnits = Properties.Resources.measurementAbbrevMeters;
                    break;

                case "Centimeters":
                    estimatedUnits = Properties.Resources.measurementAbbrevCentimeters;
                    if (warnUnits.Length == 0)
                        warnUnits = Properties.Resources.measurementAbbrevCentimeters;
                    break;

                case "Inches":
                    estimatedUnits = Properties.Resources.measurementAbbrevInches;
                    if (warnUnits.Length == 0)
                        warnUnits = Properties.Resources.measurementAbbrevInches;
                    break;

                case "Feet":
                    estimatedUnits = Properties.Resources.measurementAbbrevFeet;
                    if (warnUnits.Length == 0)
                        warnUnits = Properties.Resources.measurementAbbrevFeet;
                    break;
                case "Weeks":
                    estimatedUnits = Properties.Resources.measurementAbbrevWeeks;
                    if (warnUnits.Length == 0)
                        warnUnits = Properties.Resources.measurementAbbrevWeeks;
                    break;
                case "Days":
                    estimatedUnits = Properties.Resources.measurementAbbrevDays;
                    if (warnUnits.Length == 0)
                        warnUnits = Properties.Resources.measurementAbbrevDays;
                    break;
            }
            labelEstimatedUnits.Text = estimatedUnits;
            labelUnitsLevelYellow.Text = warnUnits;
            labelUnitsLevelRed.Text = warnUnits;
        }

        private void PopulateUsageTracking()
        {
            // Binding a DataSource and setting SelectedValue can raise SelectedIndexChanged; the
            // flag makes comboBoxUsageTracking_SelectedIndexChanged ignore those.
            _populatingTracking = true;
            comboBoxUsageTracking.DataSource = _usageTracking;
            comboBoxUsageTracking.DisplayMember = "DisplayMember";
            comboBoxUsageTracking.ValueMember = "ValueMember";
            comboBoxUsageTracking.SelectedValue = _currentTracking;
            _populatingTracking = false;
        }

        /// <summary>
        /// Each family offers percentage plus a remaining and a used option; pages and time use the
        /// Lifetime value strings and length uses the Length ones, which ComputeLevelValue and
        /// ComputeLevelPercent treat alike.
        /// </summary>
        private void FillDisplayAsWithPageOptions()
        {
            _displayAs.Add(new ComboBoxData(Properties.Resources.percentRemaining, "PercentageRemaining"));
            _displayAs.Add(new ComboBoxData(Properties.Resources.pagesRemaining, "LifetimeRemaining"));
            _displayAs.Add(new ComboBoxData(Properties.Resources.pagesPrinted, "LifetimeUsed"));
        }

        private void FillDisplayAsWithLengthOptions()
        {
            _displayAs.Add(new ComboBoxData(Properties.Resources.percentRemaining, "PercentageRemaining"));
            _displayAs.Add(new ComboBoxData(Properties.Resources.lengthRemaining, "LengthRemaining"));
            _displayAs.Add(new ComboBoxData(Properties.Resources.lengthPrinted, "LengthUsed"));
        }

        private void FillDisplayAsWithTimeOptions()
        {
            _displayAs.Add(new ComboBoxData(Properties.Resources.percentRemaining, "PercentageRemaining"));
            _displayAs.Add(new ComboBoxData(Properties.Resources.timeRemaining, "LifetimeRemaining"));
            _displayAs.Add(new ComboBoxData(Properties.Resources.timeUsed, "LifetimeUsed"));
        }

        private void PopulateDisplayAs()
        {
            // DataSource is detached before the backing list is cleared and refilled, then rebound
            // so the combo shows the new entries; None or an unlisted tracking leaves the list
            // empty.
            _populatingDisplayAs = true;

            comboBoxDisplayAs.DataSource = null;
            _displayAs.Clear();
            switch (_currentTracking)
            {
                case "Pages":
                    FillDisplayAsWithPageOptions();
                    break;
                case "Meters":
                case "Centimeters":
                case "Inches":
                case "Feet":
                    FillDisplayAsWithLengthOptions();
                    break;
                case "Days":
                case "Weeks":
                    FillDisplayAsWithTimeOptions();
                    break;
            }
            comboBoxDisplayAs.DataSource = _displayAs;
            comboBoxDisplayAs.DisplayMember = "DisplayMember";
            comboBoxDisplayAs.ValueMember = "ValueMember";

            _populatingDisplayAs = false;
        }

        private void EnableTrackingControls()
        {
            // With tracking None every usage control is disabled and the display-as combo is
            // unbound under the populating flag; otherwise the controls are enabled and the
            // display-as list is rebuilt for the mode.
            if (_currentTracking == "None")
            {
                labelDisplayAs.Enabled = false;
                labelEstimatedMaximum.Enabled = false;
                labelLowLevel.Enabled = false;
                labelCriticalLevel.Enabled = false;
                labelReminderUnits.Enabled = false;
                labelUnitsLevelYellow.Enabled = false;
                labelUnitsLevelRed.Enabled = false;

                comboBoxDisplayAs.Enabled = false;
                _populatingDisplayAs = true;
                comboBoxDisplayAs.DataSource = null;
                _populatingDisplayAs = false;
                numericEstimatedMaximum.Enabled = false;
                numericLevelYellow.Enabled = false;
                numericLevelRed.Enabled = false;
                numericUpDownUsageRemind.Enabled = false;
                checkBoxAlertYellow.Enabled = false;
                checkBoxAlertRed.Enabled = false;
                checkBoxUsageRemind.Enabled = false;
            }
            else
            {
                labelDisplayAs.Enabled = true;
                labelEstimatedMaximum.Enabled = true;
                labelLowLevel.Enabled = true;
                labelCriticalLevel.Enabled = true;
                // The reminder interval follows _enableAlertReminder and the reminder check box
                // follows _enableUsageLevelRed, the same dependency
                // checkBoxAlertRed_CheckedChanged keeps.
                labelReminderUnits.Enabled = _enableAlertReminder;
                labelUnitsLevelYellow.Enabled = true;
                labelUnitsLevelRed.Enabled = true;

                comboBoxDisplayAs.Enabled = true;
                PopulateDisplayAs();
                numericEstimatedMaximum.Enabled = true;
                numericLevelYellow.Enabled = true;
                numericLevelRed.Enabled = true;
                numericUpDownUsageRemind.Enabled = _enableAlertReminder;
                checkBoxAlertYellow.Enabled = true;
                checkBoxAlertRed.Enabled = true;
                checkBoxUsageRemind.Enabled = _enableUsageLevelRed;
            }
        }

        private void UpdateTrackingControlValues()
        {
            // Copies working fields into enabled controls only, so disabled controls keep whatever
            // they showed.
            _inUpdate = true;
            if (comboBoxDisplayAs.Enabled)
            {
                _populatingDisplayAs = true;
                // Selected by value under the populating flag so
                // comboBoxDisplayAs_SelectedIndexChanged does not react.
                comboBoxDisplayAs.SelectedValue = _currentDisplayAs;
                _populatingDisplayAs = false;
            }

            if (checkBoxAlertYellow.Enabled)
                checkBoxAlertYellow.Checked = _enableUsageLevelYellow;

            if (checkBoxAlertRed.Enabled)
                checkBoxAlertRed.Checked = _enableUsageLevelRed;

            if (checkBoxUsageRemind.Enabled)
                checkBoxUsageRemind.Checked = _enableAlertReminder;

            if (numericUpDownUsageRemind.Enabled)
                numericUpDownUsageRemind.Value = (decimal)Math.Max(InventoryUtility.SecondsToHours(_currentAlertReminderInterval), 1.0);

            UpdateUsageLevels();

            if (numericEstimatedMaximum.Enabled)
            {
                decimal total = (decimal)ConvertToTrackingUnits(_currentUsageLevelMax);
                // The estimated maximum is shown in tracking units and is at least 1, its designer
                // minimum.
                numericEstimatedMaximum.Value = Math.Max(total, 1);
            }
            _inUpdate = false;
        }

        /// <summary>
        /// Updates the low and critical levels numeric values.
        /// </summary>
        private void UpdateUsageLevels()
        {
            _inUpdate = true;
            // Maximum is set before Value in each branch because NumericUpDown throws for a Value
            // outside its range; in percentage mode the top is 100, otherwise the maximum in
            // tracking units or 1, whichever is larger.
            if (_currentDisplayAs == "PercentageRemaining")
            {
                if (numericLevelRed.Enabled)
                {
                    numericLevelRed.Maximum = 100;
                    numericLevelRed.Value = ComputeLevelValue(_currentUsageRedPercent);
                }

                if (numericLevelYellow.Enabled)
                {
                    numericLevelYellow.Maximum = 100;
                    numericLevelYellow.Value = ComputeLevelValue(_currentUsageYellowPercent);
                }
            }
            else
            {
                if (numericLevelRed.Enabled)
                {
                    decimal max = (decimal)ConvertToTrackingUnits(_currentUsageLevelMax);
                    numericLevelRed.Maximum = Math.Max(max, 1);
                    numericLevelRed.Value = ComputeLevelValue(_currentUsageRedPercent);
                }

                if (numericLevelYellow.Enabled)
                {
                    decimal max = (decimal)ConvertToTrackingUnits(_currentUsageLevelMax);
                    numericLevelYellow.Maximum = Math.Max(max, 1);
                    numericLevelYellow.Value = ComputeLevelValue(_currentUsageYellowPercent);
                }
            }
            _inUpdate = false;
        }

        private void comboBoxUsageTracking_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Ignores programmatic changes. For a user change the order matters: the new mode and
            // family are set, ConvertTrackingValues compares families, controls are enabled and
            // the display-as list rebuilt, values and labels refreshed, and only then is the new
            // family recorded.
            if (_populatingTracking || _inUpdate)
                return;

            _currentTracking = comboBoxUsageTracking.SelectedValue as string;

            _currentTrackingUnits = GetTrackingUnits();

            ConvertTrackingValues();

            EnableTrackingControls();

            UpdateTrackingControlValues();

            SetUnitLabels();

            SetNumericUpDownAttrs();

            // Must stay after ConvertTrackingValues, which needs the previous family for its
            // comparison.
            _lastTrackingUnits = _currentTrackingUnits;

            _lastTrackingSelected = comboBoxUsageTracking.SelectedValue as string;
        }

        private void comboBoxDisplayAs_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (_populatingDisplayAs || _inUpdate)
                return;

            // Only the display mode changes; the fractions and maximum stay, so the same levels
            // are redisplayed in the new form.
            _currentDisplayAs = comboBoxDisplayAs.SelectedValue as string;

            UpdateUsageLevels();

            SetUnitLabels();

            SetNumericUpDownAttrs();
        }

        private void checkBoxPrinterWarn_CheckedChanged(object sender, EventArgs e)
        {
            if (_inUpdate)
                return;

            // Keeps the low-level spin value no higher than the estimated maximum value when the
            // alert is toggled.
            _enableUsageLevelYellow = checkBoxAlertYellow.Checked;

            if (numericLevelYellow.Value > numericEstimatedMaximum.Value)
            {
                numericLevelYellow.Value = numericEstimatedMaximum.Value;
            }
        }

        private void checkBoxAlertRed_CheckedChanged(object sender, EventArgs e)
        {
            if (_inUpdate)
                return;

            // The reminder depends on the critical alert: its check box is enabled only while red
            // is checked, and its interval only while both are.
            checkBoxUsageRemind.Enabled = checkBoxAlertRed.Checked;
            numericUpDownUsageRemind.Enabled = checkBoxAlertRed.Checked && checkBoxUsageRemind.Checked;
            labelReminderUnits.Enabled = checkBoxAlertRed.Checked && checkBoxUsageRemind.Checked;
            _enableUsageLevelRed = checkBoxAlertRed.Checked;

            if (numericLevelRed.Value > numericEstimatedMaximum.Value)
            {
                numericLevelRed.Value = numericEstimatedMaximum.Value;
            }
        }

        private void checkBoxPrinterRemind_CheckedChanged(object sender, EventArgs e)
        {
            if (_inUpdate)
                return;

            _enableAlertReminder = checkBoxUsageRemind.Checked;
            numericUpDownUsageRemind.Enabled = checkBoxUsageRemind.Checked;
            labelReminderUnits.Enabled = checkBoxUsageRemind.Checked;
            // Re-reads the interval from the spin box so enabling the reminder keeps the value
            // shown, converted to seconds.
            _currentAlertReminderInterval = InventoryUtility.HoursToSeconds((double)numericUpDownUsageRemind.Value);

        }

        private void numericUpDownEstimatedTotal_ValueChanged(object sender, EventArgs e)
        {
            if (_inUpdate)
                return;

            // The new maximum is stored in base units while the fractions stay, so
            // UpdateUsageLevels shows the same fractions of the new maximum, e.g. 0.30 of 2000
            // instead of 0.30 of 1000.
            _currentUsageLevelMax = ConvertToBaseUnits((double)numericEstimatedMaximum.Value);

            UpdateUsageLevels();
        }

        private void numericLevelYellow_ValueChanged(object sender, EventArgs e)
        {
            if (_inUpdate)
                return;

            _currentUsageYellowPercent = ComputeLevelPercent(numericLevelYellow.Value);

            // Keeps the low fraction at least the critical one: lowering yellow from 0.30 to 0.05
            // while red is 0.10 pulls red down to 0.05.
            if (_currentUsageYellowPercent < _currentUsageRedPercent)
            {
                _currentUsageRedPercent = _currentUsageYellowPercent;
            }

            // Redisplays both spin boxes from the adjusted fractions under _inUpdate.
            UpdateUsageLevels();
        }

        private void numericLevelRed_ValueChanged(object sender, EventArgs e)
        {
            if (_inUpdate)
                return;

            _currentUsageRedPercent = ComputeLevelPercent(numericLevelRed.Value);

            // Mirror rule: raising red from 0.10 to 0.40 while yellow is 0.30 lifts yellow to
            // 0.40.
            if (_currentUsageRedPercent > _currentUsageYellowPercent)
            {
                _currentUsageYellowPercent = _currentUsageRedPercent;
            }

            UpdateUsageLevels();
        }

        private void numericUpDownUsageRemind_ValueChanged(object sender, EventArgs e)
        {
            if (_inUpdate)
                return;

            // Kept in seconds; StoreUsageSettings truncates it to int.
            _currentAlertReminderInterval = InventoryUtility.HoursToSeconds((double)numericUpDownUsageRemind.Value);
        }
        #endregion

        #region Inventory Tab Support Methods
        private void checkBoxInventoryWarn_CheckedChanged(object sender, EventArgs e)
        {
            // Unchecking the alert also unchecks and disables the reminder, so a reminder is never
            // left on without an alert.
            numericUpDownInventoryAlert.Enabled = checkBoxInventoryAlert.Checked;
            labelInventoryAlertUnits.Enabled = checkBoxInventoryAlert.Checked;

            if (checkBoxInventoryAlert.Checked)
            {
                checkBoxInventoryRemind.Enabled = true;
                numericUpDownInventoryRemind.Enabled = checkBoxInventoryRemind.Checked;
                labelInventoryReminderUnits.Enabled = checkBoxInventoryRemind.Checked;
            }
            else
            {
                checkBoxInventoryRemind.Checked = false;
                checkBoxInventoryRemind.Enabled = false;
                numericUpDownInventoryRemind.Enabled = false;
                labelInventoryReminderUnits.Enabled = false;
            }
        }

        private void checkBoxInventoryRemind_CheckedChanged(object sender, EventArgs e)
        {
            // The reminder days box is editable only while the reminder is checked.
            numericUpDownInventoryRemind.Enabled = checkBoxInventoryRemind.Checked;
            labelInventoryReminderUnits.Enabled = checkBoxInventoryRemind.Checked;
        }

        private void gridInventory_CellValidating(object sender, DataGridViewCellValidatingEventArgs e)
        {
            // If we're not on the new row and this is the quantity column
            if (!(gridInventory.Rows[e.RowIndex].IsNewRow) &&
                    (gridInventory.Columns[e.ColumnIndex].HeaderText == gridColumnQuantity.HeaderText))
            {
                // Empty text is accepted because an empty quantity removes the location on save;
                // any other text must parse as an integer of 0 or more.
                String formattedValue = e.FormattedValue.ToString();

                if (!string.IsNullOrEmpty(e.FormattedValue.ToString()))
                {
                    // Make sure it converts to an integer.
                    int i;
                    if (!Int32.TryParse(formattedValue, out i) || i < 0)
                    {
                        // Cancelling keeps the cell in edit mode, and the row's error text makes
                        // StoreInventorySettings and FillInventorySet skip this row.
                        SetRowErrorState(e.RowIndex, true);
                        e.Cancel = true;
                        return;
                    }
                }
            }

            //
            // If we've come down this far, there must not be any errors or no longer any errors.
            //
            if (gridInventory.Rows[e.RowIndex].ErrorText.Length > 0)
                SetRowErrorState(e.RowIndex, false);
        }

        private void SetRowErrorState(int rowIndex, bool errorState)
        {
            // Marks or clears the whole row: colors, the row ErrorText that the save code checks,
            // and tooltips on the first cell and the row header, all from one resource message.
            if (errorState)
            {
                gridInventory.Rows[rowIndex].DefaultCellStyle.BackColor = Color.MistyRose;
                gridInventory.Rows[rowIndex].DefaultCellStyle.ForeColor = Color.Red;
                gridInventory.Rows[rowIndex].ErrorText = Properties.Resources.inventoryQuantityNotNumeric;
                gridInventory.Rows[rowIndex].Cells[0].ToolTipText = Properties.Resources.inventoryQuantityNotNumeric;
                gridInventory.Rows[rowIndex].HeaderCell.ToolTipText = Properties.Resources.inventoryQuantityNotNumeric;
            }
            else
            {
                gridInventory.Rows[rowIndex].DefaultCellStyle.BackColor = Color.White;
                gridInventory.Rows[rowIndex].DefaultCellStyle.ForeColor = Color.Black;
                gridInventory.Rows[rowIndex].ErrorText = "";
                gridInventory.Rows[rowIndex].Cells[0].ToolTipText = "";
                gridInventory.Rows[rowIndex].HeaderCell.ToolTipText = "";
            }

            // Invalidate followed by Refresh repaints at once, so RowPostPaint draws or removes
            // the error icon.
            gridInventory.Invalidate();
            gridInventory.Refresh();
        }

        private Icon CreateErrorIcon()
        {
            // A temporary ErrorProvider supplies its default icon, which is cached in _errorIcon
            // before the provider is disposed.
            if (_errorIcon == null)
            {
                // Force the error provider to initialize an error icon.
                ErrorProvider error = new ErrorProvider();
                _errorIcon = error.Icon;
                error.Dispose();
            }

            return _errorIcon;
        }

        private void gridInventory_RowPostPaint(object sender, DataGridViewRowPostPaintEventArgs e)
        {
            // Draws the icon only while the current row has uncommitted edits and the painted row
            // has error text.
            if (gridInventory.IsCurrentRowDirty
                && !string.IsNullOrEmpty(gridInventory.Rows[e.RowIndex].ErrorText))
            {
                //
                // Copied from ErrorProvider implementation
                //
                const int ICON_MARGIN = 3;

                // Places the icon at the right edge of the row header, 3 pixels in and centred
                // vertically: a 22 pixel row with a 16 pixel icon gives a top of row top + 3 - 1 =
                // row top + 2.
                var iconRect = new Rectangle(
                    gridInventory.RowHeadersWidth - _errorIcon.Width - ICON_MARGIN,
                    e.RowBounds.Top + (Math.Abs(e.RowBounds.Height - _errorIcon.Height) / 2) - 1,	// - 1 is a pixel fudge...
                    Math.Min(_errorIcon.Width, e.RowBounds.Width),
                    Math.Min(_errorIcon.Height, e.RowBounds.Height));

                // BeginContainer and EndContainer restore the Graphics state around the drawing.
                var originalState = e.Graphics.BeginContainer();
                e.Graphics.DrawIcon(_errorIcon, iconRect);
                e.Graphics.EndContainer(originalState);
            }
        }

        private void gridInventory_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            // Clears a cell's own error text after editing and restores the padding kept in its
            // Tag; Tag must hold a Padding whenever the cell has error text.
            if (!string.IsNullOrEmpty(gridInventory[e.ColumnIndex, e.RowIndex].ErrorText))
            {
                DataGridViewCell cell = gridInventory.Rows[e.RowIndex].Cells[e.ColumnIndex];
                cell.ErrorText = string.Empty;
                cell.Style.Padding = (Padding)cell.Tag;
                cell.Tag = null;
            }
        }
        #endregion

        #region Attribute Tab event handlers
        /// <summary>
        /// Gives a row that has a value but no attribute name a unique default name.
        /// </summary>
        private void gridAttributes_RowValidating(object sender, DataGridViewCellCancelEventArgs e)
        {
            bool attributeFilled = !(gridAttributes.Rows[e.RowIndex].Cells[0].Value == null || string.IsNullOrEmpty(gridAttributes.Rows[e.RowIndex].Cells[0].Value.ToString()));
            bool valueFilled = !(gridAttributes.Rows[e.RowIndex].Cells[1].Value == null || string.IsNullOrEmpty(gridAttributes.Rows[e.RowIndex].Cells[1].Value.ToString()));

            // A fully empty row is left alone; a row with a value but no name gets the default
            // name, numbered if taken, so the second unnamed row becomes the default name followed
            // by 1.
            if (!attributeFilled && !valueFilled)
            {
                return;
            }
            else if (!attributeFilled)
            {
                string firstUniqueAttribute = GetFirstUniqueAttribute(Properties.Resources.defaultAttribute);
                gridAttributes.Rows[e.RowIndex].Cells[0].Value = firstUniqueAttribute;
                _itemAttributes.Add(firstUniqueAttribute);
            }

            return;
        }

        #endregion

        #region Item Tab event handlers
        private void editDescription_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Cancel keeps focus in the box until the description is non-empty and not in
            // _itemDescriptions; the error provider shows why, and editDescription_Validated
            // clears it.
            if (editDescription.Text.Length <= 0)
            {
                e.Cancel = true;

                errorProvider1.SetError(editDescription, Properties.Resources.itemDescriptionEmpty);
            }
            else if (_itemDescriptions.Contains(editDescription.Text))
            {
                e.Cancel = true;

                errorProvider1.SetError(editDescription, Properties.Resources.itemDescriptionNotUnique);
            }
        }

        private void editDescription_Validated(object sender, EventArgs e)
        {
            errorProvider1.SetError(editDescription, "");
        }

        private string GetFirstUniqueDescription(String baseDescription)
        {
            return GetFirstUniqueString(baseDescription, _itemDescriptions);
        }

        private string GetFirstUniqueLocation(String baseLocation)
        {
            return GetFirstUniqueString(baseLocation, _itemLocations);
        }

        private string GetFirstUniqueAttribute(String baseAttribute)
        {
            return GetFirstUniqueString(baseAttribute, _itemAttributes);
        }

        private string GetFirstUniqueString(String baseString, List<String> strings)
        {
            // Appends an increasing number after a space until the text is absent from the list:
            // with New Item and New Item 1 present the result is New Item 2. Matching is exact and
            // case-sensitive, and the list itself is not changed.
            String usableString = baseString;
            int suffix = 1;
            while (strings.Contains(usableString))
            {
                usableString = baseString + " " + suffix.ToString();
                ++suffix;
            }

            return usableString;
        }

        private void textBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Flags every key other than top-row digits, keypad digits and Backspace;
            // textBox_KeyPress then swallows the character of that keystroke.
            _nonNumberEntered = false;

            //
            // Determine whether the keystroke is a non-numeric one for the textbox to allow.
            // Input is filtered by key rather than by content so that clipboard
            // operations are not affected.
            //
            if ((e.KeyCode < Keys.D0 || e.KeyCode > Keys.D9) &&
                                (e.KeyCode < Keys.NumPad0 || e.KeyCode > Keys.NumPad9))
                if (e.KeyCode != Keys.Back)
                    _nonNumberEntered = true;
        }

        private void textBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (_nonNumberEntered == true)
            {
                //
                // Stop the character from being entered into the control since it is non-numerical.
                //
                e.Handled = true;
            }
        }
        #endregion

        #region Select Type event handlers
        private void selectType_SelectedIndexChanged(object sender, EventArgs e)
        {
            //
            // Update the inventory alert value automatically based on the item type.
            //
            SetInventoryAlertUnits();
        }

        #endregion

        #region Attribute Menu Handlers

        private void AttributeMenu_Opening(object sender, CancelEventArgs e)
        {
            _currentRowSelected = -1;

            //
            // Get the current mouse position and convert it into coordinates that the
            // gridAttributes grid can use.
            //
            Point clientPoint = gridAttributes.PointToClient(MousePosition);

            //
            // Figure out which cell was hit and unselect everything.
            //
            DataGridView.HitTestInfo htinfo = gridAttributes.HitTest(clientPoint.X, clientPoint.Y);

            if (htinfo != null && htinfo.RowIndex >= 0)
            {
                _currentRowSelected = htinfo.RowIndex;
            }

            // The menu opens only over an existing row; the trailing new row and empty space
            // cancel it.
            if (_currentRowSelected == -1 || gridAttributes.Rows[_currentRowSelected].IsNewRow)
            {
                e.Cancel = true;
                return;
            }

            //
            // Select the row for the user then update which menu items are enabled.
            //
            gridAttributes.ClearSelection();
            gridAttributes.Rows[_currentRowSelected].Selected = true;
            attributeMenu_Insert.Enabled = _currentRowSelected >= 0;
            // Move up needs a row above; move down needs another data row below, hence Count - 2
            // when the grid shows a trailing new row: with three data rows Count is 4, so rows 0
            // and 1 can move down.
            attributeMenu_MoveUp.Enabled = _currentRowSelected > 0;
            attributeMenu_MoveDown.Enabled = _currentRowSelected >= 0 && _currentRowSelected < gridAttributes.Rows.Count - 2;
            attributeMenu_Delete.Enabled = _currentRowSelected >= 0;

        }

        private void AttributeMenu_Insert_Click(object sender, EventArgs e)
        {
            // Inserts one blank row at the clicked index, pushing the clicked row down.
            gridAttributes.Rows.Insert(_currentRowSelected, 1);
        }

        private void AttributeMenu_MoveUp_Click(object sender, EventArgs e)
        {
            // Removing then reinserting moves the same row object; the grid order here becomes the
            // order of Attribute elements saved by buttonOK_Click.
            DataGridViewRow rowToMove = gridAttributes.Rows[_currentRowSelected];
            gridAttributes.Rows.RemoveAt(_currentRowSelected);
            gridAttributes.Rows.Insert(_currentRowSelected - 1, rowToMove);
        }

        private void AttributeMenu_MoveDown_Click(object sender, EventArgs e)
        {
            DataGridViewRow rowToMove = gridAttributes.Rows[_currentRowSelected];
            gridAttributes.Rows.RemoveAt(_currentRowSelected);
            gridAttributes.Rows.Insert(_currentRowSelected + 1, rowToMove);
        }

        private void locationMenu_Delete_Click(object sender, EventArgs e)
        {
            // Wired to the attribute menu's Delete item in InitializeComponent; the removed row is
            // left out of the XML written on OK.
            gridAttributes.Rows.RemoveAt(_currentRowSelected);
        }
        #endregion

        private void ItemPropertiesForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Saves under the same Name key the constructor loaded from, on every close including
            // Cancel.
            WindowUtility.SavePosition(this, Name);
        }
    }
}
