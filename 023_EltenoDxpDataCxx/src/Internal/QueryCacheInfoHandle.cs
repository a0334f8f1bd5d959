/*
 * Wraps a native query cache info pointer and frees it through NativeMethods on the first Dispose;
 * the disposed flag turns later Dispose calls into no-ops.
 */
using System;

using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Cxx.Internal
{
	/// <summary>
	/// A managed pointer to a native query cache info.
	/// </summary>
	internal sealed class QueryCacheInfoHandle : IDisposable
	{
		private readonly IntPtr pointer;

		private bool disposed;

		private DisposeTracker disposeTracker = DisposeTrackerLog<QueryCacheInfoHandle>.CreateDisposeTracker();

		public QueryCacheInfoHandle(IntPtr pointer)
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
			if (!this.disposed)
			{
				DisposeTracker.DisposeAndClear(ref this.disposeTracker);
				// The flag is set only after this free, so a repeated Dispose never frees twice.
				NativeMethods.Instance.QueryCacheInfoFree(this);
				this.disposed = true;
			}
		}
	}
}
