/*
 * Result holder for a licence call: a success flag, an error message, the licence string and the
 * decrypted print code.
 */
using System.Runtime.InteropServices;
using NLog;

namespace Seagull.Web.Client
{
	public class LicenseProperties
	{
		private string _license;

		private bool _success;

		private string _errorMessage;

		private byte[] _decryptedPrintCode;

		/// <summary>
		/// Nothing here ties this value to the length of DecryptedPrintCode; callers set each one
		/// separately.
		/// </summary>
		private int _printCodeLength;

		public string License
		{
			get
			{
				return _license;
			}
			set
			{
				_license = value;
			}
		}

		public bool Success
		{
			// U1 marshals the bool as a single byte.
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return _success;
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				_success = value;
			}
		}

		public string ErrorMessage
		{
			get
			{
				return _errorMessage;
			}
			set
			{
				_errorMessage = value;
			}
		}

		public byte[] DecryptedPrintCode
		{
			get
			{
				return _decryptedPrintCode;
			}
			set
			{
				_decryptedPrintCode = value;
			}
		}

		public int PrintCodeLength
		{
			get
			{
				return _printCodeLength;
			}
			set
			{
				_printCodeLength = value;
			}
		}
	}
}
