/*
 * Code-behind for the hosted account view; it only loads the layout defined in XAML.
 */
using System.Windows.Controls;

namespace Seagull.IntegrationUI.CloudStorage.Views
{
    /// <summary>
    /// Interaction logic for HostedAccountView.xaml
    /// </summary>
    public partial class HostedAccountView : UserControl
    {
        public HostedAccountView()
        {
            InitializeComponent();
        }
    }
}
