using System.Windows.Controls;

namespace TorraTia.Views
{
    /// <summary>
    /// The SQL Server page: the server, database and logon in the connection panel.
    /// </summary>
    public partial class SqlServerConnectionPageView : UserControl
    {
        public SqlServerConnectionPageView()
        {
            InitializeComponent();
        }
    }
}
