using System.Windows.Controls;

namespace Seagull.Administration.Module.Security.Views
{
    /// <summary>
    /// Interaction logic for ActionView.xaml
    /// </summary>
    public partial class ActionView : UserControl
    {
        /// <summary>
        /// The view holds no logic, and data comes through binding.
        /// </summary>
        public ActionView()
        {
            InitializeComponent();
        }
    }
}
