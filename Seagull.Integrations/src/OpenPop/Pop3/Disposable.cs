using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace OpenPop.Pop3 {
	/// <summary>
	/// Class is about to release external resources in a safe manner.
	/// <para>
	/// <code>
	/// public sealed class SomeResource : Disposable {
	///   private IntPtr handle;  // external resource
	/// 
	///   ~SomeResource() { 
	///     Dispose(false); 
	///   }
	/// 
	///   protected override void Dispose(bool disposing) {
	///     // Dispose may be called even if object already is disposed
	///     // Always check if object is disposed to avoid any errors
	///     if(IsDisposed) {
	///       // Object already disposed, this function must not be called anymore
	///       return;
	///     }
	///     
	///     // When disposing is true, it is called by client. Dispose all used resources
	///     if(disposing) {
	///       // Dispose other IDisposable classes
	///       //   client.Dispose()
	///     }
	///     
	///     // ... Release allocated resources here
	///     //   Example: 
	///     //   NativeMethods.CloseHandle(handle);
	///     //   handle = IntPtr.Zero;
	///     
	///   }
	/// 
	///   public void Function() {
	///     // Fx do something.
	///   }
	/// }
	/// </code>
	/// </para>
	/// </summary>
	public abstract class Disposable : IDisposable {
		/// <summary>
		/// Gets if this class has been disposed
		/// </summary>
		protected bool IsDisposed { get; private set; }

		/// <summary>
		/// Destructor is called when object is being finalized.
		/// <para>
		/// If Dispose(bool isDisposed) has not been called, 
		/// Dispose() is called which will call Dispose(bool isDisposed)
		/// with isDisposed=false, which should release resources properly
		/// </para>
		/// </summary>
		~Disposable() {
			// Runs only when Dispose() was never called, because Dispose() suppresses
			// finalization. Overrides must not touch other managed objects when disposing is
			// false, since those may already be finalized.
			Dispose(false);
		}

		/// <summary>
		/// Disposes all resources used by this class
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly",
		                 Justification = "It has been implemented correctly as specified by Microsoft. IDisposable is sealed and calls abstract Dispose()")]
		public void Dispose() {
			// A second Dispose() call does nothing, so the override runs at most once through this
			// path.
			if (!IsDisposed) {
				try {
					Dispose(true);
				}
				finally {
					// Set in finally so that an override that throws still leaves the object
					// marked disposed and unfinalized. The override is not retried.
					IsDisposed = true;

					// Tell GC to not finalize object, since
					// we're done with the object
					GC.SuppressFinalize(this);
				}
			}
		}

		/// <summary>
		/// Disposes all resources used by this class
		/// </summary>
		/// <param name="disposing">true if Dispose() was called by client (not destructor)</param>
		protected virtual void Dispose(bool disposing) {
		}

		/// <summary>
		/// Checks if this class has been disposed. If it has, then
		/// an <see cref="ObjectDisposedException"/> is thrown
		/// </summary>
		/// <exception cref="ObjectDisposedException">Thrown if this class has been disposed</exception>
		protected void AssertDisposed()
		{
			// Call this at the start of public members of derived classes, so use after Dispose()
			// fails with the runtime type's full name.
			if (IsDisposed) {
				string name = GetType().FullName;
				throw new ObjectDisposedException(name,
				                                  string.Format(CultureInfo.InvariantCulture,
				                                                "Cannot access a disposed {0}.",
				                                                name));
			}
		}
	}
}
