using System;
using System.ComponentModel;

namespace DriverInteropLibrary
{
	/// <summary>
	/// Wrapper class for a printer queue.
	/// </summary>
	public unsafe partial class Printer : IDisposable
	{
		private void* _hPrinter;
		private string _printerName;
		private DriverInfo _driverInfo;
		private SecurityInfo _securityInfo;

		/// <summary>
		/// Constructor.
		/// Opens the printer queue for admin access.
		/// </summary>
		/// <param name="printerName">Name of printer to open.</param>
		public Printer(string printerName)
		{
			// The handle is zeroed before Open so that Close and the finalizer see a known value
			// even if Open throws.
			_hPrinter = (void*)IntPtr.Zero;
			Open(printerName);
		}
		/// <summary>
		/// Constructor.
		/// Does not open a printer queue.
		/// </summary>
		public Printer()
		{
			_hPrinter = (void*)IntPtr.Zero;
		}


		/// <summary>
		/// Destructor.
		/// Releases the printer handle.
		/// </summary>
		~Printer()
		{
			Dispose( false );
		}

		/// <summary>
		/// Closes the queue.
		/// </summary>
		public void Close()
		{
			// Dependents are released before the handle is closed, and each field is nulled so a
			// second Close does nothing.
			_printerName = null;
			if( _driverInfo != null )
			{
				// The casts keep this working whether or not the held types implement IDisposable.
				IDisposable dispose = _driverInfo as IDisposable;
				if( dispose != null )
					dispose.Dispose();
				_driverInfo = null;
			}
			if( _securityInfo != null )
			{
				IDisposable dispose = _securityInfo as IDisposable;
				if( dispose != null )
					dispose.Dispose();
				_securityInfo = null;
			}
			if( _hPrinter != (void*)IntPtr.Zero )
			{
				NativeMethods.ClosePrinter( _hPrinter );
				_hPrinter = (void*)IntPtr.Zero;
			}
		}




		/// <summary>
		/// Pauses the printer queue.
		/// </summary>
		public void Pause()
		{
			// SetPrinter returns zero on failure, and Win32Exception then picks up the last Win32
			// error; every call here needs an open handle.
			if( NativeMethods.SetPrinter( _hPrinter, 0, (void*)IntPtr.Zero, (uint)SetPrinterCommand.Pause ) == 0 )
				throw new Win32Exception();
		}
		/// <summary>
		/// Resumes printing of the queue.
		/// </summary>
		public void Resume()
		{
			if( NativeMethods.SetPrinter( _hPrinter, 0, (void*)IntPtr.Zero, (uint)SetPrinterCommand.Resume ) == 0 )
				throw new Win32Exception();
		}
		/// <summary>
		/// Purges all jobs from the queue.
		/// </summary>
		public void Purge()
		{
			if( NativeMethods.SetPrinter( _hPrinter, 0, (void*)IntPtr.Zero, (uint)SetPrinterCommand.Purge ) == 0 )
				throw new Win32Exception();
		}
		/// <summary>
		/// Deletes the printer.
		/// </summary>
		public void Delete()
		{
			// This deletes the queue but does not close the handle, so Close or Dispose is still
			// needed afterwards.
			if( NativeMethods.DeletePrinter( _hPrinter ) == 0 )
				throw new Win32Exception();
		}

		/// <summary>
		/// Gets the maximum resolution (of the x- or y-axis),
		/// or null if no resolution is known.
		/// </summary>
		public uint? MaximumResolution {
			// Takes the largest DPI on either axis, so resolutions of 300x600 and 1200x600 give
			// 1200.
			get{
				PrinterResolution[] resolutions = Resolutions;
				uint res = 0;
				if( resolutions != null )
				{
					for( int i = 0; i < resolutions.Length; i++ )
					{
						if( resolutions[i].X > res )
							res = resolutions[i].X;
						if( resolutions[i].Y > res )
							res = resolutions[i].Y;
					}
				}
				// An empty or missing list, or one with only zero values, gives null rather than
				// zero.
				return res > 0 ? (uint?)res : null;
			}
		}


		/// <summary>
		/// Driver info for the printer.
		/// </summary>
		public DriverInfo Driver {
			get{ return _driverInfo; }
		}
		/// <summary>
		/// Security info for the printer.
		/// </summary>
		public SecurityInfo Security {
			get{ return _securityInfo; }
		}
		/// <summary>
		/// Gets access level the current user has for this printer.
		/// </summary>
		public PrinterAccessLevel EffectiveAccessLevel {
			get{
				const uint printerAccessAdminister = 0x4;
				const uint printerAccessUse = 0x8;
				PrinterAccessLevel accessLevel;
				// This fails when no security info is held, for example after Close or with the
				// parameterless constructor.
				uint rights = _securityInfo.EffectiveRights;
				// Administer takes priority over Use, so a right value of 0xC yields Manage.
				if( (rights&printerAccessAdminister) != 0 )
					accessLevel = PrinterAccessLevel.Manage;
				else if( (rights&printerAccessUse) != 0 )
					accessLevel = PrinterAccessLevel.Print;
				else
					accessLevel = PrinterAccessLevel.None;
				return accessLevel;
			}
		}



		/// <summary>
		/// Find a Job in the Printer by JobID.
		/// </summary>
		/// <param name="jobID">The ID of the job to find.</param>
		/// <returns>A Job object for the specified job.</returns>
		public Job FindJob( int jobID )
		{
			// No lookup is done here, so an unknown ID only shows as a Win32Exception when the job
			// is controlled.
			return new Job( this, jobID );
		}

		/// <summary>
		/// Gets the printer handle.
		/// </summary>
		/// <returns>The HANDLE of the printer.</returns>
		public void* GetHandle()
		{
			return _hPrinter;
		}

		#region IDisposable Members

		/// <summary>
		/// Virtual Dispose method.
		/// </summary>
		/// <param name="disposing">
		/// True if Dispose was called normally, 
		/// false if the object is being freed by the finalizer.
		/// </param>
		protected virtual void Dispose(bool disposing)
		{
			// The finalizer only releases the native handle, because other managed objects may
			// already have been finalized.
			if( disposing )
				Close();
			else
				ClosePrinter();
		}

		/// <summary>
		/// IDisposable Dispose method.
		/// Call this when you are finished using this object.
		/// </summary>
		public void Dispose()
		{
			Dispose( true );
			// Once the handle is closed there is nothing left for the finalizer to do.
			GC.SuppressFinalize( this );
		}

		/// <summary>
		/// Releases only the printer handle; used when the object is being finalized.
		/// </summary>
		private void ClosePrinter()
		{
			if( _hPrinter != (void*)IntPtr.Zero )
			{
				NativeMethods.ClosePrinter( _hPrinter );
				_hPrinter = (void*)IntPtr.Zero;
			}
		}

		#endregion
	}
}
