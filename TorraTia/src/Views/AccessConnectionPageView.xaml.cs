using System.Windows.Controls;

namespace TorraTia.Views
{
    /// <summary>
    /// The Access page: the database file.
    /// </summary>
    public partial class AccessConnectionPageView : UserControl
    {
        public AccessConnectionPageView()
        {
            InitializeComponent();
        }
    }
}
