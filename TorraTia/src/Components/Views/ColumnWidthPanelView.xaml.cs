using System.Windows.Controls;

namespace TorraTia.Components.Views
{
    /// <summary>
    /// The fixed-width columns' widths, comma separated.
    /// </summary>
    public partial class ColumnWidthPanelView : UserControl
    {
        public ColumnWidthPanelView()
        {
            InitializeComponent();
        }
    }
}
