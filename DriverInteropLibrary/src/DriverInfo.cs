using System;
using System.Runtime.InteropServices;

namespace DriverInteropLibrary
{
	/// <summary>
	/// Information about a printer driver.
	/// </summary>
	public unsafe partial class DriverInfo : IDisposable
	{
		private PrinterInfo* _printerInfo;

		/// <summary>
		/// Destructor.
		/// Frees the driver information.
		/// </summary>
		~DriverInfo()
		{
			Dispose( false );
		}

		/// <summary>
		/// Virtual Dispose method.
		/// </summary>
		/// <param name="disposing">
		/// True if Dispose was called normally, 
		/// false if the object is being freed by the finalizer.
		/// </param>
		protected virtual void Dispose(bool disposing)
		{
			// Both paths free the same LocalFree-allocated block, since it is unmanaged memory
			// that is safe to release during finalization.
			if( disposing )
				DeletePrinterDriverInfo();
			else
				DeletePrinterDriverInfo();
		}

		/// <summary>
		/// IDisposable Dispose method.
		/// </summary>
		public void Dispose()
		{
			Dispose( true );
			GC.SuppressFinalize( this );
		}

		private void DeletePrinterDriverInfo()
		{
			// Zeroing the pointer after freeing it makes repeated calls harmless and stops a
			// double free between Dispose and the finalizer.
			if( _printerInfo != (PrinterInfo*)IntPtr.Zero )
			{
				PrinterInfo* temp = _printerInfo;
				if( temp != (PrinterInfo*)IntPtr.Zero )
					NativeMethods.LocalFree( (void*)temp );
				_printerInfo = (PrinterInfo*)IntPtr.Zero;
			}
		}

		/// <summary>
		/// Property for Environment member.
		/// </summary>
		public string Environment {
			// Every accessor reads through _printerInfo, so using any of them after Dispose
			// dereferences a null pointer.
			get{ return Marshal.PtrToStringUni( new IntPtr( _printerInfo->pEnvironment ) ); }
		}
		/// <summary>
		/// Property for DriverDirectory member.
		/// </summary>
		public string DriverDirectory {
			get{ return Marshal.PtrToStringUni( new IntPtr( _printerInfo->pDriverDirectory ) ); }
		}
		/// <summary>
		/// Property for DriverFile member.
		/// </summary>
		public string DriverFile {
			get{ return Marshal.PtrToStringUni( new IntPtr( _printerInfo->pDriverPath ) ); }
		}
		/// <summary>
		/// Property for DataFile member.
		/// </summary>
		public string DataFile {
			get{ return Marshal.PtrToStringUni( new IntPtr( _printerInfo->pDataFile ) ); }
		}
		/// <summary>
		/// Property for ConfigFile member.
		/// </summary>
		public string ConfigFile {
			get{ return Marshal.PtrToStringUni( new IntPtr( _printerInfo->pConfigFile ) ); }
		}
		/// <summary>
		/// Property for HelpFile member.
		/// </summary>
		public string HelpFile {
			get{ return Marshal.PtrToStringUni( new IntPtr( _printerInfo->pHelpFile ) ); }
		}
		/// <summary>
		/// Property for DependentFiles member.
		/// </summary>
		public string[] DependentFiles {
			get{
				string[] files = null;

				// A multi-string is a series of null-terminated strings ending with an empty one,
				// so "a\0b\0\0" yields 2 entries.
				int cFiles = (int)MultiSzLength( (char*)_printerInfo->pDependentFiles );
				// An empty list gives a zero-length array rather than null.
				files = new string[cFiles];
				for( int i = 0; i < cFiles; i++ )
					files[i] = Marshal.PtrToStringUni( new IntPtr( MultiSzString( (char*)_printerInfo->pDependentFiles, i ) ) );
				return files;
			}
		}
		/// <summary>
		/// Property for MonitorName member.
		/// </summary>
		public string MonitorName {
			get{ return Marshal.PtrToStringUni( new IntPtr( _printerInfo->pMonitorName ) ); }
		}
		/// <summary>
		/// Property for DefaultDataType member.
		/// </summary>
		public string DefaultDataType {
			get{ return Marshal.PtrToStringUni( new IntPtr( _printerInfo->pDefaultDataType ) ); }
		}
	}
}
