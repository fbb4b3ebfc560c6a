/*
 * Sends raw print bytes to a network printer over TCP. SendPrintCode reports the outcome in a
 * PrintProperties instead of throwing: Success plus an ErrorMessage, which is empty on success.
 * JobName is never set here.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using NLog;

namespace Seagull.Web.Client
{
	public class PrintProperties
	{
		private bool _success;

		private string _errorMessage;

		private string _jobName;

		public bool Success
		{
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

		public string JobName
		{
			get
			{
				return _jobName;
			}
			set
			{
				_jobName = value;
			}
		}
	}

	public class Printer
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

		public Printer([MarshalAs(UnmanagedType.U1)] bool isImpersonated)
		{
			_logger = LogManager.GetCurrentClassLogger();
			_isImpersonated = isImpersonated;
		}

		public PrintProperties SendPrintCode(string ipAddress, int portNumber, byte[] printCodeBytes)
		{
			PrintProperties result = new PrintProperties();
			Socket socket = null;
			try
			{
				IPAddress address = null;
				// Only literal IPv4 or IPv6 text parses; a host name such as "printer1" fails
				// here, and no DNS lookup is made.
				bool parsed = IPAddress.TryParse(ipAddress, out address);
				if (!parsed)
				{
					result.ErrorMessage = ipAddress + " is not a valid IP address.";
					// parsed is always false at this point, so Success is false.
					result.Success = parsed;
					return result;
				}
				IPEndPoint remoteEP = new IPEndPoint(address, portNumber);
				// Taking the family from the parsed address lets the same code open IPv4 and IPv6
				// sockets.
				socket = new Socket(address.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
				socket.Connect(remoteEP);
				socket.Send(printCodeBytes);
				result.ErrorMessage = string.Empty;
				result.Success = true;
			}
			catch (Exception ex)
			{
				// Connection failures, send failures and an out-of-range port (IPEndPoint rejects
				// values above 65535) all end up here.
				string message = $"An error occurred printing to IP address {ipAddress} on port {portNumber}. Error: {ex.Message}";
				_logger.ErrorException(message, ex);
				result.Success = false;
				result.ErrorMessage = message;
			}
			finally
			{
				// The socket is still null when parsing failed or the Socket constructor threw, so
				// the close is skipped.
				socket?.Close();
			}
			return result;
		}
	}
}
