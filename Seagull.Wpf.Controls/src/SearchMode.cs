namespace Seagull.Wpf.Controls
{
	/// <summary>
	/// Determines when to search after the user typed in a new search text.
	/// </summary>
	public enum SearchMode
	{
		/// <summary>
		/// Search for each keystroke the user enters into the search textbox.
		/// </summary>
		Instant,

		/// <summary>
		/// Delay searching after the user types until after a specified amount of time has passed.
		/// </summary>
		Delayed
	}
}
