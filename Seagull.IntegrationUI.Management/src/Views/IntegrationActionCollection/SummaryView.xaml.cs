/*
 * Code-behind for the action collection summary view; it only loads its markup.
 */
using System.Windows.Controls;

namespace Seagull.IntegrationUI.Management.Views.IntegrationActionCollection
{
    public partial class SummaryView : UserControl
    {
        public SummaryView()
        {
            InitializeComponent();
        }
    }
}
