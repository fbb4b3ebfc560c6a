using System.Windows.Controls;

namespace TorraTia.Views
{
    /// <summary>
    /// The DB2 page: the server, database and logon in the connection panel.
    /// </summary>
    public partial class DB2ConnectionPageView : UserControl
    {
        public DB2ConnectionPageView()
        {
            InitializeComponent();
        }
    }
}
