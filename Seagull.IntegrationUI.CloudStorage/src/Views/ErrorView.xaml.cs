/*
 * Code-behind for ErrorView; the constructor only loads the control's markup through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace Seagull.IntegrationUI.CloudStorage.Views
{
    /// <summary>
    /// Interaction logic for ErrorView.xaml
    /// </summary>
    public partial class ErrorView : UserControl
    {
        public ErrorView()
        {
            InitializeComponent();
        }
    }
}
