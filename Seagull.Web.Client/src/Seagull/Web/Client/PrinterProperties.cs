/*
 * Describes one installed printer: its system name, display name, default flag, model, location
 * and port. The port is a plain string here, not a PortProperties.
 */
using System.Runtime.InteropServices;
using NLog;

namespace Seagull.Web.Client
{
	public class PrinterProperties
	{
		private string _printerName;

		private string _displayName;

		private bool _isDefault;

		private string _model;

		private string _location;

		private string _port;

		public string PrinterName
		{
			get
			{
				return _printerName;
			}
			set
			{
				_printerName = value;
			}
		}

		public string DisplayName
		{
			get
			{
				return _displayName;
			}
			set
			{
				_displayName = value;
			}
		}

		public bool IsDefault
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return _isDefault;
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				_isDefault = value;
			}
		}

		public string Model
		{
			get
			{
				return _model;
			}
			set
			{
				_model = value;
			}
		}

		public string Location
		{
			get
			{
				return _location;
			}
			set
			{
				_location = value;
			}
		}

		public string Port
		{
			get
			{
				return _port;
			}
			set
			{
				_port = value;
			}
		}
	}
}
