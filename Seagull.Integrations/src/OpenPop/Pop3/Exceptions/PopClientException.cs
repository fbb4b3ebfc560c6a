using System;

namespace OpenPop.Pop3.Exceptions
{
	/// <summary>
	/// Exception that is thrown when a general error occurs in the <seealso cref="OpenPop.Pop3.Pop3Client"/>.
	/// </summary>
	public abstract class PopClientException : Exception
	{
        /// <summary>
        /// Both arguments are required. The base constructor runs before these checks, so a null
        /// argument throws ArgumentNullException only after the base exception is built.
        /// </summary>
        protected PopClientException(string message, Exception innerException)
			: base(message, innerException)
		{
			if(message == null)
				throw new ArgumentNullException("message");
            if(innerException == null)
                throw new ArgumentNullException("innerException");
		}

        /// <summary>
        /// Constructs a new <see cref="PopClientException"/> with a providede message.
        /// </summary>
        /// <param name="message">The message to include with this exception</param>
        protected PopClientException(string message)
            : base(message)
        {
            // Only the message is required here, for errors that have no underlying cause.
            if (message == null)
                throw new ArgumentNullException("message");
        }
	}
}
