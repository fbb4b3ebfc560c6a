/*
 * Holds an impersonation flag and a class logger; its only member is the IsImpersonated getter.
 */
using System.Runtime.InteropServices;
using NLog;

namespace Seagull.Web.Client
{
	public class Printers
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

		public Printers([MarshalAs(UnmanagedType.U1)] bool isImpersonated)
		{
			_isImpersonated = isImpersonated;
			_logger = LogManager.GetCurrentClassLogger();
		}
	}
}
