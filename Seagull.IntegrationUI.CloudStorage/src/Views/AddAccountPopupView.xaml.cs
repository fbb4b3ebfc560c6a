/*
 * Code-behind for the add-account popup view; it only loads the layout defined in XAML.
 */
using System.Windows.Controls;

namespace Seagull.IntegrationUI.CloudStorage.Views
{
    /// <summary>
    /// Interaction logic for AddAccountPopupView.xaml
    /// </summary>
    public partial class AddAccountPopupView : UserControl
    {
        public AddAccountPopupView()
        {
            InitializeComponent();
        }
    }
}
