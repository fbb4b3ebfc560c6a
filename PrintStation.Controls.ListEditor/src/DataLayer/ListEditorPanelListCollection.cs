using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using PrintStation.Controls.ListEditor.Data;

namespace PrintStation.Controls.ListEditor.DataLayer
{
	/// <summary>
	/// The rows of a list editor. Inserting under EnforceUniqueness renames a row whose name is taken to the
	/// first free "name (n)", and gives its panel that name.
	/// </summary>
	public class ListEditorPanelListCollection : ObservableCollection<ListEditorPanelListItem>
	{
		public enum Distinction
		{
			AllowDuplicates,
			EnforceUniqueness,
		}

		/// <summary>
		/// The kind of control the rows edit (HTTP, Telnet, ...), as the first row's panel names it.
		/// </summary>
		public string ControlName
		{
			get { return Count > 0 && this[0].Panel != null ? this[0].Panel.ControlName : string.Empty; }
		}

		/// <summary>
		/// Width of the name column: room for the longest name, 7 units a character, at least 100.
		/// </summary>
		public double MaxDisplayTextWidth
		{
			get { return Math.Max(100, this.Select(i => (i.NameToDisplay ?? string.Empty).Length * 7 + 10).DefaultIfEmpty(0).Max()); }
		}

		/// <summary>
		/// Inserts the item after the row at index (at the top for -1); returns the item's index.
		/// </summary>
		public int InsertItemAfter(int index, ListEditorPanelListItem item, Distinction distinction)
		{
			return InsertItemAt(index + 1, item, distinction);
		}

		/// <summary>
		/// Inserts the item at index (clamped to the list); returns the item's index.
		/// </summary>
		public int InsertItemAt(int index, ListEditorPanelListItem item, Distinction distinction)
		{
			index = Math.Max(0, Math.Min(index, Count));
			if (distinction == Distinction.EnforceUniqueness && !IsUniqueName(item.NameToDisplay, 0))
			{
				string seed = item.NameToDisplay;
				int n = 1;
				while (!IsUniqueName(string.Format("{0} ({1})", seed, n), 0))
				{
					n++;
				}
				item.NameToDisplay = string.Format("{0} ({1})", seed, n);
				if (item.Panel != null)
				{
					IPanelData data = item.Panel.GetPanelData();
					if (data != null)
					{
						data.NameToDisplay = item.NameToDisplay;
						item.Panel.LoadPanelData(data);
					}
				}
			}
			Insert(index, item);
			return index;
		}

		/// <summary>
		/// Removes the row at index; returns the index of the row to select next (-1 when the list is empty).
		/// </summary>
		public int DeleteAt(int index)
		{
			if (index < 0 || index >= Count)
			{
				return index;
			}
			RemoveAt(index);
			return Math.Min(index, Count - 1);
		}

		/// <summary>
		/// Exchanges the rows at index1 and index2; returns index2, where the first row now is.
		/// </summary>
		public int Swap(int index1, int index2)
		{
			ListEditorPanelListItem item = this[index1];
			this[index1] = this[index2];
			this[index2] = item;
			return index2;
		}

		/// <summary>
		/// True when no more than allowedCount rows carry the name (ignoring case).
		/// </summary>
		public bool IsUniqueName(string name, int allowedCount)
		{
			return this.Count(i => string.Equals(i.NameToDisplay, name, StringComparison.CurrentCultureIgnoreCase)) <= allowedCount;
		}

		protected override void OnCollectionChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			base.OnCollectionChanged(e);
			OnPropertyChanged(new PropertyChangedEventArgs("MaxDisplayTextWidth"));
		}
	}
}
