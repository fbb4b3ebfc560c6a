/*
 * Code-behind that only loads the schedule options main XAML view.
 */
using System.Windows.Controls;

namespace Seagull.IntegrationUI.Management.Views.DeploymentScheduleOptions
{
  public partial class MainView : UserControl
  {
    public MainView()
    {
      InitializeComponent();
    }
  }
}
