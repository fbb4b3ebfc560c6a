using System;
using Caliburn.Micro;
using TorraTia.Interfaces;
using TorraTia.Model;

namespace TorraTia.Components.ViewModels
{
	internal delegate bool TestIsTableAliasInUseHandler(object sender, EventArgs args);

	/// <summary>
	/// A table of a record set as the table lists show it: its name and the alias the user gives it. An alias is not
	/// changed while the table's current alias is used elsewhere in the setup (OnTestIsTableAliasInUse says so).
	/// </summary>
	internal class DatabaseTableViewModel : PropertyChangedBase, IAliasableItem
	{
		public DatabaseTableViewModel(TableDescriptor table) : this(table, null)
		{
		}

		public DatabaseTableViewModel(TableDescriptor table, RecordSetDescriptor recordSet)
		{
			Table = table;
			RecordSet = recordSet;
		}

		public event TestIsTableAliasInUseHandler OnTestIsTableAliasInUse;

		public TableDescriptor Table { get; private set; }

		public RecordSetDescriptor RecordSet { get; private set; }

		public string AliasPropertyName
		{
			get { return "Alias"; }
		}

		public string DisplayName
		{
			get { return Table == null ? string.Empty : Table.AliasOrName; }
		}

		public string Name
		{
			get { return Table == null ? string.Empty : Table.Name; }
			set { if (Table != null) Table.Name = value; }
		}

		public string Alias
		{
			get { return Table == null ? string.Empty : Table.Alias; }
			set
			{
				if (Table == null || Table.Alias == value)
				{
					return;
				}
				if (OnTestIsTableAliasInUse != null && OnTestIsTableAliasInUse(this, EventArgs.Empty))
				{
					return;
				}
				Table.Alias = value;
				NotifyOfPropertyChange(AliasPropertyName);
				NotifyOfPropertyChange("DisplayName");
			}
		}

		public object InnerItem
		{
			get { return Table; }
			set { Table = value as TableDescriptor; }
		}

		public int ItemType { get; set; }

		public bool SortDescending { get; set; }
	}
}
