/*
 * Code-behind for the text column widths page; the constructor only loads the layout defined in
 * XAML.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace TorraTia.Views
{
    /// <summary>
    /// Interaction logic for TextColumnWidthsPageView.xaml
    /// </summary>
    public partial class TextColumnWidthsPageView : UserControl
    {
        public TextColumnWidthsPageView()
        {
            InitializeComponent();
        }
    }
}
