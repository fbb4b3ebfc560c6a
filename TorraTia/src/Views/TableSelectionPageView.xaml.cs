using System.Windows.Controls;

namespace TorraTia.Views
{
    /// <summary>
    /// Interaction logic for TableSelectionPageView.xaml
    /// </summary>
    public partial class TableSelectionPageView : UserControl
    {
        public TableSelectionPageView()
        {
            InitializeComponent();
        }
    }
}
