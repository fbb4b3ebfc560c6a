/*
 * Code-behind for a WPF user control that does nothing but load its XAML.
 */
using System.Windows.Controls;

namespace Seagull.IntegrationUI.Management.Views.IntegrationFile
{
    public partial class SummaryView : UserControl
    {
        public SummaryView()
        {
            InitializeComponent();
        }
    }
}
