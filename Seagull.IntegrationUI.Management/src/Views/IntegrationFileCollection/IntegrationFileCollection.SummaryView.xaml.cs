/*
 * Code-behind for the integration file collection's summary view; it only loads its XAML content.
 */
using System.Windows;
using System.Windows.Interop;

using Seagull.IntegrationUI.Management.Properties;

namespace Seagull.IntegrationUI.Management.Views.IntegrationFileCollection
{
    /// <summary>
    /// Interaction logic for IntegrationFileCollection.SummaryView.xaml
    /// </summary>
    public partial class SummaryView
    {
        public SummaryView()
        {
            InitializeComponent();
        }
    }
}
