using System.Windows.Controls;

namespace Seagull.Administration.Module.Security.Views.SecurityPrincipal
{
    /// <summary>
    /// Interaction logic for Permissions.xaml
    /// </summary>
    public partial class Permissions : UserControl
    {
        /// <summary>
        /// The view has only generated setup, and its behaviour comes from the bound view model.
        /// </summary>
        public Permissions()
        {
            InitializeComponent();
        }
    }
}
