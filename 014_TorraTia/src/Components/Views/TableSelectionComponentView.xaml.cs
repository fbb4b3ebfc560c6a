using System.Windows.Controls;

namespace TorraTia.Components.Views
{
    /// <summary>
    /// The tables of a connection, and those of them the record set uses.
    /// </summary>
    public partial class TableSelectionComponentView : UserControl
    {
        public TableSelectionComponentView()
        {
            InitializeComponent();
        }
    }
}
