using System;
using System.Collections.Generic;
using PrintStation.Controls.ListEditor.Windows;

namespace PrintStation.Controls.ListEditor.Data
{
	/// <summary>
	/// When Display Name Change event occurs, pass the New Display Name
	/// Event Args...
	/// </summary>
	public class DisplayNameChangeEventArgs : EventArgs
	{
		/// <summary>
		/// Can be null or empty; nothing here enforces a value.
		/// </summary>
		public string NewName { get; set; }
	}
	/// <summary>
	/// Data behind a panel that is dynamically loaded in the DynamicList UI
	/// </summary>
	public interface IPanelData
	{
		/// <summary>
		/// Used primarily for copy, cut, paste actions
		/// Contains info that the Panel Item will bind to.
		/// </summary>
		/// <returns>A new instance of IPanelData with the data copied.</returns>
		IPanelData Clone();

		/// <summary>
		/// Name that the list item should show in the Item List
		/// </summary>
		string NameToDisplay { get; set; }

		/// <summary>
		/// Called on data before it is pasted into the list; implementations should reset whatever
		/// must not be shared between the original and the pasted copy.
		/// </summary>
		void PrepareForPasteOperation();
	}
}
