/*
 * Code-behind for the database size view: a button click fits the tree list's column widths to
 * their content, and the chart's per-point custom draw event is passed to the view model.
 */
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Charts;
using Seagull.Administration.Module.SystemDb.ViewModels;

namespace Seagull.Administration.Module.SystemDb.Views
{
    /// <summary>
    /// Interaction logic for SystemDbSizeView.xaml
    /// </summary>
    public partial class SystemDbSizeView
    {
        public SystemDbSizeView()
        {
            InitializeComponent();
        }

        void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            treeListView.BestFitColumns();
        }

        void ChartControl_OnCustomDrawSeriesPoint(object sender, CustomDrawSeriesPointEventArgs e)
        {
            // The as-cast skips forwarding while DataContext is not a SystemDbSizeViewModel, such
            // as while it is still null.
            var viewModel = DataContext as SystemDbSizeViewModel;
            if (viewModel != null)
            {
                viewModel.ChartCustomDraw(e);
            }
        }
    }
}
