using System;
using System.ComponentModel;

namespace DriverInteropLibrary
{
	/// <summary>
	/// A job spooled on a printer queue.
	/// </summary>
	public class Job
	{
		/// <summary>
		/// Used directly in Cancel in place of a SetJobCommand member.
		/// </summary>
		private const uint JobControlDelete = 5;

		private Printer _printer;
		private int _jobID;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="printer">Printer this job is spooled on.</param>
		/// <param name="jobID">ID of this job</param>
		public Job( Printer printer, int jobID )
		{
			// The job borrows the printer's handle without owning it; closing the printer makes
			// every later call fail.
			_printer = printer;
			_jobID = jobID;
		}

		/// <summary>
		/// Pauses the job.
		/// </summary>
		public unsafe void Pause()
		{
			// SetJob returns zero on failure, and Win32Exception reads the last Win32 error.
			if( NativeMethods.SetJob( _printer.GetHandle(), (uint)_jobID, 0, (void*)IntPtr.Zero, (uint)SetJobCommand.Pause ) == 0 )
				throw new Win32Exception();
		}
		/// <summary>
		/// Resumes printing of next job.
		/// </summary>
		public unsafe void Resume()
		{
			if( NativeMethods.SetJob( _printer.GetHandle(), (uint)_jobID, 0, (void*)IntPtr.Zero, (uint)SetJobCommand.Resume ) == 0 )
				throw new Win32Exception();
		}
		/// <summary>
		/// Cancels the job.
		/// </summary>
		public unsafe void Cancel()
		{
			if( NativeMethods.SetJob( _printer.GetHandle(), (uint)_jobID, 0, (void*)IntPtr.Zero, JobControlDelete ) == 0 )
				throw new Win32Exception();
		}
		/// <summary>
		/// Restarts the job.
		/// </summary>
		public unsafe void Restart()
		{
			if( NativeMethods.SetJob( _printer.GetHandle(), (uint)_jobID, 0, (void*)IntPtr.Zero, (uint)SetJobCommand.Restart ) == 0 )
				throw new Win32Exception();
		}
		/// <summary>
		/// Gets the ID of the job.
		/// </summary>
		public uint ID {
			// The signed ID is cast to unsigned, so a negative ID becomes a large value here and
			// in every SetJob call.
			get{ return (uint)_jobID; }
		}
	}
}
