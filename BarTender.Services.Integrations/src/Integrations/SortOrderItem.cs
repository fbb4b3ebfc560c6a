using System.Xml.Serialization;
using System;

namespace BarTender.Services.Integrations.Integrations
{
	/// <summary>
	/// An item in a sort order list.
	/// </summary>
	[Serializable]
	public class SortOrderItem
	{
		/// <summary>
		/// Default Constructor.
		/// </summary>
		public SortOrderItem()
		{
			// Defaults: oldest messages first, by creation time.
			Field = SortOrderField.CreationTime;
			Direction = SortOrderDirection.Ascending;
		}

		/// <summary>
		/// What field in the email message to sort on.
		/// </summary>
		[XmlAttribute]
		public SortOrderField Field { get; set; }

		/// <summary>
		/// What direction to sort the current Field in.
		/// </summary>
		[XmlAttribute]
		public SortOrderDirection Direction { get; set; }
	}
}
