/*
 * Wraps a native table builder pointer that may or may not be owned; only an owning handle gets a
 * dispose tracker and frees the native builder when disposed.
 */
using System;

using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Cxx.Internal
{
	/// <summary>
	/// A managed pointer to a builder handle for a native table.
	/// </summary>
	internal sealed class TableBuilderHandle : IDisposable
	{
		private readonly IntPtr pointer;
		private readonly bool owning;
		private bool disposed;

		private DisposeTracker disposeTracker;

		public TableBuilderHandle(IntPtr pointer, bool owning = true)
		{
			// Non-owning handles leave the tracker null.
			if (owning)
				this.disposeTracker = DisposeTrackerLog<TableBuilderHandle>.CreateDisposeTracker(DisposeTrackerLogOverhead.Normal);
			this.pointer = pointer;
			this.owning = owning;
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
			if (!this.disposed && this.owning)
			{
				NativeMethods.Instance.FreeTableBuilder(this);
			}
			// Set for owning and non-owning handles alike, so a second Dispose never frees again.
			this.disposed = true;
		}
	}
}
