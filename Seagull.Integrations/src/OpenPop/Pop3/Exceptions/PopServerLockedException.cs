using System;

namespace OpenPop.Pop3.Exceptions
{
	/// <summary>
	/// Exception thrown when the server tells me the inbox is locked
	/// This could happen if the same user is logged in twice
	/// and it's also noted that something like this happenes when
	/// AOL's email server reports it have been locket when an
	/// invalid password is given
	/// </summary>
	/// <example>
	/// The exact response from the Pop3-Server could be:
	/// <code>
	/// [EOF] -ERR Mailbox lock already present[EOF]
	/// </code>
	/// </example>
	public class PopServerLockedException : PopClientException
	{
		/// <summary>
		/// Creates an exception with a fixed error message and the <paramref name="innerException"/> as inner exception
		/// </summary>
		public PopServerLockedException(PopServerException innerException) : base("The account is locked or in use", innerException)
		{
		}
	}
}
