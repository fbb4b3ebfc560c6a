/*
 * WPF user control code-behind whose constructor only loads the XAML markup.
 */
using System.Windows.Controls;

namespace Seagull.IntegrationUI.Management.Views.IntegrationServer
{
    public partial class SummaryView : UserControl
    {
        public SummaryView()
        {
            InitializeComponent();
        }
    }
}
