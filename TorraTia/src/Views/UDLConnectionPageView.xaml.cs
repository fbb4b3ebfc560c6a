using System.Windows.Controls;

namespace TorraTia.Views
{
    /// <summary>
    /// The data link (UDL) page: the data link file.
    /// </summary>
    public partial class UDLConnectionPageView : UserControl
    {
        public UDLConnectionPageView()
        {
            InitializeComponent();
        }
    }
}
