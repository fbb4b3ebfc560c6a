using System;
using System.Windows.Forms;
using Seagull.Framework.Controls;
using Maestro.Library;

namespace Maestro.Application.Inventory
{
    /// <summary>
    /// Asks which item a part number belongs to when no item, or more than one, carries it.
    /// </summary>
    public class UnknownPartNumberForm : FrameworkForm
    {
        private readonly ListBox listBoxItems;

        public UnknownPartNumberForm(string partNumber)
        {
            DialogLayout layout = new DialogLayout(this, "Unknown Part Number");
            layout.Add("Part number:", new TextBox { ReadOnly = true, Text = partNumber });
            listBoxItems = layout.Add("Item:", new ListBox { Height = 120 });
            layout.AddButtons();
            layout.OK.Click += (sender, e) => { if (ItemGuid == null) DialogResult = DialogResult.Cancel; };
            Load += (sender, e) =>
            {
                foreach (NetworkDataSet.ItemDefinitionRow row in InventoryManager.Instance.ResourceTable.Rows)
                {
                    // With duplicates only the items carrying the part number are offered.
                    if (row.Deleted || (DuplicatePartNumber && (row.IsPartNumberNull() || row.PartNumber != partNumber)))
                        continue;
                    listBoxItems.Items.Add(new ComboBoxData(row.Description, row.ItemGuid));
                }
            };
        }

        public bool DuplicatePartNumber { get; set; }

        public string ItemGuid
        {
            get
            {
                ComboBoxData selected = listBoxItems.SelectedItem as ComboBoxData;
                return selected == null ? null : selected.ValueMember;
            }
        }
    }
}
