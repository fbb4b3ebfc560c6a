using System.Windows.Controls;

namespace Seagull.Administration.Views
{
    /// <summary>
    /// Interaction logic for AdministrationView.xaml
    /// </summary>
    public partial class AdministrationView : UserControl
    {
        /// <summary>
        /// Buttons bind by name to the view model's Ok, Apply, Cancel and Help actions.
        /// </summary>
        public AdministrationView()
        {
            InitializeComponent();
        }
    }
}
