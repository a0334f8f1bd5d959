/*
 * Wraps a native free column modifier pointer and frees it in Dispose through
 * NativeMethods.FreeFreeColumnModifier, at most once per instance because of the disposed flag.
 * The dispose tracker created with each instance is passed to DisposeTracker.DisposeAndClear on
 * every Dispose call.
 */
using System;

using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Cxx.Internal
{
	/// <summary>
	/// A managed pointer to a native free column modifier.
	/// </summary>
	internal sealed class FreeColumnModifierHandle : IDisposable
	{
		private readonly IntPtr pointer;

		private bool disposed;

		private DisposeTracker disposeTracker = DisposeTrackerLog<FreeColumnModifierHandle>.CreateDisposeTracker();

		public FreeColumnModifierHandle(IntPtr pointer)
		{
			this.pointer = pointer;
		}

		internal IntPtr Pointer
		{
			get
			{
				return this.pointer;
			}
		}

		public void Dispose()
		{
			DisposeTracker.DisposeAndClear(ref this.disposeTracker);
			if (!this.disposed)
			{
				NativeMethods.Instance.FreeFreeColumnModifier(this);
			}

			this.disposed = true;
		}
	}
}
