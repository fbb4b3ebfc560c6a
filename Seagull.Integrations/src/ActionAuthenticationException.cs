using System;
using Seagull.Framework.Logging;

namespace Seagull.Integrations
{
	/// <summary>
	/// An exception thrown when the item to process is not authorized to be edited.
	/// </summary>
	public class ActionAuthenticationException : Exception
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public ActionAuthenticationException(string message) : base(message)
		{ }

		/// <summary>
		/// Constructor
		/// </summary>
		public ActionAuthenticationException(string format, params object[] args) : base(string.Format(format, args))
		{ }
	}
}
