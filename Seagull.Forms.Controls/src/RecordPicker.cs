/*
 * A user control that binds a DevExpress grid to the first table of a DataSet built from a
 * RecordSet and keeps the grid's row selection in step with a text box that holds a selection
 * string. Grid selection changes and text edits each record a millisecond time and start
 * selectionTimer. timer_Tick applies whichever side changed once 200 ms have passed, using
 * SelectedRecordsParser to convert between ranges and text, then raises RecordSelectionChanged.
 * The updatingSelection flag silences the handlers while the control writes to the grid or text
 * box itself. In Quantity mode an unbound "Quantity" column shows copy counts stored in
 * _quantities, keyed by data-source row index, and mouse and key handlers provide toggle clicks,
 * drag selection and auto-scroll.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Repository;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;
using Seagull.Data;
using Seagull.Data.Formatting;
using Seagull.Forms.Controls.Properties;

namespace Seagull.Forms.Controls
{
	public class RecordPicker : UserControl, IRecordPicker, IPersistentViewControl
	{
		/// <summary>
		/// Orders the [row index, copies] pairs from GetSelectedRowIndexes by their first element,
		/// so the selection string follows data-source order and not the order in which the grid
		/// reports selected rows.
		/// </summary>
		public class RowIndexComparer : IComparer
		{
			public int Compare(object x, object y)
			{
				int[] xPair = (int[])x;
				int[] yPair = (int[])y;
				return xPair[0].CompareTo(yPair[0]);
			}
		}

		/// <summary>
		/// Single allows one focused row. Extended and Toggle turn on the grid's multi-select, and
		/// Toggle also makes mouse-down and Space flip a row's selection through the handlers
		/// below.
		/// </summary>
		public enum SelectionModeEnum
		{
			Single,
			Extended,
			Toggle
		}

		/// <summary>
		/// Checkbox switches the grid to its check-box selector column. Quantity adds an unbound
		/// spin-edit column whose values live in _quantities. Both raise Single mode to Extended.
		/// </summary>
		public enum SelectionColumnEnum
		{
			None,
			Checkbox,
			Quantity
		}

		private SelectionModeEnum _selectionMode;

		private SelectionColumnEnum _selectionColumn;

		/// <summary>
		/// Set only by the SelectionMode and SelectionColumn setters. InitializeColumns reads it to
		/// decide whether to add or remove the Quantity column.
		/// </summary>
		private bool _showQuantityColumn;

		private GridColumn _columnQuantity;

		/// <summary>
		/// Raised while the control writes the grid selection or the text box itself. The
		/// FocusedRowChanged, SelectionChanged and TextChanged handlers then return early, so a
		/// change is not fed back to the side it came from.
		/// </summary>
		private bool updatingSelection;

		/// <summary>
		/// Milliseconds (ticks divided by 10000) of the last grid selection change. Zero means no
		/// grid change is waiting for the timer.
		/// </summary>
		private long _lastGridSelectionTime;

		/// <summary>
		/// Millisecond stamp of the last user edit in the text box. timer_Tick applies the text
		/// once the edit is older than _updateInterval and then resets this to zero.
		/// </summary>
		private long _lastTextChange;

		/// <summary>
		/// Debounce delay in milliseconds. Because selectionTimer ticks every 50 ms, a change is
		/// applied about 200 to 250 ms after the last edit.
		/// </summary>
		private long _updateInterval = 200L;

		/// <summary>
		/// Set after a plain toggle click so MouseMove applies the same select or unselect to each
		/// row the pointer passes over. Mouse up, mouse leave and each new press clear it.
		/// </summary>
		private bool _dragSelect;

		/// <summary>
		/// Column under the last left mouse press. The sort menu handlers sort by this column.
		/// </summary>
		private GridColumn _columnHit;

		/// <summary>
		/// Direction used by scrollTimer_Tick during a drag: true scrolls up, false scrolls down.
		/// </summary>
		private bool _scrollUp;

		private bool _showFilterPanel;

		private List<RecordPickerColumnInfo> _columnInfo;

		/// <summary>
		/// Copy count per data-source row index, not per grid row handle, so counts stay attached
		/// to records under sorting and grouping. A row with no entry shows 0 in the column and
		/// counts as one copy in GetSelectedRowIndexes.
		/// </summary>
		private Dictionary<int, int> _quantities = new Dictionary<int, int>();

		/// <summary>
		/// Row handle under the last left press. int.MinValue means no row has been recorded.
		/// </summary>
		private int _mouseDownClickedRowHandle = int.MinValue;

		/// <summary>
		/// Whether a drag adds rows to the selection (true) or removes them (false). After a toggle
		/// click it takes the clicked row's new state.
		/// </summary>
		private bool _selectRow = true;

		/// <summary>
		/// Start row for a Shift-click range. int.MinValue means no anchor is set, and the next
		/// Shift-click takes the row that was focused before the click.
		/// </summary>
		private int _anchorRowHandle = int.MinValue;

		private bool _autoGenerateColumns = true;

		private bool _allowFilterPanelVisibilityChange = true;

		private bool _allowFindPanelVisibilityChange = true;

		private bool _showFindPanel = true;

		private string _sortByColumn = string.Empty;

		private string _groupByColumn = string.Empty;

		private bool _enterMoveNextControl = true;

		private IContainer components;

		private TableLayoutPanel tableLayoutPanel_base;

		private DataEntryGridControl gridControl;

		private DataEntryGridView gridView;

		private TableLayoutPanel tableLayoutPanelSelectedRows;

		private TextBox textBoxRowsSelected;

		private Label labelRowsSelected;

		private Timer selectionTimer;

		private Timer scrollTimer;

		private ToolTip toolTipSelectedRecords;

		/// <summary>
		/// Public field behind RecordSet. Assigning it directly skips the DataSource rebuild and
		/// column setup that the property performs.
		/// </summary>
		public RecordSet _recordSet;

		/// <summary>
		/// The property setters run after InitializeComponent because they write into gridView. The
		/// SelectionMode setter also clears the selection and rebuilds columns, and Columns = null
		/// runs InitializeColumns with no column info.
		/// </summary>
		public RecordPicker()
		{
			InitializeComponent();
			InDesignMode = false;
			textBoxRowsSelected.Validating += textBoxRowsSelected_Validating;
			gridView.CustomUnboundColumnData += gridView_CustomUnboundColumnData;
			ViewSettingId = string.Empty;
			AutoGenerateColumns = true;
			SelectionMode = SelectionModeEnum.Toggle;
			ShowDataNavigator = true;
			AllowFilterPanelVisibilityChange = true;
			AllowColumnMoving = true;
			ShowRowNumbers = true;
			FieldsInUse = null;
			SetSelectRecordsLeftAndRightMargins = 0;
			toolTipSelectedRecords.SetToolTip(textBoxRowsSelected, Resources.SelectedRecordsExample);
			Columns = null;
		}

		public string ViewSettingId { get; set; }

		/// <summary>
		/// Binds the grid to the first table of the set by its name. Source and member are cleared
		/// first so the grid lets go of the old table. If binding throws, the grid's columns are
		/// cleared and the exception is not passed on. The getter returns null when nothing is
		/// bound.
		/// </summary>
		public DataSet DataSource
		{
			get
			{
				return (DataSet)gridControl.DataSource;
			}
			set
			{
				gridControl.DataSource = null;
				gridControl.DataMember = null;
				try
				{
					gridControl.DataSource = value;
					if (value != null && value.Tables.Count > 0)
					{
						gridControl.DataMember = value.Tables[0].TableName;
					}
				}
				catch (Exception)
				{
					gridView.Columns.Clear();
				}
			}
		}

		public bool ResizeColumnsToFit
		{
			get
			{
				return gridView.OptionsView.ColumnAutoWidth;
			}
			set
			{
				gridView.OptionsView.ColumnAutoWidth = value;
			}
		}

		/// <summary>
		/// Setting this while a RecordSet is present adds columns at once for any fields not yet in
		/// the column list.
		/// </summary>
		public bool AutoGenerateColumns
		{
			get
			{
				return _autoGenerateColumns;
			}
			set
			{
				_autoGenerateColumns = value;
				AddColumnsForNewFields();
			}
		}

		public bool AllowColumnMoving
		{
			get
			{
				return gridView.OptionsCustomization.AllowColumnMoving;
			}
			set
			{
				gridView.OptionsCustomization.AllowColumnMoving = value;
			}
		}

		public bool AllowColumnResizing
		{
			get
			{
				return gridView.OptionsCustomization.AllowColumnResizing;
			}
			set
			{
				gridView.OptionsCustomization.AllowColumnResizing = value;
			}
		}

		public bool AllowFilterPanelVisibilityChange
		{
			get
			{
				return _allowFilterPanelVisibilityChange;
			}
			set
			{
				_allowFilterPanelVisibilityChange = value;
			}
		}

		public bool AllowFindPanelVisibilityChange
		{
			get
			{
				return _allowFindPanelVisibilityChange;
			}
			set
			{
				_allowFindPanelVisibilityChange = value;
			}
		}

		public bool AllowGrouping
		{
			get
			{
				return gridView.OptionsCustomization.AllowGroup;
			}
			set
			{
				gridView.OptionsCustomization.AllowGroup = value;
			}
		}

		/// <summary>
		/// Single turns off multi-select and drops any selection column, because check boxes and
		/// counts need several rows. Every change rebuilds the columns, clears the selection and
		/// quantities, and rewrites the text box from the empty selection.
		/// </summary>
		public SelectionModeEnum SelectionMode
		{
			get
			{
				return _selectionMode;
			}
			set
			{
				_selectionMode = value;
				switch (_selectionMode)
				{
				case SelectionModeEnum.Single:
					gridView.OptionsSelection.MultiSelect = false;
					gridView.OptionsSelection.MultiSelectMode = GridMultiSelectMode.RowSelect;
					_showQuantityColumn = false;
					if (_selectionColumn != SelectionColumnEnum.None)
					{
						_selectionColumn = SelectionColumnEnum.None;
					}
					break;
				case SelectionModeEnum.Extended:
				case SelectionModeEnum.Toggle:
					gridView.OptionsSelection.MultiSelect = true;
					break;
				}
				InitializeColumns();
				ClearSelection();
				UpdateRecordSelection();
			}
		}

		/// <summary>
		/// Checkbox and Quantity both need multi-select, so Single is raised to Extended here. The
		/// field is set directly instead of through SelectionMode, so the current selection is
		/// kept. None only resets the select mode and leaves MultiSelect unchanged.
		/// </summary>
		public SelectionColumnEnum SelectionColumn
		{
			get
			{
				return _selectionColumn;
			}
			set
			{
				_selectionColumn = value;
				switch (_selectionColumn)
				{
				case SelectionColumnEnum.None:
					gridView.OptionsSelection.MultiSelectMode = GridMultiSelectMode.RowSelect;
					_showQuantityColumn = false;
					break;
				case SelectionColumnEnum.Checkbox:
					gridView.OptionsSelection.MultiSelect = true;
					gridView.OptionsSelection.MultiSelectMode = GridMultiSelectMode.CheckBoxRowSelect;
					_showQuantityColumn = false;
					if (_selectionMode == SelectionModeEnum.Single)
					{
						_selectionMode = SelectionModeEnum.Extended;
					}
					break;
				case SelectionColumnEnum.Quantity:
					gridView.OptionsSelection.MultiSelect = true;
					gridView.OptionsSelection.MultiSelectMode = GridMultiSelectMode.RowSelect;
					_showQuantityColumn = true;
					if (_selectionMode == SelectionModeEnum.Single)
					{
						_selectionMode = SelectionModeEnum.Extended;
					}
					break;
				}
				InitializeColumns();
				UpdateRecordSelection();
			}
		}

		public bool AllowSorting
		{
			get
			{
				return gridView.OptionsCustomization.AllowSort;
			}
			set
			{
				gridView.OptionsCustomization.AllowSort = value;
			}
		}

		public bool HighlightEvenRows
		{
			get
			{
				return gridView.OptionsView.EnableAppearanceEvenRow;
			}
			set
			{
				gridView.OptionsView.EnableAppearanceEvenRow = value;
			}
		}

		public bool HighlightOddRows
		{
			get
			{
				return gridView.OptionsView.EnableAppearanceOddRow;
			}
			set
			{
				gridView.OptionsView.EnableAppearanceOddRow = value;
			}
		}

		public bool ShowAutoFilterRow
		{
			get
			{
				return gridView.OptionsView.ShowAutoFilterRow;
			}
			set
			{
				gridView.OptionsView.ShowAutoFilterRow = value;
			}
		}

		public bool ShowColumnHeaders
		{
			get
			{
				return gridView.OptionsView.ShowColumnHeaders;
			}
			set
			{
				gridView.OptionsView.ShowColumnHeaders = value;
			}
		}

		public bool ShowDataNavigator
		{
			get
			{
				return gridControl.UseEmbeddedNavigator;
			}
			set
			{
				gridControl.UseEmbeddedNavigator = value;
			}
		}

		/// <summary>
		/// Only stored. It takes effect through InitializeFilterPanelSettings, on load or on layout
		/// restore, when AllowFilterPanelVisibilityChange is false.
		/// </summary>
		public bool ShowFilterPanel
		{
			get
			{
				return _showFilterPanel;
			}
			set
			{
				_showFilterPanel = value;
			}
		}

		/// <summary>
		/// Only stored. OnLoad and InitializeFindPanelSettings read it to show or hide the find
		/// panel.
		/// </summary>
		public bool ShowFindPanel
		{
			get
			{
				return _showFindPanel;
			}
			set
			{
				_showFindPanel = value;
			}
		}

		/// <summary>
		/// The panel is shown only if grouping is allowed. For example, true with AllowGrouping
		/// false stores false.
		/// </summary>
		public bool ShowGroupPanel
		{
			get
			{
				return gridView.OptionsView.ShowGroupPanel;
			}
			set
			{
				gridView.OptionsView.ShowGroupPanel = (value ? AllowGrouping : value);
			}
		}

		public bool ShowRecordSelection
		{
			get
			{
				return textBoxRowsSelected.Visible;
			}
			set
			{
				textBoxRowsSelected.Visible = value;
				labelRowsSelected.Visible = value;
			}
		}

		/// <summary>
		/// Turning this on hooks the indicator draw handler that prints row numbers and starts the
		/// indicator at 30 pixels. CalculateIndicatorRowWidth later widens it as numbers grow.
		/// Turning it off unhooks the handler and passes -1 as the width.
		/// </summary>
		public bool ShowRowNumbers
		{
			get
			{
				return gridView.OptionsView.ShowIndicator;
			}
			set
			{
				if (value)
				{
					gridView.IndicatorWidth = 30;
					gridView.CustomDrawRowIndicator += gridView_CustomDrawRowIndicator;
				}
				else
				{
					gridView.IndicatorWidth = -1;
					gridView.CustomDrawRowIndicator -= gridView_CustomDrawRowIndicator;
				}
				gridView.OptionsView.ShowIndicator = value;
			}
		}

		/// <summary>
		/// Only stored. InitializeColumns applies it through RecordPickerHelper on the next column
		/// rebuild.
		/// </summary>
		public string SortByColumn
		{
			get
			{
				return _sortByColumn;
			}
			set
			{
				_sortByColumn = value;
			}
		}

		/// <summary>
		/// Only stored, like SortByColumn. It is applied on the next InitializeColumns call.
		/// </summary>
		public string GroupByColumn
		{
			get
			{
				return _groupByColumn;
			}
			set
			{
				_groupByColumn = value;
			}
		}

		/// <summary>
		/// Assigning a list reapplies column properties, the Quantity column, and the sort and
		/// group settings in one step.
		/// </summary>
		public List<RecordPickerColumnInfo> Columns
		{
			get
			{
				return _columnInfo;
			}
			set
			{
				_columnInfo = value;
				InitializeColumns();
			}
		}

		public GridColumnCollection GridColumns => gridView.Columns;

		/// <summary>
		/// The getter reads the header font. A null value falls back to Tahoma 8.25, and the same
		/// font is copied to each grid region and to the embedded navigator when one exists.
		/// </summary>
		public override Font Font
		{
			get
			{
				return gridView.Appearance.HeaderPanel.Font;
			}
			set
			{
				if (value == null)
				{
					value = new Font("Tahoma", 8.25f);
				}
				base.Font = value;
				gridView.Appearance.FilterPanel.Font = value;
				gridView.Appearance.GroupRow.Font = value;
				gridView.Appearance.GroupPanel.Font = value;
				gridView.Appearance.HeaderPanel.Font = value;
				gridView.Appearance.Row.Font = value;
				if (gridControl.EmbeddedNavigator != null)
				{
					gridControl.EmbeddedNavigator.Appearance.Font = value;
				}
			}
		}

		public List<string> FieldsInUse
		{
			get
			{
				return gridView.FieldsInUse;
			}
			set
			{
				gridView.FieldsInUse = value;
			}
		}

		/// <summary>
		/// Negative values are ignored. A valid value sets both the left and right margins and
		/// keeps top and bottom. The getter reports the left margin only.
		/// </summary>
		public int SetSelectRecordsLeftAndRightMargins
		{
			get
			{
				return tableLayoutPanelSelectedRows.Margin.Left;
			}
			set
			{
				if (value >= 0)
				{
					Padding margin = tableLayoutPanelSelectedRows.Margin;
					tableLayoutPanelSelectedRows.Margin = new Padding(value, margin.Top, value, margin.Bottom);
				}
			}
		}

		/// <summary>
		/// The flag is also passed to FocusController for the selection text box.
		/// </summary>
		public bool EnterMoveNextControl
		{
			get
			{
				return _enterMoveNextControl;
			}
			set
			{
				_enterMoveNextControl = value;
				FocusController.EnableTreatEnterKeyAsTab(textBoxRowsSelected, value);
			}
		}

		public bool ShowOnlyUsedColumns { get; set; }

		public void ShowAllColumns()
		{
			gridView.ShowAllColumns();
		}

		/// <summary>
		/// Only hides unused columns. When ShowOnlyUsedColumns is false nothing changes, and
		/// ShowAllColumns brings hidden columns back.
		/// </summary>
		public void UpdateColumnVisibility()
		{
			if (ShowOnlyUsedColumns)
			{
				gridView.ShowOnlyUsedColumns();
			}
		}

		/// <summary>
		/// The layout is stored under regPath, a backslash and ViewSettingId. Nothing is saved when
		/// the id is empty.
		/// </summary>
		public void SaveLayoutToRegistry(string regPath)
		{
			if (!string.IsNullOrEmpty(ViewSettingId))
			{
				gridView.SaveLayoutToRegistry(regPath + '\\' + ViewSettingId);
			}
		}

		/// <summary>
		/// Restoring a layout can overwrite the grid's option flags, so the behaviour settings are
		/// read first and written back after the restore. The auto-filter row flag is written back
		/// only when users may not change filter visibility. Find and filter panel options are then
		/// recomputed from this control's fields.
		/// </summary>
		public void RestoreLayoutFromRegistry(string regPath)
		{
			if (!string.IsNullOrEmpty(ViewSettingId))
			{
				bool allowColumnMoving = AllowColumnMoving;
				bool allowColumnResizing = AllowColumnResizing;
				bool allowGrouping = AllowGrouping;
				bool allowSorting = AllowSorting;
				bool showAutoFilterRow = ShowAutoFilterRow;
				bool highlightEvenRows = HighlightEvenRows;
				bool highlightOddRows = HighlightOddRows;
				gridView.RestoreLayoutFromRegistry(regPath + '\\' + ViewSettingId);
				AllowColumnMoving = allowColumnMoving;
				AllowColumnResizing = allowColumnResizing;
				AllowGrouping = allowGrouping;
				AllowSorting = allowSorting;
				HighlightEvenRows = highlightEvenRows;
				HighlightOddRows = highlightOddRows;
				InitializeFindPanelSettings();
				InitializeFilterPanelSettings();
				if (!_allowFilterPanelVisibilityChange)
				{
					ShowAutoFilterRow = showAutoFilterRow;
					if (_showFindPanel)
					{
						gridView.ShowFindPanel();
					}
					else
					{
						gridView.HideFindPanel();
					}
				}
			}
		}

		private bool IsMultiSelect => _selectionMode != SelectionModeEnum.Single;

		/// <summary>
		/// OnLoad checks for subscribers to decide whether the grid shows a refresh menu item, so
		/// handlers must be attached before the control loads.
		/// </summary>
		public event EventHandler RefreshDataEvent;

		private void RemoveQuantityColumn()
		{
			GridColumn gridColumn = gridView.Columns.ColumnByFieldName("Quantity");
			if (gridColumn != null)
			{
				gridView.Columns.Remove(gridColumn);
			}
		}

		/// <summary>
		/// Runs after any change to the column info, selection column or data. Each rebuild applies
		/// the column properties first, then adds or removes the Quantity column, then the sort and
		/// group settings.
		/// </summary>
		private void InitializeColumns()
		{
			RecordPickerHelper.ApplyColumnPropertiesToGridView(_columnInfo, gridView);
			if (!_showQuantityColumn)
			{
				RemoveQuantityColumn();
			}
			else
			{
				AddQuantityColumn();
			}
			RecordPickerHelper.ApplySortByColumnToGridView(_sortByColumn, gridView);
			RecordPickerHelper.ApplyGroupByColumnToGridView(_groupByColumn, gridView);
		}

		/// <summary>
		/// Does nothing when auto generation is off or no RecordSet is set. Otherwise the helper
		/// extends _columnInfo from the record set and the columns are rebuilt.
		/// </summary>
		private void AddColumnsForNewFields()
		{
			if (AutoGenerateColumns && RecordSet != null)
			{
				RecordPickerHelper.AddColumnsForNewFields(_columnInfo, RecordSet);
				InitializeColumns();
			}
		}

		/// <summary>
		/// Each stored quantity is set to zero and its row refreshed before the dictionary is
		/// emptied, so visible Quantity cells redraw as 0. The text box is emptied as well.
		/// </summary>
		private void ClearSelection()
		{
			gridView.ClearSelection();
			for (int i = 0; i < _quantities.Count; i++)
			{
				KeyValuePair<int, int> keyValuePair = _quantities.ElementAt(i);
				_quantities[keyValuePair.Key] = 0;
				int rowHandle = gridView.GetRowHandle(keyValuePair.Key);
				gridView.RefreshRow(rowHandle);
			}
			_quantities.Clear();
			textBoxRowsSelected.Text = string.Empty;
		}

		/// <summary>
		/// Returns null, not an empty list, when no visible column has a field name.
		/// </summary>
		private List<string> GetVisibleDataFields()
		{
			List<string> list = null;
			foreach (GridColumn column in gridView.Columns)
			{
				if (column.Visible && !string.IsNullOrEmpty(column.FieldName))
				{
					if (list == null)
					{
						list = new List<string>();
					}
					list.Add(column.FieldName);
				}
			}
			return list;
		}

		public void FireSelectionChangedEvent()
		{
			this.RecordSelectionChanged?.Invoke(this, new EventArgs());
		}

		/// <summary>
		/// If users may toggle the find panel, it is allowed but hidden at start. Otherwise
		/// ShowFindPanel decides whether it is always visible or disabled.
		/// </summary>
		private void InitializeFindPanelSettings()
		{
			if (_allowFindPanelVisibilityChange)
			{
				gridView.OptionsFind.AllowFindPanel = true;
				gridView.OptionsFind.AlwaysVisible = false;
			}
			else if (_showFindPanel)
			{
				gridView.OptionsFind.AllowFindPanel = true;
				gridView.OptionsFind.AlwaysVisible = true;
			}
			else
			{
				gridView.OptionsFind.AllowFindPanel = false;
				gridView.OptionsFind.AlwaysVisible = false;
			}
		}

		/// <summary>
		/// If users may toggle filtering, it is allowed with the default panel mode. Otherwise the
		/// auto-filter row menu item is hidden and ShowFilterPanel either keeps the panel always
		/// shown or turns filtering off.
		/// </summary>
		private void InitializeFilterPanelSettings()
		{
			if (_allowFilterPanelVisibilityChange)
			{
				gridView.OptionsCustomization.AllowFilter = true;
				gridView.OptionsView.ShowFilterPanelMode = ShowFilterPanelMode.Default;
				gridView.OptionsMenu.ShowAutoFilterRowItem = true;
			}
			else
			{
				gridView.OptionsMenu.ShowAutoFilterRowItem = false;
				if (_showFilterPanel)
				{
					gridView.OptionsCustomization.AllowFilter = true;
					gridView.OptionsView.ShowFilterPanelMode = ShowFilterPanelMode.ShowAlways;
				}
				else
				{
					gridView.OptionsCustomization.AllowFilter = false;
					gridView.OptionsView.ShowFilterPanelMode = ShowFilterPanelMode.Never;
				}
			}
		}

		/// <summary>
		/// Returns one [data-source row index, copies] pair per selected row, sorted by index. Rows
		/// with no stored quantity count as one copy. For example, handles that map to indexes 4
		/// and 1, with _quantities {4:3}, give [[1,1],[4,3]].
		/// </summary>
		private int[][] GetSelectedRowIndexes()
		{
			int[] selectedRows = gridView.GetSelectedRows();
			if (selectedRows.Length <= 0)
			{
				return new int[0][];
			}
			int[][] rowIndexes = new int[selectedRows.Length][];
			if (selectedRows.Length > 0)
			{
				for (int i = 0; i < selectedRows.Length; i++)
				{
					if (selectedRows[i] != -2147483646)
					{
						int dataSourceRowIndex = gridView.GetDataSourceRowIndex(selectedRows[i]);
						if (!_quantities.TryGetValue(dataSourceRowIndex, out var value))
						{
							value = 1;
						}
						rowIndexes[i] = new int[2] { dataSourceRowIndex, value };
					}
				}
			}
			Array.Sort(rowIndexes, new RowIndexComparer());
			return rowIndexes;
		}

		/// <summary>
		/// Finds the largest data-source index among rows now laid out and sizes the indicator by
		/// digit count: below 10 gives 30 px, below 100 gives 40, below 1000 gives 50, below 10000
		/// gives 60, and anything larger gives 70. For example, indexes up to 254 give 50. The
		/// width is written only when it changes.
		/// </summary>
		private void CalculateIndicatorRowWidth()
		{
			if (!ShowRowNumbers)
			{
				return;
			}
			int maxNumber = 0;
			GridViewInfo gridViewInfo = gridView.GetViewInfo() as GridViewInfo;
			for (int i = 0; i < gridViewInfo.RowsInfo.Count; i++)
			{
				int dataSourceRowIndex = gridView.GetDataSourceRowIndex(gridViewInfo.RowsInfo[i].RowHandle);
				if (dataSourceRowIndex > maxNumber)
				{
					maxNumber = dataSourceRowIndex;
				}
			}
			int indicatorWidth = 70;
			if (maxNumber < 10)
			{
				indicatorWidth = 30;
			}
			else if (maxNumber < 100)
			{
				indicatorWidth = 40;
			}
			else if (maxNumber < 1000)
			{
				indicatorWidth = 50;
			}
			else if (maxNumber < 10000)
			{
				indicatorWidth = 60;
			}
			if (gridView.IndicatorWidth != indicatorWidth)
			{
				gridView.IndicatorWidth = indicatorWidth;
			}
		}

		/// <summary>
		/// Parses the text box against the table's row count, allowing copy counts only in Quantity
		/// mode. A null result, or more than one range in Single mode, is invalid: a message box
		/// appears only when showErrors is set, and false is returned with the grid unchanged. Also
		/// returns false when no data is bound.
		/// </summary>
		private bool UpdateGridSelection(bool showErrors)
		{
			if (DataSource == null)
			{
				return false;
			}
			new SelectedRecordsParser();
			List<SelectedRecordsParser.RecordRangeData> selectedRecordsArray = SelectedRecordsParser.GetSelectedRecordsArray(textBoxRowsSelected.Text, DataSource.Tables[0].Rows.Count, _selectionColumn == SelectionColumnEnum.Quantity);
			bool invalidSelection = false;
			if (selectedRecordsArray == null)
			{
				invalidSelection = true;
			}
			if (!invalidSelection && !IsMultiSelect && selectedRecordsArray.Count > 1)
			{
				invalidSelection = true;
			}
			if (invalidSelection)
			{
				if (showErrors)
				{
					MessageBox.Show(Resources.InvalidRecordSelection, Resources.BarTenderErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Hand);
				}
				return false;
			}
			// Raised so the focus and selection events set off below do not rewrite the text box
			// partway through.
			updatingSelection = true;
			if (selectedRecordsArray.Count == 0)
			{
				ClearSelection();
			}
			else if (!IsMultiSelect)
			{
				// In Single mode the start row of the only range is focused rather than selected,
				// because focus is the selection there.
				gridView.FocusedRowHandle = gridView.GetRowHandle(selectedRecordsArray[0].StartIndex);
			}
			else
			{
				gridView.ClearSelection();
				foreach (SelectedRecordsParser.RecordRangeData item in selectedRecordsArray)
				{
					// A range that covers every row uses SelectAll. For example, with 10 rows the
					// range 0..9 takes this path.
					if (item.StartIndex == 0 && item.EndIndex == DataSource.Tables[0].Rows.Count - 1)
					{
						gridView.SelectAll();
					}
					else
					{
						for (int j = item.StartIndex; j <= item.EndIndex; j++)
						{
							gridView.SelectRow(gridView.GetRowHandle(j));
						}
					}
					// Each row in the range gets the range's copy count, keyed by data-source
					// index, and its Quantity cell is redrawn.
					if (_selectionColumn == SelectionColumnEnum.Quantity)
					{
						int copies = item.Copies;
						for (int i = item.StartIndex; i <= item.EndIndex; i++)
						{
							_quantities[i] = copies;
							int rowHandle = gridView.GetRowHandle(i);
							gridView.RefreshRowCell(rowHandle, _columnQuantity);
						}
					}
				}
			}
			// Drops counts for rows that ended up unselected before the flag is cleared.
			ValidateQuantityDictionary();
			updatingSelection = false;
			return true;
		}

		/// <summary>
		/// ForceInitialize runs first so the grid's columns exist before the lookup. The column is
		/// an unbound integer column whose values come from gridView_CustomUnboundColumnData. Its
		/// spin editor starts at 1, and the column is fixed at the left and cannot be moved or
		/// hidden.
		/// </summary>
		private void AddQuantityColumn()
		{
			gridControl.ForceInitialize();
			// InitializeColumns runs again on each setting change; the column already added is reused, not added twice.
			_columnQuantity = gridView.Columns.ColumnByFieldName("Quantity") ?? gridView.Columns.AddField("Quantity");
			_columnQuantity.Caption = Resources.Quantity;
			_columnQuantity.VisibleIndex = 0;
			_columnQuantity.UnboundType = UnboundColumnType.Integer;
			_columnQuantity.DisplayFormat.FormatType = FormatType.Numeric;
			RepositoryItemSpinEdit repositoryItemSpinEdit = new RepositoryItemSpinEdit();
			repositoryItemSpinEdit.Appearance.TextOptions.HAlignment = HorzAlignment.Center;
			repositoryItemSpinEdit.MinValue = 1m;
			repositoryItemSpinEdit.MaxValue = new decimal(-1, -1, -1, isNegative: false, 0);
			// Editing a count raises these events. Each of them rewrites the text box and raises
			// RecordSelectionChanged.
			repositoryItemSpinEdit.ValueChanged += spinEdit_ValueChanged;
			repositoryItemSpinEdit.Spin += spinEdit_Spin;
			repositoryItemSpinEdit.EditMask = "d";
			_columnQuantity.ColumnEdit = repositoryItemSpinEdit;
			_columnQuantity.AppearanceCell.TextOptions.HAlignment = HorzAlignment.Center;
			_columnQuantity.Visible = true;
			_columnQuantity.Fixed = FixedStyle.Left;
			_columnQuantity.OptionsColumn.AllowMove = false;
			_columnQuantity.OptionsColumn.AllowShowHide = false;
		}

		/// <summary>
		/// Builds the selection string from the sorted pairs and the row count. It is written with
		/// updatingSelection raised so TextChanged does not schedule parsing it back into the grid.
		/// </summary>
		private void UpdateRecordSelection()
		{
			if (DataSource != null)
			{
				int[][] egments = GetSelectedRowIndexes();
				string selectedRecordsString = SelectedRecordsParser.GetSelectedRecordsString(egments, DataSource.Tables[0].Rows.Count);
				updatingSelection = true;
				textBoxRowsSelected.Text = selectedRecordsString;
				updatingSelection = false;
			}
		}

		private void ClearQuantityCount(int index)
		{
			_quantities.Remove(index);
		}

		/// <summary>
		/// Only adds a default of 1. An existing count is kept.
		/// </summary>
		private void UpdateQuantityCount(int index)
		{
			if (!_quantities.ContainsKey(index))
			{
				_quantities[index] = 1;
			}
		}

		/// <summary>
		/// Keys of unselected rows are collected first and removed afterwards, because a dictionary
		/// cannot change while it is enumerated. Each removed row is refreshed so its cell shows 0.
		/// </summary>
		private void ValidateQuantityDictionary()
		{
			int[] selectedRows = gridView.GetSelectedRows().Select(h => gridView.GetDataSourceRowIndex(h)).ToArray();
			List<int> list = new List<int>();
			foreach (KeyValuePair<int, int> quantity in _quantities)
			{
				if (!selectedRows.Contains(quantity.Key))
				{
					list.Add(quantity.Key);
				}
			}
			foreach (int item in list)
			{
				_quantities.Remove(item);
				int rowHandle = gridView.GetRowHandle(item);
				gridView.RefreshRow(rowHandle);
			}
		}

		/// <summary>
		/// Rebuilds _quantities from the current selection. Existing counts carry over, and newly
		/// selected rows get 1 and are redrawn. Entries left in the old dictionary belong to rows
		/// no longer selected and are redrawn so they show 0.
		/// </summary>
		private void SyncQuantityDictionary()
		{
			int[] selectedRows = gridView.GetSelectedRows();
			Dictionary<int, int> quantities = _quantities;
			_quantities = new Dictionary<int, int>();
			for (int i = 0; i < selectedRows.Length; i++)
			{
				int dataSourceRowIndex = gridView.GetDataSourceRowIndex(selectedRows[i]);
				if (quantities.TryGetValue(dataSourceRowIndex, out var value))
				{
					_quantities[dataSourceRowIndex] = value;
					quantities.Remove(dataSourceRowIndex);
					continue;
				}
				_quantities[dataSourceRowIndex] = 1;
				gridView.RefreshRow(selectedRows[i]);
			}
			foreach (KeyValuePair<int, int> item in quantities)
			{
				int rowHandle = gridView.GetRowHandle(item.Key);
				gridView.RefreshRow(rowHandle);
			}
		}

		/// <summary>
		/// Moves focus by visible index rather than row handle, so the step follows the on-screen
		/// order under sorting and grouping.
		/// </summary>
		private void MovePrev()
		{
			int visibleIndex = gridView.GetVisibleIndex(gridView.FocusedRowHandle);
			int prevVisibleRow = gridView.GetPrevVisibleRow(visibleIndex);
			int visibleRowHandle = gridView.GetVisibleRowHandle(prevVisibleRow);
			gridView.FocusedRowHandle = visibleRowHandle;
		}

		private void MoveNext()
		{
			int visibleIndex = gridView.GetVisibleIndex(gridView.FocusedRowHandle);
			int nextVisibleRow = gridView.GetNextVisibleRow(visibleIndex);
			int visibleRowHandle = gridView.GetVisibleRowHandle(nextVisibleRow);
			gridView.FocusedRowHandle = visibleRowHandle;
		}

		private void ToggleGroupRow(int rowHandle)
		{
			if (gridView.GetRowExpanded(rowHandle))
			{
				gridView.CollapseGroupRow(rowHandle);
			}
			else
			{
				gridView.ExpandGroupRow(rowHandle);
			}
		}

		/// <summary>
		/// The previously focused row is saved before focus moves, because Shift-click uses it as
		/// the anchor when none is set, or -1 if no row was focused. A click in the Quantity column
		/// selects the row and opens the editor. A plain click flips the row, drops the anchor, and
		/// arms drag selection with the clicked row's new state, so dragging repeats the same
		/// action.
		/// </summary>
		private void ProcessToggleAction(GridHitInfo hitInfo)
		{
			int focusedRowHandle = gridView.FocusedRowHandle;
			gridView.FocusedRowHandle = hitInfo.RowHandle;
			gridView.FocusedColumn = hitInfo.Column;
			if (hitInfo.Column != null && hitInfo.Column.FieldName == "Quantity")
			{
				gridView.SelectRow(hitInfo.RowHandle);
				gridView.ShowEditor();
			}
			else if (Control.ModifierKeys == Keys.Shift)
			{
				if (_anchorRowHandle == int.MinValue)
				{
					_anchorRowHandle = ((focusedRowHandle != int.MinValue) ? focusedRowHandle : (-1));
				}
				gridView.SelectRange(_anchorRowHandle, hitInfo.RowHandle);
			}
			else
			{
				if (gridView.IsRowSelected(hitInfo.RowHandle))
				{
					gridView.UnselectRow(hitInfo.RowHandle);
				}
				else
				{
					gridView.SelectRow(hitInfo.RowHandle);
				}
				_anchorRowHandle = int.MinValue;
				_selectRow = gridView.IsRowSelected(_mouseDownClickedRowHandle);
				_dragSelect = true;
			}
			UpdateRecordSelection();
		}

		/// <summary>
		/// Records the hit row and column and resets drag state on every left press. On group rows,
		/// the expand button toggles the group, and row or indicator clicks are swallowed so the
		/// group is not selected. In Toggle mode, data-row clicks go to ProcessToggleAction and are
		/// marked handled so the grid's own selection logic does not run. A row hit with handle
		/// -2147483646 focuses that cell and opens its editor.
		/// </summary>
		private void MouseDownLeft(object sender, MouseEventArgs e)
		{
			GridHitInfo gridHitInfo = gridView.CalcHitInfo(e.Location);
			_mouseDownClickedRowHandle = gridHitInfo.RowHandle;
			_columnHit = gridHitInfo.Column;
			_dragSelect = false;
			_selectRow = true;
			if (gridHitInfo.InGroupRow)
			{
				switch (gridHitInfo.HitTest)
				{
				case GridHitTest.RowGroupButton:
					ToggleGroupRow(gridHitInfo.RowHandle);
					((DXMouseEventArgs)e).Handled = true;
					break;
				case GridHitTest.Row:
				case GridHitTest.RowIndicator:
					((DXMouseEventArgs)e).Handled = true;
					break;
				}
			}
			else if (gridHitInfo.InDataRow && _selectionMode == SelectionModeEnum.Toggle)
			{
				ProcessToggleAction(gridHitInfo);
				((DXMouseEventArgs)e).Handled = true;
			}
			else if (gridHitInfo.InRow && gridHitInfo.RowHandle == -2147483646)
			{
				gridView.FocusedRowHandle = gridHitInfo.RowHandle;
				gridView.FocusedColumn = gridHitInfo.Column;
				gridView.ShowEditor();
				((DXMouseEventArgs)e).Handled = true;
			}
		}

		/// <summary>
		/// On a group row, opens the menu for the grouped column at that row's level. On a data
		/// cell, opens its column's menu, except for the Quantity column, which gets the general
		/// menu. The column panel also gets the general menu.
		/// </summary>
		private void MouseDownRight(object sender, MouseEventArgs e)
		{
			GridHitInfo gridHitInfo = gridView.CalcHitInfo(e.Location);
			if (gridHitInfo.InGroupRow)
			{
				int rowLevel = gridView.GetRowLevel(gridHitInfo.RowHandle);
				RecordPickerHelper.ShowDataEntryGridViewColumnMenu(gridView, gridView.GroupedColumns[rowLevel], e.Location);
				((DXMouseEventArgs)e).Handled = true;
			}
			else if (gridHitInfo.InDataRow)
			{
				bool showColumnMenu = (gridHitInfo.InRowCell || gridHitInfo.HitTest == GridHitTest.CellButton) && gridHitInfo.Column != _columnQuantity;
				RecordPickerHelper.ShowDataEntryGridViewColumnMenu(gridView, showColumnMenu ? gridHitInfo.Column : null, e.Location);
				((DXMouseEventArgs)e).Handled = true;
			}
			else if (gridHitInfo.HitTest == GridHitTest.ColumnPanel)
			{
				RecordPickerHelper.ShowDataEntryGridViewColumnMenu(gridView, null, e.Location);
			}
		}

		/// <summary>
		/// Adding and deleting rows are turned off, and the find and filter panel settings are
		/// applied. The refresh menu item is wired only if RefreshDataEvent has subscribers at this
		/// point.
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			gridView.OptionsBehavior.AllowAddRows = DefaultBoolean.False;
			gridView.OptionsBehavior.AllowDeleteRows = DefaultBoolean.False;
			InitializeFindPanelSettings();
			if (_showFindPanel)
			{
				gridView.ShowFindPanel();
			}
			else
			{
				gridView.HideFindPanel();
			}
			InitializeFilterPanelSettings();
			if (RefreshDataEvent != null)
			{
				gridView.ShowRefreshMenuItem = true;
				gridView.RefreshDataEvent += gridView_RefreshDataEvent;
			}
			else
			{
				gridView.ShowRefreshMenuItem = false;
			}
			gridControl.ForceInitialize();
		}

		/// <summary>
		/// Supplies the Quantity column. A read returns the stored count, or 0 for a row with none.
		/// Writing null or 0 removes the count and unselects the row, so entering zero deselects
		/// it; any other value is stored as given.
		/// </summary>
		private void gridView_CustomUnboundColumnData(object sender, CustomColumnDataEventArgs e)
		{
			if (e.IsGetData)
			{
				int value = 0;
				if (_quantities.Count > 0)
				{
					_quantities.TryGetValue(e.ListSourceRowIndex, out value);
				}
				e.Value = value;
			}
			else if (e.IsSetData)
			{
				if (e.Value == null || (int)e.Value == 0)
				{
					_quantities.Remove(e.ListSourceRowIndex);
					int rowHandle = gridView.GetRowHandle(e.ListSourceRowIndex);
					gridView.UnselectRow(rowHandle);
				}
				else
				{
					_quantities[e.ListSourceRowIndex] = (int)e.Value;
				}
			}
		}

		/// <summary>
		/// The number shown is the data-source index plus one, so it stays with the record under
		/// sorting. Any indicator image is cleared so the number is drawn in its place.
		/// </summary>
		private void gridView_CustomDrawRowIndicator(object sender, RowIndicatorCustomDrawEventArgs e)
		{
			if (ShowRowNumbers)
			{
				int recordNumber = gridView.GetDataSourceRowIndex(e.RowHandle) + 1;
				if (recordNumber >= 0)
				{
					e.Info.DisplayText = recordNumber.ToString();
					if (e.Info.ImageIndex >= 0)
					{
						e.Info.ImageIndex = -1;
					}
				}
			}
		}

		/// <summary>
		/// In Single mode focus is the selection, so the text box is refreshed and the change event
		/// raised at once, without waiting for the timer.
		/// </summary>
		private void gridView_FocusedRowChanged(object sender, FocusedRowChangedEventArgs e)
		{
			if (updatingSelection)
			{
				return;
			}
			if (SelectionColumn == SelectionColumnEnum.Quantity)
			{
				if (!IsMultiSelect)
				{
					int dataSourceRowIndex = gridView.GetDataSourceRowIndex(e.PrevFocusedRowHandle);
					ClearQuantityCount(dataSourceRowIndex);
				}
				if (gridView.IsRowSelected(e.FocusedRowHandle))
				{
					UpdateQuantityCount(gridView.GetDataSourceRowIndex(e.FocusedRowHandle));
				}
			}
			if (!IsMultiSelect)
			{
				UpdateRecordSelection();
				FireSelectionChangedEvent();
			}
		}

		/// <summary>
		/// In Quantity mode, adding one row gives it a default count, removing one drops its count,
		/// and any other action rebuilds the dictionary from the whole selection. A Refresh action,
		/// such as SelectAll, rewrites the text box at once. Every path then records the time and
		/// starts the timer, so the text and the change event follow after the debounce.
		/// </summary>
		private void gridView_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (updatingSelection)
			{
				return;
			}
			if (SelectionColumn == SelectionColumnEnum.Quantity)
			{
				if (e.Action == CollectionChangeAction.Add)
				{
					int dataSourceRowIndex = gridView.GetDataSourceRowIndex(e.ControllerRow);
					UpdateQuantityCount(dataSourceRowIndex);
					gridView.RefreshRow(e.ControllerRow);
				}
				else if (e.Action == CollectionChangeAction.Remove)
				{
					int dataSourceRowIndex = gridView.GetDataSourceRowIndex(e.ControllerRow);
					ClearQuantityCount(dataSourceRowIndex);
					gridView.RefreshRow(e.ControllerRow);
				}
				else
				{
					SyncQuantityDictionary();
				}
			}
			if (e.Action == CollectionChangeAction.Refresh)
			{
				UpdateRecordSelection();
			}
			_lastGridSelectionTime = DateTime.Now.Ticks / 10000;
			if (!selectionTimer.Enabled)
			{
				selectionTimer.Start();
			}
		}

		private void gridControl_Load(object sender, EventArgs e)
		{
			CalculateIndicatorRowWidth();
		}

		private void gridView_TopRowChanged(object sender, EventArgs e)
		{
			CalculateIndicatorRowWidth();
		}

		private void gridControl_Resize(object sender, EventArgs e)
		{
			CalculateIndicatorRowWidth();
		}

		/// <summary>
		/// When the Quantity spin editor opens, the focused row gets a default count if it has
		/// none. An editor showing 0 is set to that count, so a newly opened row starts at 1.
		/// </summary>
		private void gridView_ShownEditor(object sender, EventArgs e)
		{
			if (gridView.ActiveEditor is SpinEdit)
			{
				SpinEdit spinEdit = gridView.ActiveEditor as SpinEdit;
				int rowHandle = gridView.FocusedRowHandle;
				int dataSourceRowIndex = gridView.GetDataSourceRowIndex(rowHandle);
				UpdateQuantityCount(dataSourceRowIndex);
				if ((decimal)spinEdit.EditValue == 0m)
				{
					spinEdit.EditValue = _quantities[dataSourceRowIndex];
				}
			}
		}

		/// <summary>
		/// Stores one above or below the current spin value, with a floor of 1; for example,
		/// spinning down from 1 stays at 1. The text box is then rewritten and the change event
		/// raised.
		/// </summary>
		private void spinEdit_Spin(object sender, SpinEventArgs e)
		{
			if (!(sender is SpinEdit))
			{
				return;
			}
			SpinEdit spinEdit = sender as SpinEdit;
			int rowHandle = gridView.FocusedRowHandle;
			int dataSourceRowIndex = gridView.GetDataSourceRowIndex(rowHandle);
			int quantity = (int)spinEdit.Value + (e.IsSpinUp ? 1 : -1);
			if (quantity < 1)
			{
				quantity = 1;
			}
			_quantities[dataSourceRowIndex] = quantity;
			UpdateRecordSelection();
			FireSelectionChangedEvent();
		}

		private void spinEdit_ValueChanged(object sender, EventArgs e)
		{
			UpdateRecordSelection();
			FireSelectionChangedEvent();
		}

		private void gridView_MouseDown(object sender, MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Right)
			{
				MouseDownRight(sender, e);
			}
			else
			{
				MouseDownLeft(sender, e);
			}
		}

		/// <summary>
		/// While a drag is armed, applies _selectRow to the row under the pointer. The scroll logic
		/// needs at least three laid-out rows. It starts scrollTimer when the pointer is on the
		/// first or last row and stops it elsewhere.
		/// </summary>
		private void gridView_MouseMove(object sender, MouseEventArgs e)
		{
			if (!_dragSelect)
			{
				return;
			}
			GridHitInfo gridHitInfo = gridView.CalcHitInfo(e.Location);
			if (_selectRow)
			{
				gridView.SelectRow(gridHitInfo.RowHandle);
			}
			else
			{
				gridView.UnselectRow(gridHitInfo.RowHandle);
			}
			GridViewInfo gridViewInfo = gridView.GetViewInfo() as GridViewInfo;
			if (gridViewInfo.RowsInfo == null)
			{
				return;
			}
			if (gridViewInfo.RowsInfo.Count < 3)
			{
				return;
			}
			bool lastRowMostlyHidden = false;
			// When the rows overflow the available height, the last row is cut off. If less than
			// half of an average row shows, the second-to-last row also scrolls down. For example,
			// 200 px over 10 rows gives an average of 20; an overflow of 12 leaves 8 px visible,
			// which is under 10.
			int overflowHeight = gridViewInfo.RowsLoadInfo.ResultRowsHeight - gridViewInfo.RowsLoadInfo.MaxRowsHeight;
			if (overflowHeight > 0)
			{
				int averageRowHeight = gridViewInfo.RowsLoadInfo.MaxRowsHeight / gridViewInfo.RowsLoadInfo.ResultRowCount;
				int lastRowVisibleHeight = averageRowHeight - overflowHeight;
				lastRowMostlyHidden = lastRowVisibleHeight < averageRowHeight / 2;
			}
			if (gridHitInfo.RowHandle == gridViewInfo.RowsInfo[0].RowHandle)
			{
				_scrollUp = true;
				scrollTimer.Start();
			}
			else if (gridHitInfo.RowHandle == gridViewInfo.RowsInfo[gridViewInfo.RowsInfo.Count - 1].RowHandle)
			{
				_scrollUp = false;
				scrollTimer.Start();
			}
			else if (lastRowMostlyHidden && gridHitInfo.RowHandle == gridViewInfo.RowsInfo[gridViewInfo.RowsInfo.Count - 2].RowHandle)
			{
				_scrollUp = false;
				scrollTimer.Start();
			}
			else
			{
				scrollTimer.Stop();
			}
		}

		/// <summary>
		/// Ends dragging and scrolling, and swallows clicks on group rows. On a selected row's
		/// Quantity cell the editor opens. In Toggle mode other data-row releases are marked
		/// handled, and with a Quantity column the editor is hidden for unselected rows.
		/// </summary>
		private void gridView_MouseUp(object sender, MouseEventArgs e)
		{
			scrollTimer.Stop();
			_dragSelect = false;
			GridHitInfo gridHitInfo = gridView.CalcHitInfo(e.Location);
			if (gridHitInfo.InGroupRow)
			{
				((DXMouseEventArgs)e).Handled = true;
			}
			else if (gridHitInfo.InDataRow)
			{
				bool isQuantityColumn = gridHitInfo.Column?.FieldName == "Quantity";
				if (isQuantityColumn && _showQuantityColumn && gridView.IsRowSelected(gridHitInfo.RowHandle))
				{
					gridView.FocusedRowHandle = gridHitInfo.RowHandle;
					gridView.FocusedColumn = gridHitInfo.Column;
					gridView.ShowEditor();
					((DXMouseEventArgs)e).Handled = true;
				}
				else if (_selectionMode == SelectionModeEnum.Toggle)
				{
					if (_showQuantityColumn)
					{
						gridView.FocusedRowHandle = gridHitInfo.RowHandle;
						gridView.FocusedColumn = gridHitInfo.Column;
						if (!gridView.IsRowSelected(gridHitInfo.RowHandle))
						{
							gridView.HideEditor();
						}
					}
					((DXMouseEventArgs)e).Handled = true;
				}
			}
		}

		/// <summary>
		/// Stops the timer so scrolling and drag selection do not go on after the pointer leaves
		/// the grid.
		/// </summary>
		private void gridView_MouseLeave(object sender, EventArgs e)
		{
			scrollTimer.Stop();
			_dragSelect = false;
		}

		/// <summary>
		/// Only mouse arguments carry a location. A double-click on a group row toggles the group
		/// and is marked handled.
		/// </summary>
		private void gridView_DoubleClick(object sender, EventArgs e)
		{
			if (e is DXMouseEventArgs dXMouseEventArgs)
			{
				GridHitInfo gridHitInfo = gridView.CalcHitInfo(dXMouseEventArgs.Location);
				if (gridHitInfo.InGroupRow)
				{
					ToggleGroupRow(gridHitInfo.RowHandle);
					dXMouseEventArgs.Handled = true;
				}
			}
		}

		/// <summary>
		/// Active only in Toggle mode. Up and Down move focus without changing the selection, and
		/// with Shift held the new row is also selected. Space flips the focused row. Each key is
		/// marked handled so the grid's default handling does not run.
		/// </summary>
		private void gridView_KeyDown(object sender, KeyEventArgs e)
		{
			if (_selectionMode != SelectionModeEnum.Toggle)
			{
				return;
			}
			switch (e.KeyCode)
			{
			case Keys.Up:
				MovePrev();
				if (e.Shift)
				{
					gridView.SelectRow(gridView.FocusedRowHandle);
				}
				e.Handled = true;
				break;
			case Keys.Down:
				MoveNext();
				if (e.Shift)
				{
					gridView.SelectRow(gridView.FocusedRowHandle);
				}
				e.Handled = true;
				break;
			case Keys.Space:
				if (gridView.IsRowSelected(gridView.FocusedRowHandle))
				{
					gridView.UnselectRow(gridView.FocusedRowHandle);
				}
				else
				{
					gridView.SelectRow(gridView.FocusedRowHandle);
				}
				e.Handled = true;
				break;
			}
		}

		/// <summary>
		/// Only user edits count, because text the control writes itself has updatingSelection
		/// raised. The text is applied to the grid later, without error messages.
		/// </summary>
		private void textBoxRowsSelected_TextChanged(object sender, EventArgs e)
		{
			if (!updatingSelection)
			{
				_lastTextChange = DateTime.Now.Ticks / 10000;
				if (!selectionTimer.Enabled)
				{
					selectionTimer.Start();
				}
			}
		}

		/// <summary>
		/// Invalid text shows a message and cancels validation, which keeps focus in the text box.
		/// </summary>
		private void textBoxRowsSelected_Validating(object sender, CancelEventArgs e)
		{
			if (!UpdateGridSelection(showErrors: true))
			{
				e.Cancel = true;
			}
		}

		/// <summary>
		/// A pending debounce is dropped because the text is applied here before the event is raised.
		/// </summary>
		private void textBoxRowsSelected_Leave(object sender, EventArgs e)
		{
			selectionTimer.Stop();
			_lastTextChange = 0L;
			// Errors are not shown here, because Validating, which WinForms raises after Leave,
			// reports them.
			UpdateGridSelection(showErrors: false);
			FireSelectionChangedEvent();
		}

		/// <summary>
		/// Digits and backspace always pass. '.', ',' and '-' pass only in multi-select modes, and
		/// parentheses only in Quantity mode. Every other character is swallowed; for example, '-'
		/// is blocked in Single mode.
		/// </summary>
		private void textBoxRowsSelected_KeyPress(object sender, KeyPressEventArgs e)
		{
			if (char.IsDigit(e.KeyChar))
			{
				return;
			}
			bool isMultiSelect = IsMultiSelect;
			bool isQuantitySelection = _selectionColumn == SelectionColumnEnum.Quantity;
			if ((isMultiSelect && e.KeyChar == '.') || (isMultiSelect && e.KeyChar == ',') || (isMultiSelect && e.KeyChar == '-'))
			{
				return;
			}
			if (isQuantitySelection && (e.KeyChar == '(' || e.KeyChar == ')'))
			{
				return;
			}
			if (e.KeyChar != '\b')
			{
				e.Handled = true;
			}
		}

		/// <summary>
		/// Runs every 50 ms. Once more than _updateInterval ms have passed since a side's last
		/// change, grid changes rewrite the text and text changes are reapplied to the grid. Each
		/// applied side stops the timer, clears its stamp and raises the event; while a change is
		/// still recent, the timer keeps running.
		/// </summary>
		private void timer_Tick(object sender, EventArgs e)
		{
			long nowMilliseconds = DateTime.Now.Ticks / 10000;
			if (_lastGridSelectionTime > 0 && nowMilliseconds - _lastGridSelectionTime > _updateInterval)
			{
				UpdateRecordSelection();
				selectionTimer.Stop();
				_lastGridSelectionTime = 0L;
				FireSelectionChangedEvent();
			}
			if (_lastTextChange > 0 && nowMilliseconds - _lastTextChange > _updateInterval)
			{
				UpdateGridSelection(showErrors: false);
				selectionTimer.Stop();
				_lastTextChange = 0L;
				FireSelectionChangedEvent();
			}
		}

		/// <summary>
		/// Every 20 ms, shifts the top row by one in the drag direction, not below 0 and not past
		/// DataRowCount. It then applies the drag action to the row now under the cursor, so the
		/// selection keeps growing while the pointer rests at an edge.
		/// </summary>
		private void scrollTimer_Tick(object sender, EventArgs e)
		{
			if (_scrollUp)
			{
				if (gridView.TopRowIndex > 0)
				{
					gridView.TopRowIndex--;
				}
			}
			else if (gridView.TopRowIndex < gridView.DataRowCount)
			{
				gridView.TopRowIndex++;
			}
			Point position = Cursor.Position;
			GridHitInfo gridHitInfo = gridView.CalcHitInfo(PointToClient(position));
			if (_selectRow)
			{
				gridView.SelectRow(gridHitInfo.RowHandle);
			}
			else
			{
				gridView.UnselectRow(gridHitInfo.RowHandle);
			}
		}

		private void selectAllToolStripMenuItem_Click(object sender, EventArgs e)
		{
			gridView.SelectAll();
		}

		private void unselectAllToolStripMenuItem_Click(object sender, EventArgs e)
		{
			gridView.ClearSelection();
		}

		/// <summary>
		/// Clears all sorting and makes the column from the last mouse press the only sort column,
		/// ascending.
		/// </summary>
		private void toolStripTextBoxSortAscending_Click(object sender, EventArgs e)
		{
			if (_columnHit != null)
			{
				gridView.SortInfo.ClearSorting();
				_columnHit.SortOrder = ColumnSortOrder.Ascending;
				_columnHit.SortIndex = 0;
			}
		}

		/// <summary>
		/// Same as the ascending handler, but sorts the column descending.
		/// </summary>
		private void toolStripMenuItemSortDescending_Click(object sender, EventArgs e)
		{
			if (_columnHit != null)
			{
				gridView.SortInfo.ClearSorting();
				_columnHit.SortOrder = ColumnSortOrder.Descending;
				_columnHit.SortIndex = 0;
			}
		}

		/// <summary>
		/// Forwards the grid's refresh request, with this control as the sender.
		/// </summary>
		private void gridView_RefreshDataEvent(object sender, EventArgs e)
		{
			if (RefreshDataEvent != null)
			{
				RefreshDataEvent(this, e);
			}
		}

		public event EventHandler RecordSelectionChanged;

		public bool InDesignMode { get; set; }

		/// <summary>
		/// Null unbinds the grid. Otherwise the DataSet is built with a 100-record limit in design
		/// mode and no practical limit at run time. Columns are initialized only if the grid has
		/// none, then columns for new fields are added and unused ones hidden if requested.
		/// </summary>
		public RecordSet RecordSet
		{
			get
			{
				return _recordSet;
			}
			set
			{
				_recordSet = value;
				if (_recordSet == null)
				{
					DataSource = null;
					return;
				}
				DataSource = _recordSet.ToDataSet(InDesignMode ? 100 : int.MaxValue);
				if (gridView.Columns.Count == 0)
				{
					InitializeColumns();
				}
				AddColumnsForNewFields();
				UpdateColumnVisibility();
			}
		}

		/// <summary>
		/// The setter is ignored when no data is bound. The value is checked against the row count,
		/// and an empty result falls back to "1..." before it is applied to the grid without
		/// messages. The text is written without updatingSelection, so TextChanged also schedules a
		/// reapply and a change event through the timer.
		/// </summary>
		public string RecordSelection
		{
			get
			{
				return textBoxRowsSelected.Text;
			}
			set
			{
				if (DataSource == null)
				{
					return;
				}
				string text = SelectedRecordsParser.ValidateSelectedRecordsString(value, DataSource.Tables[0].Rows.Count);
				if (string.IsNullOrEmpty(text))
				{
					text = "1...";
				}
				textBoxRowsSelected.Text = text;
				UpdateGridSelection(showErrors: false);
			}
		}

		/// <summary>
		/// Restores the layout from a fixed base key under HKEY_CURRENT_USER plus ViewSettingId.
		/// </summary>
		public void LoadView()
		{
			RestoreLayoutFromRegistry("HKEY_CURRENT_USER\\SOFTWARE\\Seagull Scientific\\BarTender\\Forms\\Controls");
		}

		/// <summary>
		/// Saves to the same base key that LoadView reads.
		/// </summary>
		public void SaveView()
		{
			SaveLayoutToRegistry("HKEY_CURRENT_USER\\SOFTWARE\\Seagull Scientific\\BarTender\\Forms\\Controls");
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Builds the layout, grid, text box and timers and wires their handlers. selectionTimer
		/// ticks every 50 ms and scrollTimer every 20 ms. AutoPopulateColumns is off, so columns
		/// come only from InitializeColumns and the helper. Validating and CustomUnboundColumnData
		/// are wired in the constructor, not here.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Seagull.Forms.Controls.RecordPicker));
			this.tableLayoutPanel_base = new System.Windows.Forms.TableLayoutPanel();
			this.gridControl = new Seagull.Forms.Controls.DataEntryGridControl();
			this.gridView = new Seagull.Forms.Controls.DataEntryGridView();
			this.tableLayoutPanelSelectedRows = new System.Windows.Forms.TableLayoutPanel();
			this.textBoxRowsSelected = new System.Windows.Forms.TextBox();
			this.labelRowsSelected = new System.Windows.Forms.Label();
			this.selectionTimer = new System.Windows.Forms.Timer();
			this.scrollTimer = new System.Windows.Forms.Timer();
			this.toolTipSelectedRecords = new System.Windows.Forms.ToolTip();
			this.tableLayoutPanel_base.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.gridControl)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.gridView)).BeginInit();
			this.tableLayoutPanelSelectedRows.SuspendLayout();
			this.SuspendLayout();
			// tableLayoutPanel_base
			resources.ApplyResources(this.tableLayoutPanel_base, "tableLayoutPanel_base");
			this.tableLayoutPanel_base.Controls.Add(this.gridControl, 0, 0);
			this.tableLayoutPanel_base.Controls.Add(this.tableLayoutPanelSelectedRows, 0, 1);
			this.tableLayoutPanel_base.Name = "tableLayoutPanel_base";
			// gridControl
			this.gridControl.Cursor = System.Windows.Forms.Cursors.Default;
			resources.ApplyResources(this.gridControl, "gridControl");
			this.gridControl.EmbeddedNavigator.Buttons.Append.Visible = false;
			this.gridControl.EmbeddedNavigator.Buttons.CancelEdit.Visible = false;
			this.gridControl.EmbeddedNavigator.Buttons.Edit.Visible = false;
			this.gridControl.EmbeddedNavigator.Buttons.EndEdit.Visible = false;
			this.gridControl.EmbeddedNavigator.Buttons.Remove.Visible = false;
			this.gridControl.LookAndFeel.SkinName = "Office 2010 Silver";
			this.gridControl.LookAndFeel.UseDefaultLookAndFeel = false;
			this.gridControl.MainView = this.gridView;
			this.gridControl.Name = "gridControl";
			this.gridControl.UseEmbeddedNavigator = true;
			this.gridControl.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridView});
			this.gridControl.Load += new System.EventHandler(this.gridControl_Load);
			this.gridControl.Resize += new System.EventHandler(this.gridControl_Resize);
			// gridView
			this.gridView.FieldsInUse = null;
			this.gridView.FocusRectStyle = DevExpress.XtraGrid.Views.Grid.DrawFocusRectStyle.RowFocus;
			this.gridView.GridControl = this.gridControl;
			this.gridView.Name = "gridView";
			this.gridView.OptionsBehavior.AutoPopulateColumns = false;
			this.gridView.OptionsSelection.CheckBoxSelectorColumnWidth = 32;
			this.gridView.OptionsSelection.EnableAppearanceFocusedCell = false;
			this.gridView.OptionsView.ShowFilterPanelMode = DevExpress.XtraGrid.Views.Base.ShowFilterPanelMode.Never;
			this.gridView.TopRowChanged += new System.EventHandler(this.gridView_TopRowChanged);
			this.gridView.SelectionChanged += new DevExpress.Data.SelectionChangedEventHandler(this.gridView_SelectionChanged);
			this.gridView.ShownEditor += new System.EventHandler(this.gridView_ShownEditor);
			this.gridView.FocusedRowChanged += new DevExpress.XtraGrid.Views.Base.FocusedRowChangedEventHandler(this.gridView_FocusedRowChanged);
			this.gridView.KeyDown += new System.Windows.Forms.KeyEventHandler(this.gridView_KeyDown);
			this.gridView.MouseDown += new System.Windows.Forms.MouseEventHandler(this.gridView_MouseDown);
			this.gridView.MouseMove += new System.Windows.Forms.MouseEventHandler(this.gridView_MouseMove);
			this.gridView.MouseUp += new System.Windows.Forms.MouseEventHandler(this.gridView_MouseUp);
			this.gridView.MouseLeave += new System.EventHandler(this.gridView_MouseLeave);
			this.gridView.DoubleClick += new System.EventHandler(this.gridView_DoubleClick);
			// tableLayoutPanelSelectedRows
			resources.ApplyResources(this.tableLayoutPanelSelectedRows, "tableLayoutPanelSelectedRows");
			this.tableLayoutPanelSelectedRows.Controls.Add(this.textBoxRowsSelected, 1, 0);
			this.tableLayoutPanelSelectedRows.Controls.Add(this.labelRowsSelected, 0, 0);
			this.tableLayoutPanelSelectedRows.Name = "tableLayoutPanelSelectedRows";
			// textBoxRowsSelected
			resources.ApplyResources(this.textBoxRowsSelected, "textBoxRowsSelected");
			this.textBoxRowsSelected.Name = "textBoxRowsSelected";
			this.textBoxRowsSelected.TextChanged += new System.EventHandler(this.textBoxRowsSelected_TextChanged);
			this.textBoxRowsSelected.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.textBoxRowsSelected_KeyPress);
			this.textBoxRowsSelected.Leave += new System.EventHandler(this.textBoxRowsSelected_Leave);
			// labelRowsSelected
			resources.ApplyResources(this.labelRowsSelected, "labelRowsSelected");
			this.labelRowsSelected.Name = "labelRowsSelected";
			// selectionTimer
			this.selectionTimer.Interval = 50;
			this.selectionTimer.Tick += new System.EventHandler(this.timer_Tick);
			// scrollTimer
			this.scrollTimer.Interval = 20;
			this.scrollTimer.Tick += new System.EventHandler(this.scrollTimer_Tick);
			// toolTipSelectedRecords
			this.toolTipSelectedRecords.IsBalloon = true;
			// RecordPicker
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.tableLayoutPanel_base);
			this.Name = "RecordPicker";
			this.tableLayoutPanel_base.ResumeLayout(false);
			this.tableLayoutPanel_base.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.gridControl)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.gridView)).EndInit();
			this.tableLayoutPanelSelectedRows.ResumeLayout(false);
			this.tableLayoutPanelSelectedRows.PerformLayout();
			this.ResumeLayout(false);
		}
	}
}
