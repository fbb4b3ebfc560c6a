using System;

namespace OpenPop.Pop3.Exceptions
{
	/// <summary>
    /// Exception that is thrown when a connection cannot be established with <seealso cref="OpenPop.Pop3.Pop3Client"/>.
	/// </summary>
    public class PopServerNotFoundException : PopClientException
	{
        /// <summary>
        /// The only constructor demands an inner exception, so this type always wraps the failure
        /// that prevented the connection.
        /// </summary>
        public PopServerNotFoundException(string message, Exception innerException)
			: base(message, innerException)
		{
		}
	}
}
