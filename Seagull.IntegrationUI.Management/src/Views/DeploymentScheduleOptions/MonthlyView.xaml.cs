using System.Windows.Controls;
using DevExpress.Xpf.Editors;
using Seagull.IntegrationUI.Management.ViewModels;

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

    // The days picker's list is validated by the schedule options' model (an empty one is refused).
    private void DaysOfWeek_Validate(object sender, ValidationEventArgs e)
    {
      ((DeploymentScheduleOptionsViewModel)DataContext).ValidateMultiSelect(e);
    }
  }
}
