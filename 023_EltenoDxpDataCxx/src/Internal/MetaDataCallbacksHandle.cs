using System;

using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Cxx.Internal
{
	/// <summary>
	/// A managed pointer to native meta data callbacks. A zero pointer (the default callbacks) is never freed.
	/// </summary>
	internal sealed class MetaDataCallbacksHandle : IDisposable
	{
		private readonly IntPtr pointer;

		private bool disposed;

		private DisposeTracker disposeTracker = DisposeTrackerLog<MetaDataCallbacksHandle>.CreateDisposeTracker();

		public MetaDataCallbacksHandle(IntPtr pointer)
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
			if (!this.disposed && this.pointer != IntPtr.Zero)
			{
				NativeMethods.Instance.MetaDataCallbacksFree(this);
			}

			this.disposed = true;
		}
	}
}
