/*
 * Code-behind that keeps a list view's first grid column as wide as the list itself whenever the
 * list is resized.
 */
using System.Windows.Controls;
using System.Windows;

namespace TorraTia.ConnectionDialog.Views
{
  /// <summary>
  /// Interaction logic for SelectedTablesJoinsPageView.xaml
  /// </summary>
  public partial class SelectedTablesJoinsPageView : UserControl
  {
    public SelectedTablesJoinsPageView()
    {
      InitializeComponent();
    }

    /// <summary>
    /// Ignores senders that are not a ListView with a GridView view; the GridView needs at least
    /// one column.
    /// </summary>
    private void Grid_SizeChanged(object sender, SizeChangedEventArgs e)
    {
      var listView = sender as ListView;

      if (listView == null)
      {
        return;
      }

      var gridView = listView.View as GridView;

      if (gridView == null)
      {
        return;
      }
      gridView.Columns[0].Width = listView.ActualWidth;
    }
  }
}
