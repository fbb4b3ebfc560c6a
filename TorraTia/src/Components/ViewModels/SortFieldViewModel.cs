/*
 * Wraps a column for a sort list: its role and sort direction are read from, and written through
 * to, the underlying ColumnDescriptor.
 */
namespace TorraTia.Components.ViewModels
{
	using System.Linq.Expressions;

	using TorraTia.Model;
	using Seagull.Framework.Utility;

	internal class SortFieldViewModel : DatabaseColumnViewModelBase
	{

		public override int ItemType
		{
			get
			{
				// Returns 1 for a key column and 0 otherwise. A missing column counts as not a
				// key.
				return IsKey ? 1 : 0;
			}
			set
			{
				//role is determined by the column
			}
		}

		public bool IsKey
		{
			get
			{
				return Column != null && Column.IsKey;
			}
		}

		public override bool SortDescending
		{
			get
			{
				return Column != null && Column.SortDescending;
			}
			set
			{
				// With no column or no actual change, nothing is written and no notification is
				// raised.
				if (Column == null || Column.SortDescending == value)
				{
					return;
				}

				Column.SortDescending = value;
				NotifyOfPropertyChange(() => SortDescending);
			}
		}


		public SortFieldViewModel(ColumnDescriptor column)
		{
			Column = column;
		}
	}
}
