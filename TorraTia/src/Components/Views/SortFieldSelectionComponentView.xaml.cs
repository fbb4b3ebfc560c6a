namespace TorraTia.Components.Views
{
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Controls.Primitives;
  using System.Windows.Input;
  using System.Windows.Markup;

    /// <summary>
    /// The source for the view associated with the SortFieldSelectionComponentViewModel.
    /// </summary>
    public partial class SortFieldSelectionComponentView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SortFieldSelectionComponentView"/> class.
        /// </summary>
        public SortFieldSelectionComponentView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Grids the size changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="SizeChangedEventArgs" /> instance containing the event data.</param>
        private void Grid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Only the left list has its single column stretched to the list width; the right list
            // keeps its columns as defined.
            var list = sender as ListView;
            if ((null == list) || (list == this.RightGrid))
            {
                return;
            }
            var gridView = list.View as GridView;
            if (null == gridView)
            {
                return;
            }

            gridView.Columns[0].Width = list.ActualWidth;
        }

        /// <summary>
        /// A field double-clicked among all fields is sorted on, last.
        /// </summary>
        private void LeftGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ((TorraTia.Components.ViewModels.CollectionSelectionViewModel)DataContext).Add();
        }

        /// <summary>
        /// A sort field double-clicked (elsewhere than on its sort order) is no longer sorted on.
        /// </summary>
        private void RightGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ((TorraTia.Components.ViewModels.CollectionSelectionViewModel)DataContext).Remove();
        }

        /// <summary>
        /// Rights the grid preview mouse double click.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="MouseButtonEventArgs" /> instance containing the event data.</param>
        private void RightGrid_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Tests if the double click is occurring outside the 'column', and if so it sets the event to handled 
            // preventing completion of the drag and drop and the change of the sort order arrow direction.  If you 
            // check the Mouse.DirectlyOver and it equals the image then it is within the column that toggles the
            // sort by direction -- allow the double-click event to occur.
            var checkWithinCell = Mouse.DirectlyOver as Image;
            // A double-click on an image inside a toggle button is marked handled so it does not
            // also start the sort-order toggle or a drag.
            if (checkWithinCell != null)
            {
                if (checkWithinCell.Parent is ToggleButton)
                {
                    e.Handled = true;
                }
            }
        }
    }
}
