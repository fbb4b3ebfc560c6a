// Stand-in for DevExpress.Xpf.Grid (DevExpress WPF grid and tree list, not served): GridControl/TreeListControl hold
// the data, columns, filter and grouping; their View (TableView/TreeListView) is a plain WPF DataGrid that shows the
// rows. Filtering evaluates the criteria per row (with CustomRowFilter), custom sorting raises CustomColumnSort, and
// unbound columns take their values from CustomUnboundColumnData. Rows added to a BindingList source show on its
// ListChanged. Tree lists show every node, each child indented under its parent (TreeListView.ChildNodesPath).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using DevExpress.Data;
using DevExpress.Data.Filtering;
using DevExpress.Data.Filtering.Helpers;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Core.Native;

namespace DevExpress.Xpf.Grid
{
    public enum GridMenuType
    {
        Column,
        RowCell
    }

    public class GridMenuEventArgs : RoutedEventArgs
    {
        public GridMenuEventArgs(GridMenuType menuType)
        {
            MenuType = menuType;
            Customizations = new BarManagerActionCollection();
        }

        public GridMenuType MenuType { get; private set; }

        public BarManagerActionCollection Customizations { get; private set; }
    }

    public delegate void GridMenuEventHandler(object sender, GridMenuEventArgs e);

    public class RowFilterEventArgs : EventArgs
    {
        public RowFilterEventArgs(int listSourceRowIndex, bool visible)
        {
            ListSourceRowIndex = listSourceRowIndex;
            Visible = visible;
        }

        public int ListSourceRowIndex { get; private set; }

        public bool Visible { get; set; }

        public bool Handled { get; set; }
    }

    public delegate void RowFilterEventHandler(object sender, RowFilterEventArgs e);

    public class CustomColumnSortEventArgs : EventArgs
    {
        public GridColumn Column { get; internal set; }

        public int ListSourceRowIndex1 { get; internal set; }

        public int ListSourceRowIndex2 { get; internal set; }

        public object Value1 { get; internal set; }

        public object Value2 { get; internal set; }

        public int Result { get; set; }

        public bool Handled { get; set; }
    }

    public delegate void CustomColumnSortEventHandler(object sender, CustomColumnSortEventArgs e);

    public class GridColumnDataEventArgs : EventArgs
    {
        private readonly DataControlBase _grid;

        internal GridColumnDataEventArgs(DataControlBase grid, GridColumn column, int listSourceRowIndex, bool isGetData)
        {
            _grid = grid;
            Column = column;
            ListSourceRowIndex = listSourceRowIndex;
            IsGetData = isGetData;
        }

        public GridColumn Column { get; private set; }

        public int ListSourceRowIndex { get; private set; }

        public bool IsGetData { get; private set; }

        public object Value { get; set; }

        /// <summary>The named field of this row in the data source.</summary>
        public object GetListSourceFieldValue(string fieldName)
        {
            return _grid.GetListSourceFieldValue(ListSourceRowIndex, fieldName);
        }
    }

    public delegate void GridColumnDataEventHandler(object sender, GridColumnDataEventArgs e);

    public class BaseColumn : DependencyObject
    {
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register(
            "Header", typeof(object), typeof(BaseColumn), new PropertyMetadata(null));

        public static readonly DependencyProperty HeaderToolTipProperty = DependencyProperty.Register(
            "HeaderToolTip", typeof(object), typeof(BaseColumn), new PropertyMetadata(null));

        public static readonly DependencyProperty HeaderTemplateProperty = DependencyProperty.Register(
            "HeaderTemplate", typeof(DataTemplate), typeof(BaseColumn), new PropertyMetadata(null));

        public static readonly DependencyProperty FieldNameProperty = DependencyProperty.Register(
            "FieldName", typeof(string), typeof(BaseColumn), new PropertyMetadata(null));

        public object Header
        {
            get { return GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        public object HeaderToolTip
        {
            get { return GetValue(HeaderToolTipProperty); }
            set { SetValue(HeaderToolTipProperty, value); }
        }

        public DataTemplate HeaderTemplate
        {
            get { return (DataTemplate)GetValue(HeaderTemplateProperty); }
            set { SetValue(HeaderTemplateProperty, value); }
        }

        public string FieldName
        {
            get { return (string)GetValue(FieldNameProperty); }
            set { SetValue(FieldNameProperty, value); }
        }
    }

    public class GridColumn : BaseColumn
    {
        public static readonly DependencyProperty GroupIndexProperty = DependencyProperty.Register(
            "GroupIndex", typeof(int), typeof(GridColumn),
            new PropertyMetadata(-1, (d, e) => { var owner = ((GridColumn)d).Owner; if (owner != null) owner.UpdateGrouping(); }));

        public static readonly DependencyProperty SortModeProperty = DependencyProperty.Register(
            "SortMode", typeof(ColumnSortMode), typeof(GridColumn), new PropertyMetadata(ColumnSortMode.Default));

        public int GroupIndex
        {
            get { return (int)GetValue(GroupIndexProperty); }
            set { SetValue(GroupIndexProperty, value); }
        }

        public ColumnSortMode SortMode
        {
            get { return (ColumnSortMode)GetValue(SortModeProperty); }
            set { SetValue(SortModeProperty, value); }
        }

        internal DataControlBase Owner { get; set; }

        internal bool IsAutoGenerated { get; set; }
    }

    public class GridColumnCollection : ObservableCollection<GridColumn>
    {
    }

    /// <summary>The data part of a grid: source rows, columns, filter, sorting and grouping.</summary>
    public abstract class DataControlBase : ContentControl
    {
        public const int InvalidRowHandle = int.MinValue;

        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
            "ItemsSource", typeof(object), typeof(DataControlBase),
            new PropertyMetadata(null, (d, e) => ((DataControlBase)d).OnItemsSourceChanged()));

        public static readonly DependencyProperty ViewProperty = DependencyProperty.Register(
            "View", typeof(DataViewBase), typeof(DataControlBase),
            new PropertyMetadata(null, (d, e) => ((DataControlBase)d).OnViewChanged()));

        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register(
            "SelectedItem", typeof(object), typeof(DataControlBase),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                                          (d, e) => ((DataControlBase)d).OnSelectedItemChanged()));

        public static readonly DependencyProperty FilterCriteriaProperty = DependencyProperty.Register(
            "FilterCriteria", typeof(CriteriaOperator), typeof(DataControlBase),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                                          (d, e) => ((DataControlBase)d).OnFilterCriteriaChanged()));

        public static readonly DependencyProperty FilterStringProperty = DependencyProperty.Register(
            "FilterString", typeof(string), typeof(DataControlBase),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                                          (d, e) => ((DataControlBase)d).OnFilterStringChanged()));

        private IList _list = new object[0];
        private ListCollectionView _rows;
        private IBindingList _bindingList;
        private readonly Dictionary<object, int> _levels = new Dictionary<object, int>();
        private bool _syncingFilter;

        protected DataControlBase()
        {
            Columns = new GridColumnCollection();
            Columns.CollectionChanged += OnColumnsChanged;
        }

        public GridColumnCollection Columns { get; private set; }

        public object ItemsSource
        {
            get { return GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public DataViewBase View
        {
            get { return (DataViewBase)GetValue(ViewProperty); }
            set { SetValue(ViewProperty, value); }
        }

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        public CriteriaOperator FilterCriteria
        {
            get { return (CriteriaOperator)GetValue(FilterCriteriaProperty); }
            set { SetValue(FilterCriteriaProperty, value); }
        }

        public string FilterString
        {
            get { return (string)GetValue(FilterStringProperty); }
            set { SetValue(FilterStringProperty, value); }
        }

        /// <summary>Raised per row while filtering; Handled makes its Visible the row's result.</summary>
        public event RowFilterEventHandler CustomRowFilter;

        /// <summary>Raised per comparison when a column with SortMode Custom sorts.</summary>
        public event CustomColumnSortEventHandler CustomColumnSort;

        /// <summary>Raised for the cells of columns whose field the rows lack.</summary>
        public event GridColumnDataEventHandler CustomUnboundColumnData;

        /// <summary>Raised after columns were made from the rows' fields.</summary>
        public event RoutedEventHandler AutoGeneratedColumns;

        internal ICollectionView Rows
        {
            get { return _rows; }
        }

        public object GetRowByListIndex(int listSourceRowIndex)
        {
            return listSourceRowIndex >= 0 && listSourceRowIndex < _list.Count ? _list[listSourceRowIndex] : null;
        }

        /// <summary>Rows are handled by their visible position.</summary>
        public int GetRowHandleByVisibleIndex(int visibleIndex)
        {
            return _rows != null && visibleIndex >= 0 && visibleIndex < _rows.Count ? visibleIndex : InvalidRowHandle;
        }

        public void ClearGrouping()
        {
            foreach (var column in Columns)
                column.GroupIndex = -1;
        }

        internal object GetListSourceFieldValue(int listSourceRowIndex, string fieldName)
        {
            var row = GetRowByListIndex(listSourceRowIndex);
            if (row == null || fieldName == null)
                return null;
            var property = TypeDescriptor.GetProperties(row).Find(fieldName, false);
            var value = property == null ? null : property.GetValue(row);
            return value is DBNull ? null : value;
        }

        internal object GetCellValue(object row, GridColumn column)
        {
            var property = row == null || column.FieldName == null ? null : TypeDescriptor.GetProperties(row).Find(column.FieldName, false);
            if (property != null)
                return property.GetValue(row);
            var args = new GridColumnDataEventArgs(this, column, _list.IndexOf(row), true);
            var handler = CustomUnboundColumnData;
            if (handler != null)
                handler(this, args);
            return args.Value;
        }

        private PropertyDescriptorCollection GetItemProperties()
        {
            var typed = _list as ITypedList;
            if (typed != null)
                return typed.GetItemProperties(null);
            if (_list.Count > 0 && _list[0] != null)
                return TypeDescriptor.GetProperties(_list[0]);
            var itemType = _list.GetType().GetInterfaces().Concat(new[] { _list.GetType() })
                                .Where(t => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(IEnumerable<>))
                                .Select(t => t.GetGenericArguments()[0]).FirstOrDefault();
            return itemType == null ? PropertyDescriptorCollection.Empty : TypeDescriptor.GetProperties(itemType);
        }

        internal void OnItemsSourceChanged()
        {
            var source = ItemsSource;
            var listSource = source as IListSource;
            if (listSource != null)
                source = listSource.GetList();
            // A BindingList tells of its added and removed rows by ListChanged alone, which the row view does not hear.
            if (_bindingList != null)
                _bindingList.ListChanged -= OnListChanged;
            _bindingList = source as IBindingList;
            if (_bindingList != null)
                _bindingList.ListChanged += OnListChanged;
            _list = source as IList ?? (source is IEnumerable ? ((IEnumerable)source).Cast<object>().ToList() : (IList)new object[0]);
            _levels.Clear();
            var tree = View as TreeListView;
            if (tree != null && !string.IsNullOrEmpty(tree.ChildNodesPath))
                _list = AddNodes(_list, 0, tree.ChildNodesPath, new List<object>());
            _rows = new ListCollectionView(_list);
            if (Columns.All(c => c.IsAutoGenerated))
                GenerateColumns();
            // Rows that arrive later (a feedback source loading) give the fields an empty list could not.
            ((INotifyCollectionChanged)_rows).CollectionChanged += (sender, e) =>
            {
                if (Columns.Count == 0 && _list.Count > 0)
                    GenerateColumns();
            };
            ApplyFilter();
            UpdateGrouping();
            if (View != null)
                View.ItemsSource = _rows;
            RebuildViewColumns();
        }

        private void OnListChanged(object sender, ListChangedEventArgs e)
        {
            _rows.Refresh();
        }

        /// <summary>Lists the nodes depth first, each followed by the children its ChildNodesPath field holds.</summary>
        private IList AddNodes(IEnumerable nodes, int level, string childNodesPath, List<object> all)
        {
            foreach (var node in nodes)
            {
                all.Add(node);
                _levels[node] = level;
                var property = TypeDescriptor.GetProperties(node).Find(childNodesPath, false);
                var children = property == null ? null : property.GetValue(node) as IEnumerable;
                if (children != null)
                    AddNodes(children, level + 1, childNodesPath, all);
            }
            return all;
        }

        private void GenerateColumns()
        {
            Columns.CollectionChanged -= OnColumnsChanged;
            Columns.Clear();
            foreach (PropertyDescriptor property in GetItemProperties())
            {
                if (property.IsBrowsable && !(View is TreeListView && property.Name == ((TreeListView)View).ChildNodesPath))
                    Columns.Add(new GridColumn { FieldName = property.Name, IsAutoGenerated = true, Owner = this });
            }
            Columns.CollectionChanged += OnColumnsChanged;
            RebuildViewColumns();
            var handler = AutoGeneratedColumns;
            if (handler != null)
                handler(this, new RoutedEventArgs());
        }

        private void OnColumnsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (var column in Columns)
                column.Owner = this;
            RebuildViewColumns();
            UpdateGrouping();
        }

        private void OnViewChanged()
        {
            var view = View;
            Content = view;
            if (view == null)
                return;
            view.Grid = this;
            view.ItemsSource = _rows;
            RebuildViewColumns();
        }

        private void OnSelectedItemChanged()
        {
            if (View != null && !Equals(View.SelectedItem, SelectedItem))
                View.SelectedItem = SelectedItem;
        }

        internal void OnViewSelectionChanged(object selected)
        {
            if (!Equals(SelectedItem, selected))
                SelectedItem = selected;
        }

        private void OnFilterCriteriaChanged()
        {
            if (!_syncingFilter)
            {
                _syncingFilter = true;
                FilterString = ReferenceEquals(FilterCriteria, null) ? null : FilterCriteria.ToString();
                _syncingFilter = false;
            }
            ApplyFilter();
        }

        private void OnFilterStringChanged()
        {
            if (_syncingFilter)
                return;
            _syncingFilter = true;
            FilterCriteria = CriteriaOperator.Parse(FilterString);
            _syncingFilter = false;
            ApplyFilter();
        }

        private void ApplyFilter()
        {
            if (_rows == null)
                return;
            var criteria = FilterCriteria;
            if (ReferenceEquals(criteria, null) && CustomRowFilter == null)
                _rows.Filter = null;
            else
                _rows.Filter = row => IsRowVisible(row, criteria);
        }

        private bool IsRowVisible(object row, CriteriaOperator criteria)
        {
            bool visible = true;
            if (!ReferenceEquals(criteria, null))
            {
                try
                {
                    visible = new ExpressionEvaluator(TypeDescriptor.GetProperties(row), criteria, false).Fit(row);
                }
                catch (Exception)
                {
                    visible = true;
                }
            }
            var handler = CustomRowFilter;
            if (handler == null)
                return visible;
            var args = new RowFilterEventArgs(_list.IndexOf(row), visible);
            handler(this, args);
            return args.Handled ? args.Visible : visible;
        }

        internal void UpdateGrouping()
        {
            if (_rows == null)
                return;
            _rows.GroupDescriptions.Clear();
            foreach (var column in Columns.Where(c => c.GroupIndex >= 0).OrderBy(c => c.GroupIndex))
                _rows.GroupDescriptions.Add(new PropertyGroupDescription(column.FieldName));
        }

        /// <summary>Sorts by a column with SortMode Custom through CustomColumnSort.</summary>
        internal void SortCustom(GridColumn column, ListSortDirection direction)
        {
            if (_rows == null)
                return;
            _rows.CustomSort = new CustomColumnComparer(this, column, direction);
        }

        private class CustomColumnComparer : IComparer
        {
            private readonly DataControlBase _grid;
            private readonly GridColumn _column;
            private readonly int _sign;

            public CustomColumnComparer(DataControlBase grid, GridColumn column, ListSortDirection direction)
            {
                _grid = grid;
                _column = column;
                _sign = direction == ListSortDirection.Ascending ? 1 : -1;
            }

            public int Compare(object x, object y)
            {
                var args = new CustomColumnSortEventArgs
                {
                    Column = _column,
                    ListSourceRowIndex1 = _grid._list.IndexOf(x),
                    ListSourceRowIndex2 = _grid._list.IndexOf(y),
                    Value1 = _grid.GetCellValue(x, _column),
                    Value2 = _grid.GetCellValue(y, _column)
                };
                var handler = _grid.CustomColumnSort;
                if (handler != null)
                    handler(_grid, args);
                int result = args.Handled ? args.Result : Comparer.Default.Compare(args.Value1, args.Value2);
                return result * _sign;
            }
        }

        private void RebuildViewColumns()
        {
            var view = View;
            if (view == null)
                return;
            view.Columns.Clear();
            var properties = GetItemProperties();
            // Tree nodes may be of several types: their cells read each node's own field by name.
            foreach (var column in Columns)
                view.Columns.Add(CreateViewColumn(column, column.FieldName == null || _levels.Count > 0 ? null : properties.Find(column.FieldName, false)));
        }

        private DataGridColumn CreateViewColumn(GridColumn column, PropertyDescriptor property)
        {
            DataGridColumn viewColumn;
            if (property != null)
            {
                viewColumn = new DataGridTextColumn { Binding = new Binding { Path = new PropertyPath("(0)", property), Mode = BindingMode.OneWay } };
                viewColumn.SortMemberPath = property.Name;
            }
            else
            {
                var cell = new FrameworkElementFactory(typeof(ContentPresenter));
                cell.SetBinding(ContentPresenter.ContentProperty, new Binding { Converter = new CellValueConverter(this, column) });
                viewColumn = new DataGridTemplateColumn { CellTemplate = new DataTemplate { VisualTree = cell } };
            }
            BindingOperations.SetBinding(viewColumn, DataGridColumn.HeaderProperty,
                                         new Binding("Header") { Source = column, TargetNullValue = column.FieldName });
            BindingOperations.SetBinding(viewColumn, DataGridColumn.HeaderTemplateProperty, new Binding("HeaderTemplate") { Source = column });
            var headerStyle = new Style(typeof(DataGridColumnHeader));
            headerStyle.Setters.Add(new Setter(ToolTipProperty, new Binding("HeaderToolTip") { Source = column }));
            viewColumn.HeaderStyle = headerStyle;
            View.ColumnOwners[viewColumn] = column;
            return viewColumn;
        }

        private class CellValueConverter : IValueConverter
        {
            private readonly DataControlBase _grid;
            private readonly GridColumn _column;

            public CellValueConverter(DataControlBase grid, GridColumn column)
            {
                _grid = grid;
                _column = column;
            }

            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                var cellValue = _grid.GetCellValue(value, _column);
                var image = cellValue as ImageSource;
                var shown = image != null ? new System.Windows.Controls.Image { Source = image, Stretch = Stretch.None } : cellValue;
                int level;
                if (value == null || !_grid._levels.TryGetValue(value, out level) || _grid.Columns.IndexOf(_column) != 0)
                    return shown;
                return new ContentControl { Content = shown, Margin = new Thickness(level * 16, 0, 0, 0), Focusable = false };
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return Binding.DoNothing;
            }
        }
    }

    public class GridControl : DataControlBase
    {
    }

    public class TreeListControl : DataControlBase
    {
    }

    /// <summary>The visible part of a grid: a read-only WPF DataGrid of the grid's rows.</summary>
    public abstract class DataViewBase : DataGrid
    {
        public static readonly DependencyProperty FocusedRowHandleProperty = DependencyProperty.Register(
            "FocusedRowHandle", typeof(int), typeof(DataViewBase),
            new FrameworkPropertyMetadata(DataControlBase.InvalidRowHandle, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                                          (d, e) => ((DataViewBase)d).OnFocusedRowHandleChanged()));

        public static readonly DependencyProperty AutoWidthProperty = DependencyProperty.Register(
            "AutoWidth", typeof(bool), typeof(DataViewBase),
            new PropertyMetadata(false, (d, e) => ((DataViewBase)d).ColumnWidth = (bool)e.NewValue ? new DataGridLength(1, DataGridLengthUnitType.Star) : DataGridLength.Auto));

        internal readonly Dictionary<DataGridColumn, GridColumn> ColumnOwners = new Dictionary<DataGridColumn, GridColumn>();
        private bool _syncingFocus;

        protected DataViewBase()
        {
            AutoGenerateColumns = false;
            IsReadOnly = true;
            CanUserAddRows = false;
            SelectionMode = DataGridSelectionMode.Single;
            GroupStyle.Add(System.Windows.Controls.GroupStyle.Default);
            Sorting += OnSorting;
        }

        public DataControlBase Grid { get; internal set; }

        public int FocusedRowHandle
        {
            get { return (int)GetValue(FocusedRowHandleProperty); }
            set { SetValue(FocusedRowHandleProperty, value); }
        }

        public bool AutoWidth
        {
            get { return (bool)GetValue(AutoWidthProperty); }
            set { SetValue(AutoWidthProperty, value); }
        }

        /// <summary>Index of the first row in view (rows scroll one item at a time).</summary>
        public int TopRowIndex
        {
            get
            {
                var scroller = ScrollViewer;
                return scroller == null ? 0 : (int)scroller.VerticalOffset;
            }
            set
            {
                var scroller = ScrollViewer;
                if (scroller != null)
                    scroller.ScrollToVerticalOffset(value);
                else if (value >= 0 && value < Items.Count)
                    ScrollIntoView(Items[value]);
            }
        }

        /// <summary>Raised before the grid's context menu opens; its customizations then run on the menu.</summary>
        public event GridMenuEventHandler ShowGridMenu;

        private ScrollViewer ScrollViewer
        {
            get
            {
                if (VisualTreeHelper.GetChildrenCount(this) == 0)
                    return null;
                return LayoutHelper.FindElementByType((FrameworkElement)VisualTreeHelper.GetChild(this, 0), typeof(ScrollViewer)) as ScrollViewer;
            }
        }

        /// <summary>The handle of the row under the mouse, or InvalidRowHandle.</summary>
        public int GetRowHandleByMouseEventArgs(MouseEventArgs e)
        {
            var row = LayoutHelper.FindParentObject<DataGridRow>(e.OriginalSource as DependencyObject);
            return row == null ? DataControlBase.InvalidRowHandle : row.GetIndex();
        }

        public void BestFitColumns()
        {
            foreach (var column in Columns)
            {
                column.Width = 0;
                column.Width = DataGridLength.Auto;
            }
        }

        private void OnFocusedRowHandleChanged()
        {
            if (_syncingFocus)
                return;
            _syncingFocus = true;
            int handle = FocusedRowHandle;
            SelectedIndex = handle >= 0 && handle < Items.Count ? handle : -1;
            _syncingFocus = false;
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            if (!_syncingFocus)
            {
                _syncingFocus = true;
                FocusedRowHandle = SelectedIndex < 0 ? DataControlBase.InvalidRowHandle : SelectedIndex;
                _syncingFocus = false;
            }
            if (Grid != null)
                Grid.OnViewSelectionChanged(SelectedItem);
        }

        private void OnSorting(object sender, DataGridSortingEventArgs e)
        {
            GridColumn column;
            if (Grid == null || !ColumnOwners.TryGetValue(e.Column, out column) || column.SortMode != DevExpress.Data.ColumnSortMode.Custom)
                return;
            e.Handled = true;
            var direction = e.Column.SortDirection == ListSortDirection.Ascending ? ListSortDirection.Descending : ListSortDirection.Ascending;
            foreach (var other in Columns)
                other.SortDirection = null;
            e.Column.SortDirection = direction;
            Grid.SortCustom(column, direction);
        }

        protected override void OnContextMenuOpening(ContextMenuEventArgs e)
        {
            base.OnContextMenuOpening(e);
            var source = e.OriginalSource as DependencyObject;
            var type = LayoutHelper.FindParentObject<DataGridColumnHeader>(source) != null ? GridMenuType.Column : GridMenuType.RowCell;
            var args = new GridMenuEventArgs(type);
            var handler = ShowGridMenu;
            if (handler != null)
                handler(this, args);
            if (ContextMenu != null)
            {
                foreach (var action in args.Customizations)
                    action.Execute(ContextMenu);
            }
        }
    }

    public class TableView : DataViewBase
    {
    }

    public class TreeListView : DataViewBase
    {
        public static readonly DependencyProperty ChildNodesPathProperty = DependencyProperty.Register(
            "ChildNodesPath", typeof(string), typeof(TreeListView),
            new PropertyMetadata(null, (d, e) => { var grid = ((TreeListView)d).Grid; if (grid != null) grid.OnItemsSourceChanged(); }));

        /// <summary>The field of each node that holds its child nodes.</summary>
        public string ChildNodesPath
        {
            get { return (string)GetValue(ChildNodesPathProperty); }
            set { SetValue(ChildNodesPathProperty, value); }
        }
    }
}
