using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Seagull.Administration.Common.Models;
using Seagull.Administration.ViewModels;
using Seagull.Wpf.Controls;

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

        /// <summary>
        /// F1 asks the console for the active page's help.
        /// </summary>
        private void AdministrationView_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var console = DataContext as AdministrationViewModel;
            if (console != null && e.Key == Key.F1)
            {
                console.F1Help();
                e.Handled = true;
            }
        }

        /// <summary>
        /// A link in the active page's notice is handed to that page.
        /// </summary>
        private void ModalNotification_HyperlinkClick(object sender, RoutedEventArgs e)
        {
            var console = DataContext as AdministrationViewModel;
            var page = console == null ? null : console.ActiveItem as IPageModalNotification;
            if (page != null)
            {
                page.OnHyperlinkClick(((HyperlinkClickEventArgs)e).HyperlinkId);
            }
        }
    }
}
