/*
 * Code-behind for the integration summary view; InitializeComponent loads its XAML, and no other
 * logic runs here.
 */
using System.Windows.Controls;

using DevExpress.Xpf.Charts;

using Seagull.IntegrationUI.Management.Models.PerformanceData;
using Seagull.IntegrationUI.Management.ViewModels;
using Seagull.IntegrationUI.Management.ViewModels.Charting;
using Seagull.IntegrationUI.Management.ViewModels.Integration;

namespace Seagull.IntegrationUI.Management.Views.Integration
{
  public partial class SummaryView : UserControl
  {
    public SummaryView()
    {
      InitializeComponent();
    }
  }
}
