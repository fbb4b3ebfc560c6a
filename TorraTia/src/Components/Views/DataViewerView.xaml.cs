using System.Windows.Controls;

namespace TorraTia.Components.Views
{
    /// <summary>
    /// The rows read, or why there are none.
    /// </summary>
    public partial class DataViewerView : UserControl
    {
        public DataViewerView()
        {
            InitializeComponent();
        }
    }
}
