using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Seagull.Wpf.Mvvm;
using TorraTia.Interfaces;

namespace TorraTia.Components.ViewModels
{
	/// <summary>
	/// Two lists of a data source's items (tables, fields): all items and those in use, in their order of use,
	/// with the in-use items the user selected.
	/// </summary>
	internal class CollectionSelectionViewModel : ParentedNotifierScreenBase
	{
		public CollectionSelectionViewModel(ISchemaEngine engine, IDatabaseConnectionDescriptor connection)
		{
			SchemaEngine = engine;
			Connection = connection;
			AllItems = new ObservableCollection<IAliasableItem>();
			InUseItems = new ObservableCollection<IAliasableItem>();
			SelectedInUse = new ObservableCollection<IAliasableItem>();
			SelectedInUse.CollectionChanged += (sender, e) => NotifyOfPropertyChange("SelectedInUseItem");
		}

		protected ISchemaEngine SchemaEngine { get; private set; }

		public IDatabaseConnectionDescriptor Connection { get; set; }

		public ObservableCollection<IAliasableItem> AllItems { get; private set; }

		public ObservableCollection<IAliasableItem> InUseItems { get; private set; }

		public ObservableCollection<IAliasableItem> SelectedInUse { get; private set; }

		public IAliasableItem SelectedItem
		{
			get { return SelectedInUse.FirstOrDefault(); }
		}

		/// <summary>
		/// The item chosen in the list of all items.
		/// </summary>
		public IAliasableItem SelectedAllItem
		{
			get { return _selectedAllItem; }
			set { SetProperty(ref _selectedAllItem, value, () => SelectedAllItem); }
		}

		private IAliasableItem _selectedAllItem;

		/// <summary>
		/// The item chosen in the list of items in use (SelectedInUse holds it).
		/// </summary>
		public IAliasableItem SelectedInUseItem
		{
			get { return SelectedItem; }
			set
			{
				SelectedInUse.Clear();
				if (value != null)
				{
					SelectedInUse.Add(value);
				}
			}
		}

		/// <summary>
		/// Puts the item chosen among all items in use, last.
		/// </summary>
		public void Add()
		{
			if (SelectedAllItem != null && !InUseItems.Contains(SelectedAllItem))
			{
				InUseItems.Add(SelectedAllItem);
			}
		}

		/// <summary>
		/// Takes the chosen item out of use.
		/// </summary>
		public void Remove()
		{
			IAliasableItem item = SelectedItem;
			SelectedInUse.Remove(item);
			InUseItems.Remove(item);
		}

		/// <summary>
		/// Which list the user may reorder by dragging.
		/// </summary>
		public DragRearrange AllowedRearrangement { get; set; }

		/// <summary>
		/// Fills the lists: all items, and the items in use (none when null; missing entries are left out).
		/// </summary>
		protected void Initialize(List<IAliasableItem> allItems, List<IAliasableItem> inUseItems)
		{
			SelectedInUse.Clear();
			AllItems.Clear();
			InUseItems.Clear();
			allItems.ForEach(AllItems.Add);
			if (inUseItems != null)
			{
				inUseItems.Where(item => item != null).ToList().ForEach(InUseItems.Add);
			}
		}

		/// <summary>
		/// Moves item to index in items.
		/// </summary>
		protected void RepositionItem(ObservableCollection<IAliasableItem> items, IAliasableItem item, int index)
		{
			int current = items.IndexOf(item);
			if (current >= 0 && index >= 0 && index < items.Count)
			{
				items.Move(current, index);
			}
		}
	}
}
