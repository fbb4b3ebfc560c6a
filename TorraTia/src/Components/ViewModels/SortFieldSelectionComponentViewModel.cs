/*
 * Lets the user choose and order the columns of a sort, each with its own ascending or descending
 * flag. InitializeFields wraps the available columns in SortFieldViewModel items and hands them,
 * with the already chosen ones, to the base Initialize. Handlers on the in-use list and on its
 * selection keep the CanSortAll and CanMoveField flags current; by Caliburn.Micro naming these act
 * as guards for the methods of the same name. Moving shifts the selected field one place through
 * RepositionItem.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Caliburn.Micro;
using TorraTia.Interfaces;
using TorraTia.Model;

namespace TorraTia.Components.ViewModels
{
	internal class SortFieldSelectionComponentViewModel : CollectionSelectionViewModel
	{
		#region Properties
		private bool _sortDescending;
		public bool SortDescending
		{
			get { return _sortDescending; }
			set
			{
				SetProperty(ref _sortDescending, value, () => SortDescending);
			}
		}

		/// <summary>
		/// Builds a new list on each read, in in-use order, taking each wrapper's column; a missing
		/// or empty in-use list gives an empty list.
		/// </summary>
		public List<ColumnDescriptor> SortFields
		{
			get
			{
				if (InUseItems == null || InUseItems.Count == 0)
				{
					return new List<ColumnDescriptor>();
				}
				List<ColumnDescriptor> fields = InUseItems.Select(
				item =>
				{
					var field = item as SortFieldViewModel;
					return field.Column;
				}).ToList();
				return fields == null ? null : fields;
			}
		}

		private bool _canMoveUp;
		public bool CanMoveFieldUp
		{
			get { return _canMoveUp; }
			set
			{
				SetProperty(ref _canMoveUp, value, () => CanMoveFieldUp);
			}
		}

		private bool _canMoveDown;
		public bool CanMoveFieldDown
		{
			get { return _canMoveDown; }
			set
			{
				SetProperty(ref _canMoveDown, value, () => CanMoveFieldDown);
			}
		}

		private bool _canSortAllAscending;
		public bool CanSortAllAscending
		{
			get { return _canSortAllAscending; }
			set
			{
				SetProperty(ref _canSortAllAscending, value, () => CanSortAllAscending);
			}
		}

		private bool _canSortAllDescending;
		public bool CanSortAllDescending
		{
			get { return _canSortAllDescending; }
			set
			{
				SetProperty(ref _canSortAllDescending, value, () => CanSortAllDescending);
			}
		}

		#endregion

		#region Constructor
		public SortFieldSelectionComponentViewModel(
			ISchemaEngine engine,
			IDatabaseConnectionDescriptor connection)
			: base(engine, connection)
		{
			AllowedRearrangement = DragRearrange.RightOnly;

			InUseItems.CollectionChanged += OnInUseItemsChanged;
			SelectedInUse.CollectionChanged += OnSelectedInUseFieldsChanged;
		}
		#endregion

		#region Event Handlers
		private void OnInUseItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// Both sort-all actions are allowed exactly when at least one field is in use.
			CanSortAllAscending = InUseItems.Count > 0;
			CanSortAllDescending = CanSortAllAscending;
		}

		private void OnSelectedInUseFieldsChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// With no selection or fewer than two fields in use there is nothing to move past, so
			// both moves are disabled.
			if (SelectedItem == null || InUseItems.Count < 2)
			{
				CanMoveFieldDown = false;
				CanMoveFieldUp = false;
				return;
			}

			// Example: with three fields and index 1 selected both moves are enabled; with index 2
			// selected only the move up is.
			CanMoveFieldUp = InUseItems.IndexOf(SelectedItem) > 0;
			CanMoveFieldDown = InUseItems.IndexOf(SelectedItem) < (InUseItems.Count - 1);
		}
		#endregion

		#region Methods
		public void MoveFieldUp()
		{
			this.MoveField(false);
		}

		public void MoveFieldDown()
		{
			this.MoveField(true);
		}

		public void SortAllAscending()
		{
			SetAllSortDescending(false);
		}

		public void SortAllDescending()
		{
			SetAllSortDescending(true);
		}

		/// <summary>
		/// Returns without change when columns is null; a null sortFields means no list of chosen
		/// fields is passed to Initialize.
		/// </summary>
		public void InitializeFields(List<ColumnDescriptor> columns, List<ColumnDescriptor> sortFields, bool showParentName)
		{
			if (columns == null) return;

			var fields = new List<IAliasableItem>();
			var sfields = sortFields == null ? null : new List<IAliasableItem>();

			foreach (var column in columns)
			{
				// A column is matched to itself among the sort fields, else to a sort field of its name
				// that is no other column (one read before the columns were), so a sort field whose
				// name matches no column is not found here.
				var sfield = sortFields == null ? null : sortFields.FirstOrDefault(item => item == column) ??
					sortFields.FirstOrDefault(item => item.Name == column.Name && !columns.Any(other => other == item));
				if (sfield != null)
				{
					// Wrapping the sort field's own descriptor rather than the column's is what
					// lets the reference match below find it.
					fields.Add(new SortFieldViewModel(sfield) { ShowParentName = showParentName });
				}
				else
				{
					fields.Add(new SortFieldViewModel(column) { ShowParentName = showParentName });
				}
			}

			if (sfields != null)
			{
				foreach (var column in sortFields)
				{
					// Matched by reference against the objects just wrapped, so a sort field
					// whose name matches no column adds null.
					sfields.Add(fields.FirstOrDefault(item => (item as SortFieldViewModel).Column == column));
				}
			}

			Initialize(fields, sfields);
		}

		private void MoveField(bool down)
		{
			if (SelectedItem == null || InUseItems.Count < 2)
				return;

			// The item is copied first because, if repositioning empties SelectedInUse, it is
			// added back so it stays selected.
			IAliasableItem selectedItem = SelectedItem;

			int increment = down ? 1 : -1;

			// Example: moving down from index 1 gives target index 2; moving up from index 1 gives
			// 0.
			int selectedIndex = InUseItems.IndexOf(selectedItem) + increment;

			RepositionItem(InUseItems, SelectedItem, selectedIndex);

			if (SelectedInUse.Count == 0)
			{
				SelectedInUse.Add(selectedItem);
			}
		}

		private void SetAllSortDescending(bool value)
		{
			// Sets each in-use item's own flag; the component's SortDescending property is left as
			// it is.
			foreach (var item in InUseItems)
			{
				item.SortDescending = value;
			}
		}
		#endregion
	}
}
