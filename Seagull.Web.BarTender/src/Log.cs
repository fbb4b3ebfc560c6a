using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Hosting;
using Seagull.Framework.Extensions;
using Seagull.Framework.IO;
using Seagull.Framework.Logging;

namespace Seagull.Web.BarTender
{
	/// <summary>
	/// Logging for the Print Portal.
	/// </summary>
	public class Log
	{
		#region Declarations
		private static Seagull.Framework.Logging.Log _log;
		private static LogLevel _minimumLogLevel = LogLevel.Trace;
		private static string _rootPath = string.Empty;
		#endregion

		#region Constructor
		static Log()
		{
			_log = new Seagull.Framework.Logging.Log();

			if (HttpContext.Current != null)
			{
				_rootPath = HttpContext.Current.Server.MapPath("~").TrimEnd('/');
			}
			else
			{
				_rootPath = HostingEnvironment.MapPath("~").TrimEnd('/');
			}

			//This needs to be set so that the location of the configuration file can be derived from the embedded XML file.
			System.Environment.SetEnvironmentVariable("PrintPortalRootFolder", _rootPath);

			//Now call Reload so that we pick up the environment variable.
			Seagull.Framework.Logging.LoggerConfiguration.Reload();

			//Get the minimum log level from the settings and propagate it down to the log. Note that this will not take effect until
			//the application is restarted, following a change in configuration
			_minimumLogLevel = GetMinimumLogLevel();
            Seagull.IO.Zatar.Log.SetMinimumLogLevel(_minimumLogLevel);
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// Write a Trace message to the log.
		/// </summary>
		public static void Trace(string message, params object[] args)
		{
			if (_minimumLogLevel == LogLevel.Trace)
			{
				LogMessage(LogLevel.Trace, FormatMessageWithCallerInformation(message), args);
			}
		}

		/// <summary>
		/// Write an Info message to the log.
		/// </summary>
		public static void Info(string message, params object[] args)
		{
			if (_minimumLogLevel == LogLevel.Trace || _minimumLogLevel == LogLevel.Info)
			{
				LogMessage(LogLevel.Info, FormatMessageWithCallerInformation(message), args);
			}
		}

		/// <summary>
		/// Write a Warning message to the log.
		/// </summary>
		public static void Warning(string message, params object[] args)
		{
			if (_minimumLogLevel != LogLevel.Error)
			{
				LogMessage(LogLevel.Warning, FormatMessageWithCallerInformation(message), args);
			}
		}

		/// <summary>
		/// Write an Error message to the log.
		/// </summary>
		public static void Error(string message, params object[] args)
		{
			LogMessage(LogLevel.Error, FormatMessageWithCallerInformation(message), args);
		}

		/// <summary>
		/// Write a log Exception message to the log.
		/// If print portal settings are configured to do detailed exception logging, the full stack trace will be included in the message.  If the print portal settings are
		/// not configured to do detailed exception logging, only the Message property of the exception will be included in the message.
		/// </summary>
		/// <param name="exception">The exception to be logged; may be null.</param>
		/// <param name="customMessage">A custom message to accompany the exception message.</param>
		/// <param name="customMessageArgs">Any custom message arguments.</param>
		public static void Exception(Exception exception, string customMessage = "", params object[] customMessageArgs)
		{
			string message = FormatMessageWithCallerInformation(customMessage) + ": Exception occurred";
			if (exception != null)
			{
				string exceptionText;
				if (ServerSettings.EnableDetailedExceptionLogging)
				{
					exceptionText = exception.ToString();
				}
				else
				{
					exceptionText = exception.FlattenMessage();
				}
				// With custom arguments the message is formatted, so braces in the exception text are escaped to stay literal.
				if (customMessageArgs != null && customMessageArgs.Length > 0)
				{
					exceptionText = exceptionText.Replace("{", "{{").Replace("}", "}}");
				}
				message += ": " + exceptionText;
			}
			LogMessage(LogLevel.Error, message, customMessageArgs);
		}
		#endregion

		#region Private Methods
		/// <summary>
		/// Determines whether we are logging all messages, or only warnings and errors
		/// </summary>
		/// <returns></returns>
		private static LogLevel GetMinimumLogLevel()
		{
			try
			{
				LogLevel logLevel = LogLevel.Error;

				bool foundLogLevel = false;

				IEnumerable<string> checkApplicationLogging = from line in System.IO.File.ReadAllLines(_rootPath + "/Web.config")
					   where line.ToLowerInvariant().Contains("minlevel=")
					   select line;

				foreach (string line in checkApplicationLogging)
				{
					string subString = "minlevel=\"";
					string lowerCaseLine = line.ToLowerInvariant().Trim();
					int index = lowerCaseLine.IndexOf(subString) + subString.Length;
					string substringWithoutSubString = lowerCaseLine.Remove(0, index);
					string substringInQuotes = substringWithoutSubString.Substring(0, substringWithoutSubString.IndexOf('"'));

					//minimumWriteLevel is set
					switch (substringInQuotes)
					{
						case "trace":
							return LogLevel.Trace;
						case "information":
						case "info":
							foundLogLevel = true;
							if (logLevel != LogLevel.Trace)
							{
								logLevel = LogLevel.Info;
							}
							continue;
						case "warning":
						case "warn":
							foundLogLevel = true;
							if (logLevel != LogLevel.Trace && logLevel != LogLevel.Info)
							{
								logLevel = LogLevel.Warning;
							}
							continue;
						case "error":
							foundLogLevel = true;
							continue;
					}

					if (logLevel != LogLevel.Trace)
					{
						logLevel = LogLevel.Trace;
					}
				}

				return foundLogLevel ? logLevel : LogLevel.Trace;
			}
			catch (Exception)
			{
				return LogLevel.Trace;
			}
		}

		/// <summary>
		/// Inserts information about the caller (class and method names) into the log message.
		/// </summary>
		/// <param name="message">The log message</param>
		/// <returns>The formatted log message</returns>
		private static string FormatMessageWithCallerInformation(string message)
		{
			var frame = new System.Diagnostics.StackFrame(2);
			if (frame != null)
			{
				var method = frame.GetMethod();
				if (method != null)
				{
					var methodName = method.Name;
					var className = method.DeclaringType == null ? "<Not Available>" : method.DeclaringType.Name;
					return string.Format("{0} {1}: {2}", className, methodName, message);
				}
			}
			return message;
		}

		/// <summary>
		/// Write the log message.
		/// </summary>
		private static void LogMessage(LogLevel level, string message, params object[] args)
		{
			switch (level)
			{
				case LogLevel.Error:
					_log.Error(message, args); break;
				case LogLevel.Warning:
					_log.Warning(message, args); break;
				case LogLevel.Info:
					_log.Info(message, args); break;
				case LogLevel.Trace:
				default:
					_log.Trace(message, args); break;
			}
		}
		#endregion
	}
}
