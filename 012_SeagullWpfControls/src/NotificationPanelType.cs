namespace Seagull.Wpf.Controls
{
	/// <summary>
	/// Indicates the type of notification panel.
	/// </summary>
	public enum NotificationPanelType
	{
		None = 0x0000,
		/// <summary>
		/// Values are not contiguous; code may rely on these exact numbers.
		/// </summary>
		Error = 0x0010,
		Warning = 0x0030,
		Information = 0x0040,
	}
}
