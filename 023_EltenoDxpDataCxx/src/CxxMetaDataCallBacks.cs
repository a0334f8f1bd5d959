/*
 * Holds a native metadata-callbacks handle together with the formatters and delegates it depends
 * on, keeping those managed objects referenced for as long as this object lives. Dispose releases
 * the handle and clears both lists, once.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Data.Cxx.Internal;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Cxx {
	internal sealed class CxxMetaDataCallBacks : IDisposable {
		private readonly MetaDataCallbacksHandle handle;
		private readonly List<CxxFormatter> formatters;
		private readonly List<Delegate> delegates;

		private bool disposed;

		public CxxMetaDataCallBacks(MetaDataCallbacksHandle handle, IEnumerable<CxxFormatter> formatters, IEnumerable<Delegate> delegates)
			: this(handle) {
			this.formatters.AddRange(formatters);
			this.delegates = new List<Delegate>(delegates);
		}

		private CxxMetaDataCallBacks(MetaDataCallbacksHandle handle) {
			this.handle = handle;
			this.formatters = new List<CxxFormatter>();
		}

		/// <summary>
		/// Creates a new instance on each access. It has a zero handle and a null delegate list,
		/// because the private constructor never sets the list; Dispose checks for that null.
		/// </summary>
		public static CxxMetaDataCallBacks Default => new CxxMetaDataCallBacks(new MetaDataCallbacksHandle(IntPtr.Zero));

		public MetaDataCallbacksHandle Handle => this.handle;

		public void Dispose() {
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		private void Dispose(bool disposing) {
			if (!this.disposed) {
				// Free unmanaged resources
				this.handle.Dispose();
				// Free managed resources
				if (this.delegates != null)
					this.delegates.Clear();
				this.formatters.Clear();
				this.disposed = true;
			}
		}
	}
}
