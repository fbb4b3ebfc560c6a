namespace TorraTia.Components.ViewModels
{
	/// <summary>
	/// A status a page shows (its status indicator): a message and the image (pack URI) beside it.
	/// </summary>
	public class StatusMessageViewModel
	{
		public StatusMessageViewModel(string imageSource, string statusMessage)
		{
			ImageSource = imageSource;
			StatusMessage = statusMessage;
		}

		public string ImageSource { get; private set; }

		public string StatusMessage { get; private set; }
	}
}
