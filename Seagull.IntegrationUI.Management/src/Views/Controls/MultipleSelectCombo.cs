using System.Collections;
using System.Windows;
using DevExpress.Xpf.Editors;
using Seagull.IntegrationUI.Management.Properties;

namespace Seagull.IntegrationUI.Management.Views.Controls
{
    /// <summary>
    /// MultipleSelectCombo allows a user to select multiple items
    /// from a dropdown list of check boxes.
    /// </summary>
    public class MultipleSelectCombo : ComboBoxEdit
    {
        /// <summary>
        /// Initializes a new instance of the MultipleSelectCombo class.
        /// </summary>
        public MultipleSelectCombo()
            : base()
        {
            // The handler swaps the joined item text for the select-all label when every item is
            // checked.
            this.CustomDisplayText
                += new CustomDisplayTextEventHandler(this.OnCustomDisplayText);

            // Set the select all string
            this.DisplaySelectAll = Seagull.IntegrationUI.Management.Properties.Resources.Deployment_ScheduleOption_SelectAll;
        }

        /// <summary>
        /// Indicate the displayed text of SelectAll.
        /// </summary>
        public string DisplaySelectAll
        {
            get;
            set;
        }

        /// <summary>
        /// Count the number of items in the object.
        /// </summary>
        private int GetItemCounts(object obj)
        {
            // Cast the object to IEnumerable for validation
            var items = (IEnumerable)obj;

            // Iterate the elements and count them
            var count = 0;
            // Enumerates once just to count, because the values are only known as IEnumerable.
            var itor = items.GetEnumerator();
            while (itor.MoveNext())
            {
                count++;
            }

            // Reset the iterator to avoid unexpected errors
            itor.Reset();
            return count;
        }

        /// <summary>
        /// Event handler to update the display text dynamically.
        /// </summary>
        private void OnCustomDisplayText(object sender, CustomDisplayTextEventArgs e)
        {
            // Cast the regarding object and initialize its containing items
            var edit = sender as ComboBoxEdit;
            var value = edit.EditValue;
            var items = edit.ItemsSource;

            // Ensure the combo box has valid containing items
            if (edit.DataContext == null|| value == null || items == null)
            {
                return;
            }

            // Evaluate if the selected items are actually full collection minus SelectAll or not
            var count = 0;
            // With custom items shown, the item list carries one extra entry for select-all, so it
            // is subtracted before comparing.
            if (edit.ShowCustomItems != false)
            {
                count++;
            }

            // More selected values than real items means select-all is among them, so everything
            // is checked.
            if (this.GetItemCounts(value) > this.GetItemCounts(items) - count)
            {
                // User has checked SelectAll,
                // evaluate if user clicks the item repeatedly to avoid the deadlock
                var iterator = ((IDictionary)items).Values.GetEnumerator();
                iterator.MoveNext();
                // Only the first item's text becomes the select-all label; other display texts are
                // blanked so the label appears once.
                if ((string)iterator.Current == e.DisplayText)
                {
                    e.DisplayText = this.DisplaySelectAll;
                }
                else
                {
                    e.DisplayText = string.Empty;
                }

                e.Handled = true;

                // Ensure no separator is displayed
                edit.SeparatorString = string.Empty;

                // Reset the iterator to avoid unexpected errors
                iterator.Reset();

                return;
            }

            // A partial selection restores the separator that the select-all branch cleared.
            edit.SeparatorString = this._defaultSeparatorString;
        }

        /// <summary>
        /// SeparatorString for displaying item text in the combo box edit.
        /// </summary>
        private string _defaultSeparatorString = ";";
    }
}
