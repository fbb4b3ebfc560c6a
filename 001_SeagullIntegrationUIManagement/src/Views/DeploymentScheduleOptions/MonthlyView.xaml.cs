using System.Windows.Controls;

namespace Seagull.IntegrationUI.Management.Views.DeploymentScheduleOptions
{
  public partial class MonthlyView : UserControl
  {
    /// <summary>
    /// Code-behind only loads the XAML markup.
    /// </summary>
    public MonthlyView()
    {
      InitializeComponent();
    }
  }
}
