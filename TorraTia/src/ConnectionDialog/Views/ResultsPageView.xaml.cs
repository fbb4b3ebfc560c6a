using System.Windows.Controls;

namespace TorraTia.ConnectionDialog.Views
{
    /// <summary>
    /// The rows the record set reads.
    /// </summary>
    public partial class ResultsPageView : UserControl
    {
        public ResultsPageView()
        {
            InitializeComponent();
        }
    }
}
