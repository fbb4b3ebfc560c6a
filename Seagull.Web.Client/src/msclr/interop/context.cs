/*
 * Interop helpers that own unmanaged memory. marshal_context disposes, in list order, each
 * IDisposable entry in its cleanup list and skips entries that are not disposable; the list itself
 * is left unchanged. NativeHandle frees its buffer through NativeBuffer.Free.
 * UnmanagedStringHandle copies a managed string into HGlobal memory and frees that memory when
 * disposed.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace msclr.interop
{
	internal class marshal_context : IDisposable
	{
		public class CleanUpToken
		{
		}

		internal readonly LinkedList<object> _clean_up_list = new LinkedList<object>();

		private void CleanUp()
		{
			// An empty list makes the first MoveNext false, so nothing runs.
			LinkedList<object>.Enumerator enumerator = _clean_up_list.GetEnumerator();
			if (enumerator.MoveNext())
			{
				do
				{
					if (enumerator.Current is IDisposable disposable)
					{
						disposable.Dispose();
					}
				}
				while (enumerator.MoveNext());
			}
		}

		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				CleanUp();
			}
		}

		public void Dispose()
		{
			Dispose(disposing: true);
			GC.SuppressFinalize(this);
		}
	}
	internal class NativeHandle : context_node_base, IDisposable
	{
		private unsafe sbyte* _ptr;

		private unsafe void ReleaseOnFinalize()
		{
			NativeBuffer.Free(_ptr);
		}

		[HandleProcessCorruptedStateExceptions]
		protected virtual unsafe void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			// Both branches free the same pointer; the flag only chooses which call does it.
			if (disposing)
			{
				NativeBuffer.Free(_ptr);
				return;
			}
			ReleaseOnFinalize();
		}

		public void Dispose()
		{
			Dispose(disposing: true);
			GC.SuppressFinalize(this);
		}
	}
	internal class UnmanagedStringHandle : context_node_base, IDisposable
	{
		private IntPtr _ip;

		/// <summary>
		/// The caller's char pointer receives the address of the null-terminated UTF-16 copy and
		/// remains valid only until this handle is disposed.
		/// </summary>
		public unsafe UnmanagedStringHandle(char** _to_object, string _from_object)
		{
			IntPtr ptr = Marshal.StringToHGlobalUni(_from_object);
			_ip = ptr;
			*_to_object = (char*)_ip.ToPointer();
		}

		private void FreeOnFinalize()
		{
			// A null source string gives IntPtr.Zero, which must not be freed.
			if (_ip != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(_ip);
			}
		}

		[HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				if (_ip != IntPtr.Zero)
				{
					Marshal.FreeHGlobal(_ip);
				}
				return;
			}
			FreeOnFinalize();
		}

		public void Dispose()
		{
			Dispose(disposing: true);
			GC.SuppressFinalize(this);
		}
	}
	internal class context_node_base
	{
		/// <summary>
		/// A static field, so every node type shares the same value.
		/// </summary>
		public static bool _Needs_Context = true;
	}
}
