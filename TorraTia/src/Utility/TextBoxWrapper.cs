using System.Windows.Controls;

namespace TorraTia.Utility
{
    /// <summary>
    /// The file name box of the connection pages: a text box the page view focuses and whose completed text it
    /// accepts when the page is left.
    /// </summary>
    public class TextBoxWrapper : TextBox
    {
        public void FocusInternalControl()
        {
            Focus();
        }

        /// <summary>
        /// Accepts the text as typed or completed: the selection is dropped and the caret goes to its end.
        /// </summary>
        public void EndAutocompleteMode()
        {
            Select(Text.Length, 0);
        }
    }
}
