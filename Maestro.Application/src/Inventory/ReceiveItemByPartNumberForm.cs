/*
 * Lets the user receive stock for an item found by its part number: Look Up resolves the part
 * number to an item definition, UpdateControls fills in description, location and current stock,
 * and Receive adds the chosen quantity to that item's inventory row at the chosen location.
 * ResetControls and UpdateControls set the _resettingControls flag so the quantity and location
 * handlers do nothing while controls are filled in code. The accept button moves from Look Up to
 * Receive once an item is loaded and back on reset. Each receipt logs an event, applies inventory
 * changes and resets the form for the next item.
 */
using System;
using Seagull.Framework;
using Seagull.Framework.Controls;
using Seagull.Framework.Utility;
using Microsoft.Win32;
using System.Windows.Forms;
using System.Data;
using EventSystem;
using EventSystem.Utility;
using Maestro.Library;
using EventSystem.Configuration;

namespace Maestro.Application.Inventory {
    /// <summary>
    /// Form to allow receiving of items.
    /// </summary>
    public partial class ReceiveItemByPartNumberForm : FrameworkForm {
        /// <summary>
        /// Item resolved by the last lookup; null until a lookup succeeds and cleared on every
        /// reset. Receive reads and may fill in its PartNumber.
        /// </summary>
        NetworkDataSet.ItemDefinitionRow _itemDefinitionRow;
        /// <summary>
        /// Guid of the loaded item, used to find its inventory row per location; ResetControls does
        /// not clear it.
        /// </summary>
        string _itemGuid;
        /// <summary>
        /// True while controls are set in code, so the change handlers skip parsing the still-empty
        /// stock box and recomputing quantities.
        /// </summary>
        bool _resettingControls;
        /// <summary>
        /// All inventory locations as read when the item was loaded; Receive falls back to the
        /// first one when only one exists.
        /// </summary>
        NetworkDataSet.ItemLocationRow[] _locationRows;

        public ReceiveItemByPartNumberForm() {
            InitializeComponent();
        }

        private void ReceiveItemByPartNumberForm_Load(object sender, EventArgs e) {
            ResetControls();
        }

        /// <summary>
        /// Reset all the controls.
        /// </summary>
        private void ResetControls() {
            // Full reset also clears the part number, as on load and after each receipt.
            ResetControls(true);
        }

        /// <summary>
        /// Reset all the controls.
        /// </summary>
        private void ResetControls(bool resetPartNumber) {
            // Setting the quantity Value to 1 below raises ValueChanged; this flag makes that
            // handler return before int.Parse meets the cleared stock text.
            _resettingControls = true;

            // Look Up passes false so the typed part number survives while old results are
            // cleared.
            if (resetPartNumber) {
                this.textBoxPartNumber.Text = "";
                this.textBoxPartNumber.Enabled = true;
                this.textBoxPartNumber.Select();
            }

            this.buttonClose.Enabled = true;
            this.buttonHelp.Enabled = true;
            this.buttonLookUp.Enabled = true;
            // Enter triggers Look Up until an item is loaded.
            this.AcceptButton = this.buttonLookUp;

            _itemDefinitionRow = null;
            
            this.labelItem.Enabled = false;
            this.textBoxItem.Text = "";
            this.textBoxItem.Enabled = false;

            this.labelLocation.Enabled = false;
            this.comboBoxLocation.Text = "";
            this.comboBoxLocation.Enabled = false;

            InventoryManager im = InventoryManager.Instance;
            // The location picker is shown only when there is more than one location to choose
            // from.
            if (im.GetItemLocations().Length > 1) {
                this.labelLocation.Show();
                this.comboBoxLocation.Show();
            } else {
                this.labelLocation.Hide();
                this.comboBoxLocation.Hide();
            }

            this.labelQuantityInStock.Enabled = false;
            this.textBoxQuantityInStock.Text = "";
            this.textBoxQuantityInStock.Enabled = false;

            this.labelQuantityReceived.Enabled = false;
            // 1 is also the control's minimum, as set in the designer.
            this.numericUpDownQuantityReceived.Value = 1;
            this.numericUpDownQuantityReceived.Enabled = false;

            this.labelProjectedNewQuantity.Enabled = false;
            this.textBoxProjectedNewQuantity.Text = "";
            this.textBoxProjectedNewQuantity.Enabled = false;

            this.buttonReceive.Enabled = false;

            _resettingControls = false;
        }

        /// <summary>
        /// Update the controls after getting record.
        /// </summary>
        private void UpdateControls() {
            // Requires _itemDefinitionRow to be set; buttonLookUp_Click calls this only when it
            // is.
            _resettingControls = true;

            this.buttonLookUp.Enabled = true;

            this.labelItem.Enabled = true;
            this.textBoxItem.Enabled = true;

            this.labelLocation.Enabled = true;
            this.comboBoxLocation.Enabled = true;

            this.labelQuantityInStock.Enabled = true;
            this.textBoxQuantityInStock.Enabled = true;

            this.labelQuantityReceived.Enabled = true;
            this.numericUpDownQuantityReceived.Enabled = true;

            this.labelProjectedNewQuantity.Enabled = true;
            this.textBoxProjectedNewQuantity.Enabled = true;

            this.buttonReceive.Enabled = true;

            this.textBoxItem.Text = _itemDefinitionRow.Description;
            _itemGuid = _itemDefinitionRow.ItemGuid;

            // Locations are reloaded on every call so the combo box entries and _locationRows stay
            // in step.
            comboBoxLocation.Items.Clear();
            _locationRows = InventoryManager.Instance.GetItemLocations();
            string defaultLocation = null;
            int quantity = 0;
            foreach (NetworkDataSet.ItemLocationRow locationRow in _locationRows) {
                comboBoxLocation.Items.Add(locationRow.Location);
            }

            // Get the last used Location or the Default Location for the Item
            if (defaultLocation == null) {
                // The starting location is the item's own default location if it has one,
                // otherwise the last location stored by Receive, but only if that name still
                // matches one of the current locations.
                if (_itemDefinitionRow.IsDefaultLocationNull()) {
                    string lastLocation = null;
                    // Before the first receipt the key may not exist, which leaves no last
                    // location.
                    using (RegistryKey key = RegistryUtility.OpenKeyReadOnly(Storage.Registry.RootName, "UserRoot:MRU")) {
                        if (key != null) {
                            lastLocation = key.GetValue("Inventory Location") as string;
                        }
                    }
                    if (!String.IsNullOrEmpty(lastLocation)) {
                        foreach (NetworkDataSet.ItemLocationRow locationRow in _locationRows) {
                            if (lastLocation == locationRow.Location) {
                                defaultLocation = lastLocation;
                                break;
                            }
                        }
                    }
                } else {
                    defaultLocation = _itemDefinitionRow.DefaultLocation;
                }
            }

            // Stock shown is the item's quantity at the chosen location, or 0 when it has no
            // inventory row there.
            if (!String.IsNullOrEmpty(defaultLocation)) {
                NetworkDataSet.ItemInventoryRow iir = InventoryManager.Instance.FindItemInventoryRow(_itemGuid, defaultLocation);
                if (iir != null) {
                    quantity = iir.Quantity;
                }
            } else {
                // With neither a default nor a valid last location, the first location in the list
                // is used.
                defaultLocation = _locationRows[0].Location;
                NetworkDataSet.ItemInventoryRow iir = InventoryManager.Instance.FindItemInventoryRow(_itemGuid, _locationRows[0].Location);
                if (iir != null) {
                    quantity = iir.Quantity;
                }
            }
            // Setting Text can select the matching entry and raise SelectedIndexChanged, which the
            // still-set flag turns into a no-op so the quantity computed here is kept.
            comboBoxLocation.Text = defaultLocation;

            if (_locationRows.Length > 1) {
                this.labelLocation.Show();
                this.comboBoxLocation.Show();
            } else {
                this.labelLocation.Hide();
                this.comboBoxLocation.Hide();
            }

            this.textBoxQuantityInStock.Text = quantity.ToString();
            // Example: 12 in stock with the default received quantity of 1 shows a projected 13.
            int newQuantity = quantity + (int)this.numericUpDownQuantityReceived.Value;
            this.textBoxProjectedNewQuantity.Text = newQuantity.ToString();

            this.numericUpDownQuantityReceived.Focus();
            // From here Enter receives the item instead of repeating the lookup.
            this.AcceptButton = this.buttonReceive;
            _resettingControls = false;
        }

        private void numericUpDownQuantity_ValueChanged(object sender, System.EventArgs e) {
            if (!_resettingControls) {
                int quantity = 0;
                // Projected quantity is stock plus received, e.g. 5 in stock and 3 received shows
                // 8.
                quantity = int.Parse(textBoxQuantityInStock.Text) + (int)numericUpDownQuantityReceived.Value;
                textBoxProjectedNewQuantity.Text = quantity.ToString();
            }
        }

        private void numericUpDownQuantity_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e) {
            if (!_resettingControls) {
                int quantity = 0;
                // Same calculation as ValueChanged, repeated on each key release in the quantity
                // box.
                quantity = int.Parse(textBoxQuantityInStock.Text) + (int)numericUpDownQuantityReceived.Value;
                textBoxProjectedNewQuantity.Text = quantity.ToString();
            }
        }

        private void comboBoxLocation_SelectedIndexChanged(object sender, EventArgs e) {
            if (!_resettingControls) {
                int quantity = 0;
                // Unlike UpdateControls, a row marked Deleted counts as zero stock here.
                NetworkDataSet.ItemInventoryRow iir = InventoryManager.Instance.FindItemInventoryRow(_itemGuid, comboBoxLocation.Text);
                if ((iir != null) && (!iir.Deleted)) {
                    quantity = iir.Quantity;
                }
                this.textBoxQuantityInStock.Text = quantity.ToString();
                int newQuantity = quantity + (int)this.numericUpDownQuantityReceived.Value;
                this.textBoxProjectedNewQuantity.Text = newQuantity.ToString();

                this.numericUpDownQuantityReceived.Focus();
            }
        }

        /// <summary>
        /// User wants to look up Item from current Part Number.
        /// </summary>
        private void buttonLookUp_Click(object sender, EventArgs e) {
            // Clears previous results but keeps the typed part number; this also nulls
            // _itemDefinitionRow so the scan below starts fresh.
            ResetControls(false);
            
            bool duplicatePartNumber = false;
            //check to see if there are multiple items 
            //with the same part number.
            if (!String.IsNullOrEmpty(textBoxPartNumber.Text)) {
                NetworkDataSet.ItemDefinitionRow[] itdrs = InventoryManager.Instance.GetAllItemDefinitionRows();
                foreach (NetworkDataSet.ItemDefinitionRow itdr in itdrs) {
                    // Rows marked Deleted are skipped; the first match is kept and any further
                    // match flags a duplicate.
                    if (!itdr.Deleted && itdr.PartNumber == textBoxPartNumber.Text) {
                        if (_itemDefinitionRow == null) {
                            _itemDefinitionRow = itdr;
                        } else {
                            duplicatePartNumber = true;
                        }
                    }
                }
            }
            

            // When no item or more than one matches, UnknownPartNumberForm lets the user pick one;
            // cancelling leaves nothing loaded and the controls stay reset.
            if ((_itemDefinitionRow == null) || (duplicatePartNumber)) {
                UnknownPartNumberForm form = new UnknownPartNumberForm(this.textBoxPartNumber.Text);
                form.DuplicatePartNumber = duplicatePartNumber;
                if (form.ShowDialog(this) == DialogResult.OK) {
                    string itemGuid = form.ItemGuid;
                    _itemDefinitionRow = InventoryManager.Instance.FindItemDefinitionRow(itemGuid);
                    // A lookup with an empty part number takes the picked item's part number into
                    // the text box.
                    if (String.IsNullOrEmpty(this.textBoxPartNumber.Text) && !String.IsNullOrEmpty(_itemDefinitionRow.PartNumber)) {
                        this.textBoxPartNumber.Text = _itemDefinitionRow.PartNumber;
                    }
                } else {
                    _itemDefinitionRow = null;
                }
            }
          

            if (_itemDefinitionRow != null) {
                UpdateControls();
            }
        }

        /// <summary>
        /// Receive items.
        /// </summary>
        private void buttonReceive_Click(object sender, EventArgs e) {

            NetworkDataSet.ItemInventoryRow iir = null;
            // Row for this item at the selected location, or null if none exists there yet.
            iir = InventoryManager.Instance.FindItemInventoryRow(_itemGuid, this.comboBoxLocation.Text);

            //Remember the last used location.
            using (RegistryKey key = RegistryUtility.CreateKey(Storage.Registry.RootName, "UserRoot:MRU")) {
                // The stored location is read back by UpdateControls when a later item has no
                // default location.
                key.SetValue("Inventory Location", this.comboBoxLocation.Text);
            }

            //item exist in inventory
            if (iir != null) {
                //reset the quantity
                if (iir.Deleted) {
                    // A Deleted row is revived with only the received quantity instead of adding
                    // to its old value.
                    iir.Quantity = (int)this.numericUpDownQuantityReceived.Value;
                    iir.Deleted = false;
                //add quantity, we don't want to overwrite an existing quantity for this item.
                } else {
                    // Example: 10 in stock and 4 received gives 14.
                    iir.Quantity += (int)this.numericUpDownQuantityReceived.Value;
                }
                iir.LastUpdatedTicks = DateTime.UtcNow.Ticks;
            //new item, add new inventory row.
            } else {
                iir = InventoryManager.Instance.NewItemInventoryRow();
                iir.ItemGuid = _itemGuid;
                // With a single location the combo box is hidden, so that location's name is used.
                iir.Location = (_locationRows.Length > 1) ? this.comboBoxLocation.Text : _locationRows[0].Location;
                iir.Quantity = (int)this.numericUpDownQuantityReceived.Value;
                iir.Deleted = false;
                iir.LastUpdatedTicks = DateTime.UtcNow.Ticks;
                InventoryManager.Instance.AddItemInventoryRow(iir);
            }

            //log event
            int totalQuantity = 0;
            InventoryManager inv = InventoryManager.Instance;
            NetworkDataSet eNet = new NetworkDataSet();
            // The total across all locations comes from a separate data set filled for this item
            // and is passed to the event along with this location's new quantity.
            EventUtility.FillInventorySet(_itemGuid, eNet.ItemInventory);
            foreach (NetworkDataSet.ItemInventoryRow tempRow in eNet.ItemInventory.Rows) {
                    totalQuantity += tempRow.Quantity;
            }

            NetworkDataSet.ItemDefinitionRow eventIdr = inv.ResourceTable.FindByItemGuid(this._itemGuid);

            EventParameters eventParams = EventUtility.GetEventParametersForItemReceived(
                eventIdr, totalQuantity, iir.Location, (int)this.numericUpDownQuantityReceived.Value, iir.Quantity);

            // Sends the received-item parameters as XML through the event system.
            EventUtility.RouteEvent(716, eventParams.GetXml());
            //log event (end)

            //does the item have a PartNumber
            if (String.IsNullOrEmpty(_itemDefinitionRow.PartNumber)) {
                // An item loaded without a part number takes the one typed in.
                _itemDefinitionRow.PartNumber = this.textBoxPartNumber.Text;
            }

            // Called after every row change above, including the part number, so each is applied.
            InventoryManager.Instance.ApplyInventoryChanges();

            // Full reset so the next part number can be entered straight away.
            ResetControls();
        }

        /// <summary>
        /// Close the form.
        /// </summary>
        private void buttonClose_Click(object sender, EventArgs e) {
            // Sets OK as the result when closed by this button, replacing the Cancel result
            // assigned in the designer.
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        /// <summary>
        /// Handle Help button click.
        /// </summary>
        private void buttonHelp_Click(object sender, EventArgs e) {
            OnHelpRequested(new System.Windows.Forms.HelpEventArgs(MousePosition));
        }

        /// <summary>
        /// Handle help topic request.
        /// </summary>
        private void ReceiveItemByPartNumberForm_HelpRequested(object sender, System.Windows.Forms.HelpEventArgs hlpevent) {
            HelpUtility.ShowTopic("ReceiveItemByPartNumberForm.html");
            hlpevent.Handled = true;
        }

        private void numericUpDownQuantityReceived_Enter(
            object sender,
            System.EventArgs e) {
            // Selecting the whole text on entry lets a typed number replace the current value.
            numericUpDownQuantityReceived.Select(0, numericUpDownQuantityReceived.Text.Length);
        }
    }
}
