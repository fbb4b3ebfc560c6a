using System;
using System.Security.Cryptography;
using System.Text;

namespace OpenPop.Pop3
{
	/// <summary>
	/// Handles creation of Apops. This class cannot be created, and has only static members
	/// </summary>
	internal static class Apop
	{
		/// <summary>
		/// Creates a MD5 hash from an array of bytes.<br />
		/// Used in the Pop3 protocol APOP command
		/// </summary>
		/// <param name="password">The password in ASCII char set to hash</param>
		/// <param name="serverTimestamp">The timestamp of the server greeting</param>
		/// <returns>A MD5 hash of the content password+serverTimestamp</returns>
		public static string ComputeDigest(string password, string serverTimestamp)
		{
			if (password == null)
				throw new ArgumentNullException("password");
			if (serverTimestamp == null)
				throw new ArgumentNullException("serverTimestamp");

			// APOP hashes the greeting timestamp followed by the password, so the order of this
			// concatenation matters. Characters outside ASCII become '?' before hashing.
			byte[] bytesToComputeDigestFor = Encoding.ASCII.GetBytes(serverTimestamp + password);
			
			using(MD5 md5 = new MD5CryptoServiceProvider())
			{
				// Compute the digest
				byte[] digest = md5.ComputeHash(bytesToComputeDigestFor);

				// Make an ASCII string in lower case
				string digestString = BitConverter.ToString(digest).Replace("-", "");
				// The server expects 32 lowercase hex characters, while BitConverter gives
				// uppercase pairs joined by dashes.
				digestString = digestString.ToLowerInvariant();

				return digestString;
			}
		}
	}
}
