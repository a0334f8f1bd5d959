using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Internal.Diagnostics;
using System.Threading;
using log4net;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data {
	/// <summary>
	/// An item in a producer result.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class ProducerItem {
		private static readonly ILog log = LogManager.GetLogger(typeof(ProducerItem));

		private readonly string key;
		private readonly DataItem data;
		/// <summary>
		/// Changed only through Interlocked so references can be added and removed from several
		/// threads.
		/// </summary>
		private int refCount = 0;

		/// <summary>
		/// Construct a data item from a key and data.
		/// </summary>
		public ProducerItem(string key, DataItem data) {
			this.key = key;
			this.data = data;
		}

		/// <summary>
		/// The number of references to this item.
		/// </summary>
		public int ReferenceCount {
			get {
				// CompareExchange with equal values is used as an atomic read that sees the latest
				// count.
				return Interlocked.CompareExchange(ref this.refCount, 0, 0);
			}
		}

		/// <summary>
		/// The producer key.
		/// </summary>
		public string Key {
			get { return key; }
		}

		/// <summary>
		/// The data produced by the producer.
		/// </summary>
		public DataItem Data {
			get { return data; }
		}

		/// <summary>
		/// Add a reference to this item.
		/// </summary>
		/// <returns>The new reference count</returns>
		public int AddReference(ReferenceReason referenceReason) {
			if (TraceLogger.IsTraceEnabled(log)) {
				TraceLogger.TraceFormat(log, "Adding reference {0}.", referenceReason);
			}
			return Interlocked.Increment(ref refCount);
		}

		/// <summary>
		/// Remove a reference to this item.
		/// </summary>
		/// <returns>The new reference count</returns>
		public int RemoveReference(ReferenceReason referenceReason) {
			if (TraceLogger.IsTraceEnabled(log)) {
				TraceLogger.TraceFormat(log, "Removing reference {0}.", referenceReason);
			}
			// No floor at zero: extra removals drive the count negative, and callers act on the
			// returned value.
			return Interlocked.Decrement(ref refCount);
		}

		/// <inheritdoc />
		public override string ToString() {
			return "ProducerItem[key=" + this.Key + "]";
		}
	}
}
