namespace Seagull.Wpf.Controls
{
	/// <summary>
	/// How a <see cref="NotificationPanel"/> shows a <see cref="NotificationPanelType"/>: which panel (the resource key
	/// of its template in Themes/Generic.xaml) and whether the text's links are live. Kept apart from the control so it
	/// needs no window.
	/// </summary>
	public static class NotificationPanelKind
	{
		private const int KindMask = 0x00F0;

		/// <summary>The panel for the type's kind; None (or an unknown kind) shows no panel (null).</summary>
		public static string PanelFor(NotificationPanelType type)
		{
			switch ((NotificationPanelType)((int)type & KindMask))
			{
				case NotificationPanelType.Error:
					return "ErrorPanel";
				case NotificationPanelType.WarningLight:
					return "WarningLightPanel";
				case NotificationPanelType.Warning:
					return "WarningPanel";
				case NotificationPanelType.Information:
					return "InformationPanel";
				case NotificationPanelType.Critical:
					return "CriticalPanel";
				case NotificationPanelType.Processing:
					return "ProcessingPanel";
				default:
					return null;
			}
		}

		public static bool ShowsHyperlinks(NotificationPanelType type)
		{
			return (type & NotificationPanelType.DisplayHyperlinks) == NotificationPanelType.DisplayHyperlinks;
		}
	}
}
