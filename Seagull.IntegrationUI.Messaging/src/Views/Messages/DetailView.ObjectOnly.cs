using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Caliburn.Micro;
using DevExpress.Xpf.Grid;
using Ninject;
using Seagull.Framework.Utility;
using Seagull.IntegrationUI.Messaging.ViewModels.Messages;

namespace Seagull.IntegrationUI.Messaging.Views.Messages
{
    public partial class DetailView
    {
        #region AutoNavigation

        /// <summary>
        /// Called when [master toggle button checked].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void OnAutoNavigationButtonChecked(object sender, System.Windows.RoutedEventArgs e)
        {
            // Clear focus, scroll to the top, then focus row 0; in this order the newest row ends
            // up both visible and focused.
            _tasksLogGridTableView.FocusedRowHandle = int.MinValue;
            _tasksLogGridTableView.TopRowIndex = 0;
            _tasksLogGridTableView.FocusedRowHandle = 0;
        }

        /// <summary>
        /// Handles the Unchecked event of the OnAutoNavigationButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void OnAutoNavigationButton_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            // Leaving auto navigation clears focus so it can follow the topmost visible row.
            _tasksLogGridTableView.FocusedRowHandle = int.MinValue;
        }

        /// <summary>
        /// Handles the PreviewMouseWheel event of the _tasksLogGridTableView control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.MouseWheelEventArgs"/> instance containing the event data.</param>
        private void OnTasksLogGridTableView_PreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            // Wheel scrolling turns auto navigation on only while the view is at the top, and off
            // otherwise.
            if (_tasksLogGridTableView.TopRowIndex == 0)
            {
                _autoNavigationButton.IsChecked = true;
            }
            else
            {
                _autoNavigationButton.IsChecked = false;
            }
        }

        /// <summary>
        /// Handles the PreviewKeyDown event of the _tasksLogGridTableView control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="KeyEventArgs"/> instance containing the event data.</param>
        private void OnTasksLogGridTableView_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Any key press in the grid means the user is navigating, so auto navigation stops.
            _autoNavigationButton.IsChecked = false;
        }

        /// <summary>
        /// Handles the PreviewMouseDown event of the _tasksLogGridTableView control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="MouseButtonEventArgs"/> instance containing the event data.</param>
        private void OnTasksLogGridTableView_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            _autoNavigationButton.IsChecked = false;
            // int.MinValue means the click was not on a row, so focus stays as it was.
            if (_tasksLogGridTableView.GetRowHandleByMouseEventArgs(e) != int.MinValue)
            {
                _tasksLogGridTableView.FocusedRowHandle = _tasksLogGridTableView.GetRowHandleByMouseEventArgs(e);
            }
        }

        /// <summary>
        /// Called when [packages grid view scroll changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="ScrollChangedEventArgs" /> instance containing the event data.</param>
        private void OnTasksLogGridTableView_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (_autoNavigationButton.IsChecked != null)
            {
                // With auto navigation off and nothing focused, focus follows the topmost visible
                // row so the view keeps a current row.
                if (!_autoNavigationButton.IsChecked.Value && _tasksLogGridTableView.FocusedRowHandle == int.MinValue)
                {
                    _tasksLogGridTableView.FocusedRowHandle = _gridControl.GetRowHandleByVisibleIndex(_tasksLogGridTableView.TopRowIndex);
                }
            }

            // Reaching the top by any scroll switches auto navigation back on.
            if (_tasksLogGridTableView.TopRowIndex == 0)
            {
                _autoNavigationButton.IsChecked = true;
            }
        }

        /// <summary>
        /// Handles the ShowGridMenu event of the OnTasksLogGridTableView control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="DevExpress.Xpf.Grid.GridMenuEventArgs"/> instance containing the event data.</param>
        private void OnTasksLogGridTableView_ShowGridMenu(object sender, GridMenuEventArgs e)
        {
            // Only the column header menu is trimmed; search and filter editing are removed from
            // it.
            if (e.MenuType == GridMenuType.Column)
            {
                e.Customizations.Add(new DevExpress.Xpf.Bars.RemoveBarItemAndLinkAction { ItemName = "SearchPanel" });
                e.Customizations.Add(new DevExpress.Xpf.Bars.RemoveBarItemAndLinkAction { ItemName = "FilterEditor" });
            }
        }

        /// <summary>
        /// Handles the PreviewKeyUp event of the _tasksLogGridTableView control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="KeyEventArgs"/> instance containing the event data.</param>
        private void OnTasksLogGridTableView_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Auto navigation comes back on only when the top row is both in view and focused.
            if (_tasksLogGridTableView.TopRowIndex == 0 && _tasksLogGridTableView.FocusedRowHandle == 0)
            {
                _autoNavigationButton.IsChecked = true;
            }
        }

        /// <summary>
        /// Handles the PreviewMouseUp event of the _tasksLogGridTableView control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="MouseButtonEventArgs"/> instance containing the event data.</param>
        private void OnTasksLogGridTableView_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (_tasksLogGridTableView.TopRowIndex == 0 && _tasksLogGridTableView.FocusedRowHandle == 0)
            {
                _autoNavigationButton.IsChecked = true;
            }
        }

        /// <summary>
        /// Raises the <see cref="E:System.Windows.UIElement.KeyDown"/> routed event.
        /// </summary>
        /// <param name="e">The <see cref="T:System.Windows.Input.KeyEventArgs"/> that contains the event data.</param>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Ctrl must be the only modifier held; Ctrl+Shift+F does not count.
            bool isCtrlKeyDown = Keyboard.Modifiers == ModifierKeys.Control;
            if (e.IsDown)
            {
                // Ctrl+F or F3 moves focus to the search box and consumes the key.
                if ((isCtrlKeyDown && (e.Key == Key.F)) || e.Key == Key.F3)
                {
                    _searchTextBox.Focus();
                    return;
                }
                    // Escape should clear search box
                else if (e.Key == Key.Escape && _searchTextBox.HasText)
                {
                    _searchTextBox.Clear();
                    return;
                }
            }
            // Bubble other keys upward
            base.OnKeyDown(e);
        }
        #endregion AutoNavigation
    }
}
