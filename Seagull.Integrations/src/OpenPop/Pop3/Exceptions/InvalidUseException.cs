namespace OpenPop.Pop3.Exceptions {
	/// <summary>
	/// Thrown when an action is taken on a Pop3Client that is in the wrong state.
	/// <example>Logging in when already logged in.</example>
	/// <example>Retrieving headers when not logged in.</example>
	/// </summary>
	public class InvalidUseException : PopClientException {
		/// <summary>
		/// Constructs a new InvalidUseException with the given message.
		/// </summary>
		/// <param name="message">The message to use as Message.</param>
		public InvalidUseException(string message) : base(message) {
		
		}
	}
}
