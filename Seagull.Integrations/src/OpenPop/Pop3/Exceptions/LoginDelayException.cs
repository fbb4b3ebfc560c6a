namespace OpenPop.Pop3.Exceptions
{
	/// <summary>
	/// Thrown when a login was not allowed due to too fast reconnects
	/// </summary>
	public class LoginDelayException : PopClientException
	{
		/// <summary>
		/// Constructs a new LoginDelayException
		/// </summary>
		/// <param name="innerException">The inner exception that generated this exception</param>
		public LoginDelayException(PopServerException innerException)
			: base("Login denied because of recent connection to this maildrop. Increase time between connections.", innerException)
		{
		}
	}
}
