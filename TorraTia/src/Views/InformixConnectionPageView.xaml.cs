using System.Windows.Controls;

namespace TorraTia.Views
{
    /// <summary>
    /// The Informix page: the server, database and logon in the connection panel.
    /// </summary>
    public partial class InformixConnectionPageView : UserControl
    {
        public InformixConnectionPageView()
        {
            InitializeComponent();
        }
    }
}
