/*
 * Defines the exceptions raised when a module fails to load, and a process-wide stack of cleanup
 * handlers that runs when the app domain unloads or the process exits.
 * ModuleLoadExceptionHandlerException carries a second exception next to InnerException, stores it
 * under the "NestedException" key when serialized, and prints both in ToString.
 * ModuleUninitializer is a single instance built by its static constructor, which hooks one
 * handler to both DomainUnload and ProcessExit. AddHandler pushes delegates under a shared lock,
 * and SingletonDomainUnload invokes them under that same lock. Because the class derives from
 * Stack, the most recently added handler runs first.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.Serialization;
using System.Security;
using System.Threading;

namespace CrtImplementationDetails
{
	[Serializable]
	internal class ModuleLoadException : Exception
	{
		public const string Nested = "A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n";

		protected ModuleLoadException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		public ModuleLoadException(string message, Exception innerException)
			: base(message, innerException)
		{
		}

		public ModuleLoadException(string message)
			: base(message)
		{
		}
	}
	[Serializable]
	internal class ModuleLoadExceptionHandlerException : ModuleLoadException
	{
		private const string formatString = "\n{0}: {1}\n--- Start of primary exception ---\n{2}\n--- End of primary exception ---\n\n--- Start of nested exception ---\n{3}\n--- End of nested exception ---\n";

		private Exception _nestedException;

		public Exception NestedException
		{
			get
			{
				return _nestedException;
			}
			set
			{
				_nestedException = value;
			}
		}

		protected ModuleLoadExceptionHandlerException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			// The key and type must match those written in GetObjectData below, or deserialization
			// throws.
			NestedException = (Exception)info.GetValue("NestedException", typeof(Exception));
		}

		public ModuleLoadExceptionHandlerException(string message, Exception innerException, Exception nestedException)
			: base(message, innerException)
		{
			NestedException = nestedException;
		}

		public override string ToString()
		{
			// A missing inner or nested exception prints as an empty section, so the format never
			// receives null.
			string innerText = (InnerException != null) ? InnerException.ToString() : string.Empty;
			string nestedText = (NestedException != null) ? NestedException.ToString() : string.Empty;
			object[] array = new object[4];
			array[0] = GetType();
			array[1] = Message ?? string.Empty;
			array[2] = innerText ?? string.Empty;
			array[3] = nestedText ?? string.Empty;
			return string.Format(formatString, array);
		}

		[SecurityCritical]
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("NestedException", NestedException, typeof(Exception));
		}
	}
	internal class ModuleUninitializer : Stack
	{
		private static object @lock;

		internal static ModuleUninitializer _ModuleUninitializer;

		[SecurityCritical]
		static ModuleUninitializer()
		{
			@lock = new object();
			_ModuleUninitializer = new ModuleUninitializer();
		}

		[SecuritySafeCritical]
		private ModuleUninitializer()
		{
			// The one delegate serves both events, so either event runs the whole stack.
			EventHandler handler = SingletonDomainUnload;
			AppDomain.CurrentDomain.DomainUnload += handler;
			AppDomain.CurrentDomain.ProcessExit += handler;
		}

		[SecuritySafeCritical]
		internal void AddHandler(EventHandler handler)
		{
			bool lockTaken = false;
			// Passing lockTaken by ref lets the finally block release the lock only if
			// Monitor.Enter actually acquired it.
			RuntimeHelpers.PrepareConstrainedRegions();
			try
			{
				RuntimeHelpers.PrepareConstrainedRegions();
				Monitor.Enter(@lock, ref lockTaken);
				// Preparing the delegate for a constrained execution region when it is registered
				// means its code is ready before unload needs it.
				RuntimeHelpers.PrepareDelegate(handler);
				Push(handler);
			}
			finally
			{
				if (lockTaken)
				{
					Monitor.Exit(@lock);
				}
			}
		}

		[SecurityCritical]
		[PrePrepareMethod]
		private void SingletonDomainUnload(object source, EventArgs arguments)
		{
			bool lockTaken = false;
			RuntimeHelpers.PrepareConstrainedRegions();
			try
			{
				RuntimeHelpers.PrepareConstrainedRegions();
				Monitor.Enter(@lock, ref lockTaken);
				// Stack enumeration runs from top to bottom, so handlers run in reverse order of
				// registration.
				IEnumerator enumerator = GetEnumerator();
				try
				{
					// If a handler throws, the handlers after it are skipped, and the exception
					// propagates once the enumerator is disposed and the lock is released.
					while (enumerator.MoveNext())
					{
						((EventHandler)enumerator.Current).Invoke(source, arguments);
					}
					return;
				}
				finally
				{
					(enumerator as IDisposable)?.Dispose();
				}
			}
			finally
			{
				if (lockTaken)
				{
					Monitor.Exit(@lock);
				}
			}
		}
	}
}
