using System.Windows;
using System.Windows.Controls;
using TorraTia.Components.ViewModels;

namespace TorraTia.Components.Views
{
    /// <summary>
    /// The tables of a connection, and those of them the record set uses; View Data previews the rows of the table
    /// chosen among all.
    /// </summary>
    public partial class TableSelectionComponentView : UserControl
    {
        public TableSelectionComponentView()
        {
            InitializeComponent();
        }

        private void OnViewData(object sender, RoutedEventArgs e)
        {
            var tables = (TableSelectionComponentViewModel)DataContext;
            tables.ViewData(tables.SelectedAllItem);
        }
    }
}
