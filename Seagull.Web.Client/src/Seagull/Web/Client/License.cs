/*
 * Answers every licence request with a failed LicenseProperties and logs it at error level. Both
 * CreateLicense overloads and CheckLicenseAndDecrypt route through Refuse.
 */
using System.Runtime.InteropServices;
using NLog;

namespace Seagull.Web.Client
{
	public class License
	{
		private bool _isImpersonated;

		private Logger _logger;

		public bool IsImpersonated
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return _isImpersonated;
			}
		}

		public License([MarshalAs(UnmanagedType.U1)] bool isImpersonated)
		{
			_isImpersonated = isImpersonated;
			_logger = LogManager.GetCurrentClassLogger();
		}

		// Stand-in for the native print-licence mechanism, which is not in this tree: it issues no
		// licence and decrypts nothing, so every request is refused.
		private const string NotLicensed = "No print licence is available.";

		public LicenseProperties CreateLicense(string printerModel)
		{
			// The one-argument overload passes a null licence type.
			return CreateLicense(null, printerModel);
		}

		public LicenseProperties CreateLicense(string licenseType, string printerModel)
		{
			return Refuse(licenseType, printerModel);
		}

		/// <summary>
		/// printCode is not read; the result depends only on Refuse.
		/// </summary>
		public LicenseProperties CheckLicenseAndDecrypt(string licenseType, string printerModel, string printCode)
		{
			return Refuse(licenseType, printerModel);
		}

		private LicenseProperties Refuse(string licenseType, string printerModel)
		{
			_logger.Error("{0} licence for printer model {1} refused: {2}", licenseType, printerModel, NotLicensed);
			// License, DecryptedPrintCode and PrintCodeLength stay at their defaults.
			LicenseProperties result = new LicenseProperties();
			result.Success = false;
			result.ErrorMessage = NotLicensed;
			return result;
		}
	}
}
