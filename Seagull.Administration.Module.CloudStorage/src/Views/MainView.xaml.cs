using System.Windows.Controls;

namespace Seagull.Administration.Module.CloudStorage.Views
{
  public partial class MainView : UserControl
  {
    public MainView()
    {
      InitializeComponent();
    }
  }
}
