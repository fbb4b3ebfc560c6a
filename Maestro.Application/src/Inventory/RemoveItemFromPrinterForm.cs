/*
 * Lets the user decide whether an item taken off a printer is discarded or returned to inventory
 * at a chosen location. On Load it finds the item association row by the guid the caller set,
 * shows the item's description, fills the location list and preselects a default location. It also
 * preselects discard when usage has reached its limits. When OK is clicked with move-to-inventory
 * chosen, it raises or creates the inventory row at that location, applies the inventory changes
 * and stores the location as the most recently used. The caller then reads
 * ItemMovedBackToInventory, ItemLocation and ItemQuantityAtLocation.
 */
using System;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Diagnostics;
using Seagull.Framework;
using Maestro.Library;
using EventSystem.Configuration;

namespace Maestro.Application.Inventory
{
    public partial class RemoveItemFromPrinterForm : Seagull.Framework.Controls.FrameworkForm
    {
        /// <summary>
        /// Becomes true only when OK succeeds with move-to-inventory checked and a non-empty
        /// location, so the caller can tell a return from a discard even though both close with
        /// DialogResult.OK.
        /// </summary>
        private bool _itemMovedBackToInventory = false;
        private int _itemQuantityAtLocation;
        private string _itemLocation = null;
        private string _associationGuid;

        private NetworkDataSet _nds = new NetworkDataSet();

        /// <summary>
        /// Holds the combo text saved when discard is checked, so switching back to
        /// move-to-inventory restores it instead of recomputing the default.
        /// </summary>
        private string _currentLocation = "";

        public RemoveItemFromPrinterForm()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
        }

        /// <summary>
        /// Write-only and needed before the form loads, because Load, GetDefaultLocation,
        /// DefaultToDiscard and buttonOK_Click all start by looking up the association row with
        /// this guid.
        /// </summary>
        public string AssociationGuid
        {
            set
            {
                _associationGuid = value;
            }
        }

        public bool ItemMovedBackToInventory
        {
            get
            {
                return _itemMovedBackToInventory;
            }
        }

        /// <summary>
        /// Set only on the move path: the row's quantity after the change, e.g. an existing live
        /// row holding 3 reports 4, while a new or revived row reports 1.
        /// </summary>
        public int ItemQuantityAtLocation
        {
            get
            {
                return _itemQuantityAtLocation;
            }
        }

        /// <summary>
        /// Stays null unless the item was moved back to inventory.
        /// </summary>
        public string ItemLocation
        {
            get
            {
                return _itemLocation;
            }
        }

        private void RemoveItemFromPrinterForm_Load(object sender, EventArgs e)
        {
            // show description
            NetworkDataSet.ItemAssociationRow itemAssociationRow = InventoryManager.Instance.FindItemAssociationRow(_associationGuid);
            // The association row only carries the item guid, so the definition row is fetched to
            // get the description shown in the label.
            NetworkDataSet.ItemDefinitionRow itemDefinitionRow = InventoryManager.Instance.FindItemDefinitionRow(itemAssociationRow.ItemGuid);
            labelItemBeingRemoved.Text = string.Format(global::Maestro.Application.Properties.Resources.itemBeingRemoved, itemDefinitionRow.Description);

            // locations
            comboBoxLocation.Items.Clear();
            NetworkDataSet.ItemLocationRow[] locationRows = InventoryManager.Instance.GetItemLocations();
            foreach(NetworkDataSet.ItemLocationRow row in locationRows)
            {
                comboBoxLocation.Items.Add(row.Location);
            }

            // select default location from item definition, if it exists
            string location = GetDefaultLocation();
            // Starts on the first entry and replaces it only when the default location string
            // exactly matches one of the listed locations.
            comboBoxLocation.SelectedIndex = 0 /* AKA empty */;
            if (comboBoxLocation.Items.Contains(location))
                comboBoxLocation.Text = location;

            // The location controls are hidden when there is at most one location. OK still reads
            // the hidden combo's text, so the single entry selected above becomes the location.
            if (InventoryManager.Instance.GetItemLocations().Length > 1)
            {
                labelLocation.Show();
                comboBoxLocation.Show();
            }
            else
            {
                labelLocation.Hide();
                comboBoxLocation.Hide();
            }

            // Assigning Checked can raise the radio buttons' CheckedChanged handlers, which clear
            // or restore the location box and toggle whether it is enabled.
            bool defaultToDiscard = DefaultToDiscard();
            radioButtonMoveToInventory.Checked = !defaultToDiscard;
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            // With discard chosen, no inventory data is touched and the form simply closes with
            // OK.
            if (radioButtonMoveToInventory.Checked)
            {
                // An empty selection keeps the dialog open. This happens when the first, empty
                // entry is chosen or no location resolved.
                if (string.IsNullOrEmpty(comboBoxLocation.Text))
                {
                    MessageBox.Show(global::Maestro.Application.Properties.Resources.locationNotSelected, Text, MessageBoxButtons.OK);
                    return;
                }

                _itemMovedBackToInventory = true;
                _itemLocation = comboBoxLocation.Text;

                NetworkDataSet.ItemAssociationRow itemAssociationRow = InventoryManager.Instance.FindItemAssociationRow(_associationGuid);

                NetworkDataSet.ItemInventoryRow itemInventoryRow = InventoryManager.Instance.FindItemInventoryRow(itemAssociationRow.ItemGuid, comboBoxLocation.Text);
                if (itemInventoryRow != null)
                {
                    // A soft-deleted row is revived with a fresh count instead of adding to its
                    // old quantity. For example, a deleted row holding 5 becomes 1, while a live
                    // row holding 5 becomes 6.
                    if (itemInventoryRow.Deleted)
                    {
                        itemInventoryRow.Quantity = 1;
                        itemInventoryRow.Deleted = false;
                    }
                    else
                    {
                        itemInventoryRow.Quantity++;
                    }
                    itemInventoryRow.LastUpdatedTicks = DateTime.UtcNow.Ticks;
                    _itemQuantityAtLocation = itemInventoryRow.Quantity;
                }
                else
                {
                    NetworkDataSet.ItemInventoryRow row = InventoryManager.Instance.NewItemInventoryRow();
                    row.ItemGuid = itemAssociationRow.ItemGuid;
                    row.Location = comboBoxLocation.Text;
                    row.Quantity = 1;
                    row.Deleted = false;
                    row.LastUpdatedTicks = DateTime.UtcNow.Ticks;
                    InventoryManager.Instance.AddItemInventoryRow(row);
                    _itemQuantityAtLocation = 1;
                }

                // Runs after either the update or the insert branch, so both paths are applied
                // before the location is recorded.
                InventoryManager.Instance.ApplyInventoryChanges();

                // Recording the chosen location lets GetDefaultLocation offer it next time for
                // items whose definition has no default location.
                using (RegistryKey key = Seagull.Framework.Utility.RegistryUtility.CreateKey(Storage.Registry.RootName, "UserRoot:MRU"))
                {
                    key.SetValue("Inventory Location", comboBoxLocation.Text);
                }
            }

            DialogResult = DialogResult.OK;
            Close();
        }

        private void buttonHelp_Click(object sender, EventArgs e)
        {
            // Routes the Help button through the same HelpRequested event that F1 raises, so both
            // paths show one topic.
            OnHelpRequested(new HelpEventArgs(MousePosition));
        }

        private void RemoveItemFromPrinterForm_HelpRequested(object sender, HelpEventArgs hlpevent)
        {
            HelpUtility.ShowTopic("RemoveItemFromPrinterForm.html");
            hlpevent.Handled = true;
        }

        /// <summary>
        /// Returns the item definition's default location if it has one. Otherwise it returns the
        /// last location stored by buttonOK_Click, or an empty string when neither exists or the
        /// registry read throws (the error is traced).
        /// </summary>
        private string GetDefaultLocation()
        {
            NetworkDataSet.ItemAssociationRow itemAssociationRow = InventoryManager.Instance.FindItemAssociationRow(_associationGuid);
            NetworkDataSet.ItemDefinitionRow itemDefinitionRow = InventoryManager.Instance.FindItemDefinitionRow(itemAssociationRow.ItemGuid);

            string locationName = "";
            if (!itemDefinitionRow.IsDefaultLocationNull())
            {
                locationName = itemDefinitionRow.DefaultLocation;
            }
            if (string.IsNullOrEmpty(locationName))
            {
                // there was nothing in the item definition that suggests a default location, use the last used location
                try
                {
                    string location = null;
                    using (RegistryKey key = Seagull.Framework.Utility.RegistryUtility.OpenKeyReadOnly(Storage.Registry.RootName, "UserRoot:MRU"))
                    {
                        if (key != null)
                        {
                            location = key.GetValue("Inventory Location") as string;
                        }
                    }

                    if (!string.IsNullOrEmpty(location))
                    {
                        locationName = location;
                    }
                }
                catch (Exception ex)
                {
                    if (TraceControl.TraceLevelSwitch.TraceError)
                    {
                        Trace.TraceError("Error: RemoveItemFromPrinter.GetDefaultLocation().  Exception message: {0}\n", ex.Message);
                    }
                }
            }

            return locationName;
        }

        private void radioButtonDiscard_CheckedChanged(object sender, EventArgs e)
        {
            // Acts only when discard becomes checked; the event raised as it becomes unchecked is
            // ignored.
            if (radioButtonDiscard.Checked)
            {
                //save the current inventory location before de-selecting it
                _currentLocation = comboBoxLocation.Text;
                // If selecting discard, de-select the location box
                comboBoxLocation.SelectedIndex = -1;
                // disable the location box
                labelLocation.Enabled = false;
                comboBoxLocation.Enabled = false;
            }
        }

        private void radioButtonMoveToInventory_CheckedChanged(object sender, EventArgs e)
        {
            if (radioButtonMoveToInventory.Checked)
            {
                // If selecting move to inventory, default to selecting the previously de-selected location or the location indicated in the metadata
                string location = string.IsNullOrEmpty(_currentLocation) ? GetDefaultLocation() : _currentLocation;
                // Prefers the location saved when discard was last chosen, then the default
                // location, and finally the first list entry when both are empty.
                if (string.IsNullOrEmpty(location))
                    comboBoxLocation.SelectedIndex = 0;
                else
                    comboBoxLocation.Text = location;

                // enable the location box
                labelLocation.Enabled = true;
                comboBoxLocation.Enabled = true;
            }
        }

        /// <summary>
        /// Returns true when the item's usage reaches its maximum or its red level, both converted
        /// to tracking units. For example, with a maximum of 100, a red level of 90 and usage of
        /// 95, it returns true. When the maximum is null, the red level is never checked and the
        /// result is false. Any exception is traced and also yields false.
        /// </summary>
        private bool DefaultToDiscard()
        {
            bool defaultToDiscard = false;
            try
            {
                NetworkDataSet.ItemAssociationRow itemAssociationRow = InventoryManager.Instance.FindItemAssociationRow(_associationGuid);
                if (!itemAssociationRow.IsUsageLevelMaximumNull())
                {
                    // The int casts drop any fractional part of the converted thresholds and of
                    // the usage before they are compared.
                    int usageLevelMaximum = (int)InventoryUtility.ConvertToTrackingUnits(itemAssociationRow.Tracking, itemAssociationRow.UsageLevelMaximum);
                    int usageLevel = (int)InventoryManager.Instance.GetAssociatedItemUsed(itemAssociationRow);
                    if (usageLevel >= usageLevelMaximum)
                    {
                        defaultToDiscard = true;
                    }
                    else
                    {
                        int usageLevelRed = (int)InventoryUtility.ConvertToTrackingUnits(itemAssociationRow.Tracking, itemAssociationRow.UsageLevelRed);
                        if (usageLevel >= usageLevelRed)
                            defaultToDiscard = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError("RemoveItemFromPrinterForm.DefaultToDiscard   Exception Message: {0}\n", ex.Message);
            }

            return defaultToDiscard;
        }
    }
}
