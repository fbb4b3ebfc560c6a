/*
 * Code-behind for the storage account manager view; it only initializes the layout defined in
 * XAML.
 */
using System.Windows.Controls;

namespace Seagull.IntegrationUI.CloudStorage.Views
{
    /// <summary>
    /// Interaction logic for StorageAccountManagerView.xaml
    /// </summary>
    public partial class StorageAccountManagerView : UserControl
    {
        public StorageAccountManagerView()
        {
            InitializeComponent();
        }
    }
}
