/*
 * Code-behind for the service controller view; the constructor only loads the XAML content through
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace Seagull.Administration.Module.WindowsServices.Views
{
  /// <summary>
  /// Interaction logic for WindowsServiceControllerView.xaml
  /// </summary>
  public partial class WindowsServiceControllerView : UserControl
  {
    public WindowsServiceControllerView()
    {
      InitializeComponent();
    }
  }
}
