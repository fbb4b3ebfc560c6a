/*
 * Code-behind for the ControllerView user control; the constructor does nothing beyond loading its
 * markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace Seagull.IntegrationUI.CloudStorage.Views
{
    /// <summary>
    /// Interaction logic for ControllerView.xaml
    /// </summary>
    public partial class ControllerView : UserControl
    {
        public ControllerView()
        {
            InitializeComponent();
        }
    }
}
