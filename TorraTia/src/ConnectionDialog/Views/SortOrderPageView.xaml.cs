/*
 * Code-behind for the sort order page view; it only loads its XAML layout.
 */
using System.Windows;
using System.Windows.Controls;
using TorraTia.ConnectionDialog;

namespace TorraTia.ConnectionDialog.Views
{
    /// <summary>
    /// Interaction logic for SortOrderPageView.xaml
    /// </summary>
    public partial class SortOrderPageView : UserControl
    {
        public SortOrderPageView()
        {
            InitializeComponent();

        }

    }
}
