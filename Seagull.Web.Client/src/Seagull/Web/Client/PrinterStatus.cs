/*
 * Reads a printer's status through DriverInteropLibrary. PrinterStatus opens the driver printer in
 * its constructor and catches any failure, storing the message instead of throwing. GetStatus then
 * either copies Status, ExtendedStatus and StatusText into a PrinterStatusInformation, or returns
 * the stored message with SuccessfullyRetrieved false. Dispose releases the driver printer and
 * nulls it. After that, GetStatus takes the failure path, and if construction succeeded the stored
 * message is empty, so the result has SuccessfullyRetrieved false and an empty ErrorMessage.
 */
using System;
using System.Runtime.InteropServices;
using DriverInteropLibrary;
using NLog;
using StatusFlags = DriverInteropLibrary.PrinterStatusFlags;
using ExtendedStatusFlags = DriverInteropLibrary.PrinterExtendedStatusFlags;

namespace Seagull.Web.Client
{
	public class PrinterStatusInformation
	{
		/// <summary>
		/// True only when GetStatus read all three driver values.
		/// </summary>
		private bool _successfullyRetrieved;

		private string _errorMessage;

		private StatusFlags _statusFlags;

		private ExtendedStatusFlags _extendedStatusFlags;

		private string _statusText;

		public bool SuccessfullyRetrieved
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return _successfullyRetrieved;
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				_successfullyRetrieved = value;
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

		public StatusFlags StatusFlags
		{
			get
			{
				return _statusFlags;
			}
			set
			{
				_statusFlags = value;
			}
		}

		public ExtendedStatusFlags ExtendedStatusFlags
		{
			get
			{
				return _extendedStatusFlags;
			}
			set
			{
				_extendedStatusFlags = value;
			}
		}

		public string StatusText
		{
			get
			{
				return _statusText;
			}
			set
			{
				_statusText = value;
			}
		}
	}

	public class PrinterStatus : IDisposable
	{
		private Logger _logger;

		private string _printerName;

		private string _errorMessage;

		private DriverInteropLibrary.Printer _driverInteropPrinter;

		public PrinterStatus(string printerName)
		{
			_logger = LogManager.GetCurrentClassLogger();
			_printerName = printerName;
			_errorMessage = string.Empty;
			_driverInteropPrinter = null;
			// Initialize never throws, so construction succeeds even for an unknown printer name.
			Initialize();
		}

		public PrinterStatusInformation GetStatus()
		{
			PrinterStatusInformation printerStatusInformation = new PrinterStatusInformation();
			// The failure path returns early, so the flag has to start as false.
			printerStatusInformation.SuccessfullyRetrieved = false;
			DriverInteropLibrary.Printer driverInteropPrinter = _driverInteropPrinter;
			if (driverInteropPrinter == null)
			{
				printerStatusInformation.ErrorMessage = _errorMessage;
				return printerStatusInformation;
			}
			// The driver properties are read live on each call; nothing is cached between calls.
			printerStatusInformation.StatusFlags = driverInteropPrinter.Status;
			printerStatusInformation.ExtendedStatusFlags = _driverInteropPrinter.ExtendedStatus;
			printerStatusInformation.StatusText = _driverInteropPrinter.StatusText;
			printerStatusInformation.SuccessfullyRetrieved = true;
			printerStatusInformation.ErrorMessage = string.Empty;
			return printerStatusInformation;
		}

		public string GetPrinterName()
		{
			return _printerName;
		}

		private void Initialize()
		{
			try
			{
				// On success the error message stays empty, as set in the constructor.
				_driverInteropPrinter = new DriverInteropLibrary.Printer(_printerName);
			}
			catch (Exception ex)
			{
				string text = $"An error occurred querying status information for printer {_printerName}. Error: {ex.Message}";
				_logger.ErrorException(text, ex);
				_errorMessage = text;
				// Leaving the field null is what later sends GetStatus down its failure path.
				_driverInteropPrinter = null;
			}
		}

		/// <summary>
		/// Only the disposing path releases anything. Nulling the field keeps a second Dispose from
		/// disposing the driver printer twice.
		/// </summary>
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				DriverInteropLibrary.Printer driverInteropPrinter = _driverInteropPrinter;
				if (driverInteropPrinter != null)
				{
					driverInteropPrinter.Dispose();
					_driverInteropPrinter = null;
				}
			}
		}

		public void Dispose()
		{
			Dispose(disposing: true);
			GC.SuppressFinalize(this);
		}
	}
}
