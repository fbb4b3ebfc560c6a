/*
 * Carries routed-event data plus an optional hyperlink identifier, so a handler can tell which
 * hyperlink was clicked; the constructors mirror the three RoutedEventArgs forms, each with and
 * without that identifier.
 */
namespace Seagull.Wpf.Controls
{
	using System.Windows;

	public class HyperlinkClickEventArgs : RoutedEventArgs
	{
		#region Constructors

		public HyperlinkClickEventArgs()
			: base()
		{ }

		public HyperlinkClickEventArgs(RoutedEvent routedEvent)
			: base(routedEvent)
		{ }

		public HyperlinkClickEventArgs(RoutedEvent routedEvent, object source)
			: base(routedEvent, source)
		{ }

		public HyperlinkClickEventArgs(string hyperlinkId)
			: base()
		{
			this.HyperlinkId = hyperlinkId;
		}

		public HyperlinkClickEventArgs(RoutedEvent routedEvent, string hyperlinkId)
			: base(routedEvent)
		{
			this.HyperlinkId = hyperlinkId;
		}

		public HyperlinkClickEventArgs(RoutedEvent routedEvent, object source, string hyperlinkId)
			: base(routedEvent, source)
		{
			this.HyperlinkId = hyperlinkId;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Stays null when built by one of the first three constructors; because it has a public
		/// setter, it can be filled in after construction.
		/// </summary>
		public string HyperlinkId { get; set; }

		#endregion
	}
}
