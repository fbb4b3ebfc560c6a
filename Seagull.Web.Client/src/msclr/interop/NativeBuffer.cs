using System;
using System.Runtime.InteropServices;

namespace msclr.interop
{
	/// <summary>
	/// The module's native free for the buffers a NativeHandle owns (allocated on the global heap).
	/// </summary>
	internal static class NativeBuffer
	{
		internal static unsafe void Free(sbyte* ptr)
		{
			if (ptr != null)
				Marshal.FreeHGlobal((IntPtr)ptr);
		}
	}
}
