using System.Windows.Controls;

namespace Seagull.Administration.Module.SystemDb.Views
{
    /// <summary>
    /// Interaction logic for RemoteFilenameDialogView.xaml; the named controls bind to the view model by convention.
    /// </summary>
    public partial class RemoteFilenameDialogView : UserControl
    {
        public RemoteFilenameDialogView()
        {
            InitializeComponent();
        }
    }
}
