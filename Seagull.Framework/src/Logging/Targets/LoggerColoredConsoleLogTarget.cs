/*
 * Builds a colored console target for NLog.
 */
namespace Seagull.Framework.Logging.Targets
{
	using NLog;
	using NLog.Targets;

	public class LoggerColoredConsoleLogTarget : LoggerTarget
	{
		public LoggerColoredConsoleLogTarget()
		{
			this.Name = "ColoredConsoleTarget";
		}

		public override Target CreateTarget()
		{
			var target = new ColoredConsoleTarget();
			target.Layout = this.Layout;
			// NLog applies the first rule that matches, so the error rule comes first. Otherwise
			// errors, which also satisfy the warning rule, would show as yellow on blue.
			target.RowHighlightingRules.Add(new ConsoleRowHighlightingRule("level >= LogLevel.Error", ConsoleOutputColor.White, ConsoleOutputColor.Red));
			target.RowHighlightingRules.Add(new ConsoleRowHighlightingRule("level >= LogLevel.Warn", ConsoleOutputColor.Yellow, ConsoleOutputColor.DarkBlue));

			return target;
		}

	}
}
