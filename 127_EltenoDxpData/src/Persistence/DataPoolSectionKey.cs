using System;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using log4net;

namespace Elteno.Dxp.Data.Persistence
{
    /// <summary>
    /// Key to one stored section of a data pool, shared by reference count. The section is cleared
    /// when the key is disposed, which RemoveReferenceAndDispose does once the count reaches zero.
    /// </summary>
    [DoNotUseOutsideAssembly]
	internal sealed class DataPoolSectionKey
	{
		#region Constructor

        private static readonly ILog log = LogManager.GetLogger(typeof(DataPoolSectionKey));

        public DataPoolSectionKey(string tag, DataPool dataPool, DataPoolSectionKeyType keyType)
        {
            Robustness.ValidateArgumentNotNull("dataPool", dataPool);

            this.dataPool = dataPool;
            this.keyType = keyType;
            this.tag = tag;
			// A fresh GUID per key, so two keys never name the same section even when they share a
			// tag and a key type.
			value = System.Guid.NewGuid().ToString();
            disposeTracker = DisposeTrackerLog<DataPoolSectionKey>.CreateDisposeTracker();
		}
		#endregion

		#region Simple properties

		/// <summary>
		/// Gets the value.
		/// </summary>
		public string Value
		{
			get { return value; }
		}

        /// <summary>
        /// Gets the tag.
        /// </summary>
        /// <value>The tag.</value>
        public string Tag
        {
            get { return tag; }
        }

        /// <summary>
        /// Gets the reference count on the key.
        /// </summary>
        public int ReferenceCount 
        {
            // CompareExchange with equal operands is an atomic read that never changes the field,
            // so the count reads consistently while other threads change it.
            get { return System.Threading.Interlocked.CompareExchange(ref this.refCount, 0, 0); }
        }

        #endregion

        #region Common methods
        public override String ToString()
        {
            return "SectionKey[refCount=" + ReferenceCount + ", tag=" + tag + ", type=" + keyType + ", value=" + value + "]";
        }
        #endregion

        #region IDisposable Members

        /// <summary>
        /// Please remember that the IDisposable pattern must be thread safe.
        /// </summary>
        public void Dispose()
        {
            // Dispose of all unmanaged and managed resources.
            Dispose(true);
        }

        /// <summary>
        /// Add a reference. This function is thread safe.
        /// </summary>
        /// <returns>Returns the value of the reference counter with the reference added.</returns>
        public int AddReference()
        {
            return System.Threading.Interlocked.Increment(ref refCount);
        }

        /// <summary>
        /// Remove a reference, and return the reference count after this operation. This function is thread safe.
        /// </summary>
        /// <returns>Returns the value of the reference counter with the reference removed.</returns>
        public int RemoveReference()
        {
            return System.Threading.Interlocked.Decrement(ref refCount);
        }

        /// <summary>
        /// Decreases the reference count on this key, and if it's 0, disposes the key.
        /// This is safe to run if the key is already disposed (the reference counting causes
        /// dispose to have no effect in such cases). Thread safe.
        /// </summary>
        internal void RemoveReferenceAndDispose()
        {
            // The decrement and the zero test run under one lock. Two callers therefore cannot
            // both see zero and both clear the section.
            lock (this)
            {
                RemoveReference();
                // A count that was already zero drops to -1 here and is not disposed again, so an
                // extra call on a disposed key has no effect.
                if (ReferenceCount == 0)
                {
                    Dispose();
                }
            }
        }

        /// <summary>
        /// Disposes of fields.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Disposal with references still held is logged at debug level only and goes ahead
                // anyway.
                if (log.IsDebugEnabled && ReferenceCount > 0)
                {
                    log.DebugFormat("Disposing DataPoolSectionKey with positive reference count, {0}.", ReferenceCount);
                }

                // Nulling dataPool makes ClearSection run at most once, even if Dispose is called
                // directly more than once.
                if (dataPool != null)
                {
                    dataPool.ClearSection(this.value, this.keyType);
                    dataPool = null;
                    value = null;
                }

                DisposeTracker.DisposeAndClear(ref this.disposeTracker);
            }
        }

        #endregion

		#region Private members

        private readonly string tag;
	    private readonly DataPoolSectionKeyType keyType;
		private DataPool dataPool;
		private string value;
        private int refCount;
        private DisposeTracker disposeTracker;

        //Concurrency handling note: adding/removing references, setting/clearing dataPool and
        //value will be the main access points for multithreading. These will be accessed
        //concurrently by for instance:
        //* Checkin of table - RemoveReferenceAndDispose, add reference.
        //* Importing file to table - RemoveReferenceAndDispose since IDisposableValueProperty
        //  removes reference if set twice, AddReference
        //* Creating mutable clone because of checkout - Add reference (in DataPool.StoreSection.
        //* Any operation storing a table in a client side document - AddReference in DataPool.
		#endregion
	}
}
