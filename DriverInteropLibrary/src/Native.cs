using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;

namespace DriverInteropLibrary
{
	// The native halves of the wrappers: each calls the Windows spooler, security or shell API.

	public unsafe partial class Printer
	{
		private const uint PrinterAllAccess = 0xF000C;
		private const ushort DcEnumResolutions = 13;

		private void Open(string printerName)
		{
			NativeMethods.PrinterDefaults defaults = new NativeMethods.PrinterDefaults();
			defaults.DesiredAccess = PrinterAllAccess;
			void* hPrinter;
			if( NativeMethods.OpenPrinter( printerName, &hPrinter, &defaults ) == 0 )
				throw new Win32Exception();
			_hPrinter = hPrinter;
			_printerName = printerName;
			_driverInfo = new DriverInfo( hPrinter );
			_securityInfo = new SecurityInfo( printerName, SecurityObjectType.Printer );
		}

		/// <summary>
		/// Gets the queue status (PRINTER_INFO_2 Status).
		/// </summary>
		public PrinterStatusFlags Status {
			get{
				byte[] info = GetPrinterInfo2();
				// Status follows the 13 pointers and 5 DWORDs before it in PRINTER_INFO_2.
				return (PrinterStatusFlags)BitConverter.ToUInt32( info, 13 * IntPtr.Size + 5 * 4 );
			}
		}

		/// <summary>
		/// Gets the extended status; the queue reports only whether it is paused.
		/// </summary>
		public PrinterExtendedStatusFlags ExtendedStatus {
			get{ return (Status & PrinterStatusFlags.Paused) != 0 ? PrinterExtendedStatusFlags.PrinterPaused : 0; }
		}

		/// <summary>
		/// Gets the status as text: "Ready", or the names of the status flags that are set.
		/// </summary>
		public string StatusText {
			get{
				PrinterStatusFlags status = Status;
				return status == 0 ? "Ready" : status.ToString();
			}
		}

		private PrinterResolution[] Resolutions {
			get{
				int count = NativeMethods.DeviceCapabilities( _printerName, null, DcEnumResolutions, null, null );
				if( count <= 0 )
					return null;
				int[] pairs = new int[count * 2];
				fixed( int* p = pairs )
					count = NativeMethods.DeviceCapabilities( _printerName, null, DcEnumResolutions, p, null );
				PrinterResolution[] resolutions = new PrinterResolution[Math.Max( count, 0 )];
				for( int i = 0; i < resolutions.Length; i++ )
					resolutions[i] = new PrinterResolution( (uint)pairs[2 * i], (uint)pairs[2 * i + 1] );
				return resolutions;
			}
		}

		private byte[] GetPrinterInfo2()
		{
			uint needed = 0;
			NativeMethods.GetPrinter( _hPrinter, 2, null, 0, &needed );
			byte[] buffer = new byte[needed];
			fixed( byte* p = buffer )
				if( needed == 0 || NativeMethods.GetPrinter( _hPrinter, 2, p, needed, &needed ) == 0 )
					throw new Win32Exception();
			return buffer;
		}
	}

	public unsafe partial class DriverInfo
	{
		internal DriverInfo( void* hPrinter )
		{
			uint needed = 0, dirNeeded = 0;
			NativeMethods.GetPrinterDriver( hPrinter, null, 3, null, 0, &needed );
			NativeMethods.GetPrinterDriverDirectory( null, null, 1, null, 0, &dirNeeded );
			// One LocalAlloc block: the PrinterInfo, the DRIVER_INFO_3 with its strings, then the directory.
			byte* block = (byte*)NativeMethods.LocalAlloc( 0x40, (UIntPtr)(sizeof(PrinterInfo) * 2 + needed + dirNeeded) );
			if( block == null )
				throw new OutOfMemoryException();
			_printerInfo = (PrinterInfo*)block;
			PrinterInfo* driverInfo3 = (PrinterInfo*)(block + sizeof(PrinterInfo));
			if( NativeMethods.GetPrinterDriver( hPrinter, null, 3, driverInfo3, needed, &needed ) == 0 )
				throw new Win32Exception();
			*_printerInfo = *driverInfo3;
			_printerInfo->pDriverDirectory = (char*)(block + sizeof(PrinterInfo) * 2 + needed);
			NativeMethods.GetPrinterDriverDirectory( null, null, 1, _printerInfo->pDriverDirectory, dirNeeded, &dirNeeded );
		}

		private static uint MultiSzLength( char* multiSz )
		{
			uint count = 0;
			for( char* p = multiSz; p != null && *p != 0; p += new string( p ).Length + 1 )
				count++;
			return count;
		}

		private static char* MultiSzString( char* multiSz, int index )
		{
			char* p = multiSz;
			for( int i = 0; i < index; i++ )
				p += new string( p ).Length + 1;
			return p;
		}
	}

	public partial class PortInformation
	{
		/// <summary>
		/// Enumerates the ports of a server (PORT_INFO_2); an empty name is the local machine.
		/// </summary>
		public static unsafe PortInformation[] Enumerate( string serverName )
		{
			string name = string.IsNullOrEmpty( serverName ) ? null : serverName;
			uint needed = 0, returned = 0;
			NativeMethods.EnumPorts( name, 2, null, 0, &needed, &returned );
			byte[] buffer = new byte[needed];
			PortInformation[] ports;
			fixed( byte* p = buffer )
			{
				if( needed == 0 || NativeMethods.EnumPorts( name, 2, p, needed, &needed, &returned ) == 0 )
					throw new Win32Exception();
				ports = new PortInformation[returned];
				// PORT_INFO_2: pPortName, pMonitorName, pDescription, fPortType, Reserved.
				int size = 3 * IntPtr.Size + 8;
				for( int i = 0; i < returned; i++ )
				{
					char** info = (char**)(p + i * size);
					ports[i] = new PortInformation();
					ports[i].Name = new string( info[0] );
					ports[i].MonitorName = info[1] == null ? "" : new string( info[1] );
					ports[i].Description = info[2] == null ? "" : new string( info[2] );
				}
			}
			return ports;
		}
	}

	public unsafe partial class SecurityInfo
	{
		private const uint DaclSecurityInformation = 4;

		private string GetNamedSecuritySDDL( uint securityInformation )
		{
			void* descriptor = null;
			uint error = NativeMethods.GetNamedSecurityInfo( _objectName, (int)_objectType, securityInformation, null, null, null, null, &descriptor );
			if( error != 0 )
				throw new Win32Exception( (int)error );
			try
			{
				char* sddl;
				if( NativeMethods.ConvertSecurityDescriptorToStringSecurityDescriptor( descriptor, 1, securityInformation, &sddl, null ) == 0 )
					throw new Win32Exception();
				string result = new string( sddl );
				NativeMethods.LocalFree( sddl );
				return result;
			}
			finally
			{
				NativeMethods.LocalFree( descriptor );
			}
		}

		/// <summary>
		/// Turns on the security privilege that reading a SACL needs; a process without it reads the rest.
		/// </summary>
		private static void EnableSecurityPrivileges()
		{
			const uint tokenAdjustPrivileges = 0x20, tokenQuery = 0x8, privilegeEnabled = 2;
			IntPtr token;
			if( NativeMethods.OpenProcessToken( NativeMethods.GetCurrentProcess(), tokenAdjustPrivileges | tokenQuery, &token ) == 0 )
				return;
			// TOKEN_PRIVILEGES with one LUID_AND_ATTRIBUTES: count, LUID, attributes.
			uint* privileges = stackalloc uint[4];
			privileges[0] = 1;
			if( NativeMethods.LookupPrivilegeValue( null, "SeSecurityPrivilege", (long*)(privileges + 1) ) != 0 )
			{
				privileges[3] = privilegeEnabled;
				NativeMethods.AdjustTokenPrivileges( token, 0, privileges, 0, null, null );
			}
			NativeMethods.CloseHandle( token );
		}

		/// <summary>
		/// Gets the access rights the object's DACL grants the current user.
		/// </summary>
		internal uint EffectiveRights {
			get{
				void* dacl = null, descriptor = null;
				uint error = NativeMethods.GetNamedSecurityInfo( _objectName, (int)_objectType, DaclSecurityInformation, null, null, &dacl, null, &descriptor );
				if( error != 0 )
					throw new Win32Exception( (int)error );
				try
				{
					NativeMethods.Trustee trustee = new NativeMethods.Trustee();
					trustee.TrusteeForm = 1;
					trustee.ptstrName = "CURRENT_USER";
					uint rights = 0;
					error = NativeMethods.GetEffectiveRightsFromAcl( dacl, ref trustee, &rights );
					if( error != 0 )
						throw new Win32Exception( (int)error );
					return rights;
				}
				finally
				{
					NativeMethods.LocalFree( descriptor );
				}
			}
		}
	}

	public unsafe partial class ShellUtility
	{
		private static HICON__* GetStockIconHandle( ShellStockIcon stockIcon, ShellIconType type )
		{
			const uint shgsiIcon = 0x100;
			NativeMethods.StockIconInfo info = new NativeMethods.StockIconInfo();
			info.cbSize = (uint)sizeof(NativeMethods.StockIconInfo);
			// ShellIconType's values are the SHGSI size and overlay flags.
			if( NativeMethods.SHGetStockIconInfo( (uint)stockIcon, shgsiIcon | (uint)type, &info ) != 0 )
				return null;
			return info.hIcon;
		}

		private static HICON__* GetShellIconHandle( uint shellIcon )
		{
			HICON__* hIcon = null;
			NativeMethods.ExtractIconEx( "shell32.dll", (int)shellIcon, &hIcon, null, 1 );
			return hIcon;
		}

		/// <summary>
		/// Draws the overlay over the base icon and returns the result as a new icon handle.
		/// </summary>
		private static HICON__* CombineIcons( HICON__* hOverlay, HICON__* hBase )
		{
			using( Bitmap bitmap = Icon.FromHandle( new IntPtr( hBase ) ).ToBitmap() )
			{
				using( Graphics graphics = Graphics.FromImage( bitmap ) )
					graphics.DrawIcon( Icon.FromHandle( new IntPtr( hOverlay ) ), new Rectangle( 0, 0, bitmap.Width, bitmap.Height ) );
				return (HICON__*)bitmap.GetHicon();
			}
		}
	}
}
