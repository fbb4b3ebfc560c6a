/*
 * Wraps a ColumnDescriptor so views can show and edit a column's name, alias, .NET type and width.
 * Getters fall back to an empty string or zero while no column is set, and setters write straight
 * into the descriptor. Setters raise no notification themselves; they set
 * _baseClassPropertyChanged only when a value really changed, so a derived class can call the base
 * setter and then decide whether to notify.
 */
using Caliburn.Micro;
using TorraTia.Interfaces;
using TorraTia.Model;

namespace TorraTia.Components.ViewModels
{
	internal class DatabaseColumnViewModelBase : PropertyChangedBase, IAliasableItem
	{
		/// <summary>
		/// Reset to false at the start of each setter, so after a base setter returns it is true
		/// only if that very call changed the descriptor.
		/// </summary>
		protected bool _baseClassPropertyChanged;

		public ColumnDescriptor Column { get; set; }

		/// <summary>
		/// returns the column name, with the parent (table/view) name preceeding it when ShowParentName is set
		/// </summary>
		public virtual string Name
		{
			get
			{
				if (Column == null) return string.Empty;
				return ShowParentName ? Column.ParentChildName : Column.Name;
			}
			set
			{
				// Even when ShowParentName is set, the value is compared with and stored in
				// Column.Name, not the parent-qualified name.
				if (!PropertyChangePrelude()) return;

				if (Column.Name == value) return;
				Column.Name = value;
				_baseClassPropertyChanged = true;
			}
		}

		public virtual string DisplayName
		{
			get
			{
				if (Column == null) return string.Empty;
				return ShowParentName ? Column.AliasedParentChildName : Column.AliasOrName;
			}
		}

		public virtual string Alias
		{
			get
			{
				if (Column == null) return string.Empty;
				return Column.Alias;
			}
			set
			{
				if (!PropertyChangePrelude()) return;

				if (Column.Alias == value) return;
				Column.Alias = value;
				_baseClassPropertyChanged = true;
			}
		}

		public virtual string DotNetType
		{
			get
			{
				if (Column == null) return string.Empty;
				return Column.DotNetType;
			}
			set
			{
				if (!PropertyChangePrelude()) return;

				if (Column.DotNetType == value) return;
				Column.DotNetType = value;
				_baseClassPropertyChanged = true;
			}
		}

		public virtual int ColumnWidth
		{
			get
			{
				if (Column == null) return 0;
				return Column.Width;
			}
			set
			{
				if (!PropertyChangePrelude()) return;

				if (Column.Width == value) return;
				Column.Width = value;
				_baseClassPropertyChanged = true;
			}
		}

		public object InnerItem
		{
			get
			{
				return Column;
			}
			set
			{
				// Anything that is not a ColumnDescriptor leaves Column null, and the getters then
				// return empty values.
				Column = value as ColumnDescriptor;
			}
		}

		public virtual int ItemType { get; set; }

		public virtual bool SortDescending { get; set; }

		public bool ShowParentName { get; set; }

		private bool PropertyChangePrelude()
		{
			_baseClassPropertyChanged = false;

			// With no column, the calling setter returns before touching anything, leaving the
			// flag false.
			if (Column == null) return false;

			return true;    // allow derived class to raise its event
		}
	}
}
