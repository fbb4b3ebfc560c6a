/*
 * Code-behind for the message history grid. It keeps an auto-navigation toggle that pins the grid
 * to its top row: scrolling, typing or clicking away clears it, and returning to the top row sets
 * it again. While the toggle is on, GridMoveToFirstRowMessage from the event aggregator scrolls
 * back to the top. The file also handles the search shortcuts, grouping from the nav bar, and
 * forwarding the filter tree selection and the search and refresh actions to the view model in
 * DataContext.
 */
using Caliburn.Micro;
using Ninject;
using Seagull.IntegrationUI.Messaging.ViewModels.Messages;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;


namespace Seagull.IntegrationUI.Messaging.Views.Messages
{
    /// <summary>
    /// Message history view.
    /// </summary>
    public partial class HistoryView : UserControl, IHandle<GridMoveToFirstRowMessage>
    {
        IEventAggregator _eventAggregator;

        [Inject]
        public HistoryView(IEventAggregator eventAggregator)
        {
            InitializeComponent();
            _eventAggregator = eventAggregator;
            _eventAggregator.Subscribe(this);
        }


        // Private data.
        bool _contextMenuEnable = false;


        /// <summary>
        /// Property contextMenuEnable gets or sets the document context menu.
        /// </summary>
        public bool contextMenuEnable
        {
            get { return false; }
            set
            {
                _contextMenuEnable = value;
            }
        }

        /// <summary>
        /// Acts only while the toggle is checked, so a user reading older rows is not moved.
        /// </summary>
        public void Handle(GridMoveToFirstRowMessage message)
        {
            if (_autoNavigationButton.IsChecked == true)
            {
                // Int32.MinValue is the handle this file treats as no row, as the mouse-down check
                // shows.
                this._tasksLogGridTableView.FocusedRowHandle = Int32.MinValue;
                this._tasksLogGridTableView.TopRowIndex = 0;
            }
        }

        /// <summary>
        /// Events
        /// </summary>

        private void OnAutoNavigationButtonChecked(object sender, RoutedEventArgs e)
        {
            // Clears the focus, scrolls to the top, then focuses row handle 0, so checking the
            // toggle ends with the first row both shown and focused.
            this._tasksLogGridTableView.FocusedRowHandle = Int32.MinValue;
            this._tasksLogGridTableView.TopRowIndex = 0;
            this._tasksLogGridTableView.FocusedRowHandle = 0;
        }

        /// <summary>
        /// Unchecking only focuses row handle 0; it does not scroll.
        /// </summary>
        private void OnAutoNavigationButton_Unchecked(object sender, RoutedEventArgs e)
        {
            this._tasksLogGridTableView.FocusedRowHandle = 0;
        }

 
        /// <summary>
        /// Sets the toggle from whether the top row index is 0 when the wheel event previews. Key
        /// presses and clicks always clear the toggle, and the key-up and mouse-up handlers set it
        /// again once the first row is both at the top and focused.
        /// </summary>
        private void OnTasksLogGridTableView_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
             if (_tasksLogGridTableView.TopRowIndex == 0)
             {
                  this._autoNavigationButton.IsChecked = true;
             }
             else
             {
                 this._autoNavigationButton.IsChecked = false;
             }
        }

        private void OnTasksLogGridTableView_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            this._autoNavigationButton.IsChecked = false;
        }

        private void OnTasksLogGridTableView_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            this._autoNavigationButton.IsChecked = false;
            // Only a click that resolves to a row moves the focus; any other click leaves the
            // focus where it was.
            if (_tasksLogGridTableView.GetRowHandleByMouseEventArgs(e) != Int32.MinValue)
            {
                this._tasksLogGridTableView.FocusedRowHandle = _tasksLogGridTableView.GetRowHandleByMouseEventArgs(e);
            }
        }

        /// <summary>
        /// When the toggle is off and no row is focused, the row at the top visible index gets
        /// focus, so a focused row follows the scroll. Reaching top row index 0 by any route checks
        /// the toggle again.
        /// </summary>
        private void OnTasksLogGridTableView_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (this._autoNavigationButton.IsChecked == false && this._tasksLogGridTableView.FocusedRowHandle == Int32.MinValue)
            {
                this._tasksLogGridTableView.FocusedRowHandle = _gridControl.GetRowHandleByVisibleIndex(this._tasksLogGridTableView.TopRowIndex);
            }
            if (_tasksLogGridTableView.TopRowIndex == 0)
            {
                this._autoNavigationButton.IsChecked = true;
            }
        }

        /// <summary>
        /// Only the column header menu is changed: its SearchPanel and FilterEditor items are
        /// removed.
        /// </summary>
        private void OnTasksLogGridTableView_ShowGridMenu(object sender, DevExpress.Xpf.Grid.GridMenuEventArgs e)
        {
            if (e.MenuType == DevExpress.Xpf.Grid.GridMenuType.Column)
            {
                e.Customizations.Add(new DevExpress.Xpf.Bars.RemoveBarItemAndLinkAction { ItemName = "SearchPanel" });
                e.Customizations.Add(new DevExpress.Xpf.Bars.RemoveBarItemAndLinkAction { ItemName = "FilterEditor" });
            }
        }


 
        private void OnTasksLogGridTableView_PreviewKeyUp(object sender, KeyEventArgs e)
        {
             if (_tasksLogGridTableView.TopRowIndex == 0 && _tasksLogGridTableView.FocusedRowHandle == 0)
             {
                 this._autoNavigationButton.IsChecked = true;
             }
        }

        private void OnTasksLogGridTableView_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
             if (_tasksLogGridTableView.TopRowIndex == 0 && _tasksLogGridTableView.FocusedRowHandle == 0)
             {
                 this._autoNavigationButton.IsChecked = true;
             }
        }

        /// <summary>
        /// Ctrl must be the only modifier, so Ctrl+F focuses the search box but Ctrl+Shift+F does
        /// not, while F3 matches with any modifiers. Escape clears the search box when it holds
        /// text and returns without calling base.OnKeyDown.
        /// </summary>
        protected override void OnKeyDown(System.Windows.Input.KeyEventArgs e)
        {
            bool ControlDown =
             (System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Control);
            if (e.IsDown == true)
            {
                if ((ControlDown == true && e.Key == System.Windows.Input.Key.F)
                || (e.Key == System.Windows.Input.Key.F3))
                {
                    _searchTextBox.Focus();
                    return;
                }

                if (e.Key == System.Windows.Input.Key.Escape)
                {
                    if (_searchTextBox.HasText == true)
                    {
                        _searchTextBox.Clear();

                        return;
                    }
                }
            }

            base.OnKeyDown(e);
        }
 
        private void NavBarItem_MessagesAll_Click(object sender, EventArgs e)
        {
            // Removes every grouping level, leaving the flat list.
            this._gridControl.ClearGrouping();  
        }
 
        private void NavBarItem_MessagesByEvent_Click(object sender, EventArgs e)
        {
            // Makes the event column the first grouping level.
            this._eventColumn.GroupIndex = 0;
        }
 
      
        void TreeViewItem_RequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            // Marking the request handled stops the tree from scrolling a selected or focused item
            // into view.
            e.Handled = true;
        }

        /// <summary>
        /// The item picked in the tree scopes the messages; the model's own selection (which selects the item) is left as it is.
        /// </summary>
        private void OnHistoryFilterTree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // DataContext must be a HistoryMessagesViewModel. A selection that is null or not a
            // HistoryFilterItem is ignored, and reselecting the current item skips the setter.
            var viewModel = (ViewModels.HistoryMessagesViewModel)this.DataContext;
            var item = e.NewValue as Models.HistoryFilterItem;
            if (item != null && item != viewModel.SelectedHistoryFilterItem)
            {
                viewModel.SelectedHistoryFilterItem = item;
            }
        }

        /// <summary>
        /// The search box casts DataContext to MessagesViewModel and the refresh button casts it to
        /// HistoryMessagesViewModel. Any other type makes the cast throw InvalidCastException.
        /// </summary>
        private void OnSearchTextBox_Search(object sender, RoutedEventArgs e)
        {
            ((ViewModels.MessagesViewModel)this.DataContext).SearchMessages();
        }

        private void OnRefreshButton_Click(object sender, RoutedEventArgs e)
        {
            ((ViewModels.HistoryMessagesViewModel)this.DataContext).RefreshMessages();
        }
  }
}
