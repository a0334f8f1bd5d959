/*
 * Owns a native data engine session pointer; Dispose ends the session through NativeMethods once
 * and clears the dispose tracker.
 */
using System;

using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Cxx.Internal
{
	/// <summary>
	/// A managed pointer to a native data engine session.
	/// </summary>
	internal sealed class SessionHandle : IDisposable
	{
		private readonly IntPtr pointer;
		private bool disposed;

		private DisposeTracker disposeTracker = DisposeTrackerLog<SessionHandle>.CreateDisposeTracker();

		public SessionHandle(IntPtr pointer)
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
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		private void Dispose(bool disposing)
		{
			// The public Dispose passes true, so the tracker is cleared there.
			if (disposing)
			{
				DisposeTracker.DisposeAndClear(ref this.disposeTracker);
			}

			// EndSession runs at most once per handle, however often Dispose is called.
			if (!this.disposed)
			{
				NativeMethods.Instance.EndSession(this);
				this.disposed = true;
			}
		}
	}
}
