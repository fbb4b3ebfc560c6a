/*
 * Code-behind for WaitingView; the constructor only loads the control's markup through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace Seagull.IntegrationUI.CloudStorage.Views
{
    /// <summary>
    /// Interaction logic for WaitingView.xaml
    /// </summary>
    public partial class WaitingView : UserControl
    {
        public WaitingView()
        {
            InitializeComponent();
        }
    }
}
