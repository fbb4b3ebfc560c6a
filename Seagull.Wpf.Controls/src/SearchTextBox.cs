namespace Seagull.Wpf.Controls
{
	using System;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;
	using System.Windows.Threading;

	/// <summary>
	/// A text box for search text: raises Search at each keystroke (SearchMode.Instant) or once typing has paused for
	/// SearchEventTimeDelay (SearchMode.Delayed), and at once on Enter; Escape clears it.
	/// </summary>
	public class SearchTextBox : TextBox
	{
		public static readonly DependencyProperty SearchModeProperty = DependencyProperty.Register("SearchMode",
			typeof(SearchMode), typeof(SearchTextBox), new PropertyMetadata(SearchMode.Instant));

		public static readonly DependencyProperty SearchEventTimeDelayProperty = DependencyProperty.Register("SearchEventTimeDelay",
			typeof(Duration), typeof(SearchTextBox), new PropertyMetadata(new Duration(TimeSpan.FromMilliseconds(500)), OnDelayChanged));

		private static readonly DependencyPropertyKey HasTextPropertyKey = DependencyProperty.RegisterReadOnly("HasText",
			typeof(bool), typeof(SearchTextBox), new PropertyMetadata(false));

		public static readonly DependencyProperty HasTextProperty = HasTextPropertyKey.DependencyProperty;

		public static readonly RoutedEvent SearchEvent = EventManager.RegisterRoutedEvent("Search",
			RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SearchTextBox));

		private readonly DispatcherTimer _delayTimer;

		public SearchTextBox()
		{
			_delayTimer = new DispatcherTimer { Interval = SearchEventTimeDelay.TimeSpan };
			_delayTimer.Tick += (s, e) =>
			{
				_delayTimer.Stop();
				RaiseSearchEvent();
			};
		}

		public SearchMode SearchMode
		{
			get { return (SearchMode)GetValue(SearchModeProperty); }
			set { SetValue(SearchModeProperty, value); }
		}

		public Duration SearchEventTimeDelay
		{
			get { return (Duration)GetValue(SearchEventTimeDelayProperty); }
			set { SetValue(SearchEventTimeDelayProperty, value); }
		}

		public bool HasText
		{
			get { return (bool)GetValue(HasTextProperty); }
		}

		public event RoutedEventHandler Search
		{
			add { AddHandler(SearchEvent, value); }
			remove { RemoveHandler(SearchEvent, value); }
		}

		protected override void OnTextChanged(TextChangedEventArgs e)
		{
			base.OnTextChanged(e);
			SetValue(HasTextPropertyKey, Text.Length != 0);
			if (SearchMode == SearchMode.Instant)
			{
				RaiseSearchEvent();
			}
			else
			{
				_delayTimer.Stop();
				_delayTimer.Start();
			}
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			if (e.Key == Key.Enter)
			{
				_delayTimer.Stop();
				RaiseSearchEvent();
				e.Handled = true;
			}
			else if (e.Key == Key.Escape && HasText)
			{
				Clear();
				e.Handled = true;
			}
			else
			{
				base.OnKeyDown(e);
			}
		}

		private static void OnDelayChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var box = (SearchTextBox)d;
			box._delayTimer.Interval = ((Duration)e.NewValue).TimeSpan;
		}

		private void RaiseSearchEvent()
		{
			RaiseEvent(new RoutedEventArgs(SearchEvent, this));
		}
	}
}
