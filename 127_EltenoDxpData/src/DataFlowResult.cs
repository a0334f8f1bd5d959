using System;
using System.Collections.Generic;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data {
	/// <summary>
	/// Represents the result of a <see cref="DataFlow"/> execution.
	///
	/// The result contains one <see cref="Result"/> DataRowReader per configured transformation.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class DataFlowResult : IDisposable {

		/// <summary>
		/// Ordered from the source reader to the last transformation's reader.
		/// </summary>
		private List<DataRowReader> readers;

		[DoNotUseOutsideAssembly]
		internal DataFlowResult() {
			this.readers = new List<DataRowReader>();
		}

		[DoNotUseOutsideAssembly]
		internal void Add(DataRowReader reader) {
			this.readers.Add(reader);
		}
		/// <summary>
		/// Returns the <see cref="DataRowReader"/> from the last executed transformation.
		///
		/// This is the <see cref="DataRowReader"/> that should be passed as importData when 
		/// calling createIncrementalSource on Importers.
		/// </summary>
		public DataRowReader Result {
			get {
				// An empty result has no reader to return, so reading Result throws instead of
				// returning null.
				if (this.readers.Count < 1) {
					throw new InvalidOperationException("There are no readers in this DataFlowResult");
				}
				return this.readers[this.readers.Count - 1];
			}
		}
		/// <summary>
		/// Returns number of <see cref="DataRowReader"/> executed during the execution of this
		/// <see cref="DataFlow"/>.
		/// </summary>
		public int Count {
			get {
				return this.readers.Count;
			}
		}
		/// <summary>
		/// Closes and disposes all <see cref="DataRowReader"/> executed during the execution of
		/// this <see cref="DataFlow"/>.
		/// </summary>
		public void Dispose() {
			this.Dispose(true);
		}

		private void Dispose(bool disposing) {
			if (disposing) {
				// Closed from last to first, so downstream readers go before those they read from.
				// Slots are set to null so a second Dispose skips them.
				for (int i = this.readers.Count - 1; i >= 0; --i) {
					if (this.readers[i] != null) {
						this.readers[i].Close();
						this.readers[i].Dispose();
						this.readers[i] = null;
					}
				}
			} 
		}
	
	}
}
