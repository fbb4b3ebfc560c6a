namespace Seagull.Framework.Logging.Targets
{
	using System;
	using System.Collections.Generic;
	using NLog;
	using NLog.Layouts;
	using NLog.Targets;

	/// <summary>
	/// Hands each log event to the LogEvent handlers: the event's Fields hold every layout of
	/// LogEventLayouts rendered for it, keyed by the layout in single quotes (e.g. "'${level}'").
	/// An event logged with the LoggerCalledFromMethod property (by a handler itself) is not handed
	/// on again.
	/// </summary>
	public class LoggerMethodLogTarget : LoggerTarget
	{
		private readonly List<string> _logEventLayouts = new List<string>();

		public LoggerMethodLogTarget()
		{
			this.Name = "MethodTarget";
		}

		public event EventHandler<LoggerEventArgs> LogEvent;

		public List<string> LogEventLayouts
		{
			get { return _logEventLayouts; }
		}

		public override Target CreateTarget()
		{
			return new MethodCallTarget(this);
		}

		private class MethodCallTarget : TargetWithLayout
		{
			private readonly LoggerMethodLogTarget _owner;

			public MethodCallTarget(LoggerMethodLogTarget owner)
			{
				_owner = owner;
				Layout = owner.Layout;
			}

			protected override void Write(LogEventInfo logEvent)
			{
				var handler = _owner.LogEvent;
				if (handler == null || logEvent.Properties.ContainsKey("LoggerCalledFromMethod"))
					return;

				var args = new LoggerEventArgs();
				foreach (string layout in _owner.LogEventLayouts)
				{
					args.Fields["'" + layout + "'"] = new SimpleLayout(layout).Render(logEvent);
				}
				handler(_owner, args);
			}
		}
	}
}
