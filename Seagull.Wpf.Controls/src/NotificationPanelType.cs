namespace Seagull.Wpf.Controls
{
	using System;

	/// <summary>
	/// Indicates the type of notification panel: the high nibble is the kind of panel, the low nibble holds flags
	/// such as <see cref="DisplayHyperlinks"/> that combine with a kind (IsError | DisplayHyperlinks).
	/// </summary>
	[Flags]
	public enum NotificationPanelType
	{
		None = 0x0000,
		/// <summary>
		/// Values are not contiguous; code may rely on these exact numbers.
		/// </summary>
		Error = 0x0010,
		Warning = 0x0030,
		Information = 0x0040,
		WarningLight = 0x0020,
		Critical = 0x0050,
		Processing = 0x0060,
		IsError = Error,
		IsWarning = Warning,
		IsInformation = Information,
		/// <summary>
		/// Flag: the text's [bracketed] parts are shown as hyperlinks that raise HyperlinkClick.
		/// </summary>
		DisplayHyperlinks = 0x0001,
	}
}
