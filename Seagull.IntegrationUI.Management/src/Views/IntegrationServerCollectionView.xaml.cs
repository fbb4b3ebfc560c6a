/*
 * Code-behind for a WPF user control; its constructor only calls InitializeComponent to load the
 * XAML.
 */
using System.Windows.Controls;

namespace Seagull.IntegrationUI.Management.Views
{
    public partial class IntegrationServerCollectionView : UserControl
    {
        public IntegrationServerCollectionView()
        {
            InitializeComponent();
        }
    }
}
