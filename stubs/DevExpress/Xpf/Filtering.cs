// Stand-in for DevExpress.Xpf.Editors.Filtering (DevExpress WPF filter control, not served): a plain WPF filter
// editor of clause rows (field, operation, value editors) joined by And, read from and written to filter criteria
// and applied to its source grid.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DevExpress.Data.Filtering;
using DevExpress.Data.Filtering.Helpers;
using DevExpress.Xpf.Editors.Settings;
using DevExpress.Xpf.Grid;

namespace DevExpress.Xpf.Editors.Filtering
{
    public class FilterColumn
    {
        public object ColumnCaption { get; set; }

        public Type ColumnType { get; set; }

        public BaseEditSettings EditSettings { get; set; }

        public string FieldName { get; set; }

        public DataTemplate HeaderTemplate { get; set; }

        public DataTemplateSelector HeaderTemplateSelector { get; set; }

        /// <summary>Text clauses are offered for string fields only.</summary>
        public virtual bool IsValidClause(ClauseType clause)
        {
            switch (clause)
            {
                case ClauseType.Contains:
                case ClauseType.DoesNotContain:
                case ClauseType.BeginsWith:
                case ClauseType.EndsWith:
                case ClauseType.Like:
                case ClauseType.NotLike:
                    return ColumnType == null || ColumnType == typeof(string);
                default:
                    return true;
            }
        }

        public override string ToString()
        {
            return Convert.ToString(ColumnCaption ?? FieldName, CultureInfo.CurrentCulture);
        }
    }

    /// <summary>One condition of the filter: field, operation and the values it compares with.</summary>
    public class ClauseNode
    {
        internal ClauseNode(OperandProperty firstOperand, ClauseType operation, IEnumerable<CriteriaOperator> values)
        {
            FirstOperand = firstOperand;
            Operation = operation;
            AdditionalOperands = new List<CriteriaOperator>(values);
        }

        public OperandProperty FirstOperand { get; set; }

        public ClauseType Operation { get; set; }

        public IList<CriteriaOperator> AdditionalOperands { get; private set; }

        /// <summary>The element that shows this clause in the filter control.</summary>
        public object VisualNode { get; internal set; }

        internal static int ValueCount(ClauseType operation)
        {
            switch (operation)
            {
                case ClauseType.IsNull:
                case ClauseType.IsNotNull:
                    return 0;
                case ClauseType.Between:
                case ClauseType.NotBetween:
                    return 2;
                default:
                    return 1;
            }
        }

        internal CriteriaOperator ToCriteria()
        {
            var values = AdditionalOperands.Select(v => v ?? new OperandValue(null)).ToList();
            while (values.Count < ValueCount(Operation))
                values.Add(new OperandValue(null));
            var property = new OperandProperty(FirstOperand.PropertyName);
            switch (Operation)
            {
                case ClauseType.Equals: return new BinaryOperator(property, values[0], BinaryOperatorType.Equal);
                case ClauseType.DoesNotEqual: return new BinaryOperator(property, values[0], BinaryOperatorType.NotEqual);
                case ClauseType.Greater: return new BinaryOperator(property, values[0], BinaryOperatorType.Greater);
                case ClauseType.GreaterOrEqual: return new BinaryOperator(property, values[0], BinaryOperatorType.GreaterOrEqual);
                case ClauseType.Less: return new BinaryOperator(property, values[0], BinaryOperatorType.Less);
                case ClauseType.LessOrEqual: return new BinaryOperator(property, values[0], BinaryOperatorType.LessOrEqual);
                case ClauseType.Like: return new BinaryOperator(property, values[0], BinaryOperatorType.Like);
                case ClauseType.NotLike: return new UnaryOperator(UnaryOperatorType.Not, new BinaryOperator(property, values[0], BinaryOperatorType.Like));
                case ClauseType.Contains: return new FunctionOperator(FunctionOperatorType.Contains, property, values[0]);
                case ClauseType.DoesNotContain: return new UnaryOperator(UnaryOperatorType.Not, new FunctionOperator(FunctionOperatorType.Contains, property, values[0]));
                case ClauseType.BeginsWith: return new FunctionOperator(FunctionOperatorType.StartsWith, property, values[0]);
                case ClauseType.EndsWith: return new FunctionOperator(FunctionOperatorType.EndsWith, property, values[0]);
                case ClauseType.Between: return new BetweenOperator(property, values[0], values[1]);
                case ClauseType.NotBetween: return new UnaryOperator(UnaryOperatorType.Not, new BetweenOperator(property, values[0], values[1]));
                case ClauseType.IsNull: return new UnaryOperator(UnaryOperatorType.IsNull, property);
                default: return new UnaryOperator(UnaryOperatorType.Not, new UnaryOperator(UnaryOperatorType.IsNull, property));
            }
        }

        /// <summary>The clause a criteria piece stands for, or null where it is no single clause.</summary>
        internal static ClauseNode FromCriteria(CriteriaOperator criteria)
        {
            bool not = false;
            var unary = criteria as UnaryOperator;
            if (unary != null && unary.OperatorType == UnaryOperatorType.Not)
            {
                not = true;
                criteria = unary.Operand;
                unary = criteria as UnaryOperator;
            }
            if (unary != null && unary.OperatorType == UnaryOperatorType.IsNull && unary.Operand is OperandProperty)
                return new ClauseNode((OperandProperty)unary.Operand, not ? ClauseType.IsNotNull : ClauseType.IsNull, new CriteriaOperator[0]);
            var binary = criteria as BinaryOperator;
            if (binary != null && binary.LeftOperand is OperandProperty)
            {
                ClauseType type;
                switch (binary.OperatorType)
                {
                    case BinaryOperatorType.Equal: type = not ? ClauseType.DoesNotEqual : ClauseType.Equals; break;
                    case BinaryOperatorType.NotEqual: type = not ? ClauseType.Equals : ClauseType.DoesNotEqual; break;
                    case BinaryOperatorType.Like: type = not ? ClauseType.NotLike : ClauseType.Like; break;
                    case BinaryOperatorType.Greater: type = ClauseType.Greater; break;
                    case BinaryOperatorType.GreaterOrEqual: type = ClauseType.GreaterOrEqual; break;
                    case BinaryOperatorType.Less: type = ClauseType.Less; break;
                    case BinaryOperatorType.LessOrEqual: type = ClauseType.LessOrEqual; break;
                    default: return null;
                }
                if (not && type != ClauseType.DoesNotEqual && type != ClauseType.Equals && type != ClauseType.NotLike)
                    return null;
                return new ClauseNode((OperandProperty)binary.LeftOperand, type, new[] { binary.RightOperand });
            }
            var function = criteria as FunctionOperator;
            if (function != null && function.Operands.Count == 2 && function.Operands[0] is OperandProperty)
            {
                ClauseType type;
                if (function.OperatorType == FunctionOperatorType.Contains)
                    type = not ? ClauseType.DoesNotContain : ClauseType.Contains;
                else if (!not && function.OperatorType == FunctionOperatorType.StartsWith)
                    type = ClauseType.BeginsWith;
                else if (!not && function.OperatorType == FunctionOperatorType.EndsWith)
                    type = ClauseType.EndsWith;
                else
                    return null;
                return new ClauseNode((OperandProperty)function.Operands[0], type, new[] { function.Operands[1] });
            }
            var between = criteria as BetweenOperator;
            if (between != null && between.TestExpression is OperandProperty)
                return new ClauseNode((OperandProperty)between.TestExpression, not ? ClauseType.NotBetween : ClauseType.Between,
                                      new[] { between.BeginExpression, between.EndExpression });
            return null;
        }
    }

    public class ShowValueEditorEventArgs : RoutedEventArgs
    {
        public ShowValueEditorEventArgs(ClauseNode currentNode, FrameworkElement editor)
        {
            CurrentNode = currentNode;
        }

        public ClauseNode CurrentNode { get; private set; }
    }

    public delegate void ShowValueEditorEventHandler(object sender, ShowValueEditorEventArgs e);

    /// <summary>Hosts the value editor of one clause operand; CommitEditor writes its value into the clause.</summary>
    public class InplaceFilterEditor : ContentControl
    {
        private readonly FilterControl _owner;
        private readonly ClauseNode _node;
        private readonly int _operandIndex;
        private readonly Type _valueType;

        internal InplaceFilterEditor(FilterControl owner, ClauseNode node, int operandIndex, FilterColumn column)
        {
            _owner = owner;
            _node = node;
            _operandIndex = operandIndex;
            _valueType = column == null ? null : column.ColumnType;
            var editor = column != null && column.EditSettings != null ? column.EditSettings.CreateEditor() : new TextEdit();
            var operand = operandIndex < node.AdditionalOperands.Count ? node.AdditionalOperands[operandIndex] as OperandValue : null;
            SetEditorValue(editor, operand == null ? null : operand.Value);
            editor.MinWidth = 80;
            Content = editor;
            PreviewGotKeyboardFocus += (sender, e) =>
            {
                var combo = editor as ComboBoxEdit;
                if (combo != null)
                    combo.EditMode = EditMode.InplaceActive;
                _owner.RaiseBeforeShowValueEditor(_node, editor);
            };
            LostKeyboardFocus += (sender, e) =>
            {
                if (!IsKeyboardFocusWithin)
                    CommitEditor(true);
            };
        }

        public bool IsEditorVisible
        {
            get { return Content is FrameworkElement && ((FrameworkElement)Content).Visibility == Visibility.Visible; }
        }

        /// <summary>Writes the editor's value into the clause; closeEditor leaves in-place editing.</summary>
        public void CommitEditor(bool closeEditor)
        {
            var editor = Content as FrameworkElement;
            if (editor == null)
                return;
            while (_node.AdditionalOperands.Count <= _operandIndex)
                _node.AdditionalOperands.Add(new OperandValue(null));
            _node.AdditionalOperands[_operandIndex] = new OperandValue(ConvertValue(GetEditorValue(editor)));
            var combo = editor as ComboBoxEdit;
            if (closeEditor && combo != null)
            {
                combo.EditMode = EditMode.InplaceInactive;
                combo.ClosePopup();
            }
            _owner.OnClausesChanged();
        }

        private object ConvertValue(object value)
        {
            var text = value as string;
            if (text == null || _valueType == null || _valueType == typeof(string) || text.StartsWith("?"))
                return value;
            try
            {
                return TypeDescriptor.GetConverter(_valueType).ConvertFromString(null, CultureInfo.CurrentCulture, text);
            }
            catch (Exception)
            {
                return value;
            }
        }

        private static object GetEditorValue(FrameworkElement editor)
        {
            if (editor is ComboBoxEdit)
            {
                var combo = (ComboBoxEdit)editor;
                return combo.EditValue ?? (string.IsNullOrEmpty(combo.Text) ? null : combo.Text);
            }
            if (editor is TextEdit)
                return ((TextEdit)editor).EditValue ?? ((TextEdit)editor).Text;
            if (editor is DateEdit)
                return ((DateEdit)editor).SelectedDate;
            return null;
        }

        private static void SetEditorValue(FrameworkElement editor, object value)
        {
            if (editor is ComboBoxEdit)
                ((ComboBoxEdit)editor).EditValue = value;
            else if (editor is TextEdit)
                ((TextEdit)editor).EditValue = value;
            else if (editor is DateEdit)
                ((DateEdit)editor).SelectedDate = value as DateTime?;
        }
    }

    /// <summary>Edits a filter as rows of clauses joined by And; ApplyFilter hands it to the SourceControl grid.</summary>
    public class FilterControl : ContentControl
    {
        public static readonly DependencyProperty FilterCriteriaProperty = DependencyProperty.Register(
            "FilterCriteria", typeof(CriteriaOperator), typeof(FilterControl),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                                          (d, e) => ((FilterControl)d).OnFilterCriteriaChanged()));

        public static readonly DependencyProperty SourceControlProperty = DependencyProperty.Register(
            "SourceControl", typeof(object), typeof(FilterControl),
            new PropertyMetadata(null, (d, e) => ((FilterControl)d).OnSourceControlChanged(e.OldValue as DataControlBase)));

        private readonly List<ClauseNode> _clauses = new List<ClauseNode>();
        private readonly StackPanel _rows = new StackPanel();
        private IEnumerable<FilterColumn> _filterColumns;
        private bool _columnsFromSource = true;
        private bool _applying;

        public FilterControl()
        {
            var add = new Button { Content = "+", HorizontalAlignment = HorizontalAlignment.Left, Margin = new Thickness(2) };
            add.Click += (sender, e) => AddClause();
            var panel = new DockPanel();
            DockPanel.SetDock(add, Dock.Bottom);
            panel.Children.Add(add);
            panel.Children.Add(_rows);
            Content = panel;
        }

        public CriteriaOperator FilterCriteria
        {
            get { return (CriteriaOperator)GetValue(FilterCriteriaProperty); }
            set { SetValue(FilterCriteriaProperty, value); }
        }

        /// <summary>The criteria the clauses now shown stand for.</summary>
        public CriteriaOperator ActualFilterCriteria { get; private set; }

        public object SourceControl
        {
            get { return GetValue(SourceControlProperty); }
            set { SetValue(SourceControlProperty, value); }
        }

        public IEnumerable<FilterColumn> FilterColumns
        {
            get { return _filterColumns; }
            set
            {
                _filterColumns = value;
                _columnsFromSource = false;
                RebuildRows();
            }
        }

        /// <summary>Raised when a clause's value editor is entered.</summary>
        public event ShowValueEditorEventHandler BeforeShowValueEditor;

        /// <summary>The operation a new clause on the field starts with.</summary>
        protected virtual ClauseType GetDefaultOperation(string fieldName)
        {
            var column = FindColumn(fieldName);
            return column != null && column.ColumnType == typeof(string) ? ClauseType.BeginsWith : ClauseType.Equals;
        }

        public void ApplyFilter()
        {
            _applying = true;
            FilterCriteria = ActualFilterCriteria;
            _applying = false;
            var grid = SourceControl as DataControlBase;
            if (grid != null)
                grid.FilterCriteria = ActualFilterCriteria;
        }

        internal void RaiseBeforeShowValueEditor(ClauseNode node, FrameworkElement editor)
        {
            var handler = BeforeShowValueEditor;
            if (handler != null)
                handler(this, new ShowValueEditorEventArgs(node, editor));
        }

        internal void OnClausesChanged()
        {
            var parts = _clauses.Select(c => c.ToCriteria()).ToArray();
            ActualFilterCriteria = parts.Length == 0 ? null : parts.Length == 1 ? parts[0] : new GroupOperator(GroupOperatorType.And, parts);
        }

        private FilterColumn FindColumn(string fieldName)
        {
            return (_filterColumns ?? Enumerable.Empty<FilterColumn>()).FirstOrDefault(c => c.FieldName == fieldName);
        }

        private void OnSourceControlChanged(DataControlBase oldGrid)
        {
            if (oldGrid != null)
                oldGrid.AutoGeneratedColumns -= OnSourceColumnsGenerated;
            var grid = SourceControl as DataControlBase;
            if (grid != null)
                grid.AutoGeneratedColumns += OnSourceColumnsGenerated;
            OnSourceColumnsGenerated(this, null);
        }

        private void OnSourceColumnsGenerated(object sender, RoutedEventArgs e)
        {
            var grid = SourceControl as DataControlBase;
            if (grid == null || !_columnsFromSource)
                return;
            var first = grid.Rows == null ? null : grid.Rows.Cast<object>().FirstOrDefault();
            var properties = first == null ? null : TypeDescriptor.GetProperties(first);
            _filterColumns = grid.Columns.Select(c =>
            {
                var property = properties == null || c.FieldName == null ? null : properties.Find(c.FieldName, false);
                return new FilterColumn { FieldName = c.FieldName, ColumnCaption = c.Header ?? c.FieldName, ColumnType = property == null ? typeof(string) : property.PropertyType };
            }).ToList();
            RebuildRows();
        }

        private void OnFilterCriteriaChanged()
        {
            if (_applying)
                return;
            _clauses.Clear();
            var criteria = FilterCriteria;
            var group = criteria as GroupOperator;
            var parts = ReferenceEquals(criteria, null) ? new CriteriaOperator[0]
                        : group != null && group.OperatorType == GroupOperatorType.And ? group.Operands.ToArray() : new[] { criteria };
            var nodes = parts.Select(ClauseNode.FromCriteria).ToList();
            if (nodes.All(n => n != null))
                _clauses.AddRange(nodes);
            ActualFilterCriteria = criteria;
            RebuildRows();
        }

        private void AddClause()
        {
            var column = (_filterColumns ?? Enumerable.Empty<FilterColumn>()).FirstOrDefault();
            if (column == null)
                return;
            _clauses.Add(new ClauseNode(new OperandProperty(column.FieldName), GetDefaultOperation(column.FieldName), new CriteriaOperator[0]));
            OnClausesChanged();
            RebuildRows();
        }

        private void RebuildRows()
        {
            _rows.Children.Clear();
            foreach (var clause in _clauses)
                _rows.Children.Add(CreateRow(clause));
        }

        private FrameworkElement CreateRow(ClauseNode clause)
        {
            var row = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(2) };
            clause.VisualNode = row;
            var columns = (_filterColumns ?? Enumerable.Empty<FilterColumn>()).ToList();
            var column = columns.FirstOrDefault(c => c.FieldName == clause.FirstOperand.PropertyName);

            var remove = new Button { Content = "x", Margin = new Thickness(0, 0, 4, 0) };
            remove.Click += (sender, e) =>
            {
                _clauses.Remove(clause);
                OnClausesChanged();
                RebuildRows();
            };
            row.Children.Add(remove);

            var fields = new ComboBox { ItemsSource = columns, SelectedItem = column, MinWidth = 100 };
            fields.SelectionChanged += (sender, e) =>
            {
                var chosen = fields.SelectedItem as FilterColumn;
                if (chosen == null || chosen == column)
                    return;
                clause.FirstOperand = new OperandProperty(chosen.FieldName);
                if (!chosen.IsValidClause(clause.Operation))
                    clause.Operation = GetDefaultOperation(chosen.FieldName);
                OnClausesChanged();
                Dispatcher.BeginInvoke(new Action(RebuildRows));
            };
            row.Children.Add(fields);

            var operations = Enum.GetValues(typeof(ClauseType)).Cast<ClauseType>().Where(t => column == null || column.IsValidClause(t)).ToList();
            var operation = new ComboBox { ItemsSource = operations, SelectedItem = clause.Operation, MinWidth = 90, Margin = new Thickness(4, 0, 4, 0) };
            operation.SelectionChanged += (sender, e) =>
            {
                if (operation.SelectedItem == null || (ClauseType)operation.SelectedItem == clause.Operation)
                    return;
                clause.Operation = (ClauseType)operation.SelectedItem;
                OnClausesChanged();
                Dispatcher.BeginInvoke(new Action(RebuildRows));
            };
            row.Children.Add(operation);

            for (int i = 0; i < ClauseNode.ValueCount(clause.Operation); i++)
                row.Children.Add(new InplaceFilterEditor(this, clause, i, column));
            return row;
        }
    }
}
