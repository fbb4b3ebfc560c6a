using System.Windows.Controls;

namespace TorraTia.Views
{
    /// <summary>
    /// The SQL page: tables and fields chosen on the next page, or a custom SQL statement.
    /// </summary>
    public partial class SqlTypePageView : UserControl
    {
        public SqlTypePageView()
        {
            InitializeComponent();
        }
    }
}
