/*
 * Holds one counted reference to a pooled producer item for as long as the object lives. The
 * constructor registers the reference with the pool, and Dispose releases it. The data, columns
 * and result properties are read through the held item. Clone shares the same item but takes a
 * separate reference, so the original and every clone must each be disposed.
 */
using Elteno.Dxp.Internal.Diagnostics;
using System.Collections.Generic;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using log4net;

namespace Elteno.Dxp.Data.Persistence
{
	/// <summary>
	/// Class for keeping track of persistent and nonpersistent references to data from the
	/// data pool.
	/// </summary>
	[Immutable]
	internal sealed class DataPoolReference : IDisposableRuntimePropertyValue, IHoldsReferenceCountedObject
	{
		private static readonly ILog log = LogManager.GetLogger(typeof(DataPoolReference));
		private readonly DataPoolReferenceType dataPoolReferenceType;
		/// <summary>
		/// Fixed at construction so that Dispose removes the reference under the same reason it was
		/// added with; a mismatch would unbalance the per-reason counts.
		/// </summary>
		private readonly bool isClone;

		private ProducerItem item;
		private DataPool dataPool;

		public DataPoolReference(ProducerItem item, DataPool dataPool, DataPoolReferenceType dataPoolReferenceType, bool isClone = false)
		{
			this.item = item;
			this.dataPool = dataPool;
			this.dataPoolReferenceType = dataPoolReferenceType;
			// The reference is taken before the object is handed out, keeping the item from being
			// removed from the pool while this wrapper is alive.
			this.dataPool.AddReference(this.item, GetReferenceReason(isClone));
			this.isClone = isClone;

			if (TraceLogger.IsTraceEnabled(log))
			{
				TraceLogger.TraceFormat(log, "Creating data pool reference of type: {0}, clone: {1}", this.dataPoolReferenceType, this.isClone);
			}
		}

		[DoNotUseOutsideAssembly]
		internal ProducerItem ProducerItem
		{
			get { return this.item; }
		}

		[DoNotUseOutsideAssembly]
		internal DataItem Data
		{
			get { return this.item.Data; }
		}

		[DoNotUseOutsideAssembly]
		internal string Key
		{
			get { return this.item.Key; }
		}

		public IList<CxxDataColumn> Columns
		{
			get { return this.item.Data.ProducerResult.Columns; }
		}

		public DataPoolReferenceType DataPoolReferenceType
		{
			get { return this.dataPoolReferenceType; }
		}

		public bool IsClone
		{
			get { return this.isClone; }
		}

		public ResultProperties ResultProperties
		{
			get { return this.item.Data.ProducerResult.ResultProperties; }
		}

		public ProducerResult ProducerResult
		{
			get { return this.item.Data.ProducerResult; }
		}

		/// <summary>
		/// Creates a second holder of the same item with its own DataPoolReferenceClone count,
		/// independent of this instance's lifetime.
		/// </summary>
		public DataPoolReference Clone()
		{
			return new DataPoolReference(this.item, this.dataPool, this.DataPoolReferenceType, true);
		}

		object IHoldsReferenceCountedObject.Clone()
		{
			return Clone();
		}

		public void Dispose()
		{
			Dispose(true);
		}

		/// <summary>
		/// An original maps to ShortLivedTemporary and a clone to DataPoolReferenceClone; both the
		/// add and the remove go through here.
		/// </summary>
		private static ReferenceReason GetReferenceReason(bool isClone)
		{
			return isClone ? ReferenceReason.DataPoolReferenceClone : ReferenceReason.ShortLivedTemporary;
		}

		private void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (TraceLogger.IsTraceEnabled(log))
				{
					TraceLogger.TraceFormat(log, "Disposing data pool reference of type: {0}, clone: {1}", DataPoolReferenceType, this.isClone);
				}

				// The first call releases the reference and clears both fields, so any later call
				// does nothing.
				if (item != null)
				{
					this.dataPool.RemoveReference(item, GetReferenceReason(this.isClone));
					this.dataPool = null;
					this.item = null;
				}
			}
		}
	}
}
