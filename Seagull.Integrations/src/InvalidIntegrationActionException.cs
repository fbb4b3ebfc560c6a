using System;

namespace Seagull.Integrations
{
	/// <summary>
	/// Both constructors pass their text straight to Exception; the format overload throws
	/// FormatException when placeholders and args do not match.
	/// </summary>
	public class InvalidIntegrationActionException : Exception
	{
        /// <summary>
		/// Constructor
		/// </summary>
		/// <param name="message">Exception message</param>
		public InvalidIntegrationActionException(string message) : base(message) { }

        /// <summary>
		/// Constructor
		/// </summary>
		/// <param name="format">Exception message format string</param>
        /// <param name="args">An object array that contains zero or more objects to format.</param>
        public InvalidIntegrationActionException(string format, params object[] args)
            : base(string.Format(format, args)) { }
	}
}
