/*
 * Replaces the Backspace handling of the DevExpress combo box edit strategy used by ComboBoxEditEx
 * during auto-complete. When Backspace is pressed with the caret past the start,
 * ProcessAutoCompleteNavKey works out the resulting text itself and passes it to ProcessChangeText
 * while ProcessBackspaceLocker is held. While that lock is held, CreateEditableItem builds the
 * item from the typed text, and in look-up mode keeps an edit value. Every other key, and every
 * change made outside the lock, goes to the base strategy.
 */
namespace Seagull.IntegrationUI.Management.Views.Controls
{
    using System;
    using System.Windows.Input;

    using DevExpress.Xpf.Core;
    using DevExpress.Xpf.Editors;
    using DevExpress.Xpf.Editors.EditStrategy;

    /// <summary>
    /// Backspace-fixed strategy for combobox editor
    /// see http://www.devexpress.com/Support/Center/Question/Details/Q475104
    /// </summary>
    public class ComboBoxEditFixedStrategy : ComboBoxEditStrategy
    {
        #region Properties

        /// <summary>
        /// Casts the base editor to ComboBoxEdit to reach SelectionStart, SelectionLength and
        /// EditValue.
        /// </summary>
        private ComboBoxEdit Editor
        {
            get { return base.Editor as ComboBoxEdit; }
        }

        /// <summary>
        /// Held only during the ProcessChangeText calls that Backspace makes; CreateEditableItem
        /// reads it to tell those changes apart from others.
        /// </summary>
        private Locker ProcessBackspaceLocker { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ComboBoxEditFixedStrategy"/> class.
        /// </summary>
        /// <param name="editor"></param>
        public ComboBoxEditFixedStrategy(ComboBoxEdit editor) : base(editor)
        {
            // Must exist before any key arrives, because both overridden methods read it.
            ProcessBackspaceLocker = new Locker();
        }

        #endregion

        #region Methods

        protected override object CreateEditableItem(int index, string editText)
        {
            // The locker converts to true while DoLockedAction runs, so this branch handles only
            // Backspace-driven changes.
            if (ProcessBackspaceLocker)
            {
                // Outside look-up mode the typed text serves as both the display value and the
                // edit value.
                if (!IsInLookUpMode)
                {
                    return new LookUpEditableItem
                    {
                        DisplayValue = editText,
                        EditValue = editText
                    };
                }

                // A matching item (index above -1) supplies its edit value; with no match (index
                // -1) the editor's current EditValue is kept.
                var lookUpEditValue = index > -1
                    ? SelectorUpdater.GetEditValueFromSelectedIndex(index)
                    : Editor.EditValue;
                return new LookUpEditableItem
                {
                    DisplayValue = editText,
                    EditValue = lookUpEditValue
                };
            }

            // Text changes that do not come from Backspace keep the base behaviour.
            return base.CreateEditableItem(index, editText);
        }

        public override void ProcessAutoCompleteNavKey(KeyEventArgs e)
        {
            //code from base 
            if (!CanProcessAutoSearchText || AutoSearchText == string.Empty || EditBox == null)
            {
                // Nothing to do without auto-search text or an edit box.
                return;
            }

            // Only Backspace with the caret after the first character is taken over; other keys,
            // and Backspace at position 0, go to the base at the end.
            if (Editor.SelectionStart > 0 && e.Key == Key.Back)
            {
                // When auto-complete has selected the suggested tail, Backspace removes only that
                // tail; typing "Pri" with "nter" of "Printer" selected (SelectionStart 3) leaves
                // "Pri".
                if (IsInAutoCompleteSelection())
                {
                    //delete all selected text
                    //take substring from text start to select start without any selected text
                    var text = EditBox.Text.Substring(0, Math.Min(EditBox.SelectionStart, EditBox.Text.Length));
                    ProcessBackspaceLocker.DoLockedAction(() =>
                    {
                        //process text change
                        ProcessChangeText(text);                        
                    });
                    // Marked handled so the text box does not apply its own Backspace on top of
                    // the computed text.
                    e.Handled = true;
                    return;
                }

                {
                    //take text without the character before caretPosition
                    var caret = Math.Min(EditBox.SelectionStart, EditBox.Text.Length);
                    // Removes the one character before the caret: "Print" with the caret at 3
                    // gives "Pr" + "nt" = "Prnt". Math.Min caps the caret at the text length and
                    // Math.Max keeps the index at 0 or more.
                    var text = EditBox.Text.Substring(0, Math.Max(caret - 1, 0)) + EditBox.Text.Substring(caret);
                    ProcessBackspaceLocker.DoLockedAction(() =>
                    {
                        //process text change
                        ProcessChangeText(text);
                    });
                }

                e.Handled = true;
                
                return;
            }

            base.ProcessAutoCompleteNavKey(e);
            //end of base code
        }

        /// <summary>
        /// True only when a non-empty selection runs to the end of the edit text, which is the
        /// shape auto-complete leaves behind.
        /// </summary>
        private bool IsInAutoCompleteSelection()
        {
            //text selected
            //and SelectLength equals string length to the end.
            return Editor.SelectionLength > 0
                   && Editor.SelectionStart + Editor.SelectionLength == GetEditText().Length;
        }

        #endregion
    }
}
