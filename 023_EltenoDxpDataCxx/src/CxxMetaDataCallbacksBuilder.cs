/*
 * Collects formatters and delegates for a query's metadata callbacks before they are built for a
 * session. Cursor metadata builders are created against this builder's native handle and receive
 * the builder itself, so they can register objects through KeepAlive. Build passes both lists to
 * the new CxxMetaDataCallBacks, which copies them into lists of its own. Dispose releases the
 * dispose tracker and the native handle once.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Data.Cxx.Internal;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Cxx {
	internal sealed class CxxMetaDataCallbacksBuilder : IDisposable {
		private readonly MetaDataCallbacksBuilderHandle handle;
		private readonly List<CxxFormatter> formatters;
		private readonly List<Delegate> delegates;

		private bool disposed;
		private DisposeTracker disposeTracker;

		public CxxMetaDataCallbacksBuilder() {
			this.disposeTracker = DisposeTrackerLog<CxxMetaDataCallbacksBuilder>.CreateDisposeTracker();
			this.handle = NativeMethods.Instance.MetaDataCallbacksBuilderCreate();
			this.delegates = new List<Delegate>();
			this.formatters = new List<CxxFormatter>();
		}

		public CxxMetaDataCallBacks Build(CxxSession session) {
			return new CxxMetaDataCallBacks(NativeMethods.Instance.MetaDataCallbacksBuilderBuild(this.handle, session.Handle), this.formatters, this.delegates);
		}

		public CxxCursorMetaDataBuilder CreateCursorMetaDataBuilder(CxxMetaDataId metaDataId) {
			return new CxxCursorMetaDataBuilder(NativeMethods.Instance.MetaDataCallbacksBuilderCreateCursorBuilder(this.handle, metaDataId.LowLevelRepresentation), this);
		}

		public void Dispose() {
			if (!this.disposed) {
				DisposeTracker.DisposeAndClear(ref this.disposeTracker);
				this.handle.Dispose();
				this.disposed = true;
			}
		}

		/// <summary>
		/// Holding the reference keeps the delegate reachable for as long as this builder lives,
		/// and after Build for as long as the built callbacks live.
		/// </summary>
		internal void KeepAlive(Delegate del) {
			this.delegates.Add(del);
		}

		internal void KeepAlive(CxxFormatter formatter) {
			this.formatters.Add(formatter);
		}
	}
}
