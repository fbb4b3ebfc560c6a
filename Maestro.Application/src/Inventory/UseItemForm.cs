/*
 * Records the use of some quantity of one inventory item. The caller sets the item GUID, an
 * optional location and the inventory data set through the write-only properties before the form
 * is shown. The Load handler then fills in the description, location list, stock and projected
 * quantity from them. When the item has more than one inventory row the user picks a location;
 * with exactly one row the location controls are hidden. The change handlers keep the projected
 * quantity in step, and OK subtracts the used quantity from the matching row.
 */
using System;
using System.Data;
using System.Windows.Forms;

using Microsoft.Win32;
using Seagull.Framework.Controls;
using Seagull.Framework.Interop;
using Seagull.Framework.Utility;
using Seagull.Framework;
using Maestro.Library;
using EventSystem.Configuration;

namespace Maestro.Application.Inventory
    {
	public partial class UseItemForm : FrameworkForm
		{
        /// <summary>
        /// Both are read by Load, so they must be set before the form is shown; _location stays
        /// null until Load picks one.
        /// </summary>
        private string _itemGuid = null;
        private string _location = null;

        /// <summary>
        /// Load and OK use its row count to decide whether a location has to be chosen, and find
        /// rows by item GUID and location.
        /// </summary>
        private NetworkDataSet _inventorySet = null;

        /// <summary>
        /// True only while UseItemForm_Load runs, so the change handlers skip their recalculation
        /// while Load sets the combo text and the Maximum.
        /// </summary>
        private bool _inLoadOperation = false;

        #region Class Methods =============================================================================
        public string ItemGuid
            {
            set	{ _itemGuid = value; }
            }

        public string ItemLocation
            {
            set { _location = value; }
            }

        public NetworkDataSet Inventory
            {
            set { _inventorySet = value; }
            }

        public UseItemForm()
            {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            }
        #endregion


		#region Form methods ==============================================================================

		#region UseItemForm_Load ==========================================================================
		private void UseItemForm_Load(object sender, System.EventArgs e)
			{
            _inLoadOperation = true;

            NetworkDataSet.ItemDefinitionRow item = InventoryManager.Instance.FindItemDefinitionRow(_itemGuid);

            // With no item definition the controls stay empty, so OK finds no location and reports
            // it; the flag still has to be cleared here.
            if (item == null)
                {
                _inLoadOperation = false;
                return;
                }

            textBoxItem.Text = item.Description;

            int quantity = 0;

            // Only stocked locations are listed, so the list can be shorter than the row count
            // tested below.
            comboBoxLocation.Items.Clear();
            foreach (NetworkDataSet.ItemInventoryRow inventoryRow in _inventorySet.ItemInventory.Rows)
                {
                if (inventoryRow.Quantity > 0)
                    comboBoxLocation.Items.Add(inventoryRow.Location);
                }

            if (_inventorySet.ItemInventory.Rows.Count > 1)
                {
                this.labelLocation.Show();
                this.comboBoxLocation.Show();

                // A location set by the caller wins. Otherwise a lone stocked location is taken,
                // then the registry MRU value when the item has no default, else the item's
                // default.
                if (_location == null)
                    {
                    if (comboBoxLocation.Items.Count == 1)
                        {
                        _location = (string)comboBoxLocation.Items[0];
                        }
                    else if (item.IsDefaultLocationNull() == true)
                        {
                        // Look to see if there's an MRU location stored in the registry
                        string mruLocation = null;

                        using (RegistryKey key = RegistryUtility.OpenKeyReadOnly(Storage.Registry.RootName, "UserRoot:MRU"))
                            {
                            if (key != null)
                                mruLocation = key.GetValue("Inventory Location") as string;
                            }

                        // The MRU value is used only if it still names a known item location;
                        // otherwise no location is preselected.
                        if (mruLocation != null && mruLocation.Length > 0)
                            {
                            NetworkDataSet.ItemLocationRow[] locations = InventoryManager.Instance.GetItemLocations();

                            foreach (NetworkDataSet.ItemLocationRow locRow in locations)
                                {
                                if (mruLocation == locRow.Location)
                                    {
                                    _location = mruLocation;
                                    break;
                                    }
                                }
                            }
                        }
                    else
                        _location = item.DefaultLocation;
                    }

                // A chosen location with no stock is cleared to an empty string, so OK will ask
                // for a location.
                if (_location != null && _location.Length > 0)
                    {
                    NetworkDataSet.ItemInventoryRow itemInventoryRow = _inventorySet.ItemInventory.FindByItemGuidLocation(_itemGuid, _location);

                    if (itemInventoryRow != null && itemInventoryRow.Quantity > 0)
                        quantity = itemInventoryRow.Quantity;
                    else
                        _location = "";
                    }

                this.comboBoxLocation.Text = this._location;
                }
            else if (_inventorySet.ItemInventory.Rows.Count == 1)
                {
                labelLocation.Hide();
                comboBoxLocation.Hide();

                // With a single row its quantity is used even when 0. Its location goes into the
                // hidden combo so OK's empty-text check passes.
                NetworkDataSet.ItemInventoryRow itemInventoryRow = (NetworkDataSet.ItemInventoryRow)_inventorySet.ItemInventory.Rows[0];

                quantity = itemInventoryRow.Quantity;

                comboBoxLocation.Text = itemInventoryRow.Location;
                }

            // With no rows, quantity stays 0. Example: 5 in stock with the starting value of 1
            // gives a projected quantity of 4.
            textBoxQuantityInStock.Text = quantity.ToString();
            // A Maximum below the designer Minimum of 1 pulls Minimum and Value down to it. So a
            // stock of 0 leaves Value at 0, and ValueChanged, whose enable check ignores the load
            // flag, disables OK.
            numericUpDownQuantityUsed.Maximum = (decimal)quantity;

            int newQuantity = (quantity - (int)numericUpDownQuantityUsed.Value);
            textBoxProjectedNewQuantity.Text = newQuantity.ToString();

            // Focuses the quantity and highlights its text so typing replaces it.
            numericUpDownQuantityUsed.Select();
            numericUpDownQuantityUsed.Select(0, numericUpDownQuantityUsed.Text.Length);

            _inLoadOperation = false;
			}
		#endregion UseItemForm_Load

		#region buttonOK_Click ============================================================================		
		private void buttonOK_Click(object sender, System.EventArgs e)
			{
            // Reached when no location was picked or the picked one had no stock; inventory is
            // left unchanged.
            if (comboBoxLocation.Text.Length == 0)
                {
                MessageBox.Show(Properties.Resources.locationNotSelected, this.Text, MessageBoxButtons.OK);
                // the dialog result will be cancel
                this.DialogResult = DialogResult.Cancel;
                return;
                }

            NetworkDataSet.ItemInventoryRow itemInventoryRow = null;

            // Only when locations were offered is the choice stored as the MRU value that Load
            // reads back.
            if (_inventorySet.ItemInventory.Rows.Count > 1)
                {
                itemInventoryRow = _inventorySet.ItemInventory.FindByItemGuidLocation(_itemGuid, comboBoxLocation.Text);

                using (RegistryKey key = RegistryUtility.CreateKey(Storage.Registry.RootName, "UserRoot:MRU"))
                    {
                    key.SetValue("Inventory Location", comboBoxLocation.Text);
                    }
                }
            else if (_inventorySet.ItemInventory.Rows.Count == 1)
                {
                itemInventoryRow = _inventorySet.ItemInventory.Rows[0] as NetworkDataSet.ItemInventoryRow;
                }

            // A location not found leaves the row null, so nothing changes although the dialog
            // still returns OK.
            if (itemInventoryRow != null)
                {
                // Edits the row in the data set given through Inventory; for example, 5 in stock
                // with 2 used leaves 3.
                itemInventoryRow.Quantity = itemInventoryRow.Quantity - ((int)numericUpDownQuantityUsed.Value);
                itemInventoryRow.LastUpdatedTicks = DateTime.UtcNow.Ticks;
                }
			}
		#endregion buttonOK_Click

        #region buttonHelp_Click ==========================================================================
        private void buttonHelp_Click(object sender, EventArgs e)
            {
            // Raises HelpRequested so the Help button and F1 both reach UseItemForm_HelpRequested.
            this.OnHelpRequested(new HelpEventArgs(Control.MousePosition));
            }
        #endregion

        #region UseItemForm_HelpRequested ==================================================================
        private void UseItemForm_HelpRequested(object sender, HelpEventArgs hlpevent)
            {
            HelpUtility.ShowTopic("UseItemForm.html");

            hlpevent.Handled = true;
            }
        #endregion

		#endregion Form methods

        #region comboBoxLocation_SelectedIndexChanged =====================================================
        private void comboBoxLocation_SelectedIndexChanged(object sender, EventArgs e)
            {
            // Looks up the newly selected stocked location; its stock becomes the cap on the
            // quantity used and the base for the projected figure.
            if (_inLoadOperation == false)
                {
                NetworkDataSet.ItemInventoryRow itemInventoryRow = _inventorySet.ItemInventory.FindByItemGuidLocation(_itemGuid, comboBoxLocation.Text);

                textBoxQuantityInStock.Text = itemInventoryRow.Quantity.ToString();
                numericUpDownQuantityUsed.Maximum = (decimal)itemInventoryRow.Quantity;

                int newQuantity = (int.Parse(textBoxQuantityInStock.Text) - (int)numericUpDownQuantityUsed.Value);

                textBoxProjectedNewQuantity.Text = newQuantity.ToString();

                numericUpDownQuantityUsed.Focus();
                }
            }
        #endregion

        #region numericUpDownQuantity_ValueChanged ========================================================
        private void numericUpDownQuantity_ValueChanged(object sender, EventArgs e)
            {
            if (_inLoadOperation == false)
                {
                int newQuantity = (int.Parse(textBoxQuantityInStock.Text) - (int)numericUpDownQuantityUsed.Value);

                textBoxProjectedNewQuantity.Text = newQuantity.ToString();
                }

            // Value 0 arises when a location with no stock has set Maximum to 0.
            if (numericUpDownQuantityUsed.Value == 0)
                buttonOK.Enabled = false;
            else
                buttonOK.Enabled = true;
            }
        #endregion

        #region numericUpDownQuantity_KeyUp ===============================================================
        private void numericUpDownQuantity_KeyUp(object sender, KeyEventArgs e)
            {
            // Recomputes after each key so the projection follows typing as well as arrow clicks.
            if (_inLoadOperation == false)
                {
                int newQuantity = (int.Parse(textBoxQuantityInStock.Text) - (int)numericUpDownQuantityUsed.Value);

                textBoxProjectedNewQuantity.Text = newQuantity.ToString();
                }
            }
        #endregion

        #region numericUpDownQuantityUsed_Enter ===========================================================
        private void numericUpDownQuantityUsed_Enter(object sender, EventArgs e)
            {
            // Selects all text in the numeric quantity field when focus
            // is given to the field
            numericUpDownQuantityUsed.Select(0, numericUpDownQuantityUsed.Text.Length);
            }
        #endregion
        }
    }
