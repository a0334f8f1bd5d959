/*
 * Holds a native query executor pointer and releases it with QueryExecutorFree on the first
 * Dispose; the disposed flag makes later calls no-ops.
 */
using System;

namespace Elteno.Dxp.Data.Cxx.Internal
{
	/// <summary>
	/// A managed pointer to a native query executor.
	/// </summary>
	internal sealed class QueryExecutorHandle : IDisposable
	{
		private readonly IntPtr pointer;

		private bool disposed;

		public QueryExecutorHandle(IntPtr pointer)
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
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		private void Dispose(bool disposing)
		{
			if (!this.disposed)
			{
				NativeMethods.Instance.QueryExecutorFree(this);
				// Set after the free, so a repeated Dispose skips the native call.
				this.disposed = true;
			}
		}
	}
}
