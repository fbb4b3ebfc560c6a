/*
 * Wraps table descriptors as DatabaseTableViewModel items and hands them to the base selection
 * model as the full list and the in-use list. It reads the in-use selection back as descriptors,
 * and raises OnViewData so a subscriber can show one table's data. InitializeTables must run first
 * to fill AllItems and InUseItems. Reading InUseTables changes the IsInUse flag on the descriptors
 * themselves, so callers holding those objects see the update.
 */
namespace TorraTia.Components.ViewModels
{
	#region using directives
	using System.Collections.Generic;
	using System.Linq;
	using TorraTia.Interfaces;
	using TorraTia.Model;
	#endregion using directives

	internal class TableSelectionComponentViewModel : CollectionSelectionViewModel
	{
		#region delegates
		public delegate void ViewTableDataDelegate( object sender, ViewTableDataEventArgs args );
		#endregion delegates
		
		#region events
		public event ViewTableDataDelegate	OnViewData;
		#endregion events
		
		#region properties
		public List<TableDescriptor> InUseTables
		{
			get
			{
				if ( ( InUseItems == null ) ||
						( InUseItems.Count == 0 ) )
				{
					return new List<TableDescriptor>();
				}

				if ( AllItems != null )
				{
					// Every table is first set to not in use, so that the next step leaves only
					// the currently selected tables flagged; a table removed from the selection
					// would otherwise keep a stale true.
					var allTablesInUse = AllItems.Select(item => (item as DatabaseTableViewModel).Table).ToList();
					
					if ( allTablesInUse != null )
					{
						allTablesInUse.ForEach( table => table.IsInUse = false );
					}
				}
			
				var inUseTables = InUseItems.Select(item => (item as DatabaseTableViewModel).Table).ToList();

				if ( inUseTables == null )
				{
					return null;
				}
				
				inUseTables.ForEach( table => table.IsInUse = true );

				return inUseTables;
			}
		}
		#endregion properties
		
		#region constructor
		public TableSelectionComponentViewModel( ISchemaEngine engine, IDatabaseConnectionDescriptor connection )
			: base( engine, connection )
		{
		}
		#endregion constructor

		#region public methods
		/// <summary>
		/// Returns without doing anything when the item is not a DatabaseTableViewModel, has no
		/// table, or nobody has subscribed to OnViewData.
		/// </summary>
		public void ViewData( IAliasableItem item )
		{
			var viewItem = item as DatabaseTableViewModel;
			
			if (( viewItem == null ) ||
					( viewItem.Table == null ) ||
					( OnViewData == null ))
		    {
		    	return;
		    }
		    
		    OnViewData( this, new ViewTableDataEventArgs( viewItem.Table ));
		}

		public void InitializeTables( List<TableDescriptor> tables, List<TableDescriptor> inUseTables )
		{
			if ( tables == null )
			{
				return;
			}
			
			var allTables		= new List<IAliasableItem>();
			// A null inUseTables is passed on to Initialize as null, not as an empty list.
			var usedTables		= inUseTables == null ? null : new List<IAliasableItem>();
			
			foreach ( var table in tables )
			{
				// Tables are matched by Name, and a matching in-use descriptor replaces the one
				// from tables. For example, tables {A, B} with inUseTables {B2}, where B2 is named
				// like B, gives wrappers for A and B2.
				var inUseTable = inUseTables == null ? null :
					inUseTables.FirstOrDefault(item => item.Name == table.Name );
				
				if ( inUseTable != null )
				{
					allTables.Add( new DatabaseTableViewModel( inUseTable ));
				}
				else
				{
					allTables.Add( new DatabaseTableViewModel( table ));
				}
			}

			if ( usedTables != null )
			{
				foreach ( var table in inUseTables )
				{
					// Reference equality works here because the step above wrapped the very same
					// in-use instance; the used list follows the order of inUseTables.
					usedTables.Add( allTables.FirstOrDefault(item => (item as DatabaseTableViewModel).Table == table ));
				}
			}

			Initialize( allTables, usedTables );
		}
		#endregion public methods
	}
	
	internal class ViewTableDataEventArgs : System.EventArgs
	{
		public TableDescriptor Table { get; set; }
		
		public ViewTableDataEventArgs( TableDescriptor table )
		{
			Table = table;
		}
	}
}
