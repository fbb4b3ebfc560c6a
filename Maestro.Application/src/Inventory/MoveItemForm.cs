using System;
using System.Windows.Forms;
using Seagull.Framework.Controls;
using Maestro.Library;

namespace Maestro.Application.Inventory
{
    /// <summary>
    /// Moves stock of an item from one location to another in the inventory set the caller hands in.
    /// </summary>
    public class MoveItemForm : FrameworkForm
    {
        private string _itemGuid;
        private string _fromLocation;
        private NetworkDataSet _inventorySet;
        private readonly TextBox textBoxItem;
        private readonly ComboBox comboBoxFrom;
        private readonly ComboBox comboBoxTo;
        private readonly NumericUpDown numericUpDownQuantity;

        public MoveItemForm()
        {
            DialogLayout layout = new DialogLayout(this, "Move Item");
            textBoxItem = layout.Add("Item:", new TextBox { ReadOnly = true });
            comboBoxFrom = layout.Add("From:", new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList });
            comboBoxTo = layout.Add("To:", new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList });
            numericUpDownQuantity = layout.Add("Quantity:", new NumericUpDown { Minimum = 1, Maximum = 1, Value = 1 });
            layout.AddButtons();
            layout.OK.Click += buttonOK_Click;
            comboBoxFrom.SelectedIndexChanged += (sender, e) => numericUpDownQuantity.Maximum = Math.Max(1, StockAt(comboBoxFrom.Text));
            Load += MoveItemForm_Load;
        }

        public string ItemGuid
        {
            set { _itemGuid = value; }
        }

        public string FromLocation
        {
            set { _fromLocation = value; }
        }

        public NetworkDataSet Inventory
        {
            set { _inventorySet = value; }
        }

        private void MoveItemForm_Load(object sender, EventArgs e)
        {
            NetworkDataSet.ItemDefinitionRow item = InventoryManager.Instance.FindItemDefinitionRow(_itemGuid);
            textBoxItem.Text = item == null ? "" : item.Description;
            foreach (NetworkDataSet.ItemInventoryRow row in _inventorySet.ItemInventory.Rows)
                if (row.Quantity > 0)
                    comboBoxFrom.Items.Add(row.Location);
            foreach (NetworkDataSet.ItemLocationRow location in InventoryManager.Instance.GetItemLocations())
                comboBoxTo.Items.Add(location.Location);
            if (_fromLocation != null && comboBoxFrom.Items.Contains(_fromLocation))
                comboBoxFrom.SelectedItem = _fromLocation;
            else if (comboBoxFrom.Items.Count > 0)
                comboBoxFrom.SelectedIndex = 0;
        }

        private int StockAt(string location)
        {
            NetworkDataSet.ItemInventoryRow row = _inventorySet.ItemInventory.FindByItemGuidLocation(_itemGuid, location);
            return row == null ? 0 : row.Quantity;
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            int quantity = (int)numericUpDownQuantity.Value;
            if (comboBoxFrom.Text.Length == 0 || comboBoxTo.Text.Length == 0 || comboBoxFrom.Text == comboBoxTo.Text || quantity > StockAt(comboBoxFrom.Text))
            {
                MessageBox.Show(Properties.Resources.locationNotSelected, Text, MessageBoxButtons.OK);
                DialogResult = DialogResult.Cancel;
                return;
            }
            ReceiveItemForm.AddQuantity(_inventorySet, _itemGuid, comboBoxFrom.Text, -quantity);
            ReceiveItemForm.AddQuantity(_inventorySet, _itemGuid, comboBoxTo.Text, quantity);
        }
    }
}
