using System;
using System.Windows.Forms;
using Seagull.Framework.Controls;
using Maestro.Library;

namespace Maestro.Application.Inventory
{
    /// <summary>
    /// Adds received stock of an item at a location of the inventory set the caller hands in
    /// (a scratch copy: the caller stores it). A location without a row gets one.
    /// </summary>
    public class ReceiveItemForm : FrameworkForm
    {
        private string _itemGuid;
        private string _location;
        private NetworkDataSet _inventorySet;
        private readonly TextBox textBoxItem;
        private readonly ComboBox comboBoxLocation;
        private readonly NumericUpDown numericUpDownQuantityReceived;

        public ReceiveItemForm()
        {
            DialogLayout layout = new DialogLayout(this, "Receive Item");
            textBoxItem = layout.Add("Item:", new TextBox { ReadOnly = true });
            comboBoxLocation = layout.Add("Location:", new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList });
            numericUpDownQuantityReceived = layout.Add("Quantity received:", new NumericUpDown { Minimum = 1, Maximum = 100000, Value = 1 });
            layout.AddButtons();
            layout.OK.Click += buttonOK_Click;
            Load += ReceiveItemForm_Load;
        }

        public string ItemGuid
        {
            set { _itemGuid = value; }
        }

        public string ItemLocation
        {
            set { _location = value; }
        }

        public NetworkDataSet Inventory
        {
            set { _inventorySet = value; }
        }

        private void ReceiveItemForm_Load(object sender, EventArgs e)
        {
            NetworkDataSet.ItemDefinitionRow item = InventoryManager.Instance.FindItemDefinitionRow(_itemGuid);
            textBoxItem.Text = item == null ? "" : item.Description;
            foreach (NetworkDataSet.ItemLocationRow location in InventoryManager.Instance.GetItemLocations())
                comboBoxLocation.Items.Add(location.Location);
            foreach (NetworkDataSet.ItemInventoryRow row in _inventorySet.ItemInventory.Rows)
                if (!comboBoxLocation.Items.Contains(row.Location))
                    comboBoxLocation.Items.Add(row.Location);
            if (_location == null && item != null && !item.IsDefaultLocationNull())
                _location = item.DefaultLocation;
            if (_location != null && comboBoxLocation.Items.Contains(_location))
                comboBoxLocation.SelectedItem = _location;
            else if (comboBoxLocation.Items.Count > 0)
                comboBoxLocation.SelectedIndex = 0;
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            if (comboBoxLocation.Text.Length == 0)
            {
                MessageBox.Show(Properties.Resources.locationNotSelected, Text, MessageBoxButtons.OK);
                DialogResult = DialogResult.Cancel;
                return;
            }
            AddQuantity(_inventorySet, _itemGuid, comboBoxLocation.Text, (int)numericUpDownQuantityReceived.Value);
        }

        /// <summary>
        /// Adds (or with a negative quantity takes) stock at a location, making its row when missing.
        /// </summary>
        internal static NetworkDataSet.ItemInventoryRow AddQuantity(NetworkDataSet inventorySet, string itemGuid, string location, int quantity)
        {
            NetworkDataSet.ItemInventoryRow row = inventorySet.ItemInventory.FindByItemGuidLocation(itemGuid, location);
            if (row == null)
                row = inventorySet.ItemInventory.AddItemInventoryRow(itemGuid, location, null, 0, false, DateTime.UtcNow.Ticks);
            row.Quantity = row.Quantity + quantity;
            row.Deleted = false;
            row.LastUpdatedTicks = DateTime.UtcNow.Ticks;
            return row;
        }
    }
}
