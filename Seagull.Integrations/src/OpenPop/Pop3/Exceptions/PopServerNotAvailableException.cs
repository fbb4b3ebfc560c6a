using System;

namespace OpenPop.Pop3.Exceptions
{
	/// <summary>
	/// Thrown when a POP3 server cannot be found, or is not started but really exists.
	/// </summary>
	public class PopServerNotAvailableException : PopClientException
	{
		/// <summary>
		/// Constructs the exception
		/// </summary>
		/// <param name="message">The message of the exception</param>
		/// <param name="innerException">The exception that is the cause of this exception</param>
		public PopServerNotAvailableException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}
}
