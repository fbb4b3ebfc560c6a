// Stand-in for DevExpress.Xpf.Editors (DevExpress WPF editors, not served): text, spin, date, check and combo-box
// editors on the plain WPF TextBox, DatePicker, CheckBox and ComboBox, with the EditValue and events the suite uses.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DevExpress.Xpf.Editors.EditStrategy;

namespace DevExpress.Xpf.Editors
{
    public enum EditMode
    {
        Standalone,
        InplaceInactive,
        InplaceActive
    }

    public class EditValueChangingEventArgs : RoutedEventArgs
    {
        public EditValueChangingEventArgs(object oldValue, object newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public object OldValue { get; private set; }

        public object NewValue { get; private set; }

        public bool IsCancel { get; set; }
    }

    public delegate void EditValueChangingEventHandler(object sender, EditValueChangingEventArgs e);

    /// <summary>The value an editor validates; the handler sets IsValid and ErrorContent (plain event data, so a model's handler runs without WPF).</summary>
    public class ValidationEventArgs : EventArgs
    {
        public ValidationEventArgs(object value)
        {
            Value = value;
            IsValid = true;
        }

        public object Value { get; private set; }

        public bool IsValid { get; set; }

        public object ErrorContent { get; set; }

        public bool Handled { get; set; }
    }

    public class CustomDisplayTextEventArgs : RoutedEventArgs
    {
        public CustomDisplayTextEventArgs(object editValue, string displayText)
        {
            DisplayText = displayText;
        }

        public string DisplayText { get; set; }
    }

    public delegate void CustomDisplayTextEventHandler(object sender, CustomDisplayTextEventArgs e);

    /// <summary>Set as a ComboBoxEdit's StyleSettings: the items are check boxes and EditValue is the List&lt;object&gt; of the checked items' values.</summary>
    public class CheckedComboBoxStyleSettings
    {
    }

    public enum PopupCloseMode
    {
        Normal
    }

    public class ClosePopupEventArgs : RoutedEventArgs
    {
        public ClosePopupEventArgs(PopupCloseMode closeMode, object editValue)
        {
        }
    }

    public delegate void ClosePopupEventHandler(object sender, ClosePopupEventArgs e);

    /// <summary>A text editor whose EditValue follows the committed text (on Enter or leaving the box).</summary>
    public class TextEdit : TextBox
    {
        public static readonly DependencyProperty EditValueProperty = DependencyProperty.Register(
            "EditValue", typeof(object), typeof(TextEdit),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                                          (d, e) => ((TextEdit)d).Text = ((TextEdit)d).FormatValue(e.NewValue)));

        public object EditValue
        {
            get { return GetValue(EditValueProperty); }
            set { SetValue(EditValueProperty, value); }
        }

        /// <summary>Raised before the user's input replaces EditValue; IsCancel keeps the old value.</summary>
        public event EditValueChangingEventHandler EditValueChanging;

        protected virtual string FormatValue(object value)
        {
            return Convert.ToString(value, CultureInfo.CurrentCulture);
        }

        protected virtual object ParseText(string text)
        {
            return text;
        }

        /// <summary>Sets EditValue as user input does: EditValueChanging first, then the value unless cancelled.</summary>
        protected void ChangeEditValue(object newValue)
        {
            var oldValue = EditValue;
            if (Equals(oldValue, newValue))
                return;
            var args = new EditValueChangingEventArgs(oldValue, newValue);
            var handler = EditValueChanging;
            if (handler != null)
                handler(this, args);
            if (args.IsCancel)
                Text = FormatValue(EditValue);
            else if (ReferenceEquals(EditValue, oldValue))
                EditValue = newValue;
        }

        public bool HasValidationError { get; private set; }

        public void ClearError()
        {
            HasValidationError = false;
        }

        private void Commit()
        {
            ChangeEditValue(ParseText(Text));
        }

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);
            Commit();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
                Commit();
            base.OnKeyDown(e);
        }
    }

    /// <summary>A numeric editor: Up/Down spin by Increment, values kept within MinValue..MaxValue.</summary>
    public class SpinEdit : TextEdit
    {
        public static readonly DependencyProperty MinValueProperty = DependencyProperty.Register(
            "MinValue", typeof(decimal?), typeof(SpinEdit), new PropertyMetadata(null));

        public static readonly DependencyProperty MaxValueProperty = DependencyProperty.Register(
            "MaxValue", typeof(decimal?), typeof(SpinEdit), new PropertyMetadata(null));

        public static readonly DependencyProperty IsFloatValueProperty = DependencyProperty.Register(
            "IsFloatValue", typeof(bool), typeof(SpinEdit), new PropertyMetadata(true));

        public static readonly DependencyProperty IncrementProperty = DependencyProperty.Register(
            "Increment", typeof(decimal), typeof(SpinEdit), new PropertyMetadata(1m));

        public decimal? MinValue
        {
            get { return (decimal?)GetValue(MinValueProperty); }
            set { SetValue(MinValueProperty, value); }
        }

        public decimal? MaxValue
        {
            get { return (decimal?)GetValue(MaxValueProperty); }
            set { SetValue(MaxValueProperty, value); }
        }

        public bool IsFloatValue
        {
            get { return (bool)GetValue(IsFloatValueProperty); }
            set { SetValue(IsFloatValueProperty, value); }
        }

        public decimal Increment
        {
            get { return (decimal)GetValue(IncrementProperty); }
            set { SetValue(IncrementProperty, value); }
        }

        /// <summary>EditValue as a number (0 when empty).</summary>
        public decimal Value
        {
            get { return EditValue == null ? 0m : Convert.ToDecimal(EditValue, CultureInfo.CurrentCulture); }
            set { EditValue = value; }
        }

        protected override object ParseText(string text)
        {
            decimal value;
            if (!decimal.TryParse(text, NumberStyles.Number, CultureInfo.CurrentCulture, out value))
                return EditValue;
            return Limit(value);
        }

        private decimal Limit(decimal value)
        {
            if (!IsFloatValue)
                value = Math.Round(value);
            if (MinValue.HasValue && value < MinValue.Value)
                value = MinValue.Value;
            if (MaxValue.HasValue && value > MaxValue.Value)
                value = MaxValue.Value;
            return value;
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Up || e.Key == Key.Down)
            {
                ChangeEditValue(Limit(Value + (e.Key == Key.Up ? Increment : -Increment)));
                e.Handled = true;
            }
            base.OnPreviewKeyDown(e);
        }
    }

    /// <summary>A date editor on the WPF DatePicker; EditValue follows SelectedDate.</summary>
    public class DateEdit : DatePicker
    {
        public static readonly DependencyProperty EditValueProperty = DependencyProperty.Register(
            "EditValue", typeof(object), typeof(DateEdit),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                                          (d, e) => ((DateEdit)d).SelectedDate = e.NewValue as DateTime?));

        public DateEdit()
        {
            SelectedDateChanged += (sender, e) => EditValue = SelectedDate;
        }

        public object EditValue
        {
            get { return GetValue(EditValueProperty); }
            set { SetValue(EditValueProperty, value); }
        }
    }

    public class CheckEdit : CheckBox
    {
    }

    /// <summary>
    /// A combo box with typed-text auto-completion (through its edit strategy), EditValue, popup events and
    /// custom display text; an IEnumerable EditValue shows its items' texts joined by SeparatorString. With
    /// CheckedComboBoxStyleSettings its items are check boxes, and checking one validates the new list and sets it.
    /// </summary>
    public class ComboBoxEdit : ComboBox
    {
        public static readonly DependencyProperty EditValueProperty = DependencyProperty.Register(
            "EditValue", typeof(object), typeof(ComboBoxEdit),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                                          (d, e) => ((ComboBoxEdit)d).OnEditValueChanged(e.NewValue)));

        public static readonly DependencyProperty EditModeProperty = DependencyProperty.Register(
            "EditMode", typeof(EditMode), typeof(ComboBoxEdit), new PropertyMetadata(EditMode.Standalone));

        public static readonly DependencyProperty SeparatorStringProperty = DependencyProperty.Register(
            "SeparatorString", typeof(string), typeof(ComboBoxEdit),
            new PropertyMetadata(";", (d, e) => ((ComboBoxEdit)d).UpdateDisplayText()));

        private EditStrategyBase _editStrategy;
        private bool _updatingSelection;
        private CheckedComboBoxStyleSettings _styleSettings;

        public ComboBoxEdit()
        {
            IsEditable = true;
            DropDownClosed += (sender, e) =>
            {
                var handler = PopupClosed;
                if (handler != null)
                    handler(this, new ClosePopupEventArgs(PopupCloseMode.Normal, EditValue));
            };
        }

        public object EditValue
        {
            get { return GetValue(EditValueProperty); }
            set { SetValue(EditValueProperty, value); }
        }

        public EditMode EditMode
        {
            get { return (EditMode)GetValue(EditModeProperty); }
            set { SetValue(EditModeProperty, value); }
        }

        public string SeparatorString
        {
            get { return (string)GetValue(SeparatorStringProperty); }
            set { SetValue(SeparatorStringProperty, value); }
        }

        /// <summary>Typing completes the text from the first matching item.</summary>
        public bool AutoComplete { get; set; }

        /// <summary>Typing opens the popup.</summary>
        public bool ImmediatePopup { get; set; }

        /// <summary>Whether a custom "select all" item is shown with the items (null: the editor decides).</summary>
        public bool? ShowCustomItems { get; set; }

        /// <summary>CheckedComboBoxStyleSettings makes the items check boxes (the text is then not typed in).</summary>
        public CheckedComboBoxStyleSettings StyleSettings
        {
            get { return _styleSettings; }
            set
            {
                _styleSettings = value;
                IsReadOnly = value != null;
            }
        }

        /// <summary>Raised with the new list when an item is checked or unchecked; a handler that sets IsValid to false shows its ErrorContent.</summary>
        public event EventHandler<ValidationEventArgs> Validate;

        public bool IsEditorActive
        {
            get { return EditMode == EditMode.InplaceActive || IsKeyboardFocusWithin; }
        }

        public event CustomDisplayTextEventHandler CustomDisplayText;

        public event SelectionChangedEventHandler PopupContentSelectionChanged;

        public event ClosePopupEventHandler PopupClosed;

        internal TextBox EditBox
        {
            get
            {
                ApplyTemplate();
                return GetTemplateChild("PART_EditableTextBox") as TextBox;
            }
        }

        public int SelectionStart
        {
            get { return EditBox == null ? 0 : EditBox.SelectionStart; }
            set { if (EditBox != null) EditBox.SelectionStart = value; }
        }

        public int SelectionLength
        {
            get { return EditBox == null ? 0 : EditBox.SelectionLength; }
            set { if (EditBox != null) EditBox.SelectionLength = value; }
        }

        public int CaretIndex
        {
            get { return EditBox == null ? 0 : EditBox.CaretIndex; }
            set { if (EditBox != null) EditBox.CaretIndex = value; }
        }

        public void Select(int start, int length)
        {
            if (EditBox != null)
                EditBox.Select(start, length);
        }

        public void ShowPopup()
        {
            IsDropDownOpen = true;
        }

        public void ClosePopup()
        {
            IsDropDownOpen = false;
        }

        protected internal EditStrategyBase EditStrategy
        {
            get { return _editStrategy ?? (_editStrategy = CreateEditStrategy()); }
        }

        protected virtual EditStrategyBase CreateEditStrategy()
        {
            return new ComboBoxEditStrategy(this);
        }

        /// <summary>The text an item shows (its DisplayMemberPath property, a dictionary entry's value, or itself).</summary>
        internal string GetItemText(object item)
        {
            if (item == null)
                return string.Empty;
            if (!string.IsNullOrEmpty(DisplayMemberPath))
            {
                var property = TypeDescriptor.GetProperties(item).Find(DisplayMemberPath, false);
                if (property != null)
                    return Convert.ToString(property.GetValue(item), CultureInfo.CurrentCulture);
            }
            var dictionary = ItemsSource as IDictionary;
            if (dictionary != null && !(item is DictionaryEntry) && dictionary.Contains(item))
                return Convert.ToString(dictionary[item], CultureInfo.CurrentCulture);
            var property2 = item.GetType().IsGenericType && item.GetType().GetGenericTypeDefinition() == typeof(KeyValuePair<,>)
                ? item.GetType().GetProperty("Value") : null;
            return Convert.ToString(property2 != null ? property2.GetValue(item) : item, CultureInfo.CurrentCulture);
        }

        /// <summary>The value an item stands for: its SelectedValuePath property, or itself.</summary>
        private object GetItemValue(object item)
        {
            var property = string.IsNullOrEmpty(SelectedValuePath) ? null : TypeDescriptor.GetProperties(item).Find(SelectedValuePath, false);
            return property == null ? item : property.GetValue(item);
        }

        private List<object> CheckedValues()
        {
            var values = EditValue as IEnumerable;
            return values == null || values is string ? new List<object>() : values.Cast<object>().ToList();
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            var container = element as ContentControl;
            if (StyleSettings == null || container == null)
                return;
            var value = GetItemValue(item);
            var box = new CheckBox { Content = GetItemText(item), Tag = value, IsChecked = CheckedValues().Contains(value) };
            box.Click += (sender, e) => CheckItem(value, box.IsChecked == true);
            container.ContentTemplate = null;
            container.ContentTemplateSelector = null;
            container.Content = box;
        }

        /// <summary>The checked values, in the items' order, with the value checked or not: validated, then set as EditValue.</summary>
        private void CheckItem(object value, bool isChecked)
        {
            var checkedValues = CheckedValues();
            var list = new List<object>();
            foreach (var item in Items)
            {
                var itemValue = GetItemValue(item);
                if (Equals(itemValue, value) ? isChecked : checkedValues.Contains(itemValue))
                    list.Add(itemValue);
            }
            var args = new ValidationEventArgs(list);
            var handler = Validate;
            if (handler != null)
                handler(this, args);
            ToolTip = args.IsValid ? null : args.ErrorContent;
            EditValue = list;
        }

        private void OnEditValueChanged(object value)
        {
            if (StyleSettings != null)
            {
                var checkedValues = CheckedValues();
                for (int i = 0; i < Items.Count; i++)
                {
                    var container = ItemContainerGenerator.ContainerFromIndex(i) as ContentControl;
                    var box = container == null ? null : container.Content as CheckBox;
                    if (box != null)
                        box.IsChecked = checkedValues.Contains(box.Tag);
                }
            }
            if (!_updatingSelection && !(value is IEnumerable && !(value is string)))
            {
                _updatingSelection = true;
                SelectedItem = value != null && Items.Contains(value) ? value : null;
                _updatingSelection = false;
            }
            UpdateDisplayText();
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            if (IsDropDownOpen)
            {
                var handler = PopupContentSelectionChanged;
                if (handler != null)
                    handler(this, e);
            }
            if (!_updatingSelection && SelectedItem != null && StyleSettings == null)
            {
                _updatingSelection = true;
                EditValue = SelectedItem;
                _updatingSelection = false;
            }
        }

        /// <summary>Shows EditValue's text, each item's text passed through CustomDisplayText.</summary>
        private void UpdateDisplayText()
        {
            var value = EditValue;
            if (value == null)
                return;
            var values = value is IEnumerable && !(value is string) ? ((IEnumerable)value).Cast<object>() : new[] { value };
            var texts = new List<string>();
            foreach (var item in values)
            {
                var args = new CustomDisplayTextEventArgs(item, GetItemText(item));
                var handler = CustomDisplayText;
                if (handler != null)
                    handler(this, args);
                if (!string.IsNullOrEmpty(args.DisplayText))
                    texts.Add(args.DisplayText);
            }
            Text = string.Join(SeparatorString ?? string.Empty, texts);
        }

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            var box = EditBox;
            if (AutoComplete && box != null && IsEditable && !IsReadOnly && !string.IsNullOrEmpty(e.Text))
            {
                string typed = box.Text.Substring(0, Math.Min(box.SelectionStart, box.Text.Length)) + e.Text;
                e.Handled = true;
                ((ComboBoxEditStrategy)EditStrategy).ChangeText(typed);
                if (ImmediatePopup)
                    IsDropDownOpen = true;
            }
            base.OnPreviewTextInput(e);
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (AutoComplete)
                EditStrategy.ProcessAutoCompleteNavKey(e);
            if (!e.Handled)
                base.OnPreviewKeyDown(e);
        }
    }
}

namespace DevExpress.Xpf.Editors.EditStrategy
{
    public abstract class EditStrategyBase
    {
        protected EditStrategyBase(Control editor)
        {
            Editor = editor;
        }

        protected Control Editor { get; private set; }

        public virtual void ProcessAutoCompleteNavKey(KeyEventArgs e)
        {
        }
    }

    /// <summary>The edit value and text an editor takes for typed text.</summary>
    public class LookUpEditableItem
    {
        public object DisplayValue { get; set; }

        public object EditValue { get; set; }
    }

    /// <summary>Maps a combo box's item index to its edit value.</summary>
    public class SelectorUpdater
    {
        private readonly ComboBoxEdit _editor;

        public SelectorUpdater(ComboBoxEdit editor)
        {
            _editor = editor;
        }

        public object GetEditValueFromSelectedIndex(int index)
        {
            if (index < 0 || index >= _editor.Items.Count)
                return null;
            var item = _editor.Items[index];
            if (string.IsNullOrEmpty(_editor.SelectedValuePath))
                return item;
            var property = TypeDescriptor.GetProperties(item).Find(_editor.SelectedValuePath, false);
            return property == null ? item : property.GetValue(item);
        }
    }

    /// <summary>Auto-completion of a ComboBoxEdit: typed text selects the first item that starts with it.</summary>
    public class ComboBoxEditStrategy : EditStrategyBase
    {
        private readonly ComboBoxEdit _editor;

        public ComboBoxEditStrategy(ComboBoxEdit editor) : base(editor)
        {
            _editor = editor;
            SelectorUpdater = new SelectorUpdater(editor);
        }

        protected SelectorUpdater SelectorUpdater { get; private set; }

        protected bool IsInLookUpMode
        {
            get { return _editor.ItemsSource != null && !string.IsNullOrEmpty(_editor.SelectedValuePath); }
        }

        protected bool CanProcessAutoSearchText
        {
            get { return _editor.AutoComplete && _editor.IsEditable && !_editor.IsReadOnly; }
        }

        /// <summary>The typed part of the text (before the completed tail).</summary>
        protected string AutoSearchText
        {
            get
            {
                var box = EditBox;
                return box == null ? string.Empty : box.Text.Substring(0, Math.Min(box.SelectionStart, box.Text.Length));
            }
        }

        protected TextBox EditBox
        {
            get { return _editor.EditBox; }
        }

        protected string GetEditText()
        {
            return EditBox == null ? _editor.Text ?? string.Empty : EditBox.Text;
        }

        protected virtual object CreateEditableItem(int index, string editText)
        {
            if (index < 0)
                return new LookUpEditableItem { DisplayValue = editText, EditValue = editText };
            return new LookUpEditableItem
            {
                DisplayValue = _editor.GetItemText(_editor.Items[index]),
                EditValue = SelectorUpdater.GetEditValueFromSelectedIndex(index)
            };
        }

        internal void ChangeText(string text)
        {
            ProcessChangeText(text);
        }

        /// <summary>Takes the typed text: finds its item, sets the edit value and selects the completed tail.</summary>
        protected void ProcessChangeText(string text)
        {
            int index = -1;
            if (!string.IsNullOrEmpty(text))
            {
                for (int i = 0; i < _editor.Items.Count && index < 0; i++)
                {
                    if (_editor.GetItemText(_editor.Items[i]).StartsWith(text, StringComparison.CurrentCultureIgnoreCase))
                        index = i;
                }
            }
            var item = CreateEditableItem(index, text) as LookUpEditableItem;
            if (item == null)
                return;
            _editor.EditValue = item.EditValue;
            string display = Convert.ToString(item.DisplayValue, CultureInfo.CurrentCulture) ?? string.Empty;
            var box = EditBox;
            if (box == null)
            {
                _editor.Text = display;
                return;
            }
            box.Text = display;
            if (display.Length > text.Length && display.StartsWith(text, StringComparison.CurrentCultureIgnoreCase))
                box.Select(text.Length, display.Length - text.Length);
            else
                box.Select(display.Length, 0);
        }
    }
}

namespace DevExpress.Xpf.Editors.Settings
{
    /// <summary>Describes an editor that a grid cell or filter clause creates on demand.</summary>
    public abstract class BaseEditSettings : DependencyObject
    {
        public abstract FrameworkElement CreateEditor();
    }

    public class TextEditSettings : BaseEditSettings
    {
        public override FrameworkElement CreateEditor()
        {
            return new TextEdit();
        }
    }

    public class ComboBoxEditSettings : BaseEditSettings
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
            "ItemsSource", typeof(object), typeof(ComboBoxEditSettings), new PropertyMetadata(null));

        public object ItemsSource
        {
            get { return GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public override FrameworkElement CreateEditor()
        {
            var editor = new ComboBoxEdit();
            System.Windows.Data.BindingOperations.SetBinding(editor, ItemsControl.ItemsSourceProperty, new System.Windows.Data.Binding("ItemsSource") { Source = this });
            return editor;
        }
    }
}

namespace DevExpress.Xpf.Editors.RangeControl
{
    // The suite only names this namespace in a using line.
    internal static class NamespaceDeclaration
    {
    }
}

namespace DevExpress.Xpf.Editors.ExpressionEditor
{
    // The suite only names this namespace in a using line.
    internal static class NamespaceDeclaration
    {
    }
}
