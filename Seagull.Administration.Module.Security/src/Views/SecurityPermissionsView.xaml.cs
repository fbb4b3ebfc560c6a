namespace Seagull.Administration.Module.Security.Views
{
    using System.Windows.Controls;

    using Seagull.Administration.Module.Security.ViewModels;

    /// <summary>
    /// Interaction logic for SecurityPermissionsView.xaml
    /// </summary>
    public partial class SecurityPermissionsView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SecurityPermissionsView"/> class.
        /// </summary>
        public SecurityPermissionsView()
        {
            // Loads the XAML; the named elements are bound to the view model by naming convention.
            InitializeComponent();
        }
    }
}
