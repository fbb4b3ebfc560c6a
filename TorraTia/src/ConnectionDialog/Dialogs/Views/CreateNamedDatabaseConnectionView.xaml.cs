using System.Windows.Controls;

namespace TorraTia.ConnectionDialog.Dialogs.Views
{
    /// <summary>
    /// The name under which a connection is shared.
    /// </summary>
    public partial class CreateNamedDatabaseConnectionView : UserControl
    {
        public CreateNamedDatabaseConnectionView()
        {
            InitializeComponent();
        }
    }
}
