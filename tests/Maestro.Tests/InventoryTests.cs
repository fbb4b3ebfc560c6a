using System;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Maestro.Application;
using Maestro.Application.Inventory;
using Maestro.Library;
using Maestro.Library.Networking;
using Xunit;

namespace Maestro.Tests
{
    /// <summary>
    /// The inventory jobs, past the licence check of the Inventory pane (which this machine fails):
    /// through InventoryManager and the inventory dialogs, with the changes reaching the service.
    /// </summary>
    [Collection("Maestro")]
    public class InventoryTests
    {
        private readonly MaestroFixture _fixture;
        private readonly InventoryManager _inventory = InventoryManager.Instance;

        public InventoryTests(MaestroFixture fixture)
        {
            _fixture = fixture;
            MainForm mainForm = _fixture.MainForm;
        }

        private static NetworkDataSet ServiceData()
        {
            return (NetworkDataSet)new PrintManagerProxy("localhost").GetNetworkDataSet();
        }

        private string NewItem(string description)
        {
            NetworkDataSet types = _inventory.GetItemTypes();
            if (types.ItemLocation.FindByLocation("Storeroom") == null)
            {
                types.ItemLocation.AddItemLocationRow("Storeroom", 0, false, 0);
                types.ItemLocation.AddItemLocationRow("Shelf", 1, false, 0);
                _inventory.SaveItemLocations(types);
            }
            NetworkDataSet.ItemDefinitionRow row = _inventory.NewResourceRow();
            row.Description = description;
            row.Type = "Labels";
            _inventory.AddItemDefinitionRow(row);
            _inventory.ApplyInventoryChanges();
            return row.ItemGuid;
        }

        private static NetworkDataSet Stock(string itemGuid)
        {
            NetworkDataSet stock = new NetworkDataSet();
            foreach (NetworkDataSet.ItemInventoryRow row in InventoryManager.Instance.FindItemInventoryRows(itemGuid))
                stock.ItemInventory.ImportRow(row);
            return stock;
        }

        private static void Confirm(Form form)
        {
            form.Show();
            ((Button)form.AcceptButton).PerformClick();
            form.Close();
        }

        [Fact]
        public void DefinedItemTypeReachesTheService()
        {
            NetworkDataSet types = _inventory.GetItemTypes();
            types.ItemType.AddItemTypeRow(Guid.NewGuid().ToString("B"), "Wristbands", "Media", null, 20, false, 0);
            _inventory.SaveItemTypes(types);

            Assert.NotNull(_inventory.FindItemTypeByName("Wristbands"));
            Assert.Contains(ServiceData().ItemType.Cast<NetworkDataSet.ItemTypeRow>(), t => t.Type == "Wristbands");
        }

        [Fact]
        public void ItemIsReceivedUsedMovedAndRemoved()
        {
            string itemGuid = NewItem("4x6 labels");
            NetworkDataSet stock = Stock(itemGuid);
            using (ReceiveItemForm form = new ReceiveItemForm { ItemGuid = itemGuid, Inventory = stock, ItemLocation = "Storeroom" })
            {
                form.Show();
                MaestroFixture.Find<NumericUpDown>(form).Single().Value = 5;
                ((Button)form.AcceptButton).PerformClick();
            }
            _inventory.LoadItemInventoryTable(stock.ItemInventory);
            Assert.Equal(5, _inventory.FindItemInventoryRow(itemGuid, "Storeroom").Quantity);

            stock = Stock(itemGuid);
            using (UseItemForm form = new UseItemForm { ItemGuid = itemGuid, Inventory = stock })
            {
                form.Show();
                ((NumericUpDown)form.Controls.Find("numericUpDownQuantityUsed", true).Single()).Value = 2;
                ((Button)form.AcceptButton).PerformClick();
            }
            _inventory.LoadItemInventoryTable(stock.ItemInventory);
            Assert.Equal(3, _inventory.FindItemInventoryRow(itemGuid, "Storeroom").Quantity);

            stock = Stock(itemGuid);
            using (MoveItemForm form = new MoveItemForm { ItemGuid = itemGuid, Inventory = stock, FromLocation = "Storeroom" })
            {
                form.Show();
                MaestroFixture.Find<ComboBox>(form).Last().SelectedItem = "Shelf";
                ((Button)form.AcceptButton).PerformClick();
            }
            _inventory.LoadItemInventoryTable(stock.ItemInventory);
            _inventory.ApplyInventoryChanges();
            Assert.Equal(2, _inventory.FindItemInventoryRow(itemGuid, "Storeroom").Quantity);
            Assert.Equal(1, ServiceData().ItemInventory.FindByItemGuidLocation(itemGuid, "Shelf").Quantity);

            _inventory.RemoveItem(itemGuid);
            _inventory.ApplyInventoryChanges();
            Assert.True(ServiceData().ItemDefinition.FindByItemGuid(itemGuid).Deleted);
        }

        [Fact]
        public void ChangeNotYetSentSurvivesAnUpdateFromTheServiceAndIsSentLater()
        {
            NewItem("Wristband labels");
            NetworkDataSet.ItemDefinitionRow row = _inventory.NewResourceRow();
            row.Description = "Shipping labels";
            row.Type = "Labels";
            _inventory.AddItemDefinitionRow(row);

            _inventory.UpdateData(ServiceData());
            _inventory.ApplyInventoryChanges();

            Assert.NotNull(ServiceData().ItemDefinition.FindByItemGuid(row.ItemGuid));
        }

        [Fact]
        public void ItemsExportedToXmlAreImportedBack()
        {
            string itemGuid = NewItem("Ribbon 110 mm");
            XmlDocument exported = _inventory.GetXml_ItemDefinitions();
            _inventory.RemoveItem(itemGuid);
            Assert.DoesNotContain(_inventory.GetAllItemDefinitionRows(), r => r.ItemGuid == itemGuid);

            _inventory.SetXml_ItemDefinitions(exported);
            Assert.Contains(_inventory.GetAllItemDefinitionRows(), r => r.ItemGuid == itemGuid && r.Description == "Ribbon 110 mm");
        }

        [Fact]
        public void ResetLeavesThePredefinedTypesAndNoItems()
        {
            NewItem("Tags");
            _inventory.ResetToDefaults();

            Assert.Empty(_inventory.GetAllItemDefinitionRows());
            Assert.NotNull(_inventory.FindItemTypeByName("Ribbon"));
            Assert.Equal(new[] { "Storeroom" }, _inventory.GetItemLocations().Select(l => l.Location));
        }
    }
}
