/*
 * Attaches to a TextBlock and, when the right mouse button is released over it, stores the
 * characters around the click point in the RightClickedChars dependency property, where bindings
 * can read them. OnConnectHandlers removes the handler before adding it, so connecting twice still
 * leaves a single subscription. The handler turns the mouse position into a TextPointer and reads
 * up to one character on each side within the same text run. It stores those characters, or an
 * empty string when neither side has text.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Documents;
using Seagull.Wpf.Interactivity.Behaviors;

namespace TorraTia.Behaviors
{
	public class RightClickSelectCharBehavior : BehaviorBase<TextBlock>
	{
		private const int MaxChars = 1;
		private char[] _buffer = new char[RightClickSelectCharBehavior.MaxChars];
		private StringBuilder _builder = new StringBuilder();

		public static readonly DependencyProperty RightClickedCharsProperty
			= DependencyProperty.Register("RightClickedChars", typeof(string), typeof(RightClickSelectCharBehavior), new PropertyMetadata(null));

		public string RightClickedChars
		{
			get { return (string)GetValue(RightClickedCharsProperty); }
			set { SetValue(RightClickedCharsProperty, value); }
		}


		public override void OnConnectHandlers()
		{
			AssociatedObject.MouseRightButtonUp -= OnAssociatedObjectMouseRightButtonUp;
			AssociatedObject.MouseRightButtonUp += OnAssociatedObjectMouseRightButtonUp;
		}

		public override void OnDisconnectHandlers()
		{
			AssociatedObject.MouseRightButtonUp -= OnAssociatedObjectMouseRightButtonUp;
		}

		private void OnAssociatedObjectMouseRightButtonUp(object sender, MouseButtonEventArgs e)
		{			// get the textblock
			TextBlock o = sender as TextBlock;

			if (o == null) return;
			TextPointer p = o.GetPositionFromPoint(e.GetPosition(o), true);

			// A null pointer returns early and leaves the previous RightClickedChars value
			// unchanged.
			if (p == null) return;

			_builder.Clear();

			// get some chars out to format it out in string
			if (p.GetTextInRun(LogicalDirection.Backward, _buffer, 0, RightClickSelectCharBehavior.MaxChars) > 0)
			{
				_builder.Append(_buffer[0]);
			}

			// Clicking between 'a' and 'b' in "ab" yields "ab"; at the run's start only this
			// forward read succeeds, yielding "a".
			if (p.GetTextInRun(LogicalDirection.Forward, _buffer, 0, RightClickSelectCharBehavior.MaxChars) > 0)
			{
				_builder.Append(_buffer[0]);
			}

			if (_builder.Length > 0)
			{
				// RightClickedChars doesn't care about the push/pull syncronization bug
				// because they're both side of the same street so to speak
				this.RightClickedChars = _builder.ToString();
			}
			else
			{
				this.RightClickedChars = String.Empty;
			}
  		}
	}
}
