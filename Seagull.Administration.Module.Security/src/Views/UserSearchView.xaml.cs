/*
 * Routes the user search UI's events to its view model: list selection changes are copied into the
 * model's SelectedResults, and leaving the search text or double-clicking a result call the
 * model's handlers. Each handler reads DataContext as a UserSearchViewModel and does nothing when
 * it is not one.
 */
namespace Seagull.Administration.Module.Security.Views {
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Seagull.Administration.Module.Security.ViewModels;

    /// <summary>
    /// UserSearchView: the list's selection is kept in the model's SelectedResults; leaving the search box and
    /// double-clicking a result reach the model's handlers.
    /// </summary>
    public partial class UserSearchView : UserControl {

        public UserSearchView() {
            this.InitializeComponent();
        }

        private UserSearchViewModel Model {
            get { return DataContext as UserSearchViewModel; }
        }

        private void SearchResults_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            if (Model == null) {
                return;
            }
            // The foreach casts each item to UserAccountViewModel, so any other item type throws
            // InvalidCastException. Removals are applied before additions.
            foreach (UserAccountViewModel account in e.RemovedItems) {
                Model.SelectedResults.Remove(account);
            }
            foreach (UserAccountViewModel account in e.AddedItems) {
                Model.SelectedResults.Add(account);
            }
        }

        private void SearchText_LostFocus(object sender, RoutedEventArgs e) {
            if (Model != null) {
                Model.SearchText_LostFocus();
            }
        }

        private void SearchResults_MouseDoubleClick(object sender, MouseButtonEventArgs e) {
            // A double-click is ignored unless the model already has a selected search result.
            if (Model != null && Model.SelectedSearchResult != null) {
                Model.ListBoxItem_MouseDoubleClick();
            }
        }
    }
}
