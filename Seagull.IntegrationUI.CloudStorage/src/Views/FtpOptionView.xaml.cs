/*
 * Code-behind for the FtpOptionView user control; its constructor only loads the markup through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace Seagull.IntegrationUI.CloudStorage.Views
{
    /// <summary>
    /// Interaction logic for FtpOptionView.xaml
    /// </summary>
    public partial class FtpOptionView : UserControl
    {
        public FtpOptionView()
        {
            InitializeComponent();
        }

    }
}
