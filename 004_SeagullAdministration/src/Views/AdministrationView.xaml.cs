using System.Windows;
using System.Windows.Controls;
using Seagull.Administration.ViewModels;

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

        /// <summary>
        /// The tree's selection is read-only in WPF, so a chosen node is handed to the view model here.
        /// </summary>
        private void ModuleList_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            var console = DataContext as AdministrationViewModel;
            if (console != null && e.NewValue is ModuleListItemViewModel)
            {
                console.SelectedModule = (ModuleListItemViewModel)e.NewValue;
            }
        }
    }
}
