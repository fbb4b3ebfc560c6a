using System.Windows.Controls;

namespace Seagull.Administration.Module.WindowsServices.Views
{
  /// <summary>
  /// Interaction logic for MainView.xaml
  /// </summary>
  public partial class MainView : UserControl
  {
    /// <summary>
    /// The layout in MainView.xaml is an empty grid, so nothing is wired here.
    /// </summary>
    public MainView()
    {
      InitializeComponent();
    }
  }
}
