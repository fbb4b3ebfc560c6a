using System.Windows.Controls;

namespace Seagull.Administration.Module.IntegrationService.Views
{
  public partial class MainView : UserControl
  {
    public MainView()
    {
      InitializeComponent();
    }
  }
}
