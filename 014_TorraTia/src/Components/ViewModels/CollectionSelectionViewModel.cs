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
