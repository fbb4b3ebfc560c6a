/*
 * Gates selection changes in a TreeView on page validation. Preview handlers on mouse-down and
 * key-down run before the tree changes its selection, and they mark the event handled to stop the
 * change. The bound SelectionIsValid flag and the PageValidator are read on each event, so the
 * owner must keep both current. Clicks on the already selected item, and clicks outside any item,
 * pass through untouched.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;
using TorraTia.Interfaces;
using Seagull.Wpf.Interactivity.Behaviors;
using Seagull.Wpf;
namespace TorraTia.Behaviors
{
    class TreeViewSelectionValidationBehavior : BehaviorBase<TreeView>
    {
        /// <summary>
        /// Defaults to false. Until it is bound or set true, every click on another item is
        /// swallowed and the navigation keys are blocked.
        /// </summary>
        public static readonly DependencyProperty SelectionIsValidProperty = DependencyProperty.Register("SelectionIsValid", typeof(bool), typeof(TreeViewSelectionValidationBehavior), new PropertyMetadata(false));
        public bool SelectionIsValid
        {
            get { return (bool)GetValue(SelectionIsValidProperty); }
            set { SetValue(SelectionIsValidProperty, value); }
        }

        public static readonly DependencyProperty PageValidatorProperty = DependencyProperty.Register("PageValidator", typeof(IValidatePropertyPage), typeof(TreeViewSelectionValidationBehavior), new PropertyMetadata(null));
        public IValidatePropertyPage PageValidator
        {
            get { return (IValidatePropertyPage)GetValue(PageValidatorProperty); }
            set { SetValue(PageValidatorProperty, value); }
        }
        
        public override void OnConnectHandlers()
        {
            // Preview (tunneling) events are used so the decision is made before the TreeView acts
            // on the click or key.
            AssociatedObject.PreviewMouseLeftButtonDown += OnPreviewMouseLeftButtonDown;
            AssociatedObject.PreviewKeyDown += OnPreviewKeyDown;
        }

        public override void OnDisconnectHandlers()
        {
            AssociatedObject.PreviewMouseLeftButtonDown -= OnPreviewMouseLeftButtonDown;
            AssociatedObject.PreviewKeyDown -= OnPreviewKeyDown;
        } //End of method

        void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Walks up from the element under the pointer. A click on empty space finds no item
            // and is left alone.
            TreeViewItem closestVisualItem = WPFHelper.FindVisualParent<TreeViewItem>(Mouse.DirectlyOver as DependencyObject);
            if (closestVisualItem == null)
            {
                return;
            }

            var tv = sender as TreeView;
            if(tv != null)
            {
                // The TreeView's own generator only knows root-level containers. A nested selected
                // item therefore yields null, and the header comparison below is used instead.
                var conttainerItem = tv.ItemContainerGenerator.ContainerFromItem(tv.SelectedItem) as TreeViewItem;
                if(conttainerItem == null)
                {
                    if (closestVisualItem.HasHeader && closestVisualItem.Header == tv.SelectedItem)
                        return;
                }
                else if(conttainerItem == closestVisualItem)
                {
                    return;
                }
            }
            

            // Checked before the validator, so a false flag blocks the click without asking the
            // page.
            if (SelectionIsValid == false)
            {
                e.Handled = true;
                return;
            }

            if (PageValidator == null)
                return; //nothing we can do

            // Success lets the click proceed normally and Failed swallows it. Any other result
            // selects the clicked item directly and still lets the event continue.
            var mode = PageValidator.IsPageDataValid();
            if (mode == ValidationActionType.Success)
                return;
            else if (mode == ValidationActionType.Failed)
            {
                e.Handled = true;
                return;
            }

            closestVisualItem.IsSelected = true;
        } //End of method

        void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // The validator is queried on every key press, not only on navigation keys. Keys pass
            // freely only when the flag is true, a validator is set and it does not report Failed.
            if(SelectionIsValid && PageValidator != null)
            {
                var mode = PageValidator.IsPageDataValid();
                if (mode != ValidationActionType.Failed)
                    return;
            }

            // Only these navigation keys are blocked; every other key still reaches the tree.
            if (e.Key == Key.Up || e.Key == Key.Down || e.Key == Key.Home || e.Key == Key.End
                || e.Key == Key.PageDown || e.Key == Key.PageUp)
            {
                e.Handled = true;
            }
        } //End of method
    }
}
