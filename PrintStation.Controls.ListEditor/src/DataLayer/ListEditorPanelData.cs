using System;
using System.Collections.Generic;
using PrintStation.Controls.ListEditor.Data;

namespace PrintStation.Controls.ListEditor.DataLayer
{
	/// <summary>
	/// What a list editor saves and loads: the data of each item in list order, the type of panel that edits
	/// them, and the selected item.
	/// </summary>
	public class ListEditorPanelData
	{
		public ListEditorPanelData()
		{
			PanelCollection = new List<IPanelData>();
			LastSelectedIndex = -1;
		}

		public List<IPanelData> PanelCollection { get; set; }

		public Type TypeOfPanelToLoad { get; set; }

		public int LastSelectedIndex { get; set; }
	}
}
