#region Using directives

#endregion

namespace OpenPop.Mime
	{
	/// <summary>
	/// Events that are fired by a logger.
	/// </summary>
	public static class DefaultLogger
		{
		/// <summary>
		/// Logs an error message. Does nothing.
		/// </summary>
		/// <param name="message">The message to log</param>
		internal static void LogError(string message)
			{
			}

		/// <summary>
		/// Logs a standard message. Does nothing.
		/// </summary>
		/// <param name="message">The message to log</param>
		internal static void LogDebug(string message)
			{
			}
		}
	}
