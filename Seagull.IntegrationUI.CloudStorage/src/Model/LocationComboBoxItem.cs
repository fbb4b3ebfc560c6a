using Seagull.Services.StorageSite.Accounts;

namespace Seagull.IntegrationUI.CloudStorage.Model
{
    /// <summary>
    /// Represents an item in the plugin location combo box
    /// </summary>
    public class LocationComboBoxItem
    {
        /// <summary>
        /// Image location display to represent the location
        /// </summary>
        public string Image { get; set; }

        /// <summary>
        /// Name of the item in the combo box
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Description of the account type
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// The account type
        /// </summary>
        public StorageAccount Account { get; set; }
    }
}
