using System.ComponentModel;
using System.Windows.Media;
using PrintStation.Controls.ListEditor.Windows;

namespace PrintStation.Controls.ListEditor.DataLayer
{
	/// <summary>
	/// One row of the list editor: the name and image it shows and the panel that edits its data.
	/// </summary>
	public class ListEditorPanelListItem : INotifyPropertyChanged
	{
		// Kept as object so that the rows load where no presentation assembly does (the list logic is tested under Mono).
		private object _image;
		private string _nameToDisplay;
		private string _editedLabel;
		private string _warningLabel;

		public event PropertyChangedEventHandler PropertyChanged;

		public ImageSource Image
		{
			get { return (ImageSource)_image; }
			set { _image = value; OnPropertyChanged("Image"); }
		}

		public string NameToDisplay
		{
			get { return _nameToDisplay; }
			set { _nameToDisplay = value; OnPropertyChanged("NameToDisplay"); }
		}

		public IDynamicPanel Panel { get; set; }

		public string EditedLabel
		{
			get { return _editedLabel; }
			set { _editedLabel = value; OnPropertyChanged("EditedLabel"); }
		}

		public string WarningLabel
		{
			get { return _warningLabel; }
			set { _warningLabel = value; OnPropertyChanged("WarningLabel"); }
		}

		/// <summary>
		/// A copy with its own panel (a deep copy of this item's panel), for copy and paste.
		/// </summary>
		public ListEditorPanelListItem Clone()
		{
			return new ListEditorPanelListItem
			{
				Image = Image,
				NameToDisplay = NameToDisplay,
				Panel = Panel != null ? Panel.Clone() : null,
			};
		}

		private void OnPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}
}
