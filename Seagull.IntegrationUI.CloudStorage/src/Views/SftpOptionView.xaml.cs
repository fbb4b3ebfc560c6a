/*
 * Code-behind for the SftpOptionView user control; its constructor only loads the markup through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace Seagull.IntegrationUI.CloudStorage.Views
{
    /// <summary>
    /// Interaction logic for SftpOptionView.xaml
    /// </summary>
    public partial class SftpOptionView : UserControl
    {
        public SftpOptionView()
        {
            InitializeComponent();
        }
    }
}
