/*
 * Wraps a native meta data callbacks builder pointer and frees it in Dispose through
 * NativeMethods.MetaDataCallbacksBuilderFree, at most once per instance because of the disposed
 * flag. Every Dispose call, repeated ones included, passes the tracker to
 * DisposeTracker.DisposeAndClear.
 */
using System;

using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Cxx.Internal
{
	/// <summary>
	/// A managed pointer to a native meta data callbacks builder.
	/// </summary>
	internal sealed class MetaDataCallbacksBuilderHandle : IDisposable
	{
		private readonly IntPtr pointer;

		private bool disposed;

		private DisposeTracker disposeTracker = DisposeTrackerLog<MetaDataCallbacksBuilderHandle>.CreateDisposeTracker();

		public MetaDataCallbacksBuilderHandle(IntPtr pointer)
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
				NativeMethods.Instance.MetaDataCallbacksBuilderFree(this);
			}

			this.disposed = true;
		}
	}
}
