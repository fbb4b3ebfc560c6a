namespace Seagull.Wpf.Controls
{
	using System.Text.RegularExpressions;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Documents;

	/// <summary>
	/// A notice across a page: an icon and colours chosen by <see cref="PanelType"/>, and a text whose [bracketed]
	/// parts become hyperlinks (when the type has DisplayHyperlinks); clicking one raises HyperlinkClick with its text as id.
	/// </summary>
	public class NotificationPanel : Control
	{
		public static readonly DependencyProperty PanelTypeProperty = DependencyProperty.Register("PanelType",
			typeof(NotificationPanelType), typeof(NotificationPanel), new PropertyMetadata(NotificationPanelType.None, OnPanelChanged));

		public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text",
			typeof(string), typeof(NotificationPanel), new PropertyMetadata(null, OnPanelChanged));

		private static readonly DependencyPropertyKey PanelStylePropertyKey = DependencyProperty.RegisterReadOnly("PanelStyle",
			typeof(Style), typeof(NotificationPanel), new PropertyMetadata(null));

		public static readonly DependencyProperty PanelStyleProperty = PanelStylePropertyKey.DependencyProperty;

		public static readonly RoutedEvent HyperlinkClickEvent = EventManager.RegisterRoutedEvent("HyperlinkClick",
			RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(NotificationPanel));

		private static readonly Regex LinkPattern = new Regex(@"\[([^\]]+)\]");

		static NotificationPanel()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(NotificationPanel), new FrameworkPropertyMetadata(typeof(NotificationPanel)));
		}

		public NotificationPanelType PanelType
		{
			get { return (NotificationPanelType)GetValue(PanelTypeProperty); }
			set { SetValue(PanelTypeProperty, value); }
		}

		public string Text
		{
			get { return (string)GetValue(TextProperty); }
			set { SetValue(TextProperty, value); }
		}

		/// <summary>The style of the panel chosen for the type (icon and colours), from Themes/Generic.xaml.</summary>
		public Style PanelStyle
		{
			get { return (Style)GetValue(PanelStyleProperty); }
		}

		public event RoutedEventHandler HyperlinkClick
		{
			add { AddHandler(HyperlinkClickEvent, value); }
			remove { RemoveHandler(HyperlinkClickEvent, value); }
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			Update();
		}

		private static void OnPanelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((NotificationPanel)d).Update();
		}

		private void Update()
		{
			var panel = NotificationPanelKind.PanelFor(PanelType);
			Visibility = panel == null ? Visibility.Collapsed : Visibility.Visible;
			SetValue(PanelStylePropertyKey, panel == null ? null : TryFindResource(new ComponentResourceKey(typeof(NotificationPanel), panel)) as Style);

			var textBlock = GetTemplateChild("PART_Text") as TextBlock;
			if (textBlock == null)
				return;
			textBlock.Inlines.Clear();
			var text = Text ?? string.Empty;
			if (!NotificationPanelKind.ShowsHyperlinks(PanelType))
			{
				textBlock.Inlines.Add(new Run(LinkPattern.Replace(text, "$1")));
				return;
			}
			var position = 0;
			foreach (Match match in LinkPattern.Matches(text))
			{
				textBlock.Inlines.Add(new Run(text.Substring(position, match.Index - position)));
				var id = match.Groups[1].Value;
				var link = new Hyperlink(new Run(id));
				link.Click += (s, e) => RaiseEvent(new HyperlinkClickEventArgs(HyperlinkClickEvent, this, id));
				textBlock.Inlines.Add(link);
				position = match.Index + match.Length;
			}
			textBlock.Inlines.Add(new Run(text.Substring(position)));
		}
	}
}
