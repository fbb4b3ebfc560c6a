/*
 * Presents one table of a join as a bindable list of column view models and keeps at most one of
 * them selected. The Columns getter builds that list lazily from the table's columns and
 * subscribes to each one. When a column reports that it has become selected, the handler clears
 * every other column and stores the sender in SelectedColumn, which the two SelectedTableColumn
 * properties read. The flag passed to the constructor decides, in every name property and in
 * TableNamesMatch, whether record-set-parented names or plain names are used.
 */
namespace TorraTia.Components.ViewModels
{
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Linq;
	using System.Linq.Expressions;

	using TorraTia.Model;
	using Seagull.Wpf.Mvvm;
	using Framework = Seagull.Framework;

	internal class JoinTableViewModel : PropertyNotifierBase
	{
		/// <summary>
		/// Assigned only by the constructor.
		/// </summary>
		public TableDescriptor Table
		{
			private set;
			get;
		}

		public RangeObservableCollection<JoinColumnViewModel> Columns
		{
			get
			{
				// Returns null and builds nothing while the table or its column list is missing.
				// Once the collection is built, later calls return that same instance, so changes
				// to the table's columns afterwards are not reflected.
				if (Table == null || Table.Columns == null)
				{
					return null;
				}
				if (_columns == null)
				{
					_columns = new RangeObservableCollection<JoinColumnViewModel>();
					var columnViewModels = new List<JoinColumnViewModel>();
					foreach (var column in Table.Columns)
					{
						var viewModel = new JoinColumnViewModel(column);
						// The property name is taken once, from the first column.
						// OnColumnPropertyChanged compares each event's property name against it.
						if (string.IsNullOrEmpty(_selectedPropertyName))
						{
							_selectedPropertyName = Framework.Utility.PropertyUtility.GetPropertyName(() => viewModel.Selected);
						}
						viewModel.PropertyChanged += OnColumnPropertyChanged;
						columnViewModels.Add(viewModel);
					}
					// Added in a single range call, after every column has been subscribed.
					_columns.AddRange(columnViewModels);
				}
				return _columns;
			}
		}

		private RangeObservableCollection<JoinColumnViewModel> _columns;
		private string _selectedPropertyName;

		public string Name
		{
			get
			{
				if (Table == null)
				{
					return string.Empty;
				}
				return _showParentRecordSet ? Table.RecordSetParentedName : Table.Name;
			}
		}

		public string DisplayName
		{
			get
			{
				if (Table == null)
				{
					return string.Empty;
				}
				// A whitespace-only alias counts as no alias, so the table name, plain or
				// parented, is shown instead.
				if (!string.IsNullOrWhiteSpace(Table.Alias))
				{
					return _showParentRecordSet ? Table.RecordSetParentedAlias : Table.Alias;
				}
				return _showParentRecordSet ? Table.RecordSetParentedName : Table.Name;
			}
		}

		private readonly bool _showParentRecordSet;

		public JoinColumnViewModel SelectedColumn
		{
			get
			{
				return _selectedColumn;
			}
			set
			{
				SetProperty(ref _selectedColumn, value, () => SelectedColumn);
			}
		}

		private JoinColumnViewModel _selectedColumn;

		public string SelectedTableColumnDisplayName
		{
			get
			{
				string result;
				// Empty when nothing is selected or the selection has no column. Otherwise it is
				// the parented alias or the aliased parent-child name, depending on the
				// constructor's flag.
				if (SelectedColumn == null || SelectedColumn.Column == null)
				{
					result = string.Empty;
				}
				else if (_showParentRecordSet)
				{
					result = SelectedColumn.Column.RecordSetParentedAlias;
				}
				else
				{
					result = SelectedColumn.Column.AliasedParentChildName;
				}
				return result;
			}
		}

		public string SelectedTableColumnName
		{
			get
			{
				string result;
				// Same shape as the display name above, but built from names instead of aliases.
				if (SelectedColumn == null || SelectedColumn.Column == null)
				{
					result = string.Empty;
				}
				else if (_showParentRecordSet)
				{
					result = SelectedColumn.Column.RecordSetParentedName;
				}
				else
				{
					result = SelectedColumn.Column.ParentChildName;
				}

				return result;
			}
		}

		public JoinTableViewModel(TableDescriptor table, bool showParentRecordSet)
		{
			Table = table;
			_showParentRecordSet = showParentRecordSet;
		}

		private void OnColumnPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			var columnSender = sender as JoinColumnViewModel;
			// Only a column switching on matters. Deselections, including those made by the
			// clearing loop below, return here.
			if (columnSender == null || !columnSender.Selected)
			{
				return;
			}
			if (e.PropertyName != _selectedPropertyName)
			{
				return;
			}
			// Every other column is cleared with IsNotifying off around the change, and then the
			// sender becomes SelectedColumn. This keeps a single selection.
			Columns.ToList().ForEach((column) =>
			                         {
				                         if (!object.ReferenceEquals(column, columnSender))
				                         {
					                         column.IsNotifying = false;
					                         column.Selected = false;
					                         column.IsNotifying = true;
				                         }
			                         });
			SelectedColumn = columnSender;
		}

		/// <summary>
		/// Compares parented names when the flag is set and plain names otherwise, matching how
		/// Name is chosen.
		/// </summary>
		public bool TableNamesMatch(TableDescriptor table)
		{
			return _showParentRecordSet ?
				table.RecordSetParentedName == Table.RecordSetParentedName :
				table.Name == Table.Name;
		}

		/// <summary>
		/// Returns false whenever either table lacks a parent record set, even when both lack one.
		/// </summary>
		public bool RecordSetNamesMatch(TableDescriptor tableToTest)
		{
			if (tableToTest.ParentRecordSet == null || Table.ParentRecordSet == null)
			{
				return false;
			}
			return tableToTest.ParentRecordSet.Name == Table.ParentRecordSet.Name;
		}

		/// <summary>
		/// Clears every column the way the handler does, and also resets SelectedColumn to null.
		/// </summary>
		public void DeselectAllColumns()
		{
			Columns.ToList().ForEach((column) =>
			                         {
				                         column.IsNotifying = false;
				                         column.Selected = false;
				                         column.IsNotifying = true;
			                         });
			SelectedColumn = null;
		}
	}
}
