/*
 * An item with a name, an optional alias, a display name, a wrapped inner object, a type code and
 * a sort direction.
 */
using TorraTia.Model;

namespace TorraTia.Interfaces
{
	internal interface IAliasableItem
	{
		string DisplayName { get; }
		string Alias { get; set; }
		string Name { get; set; }
		object InnerItem { get; set; }
		int ItemType { get; set; }
		bool SortDescending { get; set; }
	}
}
